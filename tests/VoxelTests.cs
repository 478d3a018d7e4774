/*
 * Checks the voxel scene's WorldTerrainManager and its Chunk, edge and block types, both through
 * script input and by direct calls. LoadWorld loads the scene and returns the static world
 * instance, and the other tests build chunks on it with CreateChunk. They check that neighbouring
 * chunks share corner and edge objects, that edge indices are consistent, the bit layout of block
 * states, mesh replacement, and the edge percentage helpers.
 */
using System.IO;
using UnityEngine;
using Xunit;

public class VoxelTests
{
    private static WorldTerrainManager LoadWorld()
    {
        TestScene.Load("voxels");
        return WorldTerrainManager.worldInstance;
    }

    [Fact]
    public void VoxelWorldBuildsClicksSavesAndMarksStates()
    {
        ScriptRunner runner = TestScene.Load("voxels");
        WorldTerrainManager world = WorldTerrainManager.worldInstance;
        // The rig drifts to above the border of two air chunks and stops; the mouse is on the marker of their shared top corner.
        runner.Run("frames 1", "axis Horizontal 1", "frames 15", "axis Horizontal -1", "frames 15", "axis Horizontal 0", "mouse 1461 540", "press 2");
        Assert.NotEmpty(world.internalChunks[1][1][1].meshCollider.sharedMesh.triangles);

        Physics.Raycast(Camera.main.ScreenPointToRay(Input.mousePosition), out RaycastHit hit, 100);
        BlockCorner marker = hit.transform.GetComponent<BlockCorner>();
        // The marker sits on a corner shared by chunks [1][2][1] and [2][2][1], so a change to it
        // must remesh both.
        Assert.Equal(new Vector3(10, 15, 8), marker.transform.position);
        Chunk[] holders = { world.internalChunks[1][2][1], world.internalChunks[2][2][1] };
        bool state = marker.affectedCorner.inTerrain;
        Color colour = marker.GetComponent<MeshRenderer>().material.GetColor("_Color");
        runner.Run("click left", "frames 1");
        Assert.Equal(!state, marker.affectedCorner.inTerrain);
        Assert.NotEqual(colour, marker.GetComponent<MeshRenderer>().material.GetColor("_Color"));
        // After the left click each holder has exactly 6 triangle indices, which is two triangles.
        Assert.All(holders, chunk => Assert.Equal(6, chunk.meshCollider.sharedMesh.triangles.Length));
        runner.Run("click right", "frames 1");
        // A right click leaves the corner state as it is.
        Assert.Equal(!state, marker.affectedCorner.inTerrain);
        runner.Run("click left", "frames 1");
        // A second left click puts the corner back, and both holders' drawn meshes become empty
        // again.
        Assert.All(holders, chunk => Assert.Empty(chunk.meshFilter.sharedMesh.triangles));

        string log = runner.Logged("press f6", "press f5", "press f6");
        // F6 loads before any save exists, which logs the not-found message; F5 then writes
        // terrainSave.wfp and the second F6 loads it.
        Assert.Contains("Terrain save file not found", log);
        Assert.Contains("Loaded terrain data from", log);
        Assert.True(File.Exists(Application.persistentDataPath + "/terrainSave.wfp"));

        runner.Run("press space");
        // Space lays out every block state in a row: 52 chunks of 5 blocks give 260 slots, and the
        // inner bound stops at state 255.
        for (int x = 0; x < 52; x++)
        {
            Chunk chunk = world.internalChunks[x][0][0];
            Assert.NotNull(chunk.meshCollider.sharedMesh);
            for (int block = 0; block < 5 && x * 5 + block < 256; block++)
            {
                // Block b of chunk x shows state x * 5 + b, so chunk 3 block 2 holds state 17.
                Assert.Equal(x * 5 + block, chunk.internalBlocks[block][0][0].terrainState);
            }
        }

        Chunk mined = world.internalChunks[1][1][1];
        int[] before = mined.meshCollider.sharedMesh.triangles;
        int chunks = UnityEngine.Object.FindObjectsOfType<Chunk>().Length;
        runner.Run("press 1", "click left", "frames 1");
        Assert.NotEqual(before, mined.meshCollider.sharedMesh.triangles);
        // Key 1 with a left click changes the mined chunk's triangles and adds new Chunk objects
        // to the scene.
        Assert.True(UnityEngine.Object.FindObjectsOfType<Chunk>().Length > chunks);
    }

