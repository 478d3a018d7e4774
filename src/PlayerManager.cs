/*
 * Drives a first-person player in Unity. Each frame, Update reads keyboard input, moves the body,
 * switches hotbar tools, toggles the inventory and building menus, mines terrain and picks up
 * items. Tools are instantiated as children of the camera and held in currentTool.
 * ChangeActiveHotbar destroys the previous tool before creating the next, and ResetHotbar first
 * clears any builder holograms. The inputsLocked flag is shared state: opening either menu sets
 * it, and while it is set most input handling and tool use are skipped. Holding X swaps in a
 * deconstruction tool, and releasing X restores the selected numbered slot.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Per-player controller. Awake caches the Rigidbody and applies saved preferences, Start builds
/// the first tool and starts held items, and Update runs the whole input pipeline in a fixed order.
/// </summary>
public class PlayerManager : BaseEntity
{
    [Header("General")]
    public bool inputsLocked = false;
    [Header("Movement Speeds")]
    //walking speeds online once on a spherical planet.
    public float walkingSpeed = 10f;
    public float sprintingSpeed = 10f;
    public float crouchingSpeed = 10f;
    /// <summary>
    /// Applied once as an impulse along bodyController.up on the frame Space is pressed while
    /// grounded.
    /// </summary>
    [SerializeField] float jumpVelocity = 10f;
    /// <summary>
    /// Used only while airborne in normal gravity. It is scaled by Time.deltaTime each frame Space
    /// is held (upward), and applied once on the frame LeftControl is pressed (downward).
    /// </summary>
    [SerializeField] public float groundedJetSpeed = 10f;
    /// <summary>
    /// Zero-G thrust used for movement, for up and down, and as the strength of the velocity brake.
    /// </summary>
    [SerializeField] float vacuumJetSpeed = 10f;
    [SerializeField] public float gravitationalRotationMatchSpeed = 10f;
    /// <summary>
    /// Maximum degrees per second passed to Quaternion.RotateTowards in DrainCameraYZ.
    /// </summary>
    [SerializeField] float landingCameraAdjustmentSpeed = 10f;
    [Header("Object References")]
    [SerializeField] public Transform bodyController;
    [SerializeField] public CameraMovement cameraController;
    /// <summary>
    /// Filled in Awake, although the movement code fetches the Rigidbody again with GetComponent.
    /// </summary>
    [HideInInspector] public Rigidbody myRigidbody;
    [SerializeField] public Transform gameplayUIobject;
    [SerializeField] public Transform UIparent;
    [SerializeField] float spaceStabilisationSpeed;
    public bool marketGardenRotate = false;
    //movement
    [SerializeField] float sprintingMovementMultiplier;
    [SerializeField] float crouchingMovementMultiplier;
    //magnetism mid-air
    [SerializeField] float marketGardenRotateSpeed;

    [Header("Gravity")]
    //for walking and flying (walking around the planet)
    [Header("Magnetic Gravity")]
    [SerializeField] public bool magneticAttraction = false;
    [SerializeField] public float chunkFinderRadius;
    [SerializeField] public List<MagneticLayerInfo> magneticLayers = new();
    [SerializeField] public float triangleLerp = 0.001f;

    [Header("Belt Gravity")]
    [SerializeField] public bool beltAttraction = false;
    [SerializeField] public GravitationalCurve beltWalkingGravity;
    [Header("Grounding")]
    private Vector3 transformPosition_LastFrame;
    private Quaternion transformRotation_LastFrame;

    [Header("Layer Masks")]
    public LayerMask groundMask;
    /// <summary>
    /// Used both by the forward look ray that filters deconstructingBuildings and by the downward
    /// ray that detects belts under the feet.
    /// </summary>
    public LayerMask deconstructionMask;
    public LayerMask magneticMask;
    /// <summary>
    /// Layers hit by the pickup ray in TryPickupItem.
    /// </summary>
    public LayerMask itemMask;

    [Header("Deconstruction")]
    [SerializeField] public Material validHologramMaterial;
    [SerializeField] public Material invalidHologramMaterial;
    [SerializeField] public IngredientPreviewUI ingredientPreviewBar;
    [SerializeField] public GameObject constructionHologramObject; //the holographic preview of the construction choice
    [SerializeField] public GameObject splineHologramObject;
    [SerializeField] public Transform gridOrigin;
    [SerializeField] public bool allowedToUseGrid;
    /// <summary>
    /// Update keeps a structure here only while X is held, inputs are unlocked, and the camera ray
    /// hits it or a spline structure attached to it. Each structure dropped from the list is passed
    /// to GlobalVariables.ChangeMaterialsInModel with its prefab.
    /// </summary>
    public List<Structure> deconstructingBuildings = new List<Structure>();

    [Header("Tools")]
    private bool hotbarOverride = false;
    /// <summary>
    /// The single live tool instance, parented to the camera. ChangeActiveHotbar destroys it before
    /// creating another.
    /// </summary>
    private HotbarTool currentTool;
    /// <summary>
    /// Index into both the hotbar inventory slots and hotbarTools. The number keys set it to 0
    /// through 9. The deconstruction path passes -1 without storing it, so releasing X returns to
    /// this slot.
    /// </summary>
    public int currentHotbarKey;
    /// <summary>
    /// Parallel to the hotbar inventory slots. If the same index holds both an inventory item and
    /// an entry here, an error is logged and no tool is created.
    /// </summary>
    [SerializeField] public List<GameObject> hotbarTools = new List<GameObject>(); //belt, pickaxe, wrench, grapple
    [SerializeField] public GameObject heldHotbarTool;
    [SerializeField] public Text DEBUG_toolNameShower;
    [SerializeField] public GameObject itemHolderUI;

    [Header("Inventory")]
    [SerializeField] public InventoryUI personalInventoryUI;
    [SerializeField] public InventoryUI structuralInventoryUI_player;
    [SerializeField] public InventoryUI structuralInventoryUI_other;
    [SerializeField] public InventoryUI hotbarInventoryUI;
    [SerializeField] public GameObject inventoryUIParent;
    [SerializeField] public GameObject buildingMenuUIParent;
    [SerializeField] public BuildingMenu buildingMenu;
    [Header("Holding Item Data")]
    public InventorySlot heldSlot = new InventorySlot();
    /// <summary>
    /// Update decreases this by Time.deltaTime whenever it is nonzero, so it keeps falling below
    /// zero. When it drops under -cancelDropChainTime, or Q is released, dropChainCount returns to
    /// 0. For example, with cancelDropChainTime 0.5 and itemDropCD at 0.2, the chain resets about
    /// 0.7 seconds later.
    /// </summary>
    public float itemDropCD;
    [SerializeField] public float minItemDropCD;
    [SerializeField] public float maxItemDropCD;
    [SerializeField] public float dropChainCount;
    [SerializeField] public float maxDropChainCount;
    [SerializeField] public float cancelDropChainTime;

    public bool manuallyCheckInventories;
    /// <summary>
    /// The inventory the camera is aimed at while the inventory UI is open, or null. Opening or
    /// closing sets it to the player's own PlayerInventory, so the next LookAtInventories call sees
    /// a change and refreshes the panels unless its ray finds that same inventory.
    /// </summary>
    public BaseInventory otherStructuralInventory;


    [SerializeField] public VisualSlotUI slot;


    [Header("Weaponry")]
    [SerializeField] public GameObject crosshair;
    [SerializeField] public float crosshairSizeMultiplier;

    public float scopePercentage;
    [Header("Debug")]
    [SerializeField] public bool DEBUG_playerDebugMode;
    [SerializeField] public bool DEBUG_ShowGravitationalPull;
    [SerializeField] bool DEBUG_ShowGravityMap;
    [SerializeField] GameObject DEBUG_GravityMapPrefab;
    GameObject DEBUG_GravityMap;
    /// <summary>
    /// Stop flag and accumulated seconds for the RecordAirTime coroutine.
    /// </summary>
    private bool tellAirTimeToStop;
    float airTime;
    [SerializeField] Mesh sphereMesh;
    [SerializeField] Mesh capsuleMesh;

    [Header("Virtual Tools")]
    [SerializeField] private GameObject deconstructionToolPrefab;
    [SerializeField] public GameObject flashlightManager;
    public float miningRadius;
    [SerializeField] public GameObject miningIndicatorOrigin;
    [SerializeField] public GameObject miningIndicatorRotator;
    [SerializeField] public GameObject trailRenderer;


    /// <summary>
    /// Each PlayerPrefs key is applied only if present; otherwise the inspector value stays. The
    /// stored flags are ints where any nonzero value means true. A saved PlanetRadius of 100 places
    /// the player at local (0, 0, 55): half the radius plus 5 along z.
    /// </summary>
    private void Awake()
    {
        myRigidbody = GetComponent<Rigidbody>();

        if (PlayerPrefs.HasKey("ActivateTrails")) trailRenderer.SetActive(PlayerPrefs.GetInt("ActivateTrails") != 0);

        if (PlayerPrefs.HasKey("MagneticAttraction")) magneticAttraction = PlayerPrefs.GetInt("MagneticAttraction") != 0;

        if (PlayerPrefs.HasKey("PlanetRadius")) gameObject.transform.localPosition = new Vector3(0, 0, PlayerPrefs.GetFloat("PlanetRadius") / 2f + 5f);
    }

    /// <summary>
    /// Runs after Awake. The hotbar UI is refreshed and the tool for currentHotbarKey is created
    /// before ManualStart is called on each non-empty item in the personal and hotbar inventories.
    /// </summary>
    void Start()
    {
        hotbarInventoryUI.UpdateVisuals();
        ChangeActiveHotbar(currentHotbarKey);

        foreach (var slot in GetComponent<PlayerInventory>().inventorySlots)
        {
            if (slot.item.rawItemData != null) slot.item.ManualStart();
        }

        foreach (var slot in GetComponent<HotbarInventory>().inventorySlots)
        {
            if (slot.item.rawItemData != null) slot.item.ManualStart();
        }
    }
    /// <summary>
    /// The steps run in this order: deconstruction filtering, the X tool swap, mining, the
    /// flashlight, movement, number keys, menu toggles, inventory aiming, pickup, tool use, the
    /// drop cooldown, and the last-frame snapshot. Because menu toggles run before tool use,
    /// opening a menu resets the tool on that same frame.
    /// </summary>
    void Update()
    {
        if (DEBUG_playerDebugMode)
        {
            Debug.DrawLine(cameraController.transform.position, cameraController.transform.position + cameraController.transform.forward * 2, Color.red);
            Debug.DrawLine(bodyController.transform.position, bodyController.transform.position + bodyController.transform.forward * 2, Color.green);
            Debug.DrawLine(transform.position, transform.position + transform.forward * 2, Color.blue);
        }

        hotbarOverride = false;

        //build opacity when looking at buildings we're deconstructing
        if (deconstructingBuildings.Count > 0)
        {
            //Build Opacity
            List<Structure> buildingsToKeep = new List<Structure>();
            // The loop walks the original list and removes entries from a copy, so the list being
            // enumerated is never modified, which would throw. The copy then replaces the field.
            buildingsToKeep.AddRange(deconstructingBuildings);

            RaycastHit thisCollision;
            // A single ray per frame is shared by every tracked building. On a miss,
            // thisCollision.collider is null and every building is skipped.
            Physics.Raycast(cameraController.transform.position, cameraController.transform.forward, out thisCollision, Mathf.Infinity, deconstructionMask); //Mask: Ground + Default (1 + 5)

            foreach (Structure building in deconstructingBuildings)
            {
                bool opacityskip = true;

                // A building is kept when the ray hits it directly, or hits another structure
                // whose SplineAnchor children include an attachment pointing at that building.
                if (thisCollision.collider && thisCollision.collider.GetComponentInParent<Structure>())
                {
                    if (thisCollision.collider.GetComponentInParent<Structure>() == building)
                    {
                        opacityskip = false;
                    }
                    else if (thisCollision.collider.GetComponentInParent<Structure>().GetComponentsInChildren<SplineAnchor>().Length > 0)
                    {
                        if (thisCollision.collider.GetComponentInParent<Structure>().GetComponentsInChildren<SplineAnchor>().Where(anchor => anchor.attachment != null).Any(anchor => anchor.attachment.building == building))
                        {
                            opacityskip = false;
                        }
                    }
                }

                // Releasing X or locking inputs drops every building this frame, which empties the
                // list.
                if (!Input.GetKey("x") || inputsLocked) opacityskip = true;
                if (opacityskip)
                {
                    buildingsToKeep.Remove(building);
                    // Destroyed structures compare equal to null in Unity. They are removed from
                    // the list without a material change.
                    if (building != null)
                    {
                        Debug.Log(building.name + " " + building.structurePrefab.name);
                        GlobalVariables.ChangeMaterialsInModel(building.transform, null, building.structurePrefab);
                    }
                }
            }
            deconstructingBuildings = buildingsToKeep;
        }


        // Runs every frame X is held, so the deconstruction tool is destroyed and re-instantiated
        // each frame.
        if (Input.GetKey("x") && !inputsLocked)
        {
            ChangeActiveHotbar(-1, deconstructionToolPrefab);
        }
        else if (Input.GetKeyUp("x"))
        {
            ChangeActiveHotbar(currentHotbarKey);
        }

        // Mining does not check inputsLocked and repeats every frame G is held.
        if (Input.GetKey("g"))
        {
            TryToMine(); //check outside of tool to ignore tools and items
        }

        // F also triggers quick-move in LookAtInventories, but that only runs with the inventory
        // open, when inputsLocked blocks this toggle.
        if (Input.GetKeyDown("f") && !inputsLocked && flashlightManager != null) flashlightManager.SetActive(!flashlightManager.activeSelf);

        //Determines speed based on the character's settings and state.
        TryControlCharacter();

        FindAndChangeActiveHotbar();
        TryOpenCloseUI();

        // Inventory aiming runs only while the inventory panel is open.
        if (inventoryUIParent.activeSelf)
        {
            LookAtInventories();
        }

        TryPickupItem();

        // ResetHotbar keeps the tool alive; it only clears builder previews.
        if (inputsLocked || hotbarOverride)
        {
            ResetHotbar();
        }
        else if (currentTool != null)
        {
            currentTool.UseTool(this, cameraController.transform);
        }

        if (itemDropCD != 0) itemDropCD -= Time.deltaTime;

        if (Input.GetKeyUp("q") || itemDropCD < -cancelDropChainTime)
        {
            dropChainCount = 0;
        }


        //Updates previous frame's information
        transformPosition_LastFrame = transform.position;
        transformRotation_LastFrame = transform.rotation;
    }


    /// <summary>
    /// Walking input and belt carry are summed into newVelocity and applied by moving the transform
    /// directly. Jumps, jets and all zero-G motion go through Rigidbody impulses instead.
    /// </summary>
    void TryControlCharacter()
    {
        //check my grounding.

        Vector3 newVelocity = Vector3.zero;

        // Belt carry applies only when grounded and the collider under groundChecker belongs to a
        // SplineBuilding whose itemSpline is not paused.
        if (CheckGroundedSphere())
        {
            RaycastHit thisCollision;
            Physics.Raycast(groundChecker.position, -groundChecker.up, out thisCollision, Mathf.Infinity, deconstructionMask); //Mask: Ground + Default (1 + 5)

            if (thisCollision.collider && thisCollision.collider.GetComponentInParent<SplineBuilding>() && !thisCollision.collider.GetComponentInParent<SplineBuilding>().itemSpline.paused)
            {
                // The tangent is taken in world space at the spline point nearest the ground
                // checker, converted into the spline's local space for the search. It is then
                // multiplied by beltSpeed and Time.fixedDeltaTime.
                newVelocity += thisCollision.collider.GetComponentInParent<SplineBuilding>().itemSpline.beltSpeed * Time.fixedDeltaTime * thisCollision.collider.GetComponentInParent<SplineBuilding>().itemSpline.splineCurve.GetTangent(thisCollision.collider.GetComponentInParent<SplineBuilding>().itemSpline.splineCurve.GetNearestPointTF(thisCollision.collider.GetComponentInParent<SplineBuilding>().itemSpline.splineCurve.ToLocalPosition(groundChecker.position)), Space.World);
            }
        }

        #region movement and flight

        if (!inputsLocked)
        {
            if (!zeroGMode)
            {
                // For a diagonal input of (1, 1) the magnitude is about 1.414. It is normalized
                // back to 1, so walkingSpeed 10 yields 10 units per second, not 14.1.
                Vector3 moveVector = (bodyController.right * Input.GetAxis("Horizontal")) + (bodyController.forward * Input.GetAxis("Vertical"));
                if (moveVector.magnitude > 1f) moveVector = moveVector.normalized; //prevent faster diag speed. no need for else.
                newVelocity += moveVector * walkingSpeed;

                if (Input.GetKeyDown(KeyCode.Space) && CheckGroundedSphere())
                {
                    GetComponent<Rigidbody>().AddForce(jumpVelocity * bodyController.up, ForceMode.Impulse);
                }

                // An impulse scaled by deltaTime each frame acts like a steady force. With
                // groundedJetSpeed 10 at 60 fps, each frame adds about 0.167, or 10 per second.
                if (Input.GetKey(KeyCode.Space) && !CheckGroundedSphere())
                {
                    GetComponent<Rigidbody>().AddForce(groundedJetSpeed * bodyController.up * Time.deltaTime, ForceMode.Impulse);
                }

                // GetKeyDown makes this a single small push per press, not a push on every held
                // frame.
                if (Input.GetKeyDown(KeyCode.LeftControl) && !CheckGroundedSphere())
                {
                    GetComponent<Rigidbody>().AddForce(groundedJetSpeed * -bodyController.up * Time.deltaTime, ForceMode.Impulse);
                }
            }
            else
            {
                Vector3 moveVector = (bodyController.right * Input.GetAxis("Horizontal")) + (bodyController.forward * Input.GetAxis("Vertical"));
                if (moveVector.magnitude > 1f) moveVector = moveVector.normalized; //prevent faster diag speed. no need for else.

                // Horizontal thrust per second of full input is vacuumJetSpeed × walkingSpeed.
                // With both at 10, that is 100 per second.
                GetComponent<Rigidbody>().AddForce(vacuumJetSpeed * moveVector * walkingSpeed * Time.deltaTime, ForceMode.Impulse);

                if (Input.GetKey(KeyCode.Space))
                {
                    GetComponent<Rigidbody>().AddForce(vacuumJetSpeed * bodyController.up * Time.deltaTime, ForceMode.Impulse);
                }

                if (Input.GetKey(KeyCode.LeftControl))
                {
                    GetComponent<Rigidbody>().AddForce(vacuumJetSpeed * -bodyController.up * Time.deltaTime, ForceMode.Impulse);
                }
                // The brake pushes against the current velocity in proportion to it. With mass 1,
                // vacuumJetSpeed 10 and 60 fps, each frame removes about one sixth of the
                // velocity.
                if (Input.GetKey(KeyCode.Mouse3) || Input.GetKey(KeyCode.LeftShift))
                {
                    GetComponent<Rigidbody>().AddForce(vacuumJetSpeed * -GetComponent<Rigidbody>().velocity * Time.deltaTime, ForceMode.Impulse);
                }
            }
        }


        #endregion


        #region orientation and gravitation

        // Moving the transform here bypasses the Rigidbody and adds on top of any physics motion.
        transform.position += newVelocity * Time.deltaTime;

        #endregion

    }

    /// <summary>
    /// Yields at the end of each frame, so it makes one RotateTowards step per rendered frame.
    /// Pitch is re-read on every pass, so pitch changes made during the loop are kept.
    /// </summary>
    public IEnumerator DrainCameraYZ()
    {
        // Rotates the camera's local yaw and roll back to zero, keeping pitch, at
        // landingCameraAdjustmentSpeed degrees per second. The loop ends once the rotation equals
        // the pitch alone.
        while (cameraController.transform.localRotation != Quaternion.Euler(cameraController.transform.localEulerAngles.x, 0, 0))
        {
            cameraController.transform.localRotation = Quaternion.RotateTowards
                                                        (
                                                            cameraController.transform.localRotation,
                                                            Quaternion.Euler(cameraController.transform.localEulerAngles.x, 0, 0),
                                                            landingCameraAdjustmentSpeed * Time.deltaTime
                                                       );

            yield return new WaitForEndOfFrame();
        }
    }




    /// <summary>
    /// Resets both airTime and the stop flag, then adds deltaTime each frame until
    /// tellAirTimeToStop becomes true. A second running instance would also add to the same
    /// airTime.
    /// </summary>
    private IEnumerator RecordAirTime()
    {
        airTime = 0;
        tellAirTimeToStop = false;
        while (!tellAirTimeToStop)
        {
            airTime += Time.deltaTime;
            yield return new WaitForEndOfFrame();
        }
    }





    /// <summary>
    /// Keys 1 through 9 select slots 0 through 8, and 0 selects slot 9. If several keys go down on
    /// the same frame, the last check wins, because each call replaces the tool.
    /// </summary>
    void FindAndChangeActiveHotbar()
    {
        //Change active hotbar and by extension our active tool
        if (!inputsLocked)
        {
            if (Input.GetKeyDown("1"))
            {
                ChangeActiveHotbar(0);
            }
            if (Input.GetKeyDown("2"))
            {
                ChangeActiveHotbar(1);
            }
            if (Input.GetKeyDown("3"))
            {
                ChangeActiveHotbar(2);
            }
            if (Input.GetKeyDown("4"))
            {
                ChangeActiveHotbar(3);
            }
            if (Input.GetKeyDown("5"))
            {
                ChangeActiveHotbar(4);
            }
            if (Input.GetKeyDown("6"))
            {
                ChangeActiveHotbar(5);
            }
            if (Input.GetKeyDown("7"))
            {
                ChangeActiveHotbar(6);
            }
            if (Input.GetKeyDown("8"))
            {
                ChangeActiveHotbar(7);
            }
            if (Input.GetKeyDown("9"))
            {
                ChangeActiveHotbar(8);
            }
            if (Input.GetKeyDown("0"))
            {
                ChangeActiveHotbar(9);
            }
        }
    }

    /// <summary>
    /// A key of -1 builds directTool without changing currentHotbarKey. Any other key builds a tool
    /// from the hotbar item in that slot, or otherwise from hotbarTools at that index. Each new
    /// tool then receives SwitchToTool.
    /// </summary>
    public void ChangeActiveHotbar(int key, GameObject directTool = null)
    {
        if (key != -1)
        {
            currentHotbarKey = key;
            // ResetHotbar must run before the destroy, because it reads currentTool as a
            // PlayerBuilder to clear that builder's hologram and previews.
            ResetHotbar();
            if (currentTool)
            {
                Destroy(currentTool.gameObject);
                currentTool = null;
            }

            {
                // The key indexes both the hotbar slots and hotbarTools, and one of the two
                // branches below always reads hotbarTools[key]. Both lists therefore need an entry
                // at every key in use, up to 9.
                InventorySlot thisSlot = GetComponent<HotbarInventory>().inventorySlots[key];
                if (thisSlot.item.rawItemData != null && hotbarTools[key] != null)
                {
                    Debug.LogError("item tools should not occupy the same slot as our DEBUG virtual tools");
                }
                else if (thisSlot.item.rawItemData != null)
                {
                    // An item that is not RawToolData produces no tool at all.
                    var toolData = thisSlot.item.rawItemData as RawToolData;
                    if (toolData != null)
                    {
                        GameObject tool = Instantiate(toolData.toolPrefab.gameObject);
                        // Parenting to the camera with zero local offset and rotation makes the
                        // tool follow the view exactly.
                        tool.transform.SetParent(cameraController.transform);
                        tool.transform.localPosition = Vector3.zero;
                        tool.transform.localEulerAngles = Vector3.zero;

                        currentTool = tool.GetComponent<HotbarTool>();

                        var weapon = currentTool as PlayerWeapon;
                        if (weapon != null)
                        {
                            InventoryWeapon invWeap = thisSlot.item as InventoryWeapon;
                            if (invWeap != null)
                            {
                                weapon.itemSlot = invWeap;
                                // The explicit cast throws if a weapon item's rawItemData is not
                                // RawWeaponData.
                                weapon.itemData = (RawWeaponData)thisSlot.item.rawItemData;
                            }
                        }
                    }
                }
                else if (hotbarTools[key] != null)
                {
                    GameObject tool = Instantiate(hotbarTools[key]);

                    tool.transform.SetParent(cameraController.transform);
                    tool.transform.localPosition = Vector3.zero;
                    tool.transform.localEulerAngles = Vector3.zero;

                    currentTool = tool.GetComponent<HotbarTool>();
                }
            }
        }
        else
        {
            ResetHotbar();
            if (currentTool)
            {
                Destroy(currentTool.gameObject);
                currentTool = null;
            }

            GameObject tool = Instantiate(directTool);

            tool.transform.SetParent(cameraController.transform);
            tool.transform.localPosition = Vector3.zero;
            tool.transform.localEulerAngles = Vector3.zero;

            currentTool = tool.GetComponent<HotbarTool>();
        }
        //we've hard coded the inventory order to match the tool order but safety check in case the inventory order ever changes.


        if (currentTool)
        {
            currentTool.SwitchToTool(this);
        }
    }

    /// <summary>
    /// Acts only when the current tool is a PlayerBuilder. It flags constructionPrefabChanged,
    /// empties the hologram mesh and collider, destroys the grid and spline previews, and clears
    /// the ingredient bar. The tool itself is not destroyed.
    /// </summary>
    void ResetHotbar()
    {
        if (currentTool)
        {
            //if your tool is a builder, do not change my hologram to the blinds.
            var builder = currentTool as PlayerBuilder;
            if (builder != null)
            {
                builder.constructionPrefabChanged = true;
                constructionHologramObject.GetComponent<MeshFilter>().mesh = null;
                constructionHologramObject.GetComponent<MeshCollider>().sharedMesh = null;

                Destroy(builder.gridOriginPreview);
                builder.DestroySplineHologram(this);
                ingredientPreviewBar.UpdateVisuals(new List<InventoryItem>(), GetComponent<PlayerInventory>());
            }
        }
    }


    #region UI

    /// <summary>
    /// Each key closes the other menu first and then toggles its own. For example, pressing Tab
    /// with the building menu open closes that menu, which unlocks inputs, then opens the
    /// inventory, which locks them again.
    /// </summary>
    public void TryOpenCloseUI()
    {
        if (Input.GetKeyDown("tab"))
        {
            CloseOtherUI("inventory");
            OpenCloseInventory(!inventoryUIParent.activeSelf);
        }

        if (Input.GetKeyDown("z"))
        {
            CloseOtherUI("buildingmenu");
            OpenCloseBuildingMenu(!buildingMenuUIParent.activeSelf);
        }
    }

    /// <summary>
    /// A keeper value other than the two names closes both menus.
    /// </summary>
    public void CloseOtherUI(string keeper)
    {
        if (keeper != "inventory")
        {
            OpenCloseInventory(false);
        }
        if (keeper != "buildingmenu")
        {
            OpenCloseBuildingMenu(false);
        }
    }
    /// <summary>
    /// inputsLocked simply mirrors the opening argument, so any close unlocks input even if the
    /// other menu is still open.
    /// </summary>
    public void OpenCloseInventory(bool opening)
    {
        inventoryUIParent.SetActive(opening);
        hotbarInventoryUI.interactable = opening;
        inputsLocked = opening;
        itemHolderUI.SetActive(opening);
        slot.UpdateGivenVisuals(heldSlot.item);
        otherStructuralInventory = GetComponent<PlayerInventory>();
    }

    /// <summary>
    /// RaycastAll returns hits in no guaranteed order. The loop therefore keeps the nearest hit
    /// that has a BaseInventory above it; with inventory hits at 3 and 7 units, the one at 3 wins.
    /// </summary>
    public void LookAtInventories()
    {
        BaseInventory previousInventory = otherStructuralInventory;
        RaycastHit[] collisions = Physics.RaycastAll(cameraController.transform.position, cameraController.transform.forward, Mathf.Infinity, GlobalVariables.Instance.potentialInventoryMask);
        bool foundInventory = false;
        float distance = Mathf.Infinity;

        foreach (RaycastHit hit in collisions)
        {
            if (hit.collider.GetComponentInParent<BaseInventory>() && Vector3.Distance(hit.point, cameraController.transform.position) < distance)
            {
                distance = Vector3.Distance(hit.point, cameraController.transform.position);
                otherStructuralInventory = hit.collider.GetComponentInParent<BaseInventory>();
                foundInventory = true;
            }
        }

        if (!foundInventory)
        {
            otherStructuralInventory = null;
        }

        //if we're changing the state of the UI
        if (otherStructuralInventory != previousInventory)
        {
            if (otherStructuralInventory == null)
            {
                //player inventory UI should be the only active structure

                personalInventoryUI.gameObject.SetActive(true);
                structuralInventoryUI_player.gameObject.SetActive(false);
                structuralInventoryUI_other.gameObject.SetActive(false);
                personalInventoryUI.UpdateVisuals();
                structuralInventoryUI_player.UpdateVisuals();
                structuralInventoryUI_other.UpdateVisuals();
            }
            else
            {
                //turn on ui and connect it to the ui
                structuralInventoryUI_other.linkedInventory = otherStructuralInventory;
                otherStructuralInventory.linkedUIs.Add(structuralInventoryUI_other);

                personalInventoryUI.gameObject.SetActive(false);
                structuralInventoryUI_player.gameObject.SetActive(true);
                structuralInventoryUI_other.gameObject.SetActive(true);
                personalInventoryUI.UpdateVisuals();
                structuralInventoryUI_player.UpdateVisuals();
                structuralInventoryUI_other.UpdateVisuals();
            }
            // The recipe selection arrow is switched off on every change of target.
            structuralInventoryUI_other.recipeSelectionArrow.ToggleState(false, false);
        }

        //quick move between two active structure UIs
        //buggy along the lines of shift + dropping / shift + click pulls chain reaction
        if (structuralInventoryUI_player.gameObject.activeSelf && structuralInventoryUI_other.gameObject.activeSelf)
        {
            // For each slot of the aimed inventory, the return value of AddItem (what did not fit)
            // becomes the source stack size. A stack of 50 where 30 fit leaves 20 behind.
            if (Input.GetKeyDown("f"))
            {
                foreach (InventorySlot slot in structuralInventoryUI_other.linkedInventory.inventorySlots)
                {
                    slot.item.stackSize = structuralInventoryUI_player.linkedInventory.AddItem(slot.item);
                    structuralInventoryUI_player.UpdateVisuals();

                    structuralInventoryUI_other.UpdateVisuals();
                }
            }
        }
    }

    /// <summary>
    /// Closing the menu also clears heldHotbarTool and the blueprint slot's visuals. After that,
    /// the slot model is converted and the item holder's visibility matches the menu state.
    /// </summary>
    public void OpenCloseBuildingMenu(bool opening)
    {
        buildingMenuUIParent.SetActive(opening);
        inputsLocked = opening;
        hotbarInventoryUI.interactable = opening; //prevent selecting the hotbar inventory as well
        if (!opening)
        {
            heldHotbarTool = null;
            slot.GetComponent<VisualBlueprintSlotUI>().UpdateGivenVisuals(null);
        }
        slot.itemBG.GetComponent<UIModelConverter>().ConvertModel();
        itemHolderUI.SetActive(opening);
        buildingMenu.UpdateVisuals();
    }

    #endregion

    #region terrain

    /// <summary>
    /// The mining center is the first vertex of the hit triangle, found through
    /// triangles[triangleIndex * 3]. The code takes the chunk corner closest to that vertex, clears
    /// inTerrain on every generator corner within miningRadius of it, and then calls UpdateTerrain
    /// on every instantiated chunk, however far away it is.
    /// </summary>
    void TryToMine()
    {

        RaycastHit targetHit;
        Physics.Raycast(cameraController.transform.position, cameraController.transform.forward, out targetHit, Mathf.Infinity, groundMask);

        if (targetHit.collider && targetHit.collider.GetComponent<PlanetChunk>())
        {
            KeyValuePair<Vector3, PlanetTerrainGenerator.Corner> closestCorner = new KeyValuePair<Vector3, PlanetTerrainGenerator.Corner>();
            float distance = Mathf.Infinity;

            foreach (KeyValuePair<Vector3, PlanetTerrainGenerator.Corner> corner in targetHit.collider.GetComponent<PlanetChunk>().localCorners)
            {
                if (Vector3.Distance(corner.Key, targetHit.collider.GetComponent<MeshCollider>().sharedMesh.vertices[targetHit.collider.GetComponent<MeshCollider>().sharedMesh.triangles[targetHit.triangleIndex * 3]]) < distance)
                {
                    closestCorner = corner;
                    distance = Vector3.Distance(corner.Key, targetHit.collider.GetComponent<MeshCollider>().sharedMesh.vertices[targetHit.collider.GetComponent<MeshCollider>().sharedMesh.triangles[targetHit.triangleIndex * 3]]);
                }
            }

            foreach (KeyValuePair<Vector3, PlanetTerrainGenerator.Corner> corner in targetHit.collider.GetComponentInParent<PlanetTerrainGenerator>().instantiatedCorners)
            {
                // The chunk-local corner is shifted by the chunk's localPosition so it can be
                // compared with the instantiatedCorners keys.
                if (Vector3.Distance(closestCorner.Key + targetHit.collider.GetComponent<PlanetChunk>().transform.localPosition, corner.Key) < miningRadius && corner.Value.inTerrain)
                {
                    corner.Value.inTerrain = false;
                }
            }
            foreach (KeyValuePair<Vector3, PlanetChunk> chunk in targetHit.collider.GetComponentInParent<PlanetTerrainGenerator>().instantiatedChunks)
            {
                chunk.Value.UpdateTerrain();
            }
        }
    }

    public void TryPickupItem()
    {
        // Holding E repeats the pickup every frame. The hit collider needs a RealItemObject above
        // it.
        if (Input.GetKey("e") && !inputsLocked)
        {
            RaycastHit thisCollision;
            Physics.Raycast(cameraController.transform.position, cameraController.transform.forward, out thisCollision, Mathf.Infinity, itemMask);

            if (thisCollision.collider)
            {
                // The item object is removed only when AddItem returns 0, meaning the whole stack
                // fit. A partial pickup leaves the object in the world with what did not fit.
                int itemsLeft = GetComponent<PlayerInventory>().AddItem(thisCollision.collider.GetComponentInParent<RealItemObject>().internalSlot.item);
                if (itemsLeft == 0)
                {
                    Destroy(thisCollision.collider.GetComponentInParent<RealItemObject>().gameObject);

                    if (personalInventoryUI.gameObject.activeSelf)
                    {
                        personalInventoryUI.UpdateVisuals();
                    }
                    if (structuralInventoryUI_player.gameObject.activeSelf)
                    {
                        structuralInventoryUI_player.UpdateVisuals();
                    }
                }
                else
                {
                    // On a partial pickup, the world object's stack shrinks to the amount that did
                    // not fit.
                    thisCollision.collider.GetComponentInParent<RealItemObject>().internalSlot.item.stackSize = itemsLeft;
                }
            }
        }
    }

    #endregion
    #region area dependent events
    void CheckValidBuildingPlacement()
    {
    }

    #endregion
}
