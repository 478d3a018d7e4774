/*
 * Drives the player in the planet scene through script lines and checks what follows: landing and
 * standing, walking, jumping, mouse look, zero-G mode, the gravity pulls, key toggles and prefs.
 * Every scene test first calls Landed, so the player has settled on the ground before any input.
 * Zero-G is reached by unparenting the player and moving it far from the planet, after which the
 * next frames switch the mode.
 */
using System.Collections.Generic;
using UnityEngine;
using Xunit;

public class PlayerTests
{
    /// <summary>
    /// 150 frames let the freshly loaded player fall onto the planet before a test reads its state.
    /// </summary>
    private static PlayerManager Landed(ScriptRunner runner)
    {
        runner.Run("frames 150");
        return TestScene.Find<PlayerManager>();
    }

    [Fact]
    public void PlayerFallsLandsAndTurnsUpAgainstThePull()
    {
        PlayerManager player = Landed(TestScene.Load("planet"));
        PlanetTerrainGenerator planet = TestScene.Find<PlanetTerrainGenerator>();
        Vector3 radial = player.transform.position - planet.transform.position;
        Assert.True(player.CheckGroundedSphere());
        // On landing the player is parented to the planet's rotating orbit parent, which is what
        // lets it turn with the ground.
        Assert.Equal(planet.GetComponent<OrbitalGravity>().rotatingOrbitParent, player.transform.parent);
        // The player stands at or up to 2 units above the surface radius planetRadius / 2.
        Assert.InRange(radial.magnitude, planet.planetRadius / 2, planet.planetRadius / 2 + 2);
        Assert.True(Vector3.Angle(player.transform.up, radial) < 15);
        Assert.False(player.zeroGMode);
        // Standing still, friction holds the player where it stands on the turning ground.
        Vector3 standing = player.transform.localPosition;
        EngineHost.Step(200);
        // Over 200 steps the local position may drift at most 0.004, so friction must hold it
        // against the turning planet.
        Assert.InRange(Vector3.Distance(standing, player.transform.localPosition), 0, 0.004f);

        // Unparenting before moving keeps the new position in world space.
        player.transform.SetParent(null);
        player.transform.position = planet.transform.position + new Vector3(0, 120, 0);
        EngineHost.Step();
        // One step at 120 units above the centre switches to zero-G and leaves the player without
        // a parent.
        Assert.True(player.zeroGMode);
        Assert.Null(player.transform.parent);
    }

    [Fact]
    public void MagneticAttractionAddsTheSurfacePull()
    {
        PlayerManager player = Landed(TestScene.Load("planet", ("MagneticAttraction", 1)));
        Assert.True(player.magneticAttraction);
        GravityHolderManager manager = GlobalVariables.Instance.gravityManager;
        // Passing the player adds the surface pull to the mass gravity, and the difference must
        // exceed 0.01.
        Vector3 withSurface = manager.FindGravity(player.transform, 0, out _, null, player);
        Vector3 withoutSurface = manager.FindGravity(player.transform, 0, out _);
        Assert.True((withSurface - withoutSurface).magnitude > 0.01f);

        // A box, or a convex mesh, on the ground layer away from the origin pulls toward its nearest face.
        Transform body = new GameObject("Body").transform;
        body.position = new Vector3(0, 300, 0);
        foreach (System.Type shape in new[] { typeof(BoxCollider), typeof(MeshCollider) })
        {
            // The surface is placed on the ground layer 4 units along +z from the body, so its
            // pull must point within one degree of Vector3.forward.
            GameObject surface = new GameObject("Surface", shape) { layer = SceneBuilder.LayerGround };
            surface.transform.position = new Vector3(0, 300, 4);
            if (surface.GetComponent<MeshCollider>())
            {
                // The crafter's drawn mesh is borrowed as a convex collider shape, since a convex
                // mesh collider is needed for the nearest-face pull.
                surface.GetComponent<MeshCollider>().sharedMesh = TestScene.Find<CraftingManager>().GetComponent<MeshFilter>().sharedMesh;
                surface.GetComponent<MeshCollider>().convex = true;
            }
            // An empty mass list leaves only the surface pull.
            Vector3 pull = manager.FindGravity(body, 0, out _, new List<GravitationalMass>(), player);
            Assert.True(pull.magnitude > 0.01f && Vector3.Angle(Vector3.forward, pull) < 1, shape + " " + pull);
            // Destroying the surface at once keeps the box out of the mesh collider pass.
            Object.DestroyImmediate(surface);
        }
    }

