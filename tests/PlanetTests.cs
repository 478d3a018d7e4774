/*
 * Runs the planet scene and the planet terrain types directly and checks the results. The scene
 * tests load a scene, step frames through a script runner, then read chunk meshes, corner
 * dictionaries and prop positions. The unit tests build cookies, corner dictionaries and chunks by
 * hand and call the meshing and splitting methods directly. Throughout, the surface is expected at
 * half of planetRadius from the planet's centre.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;
using Corner = PlanetTerrainGenerator.Corner;

public class PlanetTests
{
    [Fact]
    public void PlanetSceneBuildsChunksOnTheSphere()
    {
        // Loading builds the scene, and one engine step is enough for chunks to exist with
        // collider meshes.
        TestScene.Load("planet");
        EngineHost.Step();
        PlanetTerrainGenerator planet = TestScene.Find<PlanetTerrainGenerator>();
        PlanetChunk[] chunks = Object.FindObjectsOfType<PlanetChunk>();
        Assert.NotEmpty(chunks);
        // The surface sits at half of planetRadius, so the default scene and every test compare
        // distances against planetRadius / 2.
        float radius = planet.planetRadius / 2;
        int triangles = 0;
        foreach (PlanetChunk chunk in chunks)
        {
            Mesh mesh = chunk.GetComponent<MeshCollider>().sharedMesh;
            Vector3[] vertices = mesh.vertices;
            // Only indexed vertices are checked, so unused entries in the vertex array cannot fail
            // the test.
            foreach (int index in mesh.triangles)
            {
                float distance = Vector3.Distance(chunk.transform.TransformPoint(vertices[index]), planet.transform.position);
                // A vertex may lie up to one planetResolution inside or outside the sphere,
                // because surface points are placed along block edges of that size.
                Assert.InRange(distance, radius - planet.planetResolution, radius + planet.planetResolution);
            }
            triangles += mesh.triangles.Length / 3;
            foreach (KeyValuePair<Vector3, Corner> corner in chunk.localCorners)
            {
                // Corner keys are local to the chunk, so the chunk position is added before
                // measuring, and the 0.01 margin leaves out corners lying right on the surface.
                if (Vector3.Distance(corner.Key + chunk.transform.position, planet.transform.position) < radius - 0.01f)
                {
                    Assert.True(corner.Value.inTerrain);
                }
            }
        }
        Assert.True(triangles > 100);
        // The drawn mesh has one submesh per mineral type, and chunk 0 stands in for all chunks.
        Assert.Equal(planet.mineralTypes.Count, chunks[0].GetComponent<MeshFilter>().sharedMesh.subMeshCount);
    }

    [Fact]
    public void HoldingGDigsAHoleWhereThePlayerLooksAndKeepsDigging()
    {
        // Held, the dig keeps going on the scene's planet, a bigger one and one with caves.
        foreach ((string, float) pref in new[] { ("PlanetRadius", 24f), ("PlanetRadius", 40f), ("GenerateCaves", 1f) })
        {
            // Each run reloads the scene with a single pref, and the tuple is passed as an
            // assertion message so a failure names the pref that broke.
            ScriptRunner digger = TestScene.Load("planet", pref);
            // After 150 frames the player has landed, and 25 frames of downward mouse pitch aim
            // the camera at the ground in front of it.
            digger.Run("frames 150", "axis Mouse Y -1", "frames 25", "axis Mouse Y 0");
            PlanetTerrainGenerator planet = TestScene.Find<PlanetTerrainGenerator>();
            int outOfTerrain = planet.instantiatedCorners.Count(corner => !corner.Value.inTerrain);
            digger.Run("hold g", "frames 6", "release g");
            // Six held frames must clear more than 20 further corners, which only happens if the
            // dig repeats while g is held.
            Assert.True(planet.instantiatedCorners.Count(corner => !corner.Value.inTerrain) - outOfTerrain > 20, pref.ToString());
        }

        ScriptRunner runner = TestScene.Load("planet");
        runner.Run("frames 150", "axis Mouse Y -1", "frames 25", "axis Mouse Y 0");
        PlayerManager player = TestScene.Find<PlayerManager>();
        Transform camera = player.cameraController.transform;
        // The ray uses the player's ground mask, so it hits the same chunk collider the dig
        // targets.
        Assert.True(Physics.Raycast(camera.position, camera.forward, out RaycastHit hit, Mathf.Infinity, player.groundMask));
        PlanetChunk chunk = hit.collider.GetComponent<PlanetChunk>();
        Mesh before = chunk.GetComponent<MeshCollider>().sharedMesh;
        Mesh drawn = chunk.GetComponent<MeshFilter>().sharedMesh;
        runner.Run("hold g", "frames 1", "release g");
        // A single frame of g must already swap in a new collider mesh.
        Assert.NotSame(before, chunk.GetComponent<MeshCollider>().sharedMesh);
        // The replaced meshes are destroyed.
        Assert.True(before == null && drawn == null);
        // Corner keys are in the planet's space, so the hit point is moved into the chunk's parent
        // before distances are measured.
        Vector3 hitInPlanet = chunk.transform.parent.InverseTransformPoint(hit.point);
        int cleared = chunk.myPlanet.instantiatedCorners.Count(corner => !corner.Value.inTerrain && Vector3.Distance(corner.Key, hitInPlanet) < player.miningRadius);
        Assert.True(cleared > 0);
        // Inside miningRadius less one planetResolution no corner may remain in terrain, and the
        // outer band is left free for corners the block grid places near the edge.
        Assert.DoesNotContain(chunk.myPlanet.instantiatedCorners, corner => corner.Value.inTerrain && Vector3.Distance(corner.Key, hitInPlanet) < player.miningRadius - chunk.myPlanet.planetResolution);
    }

    [Fact]
    public void PrefsChangeThePlanetAndThePropsStandOnIt()
    {
        ScriptRunner runner = TestScene.Load("planet", ("PlanetRadius", 40));
        runner.Run("frames 200");
        PlanetTerrainGenerator planet = TestScene.Find<PlanetTerrainGenerator>();
        // The pref overrides the scene's planet radius of 24 that the dig test also uses.
        Assert.Equal(40, planet.planetRadius);
        float farthest = Object.FindObjectsOfType<PlanetChunk>().Max(chunk => chunk.transform.localPosition.magnitude);
        // With radius 40 the surface lies at 20, so some chunk centre must lie farther out than
        // 16.
        Assert.True(farthest > 16);
        // The buildings stand on the bigger planet's ground and the loose items land on it.
        string[] names = { "Crafter", "Belt Source Storage", "Belt End Storage", "Dropped Bag", "Stone", "Iron Plate", "Power Cell" };
        Transform[] props = Object.FindObjectsOfType<Transform>().Where(prop => names.Contains(prop.name)).ToArray();
        Assert.Equal(names.Length, props.Length);
        // The range 20 to 21.2 is the surface radius 40 / 2 plus a little height for the props'
        // own pivots.
        Assert.All(props, prop => Assert.InRange(Vector3.Distance(prop.position, planet.transform.position), 20, 21.2f));

        // Each roughness pref moves the surface.
        Vector3[][] surfaces = new[] { (0f, 0f), (1f, 0f), (0f, 1f) }.Select(roughness =>
        {
            // Each roughness pair reloads the scene, so each vertex set comes from a freshly
            // generated planet.
            TestScene.Load("planet", ("SurfaceRoughness", roughness.Item1), ("UndergroundRoughness", roughness.Item2));
            EngineHost.Step();
            return Object.FindObjectsOfType<PlanetChunk>().SelectMany(chunk => chunk.GetComponent<MeshCollider>().sharedMesh.vertices).ToArray();
        }).ToArray();
        // Only inequality with the zero-roughness surface is asserted, so each pref must change at
        // least one vertex.
        Assert.NotEqual(surfaces[0], surfaces[1]);
        Assert.NotEqual(surfaces[0], surfaces[2]);
    }

    [Fact]
    public void CookiesDecideTerrainByShape()
    {
        // The asserts treat radius as a diameter: a point at 49 counts as inside and one at 51 as
        // outside.
        PlanetTerrainGenerator.RadialCookie radial = new PlanetTerrainGenerator.RadialCookie { origin = Vector3.zero, radius = 100 };
        Assert.True(radial.CollisionPredicate(new Vector3(0, 49, 0)));
        Assert.False(radial.CollisionPredicate(new Vector3(0, 51, 0)));
        // A chunk of size 8 centred at 50 straddles the boundary, so it reports a change, while
        // one centred at 100 lies fully outside and does not.
        Assert.True(radial.DetectChangesForChunk(new Vector3(50, 0, 0), 8));
        Assert.False(radial.DetectChangesForChunk(new Vector3(100, 0, 0), 8));

        GameObject planetObject = new GameObject("planet");
        PlanetTerrainGenerator planet = planetObject.AddComponent<PlanetTerrainGenerator>();
        Dictionary<Vector3, PlanetTerrainGenerator.HypotheticalChunkData> possible = new Dictionary<Vector3, PlanetTerrainGenerator.HypotheticalChunkData>();
        // Even when this overload reports no change, it records hypothetical chunk data in the
        // dictionary it is given, here an in-terrain entry keyed at (-8, 0, 0).
        Assert.False(radial.DetectChangesForChunk(new Vector3(8, 0, 0), 8, planet, possible));
        Assert.True(possible[new Vector3(-8, 0, 0)].inTerrain);

        PlanetTerrainGenerator.PerlinCookie below = new PlanetTerrainGenerator.PerlinCookie { cutOff = 0.4f, perlinScale = 0.15f };
        PlanetTerrainGenerator.PerlinCookie above = new PlanetTerrainGenerator.PerlinCookie { cutOff = 0.4f, perlinScale = 0.15f, greaterThan = true };
        // Twenty scattered points check that below matches FindPerlin < cutOff and that
        // greaterThan flips the comparison to FindPerlin > cutOff.
        for (int i = 0; i < 20; i++)
        {
            Vector3 point = new Vector3(i * 1.3f, i * 0.7f, -i);
            Assert.Equal(GlobalVariables.FindPerlin(point, 0.15f) < 0.4f, below.CollisionPredicate(point));
            Assert.Equal(GlobalVariables.FindPerlin(point, 0.15f) > 0.4f, above.CollisionPredicate(point));
        }
    }

    [Fact]
    public void OneBlockIsMeshedByMarchingCubes()
    {
        Dictionary<Vector3, Corner> corners = new Dictionary<Vector3, Corner>();
        // The edge endpoints from Block.edgeIndices, doubled, give the eight corners of a block of
        // size 2 from (-1,-1,-1) to (1,1,1).
        foreach (Vector3[] edge in PlanetTerrainGenerator.Block.edgeIndices)
        {
            foreach (Vector3 end in edge)
            {
                corners[end * 2] = new Corner { positionInPlanet = end * 2, inTerrain = true };
            }
        }
        PlanetTerrainGenerator.BlockStateDataPackage solid = new PlanetTerrainGenerator.BlockStateDataPackage();
        PlanetTerrainGenerator.Block.FindTerrainStateForData(corners, 2, solid);
        // With all eight corners in terrain no surface crosses the block, so no vertices come out.
        Assert.Empty(solid.vertices);

        // Clearing one corner is the single-corner case of marching cubes: one triangle cuts off
        // that tip.
        corners[new Vector3(-1, -1, -1)].inTerrain = false;
        PlanetTerrainGenerator.BlockStateDataPackage tip = new PlanetTerrainGenerator.BlockStateDataPackage();
        PlanetTerrainGenerator.Block.FindTerrainStateForData(corners, 2, tip);
        // The triangle's vertices are the midpoints of the three edges meeting at (-1,-1,-1), and
        // order is ignored in the vertex check because only the set is fixed.
        Assert.Equal(new[] { 0, 1, 2 }, tip.triangles);
        Assert.Equal(
            new[] { new Vector3(-1, -1, 0), new Vector3(-1, 0, -1), new Vector3(0, -1, -1) }.OrderBy(v => v.ToString()),
            tip.vertices.OrderBy(v => v.ToString()));
    }

    [Fact]
    public void CookieSplitsBlocksDownToItsResolution()
    {
        TestScene.Load("planet");
        PlanetTerrainGenerator planet = TestScene.Find<PlanetTerrainGenerator>();
        // The true argument forces the chunk at (100,0,0) to be built, and far outside the surface
        // it is a single block.
        planet.GenerateChunk(new Vector3(100, 0, 0), true);
        PlanetChunk chunk = planet.instantiatedChunks[new Vector3(100, 0, 0)];
        Assert.Single(chunk.instantiatedBlocks);
        // (-4,-4,-4) is the chunk's low corner in local space, so the chunk spans 8 units per
        // axis.
        Vector3 corner = new Vector3(-4, -4, -4);
        PlanetTerrainGenerator.RadialCookie cookie = new PlanetTerrainGenerator.RadialCookie { resolutionSize = 2 };
        Dictionary<Vector3, Corner> added = new Dictionary<Vector3, Corner>();
        chunk.MatchResolutionByCookie(corner, cookie, added);
        // The first split turns the single block of size 8 into 8 blocks of size 4, which needs a
        // 3x3x3 grid of corners: 27 less the 8 already present gives 19 new ones.
        Assert.Equal(8, chunk.instantiatedBlocks.Count);
        Assert.All(chunk.instantiatedBlocks.Values, block => Assert.Equal(4, block.size));
        Assert.Equal(27 - 8, added.Count);
        foreach (KeyValuePair<Vector3, Corner> pair in added)
        {
            // New corners are only reported in added, so they must be put into localCorners before
            // the next call can find them.
            chunk.localCorners.Add(pair.Key, pair.Value);
        }

        chunk.MatchResolutionByCookie(corner, cookie, new Dictionary<Vector3, Corner>());
        // The second call splits only the block at the cookie corner into 8 of size 2: 8 - 1 + 8 =
        // 15 blocks.
        Assert.Equal(15, chunk.instantiatedBlocks.Count);
        Assert.Equal(2, chunk.instantiatedBlocks.Values.Min(block => block.size));
        cookie.resolutionSize = 0;
        // A resolution of 0 splits nothing more, so the count stays at 15.
        chunk.MatchResolutionByCookie(corner, cookie, new Dictionary<Vector3, Corner>());
        Assert.Equal(15, chunk.instantiatedBlocks.Count);
    }
}
