/*
 * Runs a belt junction: its anchors, the internal splines that link pairs of anchors, round-robin
 * routing, and the visual state of each port. Start draws the junction and creates one round-robin
 * counter for each anchor combination. FindOutputSpline takes the belt an item arrives on and
 * returns the next belt, using DetermineAnchorValidity to apply each anchor's inventory filter.
 * ReturnJunctionWeb walks to neighbouring junctions through shared belts, and CountConnectionTypes
 * tallies anchor modes into a Vector4. VisualiseJunction matches armatures, closer plates, filter
 * models, icons and indicator materials to anchors by index, so those lists must line up with
 * splineAnchors.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
public class SplineJunction : MonoBehaviour
{
    /// <summary>
    /// Index i here pairs with index i of modelArmatures, modelFilters, modelClosers and
    /// filterIcons. Those lists may hold one more shared piece at index splineAnchors.Count.
    /// </summary>
    [SerializeField]
    public List<SplineAnchor> splineAnchors = new List<SplineAnchor>();
    /// <summary>
    /// These are the internal splines between pairs of anchors that FindOutputSpline searches for a
    /// route from the arrival anchor.
    /// </summary>
    [SerializeField]
    public List<ItemSpline> splineConnections = new List<ItemSpline>();
    [SerializeField]
    public List<GameObject> modelArmatures = new List<GameObject>(), modelFilters = new List<GameObject>(), modelClosers = new List<GameObject>();
    [SerializeField]
    public List<UIModelConverter> filterIcons = new List<UIModelConverter>();
    /// <summary>
    /// This list is filled in Start. Each counter keeps the last index chosen for one exact,
    /// ordered set of anchors, so each set rotates on its own.
    /// </summary>
    private List<OutputIndexCounter> outputIndexCounters = new List<OutputIndexCounter>();
    /// <summary>
    /// This is the slot in each filter model's materials that VisualiseJunction sets to the
    /// inversion or correction material.
    /// </summary>
    [SerializeField]
    private int filterInversionMaterialIndex;
    [SerializeField]
    private Material filterCorrectionMaterial, filterInversionMaterial;

    [System.Serializable]
    public class MaterialChangers
    {
        public MeshRenderer changingRenderer;
        public int changingIndex;
    }
    [SerializeField]
    public List<MaterialChangers> changingMaterials = new List<MaterialChangers>();

    /// <summary>
    /// ReturnJunctionWeb sets this to true and nothing in this class clears it.
    /// </summary>
    public bool alreadyCountedForWeb = false;

    public class OutputIndexCounter
    {
        public int lastIndex = 0;
        public List<SplineAnchor> connections = new List<SplineAnchor>();
    }
    public class OutputReturn
    {
        public ItemSpline targetSpline;
        public bool reverse;
    }
    // Start is called before the first frame update
    private void Start()
    {
        // The junction is drawn before the counters are built. FindOutputSpline needs a counter
        // whose connections equal its available list in the same order.
        VisualiseJunction();
        foreach (var combination in GlobalVariables.ReturnUniqueCombinations(splineAnchors))
        {
            outputIndexCounters.Add(new OutputIndexCounter { connections = combination.ToList() });
        }
    }
    /// <summary>
    /// Find all connected SplineJunctions in a method that separates direct connections from recursive connections
    /// </summary>
    /// <param name="returnWeb"></param>
    /// <returns></returns>
    public List<SplineJunction> ReturnJunctionWeb(List<SplineJunction> returnWeb)
    {
        // The flag is set before recursing, so a loop of junctions stops when it reaches this one
        // again.
        alreadyCountedForWeb = true;
        foreach (var anchor in splineAnchors)
        {
            if (anchor.attachment != null)
            {
                SplineAnchor otherEnd = null;
                if (anchor.attachment.startPoint == anchor)
                {
                    otherEnd = anchor.attachment.endPoint;
                }
                if (anchor.attachment.endPoint == anchor)
                {
                    otherEnd = anchor.attachment.startPoint;
                }
                // Only a far end whose mode is InputOut or later in the enum order is followed
                // into its parent junction. This junction is added after all its neighbours, so
                // the list comes out in post-order.
                if (otherEnd.interactionType >= SplineAnchorMode.InputOut)
                {
                    SplineJunction newjunction = otherEnd.GetComponentInParent<SplineJunction>();
                    if (newjunction != null && newjunction.alreadyCountedForWeb == false)
                    {
                        returnWeb = newjunction.ReturnJunctionWeb(returnWeb);
                    }
                }
            }
        }
        returnWeb.Add(this);
        return returnWeb;
    }
    /// <summary>
    /// Count up how many inputs and outputs are in the junction.
    /// </summary>
    /// <param name="returnVector"></param>
    /// <param name="exclusion"></param>
    /// <returns></returns>
    public Vector4 CountConnectionTypes(Vector4 returnVector, SplineAnchor exclusion = null, bool countWeb = false)
    {
        foreach (var anchor in splineAnchors)
        {
            if (anchor != exclusion)
            {
                if (anchor.interactionType == SplineAnchorMode.Input || anchor.interactionType == SplineAnchorMode.InputOut)
                {
                    returnVector.x++;
                }
                else if (anchor.interactionType == SplineAnchorMode.Output || anchor.interactionType == SplineAnchorMode.OutputIn)
                {
                    returnVector.y++;
                }
                else if (anchor.interactionType == SplineAnchorMode.EndOfLine)
                {
                    returnVector.z++;
                }
                else if (anchor.interactionType == SplineAnchorMode.OffCap)
                {
                    returnVector.w++;
                }
            }
        }
        return returnVector;
    }
    //could the gated state of a building play a role in junction priority?
    public ItemSpline FindOutputSpline(ItemSpline startSpline, InventoryItem item)
    {
        // If the item is on one of this junction's internal splines, the next belt is whatever is
        // attached to that spline's end anchor.
        if (splineConnections.Contains(startSpline))
        {
            return startSpline.endPoint.attachment;
        }
        else
        {
            // Otherwise startSpline is an outside belt, and its end point is expected to be one of
            // this junction's anchors. That anchor is where the internal route must begin.
            SplineAnchor startAnchor = null;
            if (splineAnchors.Contains(startSpline.endPoint))
            {
                startAnchor = startSpline.endPoint;
            }
            else
            {
                Debug.LogError("Here I thought the end point was always in the junction.");
            }
            List<SplineAnchor> avaliableAnchors = new List<SplineAnchor>();
            foreach (var anchor in splineAnchors)
            {
                // Input anchors are always candidates. InputOut anchors are candidates only if
                // their filter accepts the item.
                if (anchor.interactionType == SplineAnchorMode.Input
                    || (anchor.interactionType == SplineAnchorMode.InputOut
                    && DetermineAnchorValidity(anchor, item)))//6.23.23 errors when a anchored building is destroyed in a junction, throwing null errors on structure
                {
                    avaliableAnchors.Add(anchor);
                }
            }
            if (avaliableAnchors.Count == 0)
            {
                return null;
            }
            else
            {
                // The counter whose ordered connections equal the candidate list is used. The
                // index is advanced before it is read, so a fresh counter at 0 picks index 1
                // first. With 3 candidates and lastIndex 2, it becomes 3, wraps to 0, and picks
                // candidates[0].
                var indexCounter = outputIndexCounters.Where(combination => Enumerable.SequenceEqual(combination.connections, avaliableAnchors)).ToList()[0];//good for picking the right of the presults
                indexCounter.lastIndex++;
                if (indexCounter.lastIndex > avaliableAnchors.Count - 1)
                {
                    indexCounter.lastIndex = 0;
                }
                SplineAnchor targetAnchor = avaliableAnchors[indexCounter.lastIndex];

                foreach (var spline in splineConnections)
                {
                    // An internal spline may be stored in either direction. A backward match is
                    // reversed in place before it is returned.
                    if (spline.startPoint == startAnchor && spline.endPoint == targetAnchor)
                    {
                        return spline;
                    }
                    else if (spline.startPoint == targetAnchor && spline.endPoint == startAnchor)
                    {
                        spline.ReverseInsideJunction();
                        return spline;

                    }
                }
                Debug.LogError("Something went wrong when trying to figure out where trying to send item in a junction");
            }
            return null;
        }
    }
    public bool DetermineAnchorValidity(SplineAnchor splineAnchor, InventoryItem item)//5.8.23 figure out whether an input filter is blocking an item from moving through
    {
        // A filter counts as set when any slot holds an item with rawItemData. With no slot set,
        // every item passes.
        if (!splineAnchor.GetComponent<BaseInventory>().inventorySlots.Any(slot => slot.item.rawItemData != null))
        {
            //no item filters are checked, so automatically inputOut
            return true;
        }
        else
        {
            // With invertedUsage, the listed items are blocked and all others pass. Without it,
            // only listed items pass. Every other case returns false.
            if (splineAnchor.GetComponent<BaseInventory>().invertedUsage)
            {
                //inverted usage means that if the item is not present at all the input is valid
                if (splineAnchor.GetComponent<BaseInventory>().CountTypeOfItem(item) == 0)
                {
                    return true;
                }
            }
            else
            {
                //normal usage means that if the item is present the input is valid
                if (splineAnchor.GetComponent<BaseInventory>().CountTypeOfItem(item) > 0)
                {
                    return true;
                }
            }
        }
        return false;
    }
    public void VisualiseJunction()
    {
        bool gizmoSwitch = false, filterSwitch = false, plateSwitch = false;
        // Each anchor either shows its armature when a belt is attached or its closer plate when
        // it is empty. The three switches record whether any anchor needed each shared piece.
        for (int loopCount = 0; loopCount < splineAnchors.Count; loopCount++)
        {
            if (splineAnchors[loopCount].attachment == null)
            {
                modelArmatures[loopCount].SetActive(false);
                modelClosers[loopCount].SetActive(true);
                plateSwitch = true;
            }
            else
            {
                modelArmatures[loopCount].SetActive(true);
                gizmoSwitch = true;
                modelClosers[loopCount].SetActive(false);
            }
            //set up the filter gameobject
            bool filtersPresent = false;
            if (splineAnchors[loopCount].GetComponent<BaseInventory>().inventorySlots.Count > 0)
            {
                //do a linq query here for each item if it is equal to null count that up, make sure that the correct icon is has a scale that is eual to the number of available filter slots
                if (splineAnchors[loopCount].GetComponent<BaseInventory>().inventorySlots.Any(slot => slot.item.rawItemData != null))
                {
                    filtersPresent = true;
                }
            }
            if (filtersPresent)
            {
                modelFilters[loopCount].SetActive(true);
                if (splineAnchors[loopCount].GetComponent<BaseInventory>().invertedUsage)
                {
                    // The materials array is read, edited and assigned back because changing
                    // elements of the array Renderer.materials returns does not update the
                    // renderer.
                    Material[] newMaterialSet = modelFilters[loopCount].GetComponent<MeshRenderer>().materials;
                    newMaterialSet[filterInversionMaterialIndex] = filterInversionMaterial;
                    modelFilters[loopCount].GetComponent<MeshRenderer>().materials = newMaterialSet;
                }
                else
                {
                    Material[] newMaterialSet = modelFilters[loopCount].GetComponent<MeshRenderer>().materials;
                    newMaterialSet[filterInversionMaterialIndex] = filterCorrectionMaterial;
                    modelFilters[loopCount].GetComponent<MeshRenderer>().materials = newMaterialSet;
                }
                filterSwitch = true;
                // The filter model's height is its z scale times the number of filled slots. The
                // icon is squeezed by the same factor on x. With z 1 and 2 filled slots, the model
                // becomes (x, 2, 1) and the icon (0.5, 2, 1).
                modelFilters[loopCount].transform.localScale = new Vector3(modelFilters[loopCount].transform.localScale.x, modelFilters[loopCount].transform.localScale.z * splineAnchors[loopCount].GetComponent<BaseInventory>().inventorySlots.Where(slot => slot.item.rawItemData != null).Count(), modelFilters[loopCount].transform.localScale.z);
                filterIcons[loopCount].transform.localScale = new Vector3(filterIcons[loopCount].transform.localScale.z / splineAnchors[loopCount].GetComponent<BaseInventory>().inventorySlots.Where(slot => slot.item.rawItemData != null).Count(), filterIcons[loopCount].transform.localScale.z * splineAnchors[loopCount].GetComponent<BaseInventory>().inventorySlots.Where(slot => slot.item.rawItemData != null).Count(), filterIcons[loopCount].transform.localScale.z);
                //now to generate three model icons for the filters, should be fine I think?
                for (int filterCount = 0; filterCount < splineAnchors[loopCount].GetComponent<BaseInventory>().inventorySlots.Count; filterCount++)
                {
                    if (splineAnchors[loopCount].GetComponent<BaseInventory>().inventorySlots[filterCount].item.rawItemData != null)
                    {
                        filterIcons[loopCount].CreateItemsAtDisplay3D(splineAnchors[loopCount].GetComponent<BaseInventory>().inventorySlots.Where(slot => slot.item.rawItemData != null).ToList());
                    }
                }
            }
            else
            {
                modelFilters[loopCount].SetActive(false);
            }

        }
        // If there is an extra shared piece at index splineAnchors.Count, it is shown when any
        // anchor used that kind of piece.
        if (modelArmatures.Count > splineAnchors.Count)
        {
            if (gizmoSwitch)
            {
                modelArmatures[splineAnchors.Count].SetActive(true);
            }
            else
            {
                modelArmatures[splineAnchors.Count].SetActive(false);
            }
        }
        if (modelFilters.Count > splineAnchors.Count)
        {
            if (filterSwitch)
            {
                modelFilters[splineAnchors.Count].SetActive(true);
            }
            else
            {
                modelFilters[splineAnchors.Count].SetActive(false);
            }
        }
        if (modelClosers.Count > splineAnchors.Count)
        {
            if (plateSwitch)
            {
                modelClosers[splineAnchors.Count].SetActive(true);
            }
            else
            {
                modelClosers[splineAnchors.Count].SetActive(false);
            }
        }
        // Each anchor owns changingMaterials.Count / 4 consecutive entries, and the entry index
        // divided by that gives the anchor. With 8 entries, entry 5 belongs to anchor 5 / 2 = 2.
        // The count must be at least 4, or the divisor is zero.
        for (int materialChange = 0; materialChange < changingMaterials.Count; materialChange++)
        {
            // The array is cloned, one slot is set, and the clone is assigned back, which is what
            // applies the change to the renderer.
            Material[] changeArray = (Material[])changingMaterials[materialChange].changingRenderer.materials.Clone();
            Material newMaterial = null;
            if (splineAnchors[materialChange / (changingMaterials.Count / 4)].attachment != null)
            {
                // Attached Input or InputOut anchors get outputLightMaterial. Output or OutputIn
                // anchors get inputLightMaterial. Any other mode, or no attachment, gets
                // offLightMaterial.
                if (splineAnchors[materialChange / (changingMaterials.Count / 4)].interactionType == SplineAnchorMode.Input ||
                    splineAnchors[materialChange / (changingMaterials.Count / 4)].interactionType == SplineAnchorMode.InputOut)
                {
                    newMaterial = GlobalVariables.Instance.outputLightMaterial;
                }
                else if (splineAnchors[materialChange / (changingMaterials.Count / 4)].interactionType == SplineAnchorMode.Output ||
                    splineAnchors[materialChange / (changingMaterials.Count / 4)].interactionType == SplineAnchorMode.OutputIn)
                {
                    newMaterial = GlobalVariables.Instance.inputLightMaterial;
                }
                else
                {
                    newMaterial = GlobalVariables.Instance.offLightMaterial;
                }
            }
            else
            {
                newMaterial = GlobalVariables.Instance.offLightMaterial;
            }
            changeArray[changingMaterials[materialChange].changingIndex] = newMaterial;
            changingMaterials[materialChange].changingRenderer.materials = changeArray;
        }
    }
}
