/*
 * Keeps a conveyor belt's moving items, its mesh generator and the anchors at each end in step.
 * Start gathers the child generator, mesh input, mesh output and spline, and seeds control points
 * if there are none. SetAttachments ties the belt to two anchors and sets their modes.
 * RecalculateSplineMode reads those modes to run, stop or flip the belt. TurnOnSpline and
 * TurnOffSpline set item speeds and the arrow shader's shift flag, then regenerate the mesh. On
 * destruction the belt unhooks its anchors and items, adjusts any junction web at either end and
 * returns its ingredients through Structure.
 */
using System.Collections.Generic;
using System.Linq;//added to be able to do ToList commands
using FluffyUnderware.Curvy;
using FluffyUnderware.Curvy.Controllers;
using UnityEngine;
using FluffyUnderware.Curvy.Generator;
using FluffyUnderware.Curvy.Generator.Modules;

public class SplineBuilding : Structure
{
    [SerializeField]
    public ItemSpline itemSpline;
    public CurvyGenerator generator;
    public InputMesh inputMesh;
    public CreateMesh createMesh;
    [SerializeField]
    public List<Material> defaultMaterials_LineOne;
    [SerializeField]
    public Shader beltArrowShader;
    public Coroutine materialUpdateCoroutine;

    private void Start()
    {
        // UpdateSplineModel and the turn on and off methods read generator and inputMesh, so they
        // depend on Start having run. The spline component is also stored on itemSpline so that
        // the item path uses this belt's curve.
        generator = GetComponentInChildren<CurvyGenerator>();//to access the curves extensions?
        inputMesh = GetComponentInChildren<InputMesh>();
        createMesh = GetComponentInChildren<CreateMesh>();
        itemSpline.splineCurve = GetComponentInChildren<CurvySpline>();
        // Control points are only generated when the list is empty, so points already on
        // itemSpline are kept.
        if (itemSpline.controlPoints.Count == 0)
        {
            itemSpline.SetControlPoints();
        }
    }
    public void UpdateSplineModel(List<CGMeshProperties> meshes)
    {
        // The mesh list is replaced as a whole: reset, cleared, refilled, and only then is the
        // generator refreshed, so the rebuild uses just the new set.
        inputMesh.Reset();
        inputMesh.Meshes.Clear();
        inputMesh.Meshes.AddRange(meshes);
        generator.Refresh(false);
    }
    public void SetAttachments(SplineAnchor startAnchor, SplineAnchor endAnchor, bool forward)
    {
        // With forward false the two anchors are swapped, so itemSpline.startPoint is endAnchor
        // and itemSpline.endPoint is startAnchor, while both anchors still point back at this
        // spline.
        if (forward)
        {
            itemSpline.startPoint = startAnchor;
            itemSpline.endPoint = endAnchor;
        }
        else
        {
            itemSpline.startPoint = endAnchor;
            itemSpline.endPoint = startAnchor;
        }
        startAnchor.attachment = itemSpline;
        endAnchor.attachment = itemSpline;
        // The rewrite is skipped only when both anchors are EndOfLine. Anchors whose mode is below
        // InputOut in the enum order keep their mode. The others become an InputOut and OutputIn
        // pair that follows the direction: forward gives start InputOut and end OutputIn, and
        // reverse gives start OutputIn and end InputOut.
        if (startAnchor.interactionType != SplineAnchorMode.EndOfLine || endAnchor.interactionType != SplineAnchorMode.EndOfLine)
        {
            if (forward)
            {
                if (startAnchor.interactionType >= SplineAnchorMode.InputOut)
                {
                    startAnchor.interactionType = SplineAnchorMode.InputOut;
                }
                if (endAnchor.interactionType >= SplineAnchorMode.InputOut)
                {
                    endAnchor.interactionType = SplineAnchorMode.OutputIn;
                }
            }
            else
            {
                if (startAnchor.interactionType >= SplineAnchorMode.InputOut)
                {
                    startAnchor.interactionType = SplineAnchorMode.OutputIn;
                }
                if (endAnchor.interactionType >= SplineAnchorMode.InputOut)
                {
                    endAnchor.interactionType = SplineAnchorMode.InputOut;
                }
            }
        }
        //if either start or endpoint is a junction then rearrange the indexes of the junction connections.
        if (itemSpline.startPoint.GetComponentInParent<SplineJunction>())
        {
            GlobalVariables.AdjustJunctionWeb(itemSpline.startPoint.GetComponentInParent<SplineJunction>());
        }
        else if (itemSpline.endPoint.GetComponentInParent<SplineJunction>())
        {
            GlobalVariables.AdjustJunctionWeb(itemSpline.endPoint.GetComponentInParent<SplineJunction>());
        }
    }