    [Fact]
    public void SetupChunkTakesSharedCornersAndEdgesFromNeighbours()
    {
        WorldTerrainManager world = LoadWorld();
        // Chunks hold 5 blocks and 6 corners per axis, so the chunk at grid (1,0,0) starts at
        // world x = 5 and shares its x = 0 layer with the first chunk's x = 5 layer.
        Chunk first = world.CreateChunk(new Vector3Int(0, 0, 0), new Vector3Int(0, 0, 0), null, null);
        Chunk diagonal = world.CreateChunk(new Vector3Int(5, 5, 0), new Vector3Int(1, 1, 0), null, null);
        Chunk face = world.CreateChunk(new Vector3Int(5, 0, 0), new Vector3Int(1, 0, 0), null, null);
        for (int y = 0; y < 6; y++)
        {
            for (int z = 0; z < 6; z++)
            {
                // Shared corners must be the same object, not an equal copy, so a change made
                // through either chunk is seen by both.
                Assert.Same(first.internalCorners[5][y][z], face.internalCorners[0][y][z]);
                if (y < 5)
                {
                    Assert.Same(first.internalEdges[first.FindEdgeIndexFromCoord(new Vector3(5, y, z), Vector3Int.up)], face.internalEdges[face.FindEdgeIndexFromCoord(new Vector3(0, y, z), Vector3Int.up)]);
                }
            }
            // The diagonal chunk at (1,1,0) shares only the column where x and y are both 5, and z
            // runs across all 6 corners.
            Assert.Same(first.internalCorners[5][5][y], diagonal.internalCorners[0][0][y]);
        }
    }

    [Fact]
    public void FindEdgeIndexFromCoordFindsEachEdgeWhereSetupChunkPutIt()
    {
        WorldTerrainManager world = LoadWorld();
        Chunk chunk = world.CreateChunk(new Vector3Int(5, 0, 0), new Vector3Int(1, 0, 0), null, null);
        for (int i = 0; i < chunk.internalEdges.Count; i++)
        {
            OldWorldEdge edge = chunk.internalEdges[i];
            // Each edge's local start and its direction, taken from its own corners, must give
            // back its list index.
            Assert.Equal(i, chunk.FindEdgeIndexFromCoord(edge.startCorner.positionInWorld - new Vector3Int(5, 0, 0), edge.endCorner.positionInWorld - edge.startCorner.positionInWorld));
        }
        OldWorldBlock block = chunk.internalBlocks[4][4][4];
        // Corner index pairs in the order of the block's 12 edges: four around the bottom, four
        // around the top, then the four verticals.
        int[,] ends = { { 0, 1 }, { 1, 2 }, { 3, 2 }, { 0, 3 }, { 4, 5 }, { 5, 6 }, { 7, 6 }, { 4, 7 }, { 0, 4 }, { 1, 5 }, { 2, 6 }, { 3, 7 } };
        for (int i = 0; i < 12; i++)
        {
            Assert.Same(block.corners[ends[i, 0]], chunk.internalEdges[block.edgeIndices[i]].startCorner);
            Assert.Same(block.corners[ends[i, 1]], chunk.internalEdges[block.edgeIndices[i]].endCorner);
        }
    }

