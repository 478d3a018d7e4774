/*
 * Asset holding one terrain mineral's name, material, UV offset and hardness, which defaults to
 * 100.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "Terrain Mineral")]
public class TerrainMineralType : ScriptableObject
{
    public string mineralName;
    public Material material;
    public Vector2 UVoffset = Vector2.zero;

    public float hardness = 100;
}
