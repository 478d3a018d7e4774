/*
 * Hotbar tool that, on a left click, raycasts along the pointer against the mining mask and carves
 * the chunk at the hit triangle. MineTerrain takes the three edge holders of that triangle and
 * adds the third holder of any triangle that shares two of them and faces within
 * miningAngleTolerance degrees. When more than one such triangle joins, it keeps only a filtered
 * set. It then resets every chosen edge and marks its corners as out of the terrain. Finally it
 * tells the chunk and every existing chunk in the surrounding 3×3×3 block to update, and creates
 * the neighbours that don't exist yet.
 */
using System.Collections.Generic;
using UnityEngine;

public class PlayerMiner : HotbarTool
{
    /// <summary>
    /// Largest angle in degrees between face normals for a neighbouring triangle to join the mined
    /// area; the test is strict, so a value of 0 admits no neighbour.
    /// </summary>
    [SerializeField] private float miningAngleTolerance = 1;

    public override void UseTool(PlayerManager player, Transform pointer)
    {
        if (Input.GetMouseButtonDown(0))
        {
            RaycastHit hit;
            // RaycastHit.triangleIndex is only meaningful for mesh colliders; MineTerrain uses it
            // to index the chunk's referentialMeshTriangles.
            Physics.Raycast(pointer.transform.position, pointer.transform.forward, out hit, Mathf.Infinity, GlobalVariables.Instance.miningMask);

            if (hit.collider)
            {
                MineTerrain(hit.collider.GetComponent<Chunk>(), hit.triangleIndex, player);
            }
        }
    }

