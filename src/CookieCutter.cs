/*
 * Builds one chunk of a grid-based terrain and turns it into meshes. SetupChunk must run first. It
 * creates the chunk's corners, then the edges between neighbouring corners, then the blocks, and
 * reuses the corner and edge objects already held by neighbouring chunks so that shared faces
 * match. Each OldWorldBlock stores its eight corners and the internalEdges positions of its twelve
 * edges. TerrainChanged asks every block which edges its triangles use, based on which corners are
 * in terrain. From those edges' midpoints it builds a merged-vertex collider mesh and a
 * per-mineral render mesh. AdjustEdgeToCollider slides an edge's midpoint to where a cookie
 * collider crosses that edge.
 */
using System.Collections.Generic;
using UnityEngine;

public class Chunk : MonoBehaviour
{
	public MeshRenderer meshRenderer;
	public MeshFilter meshFilter;
	public MeshCollider meshCollider;

	/// <summary>
	/// Indexed [x][y][z] with ChunkSize_InBlocks + 1 entries per axis. Entries on a face can be the
	/// same objects held by a neighbouring chunk, so changing one changes both.
	/// </summary>
	public List<List<List<OldWorldCorner>>> internalCorners = new List<List<List<OldWorldCorner>>>();
	/// <summary>
	/// Flat list in the exact order SetupChunk adds edges. FindEdgeIndexFromCoord computes
	/// positions in it arithmetically, so entries must never be inserted, removed or reordered.
	/// </summary>
	public List<OldWorldEdge> internalEdges = new List<OldWorldEdge>();
	public List<List<List<OldWorldBlock>>> internalBlocks = new List<List<List<OldWorldBlock>>>();

	/// <summary>
	/// After TerrainChanged, these are only the edges the collider mesh uses, plus triangle indices
	/// into that shortened list.
	/// </summary>
	public List<OldWorldEdge> referentialMeshVertexHolders = new List<OldWorldEdge>();
	public List<int> referentialMeshTriangles = new List<int>();

	public List<List<List<Chunk>>> nearbyChunks = new List<List<List<Chunk>>>();

	/// <summary>
	/// The three passes must stay in this order: edges and blocks look up corners by index in
	/// internalCorners. Any neighbour that CheckForNearbyChunk can return must already have
	/// finished its own SetupChunk, because its internalCorners and internalEdges are read here.
	/// </summary>
	public void SetupChunk() {
        int size = WorldTerrainManager.worldInstance.ChunkSize_InBlocks;
        // Corner positions are this rounded position plus the local index. CheckForNearbyChunk
        // derives the chunk's grid cell by integer division of the same position, so chunks are
        // placed at multiples of ChunkSize_InBlocks.
        Vector3Int origin = Vector3Int.RoundToInt(transform.localPosition);
        for (int x = 0; x <= size; x++) {
            internalCorners.Add(new List<List<OldWorldCorner>>());
            for (int y = 0; y <= size; y++) {
                internalCorners[x].Add(new List<OldWorldCorner>());
                for (int z = 0; z <= size; z++) {
                    // A zero step asks whether the corner itself lies inside an existing
                    // neighbour. If so, that neighbour's object is added instead of a new one.
                    Chunk chunk = FindSharingChunk(new Vector3Int(x, y, z), Vector3Int.zero, out Vector3Int direction);
                    if (chunk != null) {
                        GetExistingCorner(new Vector3Int(x, y, z), direction, chunk, internalCorners[x][y]);
                    } else {
                        CreateCorner(origin + new Vector3Int(x, y, z), internalCorners[x][y]);
                    }
                }
            }
        }

        for (int x = 0; x <= size; x++) {
            for (int y = 0; y <= size; y++) {
                for (int z = 0; z <= size; z++) {
                    // The three steps are tried in this fixed order. Steps that would leave the
                    // chunk are skipped: with size 4, corner (4,0,0) gets only its +y and +z
                    // edges.
                    foreach (Vector3Int step in new[] { Vector3Int.right, Vector3Int.up, Vector3Int.forward }) {
                        Vector3Int end = new Vector3Int(x, y, z) + step;
                        if (Mathf.Max(end.x, end.y, end.z) > size) { continue; }
                        // An edge is shared only when both its ends lie inside the neighbour's
                        // range. An x-edge on the x = 0 face therefore belongs to this chunk, not
                        // to the chunk at x − 1.
                        Chunk chunk = FindSharingChunk(new Vector3Int(x, y, z), step, out Vector3Int direction);
                        if (chunk != null) {
                            GetExistingEdge(internalCorners[x][y][z], internalCorners[end.x][end.y][end.z], direction, chunk, internalEdges);
                        } else {
                            CreateEdge(internalCorners[x][y][z], internalCorners[end.x][end.y][end.z], internalEdges);
                        }
                    }
                }
            }
        }

        // Blocks are one fewer per axis than corners, because each block spans a corner and its +1
        // neighbour on every axis.
        for (int x = 0; x < size; x++) {
            internalBlocks.Add(new List<List<OldWorldBlock>>());
            for (int y = 0; y < size; y++) {
                internalBlocks[x].Add(new List<OldWorldBlock>());
                for (int z = 0; z < size; z++) {
                    CreateBlock(new Vector3Int(x, y, z), internalBlocks[x][y]);
                }
            }
        }
    }

