// The player rig (the planet scene's and the voxel world's) and the planet scene's star.
using System.Collections.Generic;
using UnityEngine;

public static partial class SceneBuilder
{
    /// <summary>
    /// This declares the partial method. Under C# rules, if no part of the class implements it,
    /// calls to it compile to nothing.
    /// </summary>
    static partial void BuildHud(PlayerManager player);

    /// <summary>
    /// The star sits 200 units left of the origin. That matches the orbiting distance of 200 given
    /// to the planet below.
    /// </summary>
    private static Star BuildStar(PlanetTerrainGenerator planet)
    {
        GameObject starObject = Make("Star");
        starObject.transform.position = new Vector3(-200, 0, 0);
        BaseGravity starGravity = starObject.AddComponent<BaseGravity>();
        CustomRigidbody starBody = starObject.AddComponent<CustomRigidbody>();
        GravitationalMass starMass = starObject.AddComponent<GravitationalMass>();
        starMass.gravitationalStrength = 30;
        starMass.gravitationalCurve = 2;
        starMass.radialLimit = 40;
        // The mass and the gravity name each other, so either can be reached from the other.
        starMass.originGravity = starGravity;
        starGravity.myMass = starMass;
        starBody.angularVelocity = Vector3.zero;

        OrbitalGravity orbit = planet.GetComponent<OrbitalGravity>();
        orbit.myOrbit = starGravity;
        orbit.orbitingDistance = 200;
        orbit.initialOrbitalVelocity = new Vector3(0, 1, 0);
        // The planet's orbit is added to the star's list of orbiting objects as well as pointing
        // at the star.
        starGravity.objectsOrbitingMe.Add(orbit);
        return new Star { gravity = starGravity };
    }

    /// <summary>
    /// The star is returned only through its gravity.
    /// </summary>
    private class Star
    {
        public BaseGravity gravity;
    }

    private static PlayerManager BuildPlayer(GlobalVariables globals, PlanetTerrainGenerator planet)
    {
        OrbitalGravity planetOrbit = planet.GetComponent<OrbitalGravity>();
        // The player starts 5 units above the surface along +z. The 90-degree turn about x turns
        // local up (0, 1, 0) into (0, 0, 1), so the player faces outward from the planet.
        PlayerManager player = BuildPlayer(globals, planetOrbit.staticOrbitParent, new Vector3(0, 0, SurfaceRadius + 5), Quaternion.Euler(90, 0, 0));
        PlayerGravity gravity = player.GetComponent<PlayerGravity>();
        gravity.staticOrbitParent = planetOrbit.staticOrbitParent;
        gravity.rotatingOrbitParent = planetOrbit.rotatingOrbitParent;
        // This must come after the inner BuildPlayer, because BuildHud there registers the items
        // and the bag prefab that PlaceLooseItems reads.
        PlaceLooseItems(globals, planetOrbit.rotatingOrbitParent);
        return player;
    }

