/*
 * Builds and tracks a grid of terrain chunks, and offers hotkeys and debug drawing for them. Awake
 * publishes the instance through the static worldInstance. When generateWorld is set, Start calls
 * CreateChunk for each pending HypotheticalChunkData entry, then calls GlobalTerrainChanged to
 * notify every created chunk. CreateChunk grows the jagged internalChunks grid, instantiates and
 * sets up the chunk, and consumes any pending entry at the same position to set the chunk's corner
 * state and minerals. The DEBUG_ methods walk internalChunks or the pending list and draw timed
 * lines and crosses, and F5 and F6 call TerrainSaveLoader's save and load.
 */
using System.Collections.Generic;
using System.IO;
using TMPro;
using UnityEngine;
using UnityEngine.Rendering;

public class WorldTerrainManager : MonoBehaviour
{
    [Header("World Settings")]
    [SerializeField]
    public int ChunkSize_InBlocks = 1;

    [SerializeField]
    private bool generateWorld;

    [Header("Chunks")]
    [HideInInspector]
    public List<List<List<Chunk>>> internalChunks = new List<List<List<Chunk>>>();

    [SerializeField]
    public List<HypotheticalChunkData> hypotheticalChunkDataCollection = new List<HypotheticalChunkData>();

    [Header("Attachments")]
    [HideInInspector]
    public static WorldTerrainManager worldInstance;

    [SerializeField]
    private GameObject cornerDebugPrefab;

    [SerializeField]
    private GameObject chunkPrefab;

    [SerializeField]
    public CookieCutterManager cookieCutterManager;

    [SerializeField]
    public GravityHolderManager gravityHolderManager;

    [SerializeField]
    public GameObject chunkManager;

    [SerializeField]
    public float cornerRelativeRandomness;

    [SerializeField]
    public bool isCaveByDefault;

    [SerializeField]
    public LayerMask cookieMask;

    [SerializeField]
    public List<TerrainMineralType> mineralTypes;

    [Header("DEBUG")]
    [SerializeField]
    public bool DEBUG_showBlockStates;

    [SerializeField]
    public bool DEBUG_showChunkGeneration;

    [SerializeField]
    public bool DEBUG_DrawCornerCheckers;

    [SerializeField]
    public bool DEBUG_ShowCookieWires;

    [SerializeField]
    public Vector3 DEBUG_chunkGeometryCoordinate = new Vector3(0,0,0);

    [SerializeField]
    public Vector3 DEBUG_blockGeometryCoordinate = new Vector3(0,0,0);

    [SerializeField]
    private bool DEBUG_GenerateStateMarkers;

    /// <summary>
    /// Inserted into the log file name used by CreateChunk, so each distinct value writes to its
    /// own log file.
    /// </summary>
    public string date = "";

    private void Awake()
    {
        worldInstance = this;
    }

    private void Start()
    {
        Debug.Log("Time since start: " + Time.realtimeSinceStartup);
        if (generateWorld)
        {
            // The foreach holds the list object read at loop start. CreateChunk replaces the field
            // with a filtered copy instead of removing from this list, so the loop visits every
            // original entry without a collection-modified error.
            foreach (HypotheticalChunkData chunkData in hypotheticalChunkDataCollection)
            {
                // This product is exactly what CreateChunk compares against when it looks for
                // pending data, so each chunk created here picks up its own entry.
                CreateChunk(chunkData.positionInWorld * ChunkSize_InBlocks, chunkData.positionInWorld, null, null);
            }
            // CreateChunk does not call TerrainChanged itself, so this single pass notifies each
            // chunk after the whole set exists.
            GlobalTerrainChanged();
        }
    }

