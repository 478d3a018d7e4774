using System;
using UnityEngine;
using UnityEngine.TextCore.Text;
using UnityEngine.UI;

/// <summary>
/// First-person look. With gravity, the camera pitches with a clamp and the body yaws. In zero G,
/// the body itself pitches and yaws freely, and R plus Mouse X rolls it.
/// </summary>
public class CameraMovement : MonoBehaviour
{

    [SerializeField] private float rotationPerSecX = 1f;
    [SerializeField] private float rotationPerSecY = 1f;
    [SerializeField] private float rotationPerSecZ = 1f;
    
    
    
    [Header("Object References")]
    [SerializeField] private PlayerManager playerController;
    [SerializeField] private Transform bodyController;
    [SerializeField] private bool invertPitch;
    [SerializeField] private bool invertRoll;
    [SerializeField] public float cameraRecoil = 0f;
    
    
    
    private float finalPitch_ThisFrame;
    private float finalYaw_ThisFrame;
    private float finalRoll_ThisFrame;
    private Vector3 internalRotation_Total_LastFrame = Vector3.zero;
    private Vector3 internalRotation_Total;

    // Update is called once per frame
    void Update()
    {
        // Without the parentheses, && binds tighter, so a non-zero cameraRecoil runs the rotation
        // even while inputs are locked or the mouse is still.
        if ((Input.GetAxis("Mouse X") != 0 || Input.GetAxis("Mouse Y") != 0) && !playerController.inputsLocked || cameraRecoil != 0)
        {
            if (!Input.GetKey(KeyCode.R))
            {
                if (!playerController.zeroGMode)
                {
                    // calculate and apply "pitch" (up and down) rotation first
                    CalculateCamera(true, transform);
                }
                else
                {
                    // rotate the transform instead
                    CalculateCamera(false, bodyController);
                }
            } else
            {
                // Roll is allowed only in zero G; under gravity, holding R just logs a warning and
                // the camera does not rotate.
                if (playerController.zeroGMode)
                {
                    float outputRoll = 0;
                    if (!invertRoll)
                    {
                        outputRoll = -1 * rotationPerSecZ * Time.deltaTime * Input.GetAxis("Mouse X");
                    }
                    else
                    {
                        outputRoll = rotationPerSecZ * Time.deltaTime * Input.GetAxis("Mouse X");
                    }
                    finalRoll_ThisFrame = outputRoll;
                    // now apply roll rotation
                    bodyController.localRotation *= Quaternion.Euler(0, 0, finalRoll_ThisFrame);
                } else
                {
                    Debug.LogWarning("can't roll when under effect of gravity");
                }
            }
        }
    }

    /// <summary>
    /// this script calculates the amount the player should be rotating the camera based on
    /// whether or not the controller is in zero g mode, and then calls the remaining methods
    /// based on it.
    /// </summary>
    private void CalculateCamera(bool clampVertical, Transform targetTransform)
    {
        // get x and y rotation amounts first
        float outputPitch = 0;
        float outputYaw = 0;

        outputYaw = rotationPerSecX * Time.deltaTime * Input.GetAxis("Mouse X");

        if (!invertPitch)
        {
            outputPitch = -1 * rotationPerSecY * Time.deltaTime * Input.GetAxis("Mouse Y");
        }
        else
        {
            outputPitch = rotationPerSecY * Time.deltaTime * Input.GetAxis("Mouse Y");
        }

        // Rotates the mouse (yaw, pitch) pair by the roll angle so screen-relative movement
        // follows a rolled view. Quaternion.z is a component, not degrees, so this is only a rough
        // roll measure.
        finalPitch_ThisFrame =
            -Mathf.Sin(targetTransform.localRotation.z * Mathf.Deg2Rad) * outputYaw +
            Mathf.Cos(targetTransform.localRotation.z * Mathf.Deg2Rad) * outputPitch;

        finalYaw_ThisFrame =
            Mathf.Sin(targetTransform.localRotation.z * Mathf.Deg2Rad) * outputPitch +
            Mathf.Cos(targetTransform.localRotation.z * Mathf.Deg2Rad) * outputYaw;
        
        // calculate itemTransformRotation relative to current, ONLY PITCH
        internalRotation_Total = (targetTransform.localRotation * Quaternion.Euler(finalPitch_ThisFrame, 0, 0)).eulerAngles;
        
        // clamp verticals
        if (clampVertical)
        {
            ClampCamera(targetTransform);
        }
        else
        {
            // In zero G there is no clamp, so the body can pitch past vertical.
            targetTransform.localEulerAngles = internalRotation_Total;
        }
        
        // apply calculated yaw to the body
        bodyController.localRotation *= Quaternion.Euler(0, finalYaw_ThisFrame, 0);
    }
    
    /// <summary>
    /// Applies pitch only while the euler y stays within about ±1 degree; otherwise the whole
    /// frame's pitch is dropped and the last-frame values are kept.
    /// </summary>
    private void ClampCamera(Transform targetTransform)
    {
        // prevent accidental roll: don't let mouse go left or right if mouseX is not close to 0
        if (internalRotation_Total.y < 1 && internalRotation_Total.y > -1)
        {
            // wrap rotation between -360 and 360 for both x and z returning to ones between 180ish and -180ish.
            // we want the camera to allow rotation of the controller only on the y axis and the pitch of the camera on the z axis
            // clamping here to x = 0 z = -2 and z = -182 would constrain our camera rotation to exactly that on object pick-up/drop, which then causes
            // the game to lose track of where the pitch in radians is relative to deltaTime and where it is in absolutes
            
            
            // wrap z to between 90 and -90, while bringing x a corresponding 180
            while (internalRotation_Total.z > 270 || internalRotation_Total.z < -270)
            {
                // eulerAngles gives values from 0 to 360; this maps z into -270..270 so that the
                // ±90 test below works.
                if (internalRotation_Total.z > 270)
                {
                    internalRotation_Total.z -= 360;
                }
                if (internalRotation_Total.z < -270)
                {
                    internalRotation_Total.z += 360;
                }
            }

            // now clamp z to between 90 and -90 as we are, and temporarily track the wrap difference in x
            if (internalRotation_Total.z > 90 || internalRotation_Total.z < -90)
            {
                // reset 
                if (internalRotation_Total_LastFrame.z < 90 && internalRotation_Total_LastFrame.z > -90)
                {
                    // Crossing ±90 restores last frame's x and offsets z by 180 from last frame,
                    // holding the view at the limit instead of flipping over.
                    internalRotation_Total.z = internalRotation_Total_LastFrame.z + 180;
                }
                internalRotation_Total.x = internalRotation_Total_LastFrame.x;
            }
            
            // export calculations to object
            targetTransform.localEulerAngles = internalRotation_Total;

            // The stored value is the anchor for the next frame's limit check; it updates only
            // when the clamp path runs.
            internalRotation_Total_LastFrame = internalRotation_Total;
        }

    }
}
