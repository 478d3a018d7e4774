/*
 * Saves and loads terrain as JSON in terrainSave.wfp under Application.persistentDataPath. Saving
 * serializes a fresh TerrainSaveData and overwrites the file. Loading parses the file when it
 * exists and logs an error when it does not.
 */
using System.IO;
using UnityEngine;
using System;

public static class TerrainSaveLoader
{
    public static void SaveTerrain()
    {
        string path = Application.persistentDataPath + "/terrainSave.wfp";
        Debug.Log("Saved terrain data to " + path);
        TerrainSaveData data = new TerrainSaveData();
        File.WriteAllText(path, JsonUtility.ToJson(data));
    }

    public static void LoadTerrain()
    {
        string path = Application.persistentDataPath + "/terrainSave.wfp";
        if (File.Exists(path))
        {
            JsonUtility.FromJson<TerrainSaveData>(File.ReadAllText(path));
            Debug.Log("Loaded terrain data from " + path);
        }
        else
        {
            Debug.LogError("Terrain save file not found in " + path);
        }
    }
}

[Serializable]
public class TerrainSaveData
{
}
