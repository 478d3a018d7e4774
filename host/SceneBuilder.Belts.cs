// The planet scene's belts: the belt and junction prefabs and the anchors belts attach to. The belt part of the
// scene itself (BuildBelts: builder tools, pole, hologram, anchors on the buildings) comes with the building tools.
using System.Collections.Generic;
using FluffyUnderware.Curvy;
using FluffyUnderware.Curvy.Generator;
using FluffyUnderware.Curvy.Generator.Modules;
using UnityEngine;

public static partial class SceneBuilder
{
    public const float BeltSpeed = 2;
    public const float ItemSocialDistance = 0.5f;
    public const float ItemDisappearBuffer = 0.2f;

    // A belt costing costPerUnit of ingredient per unit of its length: the SplineBuilding with its ItemSpline and
    // health, a CurvySpline with the four control points, and a generator laying the belt's mesh and collider along
    // that spline on the belt layer, from a one-unit placeholder segment with a plain and an arrow material.
    public static SplineBuilding BeltPrefab(RawItemData ingredient, int costPerUnit)
    {
        GameObject root = Prefab("Belt", typeof(SplineBuilding), typeof(ItemSpline), typeof(BaseHealthStat));
        root.layer = LayerBelt;
        SplineBuilding belt = root.GetComponent<SplineBuilding>();
        ItemSpline itemSpline = root.GetComponent<ItemSpline>();
        belt.itemSpline = itemSpline;
        belt.buildingIngredients.Add(new InventoryItem { rawItemData = ingredient, stackSize = costPerUnit });
        root.GetComponent<BaseHealthStat>().maxHealth = 100;
        itemSpline.building = belt;
        itemSpline.splineCurve = Make("Spline", root.transform, typeof(CurvySpline)).GetComponent<CurvySpline>();
        itemSpline.SetControlPoints();
        Speeds(itemSpline);
        itemSpline.beltLaunchForce = 50;

        belt.generator = Make("Generator", root.transform, typeof(CurvyGenerator)).GetComponent<CurvyGenerator>();
        Make("Input Spline Path", belt.generator.transform, typeof(InputSplinePath)).GetComponent<InputSplinePath>().Spline = itemSpline.splineCurve;
        belt.inputMesh = Make("Input Mesh", belt.generator.transform, typeof(InputMesh)).GetComponent<InputMesh>();
        belt.createMesh = Make("Create Mesh", belt.generator.transform, typeof(CreateMesh)).GetComponent<CreateMesh>();
        belt.beltArrowShader = Shader.Find("Belt Arrows");
        belt.defaultMaterials_LineOne = new List<Material> { Art("Belt"), new Material(belt.beltArrowShader) { name = "Belt Arrows" } };
        Mesh segment = new Mesh { name = "Belt Segment" };
        segment.vertices = new[] { new Vector3(-0.5f, 0, 0), new Vector3(0.5f, 0, 0), new Vector3(-0.5f, 0, 1), new Vector3(0.5f, 0, 1) };
        segment.triangles = new[] { 0, 2, 1, 1, 2, 3 };
        belt.inputMesh.Meshes.Add(new CGMeshProperties { Mesh = segment, Material = belt.defaultMaterials_LineOne.ToArray() });
        return belt;
    }

