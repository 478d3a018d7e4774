/*
 * Holds one scene-wide component of tuning values, layer masks, cameras and materials, plus static
 * helpers used across the game. The helpers copy and compare inventory items, assign flow
 * directions across a web of spline junctions, swap materials on building models, drop items into
 * the world, list subsets, hit-test the cursor against UI rects, blend Perlin noise and find the
 * nearest point. Awake publishes the component through the static Instance field, so anything that
 * reads Instance (DropItem, DetectCursor, Dissolver) depends on that Awake having run. Small
 * serializable data holders, a dissolve effect component and an Animator relay that forwards
 * reload calls to a PlayerWeapon on another object sit alongside.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using FluffyUnderware.Curvy;
using FluffyUnderware.Curvy.Generator;
using FluffyUnderware.Curvy.Generator.Modules;

/// <summary>
/// Pairs a layer index with a gravity curve; marked serializable so Unity saves and shows it inside
/// whatever component holds it.
/// </summary>
[System.Serializable]
public class MagneticLayerInfo
{
    [SerializeField] public int layer;
    [SerializeField] public GravitationalCurve gravity;
}

/// <summary>
/// A plain strength and curve pair with no logic of its own; curve starts at 2 unless the inspector
/// or code sets it.
/// </summary>
[System.Serializable]
public class GravitationalCurve
{
    [SerializeField] public float strength;
    [SerializeField] public float curve = 2;
}

[System.Serializable]
public class MaterialList
{
    /// <summary>
    /// Created with the field, so a fresh instance never holds a null list.
    /// </summary>
    [SerializeField] public List<Material> materials = new List<Material>();
}

/// <summary>
/// Not marked serializable, so Unity does not save it; mineralMatrix is a three-level nested list
/// holding one TerrainMineralType per cell and stays null until something assigns it.
/// </summary>
public class HypotheticalChunkData
{
    public Vector3Int positionInWorld;
    public List<List<List<TerrainMineralType>>> mineralMatrix;
    public bool inTerrain;
}

/// <summary>
/// Fades every SkinnedMeshRenderer under this object through a shader value, then destroys the
/// object.
/// </summary>
public class Dissolver : MonoBehaviour
{
    /// <summary>
    /// Starts at -1 and climbs to 1, so the sweep covers two units: with dissolveDuration 2 the
    /// fade takes 4 seconds after the delay.
    /// </summary>
    float percent = -1.0f;

    Coroutine coroutine;
    void Start()
    {
        // The handle is kept so the coroutine can stop itself once the fade ends.
        coroutine = StartCoroutine(Dissolve());
    }

    public IEnumerator Dissolve()
    {
        // Nothing changes for dissolveDelay seconds; the value is read from
        // GlobalVariables.Instance, so that component must exist by then.
        yield return new WaitForSeconds(GlobalVariables.Instance.dissolveDelay);
        while (percent < 1)
        {
            // Adds deltaTime / dissolveDuration each frame; at 60 fps with dissolveDuration 2,
            // each frame adds about 0.0083.
            percent += 1 / GlobalVariables.Instance.dissolveDuration * Time.deltaTime;

            // Renderers are looked up again every frame, so children added during the fade are
            // picked up too.
            SkinnedMeshRenderer[] allRenderers = GetComponentsInChildren<SkinnedMeshRenderer>();
            foreach (SkinnedMeshRenderer renderer in allRenderers)
            {
                for (int i = 0; i < renderer.materials.Length; i++)
                {
                    // Reading renderer.materials gives this renderer its own material instances,
                    // so setting the "Time" float here leaves the shared material assets
                    // unchanged.
                    renderer.materials[i].SetFloat("Time", percent);
                }
            }

            if (percent >= 1)
            {
                // Destroy is deferred to the end of the frame; the while condition would also end
                // the loop because percent has reached 1.
                Destroy(this.gameObject);
                StopCoroutine(coroutine);
            }
            else
            {
                // Yields for one frame before the next step of the fade.
                yield return 0;
            }
        }
    }
}

/// <summary>
/// Sits on a model that has an Animator and forwards calls to the PlayerWeapon on target, which is
/// a separate object.
/// </summary>
public class ModelAnimationEventTransfer : MonoBehaviour
{
    [SerializeField] private GameObject target;
    /// <summary>
    /// Does nothing when target carries no PlayerWeapon; otherwise clipAmount goes straight to
    /// IncreaseClip.
    /// </summary>
    public void TryIncreaseClipSize(int clipAmount)
    {
        if (target.GetComponent<PlayerWeapon>() != null)
        {
            target.GetComponent<PlayerWeapon>().IncreaseClip(clipAmount);
        }
    }

    public void JumpToRelevantReloadFrame(int reloadFrames)
    {
        if (target.GetComponent<PlayerWeapon>() != null)
        {

        }
    }

    public void RepeatReload()
    {
        // Lowers the Animator float "RemainingReloads" by one per call, for example 3 to 2, with
        // no lower bound.
        GetComponent<Animator>().SetFloat("RemainingReloads", GetComponent<Animator>().GetFloat("RemainingReloads") - 1);
    }

    /// <summary>
    /// Only acts when target has a PlayerWeapon whose slot's raw data is RawWeaponData; any other
    /// item leaves the Animator untouched.
    /// </summary>
    public void TrySetReloadRepeats()
    {
        if (target.GetComponent<PlayerWeapon>() != null)
        {
            if (target.GetComponent<PlayerWeapon>().itemSlot.rawItemData as RawWeaponData != null)
            {
                // Remaining reloads are maxClipSize minus the current clipSize: a 6-round weapon
                // holding 2 gets 4.
                GetComponent<Animator>().SetFloat("RemainingReloads", (target.GetComponent<PlayerWeapon>().itemSlot.rawItemData as RawWeaponData).maxClipSize - target.GetComponent<PlayerWeapon>().itemSlot.clipSize);
            }
        }
    }
}

/// <summary>
/// A queued anchor change; AdjustJunctionWeb collects these during a scan and applies them all
/// afterwards, so every anchor in a pass is judged by the states it had when the pass began.
/// </summary>
public class SplineAnchorSetter
{
    public SplineAnchor splineAnchor;
    public int interactionType;
}

public class GlobalVariables : MonoBehaviour
{
    /// <summary>
    /// Set in Awake; if several GlobalVariables exist, whichever Awake runs last wins, and Awake
    /// order across objects is not guaranteed.
    /// </summary>
    [HideInInspector]
    public static GlobalVariables Instance;

    [SerializeField] public GameObject droppedBagPrefab;

    [SerializeField] public float maxBuildingDistance;

    /// <summary>
    /// Filled in Awake with the local time of startup in a form that holds no slashes or colons.
    /// </summary>
    public string date = "";

    [SerializeField] public Sprite invisibleDotSprite;

    [SerializeField] public Texture2D invisibleDotTexture;

    [SerializeField] public Material dissolveMaterial;
    [SerializeField] public float dissolveDelay;
    [SerializeField] public float dissolveDuration;

    [SerializeField] public LayerMask gridOriginMask;
    [SerializeField] public LayerMask foundationMask;
    [SerializeField] public LayerMask splineAnchorMask;
    [SerializeField] public LayerMask miningMask;
    [SerializeField] public LayerMask piercingShotMask;
    [SerializeField] public LayerMask everythingMask;
    /// <summary>
    /// DropItem uses this mask in its OverlapSphere when looking for a bag to add a stack to.
    /// </summary>
    [SerializeField] public LayerMask potentialInventoryMask;
    [SerializeField] public LayerMask groundedCollisionMask;

    /// <summary>
    /// Plain layer indices, unlike the LayerMask bitfields above.
    /// </summary>
    [SerializeField] public int layer_UI;
    [SerializeField] public int layer_RealWorldItem;

    /// <summary>
    /// DetectCursor converts the mouse position through this camera, so it must be assigned before
    /// any cursor check.
    /// </summary>
    [SerializeField] public Camera UIcamera2D;
    [SerializeField] public Camera UIcamera3D;
    [SerializeField] public float itemRotationSpeed;

    [SerializeField] public Camera EnvironmentalCamera;
    [SerializeField] public float defaultEnvironmentalZoom;

    [SerializeField] public float inventory3DModelSize;
    [SerializeField] public float buildingMenu3DModelSize;
    [SerializeField] public float hotbar3DModelSize;

    [SerializeField] public float UI3DModelOffset;
    [SerializeField] public float UI3DCameraOffset;

    [SerializeField] public float constructionRotationScrollSpeed;

    [SerializeField] public Material validHologramMaterial;
    [SerializeField] public Material invalidHologramMaterial;
    [SerializeField] public Material insufficientCostsHologramMaterial;

    [SerializeField] public Material outputLightMaterial;
    [SerializeField] public Material inputLightMaterial;
    [SerializeField] public Material offLightMaterial;

    /// <summary>
    /// Radius of the sphere DropItem searches for an existing dropped bag before spawning a new
    /// one.
    /// </summary>
    [SerializeField] public float bagDropSearchRadius;
    /// <summary>
    /// Force applied once along the dropper's forward axis when a single item is thrown out.
    /// </summary>
    [SerializeField] public float itemDropSpeed;

    [SerializeField] public float itemSplineLockoutTime;
    [SerializeField] public float itemSplineCenteringSpeed;

    [SerializeField] public float maximumGravityInZeroG;
    [SerializeField] public float baseRigidbodyDrag;
    [SerializeField] public float baseRigidbodyAngularDrag;

    [SerializeField] public GravityHolderManager gravityManager;

    public int sessionSeed;

    public float totalCorners;

    public long totalTickDifferenceCounter;

    private void Awake()
    {
        Instance = this;

        // DateTime.ToString follows the current culture, so which separators appear depends on the
        // machine's settings.
        date = System.DateTime.Now.ToString();
        date = date.Replace("/", ".");
        date = date.Replace(":", ".");

    }

    /// <summary>
    /// Each press of ] doubles Time.timeScale and each press of [ halves it, so 1 becomes 2 then 4,
    /// or 0.5 then 0.25.
    /// </summary>
    private void Update()
    {
        if (Input.GetKeyDown(KeyCode.RightBracket))
        {
            Time.timeScale *= 2;
        }

        if (Input.GetKeyDown(KeyCode.LeftBracket))
        {
            Time.timeScale /= 2;
        }
    }

    /// <summary>
    /// Builds a new object of the same kind as oldItem (weapon, tool or plain item) and copies the
    /// fields that kind carries; a null oldItem returns null. The default -2 means "keep the
    /// original stack size", and any other value, including 0 or -1, is used as given.
    /// </summary>
    public static InventoryItem DuplicateItemData(InventoryItem oldItem, int customStackSize = -2)
    {
        InventoryItem item = null;

        if (oldItem != null)
        {
            // The weapon check comes first, so a weapon gets an InventoryWeapon with clip size,
            // fire cooldown and angle deviation copied.
            InventoryWeapon weapon = oldItem as InventoryWeapon;
            if (weapon != null)
            {
                if (item == null) { item = new InventoryWeapon(); }
                InventoryWeapon thisWeapon = (InventoryWeapon)item;
                thisWeapon.clipSize = weapon.clipSize;
                thisWeapon.fireCD = weapon.fireCD;
                thisWeapon.angleDeviation = weapon.angleDeviation;
            }
            // Checked after the weapon case; the null guard keeps an object already made as a
            // weapon from being replaced by a plain tool.
            InventoryTool tool = oldItem as InventoryTool;
            if (tool != null)
            {
                if (item == null) { item = new InventoryTool(); }
            }

            // Anything that matched neither type becomes a base InventoryItem.
            if (item == null) { item = new InventoryItem(); }
            item.rawItemData = oldItem.rawItemData;
            // For example, DuplicateItemData(stackOf10, 1) yields a one-item copy, while
            // DuplicateItemData(stackOf10) yields ten.
            if (customStackSize != -2)
            {
                item.stackSize = customStackSize;
            }
            else
            {
                item.stackSize = oldItem.stackSize;
            }
        }

        return item;
    }

    /// <summary>
    /// Two nulls count as identical and one null against a value does not. Otherwise the raw data
    /// must match, tool status must match on both sides, and weapons must agree on clipSize,
    /// angleDeviation and fireCD. Stack size only counts when includeStackSize is true.
    /// </summary>
    public static bool CompareItems(InventoryItem thisItem, InventoryItem thatItem, bool includeStackSize = false)
    {
        bool identical = true;

        if (thisItem == null)
        {
            if (thatItem != null)
            {
                identical = false;
            }
        }
        else if (thatItem == null)
        {
            if (thisItem != null)
            {
                identical = false;
            }
        }
        else
        {
            if (thisItem.rawItemData != thatItem.rawItemData)
            {
                identical = false;
            }
            if (includeStackSize)
            {
                if (thisItem.stackSize != thatItem.stackSize)
                {
                    identical = false;
                }
            }
            // True when exactly one of the two items is a tool; such a pair is never identical.
            if (thisItem as InventoryTool != null && thatItem as InventoryTool == null || (thisItem as InventoryTool == null && thatItem as InventoryTool != null))
            {
                identical = false;
            }
            else
            {
                InventoryTool thisTool = thisItem as InventoryTool;
                if (thisTool != null)
                {
                    InventoryTool thatTool = thatItem as InventoryTool;
                    if (thatTool != null)
                    {
                        // Same rule one level down: a weapon compared with a tool that is not a
                        // weapon fails here.
                        if (thisTool as InventoryWeapon != null && thatTool as InventoryWeapon == null || (thisTool as InventoryWeapon == null && thatTool as InventoryWeapon != null))
                        {
                            identical = false;
                        }
                        else
                        {
                            InventoryWeapon thisWeapon = thisTool as InventoryWeapon;
                            if (thisWeapon != null)
                            {
                                InventoryWeapon thatWeapon = thatTool as InventoryWeapon;
                                if (thatWeapon != null)
                                {
                                    // Floats are compared exactly, so weapons whose fire cooldowns
                                    // differ by any amount are not identical.
                                    if (thisWeapon.clipSize != thatWeapon.clipSize)
                                    {
                                        identical = false;
                                    }
                                    if (thisWeapon.angleDeviation != thatWeapon.angleDeviation)
                                    {
                                        identical = false;
                                    }
                                    if (thisWeapon.fireCD != thatWeapon.fireCD)
                                    {
                                        identical = false;
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        return identical;
    }

    /// <summary>
    /// Gathers every junction linked to this one and gives each anchor a direction in four stages.
    /// Directions spread from anchors already set, then from junction-wide counts, then anchors
    /// whose junction cannot support a direction are reset. Whatever is still undecided becomes
    /// EndOfLine. Finally each junction is redrawn and each attached spline building recalculates
    /// its mode. CountConnectionTypes supplies the x and y counts the rules compare.
    /// </summary>
    public static void AdjustJunctionWeb(SplineJunction junction)
    {
        // Starts the walk with a new empty list, so the result holds only junctions reached from
        // this one.
        List<SplineJunction> web = junction.ReturnJunctionWeb(new List<SplineJunction>());
        foreach (SplineJunction webJunction in web)
        {
            // Every junction in the web has alreadyCountedForWeb set back to false before any
            // anchor is touched.
            webJunction.alreadyCountedForWeb = false;
        }

        int emptyNodeN;

        //Get all the anchors that have been filled and have an actual attachment

        emptyNodeN = 0;
        foreach (SplineJunction webJunction in web)
        {
            foreach (SplineAnchor node in webJunction.splineAnchors)
            {
                // Anchors with a spline attached start as OffCap, meaning not yet decided, and
                // unattached ones as EndOfLine. Only the attached ones count toward emptyNodeN.
                if (node.attachment != null)
                {
                    node.interactionType = SplineAnchorMode.OffCap;
                    emptyNodeN++;
                }
                else
                {
                    node.interactionType = SplineAnchorMode.EndOfLine;
                }
            }
        }

        int iterations;
        int emptyNodeNLastPass;

        iterations = 0;
        emptyNodeNLastPass = int.MaxValue;
        // emptyNodeNLastPass starts at int.MaxValue, so the loop runs at least once; it repeats
        // while the count of OffCap anchors keeps falling. Example: 4 undecided, a pass settles 2
        // and leaves 2, which is below 4 so it runs again; if the next pass settles none, 2 is not
        // below 2 and it stops.
        while (emptyNodeN < emptyNodeNLastPass && iterations < 99)
        {
            // The same anchor can be queued more than once in a pass; the entries are applied in
            // order, so the later one wins.
            List<SplineAnchorSetter> anchorSetters = new List<SplineAnchorSetter>();
            foreach (SplineJunction webJunction in web)
            {
                foreach (SplineAnchor node in webJunction.splineAnchors)
                {
                    //If its an empty node that IS NOT a dead end, see if it should be something different based on the connection on the other end
                    if (node.interactionType == SplineAnchorMode.OffCap && node.attachment != null)
                    {
                        SplineAnchor otherNode = null;

                        if (node.attachment.startPoint == node)
                        {
                            otherNode = node.attachment.endPoint;
                        }
                        if (node.attachment.endPoint == node)
                        {
                            otherNode = node.attachment.startPoint;
                        }
                        // Passing null leaves no anchor out, so this counts the whole junction.
                        Vector4 thisCounter = webJunction.CountConnectionTypes(Vector4.zero, null);
                        // The other end is already Input or InputOut, so this end becomes OutputIn;
                        // an end at Output or OutputIn makes this end InputOut, so the two ends of
                        // one spline always take opposite roles.
                        if (otherNode.interactionType == SplineAnchorMode.Input || otherNode.interactionType == SplineAnchorMode.InputOut)
                        {
                            anchorSetters.Add(new SplineAnchorSetter() { splineAnchor = node, interactionType = SplineAnchorMode.OutputIn });
                        }
                        else if (otherNode.interactionType == SplineAnchorMode.Output || otherNode.interactionType == SplineAnchorMode.OutputIn)
                        {
                            anchorSetters.Add(new SplineAnchorSetter() { splineAnchor = node, interactionType = SplineAnchorMode.InputOut });
                        }
                        else
                        {
                            // The far end's junction is found through its parents; when the far
                            // anchor sits under no junction, nothing is queued for this anchor in
                            // this pass.
                            SplineJunction otherJunction = otherNode.GetComponentInParent<SplineJunction>();
                            if (otherJunction != null)
                            {
                                Vector4 otherCounter = otherJunction.CountConnectionTypes(Vector4.zero, null);
                                // Example: this junction counts y = 2 and x = 0 and the far
                                // junction counts y = 0, so this anchor becomes InputOut and the
                                // far one OutputIn.
                                if (thisCounter.y > 0 && thisCounter.x == 0 && otherCounter.y == 0)
                                {
                                    //this is all input, make the other one output
                                    anchorSetters.Add(new SplineAnchorSetter() { splineAnchor = node, interactionType = SplineAnchorMode.InputOut });
                                    anchorSetters.Add(new SplineAnchorSetter() { splineAnchor = otherNode, interactionType = SplineAnchorMode.OutputIn });
                                }
                                else if (thisCounter.x > 0 && thisCounter.y == 0 && otherCounter.x == 0)
                                {
                                    //this is all output, make the other one input
                                    anchorSetters.Add(new SplineAnchorSetter() { splineAnchor = node, interactionType = SplineAnchorMode.OutputIn });
                                    anchorSetters.Add(new SplineAnchorSetter() { splineAnchor = otherNode, interactionType = SplineAnchorMode.InputOut });
                                }
                            }
                        }
                    }
                }
            }
            // Applying only after the scan keeps one anchor's new state from steering other
            // anchors in the same pass.
            foreach (SplineAnchorSetter anchorSetter in anchorSetters)
            {
                anchorSetter.splineAnchor.interactionType = anchorSetter.interactionType;
            }

            iterations++;
            emptyNodeNLastPass = emptyNodeN;
            // Recount from scratch so the next loop test compares this pass's OffCap total with
            // the last one.
            emptyNodeN = 0;
            foreach (SplineJunction webJunction in web)
            {
                foreach (SplineAnchor node in webJunction.splineAnchors)
                {
                    if (node.interactionType == SplineAnchorMode.OffCap)
                    {
                        emptyNodeN++;
                    }
                }
            }
        }

        // emptyNodeN carries over from the first pass, so with the reset to int.MaxValue the
        // second loop also runs at least once.
        iterations = 0;
        emptyNodeNLastPass = int.MaxValue;
        // Second pass for anchors still at OffCap: when only the other junction has x connections,
        // this end takes InputOut and the other OutputIn, and the y case mirrors it. Same stop rule
        // as the first pass.
        while (emptyNodeN < emptyNodeNLastPass && iterations < 99)
        {
            List<SplineAnchorSetter> anchorSetters = new List<SplineAnchorSetter>();
            foreach (SplineJunction webJunction in web)
            {
                foreach (SplineAnchor node in webJunction.splineAnchors)
                {
                    if (node.interactionType == SplineAnchorMode.OffCap && node.attachment != null)
                    {
                        SplineAnchor otherNode = null;
                        if (node.attachment.startPoint == node)
                        {
                            otherNode = node.attachment.endPoint;
                        }
                        if (node.attachment.endPoint == node)
                        {
                            otherNode = node.attachment.startPoint;
                        }
                        Vector4 thisCounter = webJunction.CountConnectionTypes(Vector4.zero, null);

                        SplineJunction otherJunction = otherNode.GetComponentInParent<SplineJunction>();
                        if (otherJunction != null)
                        {

                            Vector4 otherCounter = otherJunction.CountConnectionTypes(Vector4.zero, null);

                            // Example: the far junction counts x = 1 and this one x = 0, so this
                            // anchor becomes InputOut and the far anchor OutputIn; the y branch
                            // only runs when this test fails.
                            if (otherCounter.x > 0 && thisCounter.x == 0)
                            {
                                anchorSetters.Add(new SplineAnchorSetter() { splineAnchor = node, interactionType = SplineAnchorMode.InputOut });
                                anchorSetters.Add(new SplineAnchorSetter() { splineAnchor = otherNode, interactionType = SplineAnchorMode.OutputIn });
                            }
                            else if (otherCounter.y > 0 && thisCounter.y == 0)
                            {
                                anchorSetters.Add(new SplineAnchorSetter() { splineAnchor = node, interactionType = SplineAnchorMode.OutputIn });
                                anchorSetters.Add(new SplineAnchorSetter() { splineAnchor = otherNode, interactionType = SplineAnchorMode.InputOut });
                            }
                        }
                    }
                }
            }
            foreach (SplineAnchorSetter anchorSetter in anchorSetters)
            {
                anchorSetter.splineAnchor.interactionType = anchorSetter.interactionType;
            }

            iterations++;
            emptyNodeNLastPass = emptyNodeN;
            emptyNodeN = 0;
            foreach (SplineJunction webJunction in web)
            {
                foreach (SplineAnchor node in webJunction.splineAnchors)
                {
                    if (node.interactionType == SplineAnchorMode.OffCap)
                    {
                        emptyNodeN++;
                    }
                }
            }
        }

        int nodeCounter;
        int changedLastPass;
        iterations = 0;
        nodeCounter = -1;
        changedLastPass = 0;
        // changedLastPass starts at 0 and nodeCounter at -1, so the loop always runs once; after
        // that nodeCounter is 1, so it repeats only while a pass queued two or more changes, up to
        // 99 passes.
        while (changedLastPass > nodeCounter && iterations < 99)
        {
            iterations++;
            nodeCounter = 1; //aka true because if we've initialised it with 1, then we should go again
            changedLastPass = 0;
            List<SplineAnchorSetter> anchorSetters = new List<SplineAnchorSetter>();
            foreach (SplineJunction webJunction in web)
            {
                foreach (SplineAnchor node in webJunction.splineAnchors)
                {
                    // Only anchors that already hold a direction and have a spline attached are
                    // checked for a reset here.
                    if (node.interactionType != SplineAnchorMode.OffCap && node.interactionType != SplineAnchorMode.EndOfLine && node.attachment != null)
                    {
                        SplineAnchor otherNode = null;

                        if (node.attachment.startPoint == node)
                        {
                            otherNode = node.attachment.endPoint;
                        }
                        if (node.attachment.endPoint == node)
                        {
                            otherNode = node.attachment.startPoint;
                        }
                        Vector4 thisCounter = webJunction.CountConnectionTypes(Vector4.zero, null);
                        // Passing node leaves this anchor out of the count, to see whether the
                        // rest of the junction still has any connection of either kind.
                        Vector4 thisCounterIgnoreNode = webJunction.CountConnectionTypes(Vector4.zero, node);
                        // A set anchor goes back to EndOfLine when its junction has no x or no y
                        // connections, or has none of either once this anchor is left out. The far
                        // end is reset too, but only when it belongs to a junction.
                        if ((thisCounterIgnoreNode.x == 0 && thisCounterIgnoreNode.y == 0) || (thisCounter.x == 0 || thisCounter.y == 0))
                        {
                            // Example: a junction counting x = 1 and y = 0 fails the thisCounter.y
                            // test, so its set anchor and, if under a junction, the far anchor
                            // both return to EndOfLine.
                            anchorSetters.Add(new SplineAnchorSetter() { splineAnchor = node, interactionType = SplineAnchorMode.EndOfLine });
                            if (otherNode.GetComponentInParent<SplineJunction>() != null)
                            {
                                anchorSetters.Add(new SplineAnchorSetter() { splineAnchor = otherNode, interactionType = SplineAnchorMode.EndOfLine });
                            }
                        }
                    }
                }
            }
            foreach (SplineAnchorSetter anchorSetter in anchorSetters)
            {
                anchorSetter.splineAnchor.interactionType = anchorSetter.interactionType;
                // This counts queued setters rather than real changes, so an anchor already at
                // EndOfLine that gets queued again still keeps the loop going.
                changedLastPass++;
            }
        }

        //If there are still unset anchors, then there's no elligible anchors, and thats dumb, so set them to none
        if (emptyNodeN > 0)
        {
            foreach (SplineJunction webJunction in web)
            {
                foreach (SplineAnchor node in webJunction.splineAnchors)
                {
                    if (node.interactionType == SplineAnchorMode.OffCap)
                    {
                        node.interactionType = SplineAnchorMode.EndOfLine;
                    }
                }
            }
        }

        foreach (SplineJunction webJunction in web)
        {
            // Each junction is redrawn only after every anchor in the web is settled, so the
            // visuals reflect the final directions.
            webJunction.VisualiseJunction();

            foreach (SplineAnchor node in webJunction.splineAnchors)
            {
                if (node.attachment != null)
                {
                    // A building whose spline has both ends in this web is recalculated once for
                    // each end.
                    node.attachment.building.RecalculateSplineMode();
                }
            }
        }
    }

    /// <summary>
    /// Runs in three modes. With no defaultPrefab, every MeshRenderer under parent, inactive ones
    /// included, has all its slots set to material. For a spline prefab, the InputMesh entries are
    /// filled or restored from the prefab's defaults. For any other prefab, the prefab's shared
    /// materials are copied onto the matching renderers. Junctions are redrawn afterwards in both
    /// prefab modes.
    /// </summary>
    public static void ChangeMaterialsInModel(Transform parent, Material material, GameObject defaultPrefab = null, List<MeshRenderer> exclusions = null)
    {
        // A list passed by the caller is used as is and is extended in the object branch below, so
        // the caller sees the added renderers afterwards.
        if (exclusions == null) { exclusions = new List<MeshRenderer>(); }
        if (defaultPrefab == null)
        {
            List<MeshRenderer> allRenderers = new List<MeshRenderer>();
            if (exclusions.Count > 0)
            {
                // The true argument includes inactive children, so hidden parts change too.
                allRenderers = parent.GetComponentsInChildren<MeshRenderer>(true).Where(renderer => !exclusions.Contains(renderer)).ToList();
            }
            else
            {
                allRenderers = parent.GetComponentsInChildren<MeshRenderer>(true).ToList();
            }

            foreach (MeshRenderer renderer in allRenderers)
            {
                // The new array keeps the renderer's slot count, so a three-slot renderer gets
                // three copies of material.
                Material[] replacementMaterials = new Material[renderer.materials.Length];
                for (int i = 0; i < renderer.materials.Length; i++)
                {
                    replacementMaterials[i] = material;
                }
                renderer.materials = replacementMaterials;
            }
        }
        else
        {
            //2 kinds of prefabs I know of, spline based ones and object based ones
            //So to work, each needs to be handled seperatley

            if (defaultPrefab.GetComponent<SplineBuilding>())
            {
                // Only the first InputMesh under parent is edited.
                InputMesh inputMesh = parent.GetComponentInChildren<InputMesh>();
                for (int i = 0; i < inputMesh.Meshes.Count; i++)
                {
                    if (material == null)
                    {
                        // A null material means "restore": each mesh gets the prefab's
                        // defaultMaterials_LineOne, and the building's spline mode is recalculated
                        // once per mesh entry.
                        inputMesh.Meshes[i].Material = defaultPrefab.GetComponent<SplineBuilding>().defaultMaterials_LineOne.ToArray();
                        parent.GetComponent<SplineBuilding>().RecalculateSplineMode();
                    }
                    else
                    {
                        // The array is sized by the prefab's default list, not by the mesh's
                        // current array, so the slot count matches the prefab.
                        Material[] revisedMaterials = new Material[defaultPrefab.GetComponent<SplineBuilding>().defaultMaterials_LineOne.Count];
                        for (int j = 0; j < revisedMaterials.Length; j++)
                        {
                            revisedMaterials[j] = material;
                        }
                        inputMesh.Meshes[i].Material = revisedMaterials;
                    }
                }

                // Marking the InputMesh dirty makes the Curvy generator rebuild with the new
                // materials.
                inputMesh.Dirty = true;
            }
            else
            {
                // The item icons that a filter shows have no renderers in the prefab, so they are left out of the match.
                exclusions.AddRange(parent.GetComponentsInChildren<UIModelConverter>(true).SelectMany(converter => converter.itemModels).SelectMany(model => model.GetComponentsInChildren<MeshRenderer>(true)));
                if (exclusions.Count > 0)
                {
                    // Logs the name of the first excluded renderer whenever any exclusion exists.
                    Debug.Log(exclusions[0].gameObject.name);
                }

                List<MeshRenderer> prefabRenderers = new List<MeshRenderer>();
                if (exclusions.Count > 0)
                {
                    prefabRenderers = defaultPrefab.GetComponentsInChildren<MeshRenderer>(true).Where(renderer => !exclusions.Contains(renderer)).ToList();
                }
                else
                {
                    prefabRenderers = defaultPrefab.GetComponentsInChildren<MeshRenderer>(true).ToList();
                }

                List<MeshRenderer> realRenderers = new List<MeshRenderer>();
                if (exclusions.Count > 0)
                {
                    realRenderers = parent.GetComponentsInChildren<MeshRenderer>(true).Where(renderer => !exclusions.Contains(renderer)).ToList();
                }
                else
                {
                    realRenderers = parent.GetComponentsInChildren<MeshRenderer>(true).ToList();
                }

                // Renderers are paired by index, so renderer i under parent takes the materials of
                // renderer i in the prefab; both lists must have the same order, and the prefab
                // must have at least as many renderers. newMaterials is sized by the instance's
                // slots, and any slots beyond the prefab renderer's count stay null.
                for (int i = 0; i < realRenderers.Count; i++)
                {
                    Material[] newMaterials = new Material[realRenderers[i].sharedMaterials.Length];
                    for (int j = 0; j < prefabRenderers[i].sharedMaterials.Length; j++)
                    {
                        newMaterials[j] = prefabRenderers[i].sharedMaterials[j];
                    }
                    // sharedMaterials puts the prefab's own material assets back rather than
                    // per-renderer instances.
                    realRenderers[i].sharedMaterials = newMaterials;
                }
            }

            // Runs for both prefab branches so a junction's look is refreshed after its materials
            // change.
            if (parent.GetComponent<SplineJunction>())
            {
                parent.GetComponent<SplineJunction>().VisualiseJunction();
            }
        }
    }

    /// <summary>
    /// A stack of one or fewer (zero and negatives included) is thrown out as its own world object
    /// holding a copy of the item. Larger stacks go into a dropped bag: the first one found nearby,
    /// or a new bag spawned at the dropper's position.
    /// </summary>
    public static void DropItem(Transform transform, InventoryItem passItem)
    {
        if (passItem.stackSize <= 1)
        {
            GameObject droppedItem = Instantiate(passItem.rawItemData.itemPrefab.gameObject);
            droppedItem.GetComponent<RealItemObject>().internalSlot.item = DuplicateItemData(passItem);
            // Spawned half a unit in front of the dropper so it does not start inside the
            // dropper's collider.
            droppedItem.transform.position = transform.position + 0.5f * transform.forward;
            // AddForce in its default Force mode pushes the item along the dropper's forward axis
            // with strength itemDropSpeed.
            droppedItem.GetComponent<Rigidbody>().AddForce(Instance.itemDropSpeed * transform.forward);
        }
        else
        {
            bool addedIntoBag = false;
            // Takes the first bag OverlapSphere returns, which is not necessarily the nearest;
            // addedIntoBag stops any second bag from receiving the same item.
            foreach (Collider collider in Physics.OverlapSphere(transform.position, Instance.bagDropSearchRadius, Instance.potentialInventoryMask))
            {
                if (!addedIntoBag && collider.GetComponent<DroppedInventory>())
                {
                    collider.GetComponent<DroppedInventory>().AddItem(passItem);
                    addedIntoBag = true;
                }
            }

            if (!addedIntoBag)
            {
                GameObject droppedBag = Instantiate(Instance.droppedBagPrefab);
                droppedBag.transform.position = transform.position;
                // The new bag receives passItem itself, not a copy made by DuplicateItemData.
                droppedBag.GetComponent<DroppedInventory>().AddItem(passItem);
            }
        }
    }

    /// <summary>
    /// Lists every non-empty subset of source by treating each number from 1 to 2^n - 1 as a
    /// bitmask over the items. For [a, b, c] it yields [a], [b], [a, b], [c], [a, c], [b, c], [a,
    /// b, c], 7 in all. Equal values at different positions count as different items, so [x, x]
    /// gives [x], [x], [x, x]. Because 1 &lt;&lt; n is an int, a source of 31 or more items makes
    /// the range count negative and Enumerable.Range throws.
    /// </summary>
    public static List<T[]> ReturnUniqueCombinations<T>(IEnumerable<T> source)
    {
        if (source == null)
        {
            throw new System.ArgumentNullException("source");
        }

        // Copied to an array once so the source is enumerated only a single time.
        T[] rawData = source.ToArray();

        List<T[]> result =
          Enumerable.Range(0, 1 << (rawData.Length)).
          Select(index => rawData.
             Where((v, i) => (index & (1 << i)) != 0).
             ToArray()).
          ToList();
        // Mask 0 selects nothing, so an empty source leaves an empty list after this removal.
        result.RemoveAt(0); //remove the empty first one
        return result;
    }

    /// <summary>
    /// Builds an x and y range from the rect's world position, sizeDelta and pivot, then tests
    /// whether the mouse, mapped through UIcamera2D, falls inside it. Only pivots of exactly 0, 0.5
    /// or 1 per axis are handled; any other logs an error and leaves that axis's bounds at 0.
    /// </summary>
    public static bool DetectCursor(RectTransform rectTransform, bool invertHorizontal = false, bool invertVertical = false)
    {
        float yMax = 0;
        float yMin = 0;
        float xMin = 0;
        float xMax = 0;
        if (rectTransform.pivot.y == 0)
        {
            yMax = rectTransform.position.y;
            yMin = rectTransform.position.y + 2 * rectTransform.sizeDelta.y;
        }
        else if (rectTransform.pivot.y == 0.5f)
        {
            // Example: pivot.y 0.5, position.y 10, sizeDelta.y 4 gives a range from 6 to 14.
            yMax = rectTransform.position.y + rectTransform.sizeDelta.y;
            yMin = rectTransform.position.y - rectTransform.sizeDelta.y;
        }
        else if (rectTransform.pivot.y == 1)
        {
            // For pivot.y of 0 or of 1, the two y bounds come out with yMin above yMax, and only
            // the invertVertical swap puts them in an order the mouse can fall between.
            yMax = rectTransform.position.y - 2 * rectTransform.sizeDelta.y;
            yMin = rectTransform.position.y;
        }
        else
        {
            Debug.LogError("Invalid Y pivot on " + rectTransform.name);
        }

        if (rectTransform.pivot.x == 0)
        {
            xMin = rectTransform.position.x;
            xMax = rectTransform.position.x + 2 * rectTransform.sizeDelta.x;
        }
        else if (rectTransform.pivot.x == 0.5f)
        {
            xMin = rectTransform.position.x - rectTransform.sizeDelta.x;
            xMax = rectTransform.position.x + rectTransform.sizeDelta.x;
        }
        else if (rectTransform.pivot.x == 1)
        {
            xMin = rectTransform.position.x - 2 * rectTransform.sizeDelta.x;
            xMax = rectTransform.position.x;
        }
        else
        {
            Debug.LogError("Invalid X pivot on " + rectTransform.name);
        }

        if (invertHorizontal)
        {
            float swap = xMax;
            xMax = xMin;
            xMin = swap;
        }

        if (invertVertical)
        {
            float swap = yMin;
            yMin = yMax;
            yMax = swap;
        }

        // The mouse is converted again for each comparison, and only x and y are tested, so depth
        // plays no part.
        if (xMin <= Instance.UIcamera2D.ScreenToWorldPoint(Input.mousePosition).x && Instance.UIcamera2D.ScreenToWorldPoint(Input.mousePosition).x <= xMax)
        {
            if (yMin <= Instance.UIcamera2D.ScreenToWorldPoint(Input.mousePosition).y && Instance.UIcamera2D.ScreenToWorldPoint(Input.mousePosition).y <= yMax)
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Averages three 2D Perlin samples taken on the xy, yz and zx planes, so one 3D position gives
    /// one value. Example: scale 0.1, position (5, 0, 0) and constant 10000 sample at (10000.5,
    /// 10000), (10000, 10000) and (10000, 10000.5). The offset moves sampling away from the origin,
    /// and changing it gives a different field.
    /// </summary>
    public static float FindPerlin(Vector3 position, float scale, float constant = 10000)
    {
        float p1;
        float p2;
        float p3;
        //note clamps are to prevent weird perlin outputs from super far away in the dimension loop
        p1 = Mathf.PerlinNoise(scale * position.x + constant, scale * position.y + constant);
        p2 = Mathf.PerlinNoise(scale * position.y + constant, scale * position.z + constant);
        p3 = Mathf.PerlinNoise(scale * position.z + constant, scale * position.x + constant);
        // Mathf.PerlinNoise can return slightly below 0 or above 1, so the average is clamped to
        // keep the result within 0 to 1.
        return Mathf.Clamp(((p1 + p2 + p3) / 3), 0, 1);
    }

    /// <summary>
    /// Linear scan over all targets. Ties keep the first target found because the comparison is
    /// strict, and an empty list returns Vector3.zero.
    /// </summary>
    public static Vector3 FindClosestVector(Vector3 origin, List<Vector3> prospectiveTargets)
    {
        Vector3 closestVector = new Vector3();
        float smallestDistance = Mathf.Infinity;
        foreach (Vector3 prospectiveTarget in prospectiveTargets)
        {
            float distance = Vector3.Distance(origin, prospectiveTarget);
            if (distance < smallestDistance)
            {
                smallestDistance = distance;
                closestVector = prospectiveTarget;
            }
        }

        return closestVector;
    }
}
