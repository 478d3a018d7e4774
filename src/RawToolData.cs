/*
 * Item asset that also references a HotbarTool prefab.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

[CreateAssetMenu(menuName = "Item/Tool")]
public class RawToolData : RawItemData
{
    [SerializeField] public HotbarTool toolPrefab;
}
