using System.Collections.Generic;
using UnityEngine;
using System.Linq;

/// <summary>
/// Owns one chunk's blocks and corners, splits blocks near the player, and builds the chunk's
/// collider and render meshes.
/// </summary>
public class PlanetChunk : MonoBehaviour
{
    [SerializeField]
    public PlanetTerrainGenerator myPlanet; //made public temporarily

    /// <summary>
    /// Keyed by block centre in chunk space; a block that has been split is removed here and its
    /// eight children are added.
    /// </summary>
    [HideInInspector]
    public Dictionary<Vector3, PlanetTerrainGenerator.Block> instantiatedBlocks = new Dictionary<Vector3, PlanetTerrainGenerator.Block>();

    /// <summary>
    /// Keyed by corner position in chunk space; a corner shared by several blocks is stored once
    /// and the same object is referenced by each block.
    /// </summary>
    [HideInInspector]
    public Dictionary<Vector3, PlanetTerrainGenerator.Corner> localCorners = new Dictionary<Vector3, PlanetTerrainGenerator.Corner>();

    public void SetupChunk(bool inTerrain)
    {
        // The chunk starts as one root block of chunkSize centred on the chunk origin, so its
        // corners lie at plus or minus half of chunkSize on each axis.
        SetupNewBlock(Vector3.zero, myPlanet.chunkSize, inTerrain);
    }

    /// <summary>
    /// Creates one cubic block and links its eight corners. With the temporary dictionaries passed,
    /// nothing is written to the live chunk or planet collections, so a caller can keep enumerating
    /// them.
    /// </summary>
    public void SetupNewBlock(Vector3 positionInChunk, float passSize, bool inTerrain, Dictionary<Vector3, PlanetTerrainGenerator.Block> temporaryDictionaryForNewBlocks = null, Dictionary<Vector3, PlanetTerrainGenerator.Corner> temporaryChunkDictionaryForNewCorners = null, Dictionary<Vector3, PlanetTerrainGenerator.Corner> temporaryWorldDictionaryForNewCorners = null, Dictionary<Vector3, PlanetTerrainGenerator.Corner> temporaryWorldDictionaryForExistingCorners = null)
    {
        //creates new block (input its size and position inside the chunk - no need for rotation here) and pass in corner dictionaries and other data?
        PlanetTerrainGenerator.Block newBlock = new PlanetTerrainGenerator.Block { size = passSize, myChunk = this, positionInChunk = positionInChunk };

        //pass in block into new corners (save them into block's dict and into temporary chunk and temporary world corner dicts)
        //pass in block into already existing corners (just save them into block's dict)
        AddOrCreateCornerForBlock(new Vector3(-0.5f, -0.5f, -0.5f) * passSize, positionInChunk, newBlock, inTerrain, temporaryChunkDictionaryForNewCorners, temporaryWorldDictionaryForNewCorners, temporaryWorldDictionaryForExistingCorners);
        // The eight corners go in bottom-ring then top-ring order; the same offset pattern is used
        // for the children in SplitBlock and for the corner lookups in the adjustNewCorners
        // branch.
        AddOrCreateCornerForBlock(new Vector3(-0.5f, -0.5f, 0.5f) * passSize, positionInChunk, newBlock, inTerrain, temporaryChunkDictionaryForNewCorners, temporaryWorldDictionaryForNewCorners, temporaryWorldDictionaryForExistingCorners);
        AddOrCreateCornerForBlock(new Vector3(0.5f, -0.5f, 0.5f) * passSize, positionInChunk, newBlock, inTerrain, temporaryChunkDictionaryForNewCorners, temporaryWorldDictionaryForNewCorners, temporaryWorldDictionaryForExistingCorners);
        AddOrCreateCornerForBlock(new Vector3(0.5f, -0.5f, -0.5f) * passSize, positionInChunk, newBlock, inTerrain, temporaryChunkDictionaryForNewCorners, temporaryWorldDictionaryForNewCorners, temporaryWorldDictionaryForExistingCorners);
        AddOrCreateCornerForBlock(new Vector3(-0.5f, 0.5f, -0.5f) * passSize, positionInChunk, newBlock, inTerrain, temporaryChunkDictionaryForNewCorners, temporaryWorldDictionaryForNewCorners, temporaryWorldDictionaryForExistingCorners);
        AddOrCreateCornerForBlock(new Vector3(-0.5f, 0.5f, 0.5f) * passSize, positionInChunk, newBlock, inTerrain, temporaryChunkDictionaryForNewCorners, temporaryWorldDictionaryForNewCorners, temporaryWorldDictionaryForExistingCorners);
        AddOrCreateCornerForBlock(new Vector3(0.5f, 0.5f, 0.5f) * passSize, positionInChunk, newBlock, inTerrain, temporaryChunkDictionaryForNewCorners, temporaryWorldDictionaryForNewCorners, temporaryWorldDictionaryForExistingCorners);
        AddOrCreateCornerForBlock(new Vector3(0.5f, 0.5f, -0.5f) * passSize, positionInChunk, newBlock, inTerrain, temporaryChunkDictionaryForNewCorners, temporaryWorldDictionaryForNewCorners, temporaryWorldDictionaryForExistingCorners);

        // The noise value scales the last mineral index. For example, with 4 minerals and noise
        // 0.6, floor(3 * 0.6) = 1 selects the second mineral, and only a noise value of exactly 1
        // reaches index 3. The sample point is chunk-local plus the chunk's world position, so
        // blocks at the same spot in different chunks get different minerals.
        newBlock.mineral = myPlanet.mineralTypes[Mathf.FloorToInt((myPlanet.mineralTypes.Count - 1) * GlobalVariables.FindPerlin(positionInChunk + transform.position, myPlanet.perlinScale, 10000))];

        // Add throws on a duplicate key, so each block centre may be created only once per target
        // dictionary.
        if (temporaryDictionaryForNewBlocks != null)
        {
            //if this function is called from a split process from previous frame, add block to a temporary dictionary, to be added to actual block dict when process ends
            temporaryDictionaryForNewBlocks.Add(positionInChunk, newBlock);
        }
        else
        {
            //save block into chunk block dict
            instantiatedBlocks.Add(positionInChunk, newBlock);
        }
    }

