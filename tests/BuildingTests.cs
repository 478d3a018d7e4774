/*
 * Exercises building placement end to end through scripted input: a ScriptRunner loads the planet
 * scene and feeds key presses, mouse positions, axis values and frame steps, and the tests then
 * read the state of the player, the menu and the hologram. The helpers build on each other. Landed
 * lets the scene run for 150 frames. Aiming then puts a blueprint into hotbar slot 5 and tilts the
 * view down. Fill replaces the inventory with exact ingredient counts. Hologram state is read from
 * the material on its renderer, and placements are counted by the prefab each Building records.
 */
using System.Globalization;
using System.Linq;
using UnityEngine;
using Xunit;

public class BuildingTests
{
    // A point inside the box GlobalVariables.DetectCursor reads: sizeDelta on each side of a centred pivot, or
    // hanging down from a top pivot.
    private static string MouseOn(Transform target)
    {
        // The cast assumes the target is a UI element carrying a RectTransform; any other
        // Transform throws here.
        RectTransform rect = (RectTransform)target;
        // With a top pivot (pivot.y == 1) the box hangs below the position, so the point is taken
        // sizeDelta.y lower; for example, position.y 100 and sizeDelta.y 40 give 60. Any other
        // pivot uses the position as it is.
        float y = rect.pivot.y == 1 ? rect.position.y - rect.sizeDelta.y : rect.position.y;
        // Adds half the screen on each axis to turn a centred coordinate into a screen pixel. The
        // invariant culture keeps a dot as the decimal separator, so the script reads the same
        // numbers under any locale.
        return string.Format(CultureInfo.InvariantCulture, "mouse {0} {1}", rect.position.x + Screen.width / 2f, y + Screen.height / 2f);
    }

    private static PlayerManager Landed(ScriptRunner runner)
    {
        // Every test that needs the player in place goes through these 150 frames before reading
        // it.
        runner.Run("frames 150");
        return TestScene.Find<PlayerManager>();
    }

    // The builder tool in hotbar slot 5, selected, with the view pitched down at the ground ahead.
    private static PlayerManager Aiming(ScriptRunner runner, int blueprint)
    {
        PlayerManager player = Landed(runner);
        // Index 4 is the slot that "press 5" selects. blueprint indexes avaliableBuildingPrefabs,
        // where the tests use 0 for the crafter and 1 for the storage.
        player.hotbarTools[4] = player.buildingMenu.avaliableBuildingPrefabs[blueprint];
        // Mouse Y is held at -1 for 15 frames and then reset to 0 so the view stops pitching. The
        // two extra frames let the hologram follow the new aim.
        runner.Run("press 5", "axis Mouse Y -1", "frames 15", "axis Mouse Y 0", "frames 2");
        return player;
    }

    private static void Fill(PlayerManager player, int plates, int stone)
    {
        var slots = player.GetComponent<PlayerInventory>().inventorySlots;
        // Every slot is emptied first, so only the two stacks set below count toward the costs.
        slots.ForEach(slot => slot.item = new InventoryItem());
        slots[0].item = new InventoryItem { rawItemData = SceneBuilder.Items["Iron Plate"], stackSize = plates };
        slots[1].item = new InventoryItem { rawItemData = SceneBuilder.Items["Stone"], stackSize = stone };
    }

    private static int Placed(GameObject prefab)
    {
        // Counts every Building in the scene made from this prefab, including any present at load,
        // so the tests compare against a count taken earlier or against the expected total.
        return Object.FindObjectsOfType<Building>().Count(building => building.structurePrefab == prefab);
    }

    private static Material Shown(PlayerManager player)
    {
        // sharedMaterial is compared by reference with the materials held on
        // GlobalVariables.Instance. That comparison is how the tests tell the valid, invalid and
        // insufficient-cost states apart.
        return player.constructionHologramObject.GetComponent<MeshRenderer>().sharedMaterial;
    }

