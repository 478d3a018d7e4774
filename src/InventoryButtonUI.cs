/*
 * A hoverable button tied to an InventoryUI. Each frame it tests the cursor against its own rect
 * and swaps its background sprite. On a click it flips the linked inventory's inverted usage, then
 * refreshes that inventory's UIs and any parent spline junction.
 */
using System;
using UnityEngine;

public class InventoryButtonUI : MonoBehaviour
{
    public InventoryUI inventory;
    
    [SerializeField] public RectTransform itemBG;
    [SerializeField] public Sprite defaultBG;
    [SerializeField] public Sprite hoverBG;
    
    public bool mouseOverMe;
    
    /// <summary>
    /// The inspector range pins this at 0, the only index InteractWithButton acts on.
    /// </summary>
    [SerializeField, Range(0f,0f)] int buttonMethodIndex;
    
    public virtual void Update()
    {
        mouseOverMe = GlobalVariables.DetectCursor(GetComponent<RectTransform>());
        
        // A non-interactable UI shows the default sprite and ignores clicks, even with the cursor
        // over it.
        if (mouseOverMe && inventory.interactable)
        {
            InteractWithButton();
            
            ChangeDefaultBackground(true);
        }
        else
        {
            ChangeDefaultBackground(false);
        }
    }
    
    public virtual void ChangeDefaultBackground(bool hover)
    {
        if (hover)
        {
            itemBG.GetComponent<UnityEngine.UI.Image>().sprite = hoverBG;
        }
        else
        {
            itemBG.GetComponent<UnityEngine.UI.Image>().sprite = defaultBG;
        }
    }
    
    public void InteractWithButton()
    {
        // True only on the frame the press begins, so holding the button down toggles once.
        if (Input.GetMouseButtonDown(0))
        {
            if (buttonMethodIndex == 0)
            {
                InvertInventory();
            }
            else
            {
                Debug.LogError("Invalid Index");
            }
        }
    }
    
    public void InvertInventory()
    {
        inventory.linkedInventory.invertedUsage = !inventory.linkedInventory.invertedUsage;
        
        
        inventory.linkedInventory.UpdateUIs();
        
        if (inventory.linkedInventory.GetComponentInParent<SplineJunction>())
        {
            inventory.linkedInventory.GetComponentInParent<SplineJunction>().VisualiseJunction();
        }
        
    }
}
