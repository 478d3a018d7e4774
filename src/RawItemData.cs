/*
 * Asset holding an item's prefab, an essential flag and a stack cap, created from the Item/Base
 * menu.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

[CreateAssetMenu(menuName = "Item/Base")]
public class RawItemData : ScriptableObject
{
    //main stuff
    [SerializeField] public GameObject itemPrefab;
    [SerializeField] public bool essential;
    [SerializeField] public int stackSizeCap = 1;
}
