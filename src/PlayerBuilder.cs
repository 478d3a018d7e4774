/*
 * Drives a hotbar construction tool that previews a structure as a hologram, colours it by whether
 * the player can afford it and whether the spot is collision-free, and on left click spawns the
 * real object and removes its ingredients. UseTool picks a path from the components on
 * constructionPrefab: buildings are placed on a foundation surface, and splines are built between
 * two anchor ports. Spline building is a two-state process held in startSplinePort and
 * endSplinePort. The first click picks a free start anchor. Later calls look for a compatible end
 * anchor, or fall back to a pole placed through TryBuilding in preview-only mode. Both paths share
 * the player's constructionHologramObject, and the spline path also uses splineHologramObject.
 * DestroySplineHologram resets the spline state after a placement click.
 */
using System.Collections.Generic;
using UnityEngine;
using FluffyUnderware.Curvy;
using FluffyUnderware.Curvy.Generator;
using FluffyUnderware.Curvy.Controllers;
using System.Linq;
 
/// <summary>
/// UseTool overrides HotbarTool. Any state that must last between calls is kept in the fields
/// below, above all the chosen spline ports.
/// </summary>
public class PlayerBuilder : HotbarTool
{
    [Header("Building Construction")]
    [SerializeField] public GameObject constructionPrefab;
    /// <summary>
    /// When true, TryBuilding rebuilds the hologram's combined mesh from the prefab on its next
    /// call and then clears the flag.
    /// </summary>
    public bool constructionPrefabChanged; 
    [SerializeField] private float maxBuildingDistance;

    [Header("Spline Construction")]
    public Transform startSplinePort;
    /// <summary>
    /// Overwritten on every call that finds an end candidate. It holds either the transform of an
    /// anchor collider or the first child of the pole hologram.
    /// InstantiateAndDirectSplineControlPoints tells the two apart by checking it for a
    /// SplineAnchor.
    /// </summary>
    public Transform endSplinePort;
    public int startSplineInteractionType; //0 is undirected, 1 is directed forward, 2 is directed backward, 3 is mandatory forward, 4 is mandatory backward. Directed port will consume the other type of port. Cannot change while constructing
    public int endSplineInteractionType; //0 is undirected, 1 is directed forward, 2 is directed backward, 3 is mandatory forward, 4 is mandatory backward, 5 is mandatory connected to the start point port. Directed port will consume the other type of port. Cannot change while constructing
    [SerializeField] private GameObject polePrefab;

    [Header("Grid Alignment")]
    [SerializeField] private GameObject gridHologramPrefab;
    /// <summary>
    /// Destroyed after a successful placement and in OnDestroy.
    /// </summary>
    public GameObject gridOriginPreview;
    /// <summary>
    /// When set, its MeshRenderer is passed to ChangeMaterialsInModel as an extra list argument on
    /// every recolour of the building hologram.
    /// </summary>
    public GameObject gridHologramPreview;

    /// <summary>
    /// Accumulated angle in degrees, applied as a spin about the hologram's up axis. It is kept
    /// across calls and never reset after building, so the next building starts at the same angle.
    /// </summary>
    [SerializeField] private float inputtedConstructionRotation;
    [SerializeField] private bool useGrid;

    /// <summary>
    /// Rebuilt on every spline call that has both a start and an end. The same list is later
    /// removed from the inventory when the spline is placed.
    /// </summary>
    List<InventoryItem> requiredSplineIngredients;
    [SerializeField] Material insufficientIngredientsMaterial;
    /// <summary>
    /// Computed earlier in the same call that reads it for the placement click.
    /// </summary>
    private bool correctSplineIngredients;

    Vector3 previous_constructionHitPoint;
    
    /// <summary>
    /// The checks are independent, so a prefab carrying both Building and SplineBuilding would run
    /// both paths. For Building prefabs, right-click grid origin picking runs before placement.
    /// </summary>
    public override void UseTool(PlayerManager player, Transform pointer)
    {
        if(constructionPrefab.GetComponent<Building>()) TrySettingGridOrigin(pointer, player);
        if(constructionPrefab.GetComponent<Building>()) TryBuilding(constructionPrefab, player, pointer, true); 
        if(constructionPrefab.GetComponent<SplineBuilding>()) TryBuildingSpline(player, pointer);
    }

    /// <summary>
    /// Acts only on the frame the right mouse button goes down. It casts an unlimited ray against
    /// gridOriginMask. On a miss, hit keeps its default value with a null collider, so nothing
    /// changes.
    /// </summary>
    private void TrySettingGridOrigin(Transform pointer, PlayerManager player)
    {
        if(Input.GetMouseButtonDown(1))
        {
            RaycastHit hit;
            Physics.Raycast(pointer.transform.position, pointer.transform.forward, out hit, Mathf.Infinity, GlobalVariables.Instance.gridOriginMask);
            if(hit.collider && hit.collider.GetComponentInParent<Building>()) //right clicking siphoning tool at a building
            {   
                // Copies both the position and the rotation of the building's gridOriginLocator
                // into player.gridOrigin, then enables grid use.
                player.gridOrigin.position = hit.collider.GetComponentInParent<Building>().gridOriginLocator.transform.position;
                player.gridOrigin.rotation = hit.collider.GetComponentInParent<Building>().gridOriginLocator.transform.rotation;
                player.allowedToUseGrid = true;
            }
        }
    }