    /// <summary>
    /// A corner has three keys: the offset from its block centre (the block's own dictionary), that
    /// plus the block position (chunk space), and that plus the chunk's local position (planet
    /// space, shared across chunks).
    /// </summary>
    private void AddOrCreateCornerForBlock(Vector3 cornerPosition, Vector3 blockPosition, PlanetTerrainGenerator.Block passBlock, bool inTerrain, Dictionary<Vector3, PlanetTerrainGenerator.Corner> temporaryChunkDictionaryForNewCorners = null, Dictionary<Vector3, PlanetTerrainGenerator.Corner> temporaryWorldDictionaryForNewCorners = null, Dictionary<Vector3, PlanetTerrainGenerator.Corner> temporaryWorldDictionaryForExistingCorners = null)
    {
        Dictionary<Vector3, PlanetTerrainGenerator.Corner> cornerDictionary_New;
        Dictionary<Vector3, PlanetTerrainGenerator.Corner> cornerDictionary_World_New;
        Dictionary<Vector3, PlanetTerrainGenerator.Corner> cornerDictionary_World_Existing;

        // With no temporary dictionaries, new corners go straight into the chunk's and the
        // planet's live dictionaries.
        if (temporaryChunkDictionaryForNewCorners != null)
        {
            //called via function chain from split process, temporary chunk corner dictionary is not null
            cornerDictionary_New = temporaryChunkDictionaryForNewCorners;
        }
        else
        {
            //called via function chain from default spawn or material resolution update process
            cornerDictionary_New = localCorners;
        }

        if (temporaryWorldDictionaryForNewCorners != null)
        {
            //called via function chain from split process, temporary world corner dictionary is not null
            cornerDictionary_World_New = temporaryWorldDictionaryForNewCorners;
        }
        else
        {
            //called via function chain from default spawn process
            cornerDictionary_World_New = myPlanet.instantiatedCorners;
        }

        if (temporaryWorldDictionaryForExistingCorners != null)
        {
            //called via function chain from split process, temporary world corner dictionary is not null
            cornerDictionary_World_Existing = temporaryWorldDictionaryForExistingCorners;
        }
        else
        {
            //called via function chain from default spawn process
            cornerDictionary_World_Existing = myPlanet.instantiatedCorners;
        }

        
        
        // A planet-space match in neither world dictionary means no chunk has made this corner
        // yet, so a new Corner is created and registered in all three places.
        if (!cornerDictionary_World_Existing.ContainsKey(cornerPosition + blockPosition + transform.localPosition) && !cornerDictionary_World_New.ContainsKey(cornerPosition + blockPosition + transform.localPosition))
        {
            //check that neither world corners nor planet's instantiated corners contain a matching corner position
            PlanetTerrainGenerator.Corner newCorner = new PlanetTerrainGenerator.Corner { inTerrain = inTerrain, positionInPlanet = cornerPosition + blockPosition + transform.localPosition };
            // The world entry is added first so that later blocks in the same pass, including
            // blocks of neighbouring chunks, find and share this corner instead of creating a
            // duplicate.
            cornerDictionary_World_New.Add(cornerPosition + blockPosition + transform.localPosition, newCorner);
            cornerDictionary_New.Add(cornerPosition + blockPosition, newCorner);
            passBlock.localCorners.Add(cornerPosition, newCorner);
        }
        else if(!localCorners.ContainsKey(cornerPosition + blockPosition) && !cornerDictionary_New.ContainsKey(cornerPosition + blockPosition))
        {
            //check that neither local chunk's or temporary local chunk corners contain a matching local corner position
            PlanetTerrainGenerator.Corner sharedCorner = null;
            // The existing world dictionary is searched before the new one, so a corner made
            // before this pass wins over one made during it.
            if (cornerDictionary_World_Existing.ContainsKey(cornerPosition + blockPosition + transform.localPosition))
            {
                //check that it is not one of the already existing world corners (planet corners can be in both world corners and local corners)
                sharedCorner = cornerDictionary_World_Existing[cornerPosition + blockPosition + transform.localPosition];
            }
            else if (cornerDictionary_World_New.ContainsKey(cornerPosition + blockPosition + transform.localPosition))
            {
                //check that it is not one of the new block split world corners (planet corners can be in both world corners and local corners)
                sharedCorner = cornerDictionary_World_New[cornerPosition + blockPosition + transform.localPosition];
            }
            else
            {
                // With sharedCorner left null here, a null is stored and later reads of inTerrain
                // through it will throw.
                Debug.LogError("either world corners or instantiated planet corners should have a matching position at this point");
            }
            cornerDictionary_New.Add(cornerPosition + blockPosition, sharedCorner);
            passBlock.localCorners.Add(cornerPosition, sharedCorner);
        }
        else
        {
            // The corner is already known to this chunk, so only the block's own dictionary gets
            // the reference. Adding it to the chunk dictionary again would throw on the duplicate
            // key.
            PlanetTerrainGenerator.Corner sharedCorner = null;
            if (cornerDictionary_World_Existing.ContainsKey(cornerPosition + blockPosition + transform.localPosition))
            {
                //check that it is not one of the already existing world corners (planet corners can be in both world corners and local corners)
                sharedCorner = cornerDictionary_World_Existing[cornerPosition + blockPosition + transform.localPosition];
            }
            else if (cornerDictionary_World_New.ContainsKey(cornerPosition + blockPosition + transform.localPosition))
            {
                //check that it is not one of the new block split world corners (planet corners can be in both world corners and local corners)
                sharedCorner = cornerDictionary_World_New[cornerPosition + blockPosition + transform.localPosition];
            }
            else
            {
                Debug.LogError("either world corners or instantiated planet corners should have a matching position at this point");
            }
            passBlock.localCorners.Add(cornerPosition, sharedCorner);
        }
    }

