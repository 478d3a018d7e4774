/*
 * Builds a planet's terrain from chunk objects laid on a grid around the planet. Each chunk's
 * corners are flagged in or out of terrain by "cookies": shapes such as a sphere or a Perlin noise
 * threshold that add or carve terrain wherever their predicate holds. GeneratePlanet applies a
 * sphere cookie first, then optionally a cave-carving noise cookie, then optionally jitters corner
 * positions and rebuilds every chunk mesh. The sphere pass creates chunks whose corners straddle
 * the surface and records wholly inside ones in possibleChunks for the noise pass. It then asks
 * each changed chunk and its six face neighbours to match block resolutions, while Block turns
 * eight corner flags into a marching-cubes style table index that yields edge-midpoint vertices.
 */
using System.Collections.Generic;
using UnityEngine;
public class PlanetTerrainGenerator : MonoBehaviour
    {
        /// <summary>
        /// The sphere cookie tests distance against half of this value, so it acts as the planet's
        /// diameter: 100 gives a sphere of radius 50, and the chunk grid spans ceil(50 / chunkSize)
        /// chunks each way from the centre.
        /// </summary>
        [SerializeField]
        public float planetRadius;
        /// <summary>
        /// Grid step between chunk origins and side length of each chunk's test cube; grid keys are
        /// sums of this value and neighbour lookups rebuild them by adding ±chunkSize, so both ways
        /// must produce exactly equal floats.
        /// </summary>
        [SerializeField]
        public float chunkSize;
        /// <summary>
        /// Instantiated by GenerateChunk; its root must carry a PlanetChunk component, which is
        /// fetched right after instantiation.
        /// </summary>
        [SerializeField]
        private GameObject chunkPrefab;
        /// <summary>
        /// Noise frequency handed to the cave cookie, which passes it with each corner position to
        /// GlobalVariables.FindPerlin.
        /// </summary>
        [SerializeField]
        public float perlinScale;
        /// <summary>
        /// Copied into each cookie's resolutionSize, where the sphere cookie's smoothing snaps
        /// corners lying within √3 times this value of the surface. When read from PlayerPrefs it
        /// comes through GetInt, so a stored value is always whole.
        /// </summary>
        [SerializeField]
        public float planetResolution;
        /// <summary>
        /// When set, GeneratePlanet runs a second, terrain-removing noise pass after the sphere
        /// pass.
        /// </summary>
        [SerializeField]
        public bool generateCaves;
        /// <summary>
        /// When set, every chunk processed by GenerateCornersAndBlocksWithCookie ends with the
        /// cookie's MatchCornerPositionsToCookie; of the two cookies, only the sphere moves corners
        /// there.
        /// </summary>
        [SerializeField]
        public bool smoothPlanet;
        /// <summary>
        /// When set, GeneratePlanet offsets every corner in instantiatedCorners and then calls
        /// UpdateTerrain on every chunk.
        /// </summary>
        [SerializeField]
        public bool addRandomness;
        /// <summary>
        /// Largest offset, in either sense, for corners whose position differs from their key,
        /// which is the case for corners snapped onto the sphere by smoothing.
        /// </summary>
        [SerializeField]
        public float surfaceRandomnessScale;
        /// <summary>
        /// Largest offset, in either sense, for corners whose position still equals their key.
        /// </summary>
        [SerializeField]
        public float subterraneanRandomnessScale;
        /// <summary>
        /// Awake writes the stored gravity strength into the GravitationalMass on this transform's
        /// first child, so such a child is needed whenever the GravityStrength key exists.
        /// </summary>
        [Header("Feature Parents")]
        [SerializeField]
        public Transform gravityParent;
        /// <summary>
        /// Every chunk is parented here and placed at its grid key as localPosition.
        /// </summary>
        [SerializeField]
        public Transform chunkParent;
        [SerializeField]
        public Transform planetHologramParent;
        /// <summary>
        /// Gates the whole PlayerPrefs block in Awake; when false, the inspector values are used as
        /// set.
        /// </summary>
        public bool inheritSettingsFromPrefs;

        /// <summary>
        /// Chunks keyed by grid position, the same value used as their localPosition under
        /// chunkParent; replaced by an empty dictionary at the start of GeneratePlanet.
        /// </summary>
        [HideInInspector]
        public Dictionary<Vector3, PlanetChunk> instantiatedChunks = new Dictionary<Vector3, PlanetChunk>();
        /// <summary>
        /// Planet-wide corner table keyed by lattice point in chunkParent space (chunk
        /// localPosition plus block and corner offsets); block transitions search it for neighbour
        /// corners and GeneratePlanet walks it when jittering, while each corner's positionInPlanet
        /// may drift from its key.
        /// </summary>
        [HideInInspector]
        public Dictionary<Vector3, Corner> instantiatedCorners = new Dictionary<Vector3, Corner>();
        /// <summary>
        /// Chunk positions found wholly inside the sphere, recorded by the sphere cookie's chunk
        /// test and later walked by the noise pass, which creates a filled chunk for each one not
        /// yet present.
        /// </summary>
        [HideInInspector]
        public Dictionary<Vector3, HypotheticalChunkData> possibleChunks = new Dictionary<Vector3, HypotheticalChunkData>();

        /// <summary>
        /// Base shape with three hooks: a predicate saying which world points it covers, a chunk
        /// test saying whether a chunk's corners straddle it, and a step that moves corner
        /// positions onto it. The base predicate and chunk test log an error and return false, and
        /// GenerateTerrainWithCookie acts only on the two subclasses.
        /// </summary>
        public class Cookie
        {
            /// <summary>
            /// Lattice spacing used by the sphere's snapping tolerance; defaults to 1.
            /// </summary>
            public float resolutionSize = 1;

            /// <summary>
            /// Value written into a corner's inTerrain when the predicate covers it.
            /// </summary>
            public bool createsTerrain;
            /// <summary>
            /// Switches GenerateCornersAndBlocksWithCookie to the mode where uncovered corners are
            /// set to the opposite state and corners already in the cookie's state are skipped.
            /// </summary>
            public bool infiniteMap;

            public virtual bool DetectChangesForChunk(Vector3 chunkOrigin, float chunkSize, PlanetTerrainGenerator passPlanet = null, Dictionary<Vector3, HypotheticalChunkData> possibleChunks = null)
            {
                Debug.LogError("DetectChangesForChunk() should not be called at base, since it does nothing.");
                return false;
            }
            public virtual bool CollisionPredicate(Vector3 position)
            {
                Debug.LogError("CollisionPredicate() should not be called at base, since it does nothing.");
                return false;
            }
            public virtual void MatchCornerPositionsToCookie(PlanetChunk passChunk)
            {

            }
        }
        public class RadialCookie : Cookie
        {
            public Vector3 origin;
            public float radius;

            /// <summary>
            /// Tests the eight corners of the cube of side chunkSize centred on chunkOrigin and
            /// returns true as soon as one is inside and another outside. A cube wholly inside
            /// returns false but is recorded in possibleChunks; one wholly outside returns false
            /// with nothing recorded. A cube the sphere crosses only between its corners, touching
            /// none of them, is treated like one wholly outside.
            /// </summary>
            public override bool DetectChangesForChunk(Vector3 chunkOrigin, float chunkSize, PlanetTerrainGenerator passPlanet = null, Dictionary<Vector3, HypotheticalChunkData> possibleChunks = null)
            {
                Vector3 minCorner = chunkOrigin - Vector3.one * chunkSize / 2;
                Vector3 maxCorner = chunkOrigin + Vector3.one * chunkSize / 2;

                // The eight entries are every combination of min and max on the three axes.
                List<Vector3> cornerList = new List<Vector3>();
                cornerList.Add(minCorner);
                cornerList.Add(new Vector3(maxCorner.x, minCorner.y, minCorner.z));
                cornerList.Add(new Vector3(minCorner.x, maxCorner.y, minCorner.z));
                cornerList.Add(new Vector3(maxCorner.x, maxCorner.y, minCorner.z));
                cornerList.Add(new Vector3(minCorner.x, minCorner.y, maxCorner.z));
                cornerList.Add(new Vector3(maxCorner.x, minCorner.y, maxCorner.z));
                cornerList.Add(new Vector3(minCorner.x, maxCorner.y, maxCorner.z));
                cornerList.Add(maxCorner);
               
                int trueCounter = 0, falseCounter = 0;
                foreach (Vector3 c in cornerList)
                {
                    if (CollisionPredicate(c))
                        trueCounter++;
                    else
                        falseCounter++;

                    // Two differing corners already prove the surface passes through the cube, so
                    // the rest are not tested.
                    if (trueCounter > 0 && falseCounter > 0)
                        return true;
                }
                // Reached only when all eight corners agree. When all are inside, passPlanet and
                // possibleChunks must be non-null, and Dictionary.Add throws on a repeated key.
                // The key is planet position minus the tested origin; GenerateTerrainWithCookie
                // passes grid offset plus planet position, so the key is the negated grid offset,
                // e.g. offset (16,0,0) is stored as (-16,0,0).
                if(trueCounter > 0)
                {
                    possibleChunks.Add(passPlanet.transform.position - chunkOrigin, new HypotheticalChunkData { inTerrain = true });
                }
                return false;
            }
            /// <summary>
            /// Strictly inside a sphere of radius radius/2 around origin: with radius 100, a point
            /// 49.9 away is inside and one exactly 50 away is not.
            /// </summary>
            public override bool CollisionPredicate(Vector3 position)
            {
                if (Vector3.Distance(position, origin) < radius / 2)
                    return true;
                return false;
            }

            /// <summary>
            /// Snaps each local corner whose world position lies within √3·resolutionSize (one
            /// lattice cube diagonal) of the surface onto the surface along the ray from origin.
            /// The stored position is that surface point relative to origin, not origin plus the
            /// offset. Example: radius 100, resolutionSize 1: a corner 49 from origin (|49 − 50| =
            /// 1 &lt; 1.732) moves to distance 50, while one 47 away stays.
            /// </summary>
            public override void MatchCornerPositionsToCookie(PlanetChunk passChunk)
            {
                foreach (KeyValuePair<Vector3, Corner> pair in passChunk.localCorners)
                {
                    if(Mathf.Abs(Vector3.Distance(pair.Key + passChunk.transform.position, origin) - radius / 2) < Mathf.Pow(3, 0.5f) * resolutionSize)
                    {
                        pair.Value.positionInPlanet = (pair.Key + passChunk.transform.position - origin).normalized * radius/2;
                    }
                }
            }
        }
        /// <summary>
        /// Noise-threshold shape with no chunk-level test and no snapping, so every candidate chunk
        /// is processed and smoothing leaves its corners where they are.
        /// </summary>
        public class PerlinCookie : Cookie
        {
            public bool greaterThan;
            public float cutOff;
            public float perlinScale;
            /// <summary>
            /// Always true, so every possibleChunks entry reaches the chunk-creation step.
            /// </summary>
            public override bool DetectChangesForChunk(Vector3 chunkOrigin, float chunkSize, PlanetTerrainGenerator passPlanet = null, Dictionary<Vector3, HypotheticalChunkData> possibleChunks = null)
            {
                return true;
            }
            /// <summary>
            /// With greaterThan a point is covered when noise exceeds cutOff, otherwise when it is
            /// below; a value exactly equal to cutOff is covered in neither mode.
            /// </summary>
            public override bool CollisionPredicate(Vector3 position)
            {
                if(greaterThan)
                {
                    if (GlobalVariables.FindPerlin(position, perlinScale) > cutOff)
                        return true;
                }
                else if(GlobalVariables.FindPerlin(position, perlinScale) < cutOff)
                    return true;
                return false;
            }

            public override void MatchCornerPositionsToCookie(PlanetChunk passChunk)
            {

            }
        }

        /// <summary>
        /// positionInPlanet is the point meshing interpolates between and can drift from the
        /// dictionary key through smoothing and jitter; inTerrain is the flag that builds the cube
        /// index.
        /// </summary>
        public class Corner
        {
            public Vector3 positionInPlanet;
            public bool inTerrain;
        }

        /// <summary>
        /// One marching cell of a chunk; its eight corners sit in localCorners under keys of
        /// ±size/2 on each axis, which FindTerrainStateForData looks up by exact Vector3 equality.
        /// </summary>
        public class Block
        {
            public PlanetChunk myChunk;

            /// <summary>
            /// Offset of the block centre from its chunk; added to the chunk's localPosition to
            /// reach instantiatedCorners keys.
            /// </summary>
            public Vector3 positionInChunk;
            public float size = 1f;
            [SerializeField]
            public Dictionary<Vector3, Corner> localCorners = new Dictionary<Vector3, Corner>();
            public Mesh mesh = new Mesh();
            /// <summary>
            /// One entry per face that borders finer corners. The single non-zero component among
            /// x, y and z is read as that face's signed offset from the block centre, e.g. size/2
            /// in z for the +z face; w is not read here.
            /// </summary>
            public List<Vector4> transitionaryFaces = new List<Vector4>();
            public TerrainMineralType mineral;

            /// <summary>
            /// The twelve cube edges as pairs of corner offsets on a unit cube centred at zero; the
            /// list index is the edge number stored in terrainArray3D. Entries 0–3 lie on the
            /// bottom face (y = −0.5), 4–7 repeat them on the top face, and 8–11 are the vertical
            /// edges.
            /// </summary>
            public static List<Vector3[]> edgeIndices = new List<Vector3[]> 
            {
                new Vector3[] {new Vector3(-0.5f, -0.5f, -0.5f), new Vector3(-0.5f, -0.5f, 0.5f)},
                new Vector3[] {new Vector3(-0.5f, -0.5f, 0.5f), new Vector3(0.5f, -0.5f, 0.5f)},
                new Vector3[] {new Vector3(0.5f, -0.5f, -0.5f), new Vector3(0.5f, -0.5f, 0.5f)},
                new Vector3[] {new Vector3(-0.5f, -0.5f, -0.5f), new Vector3(0.5f, -0.5f, -0.5f)},

                new Vector3[] {new Vector3(-0.5f, 0.5f, -0.5f), new Vector3(-0.5f, 0.5f, 0.5f)},
                new Vector3[] {new Vector3(-0.5f, 0.5f, 0.5f), new Vector3(0.5f, 0.5f, 0.5f)},
                new Vector3[] {new Vector3(0.5f, 0.5f, -0.5f), new Vector3(0.5f, 0.5f, 0.5f)},
                new Vector3[] {new Vector3(-0.5f, 0.5f, -0.5f), new Vector3(0.5f, 0.5f, -0.5f)},

                new Vector3[] {new Vector3(-0.5f, -0.5f, -0.5f), new Vector3(-0.5f, 0.5f, -0.5f)},
                new Vector3[] {new Vector3(-0.5f, -0.5f, 0.5f), new Vector3(-0.5f, 0.5f, 0.5f)},
                new Vector3[] {new Vector3(0.5f, -0.5f, 0.5f), new Vector3(0.5f, 0.5f, 0.5f)},
                new Vector3[] {new Vector3(0.5f, -0.5f, -0.5f), new Vector3(0.5f, 0.5f, -0.5f)}
            };
            /// <summary>
            /// Builds triangles for this block into a fresh package. With no transitionary face,
            /// the block's own eight corners are meshed directly. With exactly one, the block is
            /// cut into a grid of sub-cells matching the neighbour's corner spacing on that face,
            /// each sub-cell's corners are read from instantiatedCorners, and every sub-cell is
            /// meshed on its own. For the +z face, crossing points are first pinned to the coarse
            /// block's outline. With two or more faces the package comes back empty.
            /// </summary>
            public BlockStateDataPackage CalculateTrianglesFromBlock()
            {
                BlockStateDataPackage package = new BlockStateDataPackage();

                if (transitionaryFaces.Count == 0)
                {
                    FindTerrainStateForData(localCorners, size, package);
                }
                else if(transitionaryFaces.Count == 1)
                {
                    Debug.Log("hi");
                    // The search starts at half the block size and halves while
                    // instantiatedCorners holds a corner a half-step in from the face, so it ends
                    // at the neighbour's corner spacing. Example, size 1 on an x face: a neighbour
                    // with corners every 0.25 has one at 0.25, so the step drops to 0.25, and with
                    // none at 0.125 it stops there; with neighbour spacing 0.5 there is no corner
                    // at 0.25 and the step stays 0.5.
                    float detectionResolution = size / 2;
                    if(transitionaryFaces[0].x != 0)
                    {
                        while (myChunk.myPlanet.instantiatedCorners.ContainsKey( myChunk.transform.localPosition + positionInChunk + new Vector3(transitionaryFaces[0].x, detectionResolution / 2, detectionResolution / 2)))
                        {
                            detectionResolution /= 2;
                        }
                    }
                    else if (transitionaryFaces[0].y != 0)
                    {
                        while (myChunk.myPlanet.instantiatedCorners.ContainsKey(myChunk.transform.localPosition + positionInChunk + new Vector3(detectionResolution / 2, transitionaryFaces[0].y, detectionResolution / 2)))
                        {
                            detectionResolution /= 2;
                        }
                    }
                    else if (transitionaryFaces[0].z != 0)
                    {
                        while (myChunk.myPlanet.instantiatedCorners.ContainsKey(myChunk.transform.localPosition + positionInChunk + new Vector3(detectionResolution / 2, detectionResolution / 2, transitionaryFaces[0].z)))
                        {
                            detectionResolution /= 2;
                        }
                    }

                    // Sub-cells keyed by their centre (i, j) across the face plane; for the z face
                    // i runs along x and j along y. Each value holds eight corners keyed by
                    // ±detectionResolution/2 offsets, the shape FindTerrainStateForData expects.
                    Dictionary<Vector2, Dictionary<Vector3, Corner>> normalisedQuarterBlocks = new Dictionary<Vector2, Dictionary<Vector3, Corner>>();
                    // Centres run from −size/2 + step/2 in steps of detectionResolution. With size
                    // 1 and step 0.5 that gives −0.25 and 0.25, so 2×2 sub-cells; with step 0.25
                    // it gives 4×4. The upper bound of size/2 + step/2 stops before the first
                    // centre past the block.
                    for (float i = -size / 2 + detectionResolution / 2; i < size / 2 + detectionResolution / 2; i += detectionResolution)
                    {
                        for (float j = -size / 2 + detectionResolution / 2; j < size / 2 + detectionResolution / 2; j += detectionResolution)
                        {
                            Dictionary<Vector3, Corner> localDictionaryCorners = new Dictionary<Vector3, Corner>();

                            if (transitionaryFaces[0].x != 0)
                            {
                                // Each of the three nested loops visits −0.5 and 0.5, so eight
                                // corners are added. flip only reverses the visiting order of x on
                                // every second pass, and the set of keys is the same either way.
                                bool flip = false;
                                for (float z = -.5f; z < 0.6f; z++)
                                {
                                    for (float y = -.5f; y < 0.6f; y++)
                                    {
                                        for (float x = -0.5f; x < 0.6f; x++)
                                        {
                                            float valueX = x;
                                            if (flip)
                                            {
                                                valueX = -x;
                                            }
                                            // The sub-cell centre sits half a step inside the
                                            // face, at Sign(face)·(|face| − step/2) on the face
                                            // axis, and the corner offset is added to it. Example:
                                            // size 1, face x = 0.5, step 0.5: centre x = 0.25,
                                            // giving corners at x = 0 and x = 0.5.
                                            Vector3 passedPosition = myChunk.transform.localPosition + positionInChunk + new Vector3(Mathf.Sign(transitionaryFaces[0].x) * (Mathf.Abs(transitionaryFaces[0].x) - detectionResolution / 2), i, j) + new Vector3(y, z, valueX) * detectionResolution;
                                            // If no corner sits exactly at this point, the lattice
                                            // point one step along +x is tried, then one step
                                            // along −x. The flag comes from whichever is found,
                                            // but the stored position is shifted by size − step
                                            // the other way (0.5 for size 1, step 0.5). When all
                                            // three miss, the key is left out and indexing it
                                            // later throws KeyNotFoundException.
                                            if (myChunk.myPlanet.instantiatedCorners.ContainsKey(passedPosition))
                                                localDictionaryCorners.Add(new Vector3(y, z, valueX) * detectionResolution, new Corner { inTerrain = myChunk.myPlanet.instantiatedCorners[passedPosition].inTerrain, positionInPlanet = passedPosition });
                                            else if (myChunk.myPlanet.instantiatedCorners.ContainsKey(passedPosition + (Vector3.right * detectionResolution)))
                                                localDictionaryCorners.Add(new Vector3(y, z, valueX) * detectionResolution, new Corner { inTerrain = myChunk.myPlanet.instantiatedCorners[passedPosition + (Vector3.right * detectionResolution)].inTerrain, positionInPlanet = passedPosition - (Vector3.right * (size - detectionResolution)) });
                                            else if (myChunk.myPlanet.instantiatedCorners.ContainsKey(passedPosition - (Vector3.right * detectionResolution)))
                                                localDictionaryCorners.Add(new Vector3(y, z, valueX) * detectionResolution, new Corner { inTerrain = myChunk.myPlanet.instantiatedCorners[passedPosition - (Vector3.right * detectionResolution)].inTerrain, positionInPlanet = passedPosition + (Vector3.right * (size - detectionResolution)) });
                                            else
                                                Debug.LogError("there should be a relevant corner in at least one direction");
                                        }
                                        flip = true;
                                    }
                                    flip = false;
                                    }
                            }
                            else if (transitionaryFaces[0].y != 0)
                            {
                                // Same sampling for a y face: the sub-cell centre is offset along
                                // y, neighbours are searched one step up or down, and keys carry y
                                // in the middle component.
                                bool flip = false;
                                for (float y = -.5f; y < 0.6f; y++)
                                {
                                    for(float z = -.5f; z < 0.6f; z++)
                                    {
                                        for (float x = -0.5f; x < 0.6f; x++)
                                        {
                                            float valueX = x;
                                            if (flip)
                                            {
                                                valueX = -x;
                                            }
                                            Vector3 passedPosition = myChunk.transform.localPosition + positionInChunk + new Vector3(i, Mathf.Sign(transitionaryFaces[0].y) * (Mathf.Abs(transitionaryFaces[0].y) - detectionResolution / 2), j) + new Vector3(z, y, valueX) * detectionResolution;
                                            if (myChunk.myPlanet.instantiatedCorners.ContainsKey(passedPosition))
                                                localDictionaryCorners.Add(new Vector3(z, y, valueX) * detectionResolution, new Corner { inTerrain = myChunk.myPlanet.instantiatedCorners[passedPosition].inTerrain, positionInPlanet = passedPosition });
                                            else if (myChunk.myPlanet.instantiatedCorners.ContainsKey(passedPosition + (Vector3.up * detectionResolution)))
                                                localDictionaryCorners.Add(new Vector3(z, y, valueX) * detectionResolution, new Corner { inTerrain = myChunk.myPlanet.instantiatedCorners[passedPosition + (Vector3.up * detectionResolution)].inTerrain, positionInPlanet = passedPosition - (Vector3.up * (size - detectionResolution)) });
                                            else if (myChunk.myPlanet.instantiatedCorners.ContainsKey(passedPosition - (Vector3.up * detectionResolution)))
                                                localDictionaryCorners.Add(new Vector3(z, y, valueX) * detectionResolution, new Corner { inTerrain = myChunk.myPlanet.instantiatedCorners[passedPosition - (Vector3.up * detectionResolution)].inTerrain, positionInPlanet = passedPosition + (Vector3.up * (size - detectionResolution)) });
                                            else
                                                Debug.LogError("there should be a relevant corner in at least one direction");
                                        }
                                        flip = true;
                                    }
                                    flip = false;
                                }
                            }
                            else if (transitionaryFaces[0].z != 0)
                            {
                                // Same sampling for a z face, with (i, j) along x and y and
                                // neighbours searched one step along ±z.
                                bool flip = false;
                                for (float y = -.5f; y < 0.6f; y++)
                                {
                                    for (float z = -.5f; z < 0.6f; z++)
                                    {
                                        for (float x = -0.5f; x < 0.6f; x++)
                                        {
                                            float valueX = x;
                                            if (flip)
                                            {
                                                valueX = -x;
                                            }
                                            Vector3 passedPosition = myChunk.transform.localPosition + positionInChunk + new Vector3(i, j, Mathf.Sign(transitionaryFaces[0].z) * (Mathf.Abs(transitionaryFaces[0].z) - detectionResolution / 2)) + new Vector3(z, y, valueX) * detectionResolution;
                                            if (myChunk.myPlanet.instantiatedCorners.ContainsKey(passedPosition))
                                                localDictionaryCorners.Add(new Vector3(z, y, valueX) * detectionResolution, new Corner { inTerrain = myChunk.myPlanet.instantiatedCorners[passedPosition].inTerrain, positionInPlanet = passedPosition });
                                            else if (myChunk.myPlanet.instantiatedCorners.ContainsKey(passedPosition + (Vector3.forward * detectionResolution)))
                                                localDictionaryCorners.Add(new Vector3(z, y, valueX) * detectionResolution, new Corner { inTerrain = myChunk.myPlanet.instantiatedCorners[passedPosition + (Vector3.forward * detectionResolution)].inTerrain, positionInPlanet = passedPosition - (Vector3.forward * (size - detectionResolution)) });
                                            else if (myChunk.myPlanet.instantiatedCorners.ContainsKey(passedPosition - (Vector3.forward * detectionResolution)))
                                                localDictionaryCorners.Add(new Vector3(z, y, valueX) * detectionResolution, new Corner { inTerrain = myChunk.myPlanet.instantiatedCorners[passedPosition - (Vector3.forward * detectionResolution)].inTerrain, positionInPlanet = passedPosition + (Vector3.forward * (size - detectionResolution)) });
                                            else
                                                Debug.LogError("there should be a relevant corner in at least one direction");
                                        }
                                        flip = true;
                                    }
                                    flip = false;
                                }
                            }
                            normalisedQuarterBlocks.Add(new Vector2(i, j), localDictionaryCorners);
                        }
                    }
                    // equations collects fine crossing segments in sub-cell step units.
                    // removeEquations collects the coarse block's crossing, split into matching
                    // pieces, in block-size units. triangleDebugList holds the sub-cell that
                    // produced each fine segment, index-aligned with equations.
                    List<Vector4> equations = new List<Vector4>();
                    List<Vector4> removeEquations = new List<Vector4>();
                    var triangleDebugList = new List<KeyValuePair<Vector2, Dictionary<Vector3, Corner>>>();
                    // Outline matching runs only for the positive-z face; for the other faces the
                    // sub-cells are meshed with their sampled positions.
                    if (transitionaryFaces[0].z > 0)
                    {
                        Debug.Log("hi twice");
                        foreach (KeyValuePair<Vector2, Dictionary<Vector3, Corner>> keyValuePair in normalisedQuarterBlocks)
                        {
                            // A four-bit index marks which corners on the sub-cell's +z face are
                            // outside terrain, with weights 1, 2, 4 and 8 for (+x,−y), (−x,−y),
                            // (+x,+y) and (−x,+y). terrainArray2D gives up to two segments per
                            // index, ended early by −Vector4.one.
                            int total = 0;
                            if (keyValuePair.Value[new Vector3(0.5f, -0.5f, 0.5f) * detectionResolution].inTerrain == false)
                                total += 1;
                            if (keyValuePair.Value[new Vector3(-0.5f, -0.5f, 0.5f) * detectionResolution].inTerrain == false)
                                total += 2;
                            if (keyValuePair.Value[new Vector3(0.5f, 0.5f, 0.5f) * detectionResolution].inTerrain == false)
                                total += 4;
                            if (keyValuePair.Value[new Vector3(-0.5f, 0.5f, 0.5f) * detectionResolution].inTerrain == false)
                                total += 8;

                            List<Vector4> answerList = new List<Vector4>();
                            for (int i = 0; i < 2; i++)
                            {
                                if (TerrainConfigurationArray.terrainArray2D[total, i] == -Vector4.one)
                                    break;
                                answerList.Add(TerrainConfigurationArray.terrainArray2D[total, i]);
                            }

                            foreach (Vector4 item in answerList)
                            {
                                // Each segment (x1, y1, x2, y2) is moved into block coordinates in
                                // step units: key.x/step is subtracted from x and key.y/step is
                                // added to y. Example: step 0.5 and sub-cell (0.25, −0.25) give
                                // key/step (0.5, −0.5), so (0.5, 0, 0, 0.5) becomes (0, −0.5,
                                // −0.5, 0).
                                equations.Add(new Vector4(item.x - keyValuePair.Key.x / detectionResolution, item.y + keyValuePair.Key.y / detectionResolution, item.z - keyValuePair.Key.x / detectionResolution, item.w + keyValuePair.Key.y / detectionResolution));
                                triangleDebugList.Add(keyValuePair);
                            }
                        }

                        // Same four-bit index for the block's own +z face, using block-size corner
                        // keys.
                        int total2 = 0;
                        if (localCorners[new Vector3(0.5f, -0.5f, 0.5f) * size].inTerrain == false)
                            total2 += 1;
                        if (localCorners[new Vector3(-0.5f, -0.5f, 0.5f) * size].inTerrain == false)
                            total2 += 2;
                        if (localCorners[new Vector3(0.5f, 0.5f, 0.5f) * size].inTerrain == false)
                            total2 += 4;
                        if (localCorners[new Vector3(-0.5f, 0.5f, 0.5f) * size].inTerrain == false)
                            total2 += 8;
                        List<Vector4> answerList2 = new List<Vector4>();
                        for (int i = 0; i < 2; i++)
                        {
                            if (TerrainConfigurationArray.terrainArray2D[total2, i] == -Vector4.one)
                                break;
                            answerList2.Add(TerrainConfigurationArray.terrainArray2D[total2, i]);
                        }

                        // Each coarse segment is cut into as many pieces as there are fine
                        // segments, so a single coarse segment lines up one to one with them. With
                        // no fine segments, SplitLine returns nothing and no pins are made.
                        foreach (Vector4 item in answerList2)
                        {
                            foreach (Vector4 splitEquation in SplitLine(item, equations.Count))
                            {
                                removeEquations.Add(splitEquation);
                            }
                        }
                    }

                    // Coarse pieces scaled by size and fine segments scaled by step are drawn with
                    // x negated for ten seconds. Each index gets one palette colour, so paired
                    // entries share a colour, and the palette is sized to the longer list.
                    List<Color> trianglePalette = DEBUG_CrossDrawer.Instance.RainbowColorPalette(Mathf.Max(triangleDebugList.Count, removeEquations.Count));
                    for (int i = 0; i < removeEquations.Count; i++)
                    {
                        Debug.DrawLine(myChunk.transform.localPosition + positionInChunk + new Vector3(-removeEquations[i].x, removeEquations[i].y, 0) * size + -Vector3.forward * size / 2, myChunk.transform.localPosition + positionInChunk + new Vector3(-removeEquations[i].z, removeEquations[i].w, 0) * size + -Vector3.forward * size / 2, trianglePalette[i], 10);
                    }
                    for (int i = 0; i < equations.Count; i++)
                    {
                        Debug.DrawLine(myChunk.transform.localPosition + positionInChunk + new Vector3(-equations[i].x, equations[i].y, 0) * detectionResolution + -Vector3.forward * size / 2, myChunk.transform.localPosition + positionInChunk + new Vector3(-equations[i].z, equations[i].w, 0) * detectionResolution + -Vector3.forward * size / 2, trianglePalette[i], 10);
                    }



                    // If pairing first with last is shorter in total than pairing first with
                    // first, the coarse pieces are reversed so both chains run the same way. The
                    // Vector4 values convert implicitly to Vector3 here, so w is left out of these
                    // distances.
                    if (equations.Count > 0 && removeEquations.Count > 0)
                    {
                        if (Vector3.Distance(equations[0], removeEquations[0]) + Vector3.Distance(equations[equations.Count - 1], removeEquations[removeEquations.Count - 1]) >
                            Vector3.Distance(equations[0], removeEquations[removeEquations.Count - 1]) + Vector3.Distance(equations[equations.Count - 1], removeEquations[0]))
                        {
                            removeEquations.Reverse();
                        }
                    }


                    // Pairs the i-th fine segment with the i-th coarse piece, stopping at the
                    // shorter list.
                    for (int i = 0; i < triangleDebugList.Count && i < removeEquations.Count; i++)
                    {
                        if (transitionaryFaces[0].z > 0)
                        {
                            Debug.Log(equations[i].x + " " + equations[i].y + " " + equations[i].z + " " + equations[i].w + "   " + triangleDebugList[i].Key / detectionResolution);

                            // Undoing the offset applied when the segment was stored leaves the
                            // table endpoint with x negated, in sub-cell units.
                            // FindCornersFromEdge then turns each endpoint into the two corners,
                            // on the sub-cell's −z side, of the edge it bisects.
                            var equationLocationA = new Vector2(-equations[i].x, equations[i].y) - triangleDebugList[i].Key / detectionResolution;
                            var equationLocationB = new Vector2(-equations[i].z, equations[i].w) - triangleDebugList[i].Key / detectionResolution;
                            var counterpartIndices = new List<Vector3>();
                            counterpartIndices.AddRange(FindCornersFromEdge(equationLocationA, -0.5f));
                            counterpartIndices.AddRange(FindCornersFromEdge(equationLocationB, -0.5f));

                            Debug.Log(Vector3.Distance(new Vector2(removeEquations[i].x, removeEquations[i].y), new Vector2(removeEquations[i].z, removeEquations[i].w)));
                            // Coarse piece endpoints, also with x negated, placed on the −0.5
                            // plane in block units; the blue crosses mark them for ten seconds.
                            var removeLocationA = new Vector2(-removeEquations[i].x, removeEquations[i].y);
                            var removeLocationB = new Vector2(-removeEquations[i].z, removeEquations[i].w);
                            var counterpartRemovals = new List<Vector3>();
                            counterpartRemovals.Add(new Vector3(removeLocationA.x, removeLocationA.y, -0.5f));
                            counterpartRemovals.Add(new Vector3(removeLocationB.x, removeLocationB.y, -0.5f));
                            DEBUG_CrossDrawer.Instance.DEBUG_DrawVariablePointCross(myChunk.transform.localPosition + positionInChunk + counterpartRemovals[0] * size, Color.blue, false, 0.1f, 0.1f, 10f);
                            DEBUG_CrossDrawer.Instance.DEBUG_DrawVariablePointCross(myChunk.transform.localPosition + positionInChunk + counterpartRemovals[1] * size, Color.blue, false, 0.1f, 0.1f, 10f);

                            // Both corners of the first endpoint's edge move to the coarse piece's
                            // start, and both of the second's move to its end.
                            // FindTerrainStateForData places a vertex at the midpoint of an edge's
                            // two corner positions, so an edge whose corners coincide yields a
                            // vertex exactly at that point.
                            triangleDebugList[i].Value[counterpartIndices[0] * detectionResolution].positionInPlanet = myChunk.transform.localPosition + positionInChunk + counterpartRemovals[0] * size;
                            triangleDebugList[i].Value[counterpartIndices[1] * detectionResolution].positionInPlanet = myChunk.transform.localPosition + positionInChunk + counterpartRemovals[0] * size;
                            triangleDebugList[i].Value[counterpartIndices[2] * detectionResolution].positionInPlanet = myChunk.transform.localPosition + positionInChunk + counterpartRemovals[1] * size;
                            triangleDebugList[i].Value[counterpartIndices[3] * detectionResolution].positionInPlanet = myChunk.transform.localPosition + positionInChunk + counterpartRemovals[1] * size;
                        }
                        
                    }
                    // Every sub-cell is meshed at the step size into the same package, so the
                    // block's triangles are the union of its sub-cells'.
                    foreach (var item in normalisedQuarterBlocks)
                    {
                        FindTerrainStateForData(item.Value, detectionResolution, package);
                    }
                }
                else if(transitionaryFaces.Count == 2)
                {
                }
                else if (transitionaryFaces.Count == 3)
                {
                    Debug.LogError("erm, according to my calculations, there should never be 3 transitionary states on a block. one on each axis, but if there's one on all three, the block should be split just like they are");
                }
                return package;
            }

            /// <summary>
            /// Maps an edge midpoint on a unit square (±0.5 on one axis, 0 on the other) to the two
            /// corner offsets of that edge at the given z. Comparisons are exact, so only these
            /// four points match. Any other input logs an error and returns the point itself twice,
            /// keeping the count at two. Example: (0, 0.5) yields (−0.5, 0.5, z) and (0.5, 0.5, z).
            /// </summary>
            public static List<Vector3> FindCornersFromEdge(Vector2 edgeCoord, float z)
            {
                List<Vector3> cornerIndices = new List<Vector3>();
                Debug.Log(edgeCoord);
                if (edgeCoord.x == -0.5f && edgeCoord.y == 0)
                {
                    cornerIndices.Add(new Vector3(-0.5f, -0.5f, z));
                    cornerIndices.Add(new Vector3(-0.5f, 0.5f, z));
                }
                else if (edgeCoord.x == 0.5f && edgeCoord.y == 0)
                {
                    cornerIndices.Add(new Vector3(0.5f, -0.5f, z));
                    cornerIndices.Add(new Vector3(0.5f, 0.5f, z));
                }
                else if (edgeCoord.x == 0 && edgeCoord.y == -0.5f)
                {
                    cornerIndices.Add(new Vector3(-0.5f, -0.5f, z));
                    cornerIndices.Add(new Vector3(0.5f, -0.5f, z));
                }
                else if (edgeCoord.x == 0 && edgeCoord.y == 0.5f)
                {
                    cornerIndices.Add(new Vector3(-0.5f, 0.5f, z));
                    cornerIndices.Add(new Vector3(0.5f, 0.5f, z));
                }
                else
                {
                    cornerIndices.Add(new Vector3(edgeCoord.x, edgeCoord.y, z));
                    cornerIndices.Add(new Vector3(edgeCoord.x, edgeCoord.y, z));
                    Debug.LogError("edgeCoord should be normalised");
                }
                return cornerIndices;
            }

            /// <summary>
            /// Cuts the segment (x1, y1)→(x2, y2) into amount equal pieces by lerping at i/amount
            /// and (i+1)/amount. Example: (0, 0, 1, 0) with amount 2 gives (0, 0, 0.5, 0) and (0.5,
            /// 0, 1, 0). An amount of zero or less returns an empty list.
            /// </summary>
            public static List<Vector4> SplitLine(Vector4 originalLine, int amount)
            {
                List<Vector4> list = new List<Vector4>();
                Vector2 startingPoint = new Vector2(originalLine.x, originalLine.y);
                Vector2 endingPoint = new Vector2(originalLine.z, originalLine.w);
                for (int i = 0; i < amount; i++)
                {
                    Vector2 trueStart = Vector2.Lerp(startingPoint, endingPoint, (float)i / amount);
                    Vector2 trueEnd = Vector2.Lerp(startingPoint, endingPoint, (i + 1f) / amount);
                    list.Add(new Vector4(trueStart.x, trueStart.y, trueEnd.x, trueEnd.y));
                }
                return list;
            }

            /// <summary>
            /// Intersects two 3D segments, which must be nearly coplanar (start offset almost
            /// perpendicular to d1×d2) and not parallel (|d1×d2|² above 0.0001). t =
            /// ((s2−s1)×d2)·(d1×d2)/|d1×d2|² along the normalised first direction. The point is
            /// kept when it is no farther from each start than that segment's length; otherwise
            /// positive infinity is returned on every axis. Example: (0,0,0)→(2,0,0) and
            /// (1,−1,0)→(1,1,0) give t = 1 and (1,0,0).
            /// </summary>
            public static Vector3 LineIntersection(Vector3 line1Start, Vector3 line1End, Vector3 line2Start, Vector3 line2End)
            {
                Vector3 dir1 = (line1End - line1Start).normalized;
                Vector3 dir2 = (line2End - line2Start).normalized;
                Vector3 startOffset = line2Start - line1Start;
                Vector3 cross1 = Vector3.Cross(dir1, dir2);
                Vector3 cross2 = Vector3.Cross(startOffset, dir2);
                if (Mathf.Abs(Vector3.Dot(startOffset, cross1)) < 0.0001f && cross1.sqrMagnitude > 0.0001f)
                {
                    float t = Vector3.Dot(cross2, cross1) / cross1.sqrMagnitude;
                    Vector3 point = line1Start + dir1 * t;
                    if (Vector3.Distance(line1Start, line1End) >= Vector3.Distance(line1Start, point) && Vector3.Distance(line2Start, line2End) >= Vector3.Distance(line2Start, point))
                        return point;
                }
                return Vector3.one * Mathf.Infinity;
            }

            /// <summary>
            /// Marching-cubes step for one cell of side passSize: each corner outside terrain sets
            /// one bit of an eight-bit index, weighted in the order tested below. Index 0 (all
            /// inside) and 255 (all outside) emit nothing. Otherwise the terrainArray3D row is read
            /// up to 15 entries or the first −1, and each entry names an edge whose vertex is the
            /// midpoint of its corners' positionInPlanet. Every vertex gets a new index, so
            /// triangles are consecutive triples with no shared vertices. Example: only
            /// (−0.5,−0.5,−0.5) outside gives index 1.
            /// </summary>
            public static void FindTerrainStateForData(Dictionary<Vector3, Corner> passCorners, float passSize, BlockStateDataPackage passPackage)
            {
                int cubeIndex = 0;
                if (passCorners[new Vector3(-0.5f, -0.5f, -0.5f) * passSize].inTerrain == false)
                    cubeIndex += 1;
                if (passCorners[new Vector3(-0.5f, -0.5f, 0.5f) * passSize].inTerrain == false)
                    cubeIndex += 2;
                if (passCorners[new Vector3(0.5f, -0.5f, 0.5f) * passSize].inTerrain == false)
                    cubeIndex += 4;
                if (passCorners[new Vector3(0.5f, -0.5f, -0.5f) * passSize].inTerrain == false)
                    cubeIndex += 8;
                if (passCorners[new Vector3(-0.5f, 0.5f, -0.5f) * passSize].inTerrain == false)
                    cubeIndex += 16;
                if (passCorners[new Vector3(-0.5f, 0.5f, 0.5f) * passSize].inTerrain == false)
                    cubeIndex += 32;
                if (passCorners[new Vector3(0.5f, 0.5f, 0.5f) * passSize].inTerrain == false)
                    cubeIndex += 64;
                if (passCorners[new Vector3(0.5f, 0.5f, -0.5f) * passSize].inTerrain == false)
                    cubeIndex += 128;

                switch (cubeIndex)
                {
                    case 0:
                    case 255:
                        break;

                    default:
                        {
                            List<int> configs = new List<int>();
                            for (int i = 0; i < 15; i++)
                            {
                                if (TerrainConfigurationArray.terrainArray3D[cubeIndex, i] == -1)
                                {

                                    break;
                                }
                                else
                                {
                                    configs.Add(TerrainConfigurationArray.terrainArray3D[cubeIndex, i]);
                                }
                            }
                            foreach (var config in configs)
                            {
                                // Edge offsets are scaled by passSize to reach the same keys the
                                // corner test above used, so all eight keys must be present.
                                Corner corner1 = passCorners[edgeIndices[config][0] * passSize], corner2 = passCorners[edgeIndices[config][1] * passSize];
                                passPackage.vertices.Add(Vector3.Lerp(corner1.positionInPlanet, corner2.positionInPlanet, 0.5f));
                                passPackage.triangles.Add(passPackage.vertices.Count - 1);


                            }
                        }
                        break;
                }
            }

            /// <summary>
            /// True as soon as the corners include both an in-terrain and an out-of-terrain one;
            /// all-equal or empty corner sets give false.
            /// </summary>
            public bool DetectChangesForBlock()
            {
                int trueCounter = 0, falseCounter = 0;
                foreach (Corner c in localCorners.Values)
                {
                    if (c.inTerrain)
                        trueCounter++;
                    else
                        falseCounter++;

                    if (trueCounter > 0 && falseCounter > 0)
                        return true;
                }
                return false;
            }
        }

        /// <summary>
        /// Meshing output: vertices lie in the space of the corners' positionInPlanet, and
        /// triangles index into vertices in groups of three.
        /// </summary>
        public class BlockStateDataPackage
        {
            public List<Vector3> vertices = new List<Vector3>();
            public List<int> triangles = new List<int>();
        }

        /// <summary>
        /// Marks a chunk position found wholly inside the sphere; inTerrain defaults to true.
        /// </summary>
        public class HypotheticalChunkData
        {
            public bool inTerrain = true;
        }

        /// <summary>
        /// Each PlayerPrefs key is applied only if present, so missing keys keep inspector values.
        /// Velocities need all three components stored, caves are stored as an int where non-zero
        /// means on, and resolution is read with GetInt. OrbitalGravity on this object and
        /// GravitationalMass on gravityParent's first child must exist when their keys are set.
        /// Unity runs this before Start, so the overrides are in place before generation.
        /// </summary>
        public void Awake()
        {
            if (inheritSettingsFromPrefs)
            {
                if (PlayerPrefs.HasKey("GenerateCaves"))
                    generateCaves = (PlayerPrefs.GetInt("GenerateCaves") != 0);
                if (PlayerPrefs.HasKey("SurfaceRoughness"))
                    surfaceRandomnessScale = PlayerPrefs.GetFloat("SurfaceRoughness");
                if (PlayerPrefs.HasKey("UndergroundRoughness"))
                    subterraneanRandomnessScale = PlayerPrefs.GetFloat("UndergroundRoughness");
                if (PlayerPrefs.HasKey("PlanetResolution"))
                    planetResolution = PlayerPrefs.GetInt("PlanetResolution");

                if (PlayerPrefs.HasKey("AngularVelocityX") && PlayerPrefs.HasKey("AngularVelocityY") && PlayerPrefs.HasKey("AngularVelocityZ"))
                    GetComponent<OrbitalGravity>().initialAngularVelocity = new Vector3(PlayerPrefs.GetFloat("AngularVelocityX"), PlayerPrefs.GetFloat("AngularVelocityY"), PlayerPrefs.GetFloat("AngularVelocityZ"));
                if (PlayerPrefs.HasKey("OrbitalVelocityX") && PlayerPrefs.HasKey("OrbitalVelocityY") && PlayerPrefs.HasKey("OrbitalVelocityZ"))
                    GetComponent<OrbitalGravity>().initialOrbitalVelocity = new Vector3(PlayerPrefs.GetFloat("OrbitalVelocityX"), PlayerPrefs.GetFloat("OrbitalVelocityY"), PlayerPrefs.GetFloat("OrbitalVelocityZ"));

                if (PlayerPrefs.HasKey("PerlinScale"))
                    perlinScale = PlayerPrefs.GetFloat("PerlinScale");

                if (PlayerPrefs.HasKey("GravityStrength"))
                    gravityParent.GetChild(0).GetComponent<GravitationalMass>().gravitationalStrength = PlayerPrefs.GetFloat("GravityStrength");
                if (PlayerPrefs.HasKey("PlanetRadius"))
                    planetRadius = PlayerPrefs.GetFloat("PlanetRadius");
            }
        }
        [SerializeField]
        public List<TerrainMineralType> mineralTypes = new List<TerrainMineralType> {   };
    /// <summary>
    /// Destroys the objects of any chunks still registered, skipping null entries, which include
    /// Unity-destroyed objects. It then zeroes the planet's rotation before building, since the
    /// cookie tests add offsets to transform positions without applying any rotation.
    /// </summary>
    private void Start()
    {
        foreach (KeyValuePair<Vector3, PlanetChunk> chunkPair in instantiatedChunks)
        {
            if(chunkPair.Value != null)
                Destroy(chunkPair.Value.gameObject);
        }
        transform.eulerAngles = Vector3.zero;
        GeneratePlanet();
    }

        /// <summary>
        /// Only the chunk dictionary is reset here; instantiatedCorners and possibleChunks keep
        /// whatever they hold. The sphere pass must run before the noise pass, because the noise
        /// pass walks the possibleChunks that the sphere pass fills.
        /// </summary>
        public void GeneratePlanet()
        {
        instantiatedChunks = new Dictionary<Vector3, PlanetChunk>();
        RadialCookie cookie = new RadialCookie { origin = transform.position, radius = planetRadius, createsTerrain = true, resolutionSize = planetResolution };

        GenerateTerrainWithCookie(cookie);

        if(generateCaves)
        {
            // Caves are covered where noise is below 0.4. createsTerrain false removes terrain
            // there, and infiniteMap returns corners outside the noise to terrain while leaving
            // corners that are already empty alone.
            PerlinCookie perlinCookie = new PerlinCookie { cutOff = 0.4f, greaterThan = false, perlinScale = perlinScale, createsTerrain = false, resolutionSize = planetResolution, infiniteMap = true };
            GenerateTerrainWithCookie(perlinCookie);
        }
        if (addRandomness)
        {
            foreach (KeyValuePair<Vector3, Corner> cornerPair in instantiatedCorners)
            {

                // A corner whose position still equals its key (Unity's Vector3 == allows a tiny
                // tolerance) gets the subterranean scale; a moved one, such as a corner snapped to
                // the surface, gets the surface scale. The offset is a signed length from
                // Random.Range along a random unit direction.
                if (cornerPair.Key - cornerPair.Value.positionInPlanet == Vector3.zero)
                {
                    cornerPair.Value.positionInPlanet += UnityEngine.Random.Range(-subterraneanRandomnessScale, subterraneanRandomnessScale) * (UnityEngine.Random.insideUnitSphere.normalized);
                }
                else
                {
                    cornerPair.Value.positionInPlanet += UnityEngine.Random.Range(-surfaceRandomnessScale, surfaceRandomnessScale) * (UnityEngine.Random.insideUnitSphere.normalized);
                }
            }
            // Every chunk is rebuilt only after all corner offsets have been applied.
            foreach (KeyValuePair<Vector3, PlanetChunk> chunkPair in instantiatedChunks)
            {
                chunkPair.Value.UpdateTerrain();
            }
        }
    }
    /// <summary>
    /// Dispatches on cookie type; any other Cookie type does nothing.
    /// </summary>
    public void GenerateTerrainWithCookie(Cookie cookie)
    {
        if(cookie is RadialCookie)
        {
            RadialCookie recastCookie = cookie as RadialCookie;
            Dictionary<Vector3, PlanetChunk> childChunksAdjustments = new Dictionary<Vector3, PlanetChunk>();
            // Grid bounds are ±ceil(radius/2 / chunkSize)·chunkSize, inclusive. Example: radius
            // 100 and chunkSize 16 give 50/16 = 3.125, rounded up to 4, so the bounds are ±64. x
            // then takes the nine values −64, −48, …, 64, and 729 positions are tested.
            Vector3 startPosition = -(Vector3.one * (Mathf.Ceil(recastCookie.radius / 2 / chunkSize) * chunkSize));
            Vector3 endPosition = Vector3.one * (Mathf.Ceil(recastCookie.radius / 2 / chunkSize) * chunkSize);
            for (float x = startPosition.x; x < endPosition.x + chunkSize; x += chunkSize)
            {
                for (float y = startPosition.y; y < endPosition.y + chunkSize; y += chunkSize)
                {
                    for (float z = startPosition.z; z < endPosition.z + chunkSize; z += chunkSize)
                    {
                        // Tested at world position (grid offset plus planet position); only chunks
                        // whose test cube straddles the sphere go on, and straddling chunks not
                        // yet present are created empty.
                        if (recastCookie.DetectChangesForChunk(new Vector3(x, y, z) + transform.position, chunkSize, this, possibleChunks))
                        {
                            if (!instantiatedChunks.ContainsKey(new Vector3(x, y, z)))
                            {
                                GenerateChunk(new Vector3(x, y, z), false);
                            }

                            PlanetChunk myChunk = instantiatedChunks[new Vector3(x, y, z)];
                            {
                                // Refinement rounds: the predicate sets this round's corners,
                                // MatchResolutionByCookie proposes new corners into
                                // instantiatedAdjustments, and those are added to the chunk. Only
                                // the new corners are processed next round, until a round proposes
                                // none. Dictionary.Add throws if a proposed key already exists in
                                // the chunk.
                                Dictionary<Vector3, Corner> localCorners = new Dictionary<Vector3, Corner>(myChunk.localCorners);
                                while (localCorners.Count > 0)
                                {
                                    foreach (KeyValuePair<Vector3, Corner> corner in localCorners)
                                    {
                                        if (recastCookie.CollisionPredicate(corner.Key + myChunk.transform.position))
                                        {
                                            corner.Value.inTerrain = recastCookie.createsTerrain;
                                        }
                                    }
                                    Dictionary<Vector3, Corner> instantiatedAdjustments = new Dictionary<Vector3, Corner>();
                                    foreach (KeyValuePair<Vector3, Corner> corner in localCorners)
                                    {
                                        myChunk.MatchResolutionByCookie(corner.Key, recastCookie, instantiatedAdjustments);
                                    }
                                    foreach (KeyValuePair<Vector3, Corner> adjustedCorners in instantiatedAdjustments)
                                    {
                                        myChunk.localCorners.Add(adjustedCorners.Key, adjustedCorners.Value);
                                    }
                                    localCorners = instantiatedAdjustments;
                                }
                            }
                            // The chunk goes through the shared cookie step. If that reports a
                            // change, it is remeshed and queued for the neighbour pass under its
                            // grid position; each position is visited once, so no key repeats.
                            if (GenerateCornersAndBlocksWithCookie(myChunk, recastCookie))
                            {
                                childChunksAdjustments.Add(new Vector3(x, y, z), myChunk);
                                myChunk.UpdateTerrain();
                            }
                        }
                    }
                }
            }
            // After all chunks are processed, each changed chunk and each of its six face
            // neighbours present in instantiatedChunks redo their block resolution matching, so
            // faces shared with a refined chunk get transitions. A neighbour shared by two changed
            // chunks is matched twice.
            foreach (KeyValuePair<Vector3, PlanetChunk> adjustment in new Dictionary<Vector3, PlanetChunk>(childChunksAdjustments))
            {
                TransitionBlocksForChangedChunksNeighbours(adjustment.Value);
                if (instantiatedChunks.ContainsKey(adjustment.Key + new Vector3(-1, 0, 0) * chunkSize))
                {
                    TransitionBlocksForChangedChunksNeighbours(instantiatedChunks[adjustment.Key + new Vector3(-1, 0, 0) * chunkSize]);
                }
                if (instantiatedChunks.ContainsKey(adjustment.Key + new Vector3(1, 0, 0) * chunkSize))
                {
                    TransitionBlocksForChangedChunksNeighbours(instantiatedChunks[adjustment.Key + new Vector3(1, 0, 0) * chunkSize]);
                }
                if (instantiatedChunks.ContainsKey(adjustment.Key + new Vector3(0, -1, 0) * chunkSize))
                {
                    TransitionBlocksForChangedChunksNeighbours(instantiatedChunks[adjustment.Key + new Vector3(0, -1, 0) * chunkSize]);
                }
                if (instantiatedChunks.ContainsKey(adjustment.Key + new Vector3(0, 1, 0) * chunkSize))
                {
                    TransitionBlocksForChangedChunksNeighbours(instantiatedChunks[adjustment.Key + new Vector3(0, 1, 0) * chunkSize]);
                }
                if (instantiatedChunks.ContainsKey(adjustment.Key + new Vector3(0, 0, -1) * chunkSize))
                {
                    TransitionBlocksForChangedChunksNeighbours(instantiatedChunks[adjustment.Key + new Vector3(0, 0, -1) * chunkSize]);
                }
                if (instantiatedChunks.ContainsKey(adjustment.Key + new Vector3(0, 0, 1) * chunkSize))
                {
                    TransitionBlocksForChangedChunksNeighbours(instantiatedChunks[adjustment.Key + new Vector3(0, 0, 1) * chunkSize]);
                }
            }
            // Only the changed chunks are remeshed again after the neighbour pass; unchanged
            // neighbours are not remeshed here.
            foreach (KeyValuePair<Vector3, PlanetChunk> adjustedChunk in childChunksAdjustments)
            {
                adjustedChunk.Value.UpdateTerrain();
            }
        }
        else if(cookie is PerlinCookie)
        {
            // Every possibleChunks entry passes the chunk test, and a filled chunk is created
            // where the presence check misses. The cookie is then applied to every registered
            // chunk, and any that change are remeshed; no neighbour pass runs in this branch.
            PerlinCookie recastCookie = cookie as PerlinCookie;
            foreach (KeyValuePair<Vector3, HypotheticalChunkData> chunkPair in possibleChunks)
            {
                if (recastCookie.DetectChangesForChunk(chunkPair.Key, chunkSize))
                {
                    if (!instantiatedChunks.ContainsKey(transform.position + chunkPair.Key))
                    {
                        GenerateChunk(chunkPair.Key, true);
                    }
                }
            }
            foreach(KeyValuePair<Vector3, PlanetChunk> chunkPair in instantiatedChunks)
            {
                if (GenerateCornersAndBlocksWithCookie(chunkPair.Value, recastCookie))
                {
                    chunkPair.Value.UpdateTerrain();
                }
            }

        }
    }
    /// <summary>
    /// Enumerates passChunk.instantiatedBlocks directly, so MatchResolutionByNeighbour must not add
    /// or remove entries of that dictionary, or the enumeration throws InvalidOperationException.
    /// </summary>
    public void TransitionBlocksForChangedChunksNeighbours(PlanetChunk passChunk)
    {
        foreach(KeyValuePair<Vector3, Block> blockPair in passChunk.instantiatedBlocks)
        {
            passChunk.MatchResolutionByNeighbour(blockPair);
        }
    }
    /// <summary>
    /// Instantiates the prefab, parents it under chunkParent and sets its localPosition to the grid
    /// key. It then registers the chunk (Dictionary.Add throws if the key is taken) and assigns
    /// myPlanet before SetupChunk is called with the fill flag.
    /// </summary>
    public void GenerateChunk(Vector3 generatedPosition, bool inTerrain)
    {
        GameObject newChunk = Instantiate(chunkPrefab);
        newChunk.name = "Chunk " + generatedPosition.ToString();
        newChunk.transform.SetParent(chunkParent);
        newChunk.transform.localPosition = generatedPosition;

        instantiatedChunks.Add(generatedPosition, newChunk.GetComponent<PlanetChunk>());
        newChunk.GetComponent<PlanetChunk>().myPlanet = this;
        newChunk.GetComponent<PlanetChunk>().SetupChunk(inTerrain);
    }
    /// <summary>
    /// Applies a cookie to one chunk's corners over refinement rounds and reports whether any
    /// corner was affected. In finite mode, every covered corner is set to createsTerrain and
    /// counts even if it already held that state. In infinite mode, first-round corners already
    /// equal to createsTerrain are skipped, and the others count when covered. Caves example: a
    /// filled corner inside the noise becomes empty and counts, while a filled corner outside stays
    /// filled.
    /// </summary>
    public bool GenerateCornersAndBlocksWithCookie(PlanetChunk passChunk, Cookie passCookie)
    {
        bool terrainChanged = false;
        Dictionary<Vector3, Corner> localCorners = new Dictionary<Vector3, Corner>(passChunk.localCorners);
        // Holds only first-round corners, so corners added by refinement are always evaluated. A
        // new corner left uncovered in infinite mode is forced to the opposite of createsTerrain
        // and counts if it differed.
        Dictionary<Vector3, Corner> unchangedCorners = new Dictionary<Vector3, Corner>();

        if (passCookie.infiniteMap)
        {
            foreach (KeyValuePair<Vector3, Corner> corner in localCorners)
            {
                if (corner.Value.inTerrain == passCookie.createsTerrain)
                {
                    unchangedCorners.Add(corner.Key, corner.Value);
                }
            }
        }

        // Same refinement rounds as in the sphere branch, except that skipped corners propose no
        // new corners.
        while (localCorners.Count > 0)
        {
            foreach (KeyValuePair<Vector3, Corner> corner in localCorners)
            {
                if(unchangedCorners.Count <= 0 || unchangedCorners.ContainsKey(corner.Key) == false)
                {
                    if (!passCookie.infiniteMap)
                    {
                        if (passCookie.CollisionPredicate(corner.Key + passChunk.transform.position))
                        {
                            if (passCookie.CollisionPredicate(corner.Key + passChunk.transform.position))
                            {
                                terrainChanged = true;
                                corner.Value.inTerrain = passCookie.createsTerrain;
                            }
                        }
                    }
                    else
                    {

                        if (passCookie.CollisionPredicate(corner.Key + passChunk.transform.position))
                        {
                            if (corner.Value.inTerrain != passCookie.createsTerrain)
                            {
                                terrainChanged = true;
                            }
                            corner.Value.inTerrain = passCookie.createsTerrain;
                        }
                        else
                        {
                            if (corner.Value.inTerrain == passCookie.createsTerrain)
                            {
                                terrainChanged = true;
                            }
                            corner.Value.inTerrain = !passCookie.createsTerrain;
                        }
                    }
                }
            }
            Dictionary<Vector3, Corner> instantiatedAdjustments = new Dictionary<Vector3, Corner>();
            foreach (KeyValuePair<Vector3, Corner> corner in localCorners)
            {
                if(unchangedCorners.ContainsKey(corner.Key) == false)
                    passChunk.MatchResolutionByCookie(corner.Key, passCookie, instantiatedAdjustments);
            }
            foreach (KeyValuePair<Vector3, Corner> adjustedCorners in instantiatedAdjustments)
            {
                passChunk.localCorners.Add(adjustedCorners.Key, adjustedCorners.Value);
            }
            localCorners = instantiatedAdjustments;
        }

        // Smoothing runs once, after refinement has settled, so corners added in later rounds are
        // snapped too.
        if (smoothPlanet)
            passCookie.MatchCornerPositionsToCookie(passChunk);

        return terrainChanged;
    }
}
