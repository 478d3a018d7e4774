// The planet scene's crafting: two recipes, the crafting parts of the crafter, a crafter standing to the right of
// the landed player, and the crafting pieces of the structural panel (progress sliders, recipe menu cells).
using System.Collections.Generic;
using System.Reflection;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public static partial class SceneBuilder
{
    public static readonly List<CraftingRecipe> Recipes = new List<CraftingRecipe>();

    static partial void BuildCrafting(PlayerManager player)
    {
        // The crafter near the start, from the building menu's crafter prefab.
        GameObject prefab = CrafterPrefab;
        GameObject crafter = Object.Instantiate(prefab);
        crafter.name = prefab.name;
        crafter.GetComponent<Structure>().structurePrefab = prefab;
        crafter.transform.SetParent(Object.FindObjectsOfType<OrbitalGravity>()[0].rotatingOrbitParent, false);
        Vector3 up = new Vector3(2.4f, 0, 12.6f).normalized;
        crafter.transform.localPosition = OnSurface(up * 12.9f);
        crafter.transform.localRotation = Quaternion.LookRotation(Vector3.ProjectOnPlane(Vector3.left, up), up);

        InventoryUI panel = player.structuralInventoryUI_other;
        panel.craftSliders.Add(Bar("Progress Bar", panel.craftingUIparent.transform, 0, -14, new Vector2(0, 2), new Vector2(60, 0)));
        panel.craftSliders.Add(Bar("Arrow Fill", panel.recipeArrowUI.transform, 0, 0, new Vector2(0, 6), new Vector2(10, 0)));

        RecipeMenu menu = panel.recipeSelectionUI;
        menu.avaliableRecipes.AddRange(Recipes);
        menu.recipeSelectionPrefab = RecipeCell((GameObject)typeof(IngredientPreviewUI).GetField("slotPrefab", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(player.ingredientPreviewBar));
        menu.slotOffsetPerSlot = new Vector2(0, -2);
        menu.radialBackgroundBorderOffset = new Vector2(4, 4);
        // A view shorter than the list, so the list scrolls.
        RectTransform view = (RectTransform)menu.backgroundAttachment.transform;
        view.sizeDelta = new Vector2(view.sizeDelta.x, 50);
        // The engine hangs the list by its bottom from the view's top, so the list's top meets the view's top at
        // the start of the scroll. The stand-in has no anchors, so the list hangs from a point that much higher:
        // half the view and the list's height (its borders, and two cells of 33 with a gap of 2).
        RectTransform hanger = UI("List Hanger", view, 0, 25 + 8 + 33 + 2 + 33, 0, 0);
        menu.scrollBackgroundAttachment.transform.SetParent(hanger, false);
    }

    static partial void ExtendCrafter(GameObject crafter)
    {
        Recipes.Clear();
        Recipes.Add(Recipe("Plate Press", 2, new[] { ("Stone", 4) }, new[] { ("Iron Plate", 1) }));
        Recipes.Add(Recipe("Cell Assembly", 3, new[] { ("Iron Plate", 2), ("Stone", 1) }, new[] { ("Power Cell", 1) }));
        CraftingParts(crafter);
    }

    private static CraftingRecipe Recipe(string name, float time, (string item, int count)[] ingredients, (string item, int count)[] products)
    {
        CraftingRecipe recipe = ScriptableObject.CreateInstance<CraftingRecipe>();
        recipe.name = name;
        recipe.processName = name;
        recipe.craftingTime = time;
        foreach ((string item, int count) in ingredients)
        {
            recipe.ingredients.Add(new InventoryItem { rawItemData = Items[item], stackSize = count });
        }
        foreach ((string item, int count) in products)
        {
            recipe.products.Add(new InventoryItem { rawItemData = Items[item], stackSize = count });
        }
        return recipe;
    }

    // The store comes first among the crafter's inventories: the panel links the first one it finds. The store
    // takes belt input at one side and puts items out at the other; the mechanical slot feeds the crafting slots.
    private static GameObject CraftingParts(GameObject crafter)
    {
        FlexibleStructuralInventory store = crafter.AddComponent<FlexibleStructuralInventory>();
        CraftingIngredientInventory ingredients = crafter.AddComponent<CraftingIngredientInventory>();
        CraftingProductInventory products = crafter.AddComponent<CraftingProductInventory>();
        CraftingManager manager = crafter.AddComponent<CraftingManager>();
        MechanicalSlotMovement mechanical = crafter.AddComponent<MechanicalSlotMovement>();
        store.inventorySlots.Add(new InventorySlot { item = new InventoryItem() });
        store.input = Anchor("Input", crafter.transform, 2, new Vector3(-1.25f, -0.75f, 0), Vector3.left);
        store.input.attachedInventory = store;
        store.output = Anchor("Output", crafter.transform, 1, new Vector3(1.25f, -0.75f, 0), Vector3.right);
        Set(store, "conveyorClogSize", new Vector3(0.4f, 0.4f, 0.4f));
        store.conveyorClogMask = Mask(LayerItem);
        ingredients.craftingManager = manager;
        products.craftingManager = manager;
        manager.ingredientInventory = ingredients;
        manager.productInventory = products;
        manager.dumpInventory = store;
        manager.mechanicalSlotMovement = mechanical;
        manager.tickTime = 0.5f;
        Set(manager, "backing_currentRecipe", Recipes[0]);
        mechanical.craftingManager = manager;
        mechanical.mechanicalSlot = new InventorySlot { item = new InventoryItem() };
        mechanical.jobDuration = 0.5f;
        GameObject lookAt = Make("Inventory Collider", crafter.transform, typeof(BoxCollider));
        lookAt.layer = LayerInventory;
        lookAt.GetComponent<BoxCollider>().size = new Vector3(2, 2, 2);
        return crafter;
    }

    // A bar growing from its left end with the craft's progress.
    private static CustomSlider Bar(string name, Transform parent, float x, float y, Vector2 sizeAtBase, Vector2 sizeByPercentage)
    {
        RectTransform bar = UI(name, parent, x - sizeByPercentage.x / 2, y, sizeAtBase.x, sizeAtBase.y, typeof(Image), typeof(CustomSlider));
        bar.pivot = new Vector2(0, 0.5f);
        Set(bar.GetComponent<CustomSlider>(), "sizeAtBase", sizeAtBase);
        Set(bar.GetComponent<CustomSlider>(), "sizeByPercentage", sizeByPercentage);
        return bar.GetComponent<CustomSlider>();
    }

    // A recipe menu cell hanging from its top: the title over the ingredients, an arrow and the products. Each
    // preview's slots run right to left from its centre, and its background is laid over them.
    private static GameObject RecipeCell(GameObject ingredientSlot)
    {
        GameObject prefab = Prefab("Recipe Selection", typeof(RectTransform), typeof(Image), typeof(RecipeSelectionUI));
        prefab.layer = LayerUI;
        ((RectTransform)prefab.transform).pivot = new Vector2(0.5f, 1);
        RecipeSelectionUI cell = prefab.GetComponent<RecipeSelectionUI>();
        cell.titleBG = UI("Title Background", prefab.transform, 0, 0, 80, 14, typeof(Image));
        cell.titleBG.pivot = new Vector2(0.5f, 1);
        cell.titleText = UI("Title", cell.titleBG, 0, -7, 76, 10, typeof(TextMeshProUGUI)).GetComponent<TextMeshProUGUI>();
        cell.titleSizeAtBase = new Vector2(0, 6);
        Set(cell, "titleSizePerRow", new Vector2(0, 8));
        Set(cell, "overlapOffset", new Vector2(0, 1));
        cell.ingredientBackground = UI("Ingredient Background", prefab.transform, -30, -24, 20, 20, typeof(Image));
        cell.productBackground = UI("Product Background", prefab.transform, 30, -24, 20, 20, typeof(Image));
        cell.ingredientDisplay = Preview("Ingredients", prefab.transform, ingredientSlot, -30);
        cell.productDisplay = Preview("Products", prefab.transform, ingredientSlot, 30);
        cell.recipeArrowUI = UI("Arrow", prefab.transform, 0, -24, 10, 10, typeof(Image)).gameObject;
        cell.defaultBG = Sprite("Recipe");
        cell.hoverBG = Sprite("Selected Recipe");
        return prefab;
    }

    private static RectTransform Preview(string name, Transform parent, GameObject slot, float x)
    {
        RectTransform rect = UI(name, parent, 0, 0, 0, 0, typeof(IngredientPreviewUI));
        IngredientPreviewUI preview = rect.GetComponent<IngredientPreviewUI>();
        Set(preview, "slotPrefab", slot);
        preview.constantSlotOffset = new Vector2(x, -24);
        preview.cumulativeSlotOffset = new Vector2(-24, 0);
        preview.rowTotalSlotOffset = new Vector2(12, 0);
        preview.rowOffset = new Vector2(0, -24);
        preview.maxColumns = 3;
        return rect;
    }
}
