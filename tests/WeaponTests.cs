/*
 * Drives the loaded "planet" scene through scripted input frames and checks how the player's
 * weapons behave: firing, clip use, cooldowns, reloads, scoping, spread, knockback, spent-clip
 * drops and target death. Each scene test loads the scene, picks a weapon with Select, then
 * alternates runner.Run steps with asserts on weapon, player and target state. The last two tests
 * build objects directly to check item conversion, clip filling and health destruction without
 * input.
 */
using UnityEngine;
using Xunit;

public class WeaponTests
{
    /// <summary>
    /// Waits 150 frames before pressing the number key, which is slot + 1 (slot 0 presses "1"). It
    /// then returns the PlayerWeapon found under the camera controller, which is the held weapon.
    /// </summary>
    private static PlayerWeapon Select(ScriptRunner runner, int slot)
    {
        runner.Run("frames 150", "press " + (slot + 1));
        return TestScene.Find<PlayerManager>().cameraController.GetComponentInChildren<PlayerWeapon>();
    }

    [Fact]
    public void RifleShootsTheTargetDeadScopesAndReloadsThroughItsAnimation()
    {
        ScriptRunner runner = TestScene.Load("planet");
        PlayerWeapon rifle = Select(runner, SceneBuilder.RifleSlot);
        PlayerManager player = TestScene.Find<PlayerManager>();
        BaseHealthStat target = TestScene.Find<BaseHealthStat>();
        RectTransform crosshair = (RectTransform)player.crosshair.transform;
        Vector3 forward = player.cameraController.transform.forward;
        Assert.Equal("Rifle", player.DEBUG_toolNameShower.text);
        Assert.Equal(2, crosshair.sizeDelta.x);

        // One frame of holding fire shoots once: the clip drops to 7, the target drops to 4 health
        // and is pushed along the view direction, and the crosshair widens from 2 to between 3 and
        // 3.5.
        runner.Run("hold mouse 0", "frames 1");
        Assert.Equal(7, rifle.itemSlot.clipSize);
        Assert.Equal(4, target.curHealth);
        Assert.True(Vector3.Dot(target.GetComponent<Rigidbody>().velocity, forward) > 0);
        Assert.True(player.GetComponentInChildren<RecoilMovement>().recoil > 0);
        Assert.InRange(crosshair.sizeDelta.x, 3, 3.5f);

        // Holding fire for 100 frames empties the clip and destroys the target; the Unity null
        // check sees the destroyed object.
        runner.Run("frames 100", "release mouse 0");
        Assert.True(target == null);
        Assert.Equal(0, rifle.itemSlot.clipSize);
        // Scoping scales the field of view from 70 to 42 (70 × 0.6), and the crosshair width
        // becomes half the current spread.
        runner.Run("hold mouse 1", "frames 15");
        Assert.Equal(70 * 0.6f, GlobalVariables.Instance.EnvironmentalCamera.fieldOfView, 3);
        Assert.Equal(rifle.itemSlot.angleDeviation * 0.5f, crosshair.sizeDelta.x, 3);
        runner.Run("release mouse 1", "frames 15");
        Assert.Equal(70, GlobalVariables.Instance.EnvironmentalCamera.fieldOfView, 3);

        // Reloading leaves exactly one Dissolver, the spent clip; 60 frames later the clip is full
        // at 8.
        runner.Run("frames 40");
        Transform spent = Assert.Single(Object.FindObjectsOfType<Dissolver>()).transform;
        runner.Run("frames 60");
        Assert.Equal(8, rifle.itemSlot.clipSize);
        // Up is taken from the planet's centre, so the ray is cast down onto the curved ground to
        // check that the spent clip lies within 0.2 of it.
        Vector3 up = (spent.position - TestScene.Find<PlanetTerrainGenerator>().transform.position).normalized;
        Assert.True(Physics.Raycast(spent.position + up, -up, out RaycastHit ground, 2, player.groundMask));
        Assert.InRange(Vector3.Distance(ground.point, spent.position), 0f, 0.2f);
        runner.Run("frames 150");
        Assert.Empty(Object.FindObjectsOfType<Dissolver>());
    }

    [Fact]
    public void ShotsWaitForTheCooldownAndNeedTheClip()
    {
        ScriptRunner runner = TestScene.Load("planet");
        PlayerWeapon rifle = Select(runner, SceneBuilder.RifleSlot);
        // Holding fire for 5 frames fires only once (7); holding 15 frames in total gives one more
        // shot (6), so shots are spaced by a cooldown.
        runner.Run("hold mouse 0", "frames 5");
        Assert.Equal(7, rifle.itemSlot.clipSize);
        runner.Run("frames 10", "release mouse 0");
        Assert.Equal(6, rifle.itemSlot.clipSize);
        runner.Run("press r", "frames 70");
        Assert.Equal(8, rifle.itemSlot.clipSize);
        runner.Run("hold mouse 0", "frames 5", "release mouse 0");
        Assert.Equal(7, rifle.itemSlot.clipSize);
        runner.Run("frames 40");
        // With an empty clip, holding fire must change neither the clip nor the spread.
        rifle.itemSlot.clipSize = 0;
        float spread = rifle.itemSlot.angleDeviation;
        runner.Run("hold mouse 0", "frames 20");
        Assert.Equal(0, rifle.itemSlot.clipSize);
        Assert.Equal(spread, rifle.itemSlot.angleDeviation);

        runner.Run("release mouse 0");
        PlayerWeapon carbine = Select(runner, SceneBuilder.CarbineSlot);
        // The carbine is checked by clicks: one click leaves 5, and the asserted counts show how
        // later clicks and waits drain the clip, down to 0. After 200 frames it is refilled to 6.
        runner.Run("click 0");
        Assert.Equal(5, carbine.itemSlot.clipSize);
        runner.Run("frames 12", "click 0");
        Assert.Equal(3, carbine.itemSlot.clipSize);
        runner.Run("frames 20", "click 0", "frames 12");
        Assert.Equal(0, carbine.itemSlot.clipSize);
        runner.Run("frames 15", "click 0", "frames 200");
        Assert.Equal(6, carbine.itemSlot.clipSize);
        runner.Run("click 0");
        Assert.Equal(5, carbine.itemSlot.clipSize);
    }