    [Fact]
    public void BuildingMenuShowsTheBlueprintsAndHandsOneToTheHotbar()
    {
        ScriptRunner runner = TestScene.Load("planet");
        PlayerManager player = Landed(runner);
        BuildingMenu menu = player.buildingMenu;
        runner.Run("press tab", "press z");
        Assert.True(player.buildingMenuUIParent.activeSelf);
        Assert.False(player.inventoryUIParent.activeSelf);
        Assert.True(player.inputsLocked);

        // Cells are found by their title text, so the order of the menu's cells does not matter
        // here; First throws if no cell reads "Crafter".
        BlueprintSelectionUI crafter = menu.instantiatedBlueprintSelections.Select(cell => cell.GetComponent<BlueprintSelectionUI>()).First(cell => cell.titleText.text == "Crafter");
        Assert.NotNull(crafter.itemModel);
        PlayerInventory inventory = player.GetComponent<PlayerInventory>();
        // Each expected label is the player's count of the item, a newline, then the cost. For
        // example, holding 30 against a cost of 10 reads "30\n10".
        string[] costs = SceneBuilder.CrafterPrefab.GetComponent<Building>().buildingIngredients.Select(item => inventory.CountTypeOfItem(item) + "\n" + item.stackSize).ToArray();
        // Assert.Equal compares the sequences in order, so the ingredient slots must appear in the
        // same order as buildingIngredients.
        Assert.Equal(costs, crafter.ingredientDisplay.GetComponentsInChildren<IngredientSlotUI>().Select(slot => slot.stackCounter.text));

        // One frame passes between moving the mouse and clicking, so the UI sees the hover before
        // the click.
        runner.Run(MouseOn(crafter.transform), "frames 1", "click left");
        // Clicking a cell puts its builderPrefab into the player's hand rather than straight into
        // the hotbar. The next click, on hotbar slot 5, places it there and empties the hand.
        Assert.Equal(crafter.builderPrefab, player.heldHotbarTool);
        Assert.NotNull(player.slot.GetComponent<VisualBlueprintSlotUI>().itemModel);
        runner.Run(MouseOn(player.hotbarInventoryUI.instantiatedInventorySlots[4].transform), "frames 1", "click left");
        Assert.Equal(crafter.builderPrefab, player.hotbarTools[4]);
        Assert.Null(player.heldHotbarTool);

        float top = menu.scrollBackgroundAttachment.transform.localPosition.y;
        // The pointer sits over the menu background while the wheel turns one notch at -1, which
        // moves scrollPercent to 0.5 and shifts the scrolled attachment.
        runner.Run(MouseOn(menu.backgroundAttachment.transform), "axis Mouse ScrollWheel -1", "frames 1", "axis Mouse ScrollWheel 0");
        Assert.Equal(0.5f, menu.scrollPercent);
        Assert.NotEqual(top, menu.scrollBackgroundAttachment.transform.localPosition.y);

        runner.Run("press z");
        Assert.False(player.buildingMenuUIParent.activeSelf);
        Assert.False(player.inputsLocked);
    }