    Chunk FindSharingChunk(Vector3Int position, Vector3Int step, out Vector3Int direction) {
        // Any existing chunk (face, edge or corner neighbour) that also holds the corner at position,
        // or the edge from it along step, already owns that object.
        int size = WorldTerrainManager.worldInstance.ChunkSize_InBlocks;
        // With 27 directions tried from −1 to 1 in i, j, k order, the first existing neighbour
        // found wins. A corner on a chunk's corner can lie in up to seven neighbours.
        for (int i = -1; i < 2; i++) {
            for (int j = -1; j < 2; j++) {
                for (int k = -1; k < 2; k++) {
                    direction = new Vector3Int(i, j, k);
                    // start is the position seen from the neighbour's origin. With size 4,
                    // position (0,2,2) and direction (−1,0,0) give start (4,2,2), which is in
                    // range, so the chunk one step down x is checked.
                    Vector3Int start = position - direction * size;
                    Vector3Int end = start + step;
                    Chunk chunk = Mathf.Min(start.x, start.y, start.z) >= 0 && Mathf.Max(end.x, end.y, end.z) <= size ? CheckForNearbyChunk(direction) : null;
                    if (chunk != null) {
                        return (chunk);
                    }
                }
            }
        }
        // A null return with a zero direction tells SetupChunk to create a new object.
        direction = Vector3Int.zero;
        return (null);
    }

    /// <summary>
    /// A zero direction gives null so that a chunk never finds itself as its own neighbour.
    /// </summary>
    public Chunk CheckForNearbyChunk(Vector3Int direction) {
        if (direction == Vector3Int.zero) {
            return (null);
        }
        try {
            // The grid cell comes from integer division. With size 4, localPosition (8,0,4) gives
            // cell (2,0,1), and direction (−1,0,0) then looks up cell (1,0,1).
            Vector3Int relativePosition = direction + new Vector3Int(
                (int)transform.localPosition.x / WorldTerrainManager.worldInstance.ChunkSize_InBlocks,
                (int)transform.localPosition.y / WorldTerrainManager.worldInstance.ChunkSize_InBlocks,
                (int)transform.localPosition.z / WorldTerrainManager.worldInstance.ChunkSize_InBlocks
            );

            return (WorldTerrainManager.worldInstance.internalChunks[relativePosition.x][relativePosition.y][relativePosition.z]);
        } catch {
            return (null);
        }
    }

    /// <summary>
    /// Coordinates are in block units. World scale is applied only when edge midpoints are
    /// computed.
    /// </summary>
    public void CreateCorner(Vector3Int position, List<OldWorldCorner> inputList) {
        OldWorldCorner Corner = new OldWorldCorner {
            positionInWorld = position,
            inTerrain = WorldTerrainManager.worldInstance.isCaveByDefault
        };
        inputList.Add(Corner);

        // The debug marker records this chunk as one it affects, so the same marker can list
        // several chunks when shared.
        if (WorldTerrainManager.worldInstance.DEBUG_DrawCornerCheckers) {
            WorldTerrainManager.worldInstance.CreateDebugCorner(position, Corner);
            Corner.debugCorner.affectedChunks.Add(this);
        }
    }

    /// <summary>
    /// Axes on which the neighbour differs are snapped onto the shared face. With size 4 and
    /// direction (1,0,0), local corner (4,1,3) becomes the neighbour's (0,1,3). Axes with direction
    /// 0 keep their value because chunks are aligned. position is a struct copy, so the caller's
    /// value is untouched.
    /// </summary>
    public void GetExistingCorner(Vector3Int position, Vector3Int direction, Chunk chunk, List<OldWorldCorner> inputList) {
        if (direction.x > 0) { position.x = 0; }
        if (direction.x < 0) { position.x = WorldTerrainManager.worldInstance.ChunkSize_InBlocks; }
        if (direction.y > 0) { position.y = 0; }
        if (direction.y < 0) { position.y = WorldTerrainManager.worldInstance.ChunkSize_InBlocks; }
        if (direction.z > 0) { position.z = 0; }
        if (direction.z < 0) { position.z = WorldTerrainManager.worldInstance.ChunkSize_InBlocks; }

        OldWorldCorner corner = chunk.internalCorners[position.x][position.y][position.z];
        inputList.Add(corner);
        if (corner.debugCorner != null) {
            corner.debugCorner.affectedChunks.Add(this);
        }
    }