    /// <summary>
    /// Casts from the pointer against the foundation mask, then positions, orients and colours the
    /// shared construction hologram. It places the building on click. With allowedToBuild false,
    /// used for the spline's pole, it only positions the hologram and skips ingredients, colouring
    /// and placement. The hologram is hidden first and shown again only when the ray hits a
    /// foundation on the player's own orbit parent.
    /// </summary>
    private void TryBuilding(GameObject buildingPrefab, PlayerManager player, Transform pointer, bool allowedToBuild = true)
    {   
        Physics.Raycast(pointer.transform.position, pointer.transform.forward, out RaycastHit hit, GlobalVariables.Instance.maxBuildingDistance, GlobalVariables.Instance.foundationMask);

        player.constructionHologramObject.SetActive(false);
        if(hit.collider && hit.collider.GetComponentInParent<BaseGravity>() == player.myOrbitParent) //aiming at proper planet
        {
            if(!player.inputsLocked)
            {
                // The scroll input is scaled by deltaTime and by the rotation speed. For example,
                // a scroll of 0.1, a deltaTime of 0.02 and a speed of 1000 add 2 degrees. Q and E
                // step by exactly 90 degrees. None of this applies while inputs are locked.
                inputtedConstructionRotation += Input.GetAxisRaw("Mouse ScrollWheel") * Time.deltaTime * GlobalVariables.Instance.constructionRotationScrollSpeed;

                if(Input.GetKeyDown("q")) inputtedConstructionRotation -= 90f;
                if(Input.GetKeyDown("e")) inputtedConstructionRotation += 90f;
            }

            float constructionRotation = inputtedConstructionRotation;

            player.constructionHologramObject.SetActive(true);
            // Parenting to the rotating orbit parent keeps the hologram moving with the body it
            // sits on. Its world position is set again below.
            player.constructionHologramObject.transform.SetParent(hit.collider.GetComponentInParent<OrbitalGravity>().rotatingOrbitParent);

            //combines mesh and collider of model if the stored mesh is outdated (or hasnt been created now)
                if(!player.constructionHologramObject.GetComponent<MeshFilter>().sharedMesh || constructionPrefabChanged)
                {
                    // Every submesh of every child MeshFilter becomes its own CombineInstance with
                    // that child's world matrix, so the prefab's stored transforms are baked into
                    // the vertices. For example, two filters with 3 and 1 submeshes give 4
                    // instances.
                    MeshFilter[] meshes = buildingPrefab.GetComponentsInChildren<MeshFilter>(); 
                    var combine = new List<CombineInstance>();
                    for(int i = 0; i < meshes.Length; i++) //combines to multiple meshes so it does work :(
                    {
                        for(int k = 0; k < meshes[i].sharedMesh.subMeshCount; k++)
                        {
                            var combineInstance = new CombineInstance();
                            combineInstance.mesh = meshes[i].sharedMesh;
                            combineInstance.subMeshIndex = k;
                            combineInstance.transform = meshes[i].transform.localToWorldMatrix;
                            combine.Add(combineInstance);
                        }
                    }
                    // Passing true merges everything into one submesh. The collider gets its own
                    // combined mesh, so the hologram's physical shape matches its visual one.
                    player.constructionHologramObject.GetComponent<MeshFilter>().mesh = new Mesh();
                    player.constructionHologramObject.GetComponent<MeshFilter>().mesh.CombineMeshes(combine.ToArray(), true);
                    player.constructionHologramObject.GetComponent<MeshCollider>().sharedMesh = new Mesh();
                    player.constructionHologramObject.GetComponent<MeshCollider>().sharedMesh.CombineMeshes(combine.ToArray(), true);
                    // After this, later calls reuse the mesh. It is rebuilt only when the flag is
                    // set again or when the meshes are nulled after a placement, which leaves
                    // sharedMesh empty.
                    constructionPrefabChanged = false;
                }

            player.constructionHologramObject.transform.position = hit.point; 

            // The second ray starts 0.1 units out along the surface normal and casts back down for
            // up to 10 units. It is used to find the face of an adjacent building to snap to.
            Physics.Raycast(hit.point + 0.1f*hit.normal, -hit.normal, out RaycastHit hit2, 10f, GlobalVariables.Instance.foundationMask); //checks down at the spot of the hit point to snap to adjacent building
            // A zero hit point is treated as no hit. On a hit, the hologram is lifted by half the
            // building size along the normal's axes. For example, a normal of (0,1,0) with a size
            // of (4,2,4) raises it by 1 unit.
            if(hit2.point != Vector3.zero)
            {
                player.constructionHologramObject.transform.position = hit2.point + new Vector3(hit2.normal.x * buildingPrefab.GetComponent<Building>().buildingSize.x/2, hit2.normal.y * buildingPrefab.GetComponent<Building>().buildingSize.y/2, hit2.normal.z * buildingPrefab.GetComponent<Building>().buildingSize.z/2);
                player.constructionHologramObject.transform.rotation = Quaternion.Euler(Vector3.zero);
            } else { //else do not snap
                player.constructionHologramObject.transform.position = hit.point;
                player.constructionHologramObject.transform.rotation = Quaternion.Euler(Vector3.zero);
            }

            // Aligns the hologram's up with the normal from the second ray, then spins it about
            // that axis by the accumulated angle, around its own position.
            player.constructionHologramObject.transform.up = hit2.normal;
            player.constructionHologramObject.transform.RotateAround(player.constructionHologramObject.transform.position, player.constructionHologramObject.transform.up, constructionRotation);

            // In pole preview mode the method stops here, with the hologram positioned but not
            // recoloured.
            if(allowedToBuild)
            {
                //shows ingredients only if changed
                List<InventoryItem> myIngredients = buildingPrefab.GetComponent<Structure>().buildingIngredients;
                // Redraws the preview bar only when this prefab's list differs from the last one
                // the bar showed.
                if(!buildingPrefab.GetComponent<Structure>().buildingIngredients.SequenceEqual(player.ingredientPreviewBar.previousIngredientList))
                {
                    player.ingredientPreviewBar.UpdateVisuals(buildingPrefab.GetComponent<Structure>().buildingIngredients , player.GetComponent<PlayerInventory>(), false);
                }

                // Every ingredient must be present at least at its stackSize. An empty ingredient
                // list counts as affordable.
                bool correctIngredients = true;
                foreach(InventoryItem item in myIngredients)
                {
                    if(player.GetComponent<PlayerInventory>().CountTypeOfItem(item) < item.stackSize)
                    {
                        correctIngredients = false;
                    }
                }
                
                // Colours follow a fixed priority, and the flag makes sure only one is applied per
                // call. Missing ingredients come first, then an invalid placement reported by
                // HologramCollisionDetector, and only otherwise the valid material.
                bool appliedMaterials = false;
                if(!appliedMaterials && !correctIngredients)
                {
                    appliedMaterials = true;
                    if(gridHologramPreview)
                    {
                        GlobalVariables.ChangeMaterialsInModel(player.constructionHologramObject.transform, GlobalVariables.Instance.insufficientCostsHologramMaterial, null, new List<MeshRenderer>(){gridHologramPreview.GetComponent<MeshRenderer>()});
                    } else {
                        GlobalVariables.ChangeMaterialsInModel(player.constructionHologramObject.transform, GlobalVariables.Instance.insufficientCostsHologramMaterial);
                    }
                }
                if(!appliedMaterials && !player.constructionHologramObject.GetComponent<HologramCollisionDetector>().validPlacement)
                {
                    appliedMaterials = true;
                    if(gridHologramPreview)
                    {
                        GlobalVariables.ChangeMaterialsInModel(player.constructionHologramObject.transform, GlobalVariables.Instance.invalidHologramMaterial, null, new List<MeshRenderer>(){gridHologramPreview.GetComponent<MeshRenderer>()});
                    } else {
                        GlobalVariables.ChangeMaterialsInModel(player.constructionHologramObject.transform, GlobalVariables.Instance.invalidHologramMaterial);
                    }
                }
                if(!appliedMaterials)
                {
                    appliedMaterials = true;
                    if(gridHologramPreview)
                    {
                        GlobalVariables.ChangeMaterialsInModel(player.constructionHologramObject.transform, GlobalVariables.Instance.validHologramMaterial, null, new List<MeshRenderer>(){gridHologramPreview.GetComponent<MeshRenderer>()});
                    } else {
                        GlobalVariables.ChangeMaterialsInModel(player.constructionHologramObject.transform, GlobalVariables.Instance.validHologramMaterial);
                    }
                }
               
                // Placement needs all four conditions at once. The copy records its source prefab
                // and takes the hologram's pose and parent, which is the rotating orbit parent.
                if(correctIngredients && Input.GetMouseButtonDown(0) && !player.inputsLocked && player.constructionHologramObject.GetComponent<HologramCollisionDetector>().validPlacement)
                {   
                    //instantiates actual model
                    GameObject instantiatedObject = Instantiate(buildingPrefab.gameObject);
                    instantiatedObject.GetComponent<Structure>().structurePrefab = buildingPrefab;
                    instantiatedObject.transform.position = player.constructionHologramObject.transform.position;
                    instantiatedObject.transform.rotation = player.constructionHologramObject.transform.rotation;
                    instantiatedObject.transform.SetParent(player.constructionHologramObject.transform.parent);
                    //deletes ingredients
                    player.constructionHologramObject.GetComponent<MeshFilter>().mesh = null;
                    player.constructionHologramObject.GetComponent<MeshCollider>().sharedMesh = null;
                    // Ingredients are removed only after the object exists. The preview bar is
                    // redrawn with the same list so it shows the new inventory counts.
                    player.GetComponent<PlayerInventory>().RemoveItemsViaList(myIngredients);
                    player.GetComponent<PlayerInventory>().UpdateUIs();
                    player.ingredientPreviewBar.UpdateVisuals(myIngredients, player.GetComponent<PlayerInventory>(), false);
                    // A successful placement also destroys both grid previews.
                    if(gridOriginPreview != null) Destroy(gridOriginPreview.gameObject);
                    if(gridHologramPreview != null) Destroy(gridHologramPreview.gameObject);
                }
            }
        }
    } 

