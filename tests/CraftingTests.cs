/*
 * Drives the planet scene's CraftingManager and its recipe UI. Crafter steps two frames so the
 * crafter has set up its slots. Hold then stops the crafter itself, leaving only its
 * MechanicalSlotMovement to act, so the tests can watch the mechanical slot carry stacks between
 * dumpInventory, ingredientInventory and productInventory. Point and Click map a UI transform
 * through the 2D UI camera to screen pixels, and Aim turns the view with Mouse X until the target
 * is straight ahead. Stack and Count build and count item stacks by name.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using TMPro;
using UnityEngine;
using Xunit;

public class CraftingTests
{
    private static InventoryItem Stack(string item, int size)
    {
        return new InventoryItem { rawItemData = SceneBuilder.Items[item], stackSize = size };
    }

    private static int Count(BaseInventory inventory, string item)
    {
        // A stack of one only names the item type; CountTypeOfItem returns the total of that item
        // in the inventory.
        return inventory.CountTypeOfItem(Stack(item, 1));
    }

    // The scene's crafter after its Start, with its slots built for the starting recipe (4 stone to a plate).
    private static CraftingManager Crafter(ScriptRunner runner)
    {
        runner.Run("frames 2");
        return TestScene.Find<CraftingManager>();
    }

    // Keeps the crafter from crafting: the tick starts nothing while a craft runs, and the progress stays.
    private static void Hold(CraftingManager crafter)
    {
        // The tests treat -1 as no craft running; disabling the component stops its own updates,
        // while the separate mechanical slot component keeps working.
        crafter.craftingProgress = 0;
        crafter.enabled = false;
    }

    // Puts the mouse on the UI object (dy pixels lower) and lets the UI see it there for a frame.
    private static void Point(ScriptRunner runner, Transform target, float dy = 0)
    {
        Vector3 camera = GlobalVariables.Instance.UIcamera2D.transform.position;
        // The target's world position is taken relative to the UI camera and shifted by half the
        // screen to give a pixel. dy is subtracted, so a positive dy points lower. The invariant
        // culture keeps the decimal point.
        runner.Run(string.Format(CultureInfo.InvariantCulture, "mouse {0} {1}", target.position.x - camera.x + Screen.width / 2f, target.position.y + dy - camera.y + Screen.height / 2f), "frames 1");
    }

    private static void Click(ScriptRunner runner, Transform target, float dy = 0)
    {
        Point(runner, target, dy);
        // Point has already spent a frame with the mouse over the target, so the click lands on an
        // element the UI knows is hovered.
        runner.Run("click left");
    }

    private static void Aim(ScriptRunner runner, Transform camera, Transform target)
    {
        // Capped at 80 frames so the loop ends even if the target is never faced. Only yaw is
        // corrected; the pitch is left as it is.
        for (int i = 0; i < 80; i++)
        {
            Vector3 local = camera.InverseTransformPoint(target.position);
            // Atan2 of the target's local x against z gives its horizontal bearing: 0 straight
            // ahead, positive to the right. For example, local (1, 0, 1) gives 45.
            float yaw = Mathf.Atan2(local.x, local.z) * Mathf.Rad2Deg;
            if (Mathf.Abs(yaw) < 1)
            {
                break;
            }
            // Dividing by 2.4 and clamping to ±1 slows the turn as the target nears the centre: at
            // 45 degrees the axis is clamped to 1, and at 1.2 degrees it is 0.5.
            runner.Run(string.Format(CultureInfo.InvariantCulture, "axis Mouse X {0}", Mathf.Clamp(yaw / 2.4f, -1, 1)), "frames 1");
        }
        // The axis value persists between runs, so it is cleared or the view would keep turning.
        runner.Run("axis Mouse X 0");
    }

    [Fact]
    public void TheCrafterNearTheStartCraftsWhatThePlayerPutsInAndTheRecipeMenuSwitchesRecipes()
    {
        ScriptRunner runner = TestScene.Load("planet");
        runner.Run("frames 150");
        PlayerManager player = TestScene.Find<PlayerManager>();
        CraftingManager crafter = TestScene.Find<CraftingManager>();
        InventoryUI panel = player.structuralInventoryUI_other;
        Aim(runner, player.cameraController.transform, crafter.transform);
        // Pressing tab while facing the crafter links the other inventory panel to the crafter's
        // dumpInventory.
        runner.Run("press tab", "frames 2");
        Assert.Same(crafter.dumpInventory, panel.linkedInventory);

        Click(runner, panel.recipeSelectionArrow.transform);
        RecipeMenu menu = panel.recipeSelectionUI;
        Assert.True(menu.gameObject.activeInHierarchy);
        Assert.Equal(new[] { "Plate Press", "Cell Assembly" }, menu.instantiatedRecipeSelections.Select(cell => cell.GetComponent<RecipeSelectionUI>().titleText.text));
        IngredientPreviewUI stoneForPlates = menu.instantiatedRecipeSelections[0].GetComponent<RecipeSelectionUI>().ingredientDisplay.GetComponent<IngredientPreviewUI>();
        // The first ingredient of the plate recipe reads the player's 75 stone over its cost of 4.
        Assert.Equal("75\n4", stoneForPlates.instantiatedSlots[0].stackCounter.text);

        float listY = menu.scrollBackgroundAttachment.transform.position.y;
        Point(runner, menu.backgroundAttachment.transform);
        runner.Run("axis Mouse ScrollWheel -1", "frames 1", "axis Mouse ScrollWheel 0");
        // One notch moves the list a quarter of the way, compared to three decimals, and the list
        // moves up on screen.
        Assert.Equal(0.25f, menu.scrollPercent, 3);
        Assert.True(menu.scrollBackgroundAttachment.transform.position.y > listY);

        // The click goes 20 units below the cell's position and selects the second recipe.
        Click(runner, menu.instantiatedRecipeSelections[1].transform, -20);
        Assert.Same(SceneBuilder.Recipes[1], crafter.currentRecipe);
        // Switching to Cell Assembly rebuilds the ingredient UI as two slots and sets the product
        // slot to accept only Power Cell. The panel's product slot UI refers to the crafter's own
        // slot object.
        Assert.Equal(2, panel.craftingIngredientUI.instantiatedInventorySlots.Count);
        Assert.Equal(SceneBuilder.Items["Power Cell"], crafter.productInventory.inventorySlots[0].specificItemData);
        Assert.Same(crafter.productInventory.inventorySlots[0], panel.craftingProductUI.instantiatedInventorySlots[0].GetComponent<InventorySlotUI>().slot);

        InventoryUI mine = player.structuralInventoryUI_player;
        // Shift-clicking player slots 1 and 0 moves their whole stacks into the store: 12 plates
        // and 30 stone.
        runner.Run("hold left shift");
        Click(runner, mine.instantiatedInventorySlots[1].transform);
        Click(runner, mine.instantiatedInventorySlots[0].transform);
        runner.Run("release left shift");
        Assert.Equal(12, Count(crafter.dumpInventory, "Iron Plate"));
        Assert.Equal(30, Count(crafter.dumpInventory, "Stone"));

        // The mechanical slot carries each stack into its ingredient slot, the cursor going along; once both are
        // there the next tick takes what the recipe needs, and the sliders follow the progress.
        runner.Run("frames 150");
        // The store ends empty while 10 plates and 29 stone remain as ingredients, so the craft
        // that started took 2 plates and 1 stone.
        Assert.Equal(0, Count(crafter.dumpInventory, "Iron Plate") + Count(crafter.dumpInventory, "Stone"));
        Assert.Equal(10, Count(crafter.ingredientInventory, "Iron Plate"));
        Assert.Equal(29, Count(crafter.ingredientInventory, "Stone"));
        Assert.True(Vector3.Distance(panel.mechanicalCursor.transform.position, panel.craftingIngredientUI.instantiatedInventorySlots[1].transform.position) < 1);
        Assert.InRange(crafter.craftingProgress, 0.1f, 0.9f);
        // The first slider's width is the progress times 60; for example, progress 0.5 gives a
        // width of 30.
        Assert.Equal(crafter.craftingProgress * 60, ((RectTransform)panel.craftSliders[0].transform).sizeDelta.x, 3);

        runner.Run("frames 200");
        // 200 more frames finish the craft, and the Power Cell ends up in the store.
        Assert.Equal(1, Count(crafter.dumpInventory, "Power Cell"));

        // Two to a row, the next row hangs below the tallest cell: four ingredients take two rows of slots.
        CraftingRecipe big = ScriptableObject.CreateInstance<CraftingRecipe>();
        // A recipe of four separate one-stone ingredients with one plate as the product.
        big.ingredients = Enumerable.Repeat(Stack("Stone", 1), 4).ToList();
        big.products.Add(Stack("Iron Plate", 1));
        menu.avaliableRecipes = new List<CraftingRecipe> { big, SceneBuilder.Recipes[0], SceneBuilder.Recipes[1] };
        // columns is private, so it is set by reflection; if the name did not match, GetField
        // would return null and SetValue would throw.
        typeof(RecipeMenu).GetField("columns", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(menu, 2);
        menu.UpdateVisuals();
        RectTransform[] cells = menu.instantiatedRecipeSelections.Select(cell => (RectTransform)cell.transform).ToArray();
        Assert.True(cells[0].sizeDelta.y > cells[1].sizeDelta.y);
        // The second row's top is the first row's top, minus the tall first cell's height, plus
        // slotOffsetPerSlot.y.
        Assert.Equal(cells[0].anchoredPosition.y - cells[0].sizeDelta.y + menu.slotOffsetPerSlot.y, cells[2].anchoredPosition.y);
    }

    [Fact]
    public void ACraftStartsOnlyWithTheIngredientsThereInFullAndRunsOverTheCraftingTime()
    {
        ScriptRunner runner = TestScene.Load("planet");
        CraftingManager crafter = Crafter(runner);
        // The mechanical slot is turned off so the only ingredients are the ones the test places.
        crafter.mechanicalSlotMovement.enabled = false;
        crafter.ingredientInventory.inventorySlots[0].item = Stack("Stone", 3);
        // Three stone is below the recipe's four, so no craft starts and nothing is taken.
        runner.Run("frames 50");
        Assert.Equal(-1, crafter.craftingProgress);
        Assert.Equal(3, Count(crafter.ingredientInventory, "Stone"));

        crafter.ingredientInventory.inventorySlots[0].item = Stack("Stone", 5);
        runner.Run("frames 30");
        // With five stone the crafter takes four, leaving one.
        Assert.Equal(1, Count(crafter.ingredientInventory, "Stone"));
        float started = crafter.craftingProgress;
        runner.Run("frames 25");
        // 25 frames add 0.25 to the progress; after 80 more the craft has ended, progress is back
        // to -1 and one plate has landed.
        Assert.Equal(started + 0.25f, crafter.craftingProgress, 3);
        runner.Run("frames 80");
        Assert.Equal(-1, crafter.craftingProgress);
        Assert.Equal(1, Count(crafter.productInventory, "Iron Plate"));
    }

    [Fact]
    public void WithoutRoomForTheProductsTheCraftStartsOverUntilThereIsRoom()
    {
        ScriptRunner runner = TestScene.Load("planet");
        CraftingManager crafter = Crafter(runner);
        crafter.mechanicalSlotMovement.enabled = false;
        // The product slot starts full: the later count of 20 shows that one more plate fits once
        // it holds 19.
        crafter.productInventory.inventorySlots[0].item = Stack("Iron Plate", 20);
        crafter.ingredientInventory.inventorySlots[0].item = Stack("Stone", 4);
        runner.Run("frames 150");
        // With no room the ingredients are still spent, but the progress restarts at 0 and no
        // plate is added.
        Assert.Equal(0, crafter.craftingProgress);
        Assert.Equal(0, Count(crafter.ingredientInventory, "Stone"));

        crafter.productInventory.inventorySlots[0].item.stackSize = 19;
        runner.Run("frames 101");
        // Freeing one place lets the next finished craft deposit its plate within 101 frames.
        Assert.Equal(20, Count(crafter.productInventory, "Iron Plate"));
    }

    [Fact]
    public void ANewRecipeSendsTheSlotsBackToTheStoreDropsWhatDoesNotFitAndRemakesTheSlots()
    {
        ScriptRunner runner = TestScene.Load("planet");
        CraftingManager crafter = Crafter(runner);
        Hold(crafter);
        // A new BaseInventory with a single slot of 48 stone becomes the crafter's dumpInventory.
        BaseInventory store = crafter.gameObject.AddComponent<BaseInventory>();
        store.inventorySlots.Add(new InventorySlot { item = Stack("Stone", 48) });
        crafter.dumpInventory = store;
        crafter.ingredientInventory.inventorySlots[0].item = Stack("Stone", 5);
        crafter.productInventory.inventorySlots[0].item = Stack("Iron Plate", 1);
        // Counts taken before the switch, so only the items the switch drops are compared.
        int bagged = Object.FindObjectsOfType<DroppedInventory>().Sum(bag => Count(bag, "Stone"));
        int loose = Object.FindObjectsOfType<RealItemObject>().Count(item => item.internalSlot.item.rawItemData == SceneBuilder.Items["Iron Plate"]);

        // No frame is stepped: the asserts read the results directly after the assignment.
        crafter.currentRecipe = SceneBuilder.Recipes[1];
        Assert.Equal(-1, crafter.craftingProgress);
        Assert.Equal(50, Count(store, "Stone"));
        // Of the five stone sent back, two bring the store's slot to 50 and three go into a
        // dropped bag; the single plate product falls as a loose item.
        Assert.Equal(bagged + 3, Object.FindObjectsOfType<DroppedInventory>().Sum(bag => Count(bag, "Stone")));
        Assert.Equal(loose + 1, Object.FindObjectsOfType<RealItemObject>().Count(item => item.internalSlot.item.rawItemData == SceneBuilder.Items["Iron Plate"]));
        // The new ingredient slots follow the Cell Assembly recipe, plate then stone, and start
        // empty.
        Assert.Equal(new[] { SceneBuilder.Items["Iron Plate"], SceneBuilder.Items["Stone"] }, crafter.ingredientInventory.inventorySlots.Select(slot => slot.specificItemData));
        Assert.Equal(new[] { SceneBuilder.Items["Power Cell"] }, crafter.productInventory.inventorySlots.Select(slot => slot.specificItemData));
        Assert.All(crafter.ingredientInventory.inventorySlots, slot => Assert.Null(slot.item.rawItemData));
    }

    [Fact]
    public void TheMechanicalSlotRestocksOnlyBelowHalfAStack()
    {
        ScriptRunner runner = TestScene.Load("planet");
        CraftingManager crafter = Crafter(runner);
        Hold(crafter);
        crafter.dumpInventory.AddItem(Stack("Stone", 10));
        crafter.ingredientInventory.inventorySlots[0].item = Stack("Stone", 25);
        runner.Run("frames 60");
        // 25 stone is not below half a stack, so the store's 10 stone stay where they are.
        Assert.Equal(10, Count(crafter.dumpInventory, "Stone"));

        crafter.ingredientInventory.inventorySlots[0].item.stackSize = 24;
        runner.Run("frames 70");
        // At 24 the slot is restocked with all 10, reaching 34.
        Assert.Equal(34, Count(crafter.ingredientInventory, "Stone"));
    }

    [Fact]
    public void AProductTheStoreLacksGoesBackBeforeARestockAndOneItAlreadyHoldsAfter()
    {
        ScriptRunner runner = TestScene.Load("planet");
        CraftingManager crafter = Crafter(runner);
        Hold(crafter);
        MechanicalSlotMovement mechanical = crafter.mechanicalSlotMovement;
        crafter.dumpInventory.AddItem(Stack("Stone", 10));
        crafter.ingredientInventory.inventorySlots[0].item = Stack("Stone", 20);
        crafter.productInventory.inventorySlots[0].item = Stack("Iron Plate", 1);
        runner.Run("frames 30");
        // The store holds no plates, so the plate product is carried back first; the stone restock
        // follows.
        Assert.Equal(SceneBuilder.Items["Iron Plate"], mechanical.mechanicalSlot.item.rawItemData);
        runner.Run("frames 60");
        Assert.Equal(SceneBuilder.Items["Stone"], mechanical.mechanicalSlot.item.rawItemData);
        runner.Run("frames 30");
        Assert.Equal(30, Count(crafter.ingredientInventory, "Stone"));

        crafter.ingredientInventory.inventorySlots[0].item.stackSize = 20;
        crafter.dumpInventory.AddItem(Stack("Stone", 10));
        // The store now already holds a plate, so this time the stone is fetched before the
        // product goes back.
        crafter.productInventory.inventorySlots[0].item = Stack("Iron Plate", 1);
        runner.Run("frames 30");
        Assert.Equal(SceneBuilder.Items["Stone"], mechanical.mechanicalSlot.item.rawItemData);
    }

    [Fact]
    public void AnItemNoJobWantsGoesBackOntoAMatchingStackElseIntoAnEmptySlot()
    {
        ScriptRunner runner = TestScene.Load("planet");
        CraftingManager crafter = Crafter(runner);
        Hold(crafter);
        crafter.ingredientInventory.inventorySlots[0].item = Stack("Stone", 40);
        BaseInventory store = crafter.dumpInventory;
        store.inventorySlots.Add(new InventorySlot { item = Stack("Iron Plate", 5) });
        MechanicalSlotMovement mechanical = crafter.mechanicalSlotMovement;
        // No ingredient slot wants a plate, so the three plates join the store's existing stack of
        // five, making eight, and the empty slot 0 stays empty.
        mechanical.mechanicalSlot.item = Stack("Iron Plate", 3);
        runner.Run("frames 30");
        Assert.Null(store.inventorySlots[0].item.rawItemData);
        Assert.Equal(8, store.inventorySlots[1].item.stackSize);

        // No stack of Power Cells exists, so the cell goes into the first empty slot, slot 0.
        mechanical.mechanicalSlot.item = Stack("Power Cell", 1);
        runner.Run("frames 30");
        Assert.Equal(SceneBuilder.Items["Power Cell"], store.inventorySlots[0].item.rawItemData);
    }

    [Fact]
    public void IngredientPreviewsLayOutCentredRowsOfAtMostMaxColumnsWithTheCheckedCounts()
    {
        ScriptRunner runner = TestScene.Load("planet");
        runner.Run("frames 1");
        PlayerManager player = TestScene.Find<PlayerManager>();
        IngredientPreviewUI preview = player.ingredientPreviewBar;
        preview.maxColumns = 3;
        preview.constantSlotOffset = Vector2.zero;
        preview.cumulativeSlotOffset = new Vector2(24, 0);
        // The expected positions fit rows whose first slot sits at rowTotalSlotOffset times one
        // less than the row's count. A row of three starts at -24 and steps by 24; a single slot
        // in the last row sits at 0.
        preview.rowTotalSlotOffset = new Vector2(-12, 0);
        preview.rowOffset = new Vector2(0, -24);
        preview.UpdateVisuals(new[] { Stack("Stone", 80), Stack("Stone", 4), Stack("Iron Plate", 1), Stack("Power Cell", 3) }.ToList(), player.GetComponent<PlayerInventory>());

        Assert.Equal(new[] { new Vector2(-24, 0), new Vector2(0, 0), new Vector2(24, 0), new Vector2(0, -24) },
            preview.instantiatedSlots.Select(slot => ((RectTransform)slot.transform).anchoredPosition));
        TextMeshProUGUI tooMany = preview.instantiatedSlots[0].stackCounter;
        TextMeshProUGUI enough = preview.instantiatedSlots[1].stackCounter;
        // The first stack asks for 80 stone against the player's 75 and shows invalidColor; the
        // second asks for 4 and shows validColor.
        Assert.Equal("75\n80", tooMany.text);
        Assert.Equal(((IngredientSlotUI)preview.instantiatedSlots[0]).invalidColor, tooMany.color);
        Assert.Equal(((IngredientSlotUI)preview.instantiatedSlots[1]).validColor, enough.color);

        // Slots of another kind are replaced as well.
        typeof(IngredientPreviewUI).GetField("slotPrefab", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(preview, player.slot.gameObject);
        preview.UpdateVisuals(new[] { Stack("Stone", 1) }.ToList(), player.GetComponent<PlayerInventory>());
        preview.UpdateVisuals(new[] { Stack("Stone", 1), Stack("Iron Plate", 1) }.ToList(), player.GetComponent<PlayerInventory>());
        // The frame lets any destroyed slots leave the hierarchy before the children are counted;
        // two remain, one per ingredient.
        runner.Run("frames 1");
        Assert.Equal(2, preview.transform.childCount);
    }
}
