/*
 * Checks the belt system in two ways. The first tests build anchors, belts and junctions in code
 * at Bench, move time forward with EngineHost.Step, and check item spacing, hand-over, landing,
 * refunds, mode changes and junction routing. The later tests drive the loaded planet scene
 * through ScriptRunner commands (frames, axis, mouse, click, press), as a player would. Connect
 * shapes each curve the way the belt tool does, so both kinds of test reach ItemSpline by the same
 * path. Aim, Turn and Click turn world targets into the input commands the runner plays back.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using FluffyUnderware.Curvy;
using FluffyUnderware.Curvy.Controllers;
using UnityEngine;
using Xunit;
using Mode = SplineAnchorMode;

// The belt rules on belts, anchors and junctions made in the test, high above the planet where nothing pulls.
// A belt starts at an anchor of type 1 (Mode.Input, a structure's output) and ends at type 2 (Mode.Output, a
// structure's input, which feeds its attachedInventory).
public class BeltTests
{
    /// <summary>
    /// Anchor and Junction add this offset to every position they are given, so tests state
    /// positions relative to it.
    /// </summary>
    private static readonly Vector3 Bench = new Vector3(0, 80, 0);

    /// <summary>
    /// type is one of the Mode values. The inventory only matters for an anchor that ends a belt,
    /// and it is set even when null.
    /// </summary>
    private static SplineAnchor Anchor(int type, Vector3 position, Vector3 forward, BaseInventory inventory = null)
    {
        SplineAnchor anchor = SceneBuilder.Anchor("Anchor", null, type, Bench + position, forward);
        anchor.attachedInventory = inventory;
        return anchor;
    }

    // As the belt tool builds one: the curve leaves start along its forward and ends against end's forward.
    internal static SplineBuilding Connect(SplineAnchor start, SplineAnchor end, int costPerUnit = 1)
    {
        // The prefab is requested with Iron Plate as its build item and costPerUnit per unit of
        // length; the teardown test counts its refund from these.
        SplineBuilding belt = Object.Instantiate(SceneBuilder.BeltPrefab(SceneBuilder.Items["Iron Plate"], costPerUnit));
        belt.itemSpline.AdjustSplineControlPoints(start.transform.position, end.transform.position, start.transform.rotation, end.transform.rotation, start.transform.forward, end.transform.forward);
        // Modes are worked out only after both anchors are attached, because RecalculateSplineMode
        // reads the anchor pair.
        belt.SetAttachments(start, end, true);
        belt.RecalculateSplineMode();
        return belt;
    }

    /// <summary>
    /// A junction from the prefab, placed at Bench + position; the tests index its splineAnchors
    /// from 0 to 3.
    /// </summary>
    private static SplineJunction Junction(Vector3 position)
    {
        SplineJunction junction = Object.Instantiate(SceneBuilder.JunctionPrefab(1));
        junction.transform.position = Bench + position;
        return junction;
    }

    // A structure's anchor three units out from a junction's anchor, facing it.
    private static SplineAnchor Facing(SplineAnchor junctionAnchor, int type)
    {
        Vector3 outward = junctionAnchor.transform.forward;
        // Bench is subtracted because Anchor adds it back. For example, a junction anchor at Bench
        // + (1,0,0) facing +x gives an anchor at Bench + (4,0,0) facing -x.
        return Anchor(type, junctionAnchor.transform.position - Bench + outward * 3, -outward);
    }

    private static InventoryItem Stack(string item, int count)
    {
        // A count of 1 also serves as the item-type key for CountTypeOfItem and for the filter
        // checks.
        return new InventoryItem { rawItemData = SceneBuilder.Items[item], stackSize = count };
    }

    private static float Along(GameObject item)
    {
        // Distance from the start of the item's belt, so a larger value means the item is nearer
        // the end.
        return item.GetComponent<SplineController>().AbsolutePosition;
    }

    private static void Near(Vector3 expected, Vector3 actual)
    {
        // Positions count as equal within a thousandth of a unit, and a failure shows both
        // vectors.
        Assert.True(Vector3.Distance(expected, actual) < 1e-3f, expected + " != " + actual);
    }

    [Fact]
    public void ItemsRideApartAndHandOverAtTheEndWhereTheRestWaits()
    {
        TestScene.Load("planet");
        // The store starts with 48 stones. 48, plus the single stone, plus one of partial's three
        // makes the expected 50. That leaves partial with 2 and last still waiting.
        BaseInventory store = new GameObject("Store").AddComponent<BaseInventory>();
        store.inventorySlots.Add(new InventorySlot { item = Stack("Stone", 48) });
        ItemSpline belt = Connect(Anchor(Mode.Input, Vector3.zero, Vector3.right), Anchor(Mode.Output, new Vector3(4, 0, 0), Vector3.left, store)).itemSpline;
        EngineHost.Step();
        belt.CreateItem(Stack("Stone", 1));
        // The step lets the first item get going before the next two are created back to back;
        // indices 1 and 2 are those two, so the list keeps creation order.
        EngineHost.Step();
        belt.CreateItem(Stack("Stone", 3));
        GameObject partial = belt.travellingItems[1];
        belt.CreateItem(Stack("Stone", 1));
        GameObject last = belt.travellingItems[2];
        // After 200 steps, partial must wait within ItemDisappearBuffer of the end. last must
        // queue up to 0.05 short of ItemSocialDistance behind it, at Speed 0.
        EngineHost.Step(200);

        Assert.Equal(50, store.CountTypeOfItem(Stack("Stone", 1)));
        Assert.Equal(new[] { partial, last }, belt.travellingItems);
        Assert.Equal(2, partial.GetComponent<RealItemObject>().internalSlot.item.stackSize);
        Assert.True(Along(partial) >= belt.splineCurve.Length - SceneBuilder.ItemDisappearBuffer);
        Assert.InRange(Along(partial) - Along(last), SceneBuilder.ItemSocialDistance - 0.05f, SceneBuilder.ItemSocialDistance);
        Assert.Equal(0, last.GetComponent<SplineController>().Speed);
    }

    [Fact]
    public void AnItemLandingOnARunningBeltRidesOnFromWhereItLanded()
    {
        TestScene.Load("planet");
        // The anchors are children of a ground that is then moved to Bench and rolled 90° about z.
        // The belt is therefore tested in a frame where ground.up is not world up.
        Transform ground = new GameObject("Turning Ground").transform;
        SplineAnchor start = SceneBuilder.Anchor("Start", ground, Mode.Input, Vector3.zero, Vector3.right);
        SplineAnchor end = SceneBuilder.Anchor("End", ground, Mode.Output, new Vector3(6, 0, 0), Vector3.left);
        ItemSpline belt = Connect(start, end).itemSpline;
        belt.transform.SetParent(ground);
        ground.position = Bench;
        ground.rotation = Quaternion.Euler(0, 0, 90);
        EngineHost.Step();
        // A point one unit above the belt's middle. The downward ray must hit the belt's own
        // collider on LayerBelt within 2 units, so a dropped item has something to land on.
        Vector3 above = belt.splineCurve.Interpolate(0.5f, Space.World) + ground.up;
        Assert.True(Physics.Raycast(above, -ground.up, out RaycastHit hit, 2, SceneBuilder.Mask(SceneBuilder.LayerBelt)));
        Assert.Equal(belt.building, hit.collider.GetComponentInParent<SplineBuilding>());

        GameObject item = Object.Instantiate(SceneBuilder.Items["Stone"].itemPrefab);
        item.transform.position = above;
        // Dropped towards the belt at 4 units a second; within 25 steps the belt must have taken
        // it.
        item.GetComponent<Rigidbody>().velocity = -ground.up * 4;
        EngineHost.Step(25);
        Assert.Equal(belt, item.GetComponent<RealItemObject>().travellingSpline);
        float tf = item.GetComponent<SplineController>().RelativePosition;
        // The lower bound is the landing point at 0.5. The upper bound adds the share of the curve
        // covered at full BeltSpeed for all 25 frames.
        Assert.InRange(tf, 0.5f, 0.5f + 25 * EngineHost.FrameTime * SceneBuilder.BeltSpeed / belt.splineCurve.Length);
    }

    [Fact]
    public void ATornDownBeltReturnsItsCostPerUnitOfLength()
    {
        TestScene.Load("planet");
        PlayerInventory inventory = TestScene.Find<PlayerInventory>();
        int before = inventory.CountTypeOfItem(Stack("Iron Plate", 1));
        // 2 per unit on a straight 3.4-unit belt comes to 6.8, and the test expects 7 back.
        SplineBuilding belt = Connect(Anchor(Mode.Input, Vector3.zero, Vector3.right), Anchor(Mode.Output, new Vector3(3.4f, 0, 0), Vector3.left), 2);
        EngineHost.Step();
        // The player's inventory object is set as the last damage source before the destroy, and
        // the refund is expected in that inventory.
        belt.GetComponent<BaseHealthStat>().lastDamageSource = inventory.gameObject;
        Object.Destroy(belt.gameObject);
        // The count is taken after a step, because Object.Destroy completes at the end of the
        // frame.
        EngineHost.Step();
        Assert.Equal(before + 7, inventory.CountTypeOfItem(Stack("Iron Plate", 1)));
    }

    [Fact]
    public void RecalculateSplineModeRunsStopsOrFlipsByTheAnchorPair()
    {
        TestScene.Load("planet");
        SplineAnchor a = Anchor(Mode.Input, Vector3.zero, Vector3.right);
        SplineAnchor b = Anchor(Mode.Output, new Vector3(4, 0, 0), Vector3.left);
        SplineBuilding belt = Connect(a, b);
        belt.itemSpline.CreateItem(Stack("Stone", 1));
        belt.itemSpline.CreateItem(Stack("Stone", 1));
        GameObject ahead = belt.itemSpline.travellingItems[0];
        GameObject item = belt.itemSpline.travellingItems[1];
        // Positions 0.6 and 0.25 are fixed so that order and place can be checked after a flip.
        ahead.GetComponent<SplineController>().RelativePosition = 0.6f;
        item.GetComponent<SplineController>().RelativePosition = 0.25f;
        EngineHost.Step();
        Assert.False(belt.itemSpline.paused);
        Vector3 itemPosition = item.transform.position;

        // An EndOfLine start no longer makes a running pair, so the belt pauses and its items'
        // Speed drops to 0.
        a.interactionType = Mode.EndOfLine;
        belt.RecalculateSplineMode();
        Assert.True(belt.itemSpline.paused);
        Assert.Equal(0, item.GetComponent<SplineController>().Speed);

        // Two Input ends are also expected to pause the belt.
        a.interactionType = Mode.Input;
        b.interactionType = Mode.Input;
        belt.RecalculateSplineMode();
        Assert.True(belt.itemSpline.paused);

        // Output at a with Input at b is the reversed pair. The belt runs again from b to a,
        // reverses travellingItems and keeps each item at the same world point. On this straight
        // 4-unit belt, 1 unit from a becomes 3 units from b.
        a.interactionType = Mode.Output;
        belt.RecalculateSplineMode();
        Assert.False(belt.itemSpline.paused);
        Assert.Equal(b, belt.itemSpline.startPoint);
        Assert.Equal(a, belt.itemSpline.endPoint);
        Assert.Equal(new[] { item, ahead }, belt.itemSpline.travellingItems);
        Near(b.transform.position, belt.itemSpline.splineCurve.Interpolate(0, Space.World));
        Near(itemPosition, belt.itemSpline.splineCurve.Interpolate(item.GetComponent<SplineController>().RelativePosition, Space.World));
    }

    [Fact]
    public void AdjustJunctionWebSettlesEveryAnchorsRole()
    {
        TestScene.Load("planet");
        SplineJunction first = Junction(Vector3.zero);
        SplineJunction second = Junction(new Vector3(10, 0, 0));
        SplineJunction deadEnd = Junction(new Vector3(10, 0, 10));
        List<SplineAnchor> a = first.splineAnchors;
        List<SplineAnchor> b = second.splineAnchors;
        // intoFirst feeds a[0] from a structure's output, and between runs from a[1] to b[3].
        // intoSecond feeds b[2]. outBackwards is drawn from a structure's input towards b[1], and
        // toDeadEnd leads from b[0] to a junction with nothing else on it.
        SplineBuilding intoFirst = Connect(Facing(a[0], Mode.Input), a[0]);
        SplineBuilding between = Connect(a[1], b[3]);
        SplineBuilding intoSecond = Connect(Facing(b[2], Mode.Input), b[2]);
        SplineBuilding outBackwards = Connect(Facing(b[1], Mode.Output), b[1]);
        SplineBuilding toDeadEnd = Connect(b[0], deadEnd.splineAnchors[2]);

        // Anchors taking a belt in become OutputIn, anchors sending one out become InputOut, and
        // the rest become EndOfLine. b[0] is EndOfLine because its belt only reaches deadEnd, so
        // toDeadEnd pauses. outBackwards is flipped to start at b[1].
        Assert.Equal(new[] { Mode.OutputIn, Mode.InputOut, Mode.EndOfLine, Mode.EndOfLine }, a.Select(anchor => anchor.interactionType));
        Assert.Equal(new[] { Mode.EndOfLine, Mode.InputOut, Mode.OutputIn, Mode.OutputIn }, b.Select(anchor => anchor.interactionType));
        Assert.All(deadEnd.splineAnchors, anchor => Assert.Equal(Mode.EndOfLine, anchor.interactionType));
        Assert.All(new[] { intoFirst, between, intoSecond, outBackwards }, belt => Assert.False(belt.itemSpline.paused));
        Assert.Equal(b[1], outBackwards.itemSpline.startPoint);
        Assert.True(toDeadEnd.itemSpline.paused);
    }

    [Fact]
    public void FindOutputSplineTakesTheOutputsInTurnStartingWithTheSecond()
    {
        TestScene.Load("planet");
        SplineJunction junction = Junction(Vector3.zero);
        List<SplineAnchor> anchors = junction.splineAnchors;
        // One belt into anchor 3 and, in the loop, belts out of anchors 0 to 2 into structure
        // inputs.
        ItemSpline input = Connect(Facing(anchors[3], Mode.Input), anchors[3]).itemSpline;
        for (int i = 0; i < 3; i++)
        {
            Connect(anchors[i], Facing(anchors[i], Mode.Output));
        }
        EngineHost.Step();

        List<SplineAnchor> order = new List<SplineAnchor>();
        // Each call gives an inner spline from anchor 3 to the next output anchor in turn. Asking
        // again with that inner spline gives the belt attached at its end.
        for (int i = 0; i < 4; i++)
        {
            ItemSpline inner = junction.FindOutputSpline(input, Stack("Stone", 1));
            Assert.Equal(anchors[3], inner.startPoint);
            Near(inner.startPoint.transform.position, inner.splineCurve.Interpolate(0, Space.World));
            Assert.Equal(inner.endPoint.attachment, junction.FindOutputSpline(inner, Stack("Stone", 1)));
            order.Add(inner.endPoint);
        }
        // Four calls visit 1, 2, 0 and then wrap back to 1. The turn starts at the second output,
        // skips the input's own anchor 3 and cycles.
        Assert.Equal(new[] { anchors[1], anchors[2], anchors[0], anchors[1] }, order);
    }

    [Fact]
    public void DetermineAnchorValidityPassesFilteredItemsOrAllButThemWhenInverted()
    {
        TestScene.Load("planet");
        SplineJunction junction = Junction(Vector3.zero);
        SplineAnchor anchor = junction.splineAnchors[0];
        BaseInventory filter = anchor.GetComponent<BaseInventory>();
        // An anchor's filter is the BaseInventory on it. With slot 0 empty, every item passes.
        Assert.True(junction.DetermineAnchorValidity(anchor, Stack("Iron Plate", 1)));

        // A stone in slot 0 lets only stone through; invertedUsage then lets everything but stone
        // through.
        filter.inventorySlots[0].item = Stack("Stone", 1);
        Assert.True(junction.DetermineAnchorValidity(anchor, Stack("Stone", 1)));
        Assert.False(junction.DetermineAnchorValidity(anchor, Stack("Iron Plate", 1)));

        filter.invertedUsage = true;
        Assert.False(junction.DetermineAnchorValidity(anchor, Stack("Stone", 1)));
        Assert.True(junction.DetermineAnchorValidity(anchor, Stack("Iron Plate", 1)));
    }

    // The jobs through the scene: the player landed near the start, the belt tool in its hotbar slot, the
    // storage behind the player sending its items along the placed belt into the end storage.
    private static PlayerManager Landed(ScriptRunner runner)
    {
        runner.Run("frames 150");
        return TestScene.Find<PlayerManager>();
    }

    // Turns the body towards target, then pitches the camera at it, by whole frames at full speed and one for the rest.
    private static void Aim(ScriptRunner runner, Transform camera, Transform target)
    {
        // Two passes are made because turning the body shifts where the target lies from the
        // camera, and the second pass corrects what the first left over.
        for (int pass = 0; pass < 2; pass++)
        {
            Vector3 local = camera.parent.InverseTransformPoint(target.position);
            // The yaw comes from the target's place in the camera's parent frame, atan2(x, z). For
            // example, local (1, 0, 1) needs 45°.
            Turn(runner, "Mouse X", Mathf.Atan2(local.x, local.z) * Mathf.Rad2Deg);
            local = camera.InverseTransformPoint(target.position);
            // The pitch is measured in the camera's own frame, after the yaw has been applied.
            Turn(runner, "Mouse Y", Mathf.Atan2(local.y, local.z) * Mathf.Rad2Deg);
        }
        runner.Run("frames 2");
    }

    private static void Turn(ScriptRunner runner, string axis, float degrees)
    {
        // Assumes full axis input turns 2.4° a frame. For 50°, whole is 20 frames (48°) and rest
        // is 50/2.4 − 20 ≈ 0.833, held for one frame to cover the last 2°; for −50°, rest is
        // −0.833.
        int whole = (int)(Mathf.Abs(degrees) / 2.4f);
        string rest = (degrees / 2.4f - Mathf.Sign(degrees) * whole).ToString(CultureInfo.InvariantCulture);
        // The axis is set back to 0 at the end so no turning carries over into later commands.
        runner.Run("axis " + axis + " " + Mathf.Sign(degrees), "frames " + whole, "axis " + axis + " " + rest, "frames 1", "axis " + axis + " 0");
    }

    private static void Click(ScriptRunner runner, Transform target, string button = "left")
    {
        // Converts a UI element's world position to screen pixels through the 2D UI camera. An
        // element at the camera's x and y lands at the centre of the screen.
        Vector3 camera = GlobalVariables.Instance.UIcamera2D.transform.position;
        // A frame passes between moving the pointer and clicking, so the click happens with the
        // pointer already in place.
        runner.Run(string.Format(CultureInfo.InvariantCulture, "mouse {0} {1}", target.position.x - camera.x + Screen.width / 2f, target.position.y - camera.y + Screen.height / 2f), "frames 1", "click " + button);
    }

    private static Transform Marker(Transform parent, Vector3 position)
    {
        // Aim needs a Transform target; parenting keeps the marker moving with parent.
        Transform marker = new GameObject("Marker").transform;
        marker.position = position;
        marker.SetParent(parent);
        return marker;
    }

    private static string[] Costs(PlayerManager player)
    {
        // The ingredient preview as "name count" strings in preview order, for example "Stone 7".
        return player.ingredientPreviewBar.previousIngredientList.Select(item => item.rawItemData.name + " " + item.stackSize).ToArray();
    }

    [Fact]
    public void TheBeltToolBuildsABeltBetweenFreeAnchorsForItsLengthOrPreviewsAPoleOnTheGround()
    {
        ScriptRunner runner = TestScene.Load("planet");
        PlayerManager player = Landed(runner);
        // Hotbar keys count from 1, so slot index BeltToolSlot is pressed as BeltToolSlot + 1.
        runner.Run("press " + (SceneBuilder.BeltToolSlot + 1));
        Transform camera = player.cameraController.transform;
        PlayerBuilder tool = camera.GetComponentInChildren<PlayerBuilder>();
        PlayerInventory inventory = player.GetComponent<PlayerInventory>();
        SplineAnchor start = TestScene.Find<FlexibleStructuralInventory>().input;
        SplineAnchor end = SceneBuilder.BeltSink.output;
        // The hologram belt's curve; the tests expect its length to set the stone cost, at 2 per
        // unit rounded up.
        CurvySpline preview = player.splineHologramObject.GetComponent<SplineBuilding>().itemSpline.splineCurve;

        Aim(runner, camera, start.transform);
        // A left click on a free anchor picks it as the start, and a right click drops it again.
        runner.Run("click left");
        Assert.Equal(start.transform, tool.startSplinePort);
        runner.Run("click right");
        Assert.Null(tool.startSplinePort);

        runner.Run("click left");
        // The target is 1.5 units in front of end, 0.25 down and 2.5 to the side, which is ground
        // rather than an anchor. The tool previews a pole there whose child is the end port, and
        // the cost adds 1 Iron Plate.
        Aim(runner, camera, Marker(end.transform, end.transform.position + 1.5f * end.transform.forward - 0.25f * end.transform.up - 2.5f * end.transform.right));
        Assert.True(player.constructionHologramObject.activeSelf);
        Assert.Equal(player.constructionHologramObject.transform.GetChild(0), tool.endSplinePort);
        Assert.Equal(new[] { "Iron Plate 1", "Stone " + Mathf.CeilToInt(2 * preview.Length) }, Costs(player));

        Aim(runner, camera, end.transform);
        Assert.Equal(end.transform, tool.endSplinePort);
        int cost = Mathf.CeilToInt(2 * preview.Length);
        Assert.Equal(new[] { "Stone " + cost }, Costs(player));
        // One stone short: slot 0 holds cost − 1 and slot 4 is emptied. The click builds nothing
        // and also clears the start.
        inventory.inventorySlots[0].item.stackSize = cost - 1;
        inventory.inventorySlots[4].item = new InventoryItem();
        runner.Run("click left", "frames 1");
        Assert.Null(end.attachment);
        Assert.Null(tool.startSplinePort);

        // The stock becomes (cost − 1) + (76 − cost) = 75 stones, whatever the cost.
        inventory.inventorySlots[4].item = Stack("Stone", 76 - cost);
        Aim(runner, camera, start.transform);
        runner.Run("click left");
        Aim(runner, camera, end.transform);
        runner.Run("click left", "frames 1");
        ItemSpline belt = end.attachment;
        Assert.Same(belt, start.attachment);
        // 75 less the belt's cost, taken from its final length.
        Assert.Equal(75 - Mathf.CeilToInt(2 * belt.splineCurve.Length), inventory.CountTypeOfItem(Stack("Stone", 1)));
        // Drawn from the crafter's input, it runs from the storage's output to it.
        Assert.Equal(end, belt.startPoint);
        Assert.False(belt.paused);
        Near(end.transform.position, belt.splineCurve.Interpolate(0, Space.World));
    }

    private static float Carried(ScriptRunner runner, PlayerManager player, CurvySpline curve)
    {
        // How far the player's ground point moves along the curve in 100 frames: the change in
        // nearest tf times the curve length, so a negative value means backwards.
        float before = curve.GetNearestPointTF(curve.ToLocalPosition(player.groundChecker.position));
        runner.Run("frames 100");
        return (curve.GetNearestPointTF(curve.ToLocalPosition(player.groundChecker.position)) - before) * curve.Length;
    }

    [Fact]
    public void TheStorageSendsItsItemsOneAtATimeAlongTheBeltIntoTheEndStorageAndTheBeltCarriesAndPullsThePlayer()
    {
        ScriptRunner runner = TestScene.Load("planet");
        ItemSpline belt = SceneBuilder.PlacedBelt.itemSpline;
        runner.Run("frames 100");
        // The gaps between neighbours must stay between ItemSocialDistance and twice that plus
        // 0.2, so the storage releases items one at a time.
        float[] along = belt.travellingItems.Select(Along).ToArray();
        Assert.True(along.Length >= 2);
        for (int i = 1; i < along.Length; i++)
        {
            Assert.InRange(along[i - 1] - along[i], SceneBuilder.ItemSocialDistance, 2 * SceneBuilder.ItemSocialDistance + 0.2f);
        }
        // 450 more frames must empty both the belt and the source, leaving 12 stones and 4 plates
        // in the sink.
        runner.Run("frames 450");
        Assert.Empty(belt.travellingItems);
        Assert.All(SceneBuilder.BeltSource.inventorySlots, slot => Assert.Null(slot.item.rawItemData));
        Assert.Equal(12, SceneBuilder.BeltSink.CountTypeOfItem(Stack("Stone", 1)));
        Assert.Equal(4, SceneBuilder.BeltSink.CountTypeOfItem(Stack("Iron Plate", 1)));

        // Above the running belt, the scene's beltAttraction pulls the player towards it; standing on it, the player is
        // carried by beltSpeed x fixedDeltaTime a second, and stays put on it once it stops.
        PlayerManager player = TestScene.Find<PlayerManager>();
        // The player is placed 1.2 units above the belt at tf 0.2, along the curve's up.
        player.transform.position = belt.splineCurve.Interpolate(0.2f, Space.World) + 1.2f * belt.splineCurve.GetOrientationUpFast(0.2f, Space.World);
        GravityHolderManager gravity = GlobalVariables.Instance.gravityManager;
        Assert.True(player.beltAttraction);
        // Gravity is sampled with beltAttraction on and then off; a difference above 0.05 shows
        // the attraction changes the pull.
        Vector3 pull = gravity.FindGravity(player.transform, 0, out _, null, player);
        player.beltAttraction = false;
        Assert.True((gravity.FindGravity(player.transform, 0, out _, null, player) - pull).magnitude > 0.05f);
        player.beltAttraction = true;
        // 50 frames to settle onto the belt before measuring.
        runner.Run("frames 50");
        float running = Carried(runner, player, belt.splineCurve);
        // Counts the 100 frames of Carried as two seconds, with a tolerance of 80% to 110%.
        Assert.InRange(running, 0.8f * belt.beltSpeed * Time.fixedDeltaTime * 2, 1.1f * belt.beltSpeed * Time.fixedDeltaTime * 2);
        // Once the belt is turned off, the player must move less than 0.005 units along it.
        belt.building.TurnOffSpline();
        Assert.InRange(Carried(runner, player, belt.splineCurve), -0.005f, 0.005f);
    }

    // Six items, stone and plates in turn, put on the belt into the junction.
    private static void Feed(ScriptRunner runner, ItemSpline belt)
    {
        for (int i = 0; i < 6; i++)
        {
            // Even i gives stone and odd i gives plate, 30 frames apart, which makes 3 of each;
            // the final 200 frames let them all arrive.
            belt.CreateItem(Stack(i % 2 == 0 ? "Stone" : "Iron Plate", 1));
            runner.Run("frames 30");
        }
        runner.Run("frames 200");
    }

    private static string Held(BaseInventory inventory)
    {
        // Non-empty slots are sorted and joined, so slot order does not matter, for example "Iron
        // Plate 3,Stone 1".
        return string.Join(",", inventory.inventorySlots.Where(slot => slot.item.rawItemData != null).Select(slot => slot.item.rawItemData.name + " " + slot.item.stackSize).OrderBy(text => text));
    }

    [Fact]
    public void AFilterInAJunctionAnchorPassesOnlyItsItemThereAndAllButItOnceInverted()
    {
        ScriptRunner runner = TestScene.Load("planet");
        PlayerManager player = Landed(runner);
        Transform camera = player.cameraController.transform;
        // The built parts are later parented here so they turn with the planet.
        Transform ground = TestScene.Find<OrbitalGravity>().rotatingOrbitParent;
        // A junction on the ground to the player's left, fed at its far side; it sends items out towards the player
        // (anchor 1) and ahead (anchor 0), each into an inventory, and its anchor behind stays free.
        Vector3 up = player.transform.up;
        // A ray cast down from 5 units to the player's left and 2 up finds the ground. The
        // junction sits 0.75 above the hit and faces the player's forward.
        Physics.Raycast(player.transform.position - 5 * player.bodyController.right + 2 * up, -up, out RaycastHit hit, 5, SceneBuilder.Mask(SceneBuilder.LayerGround));
        SplineJunction junction = Object.Instantiate(SceneBuilder.JunctionPrefabInScene);
        junction.transform.position = hit.point + 0.75f * up;
        junction.transform.rotation = Quaternion.LookRotation(player.bodyController.forward, up);
        List<SplineAnchor> anchors = junction.splineAnchors;
        BaseInventory toPlayer = new GameObject("To The Player").AddComponent<BaseInventory>();
        BaseInventory ahead = new GameObject("Ahead").AddComponent<BaseInventory>();
        // Two empty slots each, enough for the two item types.
        foreach (BaseInventory inventory in new[] { toPlayer, ahead })
        {
            inventory.inventorySlots.Add(new InventorySlot { item = new InventoryItem() });
            inventory.inventorySlots.Add(new InventorySlot { item = new InventoryItem() });
        }
        ItemSpline input = Connect(Facing(anchors[3], Mode.Input), anchors[3]).itemSpline;
        SplineBuilding first = Connect(anchors[1], Facing(anchors[1], Mode.Output));
        SplineBuilding second = Connect(anchors[0], Facing(anchors[0], Mode.Output));
        first.itemSpline.endPoint.attachedInventory = toPlayer;
        second.itemSpline.endPoint.attachedInventory = ahead;
        foreach (Transform part in new[] { junction.transform, input.building.transform, input.startPoint.transform, first.transform, first.itemSpline.endPoint.transform, second.transform, second.itemSpline.endPoint.transform })
        {
            part.SetParent(ground);
        }

        // A stone from the player's store into the filter of the anchor towards the player.
        Aim(runner, camera, anchors[1].transform.Find("Filter Collider"));
        // Tab opens the inventories, and a shift right-click on the player's first slot moves one
        // stone into the filter being looked at.
        runner.Run("press tab", "frames 1", "hold left shift");
        Click(runner, player.structuralInventoryUI_player.instantiatedInventorySlots[0].transform, "right");
        runner.Run("release left shift", "press tab");
        Assert.Equal("Stone 1", Held(anchors[1].GetComponent<BaseInventory>()));
        Feed(runner, input);
        // Of 3 stones and 3 plates, the stone filter sends 2 stones towards the player, and ahead
        // gets the third stone and all the plates.
        Assert.Equal("Stone 2", Held(toPlayer));
        Assert.Equal("Iron Plate 3,Stone 1", Held(ahead));

        runner.Run("press tab", "frames 1");
        // The inversion button in the other panel inverts anchor 1's filter.
        Click(runner, player.structuralInventoryUI_other.inversionButton.transform);
        runner.Run("press tab");
        Feed(runner, input);
        // The second batch inverted: toPlayer gains 1 plate and keeps its 2 stones, while ahead
        // gains 2 plates and 3 stones, giving Iron Plate 5 and Stone 4.
        Assert.Equal("Iron Plate 1,Stone 2", Held(toPlayer));
        Assert.Equal("Iron Plate 5,Stone 4", Held(ahead));

        // The free anchor 2 shows a closer instead of an armature, and among the anchors only
        // anchor 1 shows a filter model.
        Assert.Equal(new[] { true, true, false, true, true }, junction.modelArmatures.Select(model => model.activeSelf));
        Assert.Equal(new[] { false, false, true, false, true }, junction.modelClosers.Select(model => model.activeSelf));
        Assert.Equal(new[] { false, true, false, false, true }, junction.modelFilters.Select(model => model.activeSelf));
        Assert.Equal("Inverted Filter", junction.modelFilters[1].GetComponent<MeshRenderer>().sharedMaterials[1].name);
    }
}