    /// <summary>
    /// Hides the building hologram and collapses the spline hologram to zero scale at the start of
    /// every call. Any branch that finds a usable spot restores the scale to one. The zero-scale
    /// check further down therefore detects that no end was found this call. Scale is used instead
    /// of deactivation so the hologram's parenting is left intact.
    /// </summary>
    private void TryBuildingSpline(PlayerManager player, Transform pointer)
    {
        player.constructionHologramObject.SetActive(false);
        player.splineHologramObject.transform.localScale = Vector3.zero;

        // RaycastAll gives no distance ordering, so the first qualifying anchor in the array wins,
        // not necessarily the nearest. Every collider on splineAnchorMask is expected to carry a
        // SplineAnchor, since its attachment is read without a null check.
        RaycastHit[] hits = Physics.RaycastAll(pointer.transform.position, pointer.transform.forward, GlobalVariables.Instance.maxBuildingDistance, GlobalVariables.Instance.splineAnchorMask);

        if (startSplinePort == null) //if nothing selected, take any potential starter
        {
            for(int i = 0; i < hits.Length; i++) //cast rays forward, see if alighned to small spheres at ends of things
            {
                // A start candidate must have no attachment and must sit on the same gravity body
                // the player orbits.
                if(hits[i].collider.GetComponent<SplineAnchor>().attachment == null && hits[i].collider.GetComponentInParent<BaseGravity>() == player.myOrbitParent) //if such a start exists, raycast to see if theres an end anywhere
                { 
                    player.splineHologramObject.transform.localScale = Vector3.one;
                    player.splineHologramObject.transform.SetParent(hits[i].transform.GetComponentInParent<OrbitalGravity>().rotatingOrbitParent);
                    player.splineHologramObject.GetComponent<SplineBuilding>().UpdateSplineModel(constructionPrefab.GetComponent<SplineBuilding>().inputMesh.Meshes);
                    // Draws a short stub preview from the anchor to 1.1 units along its forward.
                    // Both ends share the anchor's rotation, with opposite tangents.
                    player.splineHologramObject.GetComponent<SplineBuilding>().itemSpline.AdjustSplineControlPoints(hits[i].collider.transform.position, hits[i].collider.transform.position + hits[i].collider.transform.forward * 1.1f, hits[i].collider.transform.rotation, hits[i].collider.transform.rotation, hits[i].collider.transform.forward, -hits[i].collider.transform.forward);
                    GlobalVariables.ChangeMaterialsInModel(player.splineHologramObject.transform, GlobalVariables.Instance.validHologramMaterial, constructionPrefab);
                    // Clicking locks in the start port and its interaction type. The break stops
                    // at the first candidate either way.
                    if(Input.GetMouseButtonDown(0))
                    {
                        startSplinePort = hits[i].collider.GetComponent<SplineAnchor>().transform;
                        startSplineInteractionType = hits[i].collider.GetComponent<SplineAnchor>().interactionType;
                    }
                    break;
                } 
            }
        } 
        else if(startSplinePort != null) //if already chose start, start going for the end
        {
            // A right click drops the chosen start and returns before any hologram work, leaving
            // the spline hologram at zero scale.
            if(Input.GetMouseButtonDown(1))
            {
                startSplinePort = null;
                return;
            }

            bool foundEndport = false;
            
            for(int i = 0; i < hits.Length; i++)
            {
                // An end must be free, on the same body as the start, on the player's body, and
                // not belong to the same Structure as the start. The last test checks every anchor
                // under the hit's Structure.
                if(hits[i].collider.GetComponent<SplineAnchor>().attachment == null && hits[i].collider.GetComponentInParent<BaseGravity>() == startSplinePort.GetComponentInParent<BaseGravity>() && hits[i].collider.GetComponentInParent<BaseGravity>() == player.myOrbitParent && !hits[i].collider.GetComponentInParent<Structure>().GetComponentsInChildren<SplineAnchor>().Any(anchor => anchor.transform == startSplinePort)) //if obtained valid end port
                {
                    // A forward type (1 or 3) pairs with a backward type (2 or 4), or the reverse.
                    // Type 5 on either side pairs with anything other than 0. For example, start 1
                    // with end 4 passes, start 0 with end 5 fails, and start 5 with end 5 passes.
                    if(((startSplineInteractionType == 1 || startSplineInteractionType == 3) && (hits[i].collider.GetComponent<SplineAnchor>().interactionType == 2 || hits[i].collider.GetComponent<SplineAnchor>().interactionType == 4)) || //If start is directed forward and end is directed backward
                      ((startSplineInteractionType == 2 || startSplineInteractionType == 4) && (hits[i].collider.GetComponent<SplineAnchor>().interactionType == 1 || hits[i].collider.GetComponent<SplineAnchor>().interactionType == 3)) || //If start is directed backward and end is directed forward
                      ((startSplineInteractionType != 0 && hits[i].collider.GetComponent<SplineAnchor>().interactionType == 5) || (startSplineInteractionType == 5 && hits[i].collider.GetComponent<SplineAnchor>().interactionType != 0))) //always connect to an end connection port
                    { 
                        foundEndport = true;
                        // Draws a debug cross at the accepted end port.
                        DEBUG_CrossDrawer.Instance.DEBUG_DrawVariablePointCross(hits[i].collider.transform.position, Color.blue, false, 0.1f, 0.1f, 10f);

                        endSplinePort = hits[i].collider.transform;
                        endSplineInteractionType = hits[i].collider.GetComponent<SplineAnchor>().interactionType;
                        player.splineHologramObject.transform.localScale = Vector3.one;
                        // Here the hologram is parented to the start body's own transform, not its
                        // rotating orbit parent.
                        player.splineHologramObject.transform.SetParent(startSplinePort.GetComponentInParent<BaseGravity>().transform);
                        // The spline runs from start to end, and each port's forward is used as
                        // the tangent at that end.
                        player.splineHologramObject.GetComponent<SplineBuilding>().itemSpline.AdjustSplineControlPoints(startSplinePort.position, endSplinePort.position, startSplinePort.rotation, endSplinePort.rotation, startSplinePort.forward, endSplinePort.forward);
                        GlobalVariables.ChangeMaterialsInModel(player.splineHologramObject.transform, GlobalVariables.Instance.validHologramMaterial, constructionPrefab);

                        break;
                    } 
                }
            }

            if(!foundEndport) //if didnt get an endport, then do pole building instead
            {   
                // In preview-only mode, TryBuilding just positions the pole hologram where the
                // pointer hits a foundation.
                TryBuilding(polePrefab, player, pointer, false);
                
                //if mouse is not aiming on the base planet, dont show hologram
                if(player.constructionHologramObject.GetComponentInParent<BaseGravity>() != startSplinePort.GetComponentInParent<BaseGravity>())
                {
                    // Hides the pole hologram if the pointer landed on a different body than the
                    // start port.
                    player.constructionHologramObject.SetActive(false);
                }
                
                if(player.constructionHologramObject.activeSelf)
                {
                    // The pole hologram's first child becomes the end port, with type 5. The
                    // spline preview is drawn to it just as to an anchor end.
                    endSplinePort = player.constructionHologramObject.transform.GetChild(0);
                    endSplineInteractionType = 5;
                    player.splineHologramObject.transform.localScale = Vector3.one;
                    player.splineHologramObject.transform.SetParent(startSplinePort.GetComponentInParent<BaseGravity>().transform);
                    player.splineHologramObject.GetComponent<SplineBuilding>().itemSpline.AdjustSplineControlPoints(startSplinePort.position, endSplinePort.position, startSplinePort.rotation, endSplinePort.rotation, startSplinePort.forward, endSplinePort.forward);
                    GlobalVariables.ChangeMaterialsInModel(player.splineHologramObject.transform, GlobalVariables.Instance.validHologramMaterial, constructionPrefab);    
                }
            }

            //empty spline hologram, instead of making hologram dorp to 0 we'll change the scale, since setting TF to 0 can cause parenting trouble
            if (player.splineHologramObject.transform.localScale == Vector3.zero) //if no valid spot, identical to first hologram generation
            { 
                // No end was found, so the preview bar is emptied and the short stub from the
                // start port is shown again, matching the first state.
                player.ingredientPreviewBar.UpdateVisuals(new List<InventoryItem>(), player.GetComponent<PlayerInventory>(), false);
                player.splineHologramObject.transform.localScale = Vector3.one;
                player.splineHologramObject.transform.SetParent(startSplinePort.GetComponentInParent<BaseGravity>().transform);
                player.splineHologramObject.GetComponent<SplineBuilding>().UpdateSplineModel(constructionPrefab.GetComponent<SplineBuilding>().inputMesh.Meshes);
                player.splineHologramObject.GetComponent<SplineBuilding>().itemSpline.AdjustSplineControlPoints(startSplinePort.position, startSplinePort.position + startSplinePort.forward*1.1f, startSplinePort.rotation, startSplinePort.rotation, startSplinePort.forward, -startSplinePort.forward);
                GlobalVariables.ChangeMaterialsInModel(player.splineHologramObject.transform, GlobalVariables.Instance.validHologramMaterial, constructionPrefab);
            } else //if has a proper start and end
            {
                // The list is rebuilt on every call. Pole entries pass through DuplicateItemData
                // before spline amounts are added to their stack sizes below.
                requiredSplineIngredients = new List<InventoryItem>();

                if(!foundEndport) //copies pole ingredients only if pole has been made for real
                {
                    requiredSplineIngredients.AddRange(polePrefab.GetComponent<Structure>().buildingIngredients.Select(item => GlobalVariables.DuplicateItemData(item)));
                }

                for(int i = 0; i < constructionPrefab.GetComponent<Structure>().buildingIngredients.Count; i++) //adds ingredients of spline
                {
                    
                    InventoryItem splineIngredient = new InventoryItem();
                    splineIngredient.rawItemData = constructionPrefab.GetComponent<Structure>().buildingIngredients[i].rawItemData;
                    // The spline's per-unit cost is multiplied by the current curve length and
                    // rounded up. For example, 2 per unit over a length of 3.4 gives ceil(6.8) =
                    // 7. A zero-length curve costs 0.
                    splineIngredient.stackSize = Mathf.CeilToInt(constructionPrefab.GetComponent<Structure>().buildingIngredients[i].stackSize * player.splineHologramObject.GetComponent<SplineBuilding>().itemSpline.splineCurve.Length);
                    // Amounts of the same rawItemData are merged. For example, a pole needing 3 of
                    // an item plus a spline needing 7 of it gives one entry of 10.
                    if (requiredSplineIngredients.Any(item => item.rawItemData == splineIngredient.rawItemData)) //if theres already an ingredient of the same type in the group, simply increase stack size
                    {
                        requiredSplineIngredients.First(item => item.rawItemData == splineIngredient.rawItemData).stackSize += splineIngredient.stackSize;
                    } else //otherwise add new ingredient to counting
                    {
                        requiredSplineIngredients.Add(splineIngredient);
                    }   
                }

                //shows pole + spline ingredients
                bool ingredientsAreTheSame = true;
                // The lists count as unchanged only if they have equal length and every pair
                // matches under CompareItems in order. Any difference triggers a redraw.
                if(requiredSplineIngredients.Count == player.ingredientPreviewBar.previousIngredientList.Count)
                {
                    for(int i = 0; i < requiredSplineIngredients.Count; i++)
                    {
                        if(!GlobalVariables.CompareItems(requiredSplineIngredients[i], player.ingredientPreviewBar.previousIngredientList[i], true))
                        {
                            ingredientsAreTheSame = false; 
                        }
                    }
                } else {
                    ingredientsAreTheSame = false;
                }

                if(!ingredientsAreTheSame)
                {
                    player.ingredientPreviewBar.UpdateVisuals(requiredSplineIngredients, player.GetComponent<PlayerInventory>(), false);
                }

                // Same affordability test as for buildings, run over the combined pole and spline
                // list.
                correctSplineIngredients = true;
                foreach(InventoryItem item in requiredSplineIngredients)
                {
                    if(player.GetComponent<PlayerInventory>().CountTypeOfItem(item) < item.stackSize)
                    {
                        correctSplineIngredients = false;
                    }
                }

                // The priority is missing ingredients first, then an invalid pole placement
                // (checked only while the pole hologram is active), then an invalid spline
                // placement, then valid. Each step recolours the spline hologram and, where
                // present, the pole hologram together.
                bool appliedMaterials = false;
                if(!appliedMaterials && !correctSplineIngredients)
                {
                    appliedMaterials = true;
                    GlobalVariables.ChangeMaterialsInModel(player.splineHologramObject.transform, GlobalVariables.Instance.insufficientCostsHologramMaterial, constructionPrefab);

                    if(player.constructionHologramObject)
                    {
                        if(gridHologramPreview)
                        {
                            GlobalVariables.ChangeMaterialsInModel(player.constructionHologramObject.transform, GlobalVariables.Instance.insufficientCostsHologramMaterial, null, new List<MeshRenderer>(){gridHologramPreview.GetComponent<MeshRenderer>()});
                        } else {
                            GlobalVariables.ChangeMaterialsInModel(player.constructionHologramObject.transform, GlobalVariables.Instance.insufficientCostsHologramMaterial);
                        }
                    }
                }
                if(!appliedMaterials && player.constructionHologramObject.activeSelf && !player.constructionHologramObject.GetComponent<HologramCollisionDetector>().validPlacement)
                {
                    appliedMaterials = true;
                    GlobalVariables.ChangeMaterialsInModel(player.splineHologramObject.transform, GlobalVariables.Instance.invalidHologramMaterial, constructionPrefab);

                    if(player.constructionHologramObject)
                    {
                        if(gridHologramPreview)
                        {
                            GlobalVariables.ChangeMaterialsInModel(player.constructionHologramObject.transform, GlobalVariables.Instance.invalidHologramMaterial, null, new List<MeshRenderer>(){gridHologramPreview.GetComponent<MeshRenderer>()});
                        } else {
                            GlobalVariables.ChangeMaterialsInModel(player.constructionHologramObject.transform, GlobalVariables.Instance.invalidHologramMaterial);
                        }
                    }
                }
                if(!appliedMaterials && !player.splineHologramObject.GetComponent<HologramCollisionDetector>().validPlacement)
                {
                    appliedMaterials = true;
                    GlobalVariables.ChangeMaterialsInModel(player.splineHologramObject.transform, GlobalVariables.Instance.invalidHologramMaterial, constructionPrefab);
                    
                    if(player.constructionHologramObject)
                    {
                        if(gridHologramPreview)
                        {
                            GlobalVariables.ChangeMaterialsInModel(player.constructionHologramObject.transform, GlobalVariables.Instance.invalidHologramMaterial, null, new List<MeshRenderer>(){gridHologramPreview.GetComponent<MeshRenderer>()});
                        } else {
                            GlobalVariables.ChangeMaterialsInModel(player.constructionHologramObject.transform, GlobalVariables.Instance.invalidHologramMaterial);
                        }
                    }
                }

                if(!appliedMaterials)
                {
                    appliedMaterials = true;
                    GlobalVariables.ChangeMaterialsInModel(player.splineHologramObject.transform, GlobalVariables.Instance.validHologramMaterial, constructionPrefab); 

                    if(player.constructionHologramObject)
                    {
                        if(gridHologramPreview)
                        {
                            GlobalVariables.ChangeMaterialsInModel(player.constructionHologramObject.transform, GlobalVariables.Instance.validHologramMaterial, null, new List<MeshRenderer>(){gridHologramPreview.GetComponent<MeshRenderer>()});
                        } else {
                            GlobalVariables.ChangeMaterialsInModel(player.constructionHologramObject.transform, GlobalVariables.Instance.validHologramMaterial);
                        }
                    }
                }

                // Runs on a left click only when both ports are set, which holds in every state
                // that reaches this branch.
                if(Input.GetMouseButtonDown(0) && !player.inputsLocked && startSplinePort != null && endSplinePort != null)
                {   
                    // Both the pole and the spline holograms must be collision-free, along with
                    // enough ingredients. When ending on an existing port the pole hologram is
                    // inactive, and is not checked.
                    if((!player.constructionHologramObject.activeSelf || player.constructionHologramObject.GetComponent<HologramCollisionDetector>().validPlacement) && player.splineHologramObject.GetComponent<HologramCollisionDetector>().validPlacement && correctSplineIngredients)
                    {
                        //instantiates actual model
                        GameObject instantiatedObject = Instantiate(constructionPrefab);
                        // The spawned spline records its source prefab and is first parented to
                        // the start body. InstantiateAndDirectSplineControlPoints then sets its
                        // control points and attachments and reparents it.
                        instantiatedObject.GetComponent<Structure>().structurePrefab = constructionPrefab;
                        instantiatedObject.transform.SetParent(startSplinePort.GetComponentInParent<BaseGravity>().transform);
                        InstantiateAndDirectSplineControlPoints(instantiatedObject, player);
                        // Called with a null material on the new object.
                        GlobalVariables.ChangeMaterialsInModel(instantiatedObject.transform, null, constructionPrefab);

                        //deletes ingredients
                        player.GetComponent<PlayerInventory>().RemoveItemsViaList(requiredSplineIngredients);
                        // The same combined list that was priced for the preview is the one
                        // removed, and the bar is redrawn afterwards.
                        player.GetComponent<PlayerInventory>().UpdateUIs();
                        player.ingredientPreviewBar.UpdateVisuals(requiredSplineIngredients, player.GetComponent<PlayerInventory>(), false);
                    }

                    // This teardown runs on every placement click with both ports set, even when
                    // the checks above failed. A rejected click therefore also clears the chosen
                    // start port and the grid previews.
                    player.constructionHologramObject.GetComponent<MeshFilter>().mesh = null;
                    player.constructionHologramObject.GetComponent<MeshCollider>().sharedMesh = null;
                    if(gridOriginPreview != null) Destroy(gridOriginPreview.gameObject);
                    if(gridHologramPreview != null) Destroy(gridHologramPreview.gameObject);
                    DestroySplineHologram(player);
                }
            }
        }
    }