    [Fact]
    public void BuilderToolShowsTurnsAndPlacesTheBuildingAndRightClickTakesItsGridOrigin()
    {
        ScriptRunner runner = TestScene.Load("planet");
        // Blueprint 1 is the storage building; placing it later costs 15 stone.
        PlayerManager player = Aiming(runner, 1);
        Transform hologram = player.constructionHologramObject.transform;
        Transform ground = TestScene.Find<OrbitalGravity>().rotatingOrbitParent;
        Assert.True(hologram.gameObject.activeInHierarchy);
        Assert.Equal(ground, hologram.parent);
        // The hologram's up lies within 10 degrees of the line from the rotating ground's centre,
        // so it stands upright on the curved surface.
        Assert.True(Vector3.Angle(hologram.up, hologram.position - ground.position) < 10);
        Assert.Equal(GlobalVariables.Instance.validHologramMaterial, Shown(player));
        // Aimed on, the hologram keeps the mesh it was given.
        Mesh combined = hologram.GetComponent<MeshFilter>().sharedMesh;
        runner.Run("frames 2");
        // Assert.Same checks reference identity: two more frames aimed at the same spot must not
        // swap in a new mesh.
        Assert.Same(combined, hologram.GetComponent<MeshFilter>().sharedMesh);

        Vector3 forward = hologram.forward;
        runner.Run("press q", "frames 1");
        // Q gives a quarter turn; the 88 to 92 range leaves room for the aim drifting between
        // frames.
        Assert.InRange(Vector3.Angle(forward, hologram.forward), 88, 92);
        forward = hologram.forward;
        runner.Run("axis Mouse ScrollWheel 1", "frames 5", "axis Mouse ScrollWheel 0");
        // Five frames of wheel input at 1 turn the hologram between 8 and 10 degrees in total, a
        // finer step than q.
        Assert.InRange(Vector3.Angle(forward, hologram.forward), 8, 10);

        // A building beside the view's line, under part of the hologram, blocks it.
        GameObject blocker = Object.Instantiate(SceneBuilder.StoragePrefab);
        // The blocker takes the hologram's rotation, so whether the two overlap depends only on
        // the sideways offset.
        blocker.transform.rotation = hologram.rotation;
        blocker.transform.position = hologram.position + 1.5f * player.cameraController.transform.right;
        runner.Run("frames 2", "click left", "frames 1");
        Assert.Equal(GlobalVariables.Instance.invalidHologramMaterial, Shown(player));
        Assert.Equal(0, Placed(SceneBuilder.StoragePrefab));
        // Lifting the blocker 20 units along the hologram's up ends the overlap without destroying
        // the blocker.
        blocker.transform.position += 20 * hologram.up;

        runner.Run("frames 2");
        // A stack with no size set is only used to name the item being counted.
        InventoryItem stone = new InventoryItem { rawItemData = SceneBuilder.Items["Stone"] };
        int stoneBefore = player.GetComponent<PlayerInventory>().CountTypeOfItem(stone);
        Quaternion rotation = hologram.rotation;
        runner.Run("click left", "frames 1");
        // Single fails if the click placed no storage or more than one.
        Building placed = Object.FindObjectsOfType<Building>().Single(building => building.structurePrefab == SceneBuilder.StoragePrefab);
        Assert.Equal(ground, placed.transform.parent);
        Assert.True(Quaternion.Angle(rotation, placed.transform.rotation) < 5);
        Assert.Equal(stoneBefore - 15, player.GetComponent<PlayerInventory>().CountTypeOfItem(stone));

        // Right-clicking the placed building moves player.gridOrigin onto its gridOriginLocator to
        // within a thousandth of a unit.
        runner.Run("click right");
        Assert.True(Vector3.Distance(placed.gridOriginLocator.transform.position, player.gridOrigin.position) < 0.001f);
    }

    [Fact]
    public void PlacementNeedsEveryIngredientInFull()
    {
        ScriptRunner runner = TestScene.Load("planet");
        // Blueprint 0 is the crafter; the checks below show it needs exactly 10 iron plates and 20
        // stone.
        PlayerManager player = Aiming(runner, 0);
        int before = Placed(SceneBuilder.CrafterPrefab);
        // The first fill is one stone short and the next is one plate short. Each must show the
        // insufficient-cost material and place nothing.
        Fill(player, 10, 19);
        runner.Run("frames 1", "click left", "frames 1");
        Assert.Equal(GlobalVariables.Instance.insufficientCostsHologramMaterial, Shown(player));
        Fill(player, 9, 20);
        runner.Run("frames 1", "click left", "frames 1");
        Assert.Equal(GlobalVariables.Instance.insufficientCostsHologramMaterial, Shown(player));
        Assert.Equal(before, Placed(SceneBuilder.CrafterPrefab));

        Fill(player, 10, 20);
        runner.Run("frames 1");
        Assert.Equal(GlobalVariables.Instance.validHologramMaterial, Shown(player));
        runner.Run("click left");
        Assert.Equal(before + 1, Placed(SceneBuilder.CrafterPrefab));
        // Every slot ends empty, so placing spent the whole 10 plates and 20 stone.
        Assert.True(player.GetComponent<PlayerInventory>().inventorySlots.All(slot => slot.item.rawItemData == null));
    }

