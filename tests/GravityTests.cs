/*
 * Checks the gravity manager and an orbiting body in the loaded "planet" scene. The first test
 * places bare masses at chosen points and compares each FindGravity vector, and the parent it
 * reports, with values worked out by hand. The second test lets the engine run and compares the
 * planet's final position and spin with its own orbit settings.
 */
using System.Collections.Generic;
using UnityEngine;
using Xunit;

public class GravityTests
{
    /// <summary>
    /// Builds a mass on a fresh scene object. The defaults (radialLimit 0, spotlight false) are the
    /// plain case the first assertions start from.
    /// </summary>
    private static GravitationalMass Mass(Vector3 position, float strength, float radialLimit = 0, bool spotlight = false)
    {
        GravitationalMass mass = new GameObject("mass").AddComponent<GravitationalMass>();
        mass.transform.position = position;
        mass.gravitationalStrength = strength;
        mass.radialLimit = radialLimit;
        mass.spotlight = spotlight;
        return mass;
    }

    [Fact]
    public void FindGravityFollowsDistanceBandsSpotlightsAndCutoff()
    {
        TestScene.Load("planet");
        GravityHolderManager manager = GlobalVariables.Instance.gravityManager;
        Transform body = new GameObject("body").transform;
        body.position = new Vector3(10, 0, 0);
        GravitationalMass far = Mass(Vector3.zero, 100);
        GravitationalMass banded = Mass(Vector3.zero, 100, 40);
        GravitationalMass touching = Mass(new Vector3(10.5f, 0, 0), 7);
        GravitationalMass spotlight = Mass(new Vector3(50, 50, 50), 3, 0, true);
        GravitationalMass parent;

        // The body sits 10 units along +x from a strength-100 mass at the origin. The expected
        // pull is a unit vector pointing back toward that mass, and the mass is reported as
        // parent.
        Assert.Equal(new Vector3(-1, 0, 0), manager.FindGravity(body, 0, out parent, new List<GravitationalMass> { far }));
        Assert.Equal(far, parent);
        // The same mass with a radial limit of 40 gives a quarter of that pull at the same 10
        // units.
        Assert.Equal(new Vector3(-0.25f, 0, 0), manager.FindGravity(body, 0, out parent, new List<GravitationalMass> { banded }));
        // At half a unit away, the pull equals the mass's strength of 7 and points along +x toward
        // it.
        Assert.Equal(new Vector3(7, 0, 0), manager.FindGravity(body, 0, out parent, new List<GravitationalMass> { touching }));
        // A spotlight mass does not change the parent. It adds (0, 3, 0), its strength on y, even
        // though it sits at (50, 50, 50).
        Assert.Equal(new Vector3(-1, 3, 0), manager.FindGravity(body, 0, out parent, new List<GravitationalMass> { far, spotlight }));
        Assert.Equal(far, parent);
        // With a second argument of 5 and only the spotlight, the pull remains but no parent is
        // reported. With 2, even the strength-100 mass yields no parent.
        Assert.Equal(new Vector3(0, 3, 0), manager.FindGravity(body, 5, out parent, new List<GravitationalMass> { spotlight }));
        Assert.Null(parent);
        manager.FindGravity(body, 2, out parent, new List<GravitationalMass> { far });
        Assert.Null(parent);
    }

    [Fact]
    public void PlanetOrbitsTheStarAndSpins()
    {
        TestScene.Load("planet");
        OrbitalGravity orbit = TestScene.Find<OrbitalGravity>();
        Vector3 star = orbit.myOrbit.transform.position;
        Vector3 start = orbit.transform.position;
        EngineHost.Step(51);
        // After 51 steps, three things must hold: the planet is still orbitingDistance from the
        // star, it has moved as far as the initial orbital velocity's magnitude, and its orbit
        // parent has turned by initialAngularVelocity.y.
        Assert.Equal(orbit.orbitingDistance, Vector3.Distance(orbit.transform.position, star), 2);
        Assert.Equal(orbit.initialOrbitalVelocity.magnitude * 1, Vector3.Distance(orbit.transform.position, start), 1);
        Assert.Equal(orbit.initialAngularVelocity.y, orbit.rotatingOrbitParent.localEulerAngles.y, 1);
    }
}
