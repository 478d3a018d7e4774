/*
 * Draws the editor icon Assets/Design/Icons/<iconName>.png at this object's position, always when
 * universal is set and otherwise only while the object is selected.
 */
using UnityEngine;

public class Gizmo : MonoBehaviour
{
    [SerializeField] private string iconName = "";
    [SerializeField] private bool universal;

    private void OnDrawGizmos()
    {
        if (universal)
        {
            Gizmos.DrawIcon(transform.position, "Assets/Design/Icons/" + iconName + ".png", true);
        }
    }

    private void OnDrawGizmosSelected()
    {
        if (!universal)
        {
            Gizmos.DrawIcon(transform.position, "Assets/Design/Icons/" + iconName + ".png", true);
        }
    }
}