    //this function is used when a closer player distance forces higher resolution, subdivides a block into 8 blocks
    public void SplitBlock(KeyValuePair<Vector3, PlanetTerrainGenerator.Block> blockPair, bool adjustNewCorners = false, Dictionary<Vector3, PlanetTerrainGenerator.Block> temporaryDictionaryForNewBlocks = null, List<Vector3> temporaryListForDeletingSplitBlocks = null, Dictionary<Vector3, PlanetTerrainGenerator.Corner> temporaryChunkDictionaryForNewCorners = null, Dictionary<Vector3, PlanetTerrainGenerator.Corner> temporaryWorldDictionaryForNewCorners = null, Dictionary<Vector3, PlanetTerrainGenerator.Corner> temporaryWorldDictionaryForExistingCorners = null)
    {
        // The children's new corners take this value. Corners that already exist keep their own
        // inTerrain, because only newly created corners use it.
        bool inTerrain = false; //wont matter because adjustNewCorners is false by default for split process

        //the 8 new blocks that will replace the original, it uses the positionInChunk as base in which to derive new blocks positions and corners (instead of 0,0,0 chunk pos) from
        SetupNewBlock(blockPair.Key + new Vector3(-0.5f, -0.5f, -0.5f) * blockPair.Value.size / 2, blockPair.Value.size / 2, inTerrain, temporaryDictionaryForNewBlocks, temporaryChunkDictionaryForNewCorners, temporaryWorldDictionaryForNewCorners, temporaryWorldDictionaryForExistingCorners);
        SetupNewBlock(blockPair.Key + new Vector3(-0.5f, -0.5f, 0.5f) * blockPair.Value.size / 2, blockPair.Value.size / 2, inTerrain, temporaryDictionaryForNewBlocks, temporaryChunkDictionaryForNewCorners, temporaryWorldDictionaryForNewCorners, temporaryWorldDictionaryForExistingCorners);
        SetupNewBlock(blockPair.Key + new Vector3(0.5f, -0.5f, 0.5f) * blockPair.Value.size / 2, blockPair.Value.size / 2, inTerrain, temporaryDictionaryForNewBlocks, temporaryChunkDictionaryForNewCorners, temporaryWorldDictionaryForNewCorners, temporaryWorldDictionaryForExistingCorners);
        SetupNewBlock(blockPair.Key + new Vector3(0.5f, -0.5f, -0.5f) * blockPair.Value.size / 2, blockPair.Value.size / 2, inTerrain, temporaryDictionaryForNewBlocks, temporaryChunkDictionaryForNewCorners, temporaryWorldDictionaryForNewCorners, temporaryWorldDictionaryForExistingCorners);
        SetupNewBlock(blockPair.Key + new Vector3(-0.5f, 0.5f, -0.5f) * blockPair.Value.size / 2, blockPair.Value.size / 2, inTerrain, temporaryDictionaryForNewBlocks, temporaryChunkDictionaryForNewCorners, temporaryWorldDictionaryForNewCorners, temporaryWorldDictionaryForExistingCorners);
        SetupNewBlock(blockPair.Key + new Vector3(-0.5f, 0.5f, 0.5f) * blockPair.Value.size / 2, blockPair.Value.size / 2, inTerrain, temporaryDictionaryForNewBlocks, temporaryChunkDictionaryForNewCorners, temporaryWorldDictionaryForNewCorners, temporaryWorldDictionaryForExistingCorners);
        SetupNewBlock(blockPair.Key + new Vector3(0.5f, 0.5f, 0.5f) * blockPair.Value.size / 2, blockPair.Value.size / 2, inTerrain, temporaryDictionaryForNewBlocks, temporaryChunkDictionaryForNewCorners, temporaryWorldDictionaryForNewCorners, temporaryWorldDictionaryForExistingCorners);
        SetupNewBlock(blockPair.Key + new Vector3(0.5f, 0.5f, -0.5f) * blockPair.Value.size / 2, blockPair.Value.size / 2, inTerrain, temporaryDictionaryForNewBlocks, temporaryChunkDictionaryForNewCorners, temporaryWorldDictionaryForNewCorners, temporaryWorldDictionaryForExistingCorners);

        // This must run after the eight children exist, because the midpoint corners it indexes
        // are created by them. An indexer read of a missing key throws KeyNotFoundException.
        if (adjustNewCorners)
        {
            //currently not used and is a glitchy attempt to make newer blocks and corners interact better with already existing corners to create a sharper transition
            //this function is not called by split process

            bool ntn = blockPair.Value.localCorners[new Vector3(-0.5f, -0.5f, -0.5f) * blockPair.Value.size].inTerrain; //0.5f, 0, 0 - left lower back
            bool ntfn = blockPair.Value.localCorners[new Vector3(-0.5f, -0.5f, 0.5f) * blockPair.Value.size].inTerrain; //0.5f, 0, 0.5f - left lower front
            bool ffn = blockPair.Value.localCorners[new Vector3(0.5f, -0.5f, 0.5f) * blockPair.Value.size].inTerrain; //0, 0, 0.5f - center lower front
            bool fn = blockPair.Value.localCorners[new Vector3(0.5f, -0.5f, -0.5f) * blockPair.Value.size].inTerrain; //0, 0, 0 - center lower back "fn" = ff and not tn

            bool ntu = blockPair.Value.localCorners[new Vector3(-0.5f, 0.5f, -0.5f) * blockPair.Value.size].inTerrain; //0.5f, 0.5f, 0 - left upper back
            bool ntfu = blockPair.Value.localCorners[new Vector3(-0.5f, 0.5f, 0.5f) * blockPair.Value.size].inTerrain; //0.5f, 0.5f, 0.5f - left upper front
            bool ffu = blockPair.Value.localCorners[new Vector3(0.5f, 0.5f, 0.5f) * blockPair.Value.size].inTerrain; //0, 0.5f, 0.5f - center upper front
            bool fu = blockPair.Value.localCorners[new Vector3(0.5f, 0.5f, -0.5f) * blockPair.Value.size].inTerrain; //0, 0.5f, 0 - center upper back, "fu" = ff and not tn

            //create inbetween corners between any adjacent ones at front or back facing sides
            if (ntn && ntfn)
            {
                localCorners[blockPair.Key + new Vector3(-0.5f, -0.5f, 0) * blockPair.Value.size].inTerrain = true;
            }
            else
            {
                localCorners[blockPair.Key + new Vector3(-0.5f, -0.5f, 0) * blockPair.Value.size].inTerrain = false;
            }

            if (ntn && ntu)
            {
                localCorners[blockPair.Key + new Vector3(-0.5f, 0, -0.5f) * blockPair.Value.size].inTerrain = true;
            }
            else
            {
                localCorners[blockPair.Key + new Vector3(-0.5f, 0, -0.5f) * blockPair.Value.size].inTerrain = false;
            }

            if (ntn && ntfu)
            {
                localCorners[blockPair.Key + new Vector3(-0.5f, 0, 0) * blockPair.Value.size].inTerrain = true;
            }
            else
            {
                localCorners[blockPair.Key + new Vector3(-0.5f, 0, 0) * blockPair.Value.size].inTerrain = false;
            }

            if (ntfn && ntfu)
            {
                localCorners[blockPair.Key + new Vector3(-0.5f, 0, 0.5f) * blockPair.Value.size].inTerrain = true;
            }
            else
            {
                localCorners[blockPair.Key + new Vector3(-0.5f, 0, 0.5f) * blockPair.Value.size].inTerrain = false;
            }

            if (ntu && ntfu)
            {
                localCorners[blockPair.Key + new Vector3(-0.5f, 0.5f, 0) * blockPair.Value.size].inTerrain = true;
            }
            else
            {
                localCorners[blockPair.Key + new Vector3(-0.5f, 0.5f, 0) * blockPair.Value.size].inTerrain = false;
            }

            if (ntn && fn)
            {
                localCorners[blockPair.Key + new Vector3(0, -0.5f, -0.5f) * blockPair.Value.size].inTerrain = true;
            }
            else
            {
                localCorners[blockPair.Key + new Vector3(0, -0.5f, -0.5f) * blockPair.Value.size].inTerrain = false;
            }

            if (ntn && ffn)
            {
                localCorners[blockPair.Key + new Vector3(0, -0.5f, 0) * blockPair.Value.size].inTerrain = true;
            }
            else
            {
                localCorners[blockPair.Key + new Vector3(0, -0.5f, 0) * blockPair.Value.size].inTerrain = false;
            }

            if (ntfn && ffn)
            {
                localCorners[blockPair.Key + new Vector3(0, -0.5f, 0.5f) * blockPair.Value.size].inTerrain = true;
            }
            else
            {
                localCorners[blockPair.Key + new Vector3(0, -0.5f, 0.5f) * blockPair.Value.size].inTerrain = false;
            }

            if (ntn && fu)
            {
                localCorners[blockPair.Key + new Vector3(0, 0, -0.5f) * blockPair.Value.size].inTerrain = true;
            }
            else
            {
                localCorners[blockPair.Key + new Vector3(0, 0, -0.5f) * blockPair.Value.size].inTerrain = false;
            }

            if (ntn && ffu)
            {
                localCorners[blockPair.Key + new Vector3(0, 0, 0) * blockPair.Value.size].inTerrain = true;
            }
            else
            {
                localCorners[blockPair.Key + new Vector3(0, 0, 0) * blockPair.Value.size].inTerrain = false;
            }

            if (ntfn && ffu)
            {
                localCorners[blockPair.Key + new Vector3(0, 0, 0.5f) * blockPair.Value.size].inTerrain = true;
            }
            else
            {
                localCorners[blockPair.Key + new Vector3(0, 0, 0.5f) * blockPair.Value.size].inTerrain = false;
            }

            if (ntu && fu)
            {
                localCorners[blockPair.Key + new Vector3(0, 0.5f, -0.5f) * blockPair.Value.size].inTerrain = true;
            }
            else
            {
                localCorners[blockPair.Key + new Vector3(0, 0.5f, -0.5f) * blockPair.Value.size].inTerrain = false;
            }

            if (ntu && ffu)
            {
                localCorners[blockPair.Key + new Vector3(0, 0.5f, 0) * blockPair.Value.size].inTerrain = true;
            }
            else
            {
                localCorners[blockPair.Key + new Vector3(0, 0.5f, 0) * blockPair.Value.size].inTerrain = false;
            }

            if (ntfu && ffu)
            {
                localCorners[blockPair.Key + new Vector3(0, 0.5f, 0.5f) * blockPair.Value.size].inTerrain = true;
            }
            else
            {
                localCorners[blockPair.Key + new Vector3(0, 0.5f, 0.5f) * blockPair.Value.size].inTerrain = false;
            }

            if (fn && ffn)
            {
                localCorners[blockPair.Key + new Vector3(0.5f, -0.5f, 0) * blockPair.Value.size].inTerrain = true;
            }
            else
            {
                localCorners[blockPair.Key + new Vector3(0.5f, -0.5f, 0) * blockPair.Value.size].inTerrain = false;
            }

            if (fn && fu)
            {
                localCorners[blockPair.Key + new Vector3(0.5f, 0, -0.5f) * blockPair.Value.size].inTerrain = true;
            }
            else
            {
                localCorners[blockPair.Key + new Vector3(0.5f, 0, -0.5f) * blockPair.Value.size].inTerrain = false;
            }

            if (fn && ffu)
            {
                localCorners[blockPair.Key + new Vector3(0.5f, 0, 0) * blockPair.Value.size].inTerrain = true;
            }
            else
            {
                localCorners[blockPair.Key + new Vector3(0.5f, 0, 0) * blockPair.Value.size].inTerrain = false;
            }

            if (ffn && ffu)
            {
                localCorners[blockPair.Key + new Vector3(0.5f, 0, 0.5f) * blockPair.Value.size].inTerrain = true;
            }
            else
            {
                localCorners[blockPair.Key + new Vector3(0.5f, 0, 0.5f) * blockPair.Value.size].inTerrain = false;
            }

            if (fu && ffu)
            {
                localCorners[blockPair.Key + new Vector3(0.5f, 0.5f, 0) * blockPair.Value.size].inTerrain = true;
            }
            else
            {
                localCorners[blockPair.Key + new Vector3(0.5f, 0.5f, 0) * blockPair.Value.size].inTerrain = false;
            }
        }


        // When called from inside a loop over instantiatedBlocks, removing the parent directly
        // would change the dictionary during enumeration and throw InvalidOperationException, so
        // the key is queued instead.
        if (temporaryListForDeletingSplitBlocks != null)
        {
            //if this function is called from a split process from previous frame, add block to a temporary list for deletion, list is cleared when process ends
            temporaryListForDeletingSplitBlocks.Add(blockPair.Key);
        }
        else
        {
            //delete the block being split from instantiated blocks
            instantiatedBlocks.Remove(blockPair.Key);
        }
    }

