using System.Collections.Generic;
using System.Linq;
using FluffyUnderware.Curvy.Controllers;
using UnityEngine;
using Xunit;
using Mode = SplineAnchorMode;

// The belt rules on belts, anchors and junctions made in the test, high above the planet where nothing pulls.
// A belt starts at an anchor of type 1 (Mode.Input, a structure's output) and ends at type 2 (Mode.Output, a
// structure's input, which feeds its attachedInventory).
public class BeltTests
{
    private static readonly Vector3 Bench = new Vector3(0, 80, 0);

    private static SplineAnchor Anchor(int type, Vector3 position, Vector3 forward, BaseInventory inventory = null)
    {
        SplineAnchor anchor = SceneBuilder.Anchor("Anchor", null, type, Bench + position, forward);
        anchor.attachedInventory = inventory;
        return anchor;
    }

    // As the belt tool builds one: the curve leaves start along its forward and ends against end's forward.
    private static SplineBuilding Connect(SplineAnchor start, SplineAnchor end, int costPerUnit = 1)
    {
        SplineBuilding belt = Object.Instantiate(SceneBuilder.BeltPrefab(SceneBuilder.Items["Iron Plate"], costPerUnit));
        belt.itemSpline.AdjustSplineControlPoints(start.transform.position, end.transform.position, start.transform.rotation, end.transform.rotation, start.transform.forward, end.transform.forward);
        belt.SetAttachments(start, end, true);
        belt.RecalculateSplineMode();
        return belt;
    }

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
        return Anchor(type, junctionAnchor.transform.position - Bench + outward * 3, -outward);
    }

    private static InventoryItem Stack(string item, int count)
    {
        return new InventoryItem { rawItemData = SceneBuilder.Items[item], stackSize = count };
    }

    private static float Along(GameObject item)
    {
        return item.GetComponent<SplineController>().AbsolutePosition;
    }

    private static void Near(Vector3 expected, Vector3 actual)
    {
        Assert.True(Vector3.Distance(expected, actual) < 1e-3f, expected + " != " + actual);
    }

    [Fact]
    public void ItemsRideApartAndHandOverAtTheEndWhereTheRestWaits()
    {
        TestScene.Load("planet");
        BaseInventory store = new GameObject("Store").AddComponent<BaseInventory>();
        store.inventorySlots.Add(new InventorySlot { item = Stack("Stone", 48) });
        ItemSpline belt = Connect(Anchor(Mode.Input, Vector3.zero, Vector3.right), Anchor(Mode.Output, new Vector3(4, 0, 0), Vector3.left, store)).itemSpline;
        EngineHost.Step();
        belt.CreateItem(Stack("Stone", 1));
        EngineHost.Step();
        belt.CreateItem(Stack("Stone", 3));
        GameObject partial = belt.travellingItems[1];
        belt.CreateItem(Stack("Stone", 1));
        GameObject last = belt.travellingItems[2];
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
        Transform ground = new GameObject("Turning Ground").transform;
        SplineAnchor start = SceneBuilder.Anchor("Start", ground, Mode.Input, Vector3.zero, Vector3.right);
        SplineAnchor end = SceneBuilder.Anchor("End", ground, Mode.Output, new Vector3(6, 0, 0), Vector3.left);
        ItemSpline belt = Connect(start, end).itemSpline;
        belt.transform.SetParent(ground);
        ground.position = Bench;
        ground.rotation = Quaternion.Euler(0, 0, 90);
        EngineHost.Step();
        Vector3 above = belt.splineCurve.Interpolate(0.5f, Space.World) + ground.up;
        Assert.True(Physics.Raycast(above, -ground.up, out RaycastHit hit, 2, SceneBuilder.Mask(SceneBuilder.LayerBelt)));
        Assert.Equal(belt.building, hit.collider.GetComponentInParent<SplineBuilding>());

        GameObject item = Object.Instantiate(SceneBuilder.Items["Stone"].itemPrefab);
        item.transform.position = above;
        item.GetComponent<Rigidbody>().velocity = -ground.up * 4;
        EngineHost.Step(25);
        Assert.Equal(belt, item.GetComponent<RealItemObject>().travellingSpline);
        float tf = item.GetComponent<SplineController>().RelativePosition;
        Assert.InRange(tf, 0.5f, 0.5f + 25 * EngineHost.FrameTime * SceneBuilder.BeltSpeed / belt.splineCurve.Length);
    }

    [Fact]
    public void ATornDownBeltReturnsItsCostPerUnitOfLength()
    {
        TestScene.Load("planet");
        PlayerInventory inventory = TestScene.Find<PlayerInventory>();
        int before = inventory.CountTypeOfItem(Stack("Iron Plate", 1));
        SplineBuilding belt = Connect(Anchor(Mode.Input, Vector3.zero, Vector3.right), Anchor(Mode.Output, new Vector3(3.4f, 0, 0), Vector3.left), 2);
        EngineHost.Step();
        belt.GetComponent<BaseHealthStat>().lastDamageSource = inventory.gameObject;
        Object.Destroy(belt.gameObject);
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
        ahead.GetComponent<SplineController>().RelativePosition = 0.6f;
        item.GetComponent<SplineController>().RelativePosition = 0.25f;
        EngineHost.Step();
        Assert.False(belt.itemSpline.paused);
        Vector3 itemPosition = item.transform.position;

        a.interactionType = Mode.EndOfLine;
        belt.RecalculateSplineMode();
        Assert.True(belt.itemSpline.paused);
        Assert.Equal(0, item.GetComponent<SplineController>().Speed);

        a.interactionType = Mode.Input;
        b.interactionType = Mode.Input;
        belt.RecalculateSplineMode();
        Assert.True(belt.itemSpline.paused);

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
        SplineBuilding intoFirst = Connect(Facing(a[0], Mode.Input), a[0]);
        SplineBuilding between = Connect(a[1], b[3]);
        SplineBuilding intoSecond = Connect(Facing(b[2], Mode.Input), b[2]);
        SplineBuilding outBackwards = Connect(Facing(b[1], Mode.Output), b[1]);
        SplineBuilding toDeadEnd = Connect(b[0], deadEnd.splineAnchors[2]);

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
        ItemSpline input = Connect(Facing(anchors[3], Mode.Input), anchors[3]).itemSpline;
        for (int i = 0; i < 3; i++)
        {
            Connect(anchors[i], Facing(anchors[i], Mode.Output));
        }
        EngineHost.Step();

        List<SplineAnchor> order = new List<SplineAnchor>();
        for (int i = 0; i < 4; i++)
        {
            ItemSpline inner = junction.FindOutputSpline(input, Stack("Stone", 1));
            Assert.Equal(anchors[3], inner.startPoint);
            Near(inner.startPoint.transform.position, inner.splineCurve.Interpolate(0, Space.World));
            Assert.Equal(inner.endPoint.attachment, junction.FindOutputSpline(inner, Stack("Stone", 1)));
            order.Add(inner.endPoint);
        }
        Assert.Equal(new[] { anchors[1], anchors[2], anchors[0], anchors[1] }, order);
    }

    [Fact]
    public void DetermineAnchorValidityPassesFilteredItemsOrAllButThemWhenInverted()
    {
        TestScene.Load("planet");
        SplineJunction junction = Junction(Vector3.zero);
        SplineAnchor anchor = junction.splineAnchors[0];
        BaseInventory filter = anchor.GetComponent<BaseInventory>();
        Assert.True(junction.DetermineAnchorValidity(anchor, Stack("Iron Plate", 1)));

        filter.inventorySlots[0].item = Stack("Stone", 1);
        Assert.True(junction.DetermineAnchorValidity(anchor, Stack("Stone", 1)));
        Assert.False(junction.DetermineAnchorValidity(anchor, Stack("Iron Plate", 1)));

        filter.invertedUsage = true;
        Assert.False(junction.DetermineAnchorValidity(anchor, Stack("Stone", 1)));
        Assert.True(junction.DetermineAnchorValidity(anchor, Stack("Iron Plate", 1)));
    }
}
