/*
 * Tilts this object up by the current recoil angle and eases it back to zero. Recovery speeds up
 * on every frame that recoil remains, and returns to the base speed once recoil reaches zero.
 */
using UnityEngine;

public class RecoilMovement : MonoBehaviour
{
    [SerializeField] public float maxRecoil;
    [SerializeField] public float recoil;
    [SerializeField] public float baseRecoverySpeed;
    float recoverySpeed;
    [SerializeField] public float recoverySpeedIncrease;


    // Update is called once per frame
    void Update()
    {
        if(recoil != 0)
        {
            recoil -= (Time.deltaTime * recoverySpeed);
            // The speed grows per frame, not per second. For example, base 10 and increase 1 gives
            // speeds of 10, 11, 12 and so on, so recovery accelerates faster at higher frame
            // rates.
            recoverySpeed += recoverySpeedIncrease;
            if (recoil < 0)
            {
                recoil = 0;
            }
            transform.localEulerAngles = new Vector3(-recoil, 0, 0);
            return;
        }
        recoverySpeed = baseRecoverySpeed;
    }
    public void SetRecoil(float amount)
    {
        if(!GetComponentInParent<PlayerManager>().zeroGMode)
        {
            recoil += amount;
        }
    }
}