    /// <summary>
    /// The edge is added before its random offset is set. It is reached by reference, so the later
    /// assignment still shows up in internalEdges.
    /// </summary>
    void CreateEdge(OldWorldCorner startCorner, OldWorldCorner endCorner, List<OldWorldEdge> inputList) {
        OldWorldEdge edge = new OldWorldEdge {
            startCorner = startCorner,
            endCorner = endCorner
        };
        // On a new edge both midpoint fields are zero, so the stored offset is zero and
        // midpointPositionRandom starts equal to the midpoint.
        edge.RecalculateEdgeMidPoints();

        inputList.Add(edge);

        // Each axis is moved by up to ± cornerRelativeRandomness times this chunk's scale on that
        // axis. RecalculateEdgeMidPoints keeps this offset when the midpoint moves later.
        edge.midpointPositionRandom = edge.midpointPosition + new Vector3(
            Random.Range(-(WorldTerrainManager.worldInstance.cornerRelativeRandomness * transform.localScale.x), WorldTerrainManager.worldInstance.cornerRelativeRandomness * transform.localScale.x),
            Random.Range(-(WorldTerrainManager.worldInstance.cornerRelativeRandomness * transform.localScale.y), WorldTerrainManager.worldInstance.cornerRelativeRandomness * transform.localScale.y),
            Random.Range(-(WorldTerrainManager.worldInstance.cornerRelativeRandomness * transform.localScale.z), WorldTerrainManager.worldInstance.cornerRelativeRandomness * transform.localScale.z)
        );
    }

    void GetExistingEdge(OldWorldCorner startCorner, OldWorldCorner endCorner, Vector3Int direction, Chunk chunk, List<OldWorldEdge> inputList) {
        // This is the corner position relative to the chunk, snapped onto the neighbour's face the
        // same way as in GetExistingCorner. The edge direction is the unit step from the start
        // corner to the end corner.
        Vector3 position = startCorner.positionInWorld - transform.localPosition;
        if (direction.x > 0) { position.x = 0; }
        if (direction.x < 0) { position.x = WorldTerrainManager.worldInstance.ChunkSize_InBlocks; }
        if (direction.y > 0) { position.y = 0; }
        if (direction.y < 0) { position.y = WorldTerrainManager.worldInstance.ChunkSize_InBlocks; }
        if (direction.z > 0) { position.z = 0; }
        if (direction.z < 0) { position.z = WorldTerrainManager.worldInstance.ChunkSize_InBlocks; }

        // startCorner is the lower end of the edge, so the difference is a positive unit step, as
        // FindEdgeIndexFromCoord requires. This chunk's ChunkSize_InBlocks is the world-wide
        // value, so the same formula gives the neighbour's index.
        OldWorldEdge edge = chunk.internalEdges[FindEdgeIndexFromCoord(position, endCorner.positionInWorld - startCorner.positionInWorld)];
        if (edge == null) {
            Debug.LogError("Edge not found");
        }
        inputList.Add(edge);
    }

    /// <summary>
    /// cornerPos must be a whole-number corner position relative to the chunk, and edgeDir must be
    /// +x, +y or +z. Any other input ends in the logged −1.
    /// </summary>
    public int FindEdgeIndexFromCoord(Vector3 cornerPos, Vector3Int edgeDir) {
        int edgesPerZStep = 3;
        int edgesPerYStep = 3;
        // Example with ChunkSize_InBlocks 1 and corner (1,0,0): the x = 0 slab holds 3 + 2 + 2 + 1
        // = 8 edges, and 3·1·4 − 2·1·2 also gives 8. That corner has no +x edge, so +y is index 8
        // and +z is index 9.
        if (cornerPos.y == WorldTerrainManager.worldInstance.ChunkSize_InBlocks) { edgesPerZStep -= 1; }
        if (cornerPos.x == WorldTerrainManager.worldInstance.ChunkSize_InBlocks) { edgesPerYStep -= 1; edgesPerZStep -= 1; }

        // Edges are stored corner by corner in x, then y, then z order, up to three per corner
        // (+x, +y, +z), but a corner on the top face has no +y edge and a corner on the far x face
        // has no +x edge. edgesPerZStep and edgesPerYStep are the reduced per-corner edge counts
        // used when offsetting past those corners. Example with ChunkSize_InBlocks 1: corner
        // (0,0,0) has +x at 0, +y at 1 and +z at 2.
        int edgeIndex = (int)(3 * cornerPos.x * (int)(Mathf.Pow(WorldTerrainManager.worldInstance.ChunkSize_InBlocks + 1, 2)) -
            2 * cornerPos.x * (WorldTerrainManager.worldInstance.ChunkSize_InBlocks + 1) + (edgesPerYStep * cornerPos.y * (WorldTerrainManager.worldInstance.ChunkSize_InBlocks + 1) - cornerPos.y) + edgesPerZStep * cornerPos.z);

        // The +x, +y, +z slots are taken in that fixed order, and any slot that does not exist is
        // skipped. CreateBlock and GetExistingEdge depend on this order matching the order the
        // edges were added to internalEdges.
        if (cornerPos.x < WorldTerrainManager.worldInstance.ChunkSize_InBlocks) {
            if (edgeDir == Vector3Int.right) {
                return (edgeIndex);
            }
            edgeIndex += 1;
        }
        if (cornerPos.y < WorldTerrainManager.worldInstance.ChunkSize_InBlocks) {
            if (edgeDir == Vector3Int.up) {
                return (edgeIndex);
            }
            edgeIndex += 1;
        }
        if (cornerPos.z < WorldTerrainManager.worldInstance.ChunkSize_InBlocks) {
            if (edgeDir == Vector3Int.forward) {
                return (edgeIndex);
            }
        }
        // Reached when the corner has no edge in edgeDir, for example +z from a corner on the far
        // z face.
        Debug.LogError("max x,y,z reached");
        return (-1);
    }

