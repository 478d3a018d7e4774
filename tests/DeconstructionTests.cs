/*
 * Checks what tearing a structure down does: holding x highlights structures and their belts, and
 * a destroyed structure refunds its building costs, bags what the player cannot hold, frees belt
 * anchors and drops belt cargo. Most tests build structures around Bench. TearDown sets the health
 * and lastDamageSource and then destroys the object. A further EngineHost.Step lets the destroy
 * and its refund happen before the asserts. Highlighted and Restored read renderer materials,
 * handling belts through their spline mesh materials, and Aim steers yaw and pitch until the
 * camera centres the target.
 */
using System.Globalization;
using System.Linq;
using UnityEngine;
using Xunit;
using Mode = SplineAnchorMode;

public class DeconstructionTests
{
    // High above the planet, where nothing pulls.
    private static readonly Vector3 Bench = new Vector3(0, 80, 0);

    private static InventoryItem Stack(string item, int count)
    {
        return new InventoryItem { rawItemData = SceneBuilder.Items[item], stackSize = count };
    }

    private static int Count(BaseInventory inventory, string item)
    {
        return inventory.CountTypeOfItem(Stack(item, 1));
    }

    private static Structure Storage(Vector3 position)
    {
        GameObject storage = Object.Instantiate(SceneBuilder.StoragePrefab);
        // Offsets from Bench keep the structures apart, so each bag can be matched to the place
        // its structure stood.
        storage.transform.position = Bench + position;
        return storage.GetComponent<Structure>();
    }

    // Torn down at the end of the next frame with the given health left out of its 100, by source.
    private static void TearDown(Component structure, float health, GameObject source)
    {
        EngineHost.Step();
        structure.GetComponent<BaseHealthStat>().curHealth = health;
        structure.GetComponent<BaseHealthStat>().lastDamageSource = source;
        // Object.Destroy takes effect at the end of the frame, so callers step again before
        // reading the refund.
        Object.Destroy(structure.gameObject);
    }

    // Turns the view until the camera looks at target.
    private static void Aim(ScriptRunner runner, Transform camera, Transform target, float maxAxis = 1)
    {
        for (int i = 0; i < 200; i++)
        {
            Vector3 local = camera.InverseTransformDirection(target.position - camera.position);
            float yaw = Mathf.Atan2(local.x, local.z) * Mathf.Rad2Deg;
            // Pitch is the target's elevation above the camera's horizontal plane; for example,
            // local (0, 1, 1) gives 45.
            float pitch = Mathf.Atan2(local.y, new Vector2(local.x, local.z).magnitude) * Mathf.Rad2Deg;
            if (Mathf.Abs(yaw) < 0.5f && Mathf.Abs(pitch) < 0.5f)
            {
                break;
            }
            // maxAxis caps the turn per frame; passing 100 lets a single frame turn the whole way,
            // as the source-to-sink jump below needs.
            runner.Run(string.Format(CultureInfo.InvariantCulture, "axis Mouse X {0}", Mathf.Clamp(yaw / 2.4f, -maxAxis, maxAxis)), string.Format(CultureInfo.InvariantCulture, "axis Mouse Y {0}", Mathf.Clamp(pitch / 2.4f, -maxAxis, maxAxis)), "frames 1");
        }
        runner.Run("axis Mouse X 0", "axis Mouse Y 0");
    }

    private static bool Highlighted(Structure structure)
    {
        Material invalid = GlobalVariables.Instance.invalidHologramMaterial;
        SplineBuilding belt = structure as SplineBuilding;
        // A belt counts as highlighted only if every material on its first mesh is the invalid
        // material; any other structure compares its single renderer material.
        return belt ? belt.inputMesh.Meshes[0].Material.All(material => material == invalid) : structure.GetComponent<MeshRenderer>().sharedMaterial == invalid;
    }

    private static bool Restored(Structure structure)
    {
        SplineBuilding belt = structure as SplineBuilding;
        // A belt is restored when its first material is the line default and its second uses the
        // arrow shader; any other structure must show its prefab's material.
        return belt ? belt.inputMesh.Meshes[0].Material[0] == belt.defaultMaterials_LineOne[0] && belt.inputMesh.Meshes[0].Material[1].shader == belt.beltArrowShader
            : structure.GetComponent<MeshRenderer>().sharedMaterial == structure.structurePrefab.GetComponent<MeshRenderer>().sharedMaterial;
    }