    private void Update()
    {
        if (Input.GetKeyDown("f5"))
        {
            TerrainSaveLoader.SaveTerrain();
        }
        if (Input.GetKeyDown("f6"))
        {
            TerrainSaveLoader.LoadTerrain();
        }

        // Debug marker row: 52 chunks at grid (x,0,0), with the first five blocks along x in each
        // given consecutive states. That is 260 blocks, so states 0 to 255 land on the first 256
        // blocks, and blocks 1 to 4 of chunk 51 keep their own states.
        if (Input.GetKeyDown("space") && DEBUG_GenerateStateMarkers)
        {
            int i = 0;
            for (int x = 0; x < 52; x++)
            {
                // Takes grid slots (x,0,0), replacing whatever chunk those slots held, and
                // consumes any pending data at those positions.
                Chunk newChunk = CreateChunk(new Vector3Int(x* ChunkSize_InBlocks, 0,0), new Vector3Int(x, 0, 0), null, null);

                for (int x2 = 0; x2 < 5; x2++)
                {
                    if(i < 256)
                    {
                        // Requires each chunk to have at least five blocks along x and at least
                        // one along y and z, or the indexing throws.
                        newChunk.internalBlocks[x2][0][0].terrainState = i;
                        Debug.Log(newChunk.internalBlocks[x2][0][0].terrainState);
                    }
                    i++;
                }
                // Passes true here, while GlobalTerrainChanged and RestoreAllEdges pass false.
                newChunk.TerrainChanged(true);

            }
        }
    }

    public void GlobalTerrainChanged()
    {
        for(int internalX = 0; internalX < internalChunks.Count; internalX++)
        {
            for (int internalY = 0; internalY < internalChunks[internalX].Count; internalY++)
            {
                for(int internalZ = 0; internalZ < internalChunks[internalX][internalY].Count; internalZ++)
                {
                    // Null slots come from CreateChunk's padding, so only created chunks are
                    // notified.
                    if(internalChunks[internalX][internalY][internalZ] != null)
                        internalChunks[internalX][internalY][internalZ].TerrainChanged(false);
                }
            }
        }
    }