    /// <summary>
    /// positionInChunk is the block's lowest corner index, so it must be below ChunkSize_InBlocks
    /// on every axis.
    /// </summary>
    void CreateBlock(Vector3Int position, List<OldWorldBlock> inputList) {

        OldWorldBlock block = new OldWorldBlock {
            positionInChunk = position,
            myChunk = this
        };

        Vector3Int basePos = block.positionInChunk;
        // Corners 0–3 go around the bottom face (y) and 4–7 repeat them one step up. Bit i of a
        // block's terrainState comes from corners[i], so this order must match
        // TerrainConfigurationArray.
        block.corners = new List<OldWorldCorner>() {
            internalCorners[basePos.x][basePos.y][basePos.z],
            internalCorners[basePos.x][basePos.y][basePos.z + 1],
            internalCorners[basePos.x + 1][basePos.y][basePos.z + 1],
            internalCorners[basePos.x + 1][basePos.y][basePos.z],
            internalCorners[basePos.x][basePos.y + 1][basePos.z],
            internalCorners[basePos.x][basePos.y + 1][basePos.z + 1],
            internalCorners[basePos.x + 1][basePos.y + 1][basePos.z + 1],
            internalCorners[basePos.x + 1][basePos.y + 1][basePos.z]
        };

        // Twelve edges are added: 0–3 around the bottom face, 4–7 around the top, and 8–11 as the
        // verticals from corners 0–3. Each starts at its lower corner so the step is positive. The
        // table's entries are positions in this list, so the order must not change.
        block.edgeIndices.Add(FindEdgeIndexFromCoord(block.corners[0].positionInWorld - transform.localPosition, block.corners[1].positionInWorld - block.corners[0].positionInWorld));
        block.edgeIndices.Add(FindEdgeIndexFromCoord(block.corners[1].positionInWorld - transform.localPosition, block.corners[2].positionInWorld - block.corners[1].positionInWorld));
        block.edgeIndices.Add(FindEdgeIndexFromCoord(block.corners[3].positionInWorld - transform.localPosition, block.corners[2].positionInWorld - block.corners[3].positionInWorld));
        block.edgeIndices.Add(FindEdgeIndexFromCoord(block.corners[0].positionInWorld - transform.localPosition, block.corners[3].positionInWorld - block.corners[0].positionInWorld));
        block.edgeIndices.Add(FindEdgeIndexFromCoord(block.corners[4].positionInWorld - transform.localPosition, block.corners[5].positionInWorld - block.corners[4].positionInWorld));
        block.edgeIndices.Add(FindEdgeIndexFromCoord(block.corners[5].positionInWorld - transform.localPosition, block.corners[6].positionInWorld - block.corners[5].positionInWorld));
        block.edgeIndices.Add(FindEdgeIndexFromCoord(block.corners[7].positionInWorld - transform.localPosition, block.corners[6].positionInWorld - block.corners[7].positionInWorld));
        block.edgeIndices.Add(FindEdgeIndexFromCoord(block.corners[4].positionInWorld - transform.localPosition, block.corners[7].positionInWorld - block.corners[4].positionInWorld));
        block.edgeIndices.Add(FindEdgeIndexFromCoord(block.corners[0].positionInWorld - transform.localPosition, block.corners[4].positionInWorld - block.corners[0].positionInWorld));
        block.edgeIndices.Add(FindEdgeIndexFromCoord(block.corners[1].positionInWorld - transform.localPosition, block.corners[5].positionInWorld - block.corners[1].positionInWorld));
        block.edgeIndices.Add(FindEdgeIndexFromCoord(block.corners[2].positionInWorld - transform.localPosition, block.corners[6].positionInWorld - block.corners[2].positionInWorld));
        block.edgeIndices.Add(FindEdgeIndexFromCoord(block.corners[3].positionInWorld - transform.localPosition, block.corners[7].positionInWorld - block.corners[3].positionInWorld));

        inputList.Add(block);
    }

