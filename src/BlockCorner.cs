/*
 * Toggles a terrain corner marker when it is clicked and recolours it to match. A toggle flips the
 * corner's inTerrain flag and calls TerrainChanged(false) on every linked Chunk. The marker shows
 * blue (0,0,1) when outside terrain and magenta (1,0,1) when inside, since strength is 1.
 */
using System.Collections.Generic;
using UnityEngine;

public class BlockCorner : MonoBehaviour
{
    public OldWorldCorner affectedCorner;
    public bool clickedThisFrame;
    [SerializeField] public List<Chunk> affectedChunks = new List<Chunk>();

    void Start()
    {
        GetComponent<MeshRenderer>().material = new Material(Shader.Find("Standard"));
        ReflectChange();
    }

    void Update()
    {
        if (Input.GetMouseButtonUp(0) ||
            Input.GetMouseButtonUp(1))
        {
            // Clearing the flag on either button's release lets the next press act on this corner
            // again. Clicker sets the flag, so a held button affects the corner only once.
            clickedThisFrame = false;
        }
    }

    public void Clicked(bool tighten, int weight)
    {
        if (!tighten)
        {
            affectedCorner.inTerrain = !affectedCorner.inTerrain;
        }

        if (affectedChunks.Count > 0)
        {
            foreach (Chunk chunk in affectedChunks)
            {
                chunk.TerrainChanged(false);
            }
        }

        ReflectChange();
    }

    public void ReflectChange()
    {
        float strength = 1;
        if (!affectedCorner.inTerrain)
        {
            GetComponent<MeshRenderer>().material.SetColor("_Color", new Color(0, 1 - strength, 1, 1));
        }
        else
        {
            GetComponent<MeshRenderer>().material.SetColor("_Color", new Color(1, 0, strength, 1));
        }
        GetComponent<MeshRenderer>().material.SetFloat("_Metallic", strength);
        GetComponent<MeshRenderer>().material.SetFloat("_Metallic", strength);
    }
}
