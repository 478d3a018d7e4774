/*
 * Holds per-instance weapon state. ManualStart runs the base tool setup, then clears the fire
 * cooldown and loads deviation and clip size from the item's RawWeaponData; if the data is not
 * weapon data, the -1 defaults stay.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

[System.Serializable]
public class InventoryWeapon : InventoryTool
{
    //weapon stuff
    public float fireCD;
    public float angleDeviation = -1;
    public int clipSize = -1;
    public Coroutine reloadCoroutine;
    public Coroutine deviationReversionCoroutine;
    public Coroutine burstFireCoroutine;
    public override void ManualStart()
    {
        base.ManualStart();
        RawWeaponData data = rawItemData as RawWeaponData;
        if (data)
        {
            fireCD = 0;
            angleDeviation = data.targetAngleDeviation;
            clipSize = data.maxClipSize;
        }
    }
}