    /// <summary>
    /// Clearing both ports returns the next spline call to start selection. The spline model is
    /// emptied and every control point is collapsed to the zero vector, so nothing visible remains.
    /// </summary>
    public void DestroySplineHologram(PlayerManager player)
    {
        startSplinePort = null; //resets startpoint
        endSplinePort = null; //resets end point
        player.splineHologramObject.GetComponent<SplineBuilding>().UpdateSplineModel(new List<CGMeshProperties>());
        for(int i = 0; i < player.splineHologramObject.GetComponent<SplineBuilding>().itemSpline.controlPoints.Count; i++)
        {
            player.splineHologramObject.GetComponent<SplineBuilding>().itemSpline.controlPoints[i].position = Vector3.zero; //"deletes" spline hologram
        }
    }

    /// <summary>
    /// Chooses the spline's direction from the two interaction types, sets the control points, and
    /// attaches the spline. An anchor end is attached directly. Otherwise a real pole is spawned at
    /// the pole hologram's pose, and the spline is attached to the pole's first SplineAnchor.
    /// </summary>
    private void InstantiateAndDirectSplineControlPoints(GameObject splineObject, PlayerManager player)
    {
        SplineBuilding constructedSpline = splineObject.GetComponent<SplineBuilding>();
        bool isDirectionPositive = true;
        
        if(endSplinePort.GetComponent<SplineAnchor>())
        {
            // Direction examples: start 4 with end 1 gives reverse, so the spline runs from the
            // end port back to the start. Start 5 with end 2 gives forward. A pairing that matches
            // no clause logs an error and keeps the forward default.
            if(startSplineInteractionType == 5 && endSplineInteractionType == 5)
            {
                isDirectionPositive = true;
            }
            else if(((startSplineInteractionType == 1 || startSplineInteractionType == 3 || startSplineInteractionType == 5) && (endSplineInteractionType == 2 || endSplineInteractionType == 4 || endSplineInteractionType == 5))) 
            {
                isDirectionPositive = true; //standard params
            }
            else if(((startSplineInteractionType == 2 || startSplineInteractionType == 4 || startSplineInteractionType == 5) && (endSplineInteractionType == 1 || endSplineInteractionType == 3 || endSplineInteractionType == 5))) 
            {
                isDirectionPositive = false; //reverse params
            }
            else {Debug.LogError("invalid direction state activated");}

            if(isDirectionPositive)
            {
                constructedSpline.itemSpline.AdjustSplineControlPoints(startSplinePort.position, endSplinePort.position, startSplinePort.rotation, endSplinePort.rotation, startSplinePort.forward, endSplinePort.forward);
            } else {
                constructedSpline.itemSpline.AdjustSplineControlPoints(endSplinePort.position, startSplinePort.position, endSplinePort.rotation, startSplinePort.rotation, endSplinePort.forward, startSplinePort.forward);
            }
            // The direction flag is passed along, so the attachments know which way the spline was
            // laid.
            constructedSpline.SetAttachments(startSplinePort.GetComponent<SplineAnchor>(),endSplinePort.GetComponent<SplineAnchor>(), isDirectionPositive);
            // This final parent overrides the body transform the caller set before this call.
            splineObject.transform.SetParent(startSplinePort.GetComponentInParent<OrbitalGravity>().rotatingOrbitParent);
        } else {
            if(startSplineInteractionType == 5 && endSplineInteractionType == 5)
            {
                isDirectionPositive = true;
            }
            else if(((startSplineInteractionType == 1 || startSplineInteractionType == 3 || startSplineInteractionType == 5) && (endSplineInteractionType == 2 || endSplineInteractionType == 4 || endSplineInteractionType == 5))) 
            {
                isDirectionPositive = true; //standard params
            }
            else if(((startSplineInteractionType == 2 || startSplineInteractionType == 4 || startSplineInteractionType == 5) && (endSplineInteractionType == 1 || endSplineInteractionType == 3 || endSplineInteractionType == 5))) 
            {
                isDirectionPositive = false; //reverse params
            }
            else {Debug.LogError("invalid direction state activated");}

            if(isDirectionPositive)
            {
                constructedSpline.itemSpline.AdjustSplineControlPoints(startSplinePort.position, endSplinePort.position, startSplinePort.rotation, endSplinePort.rotation, startSplinePort.forward, endSplinePort.forward);
            } else {
                constructedSpline.itemSpline.AdjustSplineControlPoints(endSplinePort.position, startSplinePort.position, endSplinePort.rotation, startSplinePort.rotation, endSplinePort.forward, startSplinePort.forward);
            }

            // The pole is spawned only here, at placement time. During preview it exists only as
            // the hologram.
            GameObject instantiatedPole = Instantiate(polePrefab.gameObject);
            instantiatedPole.GetComponent<Structure>().structurePrefab = polePrefab;
            instantiatedPole.transform.position = player.constructionHologramObject.transform.position;
            instantiatedPole.transform.rotation = player.constructionHologramObject.transform.rotation;
            // The first SplineAnchor found among the pole's children becomes the spline's end
            // attachment.
            splineObject.GetComponent<SplineBuilding>().SetAttachments(startSplinePort.GetComponent<SplineAnchor>(), instantiatedPole.GetComponentsInChildren<SplineAnchor>()[0], isDirectionPositive);
            instantiatedPole.transform.SetParent(startSplinePort.GetComponentInParent<OrbitalGravity>().rotatingOrbitParent);
            splineObject.transform.SetParent(startSplinePort.GetComponentInParent<OrbitalGravity>().rotatingOrbitParent);
        }
    }  

    /// <summary>
    /// Destroys both grid preview objects when this tool is destroyed.
    /// </summary>
    void OnDestroy()
    {
         Destroy(gridOriginPreview);
        Destroy(gridHologramPreview);
    }
}
