// The planet scene's HUD and panels, the items and their prefabs, the hotbar tools and the dropped bag.
// The canvas has a scale of 2, so a UI unit is two pixels and the 2D UI camera sees pixels from the centre.
using System;
using System.Collections.Generic;
using FluffyUnderware.Curvy.Controllers;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public static partial class SceneBuilder
{
    /// <summary>
    /// Builds every piece of screen UI and wires each one into a field on the player. It also
    /// defines the three items, the starting inventory and the dropped-bag prefab. It must run
    /// after the player already has its PlayerInventory and HotbarInventory and its ten hotbar
    /// slots, because all three are read here.
    /// </summary>
    static partial void BuildHud(PlayerManager player)
    {
        // Takes the first GlobalVariables found in the scene; with none, indexing the empty array
        // throws before anything is built.
        GlobalVariables globals = UnityEngine.Object.FindObjectsOfType<GlobalVariables>()[0];
        PlayerInventory inventory = player.GetComponent<PlayerInventory>();
        HotbarInventory hotbar = player.GetComponent<HotbarInventory>();

        // At the canvas scale of 2 set below, 960 by 540 units cover 1920 by 1080 pixels, so the
        // visible edges lie at ±480 and ±270 units.
        RectTransform canvas = UI("HUD", null, 0, 0, 960, 540);
        canvas.gameObject.layer = LayerUI;
        canvas.localScale = new Vector3(2, 2, 1);
        player.UIparent = canvas;
        player.gameplayUIobject = UI("Gameplay", canvas, 0, 0, 960, 540);
        // The tool name label sits 205 units (410 pixels) below the centre, just above the hotbar
        // row.
        player.DEBUG_toolNameShower = UI("Tool Name", player.gameplayUIobject, 0, -205, 120, 12, typeof(Text)).GetComponent<Text>();
        UI("3D Model View", canvas, 0, 0, 480, 270, typeof(RawImage), typeof(UIModelRenderer));

        // The plain inventory slot prefab serves the personal, storage and crafting panels. The
        // hotbar gets its own HotbarSlotUI prefab, which adds frame sprites.
        GameObject slotPrefab = SlotPrefab<InventorySlotUI>("Inventory Slot").gameObject;
        HotbarSlotUI hotbarSlotPrefab = SlotPrefab<HotbarSlotUI>("Hotbar Slot");
        // The frame is 22 units square, one unit larger on each side than the 20-unit slot that
        // FillSlot sizes, so it shows as a border.
        RectTransform frame = UI("Frame", hotbarSlotPrefab.transform, 0, 0, 22, 22, typeof(Image));
        Set(hotbarSlotPrefab, "frameBG", frame.gameObject);
        hotbarSlotPrefab.defaultFrame = Sprite("Frame");
        hotbarSlotPrefab.hoverFrame = Sprite("Selected Frame");
        hotbarSlotPrefab.defaultBlueprintBG = Sprite("Tool Background");
        hotbarSlotPrefab.hoverBlueprintBG = Sprite("Selected Tool Background");
        // One inversion button prefab is shared by every panel built below.
        GameObject inversionButton = Prefab("Inversion Button", typeof(RectTransform), typeof(InventoryButtonUI));
        inversionButton.layer = LayerUI;
        ((RectTransform)inversionButton.transform).sizeDelta = new Vector2(6, 6);
        InventoryButtonUI button = inversionButton.GetComponent<InventoryButtonUI>();
        button.itemBG = UI("Background", inversionButton.transform, 0, 0, 6, 6, typeof(Image));
        button.defaultBG = Sprite("Button");
        button.hoverBG = Sprite("Selected Button");

        // The hotbar sits 240 units below the centre, 30 units above the bottom edge. Its first
        // slot is 16 units right of the background edge at -124, which puts it at -108. With
        // Panel's 24-unit step, the tenth slot lands at 108, so the row is centred.
        player.hotbarInventoryUI = Panel("Hotbar", canvas, 0, -240, -124, new Vector2(16, 0), player, hotbar, hotbarSlotPrefab.gameObject, inversionButton);
        player.hotbarInventoryUI.interactable = false;
        // maxRows of 1 keeps the hotbar to a single row.
        Set(player.hotbarInventoryUI, "maxRows", 1);

        GameObject inventoryParent = UI("Inventory", canvas, 0, 0, 960, 540).gameObject;
        player.inventoryUIParent = inventoryParent;
        // The personal panel and the player storage panel below are both linked to the same
        // PlayerInventory, so they show the same slots.
        player.personalInventoryUI = Panel("Personal Inventory", inventoryParent.transform, 0, 40, -76, new Vector2(16, 36), player, inventory, slotPrefab, inversionButton);
        player.structuralInventoryUI_player = Panel("Player Storage", inventoryParent.transform, -80, 40, -152, new Vector2(16, 36), player, inventory, slotPrefab, inversionButton);
        // The other storage panel starts with no linked inventory.
        player.structuralInventoryUI_other = Panel("Other Storage", inventoryParent.transform, 80, 40, 0, new Vector2(16, 12), player, null, slotPrefab, inversionButton);
        // The two storage panels name each other as transfer targets, so items move between them.
        player.structuralInventoryUI_player.transferInventoryUI = player.structuralInventoryUI_other;
        player.structuralInventoryUI_other.transferInventoryUI = player.structuralInventoryUI_player;
        // Each storage panel gets its own crafting strip 90 units below it, hidden at first.
        foreach (InventoryUI structural in new[] { player.structuralInventoryUI_player, player.structuralInventoryUI_other })
        {
            structural.gameObject.SetActive(false);
            structural.craftingUIparent = UI("Crafting", structural.transform, 0, -90, 100, 30, typeof(Image)).gameObject;
            structural.craftingIngredientUI = Panel("Ingredients", structural.craftingUIparent.transform, -40, 0, -12, new Vector2(16, 0), player, null, slotPrefab, inversionButton);
            structural.craftingProductUI = Panel("Products", structural.craftingUIparent.transform, 40, 0, -12, new Vector2(16, 0), player, null, slotPrefab, inversionButton);
            // Ingredients and products of either strip transfer into the player's storage panel,
            // even on the other panel.
            structural.craftingIngredientUI.transferInventoryUI = player.structuralInventoryUI_player;
            structural.craftingProductUI.transferInventoryUI = player.structuralInventoryUI_player;
            structural.recipeArrowUI = UI("Crafting Arrow", structural.craftingUIparent.transform, 0, 0, 10, 10, typeof(Image)).gameObject;
            structural.constantCraftingOffset = new Vector2(16, 30);
            structural.cumulativeCraftingOffset = new Vector2(24, 0);
            structural.craftingUIparent.SetActive(false);
        }
        // This must follow the loop, because BuildRecipeMenu reads the other panel's
        // craftingIngredientUI, which the loop creates.
        BuildRecipeMenu(player, player.structuralInventoryUI_other);
        player.structuralInventoryUI_other.mechanicalCursor = VisualSlot("Mechanical Cursor", player.structuralInventoryUI_other.transform);
        // The whole inventory group is hidden only after all its children are built.
        inventoryParent.SetActive(false);

        // The held item is a separate canvas child so it can follow the mouse over every panel.
        player.itemHolderUI = UI("Held Item", canvas, 0, 0, 20, 20, typeof(RectangleTransformFollowMouse)).gameObject;
        player.slot = VisualSlot("Held Slot", player.itemHolderUI.transform);
        // The blueprint slot added to the held slot reuses that slot's item background and counter
        // instead of making its own.
        VisualBlueprintSlotUI blueprintSlot = player.slot.gameObject.AddComponent<VisualBlueprintSlotUI>();
        blueprintSlot.itemBG = player.slot.itemBG;
        blueprintSlot.stackCounter = player.slot.stackCounter;
        player.itemHolderUI.SetActive(false);
        // An empty building menu: tab closes it on the way, so it must be there; its blueprints come with the buildings.
        player.buildingMenuUIParent = UI("Building Menu", canvas, 0, 0, 300, 200).gameObject;
        player.buildingMenu = player.buildingMenuUIParent.AddComponent<BuildingMenu>();
        player.buildingMenu.player = player;
        player.buildingMenu.backgroundAttachment = UI("View", player.buildingMenuUIParent.transform, 0, 0, 100, 160, typeof(Image)).gameObject;
        player.buildingMenu.scrollBackgroundAttachment = UI("List", player.buildingMenu.backgroundAttachment.transform, 0, 0, 100, 160).gameObject;
        player.buildingMenu.instantiatedBlueprintSelections = new List<GameObject>();
        // One column lays the building menu's blueprints out as a single vertical list.
        Set(player.buildingMenu, "columns", 1);
        player.buildingMenuUIParent.SetActive(false);

        IngredientSlotUI ingredientSlotPrefab = SlotPrefab<IngredientSlotUI>("Ingredient Slot");
        // Green marks an ingredient that is valid, red one that is invalid, and white is the unit
        // colour.
        ingredientSlotPrefab.validColor = new Color(0.6f, 1, 0.6f, 1);
        ingredientSlotPrefab.invalidColor = new Color(1, 0.5f, 0.5f, 1);
        ingredientSlotPrefab.unitColor = new Color(1, 1, 1, 1);
        ingredientSlotPrefab.constantStackSize = new Vector2(4, 12);
        ingredientSlotPrefab.cumulativeStackSize = new Vector2(3, 0);
        // The ingredient bar sits 180 units below the centre, 60 units above the hotbar.
        IngredientPreviewUI ingredientBar = UI("Ingredient Bar", canvas, 0, -180, 100, 24, typeof(IngredientPreviewUI)).GetComponent<IngredientPreviewUI>();
        Set(ingredientBar, "slotPrefab", ingredientSlotPrefab.gameObject);
        // Slots step 24 units right and rows step 24 units down, with at most 6 per row. The row
        // offset of -12 is half of one slot step.
        ingredientBar.cumulativeSlotOffset = new Vector2(24, 0);
        ingredientBar.rowTotalSlotOffset = new Vector2(-12, 0);
        ingredientBar.rowOffset = new Vector2(0, -24);
        ingredientBar.maxColumns = 6;
        player.ingredientPreviewBar = ingredientBar;
        BuildOptions(canvas);

        // The Hand and the Scanner take the first two hotbar entries. The list is then padded with
        // nulls up to the hotbar's slot count, ten from BuildPlayer, so each index matches a slot.
        // A hotbar with two or fewer slots gets no padding.
        player.hotbarTools = new List<GameObject> { Tool("Hand", Crosshair("Dot Crosshair", 2)), Tool("Scanner", Crosshair("Ring Crosshair", 8)) };
        while (player.hotbarTools.Count < hotbar.inventorySlots.Count)
        {
            player.hotbarTools.Add(null);
        }

        // The stack caps are 50 for stone, 20 for plates and 1 for cells.
        RawItemData stone = Item("Stone", 50);
        RawItemData plate = Item("Iron Plate", 20);
        RawItemData cell = Item("Power Cell", 1);
        inventory.player = player;
        // The two arrays are read in step by index. For example, slot 0 holds 30 stone, slot 1
        // holds 12 plates, slots 2 and 3 hold one cell each because the cap is 1, and slot 4 holds
        // 45 stone.
        int[] starting = { 30, 12, 1, 1, 45 };
        RawItemData[] startingItems = { stone, plate, cell, cell, stone };
        // 24 slots are made; every slot from index 5 to 23 gets an empty InventoryItem.
        for (int i = 0; i < 24; i++)
        {
            inventory.inventorySlots.Add(new InventorySlot { item = i < starting.Length ? new InventoryItem { rawItemData = startingItems[i], stackSize = starting[i] } : new InventoryItem() });
        }

        // The bag prefab is stored on GlobalVariables. PlaceLooseItems reads it later, so it has
        // to exist by then.
        globals.droppedBagPrefab = Prefab("Dropped Bag", typeof(DroppedInventory), typeof(BoxCollider), typeof(Rigidbody), typeof(InanimateGravity));
        globals.droppedBagPrefab.layer = LayerInventory;
        globals.droppedBagPrefab.GetComponent<BoxCollider>().size = new Vector3(0.8f, 0.8f, 0.8f);
        // destroyWhenEmpty is set to true on the bag.
        Set(globals.droppedBagPrefab.GetComponent<DroppedInventory>(), "destroyWhenEmpty", true);
        Make("Model", globals.droppedBagPrefab.transform, typeof(MeshFilter), typeof(MeshRenderer)).GetComponent<MeshRenderer>().sharedMaterial = Art("Bag");

    }

    // Near the planet scene's start, ahead and to the left of the player, clear of the way straight ahead: items, and a
    // bag further on.
    private static void PlaceLooseItems(GlobalVariables globals, Transform ground)
    {
        // These lookups depend on Item having registered each name while BuildHud ran.
        RawItemData stone = Items["Stone"];
        RawItemData plate = Items["Iron Plate"];
        RawItemData cell = Items["Power Cell"];
        // The positions are local to the rotating ground, and Loose moves each one onto the
        // surface.
        Loose(stone.itemPrefab, ground, new Vector3(-1.2f, -0.9f, 13));
        Loose(plate.itemPrefab, ground, new Vector3(-1.6f, -0.3f, 13));
        Loose(cell.itemPrefab, ground, new Vector3(-1.9f, -0.9f, 13));
        // The bag lies still on the turning ground: a loose bag has no item to parent it there.
        DroppedInventory bag = Loose(globals.droppedBagPrefab, ground, new Vector3(-2.4f, -1.4f, 12.02f)).GetComponent<DroppedInventory>();
        // Both the Rigidbody and InanimateGravity are made kinematic, so the bag stays where it is
        // placed.
        bag.GetComponent<Rigidbody>().isKinematic = true;
        bag.GetComponent<InanimateGravity>().kinematic = true;
        // The bag gets three slots: 10 stone, 5 plates and one empty slot.
        bag.inventorySlots.Add(new InventorySlot { item = new InventoryItem { rawItemData = stone, stackSize = 10 } });
        bag.inventorySlots.Add(new InventorySlot { item = new InventoryItem { rawItemData = plate, stackSize = 5 } });
        bag.inventorySlots.Add(new InventorySlot { item = new InventoryItem() });
    }

    /// <summary>
    /// RectTransform is put first in the component list, ahead of any extras, before Make creates
    /// the object. The position and size are in canvas units, relative to the parent's anchors.
    /// </summary>
    private static RectTransform UI(string name, Transform parent, float x, float y, float width, float height, params Type[] components)
    {
        Type[] types = new Type[components.Length + 1];
        types[0] = typeof(RectTransform);
        components.CopyTo(types, 1);
        RectTransform rect = (RectTransform)Make(name, parent, types).transform;
        rect.anchoredPosition = new Vector2(x, y);
        rect.sizeDelta = new Vector2(width, height);
        return rect;
    }

    private static Sprite Sprite(string name)
    {
        // The sprite carries only its name.
        return new Sprite { name = name };
    }

    // A grid of slots whose background grows right from its left edge at backgroundX; the first slot sits at firstSlot from that edge.
    private static InventoryUI Panel(string name, Transform parent, float x, float y, float backgroundX, Vector2 firstSlot, PlayerManager player, BaseInventory inventory, GameObject slotPrefab, GameObject inversionButton)
    {
        // The panel object itself has zero size. Its background child's pivot sits at the left
        // middle, so a width set on it grows rightward from backgroundX.
        InventoryUI ui = UI(name, parent, x, y, 0, 0, typeof(InventoryUI)).GetComponent<InventoryUI>();
        RectTransform background = UI("Background", ui.transform, backgroundX, 0, 0, 0, typeof(Image));
        background.pivot = new Vector2(0, 0.5f);
        ui.backgroundAttachment = background.gameObject;
        ui.belongingPlayer = player;
        ui.inventorySlotPrefab = slotPrefab;
        ui.inversionButtonPrefab = inversionButton;
        ui.constantSlotOffset = firstSlot;
        // Slots step 24 units right per column and 24 down per row, leaving 4-unit gaps between
        // 20-unit slots.
        ui.cumulativeSlotOffset = new Vector2(24, -24);
        ui.radialBackgroundBorderOffset = new Vector2(4, 4);
        ui.constantStackSize = new Vector2(4, 6);
        ui.cumulativeStackSize = new Vector2(3, 0);
        ui.defaultEncapsulatingBG = Sprite("Panel");
        ui.invertedEncapsulatingBG = Sprite("Inverted Panel");
        // Every panel starts with a fresh, empty list of instantiated slots.
        ui.instantiatedInventorySlots = new List<GameObject>();
        ui.linkedInventory = inventory;
        return ui;
    }

    /// <summary>
    /// Slot prefabs are placed on the UI layer and then filled like every other slot.
    /// </summary>
    private static T SlotPrefab<T>(string name) where T : InventorySlotUI
    {
        GameObject prefab = Prefab(name, typeof(RectTransform), typeof(T));
        prefab.layer = LayerUI;
        T slot = prefab.GetComponent<T>();
        FillSlot(slot);
        return slot;
    }

    /// <summary>
    /// Unlike SlotPrefab, this builds a slot directly in the scene under the given parent. Its
    /// background is 10 units when empty and 20 when full.
    /// </summary>
    private static VisualSlotUI VisualSlot(string name, Transform parent)
    {
        VisualSlotUI slot = UI(name, parent, 0, 0, 20, 20, typeof(VisualSlotUI)).GetComponent<VisualSlotUI>();
        FillSlot(slot);
        slot.emptyBackgroundSize = new Vector2(10, 10);
        slot.fullBackgroundSize = new Vector2(20, 20);
        slot.constantStackSize = new Vector2(4, 6);
        slot.cumulativeStackSize = new Vector2(3, 0);
        return slot;
    }

    // The slot's item background (with the converter that renders its model), stack background and counter.
    private static void FillSlot(InventorySlotUI slot)
    {
        ((RectTransform)slot.transform).sizeDelta = new Vector2(20, 20);
        // The item background carries the UIModelConverter, and its RawImage child is the
        // converter's 2D display.
        slot.itemBG = UI("Item Background", slot.transform, 0, 0, 20, 20, typeof(Image), typeof(UIModelConverter));
        UIModelConverter converter = slot.itemBG.GetComponent<UIModelConverter>();
        converter.display2D = UI("Display", slot.itemBG, 0, 0, 20, 20, typeof(RawImage)).GetComponent<RawImage>();
        // The converter gets LayerUI as its active layer and LayerDefault as its inactive one.
        Set(converter, "activeLayer", LayerUI);
        Set(converter, "inactiveLayer", LayerDefault);
        Set(converter, "resolutionMultiplier", 2);
        Set(converter, "itemModelScale", 10f);
        Set(converter, "cumulativeOffset3D", new Vector3(1, 0, 0));
        Set(converter, "totalOffset3D", new Vector3(-0.5f, 0, 0));
        // The stack background sits 7 units right of and 7 units below the centre of the 20-unit
        // slot, in its lower-right quarter.
        slot.stackBG = UI("Stack Background", slot.transform, 7, -7, 0, 0, typeof(Image));
        slot.stackCounter = UI("Counter", slot.stackBG, 0, 0, 10, 6, typeof(TextMeshProUGUI)).GetComponent<TextMeshProUGUI>();
        slot.defaultBG = Sprite("Slot");
        slot.hoverBG = Sprite("Selected Slot");
        slot.transparentBG = Sprite("Empty Slot");
    }

    // The other panel's recipe list: an expand arrow opens it, the wheel and a scrollbar scroll it. Recipes come with crafting.
    private static void BuildRecipeMenu(PlayerManager player, InventoryUI panel)
    {
        // The recipe menu sits 200 units right of the panel.
        RecipeMenu menu = UI("Recipe Menu", panel.transform, 200, 0, 60, 80, typeof(RecipeMenu)).GetComponent<RecipeMenu>();
        menu.player = player;
        menu.crafterIngredientDisplay = panel.craftingIngredientUI;
        menu.backgroundAttachment = UI("View", menu.transform, 0, 0, 60, 80, typeof(Image)).gameObject;
        menu.scrollBackgroundAttachment = UI("List", menu.backgroundAttachment.transform, 0, 0, 60, 80).gameObject;
        menu.instantiatedRecipeSelections = new List<GameObject>();
        menu.radialBackgroundBorderOffset = new Vector2(30, 4);
        menu.slotOffsetPerSlot = new Vector2(0, -30);
        menu.scrollSpeed = 0.25f;
        Set(menu, "columns", 1);
        // The scrollbar stands 70 units right of the menu and moves between 60 above and 60 below.
        Scrollbar(menu, 70, 60);

        ExpandArrow arrow = UI("Recipe Toggle", panel.transform, 12, 70, 8, 8, typeof(Image), typeof(ExpandArrow)).GetComponent<ExpandArrow>();
        GameObject label = UI("Recipes Label", panel.transform, 40, 70, 30, 8, typeof(TextMeshProUGUI)).gameObject;
        label.GetComponent<TextMeshProUGUI>().text = "Recipes";
        // The arrow is given both the menu and the "Recipes" label as the objects it controls.
        Set(arrow, "activeObject", menu.gameObject);
        Set(arrow, "otherActiveObject", label);
        Set(arrow, "shrinkSprite", Sprite("Shrink"));
        Set(arrow, "expandSprite", Sprite("Expand"));
        panel.recipeSelectionUI = menu;
        panel.recipeSelectionArrow = arrow;
        // The menu starts hidden.
        menu.gameObject.SetActive(false);
    }

    // A small options popup: a slider with its label, and the dropdown sample.
    private static void BuildOptions(Transform canvas)
    {
        // At 440 by 250 the options button is 40 units from the right edge and 20 from the top.
        UIpopupButton button = UI("Options Button", canvas, 440, 250, 12, 12, typeof(Image), typeof(Button), typeof(UIpopupButton)).GetComponent<UIpopupButton>();
        GameObject panel = UI("Options", canvas, 330, 150, 100, 80, typeof(Image)).gameObject;
        button.UItoActivate = panel;
        // Each click calls ToggleUIpopup with false.
        button.GetComponent<Button>().onClick.AddListener(() => button.ToggleUIpopup(false));
        RectTransform slider = UI("Slider", panel.transform, 0, 40, 80, 6, typeof(Slider));
        // The slider runs up to 10. Its value text is a child carrying a SliderLooker.
        slider.GetComponent<Slider>().maxValue = 10;
        UI("Value", slider, 50, 0, 16, 6, typeof(TextMeshProUGUI), typeof(SliderLooker));
        DropdownSample sample = UI("Dropdowns", panel.transform, 0, 0, 80, 40, typeof(DropdownSample)).GetComponent<DropdownSample>();
        Set(sample, "text", UI("Selection", sample.transform, 0, 15, 80, 10, typeof(TextMeshProUGUI)).GetComponent<TextMeshProUGUI>());
        Set(sample, "dropdownWithoutPlaceholder", UI("Dropdown", sample.transform, 0, 0, 80, 8, typeof(TMP_Dropdown)).GetComponent<TMP_Dropdown>());
        TMP_Dropdown withPlaceholder = UI("Dropdown With Placeholder", sample.transform, 0, -12, 80, 8, typeof(TMP_Dropdown)).GetComponent<TMP_Dropdown>();
        withPlaceholder.value = -1;
        Set(sample, "dropdownWithPlaceholder", withPlaceholder);
        // The options panel starts hidden; the button opens it.
        panel.SetActive(false);
    }

    // A scrollbar beside a scrolling list, dragged between range above and below its start.
    private static void Scrollbar(ScrollingUI menu, float x, float range)
    {
        // The scrollbar starts at the top of its range, y = range, and is 6 by 12 units.
        CustomScrollbar scrollbar = UI("Scrollbar", menu.transform, x, range, 6, 12, typeof(Image), typeof(CustomScrollbar)).GetComponent<CustomScrollbar>();
        Set(scrollbar, "topValue", range);
        Set(scrollbar, "bottomValue", -range);
        // Any ScrollingUI is stored in the linkedBuildingMenu field; here that is the recipe menu.
        // The menu also lists the scrollbar.
        Set(scrollbar, "linkedBuildingMenu", menu);
        menu.linkedScrollbars.Add(scrollbar);
    }

    /// <summary>
    /// The same size sets both the image and the CrosshairManager's minimum size. The dot is 2
    /// units, the ring 8 and the deconstructor's 10.
    /// </summary>
    private static GameObject Crosshair(string name, float size)
    {
        GameObject prefab = Prefab(name, typeof(RectTransform), typeof(Image), typeof(CrosshairManager));
        prefab.layer = LayerUI;
        ((RectTransform)prefab.transform).sizeDelta = new Vector2(size, size);
        Set(prefab.GetComponent<CrosshairManager>(), "minimumSize", new Vector2(size, size));
        return prefab;
    }

    /// <summary>
    /// The tool model is placed 0.3 right, 0.3 down and 0.5 ahead of the tool's origin, and
    /// stretched along its depth.
    /// </summary>
    private static GameObject Tool(string name, GameObject crosshair)
    {
        GameObject prefab = Prefab(name, typeof(HotbarTool));
        HotbarTool tool = prefab.GetComponent<HotbarTool>();
        tool.toolName = name;
        tool.model = Make("Model", prefab.transform, typeof(MeshFilter), typeof(MeshRenderer));
        tool.model.GetComponent<MeshRenderer>().sharedMaterial = Art(name);
        tool.model.transform.localPosition = new Vector3(0.3f, -0.3f, 0.5f);
        tool.model.transform.localScale = new Vector3(0.1f, 0.1f, 0.3f);
        Set(tool, "crosshairPrefab", crosshair);
        return prefab;
    }

    /// <summary>
    /// The item data and its prefab point at each other through itemPrefab and the prefab's
    /// internal one-item slot. The data is stored in Items by name, so a repeated name replaces the
    /// earlier entry.
    /// </summary>
    private static RawItemData Item(string name, int stackSizeCap)
    {
        RawItemData data = ScriptableObject.CreateInstance<RawItemData>();
        data.name = name;
        data.stackSizeCap = stackSizeCap;
        GameObject prefab = Prefab(name, typeof(RealItemObject), typeof(Rigidbody), typeof(SplineController), typeof(InanimateGravity), typeof(SphereCollider));
        prefab.layer = LayerItem;
        prefab.GetComponent<SphereCollider>().radius = 0.2f;
        RealItemObject item = prefab.GetComponent<RealItemObject>();
        item.model = Make("Model", prefab.transform, typeof(MeshFilter), typeof(MeshRenderer));
        item.model.GetComponent<MeshRenderer>().sharedMaterial = Art(name);
        item.model.transform.localScale = new Vector3(0.3f, 0.3f, 0.3f);
        // The ground checker sits 0.2 below the centre, at the bottom of the 0.2-radius sphere,
        // and checks within 0.1.
        item.groundChecker = Make("Ground Checker", prefab.transform).transform;
        item.groundChecker.localPosition = new Vector3(0, -0.2f, 0);
        item.groundCheckRadius = 0.1f;
        item.internalSlot = new InventorySlot { item = new InventoryItem { rawItemData = data, stackSize = 1 } };
        data.itemPrefab = prefab;
        Items[name] = data;
        return data;
    }

    private static GameObject Loose(GameObject prefab, Transform parent, Vector3 localPosition)
    {
        // The name is reset so the copy keeps the prefab's name, without the "(Clone)" suffix that
        // Instantiate adds.
        GameObject loose = UnityEngine.Object.Instantiate(prefab);
        loose.name = prefab.name;
        // With false, the copy keeps its local values, and its position is then set relative to
        // the ground.
        loose.transform.SetParent(parent, false);
        loose.transform.localPosition = OnSurface(localPosition);
        // Sets the object's world up to the direction of its local position from the parent's
        // origin.
        loose.transform.up = localPosition.normalized;
        return loose;
    }
}
