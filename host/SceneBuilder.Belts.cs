// The planet scene's belts: the belt, pole and junction prefabs, the anchors belts attach to, their builder tools
// (the belt's in the hotbar, both in the building menu), the player's belt hologram, and behind the landed player a
// storage with items whose belt runs into a second storage, whose output faces the crafter's input.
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
    public const int BeltToolSlot = 5;

    public static SplineBuilding BeltPrefabInScene;
    public static GameObject PolePrefab;
    public static SplineJunction JunctionPrefabInScene;
    public static StructuralInventory BeltSource;
    public static StructuralInventory BeltSink;
    public static SplineBuilding PlacedBelt;

    static partial void BuildBelts(PlayerManager player)
    {
        Transform ground = Object.FindObjectsOfType<OrbitalGravity>()[0].rotatingOrbitParent;
        GameObject crosshair = Crosshair("Belt Crosshair", 6);

        BeltPrefabInScene = BeltPrefab(Items["Stone"], 2);
        PolePrefab = Prefab("Pole", typeof(Building), typeof(BaseHealthStat), typeof(MeshFilter), typeof(MeshRenderer), typeof(BoxCollider));
        PolePrefab.layer = LayerFoundation;
        PolePrefab.GetComponent<Building>().buildingSize = Vector3.one;
        PolePrefab.GetComponent<Building>().buildingIngredients.Add(new InventoryItem { rawItemData = Items["Iron Plate"], stackSize = 1 });
        PolePrefab.GetComponent<BaseHealthStat>().maxHealth = 20;
        PolePrefab.GetComponent<MeshFilter>().sharedMesh = Box(new Vector3(0.3f, 1, 0.3f));
        PolePrefab.GetComponent<MeshRenderer>().sharedMaterial = Art("Pole");
        PolePrefab.GetComponent<BoxCollider>().size = new Vector3(0.3f, 1, 0.3f);
        // While the belt tool shows a pole, it ends the belt at the construction hologram's first child: the pole's anchor.
        SplineAnchor poleAnchor = Anchor("Anchor", PolePrefab.transform, SplineAnchorMode.EndOfLine, new Vector3(0, -0.25f, 0), Vector3.forward);
        Transform hologramAnchor = Make("Pole Anchor", player.constructionHologramObject.transform).transform;
        hologramAnchor.localPosition = poleAnchor.transform.localPosition;
        hologramAnchor.localRotation = poleAnchor.transform.localRotation;
        hologramAnchor.SetSiblingIndex(0);

        JunctionPrefabInScene = JunctionPrefab(3);
        JunctionPrefabInScene.GetComponent<Building>().buildingIngredients.Add(new InventoryItem { rawItemData = Items["Iron Plate"], stackSize = 2 });
        JunctionPrefabInScene.GetComponent<Building>().buildingIngredients.Add(new InventoryItem { rawItemData = Items["Stone"], stackSize = 4 });

        GameObject beltTool = BeltBuilder("Belt", BeltPrefabInScene.gameObject, Box(new Vector3(1, 0.1f, 1)), crosshair);
        Set(beltTool.GetComponent<PlayerBuilder>(), "polePrefab", PolePrefab);
        player.hotbarTools[BeltToolSlot] = beltTool;
        player.buildingMenu.avaliableBuildingPrefabs.Add(beltTool);
        player.buildingMenu.avaliableBuildingPrefabs.Add(BeltBuilder("Junction", JunctionPrefabInScene.gameObject, Box(Vector3.one), crosshair));

        // The hologram is kept off the belt layer and its collider off, so that nothing rides, stands on or bumps it.
        SplineBuilding hologram = Object.Instantiate(BeltPrefabInScene);
        hologram.name = "Belt Hologram";
        hologram.gameObject.AddComponent<HologramCollisionDetector>();
        hologram.transform.SetParent(player.transform, false);
        hologram.transform.localScale = Vector3.zero;
        foreach (Transform part in hologram.GetComponentsInChildren<Transform>(true))
        {
            part.gameObject.layer = LayerDefault;
        }
        hologram.generator.Refresh();
        hologram.GetComponentInChildren<MeshCollider>(true).enabled = false;
        player.splineHologramObject = hologram.gameObject;

        // The storage takes belts in at its left and puts items out at its right, as the crafter does.
        StructuralInventory storage = StoragePrefab.GetComponent<StructuralInventory>();
        if (storage.output == null)
        {
            storage.input = Anchor("Input", StoragePrefab.transform, 2, new Vector3(-1.25f, -0.75f, 0), Vector3.left);
            storage.input.attachedInventory = storage;
            storage.output = Anchor("Output", StoragePrefab.transform, 1, new Vector3(1.25f, -0.75f, 0), Vector3.right);
            Set(storage, "conveyorClogSize", new Vector3(0.4f, 0.4f, 0.4f));
            storage.conveyorClogMask = Mask(LayerItem);
        }
        // The placed storages come from a copy of the storage prefab, so the menu's own prefab has none placed.
        GameObject placedStorage = Object.Instantiate(StoragePrefab);
        placedStorage.name = StoragePrefab.name;
        EngineHost.MakePrefab(placedStorage);
        BeltSource = Place(placedStorage, "Belt Source Storage", ground, new Vector3(-1.5f, 6.5f, 11.2f), Vector3.right).GetComponent<StructuralInventory>();
        BeltSink = Place(placedStorage, "Belt End Storage", ground, new Vector3(2.4f, 4.6f, 12), Vector3.down).GetComponent<StructuralInventory>();
        BeltSource.inventorySlots[0].item = new InventoryItem { rawItemData = Items["Stone"], stackSize = 12 };
        BeltSource.inventorySlots[1].item = new InventoryItem { rawItemData = Items["Iron Plate"], stackSize = 4 };

        PlacedBelt = Object.Instantiate(BeltPrefabInScene);
        PlacedBelt.name = BeltPrefabInScene.name;
        PlacedBelt.structurePrefab = BeltPrefabInScene.gameObject;
        PlacedBelt.transform.SetParent(ground, false);
        Transform start = BeltSource.output.transform;
        Transform end = BeltSink.input.transform;
        PlacedBelt.itemSpline.AdjustSplineControlPoints(start.position, end.position, start.rotation, end.rotation, start.forward, end.forward);
        PlacedBelt.SetAttachments(BeltSource.output, BeltSink.input, true);
        PlacedBelt.RecalculateSplineMode();
    }

    // A building with its centre on the ground's sphere, towards direction, its right (where it puts items out)
    // turned towards right.
    private static GameObject Place(GameObject prefab, string name, Transform ground, Vector3 direction, Vector3 right)
    {
        GameObject placed = Object.Instantiate(prefab);
        placed.name = name;
        placed.GetComponent<Structure>().structurePrefab = prefab;
        placed.transform.SetParent(ground, false);
        Vector3 up = direction.normalized;
        placed.transform.localPosition = OnSurface(up * 12.9f);
        placed.transform.localRotation = Quaternion.LookRotation(Vector3.Cross(Vector3.ProjectOnPlane(right, up), up), up);
        return placed;
    }

    private static GameObject BeltBuilder(string name, GameObject construction, Mesh model, GameObject crosshair)
    {
        PlayerBuilder builder = Prefab(name + " Blueprint", typeof(PlayerBuilder)).GetComponent<PlayerBuilder>();
        builder.toolName = name;
        builder.constructionPrefab = construction;
        builder.model = Make("Model", builder.transform, typeof(MeshFilter), typeof(MeshRenderer));
        builder.model.GetComponent<MeshFilter>().sharedMesh = model;
        builder.model.GetComponent<MeshRenderer>().sharedMaterial = Art(name);
        builder.model.transform.localPosition = new Vector3(0.3f, -0.3f, 0.5f);
        builder.model.transform.localScale = new Vector3(0.1f, 0.1f, 0.1f);
        Set(builder, "crosshairPrefab", crosshair);
        Set(builder, "maxBuildingDistance", 12f);
        return builder.gameObject;
    }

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

    // A junction building of four anchors facing out from its centre, each with a filter inventory of filterSlots
    // slots that can be inverted (looked at through its collider on the inventory layer), and the inner splines
    // between every pair of anchors. Per anchor an arm, a cover, a filter (its second material shows inversion), a
    // filter icon and a light, and one shared centre piece of each model.
    public static SplineJunction JunctionPrefab(int filterSlots)
    {
        GameObject root = Prefab("Junction", typeof(SplineJunction), typeof(Building), typeof(BaseHealthStat), typeof(BoxCollider));
        root.layer = LayerFoundation;
        root.GetComponent<Building>().buildingSize = new Vector3(1.5f, 1.5f, 1.5f);
        root.GetComponent<BaseHealthStat>().maxHealth = 50;
        root.GetComponent<BoxCollider>().size = new Vector3(1, 1.5f, 1);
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
            GameObject filterCollider = Make("Filter Collider", anchor.transform, typeof(BoxCollider));
            filterCollider.layer = LayerInventory;
            filterCollider.transform.localPosition = new Vector3(0, 0, -0.35f);
            filterCollider.GetComponent<BoxCollider>().size = new Vector3(0.4f, 0.4f, 0.2f);
            UIModelConverter icon = Make("Filter Icon " + i, anchor.transform, typeof(UIModelConverter)).GetComponent<UIModelConverter>();
            Set(icon, "itemModelScale", 0.3f);
            junction.filterIcons.Add(icon);
            MeshRenderer light = Model("Light " + i, anchor.transform, Art("Light")).GetComponent<MeshRenderer>();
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
        model.GetComponent<MeshFilter>().sharedMesh = Box(new Vector3(0.3f, 0.3f, 0.3f));
        model.GetComponent<MeshRenderer>().sharedMaterials = materials;
        return model;
    }
}
