using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

[CreateAssetMenu(menuName = "Item/Weapon")]

public class RawWeaponData : RawToolData
{
    //base values
    [SerializeField] public float reloadTime;
    [SerializeField] public float reloadOpenTime;
    [SerializeField] public float reloadCloseTime;
    [SerializeField] public int maxClipSize;

    [Header("Angle Deviation")]
    [SerializeField] public float targetAngleDeviation; //normal use deviation
    [SerializeField] public float minAngleDeviation; //best case scenario deviation
    [SerializeField] public float deviationReversionRate; //how long deviation takes from instigation to being zeroed out
    [SerializeField] public float deviationPerShot;

    [Header("Recoil")]
    [SerializeField] public float maxRecoil; //how long the weapon can recoil
    [SerializeField] public float recoilForce; //how fast the weapon simulates recoiling when being fired
    [SerializeField] public float knockbackForce;

    [Header("Animated Positions")]
    [SerializeField] public Vector3 scopePos;
    [SerializeField] public Vector3 scopeRot;
    [SerializeField] public float timeToScope; //how long it takes to scope in
    /// <summary>
    /// Scope multipliers are limited to 0 to 1 in the inspector, so scoping can only shrink these
    /// values.
    /// </summary>
    [Range(0, 1)][SerializeField] public float scopeDeviationMultiplier;
    [Range(0, 1)][SerializeField] public float scopeZoomMultiplier;
    [Range(0, 1)][SerializeField] public float scopeMovementMultiplier;

    [Header("Projectiles")]
    [SerializeField] public GameObject projectilePrefab;
    [SerializeField] public float projectileVelocity; //how fast the bullet moves

    [Header("Misc")]
    [SerializeField] public bool piercingBullets;
    [SerializeField] public bool clickTrigger;

    [Header("Bullets")]
    [SerializeField] public int numberOfBullets = 1; //how many single fire shots are launched
    [SerializeField] public float damagePerBullet = 1;

    [SerializeField] public int burstNumberOfBullets = 1;

    [Header("Rate of Fire")]
    [SerializeField] public float rateOfFire = 2;
    [SerializeField] public float burstRateOfFire = 5;
    /// <summary>
    /// Infinity by default leaves deviation uncapped unless the asset sets a limit.
    /// </summary>
    [SerializeField] public float maxAngleDeviation = Mathf.Infinity;
}