    // A junction of four anchors facing out from its centre, each with a filter inventory of filterSlots slots that
    // can be inverted, and the inner splines between every pair of anchors. Per anchor an arm, a cover, a filter (its
    // second material shows inversion), a filter icon and a light, and one shared centre piece of each model.
    public static SplineJunction JunctionPrefab(int filterSlots)
    {
        GameObject root = Prefab("Junction", typeof(SplineJunction));
        root.layer = LayerFoundation;
        SplineJunction junction = root.GetComponent<SplineJunction>();
        Set(junction, "filterInversionMaterialIndex", 1);
        Set(junction, "filterCorrectionMaterial", Art("Filter"));
        Set(junction, "filterInversionMaterial", Art("Inverted Filter"));
        for (int i = 0; i < 4; i++)
        {
            Vector3 outward = Quaternion.Euler(0, 90 * i, 0) * Vector3.forward;
            SplineAnchor anchor = Anchor("Anchor " + i, root.transform, SplineAnchorMode.EndOfLine, outward * 0.75f, outward);
            BaseInventory filter = anchor.gameObject.AddComponent<BaseInventory>();
            filter.inversible = true;
            for (int slot = 0; slot < filterSlots; slot++)
            {
                filter.inventorySlots.Add(new InventorySlot { item = new InventoryItem() });
            }
            junction.splineAnchors.Add(anchor);
            junction.filterIcons.Add(Make("Filter Icon " + i, anchor.transform, typeof(UIModelConverter)).GetComponent<UIModelConverter>());
            MeshRenderer light = Make("Light " + i, anchor.transform, typeof(MeshFilter), typeof(MeshRenderer)).GetComponent<MeshRenderer>();
            light.sharedMaterial = Art("Light");
            junction.changingMaterials.Add(new SplineJunction.MaterialChangers { changingRenderer = light, changingIndex = 0 });
        }
        for (int i = 0; i <= 4; i++)
        {
            Transform parent = i < 4 ? junction.splineAnchors[i].transform : root.transform;
            junction.modelArmatures.Add(Model("Arm", parent, Art("Junction")));
            junction.modelClosers.Add(Model("Cover", parent, Art("Junction Cover")));
            junction.modelFilters.Add(Model("Filter", parent, Art("Filter"), Art("Filter")));
        }
        for (int i = 0; i < 4; i++)
        {
            for (int j = i + 1; j < 4; j++)
            {
                Transform start = junction.splineAnchors[i].transform;
                Transform end = junction.splineAnchors[j].transform;
                ItemSpline inner = Make("Inner Spline " + i + "-" + j, root.transform, typeof(ItemSpline)).GetComponent<ItemSpline>();
                inner.splineCurve = Make("Spline", inner.transform, typeof(CurvySpline)).GetComponent<CurvySpline>();
                inner.SetControlPoints();
                inner.AdjustSplineControlPoints(start.position, end.position, start.rotation, end.rotation, -start.forward, -end.forward);
                inner.startPoint = start.GetComponent<SplineAnchor>();
                inner.endPoint = end.GetComponent<SplineAnchor>();
                Speeds(inner);
                junction.splineConnections.Add(inner);
            }
        }
        return junction;
    }

    // An anchor a belt can start or end on: interactionType 1 for an output, 2 for an input, 5 for either.
    public static SplineAnchor Anchor(string name, Transform parent, int interactionType, Vector3 localPosition, Vector3 localForward)
    {
        GameObject anchorObject = Make(name, parent, typeof(SplineAnchor), typeof(SphereCollider));
        anchorObject.layer = LayerSplineAnchor;
        anchorObject.transform.localPosition = localPosition;
        anchorObject.transform.localRotation = Quaternion.LookRotation(localForward);
        anchorObject.GetComponent<SphereCollider>().radius = 0.25f;
        SplineAnchor anchor = anchorObject.GetComponent<SplineAnchor>();
        anchor.interactionType = interactionType;
        return anchor;
    }

    private static void Speeds(ItemSpline itemSpline)
    {
        itemSpline.beltSpeed = BeltSpeed;
        itemSpline.itemSocialDistance = ItemSocialDistance;
        itemSpline.itemDisappearBuffer = ItemDisappearBuffer;
    }

    private static GameObject Model(string name, Transform parent, params Material[] materials)
    {
        GameObject model = Make(name, parent, typeof(MeshFilter), typeof(MeshRenderer));
        model.GetComponent<MeshRenderer>().sharedMaterials = materials;
        return model;
    }
}
