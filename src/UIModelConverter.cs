/*
 * Draws inventory item models into textures through the shared UI 3D camera, so they can be shown
 * on a UI RawImage, a MeshRenderer's material, or both. CreateItemsAtDisplay3D or
 * CreateItemAtDisplay3D clones item models beside this object and records them in itemModels. Each
 * Update spins those models and calls ConvertModel. ConvertModel moves the models onto
 * activeLayer, aims and sizes the camera, renders into a temporary texture, copies the result to
 * each display, and moves the models to inactiveLayer again. The camera and its target texture are
 * shared through GlobalVariables and are set up again for each display on every call.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;




//This script should be attached to a UI object or 3D object and convert the UI object into a 2D object, that can be displayed on screen.
//This way you can interact with 3D objects as if they were 2D objects in the UI.
public class UIModelConverter : MonoBehaviour
{
    /// <summary>
    /// Either display may be null. ConvertModel renders once per display that is set, so assigning
    /// both renders twice per frame.
    /// </summary>
    [SerializeField]
    public RawImage display2D;
    [SerializeField]
    public MeshRenderer display3D;
    [SerializeField]
    private int activeLayer;
    [SerializeField]
    private int inactiveLayer;
    [SerializeField]
    private int resolutionMultiplier;
    [SerializeField]
    private float itemModelScale;
    [SerializeField]
    private Vector3 totalOffset3D; //The maximum distance off the center we want our models to go. divided by 2
    [SerializeField]
    private Vector3 cumulativeOffset3D; //The representation of the offset of the xth model
    /// <summary>
    /// When true, models are parented to this object's parent instead of to this object. Layer
    /// switching then covers the parent's whole hierarchy, except the display and the display's
    /// parent.
    /// </summary>
    [SerializeField]
    private bool modelsInSiblings;
    /// <summary>
    /// Filled by CreateItemAtDisplay3D and spun each frame in Update. Old entries are destroyed
    /// before the list is replaced.
    /// </summary>
    public List<GameObject> itemModels = new List<GameObject>();
    
    // Update is called once per frame
    public void Update()
    {
        //We want our 3D models to spin around in the UI view
        foreach(GameObject currentModel in itemModels)
        {
            // The angle is absolute rather than accumulated: with a speed of 30 and Time.time of
            // 2, yaw is 60 degrees. All models therefore show the same yaw.
            currentModel.transform.localEulerAngles = new Vector3(currentModel.transform.localEulerAngles.x, GlobalVariables.Instance.itemRotationSpeed * Time.time, currentModel.transform.localEulerAngles.z);
        }
        ConvertModel();
    }


    public void ConvertModel()
    {


        // Nothing is drawn for a display that is unassigned.
        if (display2D != null)
        {
            if(modelsInSiblings == false)
            {
                foreach(Transform t in GetComponentsInChildren<Transform>())
                {
                    if(t != display2D.transform)
                    {
                        t.gameObject.layer = activeLayer;
                    }
                }
            }
            else
            {
                foreach (Transform t in transform.parent.GetComponentsInChildren<Transform>())
                {
                    if (t != display2D.transform && t != display2D.transform.parent)
                    {
                        t.gameObject.layer = activeLayer;
                    }
                }
            }

            // Orthographic size is half the view height, so a display 100 wide gives a camera view
            // 200 units tall.
            GlobalVariables.Instance.UIcamera3D.orthographicSize = display2D.GetComponent<RectTransform>().sizeDelta.x;
            GlobalVariables.Instance.UIcamera3D.transform.position = new Vector3(display2D.transform.position.x, display2D.transform.position.y, GlobalVariables.Instance.UI3DCameraOffset);
            GlobalVariables.Instance.UIcamera3D.transform.forward = Vector3.forward;
            GlobalVariables.Instance.UIcamera3D.transform.localEulerAngles = Vector3.zero; //Nullify everything that would change it up
            // Width comes from this object's RectTransform, not display2D's. A multiplier of 4 and
            // a width of 100 gives a 400x400 texture.
            int resolution = resolutionMultiplier * (int)GetComponent<RectTransform>().sizeDelta.x;


            // The active texture is cleared first, so the texture about to be released is not the
            // active one.
            RenderTexture.active = null;
            if (GlobalVariables.Instance.UIcamera3D.targetTexture != null)
            {
                RenderTexture.ReleaseTemporary(GlobalVariables.Instance.UIcamera3D.targetTexture);
            }

            // The third argument requests a 32-bit depth buffer. This target is released at the
            // start of the next conversion.
            GlobalVariables.Instance.UIcamera3D.targetTexture = RenderTexture.GetTemporary(resolution, resolution, 32); //Set this RenderTexture to the output of the targetTexture
            RenderTexture.active = GlobalVariables.Instance.UIcamera3D.targetTexture;
            GlobalVariables.Instance.UIcamera3D.Render();

            RenderTexture oldRenderTexture = display2D.texture as RenderTexture;
            if (oldRenderTexture != null)
            {
                RenderTexture.ReleaseTemporary(oldRenderTexture);
            }
            // The display gets its own copy because the camera's target is released on the next
            // conversion, which could be the display3D branch in this same call. The copy this
            // display held before is released just above.
            display2D.texture = RenderTexture.GetTemporary(resolution, resolution, 32); //Set this RenderTexture to the output of the targetTexture
            // CopyTexture needs matching sizes, which holds because both textures were requested
            // with the same resolution.
            Graphics.CopyTexture(GlobalVariables.Instance.UIcamera3D.targetTexture, display2D.texture); //Copy the targetTexture over to the CameraUI Texture

            // The same objects that were switched above go back to inactiveLayer.
            foreach (Transform t in (modelsInSiblings ? transform.parent : transform).GetComponentsInChildren<Transform>())
            {
                if (t != display2D.transform && !(modelsInSiblings && t == display2D.transform.parent))
                {
                    t.gameObject.layer = inactiveLayer;
                }
            }
        }

        if (display3D != null)
        {
            if (modelsInSiblings == false)
            {
                foreach (Transform t in GetComponentsInChildren<Transform>())
                {
                    if (t != display3D.transform)
                    {
                        t.gameObject.layer = activeLayer;
                    }
                }
            }
            else
            {
                foreach (Transform t in transform.parent.GetComponentsInChildren<Transform>())
                {
                    if (t != display3D.transform && t != display3D.transform.parent)
                    {
                        t.gameObject.layer = activeLayer;
                    }
                }
            }

            // Half the world width gives a view exactly as tall as the display is wide.
            GlobalVariables.Instance.UIcamera3D.orthographicSize = display3D.transform.lossyScale.x * 0.5f;
            // Places the camera one unit behind the display, looking the same way.
            GlobalVariables.Instance.UIcamera3D.transform.position = display3D.transform.position - display3D.transform.forward;
            GlobalVariables.Instance.UIcamera3D.transform.forward = display3D.transform.forward;
            GlobalVariables.Instance.UIcamera3D.transform.rotation = display3D.transform.rotation;
            // Subtracting (0,0,90) rolls the camera a quarter turn about its viewing axis.
            GlobalVariables.Instance.UIcamera3D.transform.localEulerAngles -= Vector3.forward * 90f; //Rotate it upwards by 90 degrees so it's in the tiltad angle

            // No size factor applies here, so the texture is multiplier by multiplier pixels
            // regardless of the renderer's scale.
            int resolution = resolutionMultiplier;             //Render the camera
            RenderTexture.active = null;
            if (GlobalVariables.Instance.UIcamera3D.targetTexture != null)
            {
                RenderTexture.ReleaseTemporary(GlobalVariables.Instance.UIcamera3D.targetTexture);
            }
            GlobalVariables.Instance.UIcamera3D.targetTexture = RenderTexture.GetTemporary(resolution, resolution, 32); //Set this RenderTexture to the output of the targetTexture
            RenderTexture.active = GlobalVariables.Instance.UIcamera3D.targetTexture;
            GlobalVariables.Instance.UIcamera3D.Render();

            // The material's current texture is released only if it is a RenderTexture, so an
            // ordinary starting texture is left alone.
            RenderTexture oldRenderTexture = display3D.material.mainTexture as RenderTexture; //Release old texture
            if (oldRenderTexture != null)
            {
                RenderTexture.ReleaseTemporary(oldRenderTexture);
            }
            display3D.material.mainTexture = RenderTexture.GetTemporary(resolution, resolution, 32); //Display render texture on the display3D
            Graphics.CopyTexture(GlobalVariables.Instance.UIcamera3D.targetTexture, display3D.material.mainTexture);

            // Mirrors the loop above, leaving the display and, in sibling mode, its parent on
            // their own layer.
            foreach (Transform t in (modelsInSiblings ? transform.parent : transform).GetComponentsInChildren<Transform>()) //Turn off all models
            {
                if (t != display3D.transform && !(modelsInSiblings && t == display3D.transform.parent))
                {
                    t.gameObject.layer = inactiveLayer;
                }
            }
        }
    }

    /// <summary>
    /// Clears every existing model once, then adds one per slot without clearing again.
    /// </summary>
    public void CreateItemsAtDisplay3D(List<InventorySlot> passInventory)
    {
        foreach (GameObject item in itemModels)
        {
            Destroy(item);
        }
        itemModels = new List<GameObject> { };

        for(int i = 0; i < passInventory.Count; i++)
        {
            // With 3 slots, slot 0 gets 2×totalOffset3D and slot 2 gets 2×totalOffset3D +
            // 2×cumulativeOffset3D. A slot with no item data creates nothing but still takes up
            // its step in the spacing.
            Vector3 offset = totalOffset3D * (passInventory.Count - 1) + cumulativeOffset3D * i;
            CreateItemAtDisplay3D(passInventory[i].item, offset, false);
        }
    }

    public void CreateItemAtDisplay3D(InventoryItem passItem, Vector3 offset, bool delete = true)
    {

        if (delete == true)
        {
            foreach (GameObject item in itemModels)
            {
                Destroy(item);
            }
            itemModels = new List<GameObject> { };
        }

        

        // Only items with raw data produce a model. Otherwise, with delete true, the old models
        // are still removed and nothing replaces them.
        if (passItem.rawItemData != null)
        {
            GameObject instantiatedModel = Instantiate(passItem.rawItemData.itemPrefab.GetComponent<RealItemObject>().model);
            itemModels.Add(instantiatedModel);
            // The root and every child are set, since setting a layer does not reach children.
            instantiatedModel.layer = GlobalVariables.Instance.layer_UI;
            foreach (Transform t in instantiatedModel.GetComponentsInChildren<Transform>())
            {
                t.gameObject.layer = GlobalVariables.Instance.layer_UI;
            }

            if(modelsInSiblings == false)
            {
                instantiatedModel.transform.SetParent(transform);
            }
            else
            {
                instantiatedModel.transform.SetParent(transform.parent);
            }

            // Starts at this object's world position, then adds the offset in the parent's local
            // space.
            instantiatedModel.transform.position = transform.position;
            instantiatedModel.transform.localPosition += offset;
            // Copies the prefab's rotation. Update overwrites the y angle every frame.
            instantiatedModel.transform.localEulerAngles = passItem.rawItemData.itemPrefab.transform.localEulerAngles;
            instantiatedModel.transform.localScale = itemModelScale * Vector3.one;
        }
    }
}
