/*
 * Drives the inventory, hotbar and UI code of the "planet" scene through a script runner that
 * feeds mouse, key, axis and frame commands, then checks slot contents and UI state. Mouse turns a
 * UI object's world position into the screen point the runner expects. Click and ClickOutside
 * build on it, and Aim turns the player's camera toward a scene object before the player interacts
 * with it. Stack, Data and Inventory build items, capped item data and inventories with no scene
 * at all, for tests that call the stack, add, remove and compare methods directly. Counts within
 * each scene test carry over from step to step, so reordering steps changes the expected numbers.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class InventoryTests
{
    /// <summary>
    /// Shifts a world point by the UI camera's offset and then by half the screen, so an object at
    /// the camera's x and y maps to the screen centre. InvariantCulture keeps a '.' decimal point,
    /// which the command parser reads.
    /// </summary>
    private static string Mouse(Vector3 world)
    {
        Vector3 camera = GlobalVariables.Instance.UIcamera2D.transform.position;
        return string.Format(CultureInfo.InvariantCulture, "mouse {0} {1}", world.x - camera.x + Screen.width / 2f, world.y - camera.y + Screen.height / 2f);
    }

    // Moves the mouse onto the UI object, lets the UI see it there for a frame, then clicks.
    private static void Click(ScriptRunner runner, GameObject target, string button = "left")
    {
        runner.Run(Mouse(target.transform.position), "frames 1", "click " + button);
    }

    /// <summary>
    /// Clicks a fixed screen point that the tests treat as off the panels. After a pickup, this
    /// click is what drops the held stack into the world.
    /// </summary>
    private static void ClickOutside(ScriptRunner runner)
    {
        runner.Run("mouse 960 300", "frames 1", "click left");
    }

    // Turns the view with the mouse axes until the camera looks at the target.
    private static void Aim(ScriptRunner runner, PlayerManager player, Transform target)
    {
        Transform camera = player.cameraController.transform;
        // Each pass measures the target's yaw and pitch in camera space and turns by at most one
        // axis unit per frame. It stops within 1 degree on both, or after 80 frames.
        for (int i = 0; i < 80; i++)
        {
            Vector3 local = camera.InverseTransformPoint(target.position);
            float yaw = Mathf.Atan2(local.x, local.z) * Mathf.Rad2Deg;
            // Pitch is positive when the target is below the camera, so Mouse Y is sent its
            // negative. For example, a yaw of 12 degrees gives 12 / 2.4 = 5, which is clamped to
            // 1.
            float pitch = Mathf.Atan2(-local.y, new Vector2(local.x, local.z).magnitude) * Mathf.Rad2Deg;
            if (Mathf.Abs(yaw) < 1 && Mathf.Abs(pitch) < 1)
            {
                break;
            }
            runner.Run(string.Format(CultureInfo.InvariantCulture, "axis Mouse X {0}", Mathf.Clamp(yaw / 2.4f, -1, 1)),
                string.Format(CultureInfo.InvariantCulture, "axis Mouse Y {0}", Mathf.Clamp(-pitch / 2.4f, -1, 1)), "frames 1");
        }
        // Zeroing both axes stops the view from drifting during the frames the following commands
        // run.
        runner.Run("axis Mouse X 0", "axis Mouse Y 0");
    }

    private static InventoryItem Stack(RawItemData data, int size)
    {
        return new InventoryItem { rawItemData = data, stackSize = size };
    }

    /// <summary>
    /// Creates bare item data where only the stack cap is set. Item data created separately by this
    /// helper compare as different kinds even when their caps match.
    /// </summary>
    private static RawItemData Data(int cap)
    {
        RawItemData data = ScriptableObject.CreateInstance<RawItemData>();
        data.stackSizeCap = cap;
        return data;
    }

    /// <summary>
    /// Adds the component to a new object and appends one slot per given item, in order. Passing a
    /// plain new InventoryItem gives an empty slot.
    /// </summary>
    private static T Inventory<T>(params InventoryItem[] items) where T : BaseInventory
    {
        T inventory = new GameObject("Inventory").AddComponent<T>();
        foreach (InventoryItem item in items)
        {
            inventory.inventorySlots.Add(new InventorySlot { item = item });
        }
        return inventory;
    }

    [Fact]
    public void HotbarKeysBuildTheToolAndAHeldBlueprintFillsAClickedSlot()
    {
        ScriptRunner runner = TestScene.Load("planet");
        // Key 2 selects hotbar index 1. The single tool built under the camera must be that
        // entry's tool, with its name shown and its crosshair spawned.
        runner.Run("frames 5", "press 2", "frames 1");
        PlayerManager player = TestScene.Find<PlayerManager>();
        HotbarTool tool = Assert.Single(player.cameraController.GetComponentsInChildren<HotbarTool>());
        Assert.Equal(player.hotbarTools[1].GetComponent<HotbarTool>().toolName, tool.toolName);
        Assert.Equal(tool.toolName, player.DEBUG_toolNameShower.text);
        Assert.Equal("Ring Crosshair(Clone)", Assert.Single(player.gameplayUIobject.GetComponentsInChildren<CrosshairManager>()).name);
        List<GameObject> slots = player.hotbarInventoryUI.instantiatedInventorySlots;
        // The selected slot wears the hover frame, while the others keep the default frame.
        Assert.Equal(slots[1].GetComponent<HotbarSlotUI>().hoverFrame, slots[1].transform.Find("Frame").GetComponent<Image>().sprite);
        Assert.Equal(slots[0].GetComponent<HotbarSlotUI>().defaultFrame, slots[0].transform.Find("Frame").GetComponent<Image>().sprite);

        // The building menu's click would hold a blueprint tool; a click on a hotbar slot puts it there.
        runner.Run("press tab");
        // Under the cursor, a slot that is not the selected one shows its hover background.
        HotbarSlotUI hovered = slots[3].GetComponent<HotbarSlotUI>();
        runner.Run(Mouse(hovered.transform.position), "frames 1");
        Assert.Equal(hovered.hoverBG, hovered.itemBG.GetComponent<Image>().sprite);
        player.heldHotbarTool = player.hotbarTools[0];
        // Clicking slot 2 while holding entry 0 copies that entry into index 2 and clears the
        // hand. Pressing 3 later then shows entry 0's tool name.
        Click(runner, slots[2]);
        Assert.Equal(player.hotbarTools[0], player.hotbarTools[2]);
        Assert.Null(player.heldHotbarTool);
        runner.Run("press tab", "press 3", "frames 1");
        Assert.Equal(player.hotbarTools[0].GetComponent<HotbarTool>().toolName, player.DEBUG_toolNameShower.text);
    }

    [Fact]
    public void InventoryScreenMovesStacksBetweenSlotsAndTheBagInView()
    {
        ScriptRunner runner = TestScene.Load("planet");
        runner.Run("frames 60");
        PlayerManager player = TestScene.Find<PlayerManager>();
        PlayerInventory inventory = player.GetComponent<PlayerInventory>();
        DroppedInventory bag = TestScene.Find<DroppedInventory>();
        InventoryItem stone = Stack(SceneBuilder.Items["Stone"], 1);
        InventoryItem plate = Stack(SceneBuilder.Items["Iron Plate"], 1);
        Aim(runner, player, bag.transform);
        runner.Run("press tab");
        // Opening the screen while aimed at the bag locks player input and links the second panel
        // to that bag.
        Assert.True(player.inputsLocked);
        InventoryUI mine = player.structuralInventoryUI_player;
        InventoryUI other = player.structuralInventoryUI_other;
        Assert.True(other.gameObject.activeInHierarchy);
        Assert.Equal(bag, other.linkedInventory);
        List<InventorySlot> slots = inventory.inventorySlots;

        Click(runner, mine.instantiatedInventorySlots[0]);
        // A left click on slot 0 lifts its whole stack of 30 into the hand and leaves the slot
        // empty.
        Assert.Equal(30, player.heldSlot.item.stackSize);
        Assert.Equal("30", player.slot.stackCounter.text);
        Assert.Null(slots[0].item.rawItemData);
        Click(runner, mine.instantiatedInventorySlots[4]);
        // The 30 held plus slot 4's contents make 75. The slot keeps 50 and the hand keeps the
        // other 25.
        Assert.Equal(50, slots[4].item.stackSize);
        Assert.Equal(25, player.heldSlot.item.stackSize);
        // Clicking a slot that holds another item swaps it with the hand. The hand now has a plate
        // stack, and the 25 stones sit in slot 1.
        Click(runner, mine.instantiatedInventorySlots[1]);
        Assert.Equal(plate.rawItemData, player.heldSlot.item.rawItemData);
        Assert.Equal(25, slots[1].item.stackSize);
        Click(runner, mine.instantiatedInventorySlots[5]);
        Assert.Null(player.heldSlot.item.rawItemData);
        Assert.Equal(12, slots[5].item.stackSize);

        Click(runner, mine.instantiatedInventorySlots[4], "right");
        // A right click with an empty hand takes one item from slot 4's 50.
        Assert.Equal(1, player.heldSlot.item.stackSize);
        runner.Run("hold left ctrl");
        Click(runner, mine.instantiatedInventorySlots[4], "right");
        runner.Run("release left ctrl");
        // With ctrl held, a right click takes half of the 49 remaining, rounded up. That is 25, so
        // the hand goes from 1 to 26 and the slot keeps 24.
        Assert.Equal(26, player.heldSlot.item.stackSize);
        Assert.Equal(24, slots[4].item.stackSize);
        // The held-item display follows the mouse, which is still over slot 4.
        Assert.True(Vector2.Distance(mine.instantiatedInventorySlots[4].transform.position, player.itemHolderUI.transform.position) < 0.01f);
        // A split into a hand that holds only part of the half takes what fits, and a full hand takes nothing.
        runner.Run("hold left ctrl");
        Click(runner, mine.instantiatedInventorySlots[1], "right");
        Click(runner, mine.instantiatedInventorySlots[4], "right");
        // From slot 1's 25, the hand takes 13 and reaches 39. From slot 4's 24, only 11 fit, which
        // fills the hand to 50 and leaves 13.
        Assert.Equal(new[] { 50, 12, 13 }, new[] { player.heldSlot.item.stackSize, slots[1].item.stackSize, slots[4].item.stackSize });
        Click(runner, mine.instantiatedInventorySlots[4], "right");
        runner.Run("release left ctrl");
        Assert.Equal(new[] { 50, 13 }, new[] { player.heldSlot.item.stackSize, slots[4].item.stackSize });
        Click(runner, mine.instantiatedInventorySlots[4]);
        // Setting slot 4 back to 50 and returning the other 13 to slot 1 restores the stone layout
        // for the later checks.
        Click(runner, mine.instantiatedInventorySlots[1]);
        Assert.Equal(50, slots[4].item.stackSize);

        runner.Run("hold left shift");
        // A shift-click on the bag's first slot moves that stack across into the player's
        // inventory.
        Click(runner, other.instantiatedInventorySlots[0]);
        runner.Run("release left shift");
        Assert.Equal(85, inventory.CountTypeOfItem(stone));
        runner.Run("press f");
        Assert.Equal(17, inventory.CountTypeOfItem(plate));
        runner.Run("hold left shift");
        // Shift-clicking the player's slot 2 sends one Power Cell to the bag. The bag must then
        // have three slots.
        Click(runner, mine.instantiatedInventorySlots[2]);
        runner.Run("release left shift");
        Assert.Equal(1, bag.CountTypeOfItem(Stack(SceneBuilder.Items["Power Cell"], 1)));
        Assert.Equal(3, bag.inventorySlots.Count);

        // Closing lets the bag drop its empty slots but one.
        runner.Run("press tab", "frames 1");
        Assert.False(player.inputsLocked);
        Assert.Equal(2, bag.inventorySlots.Count);

        // An inversible inventory gets the inversion button, and a click on it inverts its usage.
        bag.inversible = true;
        runner.Run("press tab");
        Click(runner, other.inversionButton);
        Assert.True(bag.invertedUsage);
        Assert.Equal(other.invertedEncapsulatingBG, other.backgroundAttachment.GetComponent<Image>().sprite);

        // Shift+right click sends one across, past an empty slot kept for another item.
        InventorySlot reserved = bag.inventorySlots.First(slot => slot.item.rawItemData == null);
        // The empty slot now accepts only plates, so the stone sent across has to find a slot
        // holding stone.
        reserved.specificItemData = plate.rawItemData;
        int bagStone = bag.CountTypeOfItem(stone);
        runner.Run("hold left shift");
        Click(runner, mine.instantiatedInventorySlots[4], "right");
        runner.Run("release left shift");
        Assert.Null(reserved.item.rawItemData);
        Assert.Equal(bagStone + 1, bag.CountTypeOfItem(stone));
    }

    [Fact]
    public void ItemsArePickedUpWhenTheyFitAndDroppedAsObjectsOrBags()
    {
        ScriptRunner runner = TestScene.Load("planet");
        runner.Run("frames 60");
        PlayerManager player = TestScene.Find<PlayerManager>();
        PlayerInventory inventory = player.GetComponent<PlayerInventory>();
        RawItemData cell = SceneBuilder.Items["Power Cell"];
        RealItemObject stone = Object.FindObjectsOfType<RealItemObject>().Single(item => item.name == "Stone");
        Aim(runner, player, stone.transform);

        // Held over a stack of 3 with room for only one, the rest stays on the ground.
        List<InventorySlot> start = inventory.inventorySlots;
        RawItemData stoneData = stone.internalSlot.item.rawItemData;
        stone.internalSlot.item.stackSize = 3;
        // Filling every slot with a Power Cell and giving slot 0 one stone short of the cap leaves
        // room for exactly one stone.
        inventory.inventorySlots = start.Select(slot => new InventorySlot { item = Stack(cell, 1) }).ToList();
        inventory.inventorySlots[0].item = Stack(stoneData, stoneData.stackSizeCap - 1);
        runner.Run("hold e", "frames 2");
        // Unity's bool conversion of a component is false once it is destroyed. Here it proves the
        // object survives with the two stones that did not fit.
        Assert.True(stone);
        Assert.Equal(2, stone.internalSlot.item.stackSize);
        inventory.inventorySlots = start;
        runner.Run("frames 2", "release e");
        // With the full slots restored, the rest of the stack is taken and the ground object is
        // destroyed.
        Assert.False(stone);
        Assert.Equal(32, inventory.inventorySlots[0].item.stackSize);

        runner.Run("press tab");
        // Uses whichever player panel the open screen shows.
        InventoryUI mine = player.personalInventoryUI.gameObject.activeSelf ? player.personalInventoryUI : player.structuralInventoryUI_player;
        // With no other panel open, shift+right click leaves the slot as it is.
        Assert.DoesNotContain("Exception", runner.Logged(Mouse(mine.instantiatedInventorySlots[0].transform.position), "frames 1", "hold left shift", "click right", "release left shift"));
        Assert.Equal(32, inventory.inventorySlots[0].item.stackSize);
        Click(runner, mine.instantiatedInventorySlots[2]);
        ClickOutside(runner);
        RealItemObject dropped = Object.FindObjectsOfType<RealItemObject>().Single(item => item.name == "Power Cell(Clone)");
        Assert.Equal(cell, dropped.internalSlot.item.rawItemData);
        Assert.Equal(1, dropped.internalSlot.item.stackSize);
        // The dropped object must be thrown forward: its velocity along the camera's forward
        // direction exceeds 1.
        Assert.True(Vector3.Dot(dropped.GetComponent<Rigidbody>().velocity, player.cameraController.transform.forward) > 1);

        DroppedInventory bag = Assert.Single(Object.FindObjectsOfType<DroppedInventory>());
        // A stack dropped near an existing bag joins it rather than spawning a new one, so the bag
        // count stays at one.
        Click(runner, mine.instantiatedInventorySlots[0]);
        ClickOutside(runner);
        Assert.Equal(42, bag.CountTypeOfItem(Stack(SceneBuilder.Items["Stone"], 1)));
        Assert.Single(Object.FindObjectsOfType<DroppedInventory>());

        Object.Destroy(bag.gameObject);
        // With no bag left, dropping the 12 plates creates a fresh bag and empties the hand.
        Click(runner, mine.instantiatedInventorySlots[1]);
        ClickOutside(runner);
        DroppedInventory newBag = Assert.Single(Object.FindObjectsOfType<DroppedInventory>());
        Assert.Equal(12, newBag.CountTypeOfItem(Stack(SceneBuilder.Items["Iron Plate"], 1)));
        Assert.Null(player.heldSlot.item.rawItemData);

        // Emptied onto the floor, an inventory drops one item as an object holding it, a stack as a bag, and passes
        // over its empty slot.
        BaseInventory box = Inventory<BaseInventory>(Stack(cell, 1), new InventoryItem(), Stack(stoneData, 5));
        // The box is placed high so that what it drops does not land on the earlier drops.
        box.transform.position = new Vector3(0, 80, 0);
        box.EmptyInventoryOntoFloor();
        // The existing drop is excluded, so only the Power Cell object created by the box is
        // checked.
        Assert.Equal(1, Object.FindObjectsOfType<RealItemObject>().Single(item => item.name == "Power Cell(Clone)" && item != dropped).internalSlot.item.stackSize);
        Assert.Equal(5, Object.FindObjectsOfType<DroppedInventory>().Single(found => found != newBag).CountTypeOfItem(Stack(stoneData, 1)));
        Assert.All(box.inventorySlots, slot => Assert.Null(slot.item.rawItemData));
    }

    [Fact]
    public void RecipeListExpandsScrollsByDragAndWheelAndTheHeldItemFollowsTheMouse()
    {
        ScriptRunner runner = TestScene.Load("planet");
        runner.Run("frames 60");
        PlayerManager player = TestScene.Find<PlayerManager>();
        Aim(runner, player, TestScene.Find<DroppedInventory>().transform);
        runner.Run("press tab");
        InventoryUI other = player.structuralInventoryUI_other;
        RecipeMenu menu = (RecipeMenu)other.recipeSelectionUI;
        // The arrow toggles the recipe menu. The first click opens it and the second, later on,
        // closes it.
        Click(runner, other.recipeSelectionArrow.gameObject);
        Assert.True(menu.gameObject.activeSelf);

        CustomScrollbar bar = menu.linkedScrollbars[0];
        Vector3 handle = bar.transform.position;
        float top = bar.transform.localPosition.y;
        // Presses the scrollbar handle, drags it 100 screen units down over two frames, and
        // releases it.
        runner.Run(Mouse(handle), "frames 1", "hold left", "frames 1", Mouse(handle + new Vector3(0, -100, 0)), "frames 2", "release left");
        float dragged = menu.scrollPercent;
        Assert.True(dragged > 0.2f);
        // The handle's local y ends 50 below where it started, and the list background sits at the
        // point between topValue and bottomValue given by the new scroll percent.
        Assert.Equal(top - 50, bar.transform.localPosition.y, 2);
        Assert.Equal(Mathf.Lerp(menu.topValue, menu.bottomValue, dragged), menu.scrollBackgroundAttachment.GetComponent<RectTransform>().anchoredPosition.y, 2);

        runner.Run(Mouse(menu.backgroundAttachment.transform.position), "frames 1", "axis Mouse ScrollWheel 1", "frames 1", "axis Mouse ScrollWheel 0");
        // One wheel step up over the menu lowers the percent by exactly scrollSpeed, and the
        // handle moves back up.
        Assert.Equal(dragged - menu.scrollSpeed, menu.scrollPercent, 3);
        Assert.True(bar.transform.localPosition.y > top - 50);

        Click(runner, other.recipeSelectionArrow.gameObject);
        Assert.False(menu.gameObject.activeSelf);
        runner.Run("mouse 100 200", "frames 1");
        // Once the menu is closed, the held-item display's x and y equal the screen point minus
        // half the screen size.
        Assert.Equal(new Vector2(100 - Screen.width / 2f, 200 - Screen.height / 2f), (Vector2)player.itemHolderUI.transform.position);
    }

    [Fact]
    public void SmallUIScriptsWorkFromTheirCalls()
    {
        ScriptRunner runner = TestScene.Load("planet");
        runner.Run("frames 1");
        UIpopupButton button = TestScene.Find<UIpopupButton>();
        GameObject options = button.UItoActivate;
        // A click 30 units to the right of the button is off it, so the options stay closed.
        runner.Run(Mouse(button.transform.position + new Vector3(30, 0, 0)), "click left");
        Assert.False(options.activeSelf);
        Click(runner, button.gameObject);
        Assert.True(options.activeSelf);
        // Opening moves the button to the last sibling and the options just before it, so both
        // draw on top of the rest.
        Assert.Equal(button.transform.parent.childCount - 1, button.transform.GetSiblingIndex());
        Assert.Equal(button.transform.parent.childCount - 2, options.transform.GetSiblingIndex());

        // Held at 34.6% along the slider, from its left edge.
        Transform slider = options.GetComponentInChildren<Slider>().transform;
        runner.Run(Mouse(slider.position + new Vector3(-0.154f * 160, 0, 0)), "hold left", "frames 1", "release left");
        DropdownSample sample = options.GetComponentInChildren<DropdownSample>();
        TextMeshProUGUI shown = sample.GetComponentInChildren<TextMeshProUGUI>();
        TMP_Dropdown[] dropdowns = sample.GetComponentsInChildren<TMP_Dropdown>();
        // With neither dropdown set, the button reports an error. After setting values 2 and 1, it
        // lists them.
        sample.OnButtonClick();
        Assert.Equal("Error: Please make a selection", shown.text);
        dropdowns[0].value = 2;
        dropdowns[1].value = 1;
        sample.OnButtonClick();
        Assert.Equal("Selected values:\n2 - 1", shown.text);
        runner.Run("frames 1");
        Assert.Equal("3.5", options.GetComponentInChildren<SliderLooker>().GetComponent<TextMeshProUGUI>().text);
        Click(runner, button.gameObject);
        Assert.False(options.activeSelf);

        TMP_DigitValidator validator = ScriptableObject.CreateInstance<TMP_DigitValidator>();
        string typed = "12";
        int caret = 2;
        // A digit is appended and the caret advances. A letter is refused with '\0' and leaves
        // text and caret unchanged, so the end state is "123" with the caret at 3.
        Assert.Equal('3', validator.Validate(ref typed, ref caret, '3'));
        Assert.Equal('\0', validator.Validate(ref typed, ref caret, 'x'));
        Assert.Equal(("123", 3), (typed, caret));

        PlayerManager player = TestScene.Find<PlayerManager>();
        UIModelConverter converter = player.slot.itemBG.GetComponent<UIModelConverter>();
        // Only the two slots that hold items get a model. The empty middle slot is skipped, and
        // each model is parented to the converter at its own position.
        converter.CreateItemsAtDisplay3D(new List<InventorySlot>
        {
            new InventorySlot { item = Stack(SceneBuilder.Items["Stone"], 3) },
            new InventorySlot { item = new InventoryItem() },
            new InventorySlot { item = Stack(SceneBuilder.Items["Iron Plate"], 1) },
        });
        Assert.Equal(2, converter.itemModels.Count);
        Assert.All(converter.itemModels, model => Assert.Equal(converter.transform, model.transform.parent));
        Assert.NotEqual(converter.itemModels[0].transform.localPosition, converter.itemModels[1].transform.localPosition);
        converter.ConvertModel();
        Camera camera = GlobalVariables.Instance.UIcamera3D;
        RectTransform display = converter.display2D.GetComponent<RectTransform>();
        // After conversion, the 2D display's width matches the 3D UI camera's orthographic size
        // and its x and y match the camera's. Its texture width matches the camera's target.
        Assert.Equal(display.sizeDelta.x, camera.orthographicSize);
        Assert.Equal((Vector2)display.position, (Vector2)camera.transform.position);
        Assert.Equal(camera.targetTexture.width, converter.display2D.texture.width);
        // With its models among its siblings, a slot's render switches the siblings' layer and back.
        UIModelConverter slotConverter = player.hotbarInventoryUI.instantiatedInventorySlots[0].GetComponent<InventorySlotUI>().itemBG.GetComponent<UIModelConverter>();
        // modelsInSiblings is non-public, so the test sets it through reflection to make the
        // converter treat its siblings as models.
        typeof(UIModelConverter).GetField("modelsInSiblings", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(slotConverter, true);
        slotConverter.ConvertModel();
        Transform[] siblings = slotConverter.transform.parent.GetComponentsInChildren<Transform>().Where(t => t != slotConverter.display2D.transform && t != slotConverter.transform).ToArray();
        Assert.NotEmpty(siblings);
        Assert.DoesNotContain(siblings, t => t.gameObject.layer == SceneBuilder.LayerUI);

        runner.Run("frames 2");
        Transform view = TestScene.Find<UIModelRenderer>().transform;
        // The renderer sits at the camera's x and y at depth -100. Its size is half the screen at
        // a scale of 2, so it spans the full screen.
        Assert.Equal(new Vector3(camera.transform.position.x, camera.transform.position.y, -100), view.position);
        Assert.Equal(new Vector2(Screen.width, Screen.height) / 2, ((RectTransform)view).sizeDelta);
        Assert.Equal(2, view.lossyScale.x);
    }

    [Fact]
    public void AddAndRemoveKeepCapsSlotLocksAndSingleStacksAndReturnWhatIsLeft()
    {
        RawItemData ore = Data(5);
        RawItemData cell = Data(1);
        BaseInventory inventory = Inventory<BaseInventory>(new InventoryItem(), new InventoryItem(), new InventoryItem());
        inventory.inventorySlots[0].specificItemData = cell;
        InventoryItem seven = Stack(ore, 7);
        // Ore has a cap of 5 and cell a cap of 1. The return value is what did not fit, and the
        // passed item keeps its size of 7.
        Assert.Equal(0, inventory.AddItem(seven));
        Assert.Equal(7, seven.stackSize);
        // Slot 0 is set aside for cell, so the 7 ore become 5 and 2 in the next slots. An empty
        // slot reads -1.
        Assert.Equal(new[] { -1, 5, 2 }, inventory.inventorySlots.Select(slot => slot.item.stackSize));
        // Only 3 more fit on the 2, so 4 of the second 7 come back.
        Assert.Equal(4, inventory.AddItem(seven));
        Assert.Equal(0, inventory.AddItem(Stack(cell, 1)));
        Assert.Equal(cell, inventory.inventorySlots[0].item.rawItemData);
        // The reserved slot takes the first cell. A second cell has no room, and 1 is returned.
        Assert.Equal(1, inventory.AddItem(Stack(cell, 1)));

        Assert.Equal(0, inventory.RemoveItem(Stack(ore, 6)));
        // Removing 6 from two stacks of 5 empties the last slot and leaves 4 in the first.
        Assert.Equal(new[] { 4, -1 }, inventory.inventorySlots.Skip(1).Select(slot => slot.item.stackSize));
        // Asking for 10 with only 4 present reports 6 as missing.
        Assert.Equal(6, inventory.RemoveItem(Stack(ore, 10)));

        BaseInventory single = Inventory<BaseInventory>(new InventoryItem(), new InventoryItem());
        single.singleStacker = true;
        single.inventorySlots[0].specificItemData = cell;
        // A single stacker puts all 7 ore into slot 0 as one stack, over the cap of 5 and despite
        // the slot being set aside for cell.
        Assert.Equal(0, single.AddItem(Stack(ore, 7)));
        Assert.Equal(7, single.inventorySlots[0].item.stackSize);
    }

    [Fact]
    public void FlexibleInventoryGrowsKeepsOneEmptySlotAndSimplifies()
    {
        RawItemData ore = Data(5);
        RawItemData cell = Data(1);
        FlexibleInventory inventory = Inventory<FlexibleInventory>();
        Assert.Equal(0, inventory.AddItem(Stack(ore, 7)));
        Assert.Equal(0, inventory.AddItem(Stack(cell, 2)));
        // The inventory grows to fit 5 and 2 ore and 1 and 1 cell, then keeps one trailing empty
        // slot.
        Assert.Equal(new[] { 5, 2, 1, 1, -1 }, inventory.inventorySlots.Select(slot => slot.item.stackSize));

        FlexibleInventory single = Inventory<FlexibleInventory>(new InventoryItem());
        single.singleStacker = true;
        Assert.Equal(0, single.AddItem(Stack(cell, 1)));
        // The single stacker holds one cell stack. Adding 2 more returns both and the slot count
        // stays at two.
        Assert.Equal(2, single.AddItem(Stack(cell, 2)));
        Assert.Equal(2, single.inventorySlots.Count);

        inventory.inventorySlots[0].item.stackSize = 0;
        inventory.inventorySlots[2].item.stackSize = 0;
        inventory.SimplifySlots();
        // SimplifySlots drops the two stacks set to zero and keeps the trailing empty slot.
        Assert.Equal(new[] { 2, 1, -1 }, inventory.inventorySlots.Select(slot => slot.item.stackSize));

        FlexibleInventory bag = Inventory<FlexibleInventory>(new InventoryItem());
        SceneBuilder.Set(bag, "destroyWhenEmpty", true);
        bag.SimplifySlots();
        // Unity destroys objects at the end of a frame, so the bag only reads as gone after a
        // step.
        EngineHost.Step();
        Assert.False(bag);
    }

    [Fact]
    public void StacksStayUnderTheirCapAndEmptyAtZero()
    {
        RawItemData ore = Data(5);
        InventoryItem stack = Stack(ore, 3);
        // Adding 4 to 3 with a cap of 5 fills the stack and returns the 2 that overflow.
        Assert.Equal(2, stack.AddToStack(4));
        Assert.Equal(5, stack.stackSize);
        // With the second argument true, a stack of 1 reports 2 for an add of 2.
        Assert.Equal(2, Stack(ore, 1).AddToStack(2, true));
        // An empty stack that holds item data counts up from zero.
        InventoryItem empty = new InventoryItem { rawItemData = ore };
        Assert.Equal(0, empty.AddToStack(3));
        Assert.Equal((ore, 3), (empty.rawItemData, empty.stackSize));
        // Subtracting more than the stack holds fails and changes nothing. Subtracting all of it
        // clears the item data and resets the size to -1.
        Assert.False(stack.SubtractFromStack(6));
        Assert.Equal(5, stack.stackSize);
        Assert.True(stack.SubtractFromStack(5));
        Assert.Null(stack.rawItemData);
        Assert.Equal(-1, stack.stackSize);
        // CheckSpace is true only while the stack is below its cap.
        Assert.True(new InventorySlot { item = Stack(ore, 4) }.CheckSpace());
        Assert.False(new InventorySlot { item = Stack(ore, 5) }.CheckSpace());
    }

    [Fact]
    public void ItemsCompareByDataKindAndWeaponStateAndDuplicateAsTheirKind()
    {
        RawItemData ore = Data(5);
        Assert.True(GlobalVariables.CompareItems(Stack(ore, 1), Stack(ore, 4)));
        // Without the third argument only the item kind matters. With it true, the stack sizes
        // must match as well.
        Assert.False(GlobalVariables.CompareItems(Stack(ore, 1), Stack(ore, 4), true));
        Assert.False(GlobalVariables.CompareItems(Stack(ore, 1), Stack(Data(5), 1)));
        // A tool built on the same data is a different kind. Null matches only null.
        Assert.False(GlobalVariables.CompareItems(Stack(ore, 1), new InventoryTool { rawItemData = ore, stackSize = 1 }));
        Assert.False(GlobalVariables.CompareItems(Stack(ore, 1), null));
        Assert.True(GlobalVariables.CompareItems(null, null));
        InventoryWeapon loaded = new InventoryWeapon { rawItemData = ore, stackSize = 1, clipSize = 5 };
        // Weapons with different clip sizes do not match.
        Assert.False(GlobalVariables.CompareItems(loaded, new InventoryWeapon { rawItemData = ore, stackSize = 1, clipSize = 2 }));

        // The duplicate is a new weapon instance that matches the original under the strict
        // compare. A second argument sets the copy's stack size, and null duplicates to null.
        InventoryWeapon copy = Assert.IsType<InventoryWeapon>(GlobalVariables.DuplicateItemData(loaded));
        Assert.NotSame(loaded, copy);
        Assert.True(GlobalVariables.CompareItems(loaded, copy, true));
        Assert.Equal(3, GlobalVariables.DuplicateItemData(Stack(ore, 4), 3).stackSize);
        Assert.Null(GlobalVariables.DuplicateItemData(null));
    }

    [Fact]
    public void InventoryGridLaysOutRowsAndSizesItsBackground()
    {
        ScriptRunner runner = TestScene.Load("planet");
        runner.Run("frames 1");
        InventoryUI ui = TestScene.Find<PlayerManager>().personalInventoryUI;
        BaseInventory inventory = Inventory<BaseInventory>();
        ui.linkedInventory = inventory;
        // Each case pairs a slot count with the row lengths the grid must produce. For example, 10
        // slots lay out as rows of 4, 3 and 3.
        foreach ((int count, int[] rows) in new[] { (10, new[] { 4, 3, 3 }), (9, new[] { 3, 3, 3 }), (2, new[] { 2 }), (24, new[] { 6, 6, 6, 6 }) })
        {
            inventory.inventorySlots = Enumerable.Range(0, count).Select(i => new InventorySlot { item = new InventoryItem() }).ToList();
            ui.UpdateVisuals();
            Assert.Equal(count, ui.instantiatedInventorySlots.Count);
            int index = 0;
            for (int row = 0; row < rows.Length; row++)
            {
                for (int column = 0; column < rows[row]; column++, index++)
                {
                    // A slot's position is the constant offset plus one step per column and one
                    // step per row.
                    Vector2 expected = ui.constantSlotOffset + new Vector2(column * ui.cumulativeSlotOffset.x, row * ui.cumulativeSlotOffset.y);
                    Assert.Equal(expected, ui.instantiatedInventorySlots[index].GetComponent<RectTransform>().anchoredPosition);
                }
            }
            // The background spans the widest row and the row count, plus the border on each side.
            // The row step is negated because rows run downward.
            Vector2 size = 2 * ui.radialBackgroundBorderOffset + new Vector2(rows.Max() * ui.cumulativeSlotOffset.x, rows.Length * -ui.cumulativeSlotOffset.y);
            Assert.Equal(size, ui.backgroundAttachment.GetComponent<RectTransform>().sizeDelta);
        }
    }

    [Fact]
    public void CursorDetectionSpansTwiceTheSizeFromThePivot()
    {
        TestScene.Load("planet");
        RectTransform rect = (RectTransform)new GameObject("Rect", typeof(RectTransform)).transform;
        rect.position = new Vector3(100, 50, 0);
        rect.sizeDelta = new Vector2(10, 20);
        bool Over(float x, float y, bool invertVertical = false)
        {
            // Shifts a centred coordinate to screen space by half the screen, matching Mouse.
            Input.mousePosition = new Vector3(x + Screen.width / 2f, y + Screen.height / 2f, 0);
            return GlobalVariables.DetectCursor(rect, false, invertVertical);
        }
        // With a centred pivot, the area reaches a full size width from the centre in each
        // direction: up to 10 across and 20 up or down from (100, 50).
        Assert.True(Over(109, 69));
        Assert.False(Over(111, 50));
        Assert.False(Over(100, 71));
        rect.pivot = new Vector2(0, 0.5f);
        // With the pivot on the left edge, the area runs rightward from x 100 to 120. With it on
        // the right edge, the area runs leftward from 80 to 100.
        Assert.True(Over(119, 50));
        Assert.False(Over(99, 50));
        rect.pivot = new Vector2(1, 0.5f);
        Assert.True(Over(81, 50));
        Assert.False(Over(101, 50));
        rect.pivot = new Vector2(0.5f, 0);
        // With the pivot on the bottom edge, a point above it is outside. Inverting the vertical
        // direction makes points above count and points below fall outside.
        Assert.False(Over(100, 60));
        Assert.True(Over(100, 60, true));
        Assert.False(Over(100, 40, true));
    }
}