    public void RecalculateSplineMode()
    {
        // Decision table: EndOfLine at either end stops the belt. Start Input or InputOut with end
        // Output or OutputIn runs it as laid out. Start Output or OutputIn with end Input or
        // InputOut runs it and flips it.
        if (itemSpline.startPoint.interactionType == SplineAnchorMode.EndOfLine ||
            itemSpline.endPoint.interactionType == SplineAnchorMode.EndOfLine)
        {
            TurnOffSpline();
            return;
        }
        if (itemSpline.startPoint.interactionType == SplineAnchorMode.Input || itemSpline.startPoint.interactionType == SplineAnchorMode.InputOut)
        {
            if (itemSpline.endPoint.interactionType == SplineAnchorMode.Output || itemSpline.endPoint.interactionType == SplineAnchorMode.OutputIn)
            {
                TurnOnSpline();
                return;
            }
        }
        if (itemSpline.startPoint.interactionType == SplineAnchorMode.Output || itemSpline.startPoint.interactionType == SplineAnchorMode.OutputIn)
        {
            if (itemSpline.endPoint.interactionType == SplineAnchorMode.Input || itemSpline.endPoint.interactionType == SplineAnchorMode.InputOut)
            {
                TurnOnSpline();
                // The flip is applied after TurnOnSpline, so the belt is unpaused and its
                // materials are refreshed before its direction is reversed.
                itemSpline.Flip();
                return;
            }
        }
        // Any other pair, such as Input at both ends, is only logged. The paused state, item
        // speeds and materials stay as they were.
        Debug.LogError("11/05/22 morgan doesn't REALLY know what's going on, but she's pretty sure this belt shouldn't have interaction types: " + itemSpline.startPoint.interactionType.ToString() + " and " + itemSpline.endPoint.interactionType.ToString());
    }
    public void TurnOnSpline()
    {
        // Unpausing alone does not move items already on the belt, so each one's SplineController
        // speed is set back to beltSpeed.
        itemSpline.paused = false;
        //should be enough to switch between reverse or forward belts?
        foreach (GameObject travelingItem in itemSpline.travellingItems)
        {
            travelingItem.GetComponent<SplineController>().Speed = itemSpline.beltSpeed;
        }
        for (int count = 0; count < inputMesh.Meshes.Count; count++)
        {
            for (int submaterialCount = 0; submaterialCount < inputMesh.Meshes[count].Material.Length; submaterialCount++)
            {
                if (inputMesh.Meshes[count].Material[submaterialCount].shader == beltArrowShader)
                {
                    // Each arrow-shader material is replaced by a new Material copied from it
                    // before the flag is set. Only this slot's new instance gets Set_Shift_On, and
                    // the previous material object is left unchanged.
                    Material newBeltMaterial = new Material(beltArrowShader);
                    newBeltMaterial.CopyPropertiesFromMaterial(inputMesh.Meshes[count].Material[submaterialCount]);
                    inputMesh.Meshes[count].Material[submaterialCount] = newBeltMaterial;
                    inputMesh.Meshes[count].Material[submaterialCount].SetInt("Set_Shift_On", 1);
                }
            }
        }
        // The generator is refreshed after every material slot is swapped so the rebuilt mesh
        // picks up the new instances.
        generator.Refresh(true);
    }
    public void TurnOffSpline()
    {
        // This mirrors TurnOnSpline: pause, zero every item's speed, then swap in arrow materials
        // with Set_Shift_On set to 0.
        itemSpline.paused = true;
        foreach (GameObject travelingItem in itemSpline.travellingItems)
        {
            travelingItem.GetComponent<SplineController>().Speed = 0;
        }
        for (int count = 0; count < inputMesh.Meshes.Count; count++)
        {
            for (int submaterialCount = 0; submaterialCount < inputMesh.Meshes[count].Material.Length; submaterialCount++)
            {
                if (inputMesh.Meshes[count].Material[submaterialCount].shader == beltArrowShader)
                {
                    Material newBeltMaterial = new Material(beltArrowShader);
                    newBeltMaterial.CopyPropertiesFromMaterial(inputMesh.Meshes[count].Material[submaterialCount]);
                    inputMesh.Meshes[count].Material[submaterialCount] = newBeltMaterial;
                    inputMesh.Meshes[count].Material[submaterialCount].SetInt("Set_Shift_On", 0);
                }
            }
        }
        generator.Refresh(true);
    }
    public override void OnDestroy()//for what ingredients to return
    {
        // While the scene is unloading, nothing runs, including ingredient return, so teardown
        // does not unhook anchors or spawn drop bags.
        if (!gameObject.scene.isLoaded)
        {
            return;
        }
        if (itemSpline.startPoint)
        {
            itemSpline.startPoint.attachment = null;
        }
        if (itemSpline.endPoint)
        {
            itemSpline.endPoint.attachment = null;
        }
        // The items are gathered into a separate list first, so DetachFromSpline does not run
        // while travellingItems is being enumerated.
        List<RealItemObject> realItems = new List<RealItemObject>();
        foreach (var item in itemSpline.travellingItems)//reset all using the items by disconnecting on the item side
        {
            realItems.Add(item.GetComponent<RealItemObject>());
        }
        foreach (var rItem in realItems)
        {
            rItem.DetachFromSpline();
        }
        // Unlike SetAttachments, both ends' junctions are adjusted here, and each end is
        // null-checked because an anchor may already be destroyed.
        if (itemSpline.startPoint && itemSpline.startPoint.GetComponentInParent<SplineJunction>())
        {
            GlobalVariables.AdjustJunctionWeb(itemSpline.startPoint.GetComponentInParent<SplineJunction>());
        }
        if (itemSpline.endPoint && itemSpline.endPoint.GetComponentInParent<SplineJunction>())
        {
            GlobalVariables.AdjustJunctionWeb(itemSpline.endPoint.GetComponentInParent<SplineJunction>());
        }
        // This override does not call the base OnDestroy, so ingredients are returned once, after
        // the belt is unhooked.
        returnIngredients(this);
    }
}