    /// <summary>
    /// Registers a new chunk at grid slot internalChunkCoord and places it at block position
    /// position under chunkManager. Pending data is found only when position equals the coordinate
    /// times ChunkSize_InBlocks. Coordinates must be non-negative: for a negative value the padding
    /// loops never run, and the indexing then throws.
    /// </summary>
    public Chunk CreateChunk(Vector3Int position, Vector3Int internalChunkCoord, Cookie cookie, Collider cookieCollider)
    {
        // Appends to a per-date log in persistentDataPath. The three lines written per chunk mark
        // the attempt, the setup and the completion, so a missing later line shows which stage did
        // not finish.
        File.AppendAllText(Application.persistentDataPath + "/logDump(" + date + ").txt", 
            "Attempting to create chunk" + position + "." + System.Environment.NewLine);

        // Pads each level only as far as the coordinate needs. From an empty grid, coordinate
        // (2,1,3) adds three x lists, two y lists under x=2 and four null slots under [2][1], and
        // then slot [2][1][3] is filled.
        while (internalChunks.Count-1 < internalChunkCoord.x)
        {
            internalChunks.Add(new List<List<Chunk>>());
        }

        while(internalChunks[internalChunkCoord.x].Count - 1 < internalChunkCoord.y)
        {
            internalChunks[internalChunkCoord.x].Add(new List<Chunk>());
        }

        while(internalChunks[internalChunkCoord.x][internalChunkCoord.y].Count - 1 < internalChunkCoord.z)
        {
            // Padded z slots stay null until a chunk is created for them.
            internalChunks[internalChunkCoord.x][internalChunkCoord.y].Add(null);
        }


        Chunk myChunk = Instantiate(chunkPrefab).GetComponent<Chunk>();
        myChunk.gameObject.name = "Chunk " + position;
        myChunk.transform.SetParent(chunkManager.transform);
        myChunk.transform.localPosition = position;
        myChunk.SetupChunk();
        // Any chunk already in this slot is replaced in the grid; it is not destroyed here.
        internalChunks[internalChunkCoord.x][internalChunkCoord.y][internalChunkCoord.z] = myChunk;

        File.AppendAllText(Application.persistentDataPath + "/logDump(" + date + ").txt", 
            "Successfully setup chunk" + position + "." + System.Environment.NewLine);

        
#region Edge/Corner Ownership
        // Corner state for the whole chunk, defaulting to isCaveByDefault unless a pending entry
        // overrides it.
        bool cornersInTerrain = isCaveByDefault;
#endregion
#region Hypothetical Chunk Data
        bool hypotheticalChunkDataFound = false;
        // Filters into a copy instead of removing from the field's list, so a caller iterating
        // that list, as Start does, is not disturbed.
        List<HypotheticalChunkData> newHypotheticalChunkData = new List<HypotheticalChunkData>(hypotheticalChunkDataCollection);
        HypotheticalChunkData foundChunkData = null;
        foreach(var chunkData in hypotheticalChunkDataCollection)
        {
            // When several entries match, all of them are removed and the last one wins.
            if (chunkData.positionInWorld*ChunkSize_InBlocks == position)
            {
                foundChunkData = chunkData;
                newHypotheticalChunkData.Remove(chunkData);
            }
        }
        hypotheticalChunkDataCollection = newHypotheticalChunkData;
        if(foundChunkData != null)
        {
            cornersInTerrain = foundChunkData.inTerrain;
            // The entry supplies both the corner state and the mineral layout; without a matching
            // entry, ApplyMineralMatrix is not called.
            myChunk.ApplyMineralMatrix(foundChunkData.mineralMatrix);
            hypotheticalChunkDataFound = true;
        }
#endregion

#region Visualization_Testing
        // Draws the chunk cube's four body diagonals for five seconds, yellow without pending data
        // and green with it. The points are scaled by this object's localScale.
        if (DEBUG_showChunkGeneration)
        {
            Color myColor = Color.yellow;
            if (hypotheticalChunkDataFound)
                myColor = Color.green;

            Debug.DrawLine(Vector3.Scale(myChunk.transform.localPosition + ChunkSize_InBlocks * new Vector3(0, 0, 0), transform.localScale), Vector3.Scale(myChunk.transform.localPosition + ChunkSize_InBlocks * new Vector3(1, 1, 1), transform.localScale), myColor, 5f);
            Debug.DrawLine(Vector3.Scale(myChunk.transform.localPosition + ChunkSize_InBlocks * new Vector3(0, 0, 1), transform.localScale), Vector3.Scale(myChunk.transform.localPosition + ChunkSize_InBlocks * new Vector3(1, 1, 0), transform.localScale), myColor, 5f);
            Debug.DrawLine(Vector3.Scale(myChunk.transform.localPosition + ChunkSize_InBlocks * new Vector3(1, 0, 0), transform.localScale), Vector3.Scale(myChunk.transform.localPosition + ChunkSize_InBlocks * new Vector3(0, 1, 1), transform.localScale), myColor, 5f);
            Debug.DrawLine(Vector3.Scale(myChunk.transform.localPosition + ChunkSize_InBlocks * new Vector3(1, 0, 1), transform.localScale), Vector3.Scale(myChunk.transform.localPosition + ChunkSize_InBlocks * new Vector3(0, 1, 0), transform.localScale), myColor, 5f);

        }
#endregion
        // Runs last, so the corner state chosen above is applied to the chunk after setup and
        // minerals. The callers in this class notify the chunk afterwards.
        myChunk.ChangeEveryCornerState(cornersInTerrain, false);

        File.AppendAllText(Application.persistentDataPath + "/logDump(" + date + ").txt", 
            "Successfully created chunk" + position + "." + System.Environment.NewLine + System.Environment.NewLine);

        return myChunk;
    }

    public void DEBUG_ShowCornerStates()
    {
        // FindAllCornersInWorld lists each corner once, so each cross below is drawn once: red
        // when inTerrain and cyan otherwise, offset by localPosition and then scaled.
        float cornersDrawn = 0;
        foreach (OldWorldCorner checkerCorner in FindAllCornersInWorld())
        {
            cornersDrawn+=1;
            Color myColor = new Color(0, 1, 1, 1);
            if (checkerCorner.inTerrain)
                myColor = new Color(1, 0, 0, 1);
            DEBUG_CrossDrawer.Instance.DEBUG_DrawVariablePointCross(Vector3.Scale(transform.localPosition + checkerCorner.positionInWorld, transform.localScale), myColor,true, 0.1f, 0.1f, 10);
        }

        Debug.Log("Successfully drew " + cornersDrawn + " corners.");
    }

