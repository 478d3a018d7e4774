// The planet scene's weapons: a hitscan rifle in the starting hotbar, a burst carbine given by the
// debug equipper, the reload clips' animation events, and a target in front of the landed player.
using System.Collections.Generic;
using FluffyUnderware.Curvy.Controllers;
using UnityEngine;
using UnityEngine.UI;

public static partial class SceneBuilder
{
    public const int RifleSlot = 3;
    public const int CarbineSlot = 2;

    static partial void BuildWeapons(PlayerManager player)
    {
        // The rifle's reload fills the clip at once; the carbine's loads one round per repeat.
        RawWeaponData rifle = Weapon("Rifle", 8, 1.5f, 5,
            Event("TrySetReloadRepeats", 0, 0),
            Event("DetachAmmo", 0, 0.2f),
            Event("TryIncreaseClipSize", -1, 0.8f));

        AnimationEvent[] rounds = new AnimationEvent[14];
        rounds[0] = Event("TrySetReloadRepeats", 0, 0);
        rounds[1] = Event("DetachAmmo", 0, 0.1f);
        for (int i = 0; i < 6; i++)
        {
            rounds[2 + 2 * i] = Event("TryIncreaseClipSize", 1, 0.2f + 0.13f * i);
            rounds[3 + 2 * i] = Event("RepeatReload", 0, 0.2f + 0.13f * i);
        }
        RawWeaponData carbine = Weapon("Burst Carbine", 6, 2, 2, rounds);
        carbine.clickTrigger = true;
        carbine.burstNumberOfBullets = 3;
        carbine.burstRateOfFire = 10;

        player.GetComponent<HotbarInventory>().inventorySlots[RifleSlot].item = new InventoryItem { rawItemData = rifle, stackSize = 1 };
        DEBUG_ForceWeaponEquipper equipper = Make("Weapon Equipper").AddComponent<DEBUG_ForceWeaponEquipper>();
        Set(equipper, "player", player);
        // The equipper fills the hotbar from slot 0: empty weapons keep the virtual tools' slots free.
        for (int i = 0; i < CarbineSlot; i++)
        {
            equipper.weapons.Add(new InventoryWeapon());
        }
        equipper.weapons.Add(new InventoryWeapon { rawItemData = carbine, stackSize = 1 });

        BuildTarget(player);
    }

    private static AnimationEvent Event(string method, int argument, float time)
    {
        return new AnimationEvent { functionName = method, intParameter = argument, time = time };
    }

    private static RawWeaponData Weapon(string name, int clip, float reloadTime, float rateOfFire, params AnimationEvent[] reload)
    {
        RawWeaponData data = ScriptableObject.CreateInstance<RawWeaponData>();
        data.name = name;
        data.itemPrefab = WeaponItem(data);
        data.reloadTime = reloadTime;
        data.reloadOpenTime = 0.3f;
        data.reloadCloseTime = 0.3f;
        data.maxClipSize = clip;
        data.targetAngleDeviation = 2;
        data.minAngleDeviation = 1;
        data.maxAngleDeviation = 8;
        data.deviationReversionRate = 4;
        data.deviationPerShot = 1.5f;
        data.maxRecoil = 3;
        data.recoilForce = 20;
        data.knockbackForce = 50;
        data.scopePos = new Vector3(0, -0.1f, 0.35f);
        data.timeToScope = 0.25f;
        data.scopeDeviationMultiplier = 0.5f;
        data.scopeZoomMultiplier = 0.6f;
        data.scopeMovementMultiplier = 0.5f;
        data.damagePerBullet = 1;
        data.rateOfFire = rateOfFire;

        GameObject crosshair = Prefab(name + " Crosshair", typeof(RectTransform), typeof(CrosshairManager), typeof(Image));
        crosshair.layer = LayerUI;
        Set(crosshair.GetComponent<CrosshairManager>(), "minimumSize", new Vector2(0.5f, 0.5f));
        PlayerWeapon weapon = Prefab(name, typeof(PlayerWeapon)).GetComponent<PlayerWeapon>();
        weapon.toolName = name;
        Set(weapon, "crosshairPrefab", crosshair);
        weapon.model = Make("Model", weapon.transform, typeof(MeshFilter), typeof(MeshRenderer), typeof(Animator), typeof(ModelAnimationEventTransfer), typeof(DetachableAmmunition));
        weapon.model.GetComponent<MeshRenderer>().sharedMaterial = Art(name);
        weapon.model.transform.localPosition = new Vector3(0.25f, -0.25f, 0.5f);
        Set(weapon.model.GetComponent<ModelAnimationEventTransfer>(), "target", weapon.gameObject);
        weapon.model.GetComponent<Animator>().AddClipEvents("Reload", "ReloadSpeed", reload);

        GameObject ammo = Make("Magazine", weapon.model.transform, typeof(Rigidbody), typeof(InanimateGravity), typeof(SkinnedMeshRenderer), typeof(BoxCollider));
        ammo.transform.localPosition = new Vector3(0, -0.1f, 0.1f);
        ammo.transform.localScale = new Vector3(0.05f, 0.15f, 0.08f);
        ammo.GetComponent<Rigidbody>().isKinematic = true;
        ammo.GetComponent<InanimateGravity>().kinematic = true;
        ammo.GetComponent<SkinnedMeshRenderer>().sharedMaterial = Art("Magazine");
        DetachableAmmunition detachable = weapon.model.GetComponent<DetachableAmmunition>();
        Set(detachable, "releasingAmmunition", new List<GameObject> { ammo });
        Set(detachable, "ejectForce", new Vector3(100, -50, 0));
        Set(detachable, "dissolveDelay", 0.5f);
        Set(detachable, "dissolveDuration", 1f);
        data.toolPrefab = weapon;
        Items[name] = data;
        return data;
    }

    private static GameObject WeaponItem(RawWeaponData data)
    {
        GameObject prefab = Prefab(data.name + " Item", typeof(RealItemObject), typeof(Rigidbody), typeof(SplineController), typeof(InanimateGravity), typeof(BoxCollider));
        prefab.layer = LayerItem;
        prefab.GetComponent<BoxCollider>().size = new Vector3(0.2f, 0.3f, 0.8f);
        RealItemObject item = prefab.GetComponent<RealItemObject>();
        item.model = Make("Model", prefab.transform, typeof(MeshFilter), typeof(MeshRenderer));
        item.model.GetComponent<MeshRenderer>().sharedMaterial = Art(data.name);
        item.groundChecker = Make("Ground Checker", prefab.transform).transform;
        item.groundChecker.localPosition = new Vector3(0, -0.15f, 0);
        item.groundCheckRadius = 0.1f;
        item.internalSlot = new InventorySlot { item = new InventoryItem { rawItemData = data, stackSize = 1 } };
        return prefab;
    }

    private static void BuildTarget(PlayerManager player)
    {
        GameObject target = Make("Target", player.GetComponent<PlayerGravity>().rotatingOrbitParent, typeof(BaseHealthStat), typeof(Rigidbody), typeof(BoxCollider));
        target.layer = LayerTarget;
        // Where the camera looks once the player has landed on the turning planet.
        target.transform.localPosition = player.transform.localPosition + new Vector3(-0.6f, -5, -3.55f);
        target.GetComponent<BaseHealthStat>().maxHealth = 5;
        target.GetComponent<Rigidbody>().mass = 10;
        target.GetComponent<BoxCollider>().size = new Vector3(2, 0.4f, 2);
    }
}