    void MineTerrain(Chunk miningChunk, int triangleIndex, PlayerManager player)
    {
        // referentialMeshTriangles holds three indices per triangle, so triangle t starts at 3t;
        // for example, triangle 4 reads entries 12, 13 and 14, and each entry maps to an
        // OldWorldEdge holder.
        List<OldWorldEdge> initialEdges = new List<OldWorldEdge>()
        {
            miningChunk.referentialMeshVertexHolders[miningChunk.referentialMeshTriangles[(3 * triangleIndex)]],
            miningChunk.referentialMeshVertexHolders[miningChunk.referentialMeshTriangles[(3 * triangleIndex) + 1]],
            miningChunk.referentialMeshVertexHolders[miningChunk.referentialMeshTriangles[(3 * triangleIndex) + 2]]
        };
        // The original three stay in their own list, so the adjacency tests below always compare
        // against the hit triangle and never against holders added during this pass.
        List<OldWorldEdge> initialEdgesResized = new List<OldWorldEdge>();
        initialEdgesResized.AddRange(initialEdges);

        // The loop steps one triangle at a time, and the bound Count - 1 still reaches the last
        // full triangle because i advances by three: with Count 9, i takes 0, 3 and 6.
        for (int i = 0; i < miningChunk.referentialMeshTriangles.Count - 1; i += 3)
        {
            List<OldWorldEdge> checkingEdges = new List<OldWorldEdge>()
            {
                miningChunk.referentialMeshVertexHolders[miningChunk.referentialMeshTriangles[i]],
                miningChunk.referentialMeshVertexHolders[miningChunk.referentialMeshTriangles[i + 1]],
                miningChunk.referentialMeshVertexHolders[miningChunk.referentialMeshTriangles[i + 2]]
            };

            // The three branches cover each position the unshared holder can take; a triangle that
            // shares all three holders, as the hit triangle itself does, or fewer than two,
            // matches no branch and is skipped.
            if (initialEdges.Contains(checkingEdges[0]) && initialEdges.Contains(checkingEdges[1]) && !initialEdges.Contains(checkingEdges[2]))
            {
                if (CompareTriangleNormals(miningChunk, initialEdges, checkingEdges, player))
                {
                    initialEdgesResized.Add(checkingEdges[2]);

                    // In debug mode each accepted triangle is outlined in red for ten seconds.
                    if (player.DEBUG_playerDebugMode)
                    {
                        foreach (OldWorldEdge checkEdge in checkingEdges)
                        {
                            foreach (OldWorldEdge checkEdge2 in checkingEdges)
                            {
                                if (checkEdge != checkEdge2)
                                {
                                    Debug.DrawLine(checkEdge.midpointPositionRandom, checkEdge2.midpointPositionRandom, Color.red, 10);
                                }
                            }
                        }
                    }
                }
            }

            else if (initialEdges.Contains(checkingEdges[0]) && !initialEdges.Contains(checkingEdges[1]) && initialEdges.Contains(checkingEdges[2]))
            {
                if (CompareTriangleNormals(miningChunk, initialEdges, checkingEdges, player))
                {
                    initialEdgesResized.Add(checkingEdges[1]);

                    if (player.DEBUG_playerDebugMode)
                    {
                        foreach (OldWorldEdge checkEdge in checkingEdges)
                        {
                            foreach (OldWorldEdge checkEdge2 in checkingEdges)
                            {
                                if (checkEdge != checkEdge2)
                                {
                                    Debug.DrawLine(checkEdge.midpointPositionRandom, checkEdge2.midpointPositionRandom, Color.red, 10);
                                }
                            }
                        }
                    }
                }
            }

            else if (!initialEdges.Contains(checkingEdges[0]) && initialEdges.Contains(checkingEdges[1]) && initialEdges.Contains(checkingEdges[2]))
            {
                if (CompareTriangleNormals(miningChunk, initialEdges, checkingEdges, player))
                {
                    initialEdgesResized.Add(checkingEdges[0]);

                    if (player.DEBUG_playerDebugMode)
                    {
                        foreach (OldWorldEdge checkEdge in checkingEdges)
                        {
                            foreach (OldWorldEdge checkEdge2 in checkingEdges)
                            {
                                if (checkEdge != checkEdge2)
                                {
                                    Debug.DrawLine(checkEdge.midpointPositionRandom, checkEdge2.midpointPositionRandom, Color.red, 10);
                                }
                            }
                        }
                    }
                }
            }
        }

        // More than four entries means at least two neighbours joined; with exactly four (one
        // neighbour), this filter is skipped and all are kept.
        if (initialEdgesResized.Count > 4)
        {
            List<OldWorldEdge> initialEdgesFixed = new List<OldWorldEdge>();
            initialEdgesFixed.AddRange(initialEdges);

            // With the originals removed, only added holders are left to test; a holder survives
            // only if its exact float distances to two of the three original holders are equal,
            // and the originals return through initialEdgesFixed.
            initialEdgesResized.Remove(initialEdges[0]);
            initialEdgesResized.Remove(initialEdges[1]);
            initialEdgesResized.Remove(initialEdges[2]);

            foreach (OldWorldEdge checkEdge in initialEdgesResized)
            {
                float d1 = Vector3.Distance(checkEdge.midpointPositionRandom, initialEdges[0].midpointPositionRandom);
                float d2 = Vector3.Distance(checkEdge.midpointPositionRandom, initialEdges[1].midpointPositionRandom);
                float d3 = Vector3.Distance(checkEdge.midpointPositionRandom, initialEdges[2].midpointPositionRandom);

                if (d1 == d2 || d2 == d3 || d3 == d1)
                {
                    initialEdgesFixed.Add(checkEdge);
                }
            }

            initialEdgesResized = initialEdgesFixed;
        }

        // Each chosen edge gets midPercent 0.5 and recalculates its midpoints before its corners
        // are changed below.
        foreach (OldWorldEdge checkEdge in initialEdgesResized)
        {
            checkEdge.midPercent = 0.5f;
            checkEdge.RecalculateEdgeMidPoints();
        }


        // Debug mode joins every pair of final holders with yellow lines for ten seconds.
        if (player.DEBUG_playerDebugMode)
        {
            foreach (OldWorldEdge checkEdge in initialEdgesResized)
            {
                foreach (OldWorldEdge checkEdge2 in initialEdgesResized)
                {
                    if (checkEdge != checkEdge2)
                    {
                        Debug.DrawLine(checkEdge.midpointPositionRandom, checkEdge2.midpointPositionRandom, Color.yellow, 10);
                    }
                }
            }
        }

        // Both corners of each chosen edge are cleared before TerrainChanged runs, so the update
        // calls below already see the new corner state.
        foreach (OldWorldEdge checkEdge in initialEdgesResized)
        {
            checkEdge.startCorner.inTerrain = false;
            checkEdge.endCorner.inTerrain = false;
        }

        miningChunk.TerrainChanged(false);

        // Offsets from -1 to 1 on each axis give 27 positions, the mining chunk's own included, so
        // that chunk can also be reached through its zero offset.
        for (int i = -1; i < 2; i++)
        {
            for (int j = -1; j < 2; j++)
            {
                for(int k = -1; k < 2; k++)
                {
                    Vector3Int chunkOffset = new Vector3Int(i, j, k);
                    Chunk checkChunk = miningChunk.CheckForNearbyChunk(chunkOffset);

                    if (checkChunk != null)
                    {
                        checkChunk.TerrainChanged(false);
                    }
                    else if (chunkOffset != Vector3.zero)
                    {
                        // The chunk's local position is truncated to whole numbers. The new
                        // chunk's position is offset × ChunkSize_InBlocks plus that position, and
                        // its grid coordinate is the offset plus position / size using integer
                        // division. For example, with size 16, position (32,0,16) and offset
                        // (1,0,0), the new chunk goes to (48,0,16) at coordinate (3,0,1).
                        Vector3Int targetPos = new Vector3Int((int)miningChunk.transform.localPosition.x, (int)miningChunk.transform.localPosition.y, (int)miningChunk.transform.localPosition.z);

                        WorldTerrainManager.worldInstance.CreateChunk(chunkOffset * WorldTerrainManager.worldInstance.ChunkSize_InBlocks + targetPos, (chunkOffset + targetPos / WorldTerrainManager.worldInstance.ChunkSize_InBlocks), null, null);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Returns whether the hit triangle and a candidate face the same way within
    /// miningAngleTolerance degrees, using normals built from the holders' midpoint positions.
    /// Vector3.Angle is unsigned, so a candidate wound the opposite way measures near 180° and
    /// fails.
    /// </summary>
    bool CompareTriangleNormals(Chunk miningChunk, List<OldWorldEdge> initialEdges, List<OldWorldEdge> checkingEdges, PlayerManager player)
    {
        Vector3 initialNorm = miningChunk.ManuallyFindNormalOfMeshTriangle(initialEdges[0].midpointPositionRandom, initialEdges[1].midpointPositionRandom, initialEdges[2].midpointPositionRandom);
        Vector3 checkingNorm = miningChunk.ManuallyFindNormalOfMeshTriangle(checkingEdges[0].midpointPositionRandom, checkingEdges[1].midpointPositionRandom, checkingEdges[2].midpointPositionRandom);

        if (Vector3.Angle(initialNorm, checkingNorm) < miningAngleTolerance)
        {
            return true;
        }

        return false;
    }
}