    [Fact]
    public void HoldingXHighlightsTheStructureAndItsBeltsAndAClickTearsThemDownForTheirCost()
    {
        ScriptRunner runner = TestScene.Load("planet");
        runner.Run("frames 150");
        PlayerManager player = TestScene.Find<PlayerManager>();
        Transform camera = player.cameraController.transform;
        PlayerInventory inventory = player.GetComponent<PlayerInventory>();
        Structure source = SceneBuilder.BeltSource.GetComponent<Structure>(), sink = SceneBuilder.BeltSink.GetComponent<Structure>();
        SplineBuilding belt = SceneBuilder.PlacedBelt;
        // A second belt on the sink, from its output into the crafter.
        SplineAnchor crafterInput = TestScene.Find<FlexibleStructuralInventory>().input;
        SplineBuilding toCrafter = Object.Instantiate(SceneBuilder.BeltPrefabInScene);
        // Restored compares against structurePrefab, so the copy is pointed at the belt prefab it
        // was made from.
        toCrafter.structurePrefab = SceneBuilder.BeltPrefabInScene.gameObject;
        toCrafter.transform.SetParent(belt.transform.parent);
        Transform start = SceneBuilder.BeltSink.output.transform, end = crafterInput.transform;
        // The spline is shaped from the sink's output to the crafter's input, and then both ends
        // are attached.
        toCrafter.itemSpline.AdjustSplineControlPoints(start.position, end.position, start.rotation, end.rotation, start.forward, end.forward);
        toCrafter.SetAttachments(SceneBuilder.BeltSink.output, crafterInput, true);
        toCrafter.RecalculateSplineMode();
        Structure[] all = { source, sink, belt, toCrafter };

        // A collider on the foundation layer that belongs to no structure is passed over.
        GameObject slab = new GameObject("Slab", typeof(BoxCollider)) { layer = SceneBuilder.LayerFoundation };
        slab.transform.position = camera.position + 2 * camera.forward;
        // Logged returns the run's log output; no exception may appear while the view rests on the
        // unowned collider.
        Assert.DoesNotContain("Exception", runner.Logged("hold x", "frames 2"));
        Assert.Empty(player.deconstructingBuildings);
        Object.Destroy(slab);
        runner.Run("release x", "frames 1");

        runner.Run("hold x", "frames 1");
        Assert.Equal("Deconstructor", player.DEBUG_toolNameShower.text);
        Assert.True(player.deconstructingBuildings.Count == 0 && all.All(Restored));
        Aim(runner, camera, source.transform);
        // Looking at the source highlights it together with the belt leaving it.
        Assert.True(Highlighted(source) && Highlighted(belt));
        // In one frame from the source onto the sink: the belt, still listed from the source, comes before the sink.
        Aim(runner, camera, sink.transform, 100);
        // In the order source, sink, belt, toCrafter: only the source is off, while the sink and
        // both its belts are on.
        Assert.Equal(new[] { false, true, true, true }, all.Select(Highlighted));
        Assert.True(Restored(source));
        runner.Run("release x", "frames 1");
        Assert.All(all, structure => Assert.True(Restored(structure)));
        Assert.Equal("Hand", player.DEBUG_toolNameShower.text);

        GameObject[] riding = belt.itemSpline.travellingItems.ToArray();
        Assert.NotEmpty(riding);
        // The expected stone is the current count plus 15 for the sink, plus two per unit of each
        // belt's length rounded up; for example, a 3.4-unit belt gives 7.
        int stone = Count(inventory, "Stone") + 15 + Mathf.CeilToInt(2 * belt.itemSpline.splineCurve.Length) + Mathf.CeilToInt(2 * toCrafter.itemSpline.splineCurve.Length);
        runner.Run("hold x", "frames 1", "click left");
        // Unity's overloaded == reports destroyed objects as null: the sink and both its belts are
        // gone, and the source remains.
        Assert.True(sink == null && belt == null && toCrafter == null && source != null);
        Assert.Equal(stone, Count(inventory, "Stone"));
        Assert.Null(SceneBuilder.BeltSource.output.attachment);
        Assert.Null(crafterInput.attachment);
        Vector3 planet = TestScene.Find<PlanetTerrainGenerator>().transform.position;
        // Distances from the planet's centre are recorded before the items are released.
        float[] heights = riding.Select(item => Vector3.Distance(planet, item.transform.position)).ToArray();
        runner.Run("release x", "frames 20");
        Assert.All(riding, item => Assert.Null(item.GetComponent<RealItemObject>().travellingSpline));
        // After 20 frames every former rider is off its spline and closer to the planet, so it
        // fell.
        Assert.True(riding.Select((item, i) => Vector3.Distance(planet, item.transform.position) < heights[i]).All(fell => fell));

        // A junction whose filter holds a plate shows the plate's icon model, which its prefab lacks.
        Vector3 up = player.transform.up;
        // A ray cast down from five units to the player's side and two units up finds the ground,
        // and the junction is placed 0.75 units above the hit point.
        Physics.Raycast(player.transform.position - 5 * player.bodyController.right + 2 * up, -up, out RaycastHit hit, 5, SceneBuilder.Mask(SceneBuilder.LayerGround));
        SplineJunction junction = Object.Instantiate(SceneBuilder.JunctionPrefabInScene);
        junction.GetComponent<Structure>().structurePrefab = SceneBuilder.JunctionPrefabInScene.gameObject;
        junction.transform.position = hit.point + 0.75f * up;
        junction.transform.SetParent(TestScene.Find<OrbitalGravity>().rotatingOrbitParent);
        junction.splineAnchors[0].GetComponent<BaseInventory>().inventorySlots[0].item = Stack("Iron Plate", 1);
        runner.Run("frames 1");
        Aim(runner, camera, junction.transform);
        runner.Run("hold x", "frames 1");
        // Assert.Single returns the only listed building, which must be the junction.
        Assert.Equal(junction.gameObject, Assert.Single(player.deconstructingBuildings).gameObject);
        // Pressing 1 after releasing x switches back to the hand.
        runner.Run("release x", "frames 1", "press 1");
        Assert.Equal("Hand", player.DEBUG_toolNameShower.text);
        // UI-layer renderers are skipped; no other renderer under the junction, inactive ones
        // included, may still carry the invalid material.
        Assert.All(junction.GetComponentsInChildren<MeshRenderer>(true).Where(renderer => renderer.gameObject.layer != SceneBuilder.LayerUI),
            renderer => Assert.DoesNotContain(GlobalVariables.Instance.invalidHologramMaterial, renderer.sharedMaterials));
    }

