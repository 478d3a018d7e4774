/*
 * Hotbar weapon that handles firing, burst fire, reloading, spread and scoping. Live state such as
 * clip count, cooldown, current spread and coroutine handles is kept on the inventory slot
 * itemSlot, while fixed stats come from itemData. Each UseTool call counts down the cooldown,
 * fires a single shot or starts a burst coroutine, and starts a reload on the R key or after an
 * empty clip has waited over 1.2 seconds. It also eases the scope percentage that drives the model
 * pose, camera field of view and crosshair size. Each shot widens spread and restarts
 * RevertDeviation, which eases spread back toward its target.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class PlayerWeapon : HotbarTool
{
    public InventoryWeapon itemSlot;
    public RawWeaponData itemData;

    public Vector3 defaultPos;
    public Quaternion defaultRot;

    /// <summary>
    /// Seconds spent with an empty clip after the clip last held rounds; once past 1.2, UseTool
    /// starts an automatic reload.
    /// </summary>
    public float timeWithNoClip;
    /// <summary>
    /// This flag is set whenever the clip holds rounds and cleared when a reload starts, so an
    /// empty clip only counts toward an automatic reload after a loaded period.
    /// </summary>
    bool loadedSinceNoClip;

    public Light flashlight;

    public override void SwitchToTool(PlayerManager player)
    {
        base.SwitchToTool(player);

        // If spread is still off target when the tool is switched to, easing starts again from the
        // current value.
        if (itemSlot.angleDeviation != itemData.targetAngleDeviation)
        {
            itemSlot.deviationReversionCoroutine = StartCoroutine(RevertDeviation(player));
        }

        player.crosshair.GetComponent<CrosshairManager>().ChangeCrosshairSize((player.crosshairSizeMultiplier * itemSlot.angleDeviation) * Vector2.one);

        if (model.GetComponent<Animator>())
        {
            if (itemData.burstNumberOfBullets == 1) model.GetComponent<Animator>().SetFloat("FireSpeed", itemData.rateOfFire);
            else model.GetComponent<Animator>().SetFloat("FireSpeed", itemData.burstRateOfFire + 1);

            // Animator speeds are the inverse of the configured times, so a 0.5 s reload plays at
            // speed 2.
            model.GetComponent<Animator>().SetFloat("ReloadSpeed", 1 / itemData.reloadTime);
            model.GetComponent<Animator>().SetFloat("OpenSpeed", 1 / itemData.reloadOpenTime);
            model.GetComponent<Animator>().SetFloat("CloseSpeed", 1 / itemData.reloadCloseTime);
        }

        // The model's current local pose is saved as the unscoped pose that Lerp and Slerp blend
        // from toward scopePos and scopeRot.
        defaultPos = model.transform.localPosition;
        defaultRot = model.transform.localRotation;

        model.transform.localPosition = Vector3.Lerp(defaultPos, itemData.scopePos, player.scopePercentage);
        model.transform.localRotation = Quaternion.Slerp(defaultRot, Quaternion.Euler(itemData.scopeRot.x, itemData.scopeRot.y, itemData.scopeRot.z), player.scopePercentage);

        // Field of view scales linearly with scope percentage: with a default of 60 and
        // scopeZoomMultiplier 0.5, half scoped gives 60 × (1 − 0.5 × 0.5) = 45, and fully scoped
        // gives 30.
        GlobalVariables.Instance.EnvironmentalCamera.fieldOfView = GlobalVariables.Instance.defaultEnvironmentalZoom * (1 - ((1 - itemData.scopeZoomMultiplier) * player.scopePercentage));

        if (player.crosshair)
        {
            // Crosshair size is the multiplier times spread, shrunk by the same kind of blend
            // toward scopeDeviationMultiplier; its roll copies the model's local z rotation.
            player.crosshair.GetComponent<CrosshairManager>().ChangeCrosshairSize((player.crosshairSizeMultiplier * itemSlot.angleDeviation * (1 - ((1 - itemData.scopeDeviationMultiplier) * player.scopePercentage))) * Vector2.one);
            player.crosshair.transform.localEulerAngles = new Vector3(player.crosshair.transform.localEulerAngles.x, player.crosshair.transform.localEulerAngles.y, model.transform.localEulerAngles.z);
        }
    }

    public override void UseTool(PlayerManager player, Transform pointer)
    {
        // The cooldown only counts down while nonzero, so it can go below zero: 0.01 left with a
        // 0.02 s frame leaves −0.01, and any value at or below zero allows a shot.
        if (itemSlot.fireCD != 0)
        {
            itemSlot.fireCD -= Time.deltaTime;
        }

        if (itemSlot.fireCD <= 0)
        {
            if (itemSlot.reloadCoroutine == null)
            {
                // Single shots need rounds in the clip here, but bursts only check the clip for
                // each bullet inside StartBurstFire, so a burst can start, and set the cooldown,
                // on an empty clip.
                if (itemData.burstNumberOfBullets == 1)
                {
                    if (itemSlot.clipSize > 0)
                    {
                        // clickTrigger weapons fire once per press; the others fire while the
                        // button is held, paced by a cooldown of 1 / rateOfFire, so 10 shots per
                        // second gives 0.1 s.
                        if (Input.GetMouseButtonDown(0) && itemData.clickTrigger)
                        {
                            ReduceClip();
                            itemSlot.fireCD = 1f / itemData.rateOfFire;

                            FireBullets(player, pointer);
                        }
                        else if (Input.GetMouseButton(0) && !itemData.clickTrigger)
                        {
                            ReduceClip();
                            itemSlot.fireCD = 1f / itemData.rateOfFire;

                            FireBullets(player, pointer);
                        }
                    }
                }
                else
                {
                    if (Input.GetMouseButtonDown(0) && itemData.clickTrigger)
                    {
                        // For bursts, the cooldown counts from the start of the burst, not from
                        // its last bullet.
                        itemSlot.fireCD = 1f / itemData.rateOfFire;
                        itemSlot.burstFireCoroutine = StartCoroutine(StartBurstFire(player, pointer));
                    }
                    else if (Input.GetMouseButton(0) && !itemData.clickTrigger)
                    {
                        itemSlot.fireCD = 1f / itemData.rateOfFire;
                        itemSlot.burstFireCoroutine = StartCoroutine(StartBurstFire(player, pointer));
                    }
                }
            }
        }

        if (itemSlot.clipSize <= 0)
        {
            if (loadedSinceNoClip) timeWithNoClip += Time.deltaTime;
        }
        else
        {
            loadedSinceNoClip = true;
        }

        // A manual reload needs a clip that isn't full, and the automatic reload fires once
        // timeWithNoClip passes 1.2 s; neither starts while a reload handle is already set.
        if ((Input.GetKeyDown(KeyCode.R) && itemSlot.clipSize != itemData.maxClipSize) || timeWithNoClip > 1.2f)
        {
            if (itemSlot.reloadCoroutine == null)
            {
                timeWithNoClip = 0;
                loadedSinceNoClip = false;

                itemSlot.reloadCoroutine = StartCoroutine(ReloadWeapon());
            }
        }

        // Scope percentage moves by deltaTime / timeToScope per call, clamped to 0..1; with
        // timeToScope 0.25, it takes a quarter second of holding the right button to go from 0 to
        // 1.
        float lastScopePercentage = player.scopePercentage;

        if (Input.GetMouseButton(1))
        {
            player.scopePercentage += Time.deltaTime / itemData.timeToScope;
            player.scopePercentage = Mathf.Clamp(player.scopePercentage, 0, 1);
        }
        else
        {
            player.scopePercentage -= Time.deltaTime / itemData.timeToScope;
            player.scopePercentage = Mathf.Clamp(player.scopePercentage, 0, 1);
        }

        // Pose, field of view and crosshair are only rewritten while the scope percentage changes,
        // so nothing is redone once the weapon is fully scoped in or out.
        if (player.scopePercentage != lastScopePercentage)
        {
            model.transform.localPosition = Vector3.Lerp(defaultPos, itemData.scopePos, player.scopePercentage);
            model.transform.localRotation = Quaternion.Slerp(defaultRot, Quaternion.Euler(itemData.scopeRot.x, itemData.scopeRot.y, itemData.scopeRot.z), player.scopePercentage);

            GlobalVariables.Instance.EnvironmentalCamera.fieldOfView = GlobalVariables.Instance.defaultEnvironmentalZoom * (1 - ((1 - itemData.scopeZoomMultiplier) * player.scopePercentage));

            if (player.crosshair)
            {
                player.crosshair.GetComponent<CrosshairManager>().ChangeCrosshairSize((player.crosshairSizeMultiplier * itemSlot.angleDeviation * (1 - ((1 - itemData.scopeDeviationMultiplier) * player.scopePercentage))) * Vector2.one);
                player.crosshair.transform.localEulerAngles = new Vector3(player.crosshair.transform.localEulerAngles.x, player.crosshair.transform.localEulerAngles.y, model.transform.localEulerAngles.z);
            }
        }
    }

    public void FireBullets(PlayerManager player, Transform pointer)
    {
        if (model.GetComponent<Animator>())
        {
            model.GetComponent<Animator>().SetTrigger("Fire");
        }

        // One palette colour per bullet, used for the debug crosses drawn at hit points.
        List<Color> rainbowPalette = DEBUG_CrossDrawer.Instance.RainbowColorPalette(itemData.numberOfBullets);
        RaycastHit throughHit;
        Physics.Raycast(pointer.position, player.cameraController.transform.forward, out throughHit, Mathf.Infinity, GlobalVariables.Instance.piercingShotMask);

        for (int i = 0; i < itemData.numberOfBullets; i++)
        {
            Vector3 fireDir = Vector3.forward;
            // Spread is a random cone angle from 0 up to angleDeviation, narrowed by both scope
            // blends; with spread 4, both multipliers at 0.5 and fully scoped, the limit is 4 ×
            // 0.5 × 0.5 = 1 degree.
            float deviationValue = Random.Range(0, itemSlot.angleDeviation * (1 - ((1 - itemData.scopeDeviationMultiplier) * player.scopePercentage)) * (1 - ((1 - itemData.scopeZoomMultiplier) * player.scopePercentage)));
            float rollAngle = Random.Range(0f, 360f);

            // Tilting forward by the deviation about the up axis, then rolling by a random angle
            // about the forward axis, scatters the shot around a cone; the tool's rotation then
            // puts it in world space.
            fireDir = Quaternion.AngleAxis(deviationValue, Vector3.up) * fireDir;
            fireDir = Quaternion.AngleAxis(rollAngle, Vector3.forward) * fireDir;
            fireDir = transform.rotation * fireDir;

            // Without a projectile prefab the shot is a hitscan: piercing weapons take every hit
            // along the ray, and the others take only the nearest.
            if (itemData.projectilePrefab == null)
            {
                List<RaycastHit> hits = new List<RaycastHit>();

                if (itemData.piercingBullets)
                {
                    hits.AddRange(Physics.RaycastAll(transform.position, fireDir, Mathf.Infinity, GlobalVariables.Instance.piercingShotMask));
                }
                else
                {
                    RaycastHit hit;
                    Physics.Raycast(transform.position, fireDir, out hit, Mathf.Infinity, GlobalVariables.Instance.piercingShotMask);
                    if (hit.collider) hits.Add(hit);
                }

                foreach (RaycastHit hit in hits)
                {
                    DEBUG_CrossDrawer.Instance.DEBUG_DrawVariablePointCross(hit.point, rainbowPalette[i], false, 0.1f, 0.1f, 10);

                    if (hit.collider.GetComponentInParent<BaseHealthStat>())
                    {
                        hit.collider.GetComponentInParent<BaseHealthStat>().lastDamageSource = player.gameObject;
                        hit.collider.GetComponentInParent<BaseHealthStat>().curHealth -= itemData.damagePerBullet;
                    }
                    if(hit.collider.GetComponentInParent<Rigidbody>())
                    {
                        if (hit.collider.GetComponentInParent<Rigidbody>().isKinematic)
                        {
                            if (hit.collider.GetComponentInParent<RealItemObject>())
                            {
                                hit.collider.GetComponentInParent<RealItemObject>().DetachFromSpline();
                            }
                        }  

                        // Knockback pushes along the shot bent a tenth of the way toward the
                        // surface normal and is split across the bullets, so 6 pellets with
                        // knockbackForce 300 push with 50 each.
                        hit.collider.GetComponentInParent<Rigidbody>().AddForceAtPosition(Vector3.Normalize(Vector3.Slerp(fireDir, hit.normal, 0.1f)) * (itemData.knockbackForce / itemData.numberOfBullets), hit.point);
                    }
                }
            }
            else
            {
                GameObject bullet = Instantiate(itemData.projectilePrefab);
                // fireDir is a rotated unit vector, so projectiles spawn one unit ahead of the
                // pointer; they inherit the player's velocity, then get projectileVelocity as a
                // force along the shot.
                bullet.transform.position = pointer.position + fireDir;
                bullet.transform.forward = fireDir;
                bullet.GetComponent<Rigidbody>().velocity = player.GetComponent<Rigidbody>().velocity;
                bullet.GetComponent<Rigidbody>().AddForce(fireDir * itemData.projectileVelocity);
            }
        }

        // Spread grows once per FireBullets call, not once per bullet, and is clamped to the
        // weapon's min and max after the recoil is applied.
        itemSlot.angleDeviation += itemData.deviationPerShot;
        player.GetComponentInChildren<RecoilMovement>().SetRecoil(itemData.maxRecoil);

        // Recoil pushes the player back along the camera's view at full recoilForce in the air and
        // at a quarter of it on the ground.
        if (!player.CheckGroundedSphere())
        {
            player.myRigidbody.AddForce(-player.cameraController.transform.forward * itemData.recoilForce);
        }
        else
        {
            player.myRigidbody.AddForce(-player.cameraController.transform.forward * itemData.recoilForce * 0.25f);
        }

        if (itemSlot.angleDeviation < itemData.minAngleDeviation) itemSlot.angleDeviation = itemData.minAngleDeviation;
        if (itemSlot.angleDeviation > itemData.maxAngleDeviation) itemSlot.angleDeviation = itemData.maxAngleDeviation;

        // The previous easing coroutine is stopped first, so only one RevertDeviation runs and it
        // starts from the new spread.
        if (itemSlot.deviationReversionCoroutine != null)
        {
            StopCoroutine(itemSlot.deviationReversionCoroutine);
        }

        itemSlot.deviationReversionCoroutine = StartCoroutine(RevertDeviation(player));
    }

    /// <summary>
    /// Fires up to burstNumberOfBullets rounds spaced 1 / burstRateOfFire seconds apart; once the
    /// clip is empty, the remaining iterations pass at once without firing or waiting.
    /// </summary>
    public IEnumerator StartBurstFire(PlayerManager player, Transform pointer)
    {
        for (int i = 0; i < itemData.burstNumberOfBullets; i++)
        {
            if (itemSlot.clipSize > 0)
            {
                FireBullets(player, pointer);

                ReduceClip();

                yield return new WaitForSeconds(1f / itemData.burstRateOfFire);
            }
        }

        // Clearing this handle lets a waiting reload go ahead; the frame's wait first lets the caller store it.
        yield return 0;
        itemSlot.burstFireCoroutine = null;
    }

    /// <summary>
    /// Eases spread toward targetAngleDeviation at deviationReversionRate per second, snapping to
    /// the target instead of overshooting, and ends when the two are equal; from 3 to 1 at rate 4
    /// and 60 frames per second, it takes about 30 frames. If the player's crosshair object
    /// changes, the loop keeps running but stops adjusting.
    /// </summary>
    public IEnumerator RevertDeviation(PlayerManager player)
    {
        GameObject crosshair = player.crosshair;

        while (itemSlot.angleDeviation != itemData.targetAngleDeviation)
        {
            if (crosshair == player.crosshair)
            {
                if (itemSlot.angleDeviation > itemData.targetAngleDeviation)
                {
                    itemSlot.angleDeviation -= itemData.deviationReversionRate * Time.deltaTime;

                    if (itemSlot.angleDeviation < itemData.targetAngleDeviation) itemSlot.angleDeviation = itemData.targetAngleDeviation;

                    if (player.crosshair)
                    {
                        player.crosshair.GetComponent<CrosshairManager>().ChangeCrosshairSize((player.crosshairSizeMultiplier * itemSlot.angleDeviation * (1 - ((1 - itemData.scopeDeviationMultiplier) * player.scopePercentage))) * Vector2.one);
                    }
                }

                if (itemSlot.angleDeviation < itemData.targetAngleDeviation)
                {
                    itemSlot.angleDeviation += itemData.deviationReversionRate * Time.deltaTime;

                    if (itemSlot.angleDeviation > itemData.targetAngleDeviation) itemSlot.angleDeviation = itemData.targetAngleDeviation;

                    if (player.crosshair)
                    {
                        player.crosshair.GetComponent<CrosshairManager>().ChangeCrosshairSize((player.crosshairSizeMultiplier * itemSlot.angleDeviation * (1 - ((1 - itemData.scopeDeviationMultiplier) * player.scopePercentage))) * Vector2.one);
                    }
                }
            }

            yield return 0;
        }
    }

    /// <summary>
    /// Adds clipAmount rounds, or fills to maxClipSize when clipAmount is −1; nothing changes when
    /// the clip is already full or the slot's data is not a RawWeaponData.
    /// </summary>
    public void IncreaseClip(int clipAmount)
    {
        RawWeaponData weaponData = itemSlot.rawItemData as RawWeaponData;

        if (weaponData != null)
        {
            if (itemSlot.clipSize < weaponData.maxClipSize)
            {
                if (clipAmount != -1)
                {
                    itemSlot.clipSize += clipAmount;
                }
                else
                {
                    itemSlot.clipSize = weaponData.maxClipSize;
                }
            }
        }
    }

    /// <summary>
    /// The clip count never drops below zero.
    /// </summary>
    public void ReduceClip()
    {
        if (itemSlot.clipSize > 0)
        {
            itemSlot.clipSize--;
        }
    }

    /// <summary>
    /// Waits for any burst to finish, then triggers the reload animation. The handle is cleared
    /// right after the trigger, not when the reload animation ends; the first wait lets the caller
    /// store the handle before it is cleared.
    /// </summary>
    public IEnumerator ReloadWeapon()
    {
        bool tryAgain = true;
        yield return 0;

        while (tryAgain)
        {
            // Checks once per frame until StartBurstFire has cleared its own handle, so the reload
            // animation never starts during a burst.
            if (itemSlot.burstFireCoroutine == null)
            {
                tryAgain = false;

                if (model.GetComponent<Animator>())
                {
                    model.GetComponent<Animator>().SetTrigger("Reload");
                }
            }
            else
            {
                yield return 0;
            }
        }

        itemSlot.reloadCoroutine = null;
    }

    /// <summary>
    /// The coroutine handles live on itemSlot rather than on this component, so they are cleared
    /// here; a leftover reload handle would block firing, and a leftover burst handle would stall
    /// any later ReloadWeapon that uses the same slot.
    /// </summary>
    void OnDestroy()
    {
        if (itemSlot.reloadCoroutine != null)
        {
            StopCoroutine(itemSlot.reloadCoroutine);
            itemSlot.reloadCoroutine = null;
        }
        if (itemSlot.deviationReversionCoroutine != null)
        {
            StopCoroutine(itemSlot.deviationReversionCoroutine);
            itemSlot.deviationReversionCoroutine = null;
        }
        if (itemSlot.burstFireCoroutine != null)
        {
            StopCoroutine(itemSlot.burstFireCoroutine);
            itemSlot.burstFireCoroutine = null;
        }
    }
}
