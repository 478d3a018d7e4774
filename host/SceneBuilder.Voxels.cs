// The voxel test world: WorldTerrainManager chunks with corner markers, the cookie cutter and the clicker.
using System.Collections.Generic;
using UnityEngine;

public static partial class SceneBuilder
{
    private static void BuildVoxelScene()
    {
        GlobalVariables globals = BuildManagers();
        BuildVoxelWorld(globals);
        Make("Clicker").AddComponent<Clicker>();
        // The player rig floats above the floor looking down at it, with the mining tool in its first hotbar slot.
        PlayerManager player = BuildPlayer(globals, null, new Vector3(8, 16, 7.4f), Quaternion.Euler(90, 0, 0));
        GameObject miner = Prefab("Miner", typeof(PlayerMiner));
        PlayerMiner tool = miner.GetComponent<PlayerMiner>();
        tool.toolName = "Miner";
        tool.model = Make("Model", miner.transform, typeof(MeshFilter), typeof(MeshRenderer));
        Set(tool, "crosshairPrefab", Crosshair("Mining Crosshair", 4));
        player.hotbarTools[0] = miner;
    }

    private static WorldTerrainManager BuildVoxelWorld(GlobalVariables globals)
    {
        GameObject chunkPrefab = Prefab("Chunk", typeof(Chunk), typeof(MeshFilter), typeof(MeshRenderer), typeof(MeshCollider));
        chunkPrefab.layer = LayerGround;
        Chunk chunk = chunkPrefab.GetComponent<Chunk>();
        chunk.meshFilter = chunkPrefab.GetComponent<MeshFilter>();
        chunk.meshRenderer = chunkPrefab.GetComponent<MeshRenderer>();
        chunk.meshCollider = chunkPrefab.GetComponent<MeshCollider>();

        GameObject cornerPrefab = Prefab("Corner Marker", typeof(BlockCorner), typeof(MeshRenderer), typeof(SphereCollider));
        cornerPrefab.GetComponent<MeshRenderer>().sharedMaterial = Art("Corner Marker");
        cornerPrefab.GetComponent<SphereCollider>().radius = 0.2f;

        CookieCutterManager cutter = Make("Cookie Cutter Manager").AddComponent<CookieCutterManager>();
        GameObject cookieObject = Make("Cookie", cutter.transform, typeof(SphereCollider));
        cookieObject.transform.position = new Vector3(-20, 10, -20);
        cookieObject.GetComponent<SphereCollider>().radius = 3;
        cookieObject.AddComponent<Cookie>().createsTerrain = true;

        WorldTerrainManager world = Make("World").AddComponent<WorldTerrainManager>();
        world.ChunkSize_InBlocks = 5;
        world.chunkManager = Make("Chunk Manager");
        world.cookieCutterManager = cutter;
        world.gravityHolderManager = globals.gravityManager;
        world.cookieMask = Mask(LayerDefault);
        world.DEBUG_DrawCornerCheckers = true;
        world.mineralTypes = new List<TerrainMineralType> { Mineral("Stone", 100), Mineral("Iron Ore", 150) };
        Set(world, "generateWorld", true);
        Set(world, "DEBUG_GenerateStateMarkers", true);
        Set(world, "chunkPrefab", chunkPrefab);
        Set(world, "cornerDebugPrefab", cornerPrefab);
        // A solid layer of four chunks under an air layer: the floor lies in the solid chunks' top blocks.
        for (int y = 1; y < 3; y++)
        {
            for (int x = 1; x < 3; x++)
            {
                for (int z = 1; z < 3; z++)
                {
                    world.hypotheticalChunkDataCollection.Add(new HypotheticalChunkData
                    {
                        positionInWorld = new Vector3Int(x, y, z),
                        inTerrain = y == 1,
                        mineralMatrix = MineralMatrix(world.ChunkSize_InBlocks, world.mineralTypes),
                    });
                }
            }
        }
        return world;
    }

    private static List<List<List<TerrainMineralType>>> MineralMatrix(int size, List<TerrainMineralType> minerals)
    {
        List<List<List<TerrainMineralType>>> matrix = new List<List<List<TerrainMineralType>>>();
        for (int x = 0; x < size; x++)
        {
            matrix.Add(new List<List<TerrainMineralType>>());
            for (int y = 0; y < size; y++)
            {
                matrix[x].Add(new List<TerrainMineralType>());
                for (int z = 0; z < size; z++)
                {
                    matrix[x][y].Add(minerals[(x + z) % minerals.Count]);
                }
            }
        }
        return matrix;
    }
}