    /// <summary>
    /// Builds an edge for each corner pair. Any pair that matches an edge in inputList in either
    /// direction is replaced by that existing object. Unmatched edges are not added to inputList
    /// and keep their default midpoint.
    /// </summary>
    List<OldWorldEdge> AddEdgesFromList(List<OldWorldCorner[]> cornerPairs, List<OldWorldEdge> inputList) {
        List<OldWorldEdge> returnable = new List<OldWorldEdge>();

        foreach (OldWorldCorner[] cornerPair in cornerPairs) {
            returnable.Add(new OldWorldEdge { startCorner = cornerPair[0], endCorner = cornerPair[1] } );
        }

        // Every input edge is compared with every pair. If several input edges match one pair, the
        // last one in inputList is kept.
        for (int iListInput = 0; iListInput < inputList.Count; iListInput++) {
            for (int i = 0; i < returnable.Count; i++) {
                if (inputList[iListInput].startCorner == returnable[i].startCorner && inputList[iListInput].endCorner == returnable[i].endCorner) {
                    returnable[i] = inputList[iListInput];
                }
                else if (inputList[iListInput].startCorner == returnable[i].endCorner && inputList[iListInput].endCorner == returnable[i].startCorner) {
                    returnable[i] = inputList[iListInput];
                }
            }
        }

        return (returnable);
    }

    /// <summary>
    /// mineralMatrix is read with the same [i][j][k] indices as internalBlocks, so it must be at
    /// least as large on every axis.
    /// </summary>
    public void ApplyMineralMatrix(List<List<List<TerrainMineralType>>> mineralMatrix) {
        for (int i = 0; i < internalBlocks.Count; i++) {
            for (int j = 0; j < internalBlocks[i].Count; j++) {
                for (int k = 0; k < internalBlocks[i][j].Count; k++) {
                    // A null entry leaves that block's current mineral unchanged.
                    if (mineralMatrix[i][j][k] != null) {
                        internalBlocks[i][j][k].mineral = mineralMatrix[i][j][k];
                    }
                }
            }
        }
    }

    /// <summary>
    /// Only the geometry changes here. The new midpoint appears in the meshes after the next
    /// TerrainChanged.
    /// </summary>
    public void AdjustEdgeToCollider(OldWorldEdge edge, OldWorldCorner corner1, OldWorldCorner corner2, Cookie cookie, Collider cookieCollider) {
        if (WorldTerrainManager.worldInstance.DEBUG_ShowCookieWires) {
            Debug.DrawRay(Vector3.Scale(corner1.positionInWorld, transform.localScale), Vector3.Scale(corner2.positionInWorld - corner1.positionInWorld, transform.localScale), Color.yellow, 60);
        }
        // The ray reaches exactly from one corner to the other, so only hits on the edge count.
        Vector3 edgeRay = Vector3.Scale(corner2.positionInWorld - corner1.positionInWorld, transform.localScale);
        // Only colliders on cookieMask layers are hit. The loop below then keeps only hits on the
        // given collider.
        RaycastHit[] hits = Physics.RaycastAll(Vector3.Scale(corner1.positionInWorld, transform.localScale), edgeRay, edgeRay.magnitude, WorldTerrainManager.worldInstance.cookieMask);
        for (int i = 0; i < hits.Length; i++) {
            if (hits[i].collider == cookieCollider) {
                if (WorldTerrainManager.worldInstance.DEBUG_ShowCookieWires) {
                    DEBUG_CrossDrawer.Instance.DEBUG_DrawVariablePointCross(hits[i].point, Color.red);
                }
                // The fraction is measured from the edge's own startCorner, so it stays correct
                // even if corner1 and corner2 are given in the other order. If the collider is hit
                // more than once, the last hit in the array decides.
                edge.midPercent = InverseLerp(Vector3.Scale(edge.startCorner.positionInWorld, transform.localScale), Vector3.Scale(edge.endCorner.positionInWorld, transform.localScale), hits[i].point);
                // The clamp keeps the midpoint strictly between the two corners, never on one of
                // them.
                edge.midPercent = Mathf.Clamp(edge.midPercent, 0.000001f, 0.999999f);
                edge.RecalculateEdgeMidPoints();
            }
        }
    }

    /// <summary>
    /// Projects c onto the line from a to b, so a and b must differ. With a = (0,0,0), b = (2,0,0)
    /// and c = (0.5,1,0), the result is 1 / 4 = 0.25; the off-line y part is ignored.
    /// </summary>
    public static float InverseLerp(Vector3 a, Vector3 b, Vector3 c) {
        Vector3 AB = b - a;
        return Vector3.Dot(c - a, AB) / Vector3.Dot(AB, AB);
    }