    [Fact]
    public void WalkingJumpingAndZeroGDrift()
    {
        ScriptRunner runner = TestScene.Load("planet");
        PlayerManager player = Landed(runner);
        Vector3 start = player.transform.localPosition;
        runner.Run("axis Vertical 1", "frames 20", "axis Vertical 0");
        float straight = Vector3.Distance(start, player.transform.localPosition);
        // Twenty frames of forward input must cover between 0.3 and 0.45 times walkingSpeed.
        Assert.InRange(straight, player.walkingSpeed * 0.3f, player.walkingSpeed * 0.45f);

        start = player.transform.localPosition;
        runner.Run("axis Vertical 1", "axis Horizontal 1", "frames 20", "axis Vertical 0", "axis Horizontal 0");
        // Diagonal input may cover at most 1.1 times the straight distance, so combining axes
        // gives no large speed boost.
        Assert.InRange(Vector3.Distance(start, player.transform.localPosition), straight * 0.5f, straight * 1.1f);

        runner.Run("press space", "frames 5");
        // Five frames after space the player has left the ground, and 100 frames later it has
        // landed again.
        Assert.False(player.CheckGroundedSphere());
        runner.Run("frames 100");
        Assert.True(player.CheckGroundedSphere());

        player.transform.SetParent(null);
        player.transform.position += player.transform.up * 150;
        // Two frames let zero-G start before forward input pushes the player into a drift.
        runner.Run("frames 2", "axis Vertical 1", "frames 20", "axis Vertical 0");
        Assert.True(player.zeroGMode);
        float drift = player.myRigidbody.velocity.magnitude;
        Assert.True(drift > 0.5f);
        runner.Run("hold left shift", "frames 50", "release left shift");
        // Holding left shift for 50 frames must at least halve the drift speed.
        Assert.True(player.myRigidbody.velocity.magnitude < drift / 2);
    }

    [Fact]
    public void LookingPitchesTheCameraWithinTheClampAndYawsTheBody()
    {
        ScriptRunner runner = TestScene.Load("planet");
        PlayerManager player = Landed(runner);
        Transform camera = player.cameraController.transform;
        runner.Run("axis Mouse Y 1", "frames 5", "axis Mouse Y 0");
        Assert.NotEqual(0, camera.localEulerAngles.x);
        runner.Run("axis Mouse Y 1", "frames 200", "axis Mouse Y 0");
        // After 200 frames of upward look the camera stays more than a degree from the body's up
        // axis, and likewise for down, so pitch is clamped short of straight up and straight down.
        Assert.True(Vector3.Angle(camera.forward, player.bodyController.up) > 1);
        runner.Run("axis Mouse Y -1", "frames 400", "axis Mouse Y 0");
        Assert.True(Vector3.Angle(camera.forward, -player.bodyController.up) > 1);

        float yaw = player.bodyController.localEulerAngles.y;
        runner.Run("axis Mouse X 1", "frames 10", "axis Mouse X 0");
        // Mouse X on the ground yaws the body controller.
        Assert.NotEqual(yaw, player.bodyController.localEulerAngles.y);
        Quaternion body = player.bodyController.localRotation;
        runner.Run("hold r", "axis Mouse X 1", "frames 10", "axis Mouse X 0", "release r");
        // Holding r blocks body yaw from Mouse X on the ground, and less than 2 degrees of change
        // is allowed.
        Assert.True(Quaternion.Angle(body, player.bodyController.localRotation) < 2);

        player.transform.SetParent(null);
        player.transform.position += player.transform.up * 150;
        runner.Run("frames 2", "axis Mouse Y 1", "frames 10", "axis Mouse Y 0");
        Assert.True(player.zeroGMode);
        // In zero-G Mouse Y pitches the body itself, not only the camera.
        Assert.NotEqual(0, player.bodyController.localEulerAngles.x);
        float roll = player.bodyController.localEulerAngles.z;
        // In zero-G, holding r turns Mouse X into a roll of the body about its local z axis.
        runner.Run("hold r", "axis Mouse X 1", "frames 10", "axis Mouse X 0", "release r");
        Assert.NotEqual(roll, player.bodyController.localEulerAngles.z);
    }

    [Fact]
    public void KeysChangeTimeScaleAndFlashlight()
    {
        // The prefs switch trails off and set the planet's orbital and angular velocity, which the
        // first asserts read back from the scene.
        ScriptRunner runner = TestScene.Load("planet", ("ActivateTrails", 0), ("OrbitalVelocityX", 0), ("OrbitalVelocityY", 0), ("OrbitalVelocityZ", 3),
            ("AngularVelocityX", 0), ("AngularVelocityY", 5), ("AngularVelocityZ", 0));
        PlayerManager player = TestScene.Find<PlayerManager>();
        OrbitalGravity orbit = TestScene.Find<OrbitalGravity>();
        Assert.Equal(new Vector3(0, 0, 3), orbit.initialOrbitalVelocity);
        Assert.Equal(new Vector3(0, 5, 0), orbit.GetComponent<CustomRigidbody>().angularVelocity);
        Assert.False(player.trailRenderer.activeSelf);
        Assert.NotEqual("", GlobalVariables.Instance.date);
        // The key sequence ], ], [ must leave Time.timeScale at 2.
        runner.Run("press ]", "press ]", "press [");
        Assert.Equal(2, Time.timeScale);
        runner.Run("press f");
        Assert.True(player.flashlightManager.activeSelf);
    }
}