    public void DEBUG_ShowEdges()
    {
        float edgesDrawn = 0;

        // Edges are gathered first so the palette can be sized to the total count before any
        // drawing.
        List<OldWorldEdge> edgesCollector = new List<OldWorldEdge>();

        for(int internalX = 0; internalX < internalChunks.Count; internalX++)
        {
            for(int internalY = 0; internalY < internalChunks[internalX].Count; internalY++)
            {
                for(int internalZ = 0; internalZ < internalChunks[internalX][internalY].Count; internalZ++)
                {
                    if (internalChunks[internalX][internalY][internalZ] != null)
                    {
                        foreach(var edge in internalChunks[internalX][internalY][internalZ].internalEdges)
                            edgesCollector.Add(edge);
                    }
                }
            }
        }

        // One extra colour because edgesDrawn is incremented before it is used as an index, so indices
        // run from 1 to the edge count. With 3 edges the palette has 4 colours and uses 1, 2 and
        // 3.
        List<Color> colorPalette = DEBUG_CrossDrawer.Instance.RainbowColorPalette(edgesCollector.Count + 1);

        foreach(var edge in edgesCollector)
        {
            edgesDrawn++;
            // Edge ends are offset by this object's localPosition and scaled by its localScale,
            // like the corner crosses above.
            Vector3 cornerPosA = Vector3.Scale(transform.localPosition + edge.startCorner.positionInWorld,transform.localScale);
            Vector3 cornerPosB = Vector3.Scale(transform.localPosition + edge.endCorner.positionInWorld, transform.localScale);
            Debug.DrawLine(cornerPosA, cornerPosB, colorPalette[(int)edgesDrawn], 15f);
            DEBUG_CrossDrawer.Instance.DEBUG_DrawVariablePointCross(edge.midpointPositionRandom + transform.localPosition, colorPalette[(int)edgesDrawn], false, 0.1f, 0.1f, 10);
        }

        Debug.Log("Successfully drew " + edgesDrawn + " edges.");
    }

    public void DEBUG_ShowBlockStates()
    {
        for (int internalX = 0; internalX < internalChunks.Count; internalX++)
        {
            for (int internalY = 0; internalY < internalChunks[internalX].Count; internalY++)
            {
                foreach (Chunk chunk in internalChunks[internalX][internalY])
                {
                    if (chunk != null)
                    {
                        for (int chunkX = 0; chunkX < chunk.internalBlocks.Count; chunkX++)
                        {
                            for (int chunkY = 0; chunkY < chunk.internalBlocks[chunkX].Count; chunkY++)
                            {
                                foreach (OldWorldBlock block in chunk.internalBlocks[chunkX][chunkY])
                                {
                                    // Colour is derived from the block's block-space position,
                                    // measured against the grid extent at this chunk's column and
                                    // row times ChunkSize_InBlocks.
                                    Color myColor = DEBUG_CrossDrawer.Instance.DEBUG_ConvertVectorToColor(block.positionInChunk + chunk.transform.localPosition,
                                        new Vector3(internalChunks.Count, internalChunks[internalX].Count, internalChunks[internalX][internalY].Count)* ChunkSize_InBlocks,
                                        1);

                                    GUIStyle blockColorStyleOnGUI = new GUIStyle();
                                    blockColorStyleOnGUI.normal.textColor = myColor;
                                }
                            }
                        }
                    }
                }
            }
        }
    }