    [Fact]
    public void HologramIsBlockedOnlyByOtherStructures()
    {
        ScriptRunner runner = TestScene.Load("planet");
        PlayerManager player = Landed(runner);
        // Works on a copy of the player's hologram and gives its collider the storage mesh, so it
        // has a real shape to test without touching the player's own.
        GameObject hologram = Object.Instantiate(player.constructionHologramObject);
        hologram.GetComponent<MeshCollider>().sharedMesh = SceneBuilder.StoragePrefab.GetComponent<MeshFilter>().sharedMesh;
        // Sunk into the ground ahead of the player, with another hologram's collider beside it.
        hologram.transform.position = player.transform.position + 3 * player.transform.forward - player.transform.up;
        hologram.SetActive(true);
        HologramCollisionDetector detector = hologram.GetComponent<HologramCollisionDetector>();
        // The copy carries the same detector. It is moved one unit to the right and its collider
        // enabled, so it overlaps the first hologram, yet validPlacement stays true.
        GameObject other = Object.Instantiate(hologram);
        other.transform.position += hologram.transform.right;
        other.GetComponent<MeshCollider>().enabled = true;
        runner.Run("frames 2");
        Assert.True(detector.validPlacement);

        GameObject storage = Object.Instantiate(SceneBuilder.StoragePrefab);
        storage.transform.rotation = hologram.transform.rotation;
        // At 1.9 units forward the storage overlaps the hologram and blocks it. At 2 units, set
        // below, the two only touch and placement is valid again.
        storage.transform.position = hologram.transform.position + 1.9f * hologram.transform.forward;
        runner.Run("frames 2");
        Assert.False(detector.validPlacement);
        // Standing against it is not meeting it.
        storage.transform.position = hologram.transform.position + 2 * hologram.transform.forward;
        runner.Run("frames 2");
        Assert.True(detector.validPlacement);
    }

    [Fact]
    public void BuildingMenuRowsTakeTheirTallestCellAndStackDown()
    {
        ScriptRunner runner = TestScene.Load("planet");
        PlayerManager player = TestScene.Find<PlayerManager>();
        BuildingMenu menu = player.buildingMenu;
        GameObject crafter = menu.avaliableBuildingPrefabs[0];
        GameObject storage = menu.avaliableBuildingPrefabs[1];
        // The two-line name makes the storage cell taller than a crafter cell.
        storage.GetComponent<HotbarTool>().toolName = "Storage\nSmall";
        // The asserts below expect four cells from these three entries: cells 0 and 1 share the
        // first row, and cell 2 starts the second row.
        menu.avaliableBuildingPrefabs = new System.Collections.Generic.List<GameObject> { crafter, storage, crafter };
        runner.Run("press z");

        RectTransform[] cells = menu.instantiatedBlueprintSelections.Select(cell => (RectTransform)cell.transform).ToArray();
        Assert.Equal(4, cells.Length);
        Assert.Equal(cells[0].anchoredPosition.y, cells[1].anchoredPosition.y);
        Assert.Equal(menu.cumulativeSlotOffset.x, cells[1].anchoredPosition.x - cells[0].anchoredPosition.x);
        // Cells 0 and 1 share one height, and it exceeds that of cell 2, so a row takes the height
        // of its tallest cell.
        Assert.Equal(cells[0].sizeDelta.y, cells[1].sizeDelta.y);
        Assert.True(cells[0].sizeDelta.y > cells[2].sizeDelta.y);
        // The second row's top is the first row's top, minus that row's height, plus
        // cumulativeSlotOffset.y. For example, top 0, height 120 and offset -10 give -130.
        Assert.Equal(cells[0].anchoredPosition.y - cells[0].sizeDelta.y + menu.cumulativeSlotOffset.y, cells[2].anchoredPosition.y);
        Assert.Equal(cells[0].anchoredPosition.x, cells[2].anchoredPosition.x);
    }
}