    /// <summary>
    /// Snaps value to the nearest multiple of increment. For increment 0.25 the loop builds 0,
    /// 0.25, 0.5, 0.75, 1, and a value of 0.3 lies between 0.25 and 0.5, so it returns 0.25.
    /// </summary>
    public static float RoundEdgePercentage(float value, float increment) {
        List<float> percentages = new List<float>();
        float currentPercentage = 0;
        for (int i = 0; i < 1f / increment + 1f; i++) {
            currentPercentage = (i / (1f / increment));
            percentages.Add(currentPercentage);
        }
        // The match is exact float equality, so only values already on the grid return early.
        if (percentages.Contains(value)) { return (value); }

        List<float> nums = new List<float>();
        percentages.Add(value);
        percentages.Sort();

        // value must lie strictly between the first and last grid values. Otherwise one of these
        // neighbour indices falls outside the list.
        nums.Add(percentages[percentages.IndexOf(value) - 1]);
        nums.Add(percentages[percentages.IndexOf(value) + 1]);

        // On a tie the lower neighbour is returned.
        if (Mathf.Abs(value - nums[1]) < Mathf.Abs(value - nums[0])) {
            return (nums[1]);
        }
        return (nums[0]);
    }

    /// <summary>
    /// Shared corners are the same objects as in neighbouring chunks, so those chunks see the new
    /// state too. Only this chunk is re-meshed here.
    /// </summary>
    public void ChangeEveryCornerState(bool inTerrain, bool updateTerrain = true) {
        for (int i = 0; i < internalCorners.Count; i++) {
            for (int j = 0; j < internalCorners[i].Count; j++) {
                for (int k = 0; k < internalCorners[i][j].Count; k++) {
                    internalCorners[i][j][k].inTerrain = inTerrain;
                }
            }
        }
        if (updateTerrain) { TerrainChanged(); }
    }

    public void ChangeEveryBlockType(TerrainMineralType mineralType, bool updateTerrain = true) {
        for (int i = 0; i < internalBlocks.Count; i++) {
            for (int j = 0; j < internalBlocks[i].Count; j++) {
                for (int k = 0; k < internalBlocks[i][j].Count; k++) {
                    // The mineral must be one of worldInstance.mineralTypes, because
                    // TerrainChanged looks up its submesh with IndexOf.
                    internalBlocks[i][j][k].mineral = mineralType;
                }
            }
        }
        if (updateTerrain) { TerrainChanged(); }
    }