    /// <summary>
    /// Splits every block of this chunk that is coarser than the cookie's resolution and touches
    /// the given corner. Split results are staged in temporary collections and applied only after
    /// the loop.
    /// </summary>
    public void MatchResolutionByCookie(Vector3 cornerPositionInChunk, PlanetTerrainGenerator.Cookie passCookie, Dictionary<Vector3, PlanetTerrainGenerator.Corner> temporaryChunkDictionaryForNewCorners = null)
    {
        Dictionary<Vector3, PlanetTerrainGenerator.Block> tempInstantiatedBlocks = new Dictionary<Vector3, PlanetTerrainGenerator.Block>();
        List<Vector3> tempSplitBlocks = new List<Vector3>();

        // A resolutionSize of 0 means no splitting; the staging lists stay empty and the loops
        // below do nothing.
        if (passCookie.resolutionSize != 0)
        {
            foreach (KeyValuePair<Vector3, PlanetTerrainGenerator.Block> blockPair in instantiatedBlocks)
            {
                //loop through each block of local resolution to find ones using the same corner
                if (blockPair.Value.size > passCookie.resolutionSize && blockPair.Value.localCorners.ContainsValue(localCorners[cornerPositionInChunk]))
                {
                    //split the block
                    SplitBlock(blockPair, false, tempInstantiatedBlocks, tempSplitBlocks, temporaryChunkDictionaryForNewCorners);
                }
            }
        }
        // Parents are removed before children are added, which keeps the block count consistent.
        // Child centres are offset by a quarter of the size, so they never equal a parent key.
        foreach (Vector3 item in tempSplitBlocks)
        {
            instantiatedBlocks.Remove(item);
        }

        //pass the block data back to the chunk/planet
        foreach (KeyValuePair<Vector3, PlanetTerrainGenerator.Block> item in tempInstantiatedBlocks)
        {
            // Add throws if a child key already exists, for example when two parents would produce
            // blocks at the same centre.
            instantiatedBlocks.Add(item.Key, item.Value);
        }
    }