    [Fact]
    public void TheCostComesBackScaledByHealthExceptEssentialItemsAndAfterABeltsLength()
    {
        TestScene.Load("planet");
        PlayerInventory inventory = TestScene.Find<PlayerInventory>();
        // Marked essential, the two Power Cells come back whole despite the storage's 45% health.
        SceneBuilder.Items["Power Cell"].essential = true;
        Structure storage = Storage(Vector3.zero);
        storage.buildingIngredients.Add(Stack("Power Cell", 2));
        // The input and output anchors face each other 3.4 units apart, five units above Bench.
        SplineAnchor start = SceneBuilder.Anchor("Start", null, Mode.Input, Bench + new Vector3(0, 5, 0), Vector3.right);
        SplineAnchor end = SceneBuilder.Anchor("End", null, Mode.Output, Bench + new Vector3(3.4f, 5, 0), Vector3.left);
        SplineBuilding belt = BeltTests.Connect(start, end, 2);
        int stone = Count(inventory, "Stone"), plates = Count(inventory, "Iron Plate"), cells = Count(inventory, "Power Cell");

        TearDown(storage, 45, inventory.gameObject);
        TearDown(belt, 50, inventory.gameObject);
        // Lets both destroys run before counting.
        EngineHost.Step();
        // 15 stone at 45% is 6; 2 plates a unit over 3.4 units is 7, at 50% 3.
        Assert.Equal(stone + 6, Count(inventory, "Stone"));
        Assert.Equal(cells + 2, Count(inventory, "Power Cell"));
        Assert.Equal(plates + 3, Count(inventory, "Iron Plate"));
    }