    /// <summary>
    /// When stateTest is true, each block keeps its current terrainState instead of recomputing it
    /// from its corners.
    /// </summary>
    public void TerrainChanged(bool stateTest = false) {



        // Each step is appended to a log file in persistentDataPath, named after
        // worldInstance.date.
        System.IO.File.AppendAllText(Application.persistentDataPath + "/" + "logDump(" + WorldTerrainManager.worldInstance.date + ").txt", System.Environment.NewLine + "Updating Terrain for Chunk " + transform.localPosition + "." + System.Environment.NewLine);




        // This starts as the same list object as internalEdges, so the blocks' smoothTriangles
        // index it directly. It is replaced below rather than edited, which leaves internalEdges
        // intact.
        referentialMeshVertexHolders = internalEdges;
        referentialMeshTriangles = new List<int>();

        List<Vector3> sharpVertices = new List<Vector3>();
        List<Vector3> smoothVertices = new List<Vector3>();
        List<Vector2> sharpUV = new List<Vector2>();

        // One index list per mineral type, in the same order as mineralTypes, so list i becomes
        // submesh i.
        List<List<int>> mineralMatchTriangleList = new List<List<int>>();
        for (int subMeshIndex = 0; subMeshIndex < WorldTerrainManager.worldInstance.mineralTypes.Count; subMeshIndex++) {
            mineralMatchTriangleList.Add(new List<int>());
        }

        System.IO.File.AppendAllText(Application.persistentDataPath + "/" + "logDump(" + WorldTerrainManager.worldInstance.date + ").txt", "Retrieving Block Data." + System.Environment.NewLine);

        int vertexCount = 0;
        for (int x = 0; x < internalBlocks.Count; x++) {
            for (int y = 0; y < internalBlocks[x].Count; y++) {
                for (int z = 0; z < internalBlocks[x][y].Count; z++) {
                    OldWorldBlockStateDataPackage blockData = internalBlocks[x][y][z].CalculateTrianglesFromBlock(stateTest);
                    referentialMeshTriangles.AddRange(blockData.smoothTriangles);
                    sharpVertices.AddRange(blockData.sharpVertices);
                    sharpUV.AddRange(blockData.sharpUVs);

                    // Sharp vertices are never shared: vertexCount is each new vertex's index in
                    // sharpVertices. SetTriangles reads each list in threes, so a block's vertex
                    // count must be a multiple of three for triangles to stay aligned.
                    for (int i = 0; i < blockData.sharpVertices.Count; i++) {
                        mineralMatchTriangleList[WorldTerrainManager.worldInstance.mineralTypes.IndexOf(internalBlocks[x][y][z].mineral)].Add(vertexCount);
                        vertexCount += 1;
                    }
                }
            }
        }

        System.IO.File.AppendAllText(Application.persistentDataPath + "/" + "logDump(" + WorldTerrainManager.worldInstance.date + ").txt", "Removing Unused Vertices." + System.Environment.NewLine);

        // One entry per triangle index, duplicates included, so this list runs parallel to
        // referentialMeshTriangles.
        List<OldWorldEdge> usedHoldersForExistingVertices = new List<OldWorldEdge>();
        foreach (int index in referentialMeshTriangles) {
            usedHoldersForExistingVertices.Add(referentialMeshVertexHolders[index]);
        }

        // Keeps only used edges, in internalEdges order, then remaps indices. Example: edges [e0,
        // e1, e2, e3] with triangle indices [3, 1, 3] give [e1, e3] and indices [1, 0, 1].
        List<OldWorldEdge> newRefMesh = new List<OldWorldEdge>();
        foreach (OldWorldEdge edge in referentialMeshVertexHolders) {
            if (usedHoldersForExistingVertices.Contains(edge)) {
                newRefMesh.Add(edge);
            }
        }
        referentialMeshVertexHolders = newRefMesh;
        referentialMeshTriangles = new List<int>();
        foreach (OldWorldEdge edge in usedHoldersForExistingVertices) {
            referentialMeshTriangles.Add(newRefMesh.IndexOf(edge));
        }

        System.IO.File.AppendAllText(Application.persistentDataPath + "/" + "logDump(" + WorldTerrainManager.worldInstance.date + ").txt", "Creating Smooth Mesh... ");
        foreach (OldWorldEdge edge in referentialMeshVertexHolders) {
            // Midpoints already carry the world scale, so the chunk position is scaled the same
            // way before subtracting. This places vertices in chunk-local space, matching the
            // sharp vertices.
            smoothVertices.Add(edge.midpointPositionRandom - new Vector3(transform.localPosition.x * WorldTerrainManager.worldInstance.transform.localScale.x, transform.localPosition.y * WorldTerrainManager.worldInstance.transform.localScale.y, transform.localPosition.z * WorldTerrainManager.worldInstance.transform.localScale.z));
        }
        Mesh smoothMesh = new Mesh {
            vertices = smoothVertices.ToArray(),
            triangles = referentialMeshTriangles.ToArray()
        };
        System.IO.File.AppendAllText(Application.persistentDataPath + "/" + "logDump(" + WorldTerrainManager.worldInstance.date + ").txt", "...Finished Smooth Mesh." + System.Environment.NewLine);

        smoothMesh.RecalculateBounds();
        smoothMesh.RecalculateNormals();

        System.IO.File.AppendAllText(Application.persistentDataPath + "/" + "logDump(" + WorldTerrainManager.worldInstance.date + ").txt", "Creating Sharp Mesh... ");
        Mesh sharpMesh = new Mesh {
            vertices = sharpVertices.ToArray(),
            uv = sharpUV.ToArray()
        };
        // Submesh i is drawn with materials[i], and both come from mineralTypes[i].
        sharpMesh.subMeshCount = WorldTerrainManager.worldInstance.mineralTypes.Count;
        Material[] materials = new Material[mineralMatchTriangleList.Count];
        for (int i = 0; i < mineralMatchTriangleList.Count; i++) {
            materials[i] = WorldTerrainManager.worldInstance.mineralTypes[i].material;
            sharpMesh.SetTriangles(mineralMatchTriangleList[i], i);
        }
        this.meshRenderer.materials = materials;
        System.IO.File.AppendAllText(Application.persistentDataPath + "/" + "logDump(" + WorldTerrainManager.worldInstance.date + ").txt", "...Finished Sharp Mesh." + System.Environment.NewLine);

        sharpMesh.RecalculateBounds();
        sharpMesh.RecalculateNormals();

        System.IO.File.AppendAllText(Application.persistentDataPath + "/" + "logDump(" + WorldTerrainManager.worldInstance.date + ").txt", "Setting Meshes." + System.Environment.NewLine);

        // The meshes of the last update are destroyed as they are replaced.
        Destroy(this.meshFilter.sharedMesh);
        Destroy(this.meshCollider.sharedMesh);
        // The sharp mesh renders, while the smooth mesh with merged vertices becomes the collider.
        this.meshFilter.mesh = sharpMesh;
        this.meshCollider.sharedMesh = smoothMesh;
    }

    /// <summary>
    /// The cross product follows the corner order, so swapping two corners flips the normal. A
    /// zero-area triangle gives a zero vector.
    /// </summary>
    public Vector3 ManuallyFindNormalOfMeshTriangle(Vector3 corner1, Vector3 corner2, Vector3 corner3) {
        Vector3 normal = Vector3.Cross(corner2 - corner1, corner3 - corner1);
        return (normal.normalized);
    }

}