    [Fact]
    public void BlockStateHasABitForEachCornerOutOfTerrain()
    {
        WorldTerrainManager world = LoadWorld();
        Chunk chunk = world.CreateChunk(new Vector3Int(5, 0, 0), new Vector3Int(1, 0, 0), null, null);
        // Every corner starts in terrain, so any set bit comes from the one corner that has been
        // cleared.
        chunk.ChangeEveryCornerState(true, false);
        OldWorldBlock block = chunk.internalBlocks[0][0][0];
        for (int i = 0; i < 8; i++)
        {
            block.corners[i].inTerrain = false;
            block.CalculateTrianglesFromBlock();
            // Clearing only corner i sets only bit 1 << i, so corner 3 alone gives state 8.
            Assert.Equal(1 << i, block.terrainState);
            block.corners[i].inTerrain = true;
        }
        block.corners[0].inTerrain = false;
        // With only corner 0 out, the triangle uses the three edges that meet at corner 0: edges
        // 0, 8 and 3.
        Assert.Equal(new[] { block.edgeIndices[0], block.edgeIndices[8], block.edgeIndices[3] }, block.CalculateTrianglesFromBlock().smoothTriangles);

        // In a scaled world the drawn mesh keeps to the collider's vertices, and each update destroys the meshes it
        // replaces.
        world.transform.localScale = 2 * Vector3.one;
        // Scaling the world by 2 checks that the drawn vertices still match the collider's
        // vertices exactly.
        chunk.TerrainChanged();
        Mesh drawn = chunk.meshFilter.sharedMesh, collider = chunk.meshCollider.sharedMesh;
        chunk.TerrainChanged();
        EngineHost.Step();
        // The meshes from the first update are destroyed by the second update, and Unity's ==
        // reports a destroyed mesh as null.
        Assert.True(drawn == null && collider == null);
        Assert.NotEmpty(chunk.meshFilter.sharedMesh.vertices);
        Assert.All(chunk.meshFilter.sharedMesh.vertices, vertex => Assert.Contains(vertex, chunk.meshCollider.sharedMesh.vertices));
    }

    [Fact]
    public void EdgePercentagesRoundToTheGridAndProjectUnclamped()
    {
        // A cookie just past the end of an edge leaves it, and one on the edge moves its midpoint.
        WorldTerrainManager world = LoadWorld();
        Chunk chunk = world.CreateChunk(new Vector3Int(5, 0, 0), new Vector3Int(1, 0, 0), null, null);
        OldWorldEdge edge = chunk.internalEdges[0];
        Vector3 start = edge.startCorner.positionInWorld, end = edge.endCorner.positionInWorld;
        SphereCollider cookie = new GameObject("Cookie", typeof(SphereCollider)).GetComponent<SphereCollider>();
        cookie.radius = 0.2f;
        // Half an edge length past the end, a cookie of radius 0.2 does not reach the edge, so
        // midPercent keeps its value of 0.5.
        cookie.transform.position = end + 0.5f * (end - start);
        chunk.AdjustEdgeToCollider(edge, edge.startCorner, edge.endCorner, null, cookie);
        Assert.Equal(0.5f, edge.midPercent);
        cookie.transform.position = start + 0.5f * (end - start);
        chunk.AdjustEdgeToCollider(edge, edge.startCorner, edge.endCorner, null, cookie);
        // At the middle of the edge the cookie moves the midpoint to 0.3, asserted to 3 decimals.
        Assert.Equal(0.3f, edge.midPercent, 3);

        Assert.Equal(0.25f, Chunk.RoundEdgePercentage(0.3f, 0.25f));
        Assert.Equal(0.5f, Chunk.RoundEdgePercentage(0.4f, 0.25f));
        // 0.3 snaps to 0.25 and 0.4 to 0.5, and 0.375, half-way between steps, is pinned to go
        // down to 0.25.
        Assert.Equal(0.25f, Chunk.RoundEdgePercentage(0.375f, 0.25f));
        Assert.Equal(1f, Chunk.RoundEdgePercentage(1f, 0.25f));
        // InverseLerp projects the point onto the line: (1,3,-2) on 0 to (4,0,0) gives 4 / 16 =
        // 0.25.
        Assert.Equal(0.25f, Chunk.InverseLerp(Vector3.zero, new Vector3(4, 0, 0), new Vector3(1, 3, -2)));
        // Nothing is clamped: (9,1,0) from (0,2,0) is (9,-1,0), its dot with the direction (0,2,0)
        // is -2, and -2 / 4 = -0.5.
        Assert.Equal(-0.5f, Chunk.InverseLerp(new Vector3(0, 2, 0), new Vector3(0, 4, 0), new Vector3(9, 1, 0)));
    }
}