    [Fact]
    public void WhatThePlayerCannotHoldAndAllOfAnUnclaimedCostComeBackInABagWhereTheStructureStoodAndNothingElse()
    {
        TestScene.Load("planet");
        PlayerInventory inventory = TestScene.Find<PlayerInventory>();
        // Every slot holds a stack of 20 plates and slot 0 holds 40 stone, so stone can only go
        // into slot 0.
        inventory.inventorySlots.ForEach(slot => slot.item = Stack("Iron Plate", 20));
        inventory.inventorySlots[0].item = Stack("Stone", 40);
        Structure byPlayer = Storage(Vector3.zero);
        Structure unclaimed = Storage(new Vector3(10, 0, 0));
        Structure fits = Storage(new Vector3(20, 0, 0));
        fits.buildingIngredients[0] = Stack("Stone", 5);
        Structure shotDown = Storage(new Vector3(30, 0, 0));
        int bags = Object.FindObjectsOfType<DroppedInventory>().Length;

        TearDown(fits, 100, inventory.gameObject);
        TearDown(byPlayer, 100, inventory.gameObject);
        TearDown(unclaimed, 40, null);
        // fits returns 5 stone (45 held), then byPlayer's 15 fills slot 0 to 50 and bags the other
        // 10. unclaimed has no source and bags its whole 15 despite 40% health. shotDown at -1
        // health returns nothing.
        TearDown(shotDown, -1, inventory.gameObject);
        EngineHost.Step();
        DroppedInventory[] newBags = Object.FindObjectsOfType<DroppedInventory>().Skip(bags).ToArray();
        Assert.Equal(2, newBags.Length);
        Assert.True(Vector3.Distance(Bench, newBags[0].transform.position) < 0.01f);
        Assert.Equal(10, Count(newBags[0], "Stone"));
        Assert.True(Vector3.Distance(Bench + new Vector3(10, 0, 0), newBags[1].transform.position) < 0.01f);
        Assert.Equal(15, Count(newBags[1], "Stone"));
        Assert.Equal(50, Count(inventory, "Stone"));
    }

    [Fact]
    public void ATornDownBeltFreesItsAnchorsDropsItsItemsAndSettlesTheJunctionsAtBothEnds()
    {
        TestScene.Load("planet");
        SplineJunction first = Object.Instantiate(SceneBuilder.JunctionPrefab(1));
        SplineJunction second = Object.Instantiate(SceneBuilder.JunctionPrefab(1));
        first.transform.position = Bench;
        second.transform.position = Bench + new Vector3(10, 0, 0);
        // a is the first junction's anchor 1 and b is the second junction's anchor 3; the middle
        // belt joins them.
        SplineAnchor a = first.splineAnchors[1], b = second.splineAnchors[3];
        // The source feeds the first junction's anchor 0 from three units away, and the sink takes
        // from the second junction's anchor 1.
        SplineAnchor source = SceneBuilder.Anchor("Source", null, Mode.Input, first.splineAnchors[0].transform.position + 3 * Vector3.forward, Vector3.back);
        SplineAnchor sink = SceneBuilder.Anchor("Sink", null, Mode.Output, second.splineAnchors[1].transform.position + 3 * Vector3.right, Vector3.left);
        SplineBuilding into = BeltTests.Connect(source, first.splineAnchors[0]);
        SplineBuilding between = BeltTests.Connect(a, b);
        SplineBuilding outOf = BeltTests.Connect(second.splineAnchors[1], sink);
        between.itemSpline.CreateItem(Stack("Stone", 1));
        GameObject item = between.itemSpline.travellingItems[0];
        // One stone rides the middle belt; ten steps let all three belts start running.
        EngineHost.Step(10);
        Assert.All(new[] { into, between, outOf }, belt => Assert.False(belt.itemSpline.paused));

        TearDown(between, 100, TestScene.Find<PlayerManager>().gameObject);
        EngineHost.Step();
        Assert.Null(a.attachment);
        Assert.Null(b.attachment);
        // Every anchor of both junctions becomes EndOfLine, including those still joined to the
        // outer belts, and both of those belts pause.
        Assert.All(first.splineAnchors.Concat(second.splineAnchors), anchor => Assert.Equal(Mode.EndOfLine, anchor.interactionType));
        Assert.True(into.itemSpline.paused);
        Assert.True(outOf.itemSpline.paused);
        // The first junction shows its closer model for anchor 1, where the torn-down belt was
        // attached.
        Assert.True(first.modelClosers[1].activeSelf);
        Assert.Null(item.GetComponent<RealItemObject>().travellingSpline);
        // The stone is released from its spline and handed to physics as a non-kinematic body.
        Assert.False(item.GetComponent<Rigidbody>().isKinematic);
    }
}