    private static PlayerManager BuildPlayer(GlobalVariables globals, Transform parent, Vector3 localPosition, Quaternion localRotation)
    {
        GameObject playerObject = Make("Player", parent);
        playerObject.layer = LayerPlayer;
        playerObject.transform.localPosition = localPosition;
        playerObject.transform.localRotation = localRotation;
        PlayerManager player = playerObject.AddComponent<PlayerManager>();
        PlayerInventory inventory = playerObject.AddComponent<PlayerInventory>();
        HotbarInventory hotbar = playerObject.AddComponent<HotbarInventory>();
        PlayerGravity gravity = playerObject.AddComponent<PlayerGravity>();
        Rigidbody body = playerObject.AddComponent<Rigidbody>();
        CapsuleCollider capsule = playerObject.AddComponent<CapsuleCollider>();
        capsule.radius = 0.4f;
        capsule.height = 1.8f;
        // The ten hotbar slots must exist before BuildHud, which pads the hotbar tools to this
        // count.
        for (int i = 0; i < 10; i++)
        {
            hotbar.inventorySlots.Add(new InventorySlot { item = new InventoryItem() });
        }
        gravity.myRigidbody = body;

        Transform groundChecker = Make("Ground Checker", playerObject.transform).transform;
        // At -0.9, half the capsule's 1.8 height, the ground checker sits at the capsule's base.
        groundChecker.localPosition = new Vector3(0, -0.9f, 0);
        Transform bodyController = Make("Body", playerObject.transform).transform;
        CameraMovement cameraMovement = Make("Camera", bodyController).AddComponent<CameraMovement>();
        cameraMovement.transform.localPosition = new Vector3(0, 0.6f, 0);
        Set(cameraMovement, "rotationPerSecX", 120f);
        Set(cameraMovement, "rotationPerSecY", 120f);
        Set(cameraMovement, "rotationPerSecZ", 120f);
        Set(cameraMovement, "playerController", player);
        Set(cameraMovement, "bodyController", bodyController);
        RecoilMovement recoil = Make("Recoil", cameraMovement.transform).AddComponent<RecoilMovement>();
        recoil.maxRecoil = 20;
        recoil.baseRecoverySpeed = 10;
        recoil.recoverySpeedIncrease = 1;
        // The environmental camera is reparented under the recoil object, so it follows both the
        // look rotation and the recoil. Passing false keeps its local values.
        globals.EnvironmentalCamera.transform.SetParent(recoil.transform, false);
        GameObject flashlight = Make("Flashlight", cameraMovement.transform, typeof(Light));
        // The flashlight starts switched off.
        flashlight.SetActive(false);
        GameObject trail = Make("Trail", playerObject.transform);

        player.groundChecker = groundChecker;
        player.groundCheckRadius = 0.3f;
        player.walkingSpeed = 5;
        player.sprintingSpeed = 8;
        player.crouchingSpeed = 2;
        Set(player, "jumpVelocity", 6f);
        player.groundedJetSpeed = 12;
        Set(player, "vacuumJetSpeed", 3f);
        player.gravitationalRotationMatchSpeed = 3;
        Set(player, "landingCameraAdjustmentSpeed", 90f);
        Set(player, "spaceStabilisationSpeed", 1f);
        Set(player, "sprintingMovementMultiplier", 1.5f);
        Set(player, "crouchingMovementMultiplier", 0.5f);
        Set(player, "marketGardenRotateSpeed", 1f);
        player.bodyController = bodyController;
        player.cameraController = cameraMovement;
        player.chunkFinderRadius = 6;
        player.beltAttraction = true;
        player.magneticLayers = new List<MagneticLayerInfo>
        {
            new MagneticLayerInfo { layer = LayerGround, gravity = new GravitationalCurve { strength = 0.3f, curve = 2 } },
        };
        player.beltWalkingGravity = new GravitationalCurve { strength = 0.3f, curve = 2 };
        player.groundMask = Mask(LayerGround);
        // Deconstruction only targets the foundation and belt layers, while the ground and
        // magnetic masks both use the ground layer.
        player.deconstructionMask = Mask(LayerFoundation, LayerBelt);
        player.magneticMask = Mask(LayerGround);
        player.itemMask = Mask(LayerItem);
        player.validHologramMaterial = globals.validHologramMaterial;
        player.invalidHologramMaterial = globals.invalidHologramMaterial;
        player.allowedToUseGrid = true;
        player.flashlightManager = flashlight;
        player.trailRenderer = trail;
        player.miningRadius = 3.5f;
        player.crosshairSizeMultiplier = 1;
        // The drop cooldown runs between 0.1 and 0.5, with chains of up to 10 drops and a reset
        // time of 0.5.
        player.minItemDropCD = 0.1f;
        player.maxItemDropCD = 0.5f;
        player.maxDropChainCount = 10;
        player.cancelDropChainTime = 0.5f;
        // BuildHud runs last, because it reads the inventories and the hotbar slot count made
        // above.
        BuildHud(player);
        return player;
    }
}