[System.Serializable]
public class OldWorldBlock
{
	public Vector3Int positionInChunk;
	public List<OldWorldCorner> corners = new List<OldWorldCorner>();
	public List<int> edgeIndices = new List<int>();
	public List<int> triangles = new List<int>();
	public int terrainState;
	/// <summary>
	/// This initialiser reads worldInstance, so a block can only be constructed once the world
	/// instance and at least one mineral type exist.
	/// </summary>
	public TerrainMineralType mineral = WorldTerrainManager.worldInstance.mineralTypes[0];
	public Chunk myChunk;

	public Mesh mesh = new Mesh();

    public OldWorldBlockStateDataPackage CalculateTrianglesFromBlock(bool stateTest = false) {
        OldWorldBlockStateDataPackage returnable = new OldWorldBlockStateDataPackage();

        if (!stateTest) {
            terrainState = 0;
            // A corner that is not in terrain sets bit i. With only corners 0 and 3 outside
            // terrain, the state is 1 + 8 = 9. Eight bits give states 0 to 255.
            for (int i = 0; i < 8; i++) {
                int addable = 0;
                if (!corners[i].inTerrain) {
                    addable = 1;
                }
                terrainState += (int)Mathf.Pow(2, i) * addable;
            }
        }

        List<int> edgeReferences = new List<int>();
        // Each state row has 15 slots, and −1 marks an unused slot. The other values are positions
        // in this block's edgeIndices.
        for (int i = 0; i < 15; i++) { //Relatively Edge Indices
            if (TerrainConfigurationArray.terrainArray3D[terrainState, i] != -1) {
                edgeReferences.Add(TerrainConfigurationArray.terrainArray3D[terrainState, i]); //Edge Data list
            }
        }

        for (int i = 0; i < edgeReferences.Count; i++) {
            // The stored value is an index into the chunk's internalEdges. The sharp vertex is
            // that edge's random midpoint moved into chunk-local space.
            returnable.smoothTriangles.Add(edgeIndices[edgeReferences[i]]); //Relatively Vertice Data Indices
            returnable.sharpVertices.Add(myChunk.internalEdges[returnable.smoothTriangles[returnable.smoothTriangles.Count - 1]].midpointPositionRandom - Vector3.Scale(myChunk.transform.localPosition, WorldTerrainManager.worldInstance.transform.localScale));
        }
        return (returnable);
    }
}

public class OldWorldBlockStateDataPackage {
    /// <summary>
    /// Indices into the chunk's internalEdges, which TerrainChanged uses as its starting vertex
    /// list.
    /// </summary>
    public List<int> smoothTriangles = new List<int>(); // Relative to Refrential Mesh / Chunk Triangle List
    public List<Vector3> sharpVertices = new List<Vector3>();
    public List<Vector2> sharpUVs = new List<Vector2>();

}

[System.Serializable]
public class OldWorldCorner
{
	/// <summary>
	/// Whole block coordinates in the chunks' parent space, before the world scale is applied.
	/// </summary>
	public Vector3Int positionInWorld = new Vector3Int(0, 0, 0);
	public bool inTerrain = false;
	/// <summary>
	/// Set only when debug corner drawing is on when the corner is created.
	/// </summary>
	public BlockCorner debugCorner;
}

[System.Serializable]
public class OldWorldEdge
{
	public Vector3 midpointPosition = new Vector3(0f, 0f, 0f);
	public Vector3 midpointPositionRandom = new Vector3(0f, 0f, 0f);
	public OldWorldCorner startCorner;
	public OldWorldCorner endCorner;
	/// <summary>
	/// Fraction of the way from startCorner to endCorner where the midpoint sits.
	/// AdjustEdgeToCollider changes it.
	/// </summary>
	public float midPercent = 0.5f;
    public int timesUsedForTriangles = 0;

    /// <summary>
    /// Moves the midpoint but keeps the random offset. Example: corners (0,0,0) and (1,0,0),
    /// midPercent 0.25 and world scale 2 give a midpoint of (0.5,0,0), and midpointPositionRandom
    /// keeps its previous offset from that point.
    /// </summary>
    public void RecalculateEdgeMidPoints() {
        Vector3 lastRandomHolder = midpointPositionRandom - midpointPosition;
        midpointPosition = Vector3.Lerp((Vector3)startCorner.positionInWorld, (Vector3)endCorner.positionInWorld, midPercent);
        midpointPosition = new Vector3(midpointPosition.x * WorldTerrainManager.worldInstance.transform.localScale.x, midpointPosition.y * WorldTerrainManager.worldInstance.transform.localScale.y, midpointPosition.z * WorldTerrainManager.worldInstance.transform.localScale.z);
        midpointPositionRandom = midpointPosition + lastRandomHolder;
    }
}