    public void DEBUG_ShowBlockTypes()
    {
        for (int internalX = 0; internalX < internalChunks.Count; internalX++)
        {
            for (int internalY = 0; internalY < internalChunks[internalX].Count; internalY++)
            {
                for (int internalZ = 0; internalZ < internalChunks[internalX][internalY].Count; internalZ++)
                {
                    if(internalChunks[internalX][internalY][internalZ] != null)
                    {
                        for (int chunkX = 0; chunkX < internalChunks[internalX][internalY][internalZ].internalBlocks.Count; chunkX++)
                        {
                            for (int chunkY = 0; chunkY < internalChunks[internalX][internalY][internalZ].internalBlocks[chunkX].Count; chunkY++)
                            {
                                for (int chunkZ = 0; chunkZ < internalChunks[internalX][internalY][internalZ].internalBlocks[chunkX][chunkY].Count; chunkZ++)
                                {
                                    // Every block with a state other than 255 must have a mineral
                                    // with a material, because the cross takes its colour from it.
                                    if (internalChunks[internalX][internalY][internalZ].internalBlocks[chunkX][chunkY][chunkZ].terrainState != 255)
                                    {
                                        // The 0.5 offset centres the cross in a one-unit block
                                        // cell; this position is not scaled by localScale.
                                        DEBUG_CrossDrawer.Instance.DEBUG_DrawVariablePointCross(internalChunks[internalX][internalY][internalZ].transform.localPosition + internalChunks[internalX][internalY][internalZ].internalBlocks[chunkX][chunkY][chunkZ].positionInChunk + new Vector3(0.5f, 0.5f, 0.5f), internalChunks[internalX][internalY][internalZ].internalBlocks[chunkX][chunkY][chunkZ].mineral.material.color, false, 0.1f, 0.1f, 10);
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }
    }

    public void DEBUG_ShowImpliedChunks()
    {
        // Only entries that CreateChunk has not yet consumed remain, so this draws chunks that are
        // planned but not created, red for inTerrain and cyan otherwise.
        foreach (var chunkInfo in hypotheticalChunkDataCollection)
        {

            Color myColor = new Color(0, 1, 1, 1);
            if (chunkInfo.inTerrain)
                myColor = new Color(1, 0, 0, 1);

            Debug.DrawLine(Vector3.Scale(chunkInfo.positionInWorld * ChunkSize_InBlocks + ChunkSize_InBlocks * new Vector3(0, 0, 0), transform.localScale), Vector3.Scale(chunkInfo.positionInWorld * ChunkSize_InBlocks + ChunkSize_InBlocks * new Vector3(1, 1, 1), transform.localScale), myColor, 5f);
            Debug.DrawLine(Vector3.Scale(chunkInfo.positionInWorld * ChunkSize_InBlocks + ChunkSize_InBlocks * new Vector3(0, 0, 1), transform.localScale), Vector3.Scale(chunkInfo.positionInWorld * ChunkSize_InBlocks + ChunkSize_InBlocks * new Vector3(1, 1, 0), transform.localScale), myColor, 5f);
            Debug.DrawLine(Vector3.Scale(chunkInfo.positionInWorld * ChunkSize_InBlocks + ChunkSize_InBlocks * new Vector3(1, 0, 0), transform.localScale), Vector3.Scale(chunkInfo.positionInWorld * ChunkSize_InBlocks + ChunkSize_InBlocks * new Vector3(0, 1, 1), transform.localScale), myColor, 5f);
            Debug.DrawLine(Vector3.Scale(chunkInfo.positionInWorld * ChunkSize_InBlocks + ChunkSize_InBlocks * new Vector3(1, 0, 1), transform.localScale), Vector3.Scale(chunkInfo.positionInWorld * ChunkSize_InBlocks + ChunkSize_InBlocks * new Vector3(0, 1, 0), transform.localScale), myColor, 5f);

            for (int chunkX = 0; chunkX < chunkInfo.mineralMatrix.Count; chunkX++)
            {
                for (int chunkY = 0; chunkY < chunkInfo.mineralMatrix[chunkX].Count; chunkY++)
                {
                    for (int chunkZ = 0; chunkZ < chunkInfo.mineralMatrix[chunkX][chunkY].Count; chunkZ++)
                    {
                        // Each mineral cell gets a cross at its block position inside the planned
                        // chunk, in that mineral's material colour.
                        DEBUG_CrossDrawer.Instance.DEBUG_DrawVariablePointCross(Vector3.Scale(chunkInfo.positionInWorld * ChunkSize_InBlocks + new Vector3Int(chunkX,chunkY,chunkZ), transform.localScale), chunkInfo.mineralMatrix[chunkX][chunkY][chunkZ].material.color, false, 0.1f, 0.1f, 10);
                    }
                }
            }
        }
    }

    public void DEBUG_ShowChunkGeometry()
    {
        // The casts truncate the Inspector vector toward zero, so 1.9 selects index 1. The slot
        // must exist and hold a chunk.
        Chunk debugChunk = internalChunks[(int)DEBUG_chunkGeometryCoordinate.x][(int)DEBUG_chunkGeometryCoordinate.y][(int)DEBUG_chunkGeometryCoordinate.z];
        for (int chunkX = 0; chunkX < debugChunk.internalBlocks.Count; chunkX++)
        {
            for (int chunkY = 0; chunkY < debugChunk.internalBlocks[chunkX].Count; chunkY++)
            {
                for (int chunkZ = 0; chunkZ < debugChunk.internalBlocks[chunkX][chunkY].Count; chunkZ++)
                {
                    // Colour comes from the block's index measured against the chunk's block
                    // counts on each axis.
                    Color myColor = DEBUG_CrossDrawer.Instance.DEBUG_ConvertVectorToColor(new Vector3(chunkX, chunkY, chunkZ),
                            new Vector3(debugChunk.internalBlocks.Count, debugChunk.internalBlocks[chunkX].Count, debugChunk.internalBlocks[chunkX][chunkY].Count),
                            1);
                    Debug.DrawLine(Vector3.Scale(debugChunk.internalBlocks[chunkX][chunkY][chunkZ].corners[0].positionInWorld, transform.localScale),Vector3.Scale(debugChunk.internalBlocks[chunkX][chunkY][chunkZ].corners[6].positionInWorld, transform.localScale), myColor, 5f);

                    Debug.DrawLine(Vector3.Scale(debugChunk.internalBlocks[chunkX][chunkY][chunkZ].corners[1].positionInWorld, transform.localScale),Vector3.Scale(debugChunk.internalBlocks[chunkX][chunkY][chunkZ].corners[7].positionInWorld, transform.localScale), myColor, 5f);

                    Debug.DrawLine(Vector3.Scale(debugChunk.internalBlocks[chunkX][chunkY][chunkZ].corners[2].positionInWorld, transform.localScale),Vector3.Scale(debugChunk.internalBlocks[chunkX][chunkY][chunkZ].corners[4].positionInWorld, transform.localScale), myColor, 5f);

                    Debug.DrawLine(Vector3.Scale(debugChunk.internalBlocks[chunkX][chunkY][chunkZ].corners[3].positionInWorld, transform.localScale),Vector3.Scale(debugChunk.internalBlocks[chunkX][chunkY][chunkZ].corners[5].positionInWorld, transform.localScale), myColor, 5f);
                }
            }
        }
    }

    public void DEBUG_ShowBlockGeometry()
    {
        // Selects the block at DEBUG_blockGeometryCoordinate inside the chunk at
        // DEBUG_chunkGeometryCoordinate. Both are truncated to ints and both must be in range.
        OldWorldBlock debugBlock = internalChunks[(int)DEBUG_chunkGeometryCoordinate.x][(int)DEBUG_chunkGeometryCoordinate.y][(int)DEBUG_chunkGeometryCoordinate.z].internalBlocks[(int)DEBUG_blockGeometryCoordinate.x][(int)DEBUG_blockGeometryCoordinate.y][(int)DEBUG_blockGeometryCoordinate.z];


        // One palette colour per corner; the block must have at least eight corners.
        List<Color> colorPalette = DEBUG_CrossDrawer.Instance.RainbowColorPalette(8);

        for(int i = 0; i < 8; i++)
        {
            DEBUG_CrossDrawer.Instance.DEBUG_DrawVariablePointCross(Vector3.Scale(transform.localPosition + debugBlock.corners[i].positionInWorld , transform.localScale), colorPalette[i], true, 0.1f, 0.1f, 10);
        }

        // The twelve edges are reached through edgeIndices into the chunk's internalEdges and
        // shaded from black at i=0 to 11/12 grey at i=11; edge 6, for example, is grey 0.5.
        for (int i = 0; i < 12; i++)
        {
            Color myColor = new Color();
            myColor.r = (float)i / 12;
            myColor.g = (float)i / 12;
            myColor.b = (float)i / 12;
            myColor.a = 1;

            Vector3 cornerPosA = Vector3.Scale(transform.localPosition + debugBlock.myChunk.internalEdges[debugBlock.edgeIndices[i]].startCorner.positionInWorld, transform.localScale);
            Vector3 cornerPosB = Vector3.Scale(transform.localPosition + debugBlock.myChunk.internalEdges[debugBlock.edgeIndices[i]].endCorner.positionInWorld, transform.localScale);
            Debug.DrawLine(cornerPosA, cornerPosB, myColor, 5f);
            DEBUG_CrossDrawer.Instance.DEBUG_DrawVariablePointCross(transform.localPosition + debugBlock.myChunk.internalEdges[debugBlock.edgeIndices[i]].midpointPositionRandom, myColor, false, 0.1f, 0.1f, 10);
        }
    }

    public void DEBUG_RegenerateWorld()
    {
        // Destroys this object's children, which include the markers from CreateDebugCorner. Unity
        // defers the destruction to the end of the frame.
        foreach (Transform child in transform)
        {
            GameObject.Destroy(child.gameObject);
        }

        internalChunks = new List<List<List<Chunk>>>();

        // Start recreates chunks only for entries still pending. Entries consumed by earlier
        // CreateChunk calls are gone, so their chunks are not rebuilt.
        Start();
    }

    /// <summary>
    /// Resets every edge's midPercent to one half and recalculates its midpoints. Each chunk is
    /// notified only after all of its own edges are reset.
    /// </summary>
    public void RestoreAllEdges()
    {
        for (int internalX = 0; internalX < internalChunks.Count; internalX++)
        {
            for (int internalY = 0; internalY < internalChunks[internalX].Count; internalY++)
            {
                for (int internalZ = 0; internalZ < internalChunks[internalX][internalY].Count; internalZ++)
                {
                    if (internalChunks[internalX][internalY][internalZ] != null)
                    {
                        foreach (var connection in internalChunks[internalX][internalY][internalZ].internalEdges)
                        {
                            connection.midPercent = .5f;
                            connection.RecalculateEdgeMidPoints();
                        }
                        internalChunks[internalX][internalY][internalZ].TerrainChanged(false);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Collects the corners of every created chunk. The Contains check lists a corner reached
    /// through several chunks only once, but it scans the whole list each time, so the cost grows
    /// with the square of the corner count.
    /// </summary>
    public List<OldWorldCorner> FindAllCornersInWorld()
    {
        List<OldWorldCorner> downstreamWorldCorners = new List<OldWorldCorner>();

        for (int internalX = 0; internalX < internalChunks.Count; internalX++)
        {
            for (int internalY = 0; internalY < internalChunks[internalX].Count; internalY++)
            {
                for (int internalZ = 0; internalZ < internalChunks[internalX][internalY].Count; internalZ++)
                {
                    if (internalChunks[internalX][internalY][internalZ] != null)
                    {
                        for (int chunkX = 0; chunkX < internalChunks[internalX][internalY][internalZ].internalCorners.Count; chunkX++)
                        {
                            for (int chunkY = 0; chunkY < internalChunks[internalX][internalY][internalZ].internalCorners[chunkX].Count; chunkY++)
                            {
                                foreach (var corner in internalChunks[internalX][internalY][internalZ].internalCorners[chunkX][chunkY])
                                {
                                    if (!downstreamWorldCorners.Contains(corner))
                                        downstreamWorldCorners.Add(corner);
                                }
                            }
                        }
                    }
                }
            }
        }
        return downstreamWorldCorners;
    }


    /// <summary>
    /// Spawns a debug marker under this object at position and links the marker and the corner both
    /// ways, through affectedCorner and debugCorner.
    /// </summary>
    public void CreateDebugCorner(Vector3Int position, OldWorldCorner corner)
    {
        BlockCorner newDebugCorner = Instantiate(cornerDebugPrefab).GetComponent<BlockCorner>();
        newDebugCorner.transform.SetParent(transform);
        newDebugCorner.transform.localPosition = position;
        newDebugCorner.affectedCorner = corner;
        corner.debugCorner = newDebugCorner;
    }
}
