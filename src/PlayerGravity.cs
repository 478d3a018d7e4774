/*
 * Each physics step, gets the player's gravity, including magnetic and belt pulls, and parents the
 * player to the nearby body's rotating or static frame in the same way as loose items. It also
 * turns the player so that up faces away from gravity. When switching between gravity and zero-G,
 * it moves rotation between the body controller and the camera controller, so the view does not
 * jump.
 */
using UnityEngine;

public class PlayerGravity : BaseGravity
{
    public PlayerManager playerManager;

    public override void Awake()
    {
        base.Awake();
        playerManager = GetComponent<PlayerManager>();
    }
    
    public override void FixedUpdate()
    {
        base.FixedUpdate();
        
        GravitationalMass parentMass;
        // Passing the player turns on the magnetic and belt passes in FindGravity.
        Vector3 gravity = GlobalVariables.Instance.gravityManager.FindGravity(transform,
            GlobalVariables.Instance.maximumGravityInZeroG, out parentMass, manualMasses: null, player: playerManager);

        //Flag that we pulled up from a rotating body to static body
        bool comingUpToStaticBody = false;
        
        if (parentMass != null)
        {
            Transform newParent = parentMass.transform;

            if (parentMass.originGravity)
            {
                newParent = parentMass.originGravity.transform;

                // Airborne picks staticOrbitParent and grounded picks rotatingOrbitParent;
                // CheckGroundedSphere is called separately for each test.
                if (!playerManager.CheckGroundedSphere())
                {
                    if (parentMass.originGravity.staticOrbitParent != null)
                    {
                        newParent = parentMass.originGravity.staticOrbitParent;
                        
                        //Flag to reset our velocity back to a localspace entity 
                        if (transform.parent != null)
                        {
                            comingUpToStaticBody = true;
                        }
                    }
                }

                if (playerManager.CheckGroundedSphere())
                {
                    if (parentMass.originGravity.rotatingOrbitParent != null)
                    {
                        newParent = parentMass.originGravity.rotatingOrbitParent;
                    }
                }
            }

            // When moving up from a rotating frame to a static one, velocity becomes worldVelocity
            // minus the orbit's worldVelocity before reparenting.
            if (transform.parent != newParent)
            {
                if (myOrbit != null)
                {
                    if (comingUpToStaticBody)
                    {
                        GetComponent<Rigidbody>().velocity = worldVelocity - myOrbit.worldVelocity;
                    }
                }

                transform.SetParent(newParent);
                playerManager.myOrbitParent = parentMass.originGravity;
            }
        }
        else
        {
            // Leaving all gravity adds the orbit's world velocity to the rigidbody before
            // detaching.
            if (transform.parent != null)
            {
                if (myOrbit != null)
                {
                    GetComponent<Rigidbody>().velocity += myOrbit.worldVelocity;
                }
                transform.SetParent(null);
                playerManager.myOrbitParent = null;
            }
        }

        
        if (gravity.magnitude > GlobalVariables.Instance.maximumGravityInZeroG)
        {
            // The body controller's angles and forward are saved, because turning the root would
            // otherwise also turn where the body faces.
            Vector3 startingAngle = playerManager.bodyController.localEulerAngles;
            Vector3 savedForward = playerManager.bodyController.forward;

            // Turns up toward the opposite of gravity by at most gravitationalRotationMatchSpeed
            // times deltaTime radians per step, so alignment is gradual.
            transform.up = Vector3.RotateTowards(transform.up, -gravity, playerManager.gravitationalRotationMatchSpeed * Time.deltaTime, 0.0f);

            playerManager.bodyController.forward = savedForward;
            
            // Flattens the body controller to yaw only, so all tilt sits on the root transform.
            playerManager.bodyController.localEulerAngles = new Vector3(0, playerManager.bodyController.localEulerAngles.y, 0);
            
            // Only on the step that leaves zero-G: the body's lost pitch and roll move onto the
            // camera's local angles, then DrainCameraYZ runs as a coroutine.
            if (playerManager.zeroGMode)
            {
                playerManager.cameraController.transform.localEulerAngles = startingAngle - playerManager.bodyController.localEulerAngles;
                StartCoroutine(playerManager.DrainCameraYZ());
            }

            playerManager.zeroGMode = false;
        }
        else
        {
            
            // Only on the step that enters zero-G: the camera's local rotation is folded into the
            // body controller and the camera is reset.
            if (!playerManager.zeroGMode)
            {
                playerManager.bodyController.transform.localEulerAngles += playerManager.cameraController.transform.localEulerAngles;
                playerManager.cameraController.transform.localEulerAngles = Vector3.zero;
            }

            playerManager.zeroGMode = true;
        }
        
        // Added once per step without timestep scaling, the same as for loose items.
        myRigidbody.velocity += gravity;
    }
}
