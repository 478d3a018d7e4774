/*
 * Component whose Awake does nothing, so attaching it has no effect.
 */
using UnityEngine;
using UnityEngine.UI;

public class RenderSizer : MonoBehaviour
{
  private void Awake()
  {
  }
}