    /// <summary>
    /// Rebuilds the block's list of faces that border a different resolution. It probes the corner
    /// at the centre of each of the six faces.
    /// </summary>
    public void MatchResolutionByNeighbour(KeyValuePair<Vector3, PlanetTerrainGenerator.Block> blockPair)
    {
        // The list is replaced rather than appended to, so repeated calls do not pile up stale
        // faces.
        blockPair.Value.transitionaryFaces = new List<Vector4>();

        //if world corners contain key, scale until they dont, then add block's back texture size to correspond to global resolution difference
        if (myPlanet.instantiatedCorners.ContainsKey(new Vector3(-0.5f, 0, 0) * blockPair.Value.size + blockPair.Key + transform.localPosition))
        {
            // The probe offset halves on each step while a corner is found: 0.25, then 0.125, then
            // 0.0625. The stored value is 1 / probeOffset, so 0.25 gives 4 and 0.125 gives 8.
            float probeOffset = 0.25f; //.5f = .25f, .25f = .125f, .125f = .0625f
            while (myPlanet.instantiatedCorners.ContainsKey(new Vector3(-0.5f, 0, 0) * blockPair.Value.size + (new Vector3(0, probeOffset, probeOffset)) + blockPair.Key + transform.localPosition))
            {
                //while loop as an easy exit hatch, saving uneccesary calculations
                probeOffset /= 2;
            }
            blockPair.Value.transitionaryFaces.Add(new Vector4(-0.5f, 0, 0) * blockPair.Value.size + new Vector4(0,0,0, 1 / probeOffset));
        }

        if (myPlanet.instantiatedCorners.ContainsKey(new Vector3(0.5f, 0, 0) * blockPair.Value.size + blockPair.Key + transform.localPosition))
        {
            float probeOffset = 0.25f; //.5f = .25f, .25f = .125f, .125f = .0625f
            while (myPlanet.instantiatedCorners.ContainsKey(new Vector3(0.5f, 0, 0) * blockPair.Value.size + (new Vector3(0, probeOffset, probeOffset)) + blockPair.Key + transform.localPosition))
            {
                //while loop as an easy exit hatch, saving uneccesary calculations
                probeOffset /= 2;
            }
            blockPair.Value.transitionaryFaces.Add(new Vector4(0.5f, 0, 0) * blockPair.Value.size + new Vector4(0,0,0, 1 / probeOffset));
        }

        if (myPlanet.instantiatedCorners.ContainsKey(new Vector3(0, -0.5f, 0) * blockPair.Value.size + blockPair.Key + transform.localPosition))
        {
            float probeOffset = 0.25f; //.5f = .25f, .25f = .125f, .125f = .0625f
            while(myPlanet.instantiatedCorners.ContainsKey(new Vector3(0, -0.5f, 0) * blockPair.Value.size + (new Vector3(probeOffset, 0, probeOffset)) + blockPair.Key + transform.localPosition))
            {
                //while loop as an easy exit hatch, saving uneccesary calculations
                probeOffset /= 2;
            }
            blockPair.Value.transitionaryFaces.Add(new Vector4(0, -0.5f, 0) * blockPair.Value.size + new Vector4(0, 0, 0, 1 / probeOffset));
        }

        if (myPlanet.instantiatedCorners.ContainsKey(new Vector3(0, 0.5f, 0) * blockPair.Value.size + blockPair.Key + transform.localPosition))
        {
            float probeOffset = 0.25f; //.5f = .25f, .25f = .125f, .125f = .0625f
            while (myPlanet.instantiatedCorners.ContainsKey(new Vector3(0, 0.5f, 0) * blockPair.Value.size + (new Vector3(probeOffset, 0, probeOffset)) + blockPair.Key + transform.localPosition))
            {
                //while loop as an easy exit hatch, saving uneccesary calculations
                probeOffset /= 2;
            }
            blockPair.Value.transitionaryFaces.Add(new Vector4(0, 0.5f, 0) * blockPair.Value.size + new Vector4(0, 0, 0, 1 / probeOffset));
        }

        if (myPlanet.instantiatedCorners.ContainsKey(new Vector3(0, 0, -0.5f) * blockPair.Value.size + blockPair.Key + transform.localPosition))
        {
            float probeOffset = 0.25f; //.5f = .25f, .25f = .125f, .125f = .0625f
            while (myPlanet.instantiatedCorners.ContainsKey(new Vector3(0, 0, -0.5f) * blockPair.Value.size + (new Vector3(probeOffset, 0, probeOffset)) + blockPair.Key + transform.localPosition))
            {
                //while loop as an easy exit hatch, saving uneccesary calculations
                probeOffset /= 2;
            }
            blockPair.Value.transitionaryFaces.Add(new Vector4(0, 0, -0.5f) * blockPair.Value.size + new Vector4(0, 0, 0, 1 / probeOffset));
        }

        if (myPlanet.instantiatedCorners.ContainsKey(new Vector3(0, 0, 0.5f) * blockPair.Value.size + blockPair.Key + transform.localPosition))
        {
            float probeOffset = 0.25f; //.5f = .25f, .25f = .125f, .125f = .0625f
            while (myPlanet.instantiatedCorners.ContainsKey(new Vector3(0, 0, 0.5f) * blockPair.Value.size + (new Vector3(probeOffset, probeOffset, 0)) + blockPair.Key + transform.localPosition))
            {
                //while loop as an easy exit hatch, saving uneccesary calculations
                probeOffset /= 2;
            }
            blockPair.Value.transitionaryFaces.Add(new Vector4(0, 0, 0.5f) * blockPair.Value.size + new Vector4(0, 0, 0, 1 / probeOffset));
        }
    }