    [Fact]
    public void SpreadIsClampedAndSettlesBackToTheTarget()
    {
        ScriptRunner runner = TestScene.Load("planet");
        PlayerWeapon rifle = Select(runner, SceneBuilder.RifleSlot);
        PlayerManager player = TestScene.Find<PlayerManager>();
        // The asserts expect one reversion step, rate × deltaTime, already applied in the same
        // FireBullets call that clamps the spread.
        float firstStep = rifle.itemData.deviationReversionRate * Time.deltaTime;
        Vector3 velocity = player.myRigidbody.velocity;
        // 7.5 is set above the maximum so that firing must clamp it to maxAngleDeviation; firing
        // also pushes the player back against the view direction.
        rifle.itemSlot.angleDeviation = 7.5f;
        rifle.FireBullets(player, player.cameraController.transform);
        Assert.True(Vector3.Dot(player.myRigidbody.velocity - velocity, player.cameraController.transform.forward) < 0);
        Assert.Equal(rifle.itemData.maxAngleDeviation - firstStep, rifle.itemSlot.angleDeviation, 4);
        // With no added spread per shot, a spread of 0 is clamped up to minAngleDeviation.
        rifle.itemSlot.angleDeviation = 0;
        rifle.itemData.deviationPerShot = 0;
        rifle.FireBullets(player, player.cameraController.transform);
        Assert.Equal(rifle.itemData.minAngleDeviation + firstStep, rifle.itemSlot.angleDeviation, 4);
        // Twenty frames are enough for the spread to settle exactly on targetAngleDeviation.
        runner.Run("frames 20");
        Assert.Equal(rifle.itemData.targetAngleDeviation, rifle.itemSlot.angleDeviation);
    }

    [Fact]
    public void ManualStartMakesAWeaponFromItsDataAndMinusOneFillsTheClip()
    {
        RawWeaponData data = ScriptableObject.CreateInstance<RawWeaponData>();
        data.maxClipSize = 8;
        data.targetAngleDeviation = 2;
        InventorySlot slot = new InventorySlot { item = new InventoryItem { rawItemData = data, stackSize = 1 } };
        // ManualStart swaps the slot's item for a typed one chosen by its data. Weapon data gives
        // an InventoryWeapon with a full clip (8) and spread at its target (2); tool data gives an
        // InventoryTool.
        slot.item.ManualStart();
        InventoryWeapon weapon = Assert.IsType<InventoryWeapon>(slot.item);
        Assert.Same(data, weapon.rawItemData);
        Assert.Equal(8, weapon.clipSize);
        Assert.Equal(2, weapon.angleDeviation);
        RawToolData tool = ScriptableObject.CreateInstance<RawToolData>();
        slot.item = new InventoryItem { rawItemData = tool, stackSize = 1 };
        slot.item.ManualStart();
        Assert.Same(tool, Assert.IsType<InventoryTool>(slot.item).rawItemData);

        PlayerWeapon rifle = new GameObject("rifle").AddComponent<PlayerWeapon>();
        rifle.itemSlot = weapon;
        weapon.clipSize = 7;
        // A positive amount is added even past the maximum (7 + 3 = 10). A value of -1 fills the
        // clip to maxClipSize (2 → 8), but it leaves a clip already above the maximum unchanged
        // (10 stays 10).
        rifle.IncreaseClip(3);
        Assert.Equal(10, weapon.clipSize);
        rifle.IncreaseClip(-1);
        Assert.Equal(10, weapon.clipSize);
        weapon.clipSize = 2;
        rifle.IncreaseClip(-1);
        Assert.Equal(8, weapon.clipSize);
    }

    [Fact]
    public void HealthAtZeroDestroysItsObjectAtTheEndOfTheFrame()
    {
        TestScene.Load("planet");
        BaseHealthStat health = new GameObject("target").AddComponent<BaseHealthStat>();
        health.maxHealth = 3;
        // The first step sets curHealth to maxHealth (3). Dropping it to 0 keeps the object alive
        // until the next step destroys it.
        EngineHost.Step();
        Assert.Equal(3, health.curHealth);
        health.curHealth -= 3;
        Assert.True(health != null);
        EngineHost.Step();
        Assert.True(health == null);
    }
}