    //builds the chunk's collider mesh and its render mesh, with one submesh and material per mineral type
    public void UpdateTerrain()
    {
        List<Vector3> colliderVertices = new List<Vector3>();
        List<int> colliderTriangles = new List<int>();
        List<Vector3> renderVertices = new List<Vector3>();
        List<Vector2> renderUVs = new List<Vector2>();
        List<List<int>> mineralTriangles = new List<List<int>>();

        // One triangle list per mineral, so a submesh index equals the mineral's index in
        // mineralTypes.
        for (int mineralIndex = 0; mineralIndex < myPlanet.mineralTypes.Count; mineralIndex++)
        {
            mineralTriangles.Add(new List<int>());
        }

        foreach (KeyValuePair<Vector3, PlanetTerrainGenerator.Block> blockPair in instantiatedBlocks)
        {
            // Each block supplies its own vertices, plus triangle indices that count from zero
            // within that block.
            PlanetTerrainGenerator.BlockStateDataPackage blockData = blockPair.Value.CalculateTrianglesFromBlock();

            //collider mesh data, positions relative to the chunk
            colliderVertices.AddRange(blockData.vertices.Select(vertex => vertex - transform.localPosition));
            int colliderTriCount = colliderTriangles.Count;
            colliderTriangles.AddRange(blockData.triangles.Select(triangle => triangle + colliderTriCount));

            //render mesh data, triangles sorted into the submesh of the block's mineral
            renderVertices.AddRange(blockData.vertices.Select(vertex => vertex - transform.localPosition));
            // IndexOf returns -1 for a mineral not in mineralTypes, and indexing with -1 throws,
            // so every block's mineral must come from this list.
            int blockMineralIndex = myPlanet.mineralTypes.IndexOf(blockPair.Value.mineral);
            int renderTriCount = 0;
            foreach (List<int> subMeshTriangles in mineralTriangles)
            {
                renderTriCount += subMeshTriangles.Count;
            }
            mineralTriangles[blockMineralIndex].AddRange(blockData.triangles.Select(triangle => triangle + renderTriCount));
        }

        Mesh colliderMesh = new Mesh { vertices = colliderVertices.ToArray(), triangles = colliderTriangles.ToArray() };
        colliderMesh.RecalculateBounds();
        colliderMesh.RecalculateNormals();

        Mesh renderMesh = new Mesh { vertices = renderVertices.ToArray(), uv = renderUVs.ToArray() };
        // subMeshCount must be set before SetTriangles writes to a submesh index.
        renderMesh.subMeshCount = myPlanet.mineralTypes.Count;

        // The material array is in the same order as the submeshes, so material i draws the
        // triangles of mineral i.
        Material[] mineralMaterials = new Material[mineralTriangles.Count];
        for (int mineralIndex = 0; mineralIndex < myPlanet.mineralTypes.Count; mineralIndex++)
        {
            mineralMaterials[mineralIndex] = myPlanet.mineralTypes[mineralIndex].material;
            renderMesh.SetTriangles(mineralTriangles[mineralIndex], mineralIndex);
        }
        GetComponent<MeshRenderer>().materials = mineralMaterials;

        // Bounds are recalculated after the triangles are set so that culling covers the final
        // geometry.
        renderMesh.RecalculateBounds();
        renderMesh.RecalculateNormals();

        // The meshes of the last update are destroyed as they are replaced.
        Destroy(GetComponent<MeshFilter>().sharedMesh);
        Destroy(GetComponent<MeshCollider>().sharedMesh);
        GetComponent<MeshFilter>().mesh = renderMesh;
        // The collider gets its own mesh, separate from the render mesh with its per-mineral
        // submeshes.
        GetComponent<MeshCollider>().sharedMesh = colliderMesh;
    }
}
