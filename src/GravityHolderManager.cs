/*
 * Works out the gravity vector on a body each time FindGravity is called. It sums pulls from every
 * GravitationalMass in the scene, or from a list the caller passes in. When a player is passed, it
 * also adds a magnetic pull toward the nearest surface and a belt-walking pull toward a nearby
 * spline. Every distance-based pull goes through CumulateGravitationalMass, which divides strength
 * by distance raised to a curve power. The magnetic and belt passes share shortestDistance,
 * closestPoint and magneticLayer with UpdateClosestPointFromCollider, so each pass resets them
 * before it searches. The mass list is built in Start and rebuilt only when UpdateMassList is
 * called.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using FluffyUnderware.DevTools.Extensions;
using UnityEngine;

public class GravityHolderManager : MonoBehaviour
{
    /// <summary>
    /// When set, FindGravity draws the chosen magnetic and belt targets with lines and crosses
    /// through DEBUG_CrossDrawer.Instance, so that drawer must exist in the scene.
    /// </summary>
    [SerializeField]
    public bool DEBUG_ShowGravity;
    
    [HideInInspector] public List<GravitationalMass> masses = new List<GravitationalMass>();

    /// <summary>
    /// Search state shared with UpdateClosestPointFromCollider; a negative-infinity closestPoint
    /// means no magnetic target has been found yet.
    /// </summary>
    private float shortestDistance = Mathf.Infinity;
    private Vector3 closestPoint = Vector3.negativeInfinity;

    /// <summary>
    /// Up direction of the belt spline at the chosen point; the belt pull uses its negation, so it
    /// pulls down onto the belt.
    /// </summary>
    private Vector3 closestDir = Vector3.zero;
    /// <summary>
    /// Layer of the collider that last gave a closer magnetic point. It persists between calls and
    /// is overwritten only when a collider wins the search.
    /// </summary>
    private int magneticLayer;

    /// <summary>
    /// Corners of the triangles checked by the concave-mesh search, stored three per triangle for
    /// yellow debug outlines.
    /// </summary>
    private List<Vector3> DEBUG_otherVertices = new List<Vector3>();
    
    // Start is called before the first frame update
    public void Start()
    {
        UpdateMassList();
    }

    /// <summary>
    /// Replaces the list with every active GravitationalMass in the scene and calls UpdateMass on
    /// each; masses created afterwards are ignored until this runs again.
    /// </summary>
    public void UpdateMassList()
    {
        masses = new List<GravitationalMass>();
        masses.AddRange(FindObjectsOfType<GravitationalMass>());
        foreach (var mass in masses)
        {
            mass.UpdateMass();
        }
    }
    
    /// <summary>
    /// parentMass is the strongest distance-based mass, but it is handed back only when the total
    /// force is larger than cutoff; spotlight masses add force but are never chosen. Passing player
    /// turns on the magnetic and belt passes.
    /// </summary>
    public Vector3 FindGravity(Transform body, float cutoff, out GravitationalMass parentMass, List<GravitationalMass> manualMasses = null, PlayerManager player = null)
    {
        List<GravitationalMass> currentMasses = masses;
        if (manualMasses != null)
        {
            currentMasses = manualMasses;
        }
        
        Vector3 totalForce = Vector3.zero;

        float highestForce = 0;
        GravitationalMass highestMass = null;
        
        //Go through all masses and determine gravity
        foreach (GravitationalMass mass in currentMasses)
        {
            // Unity's overloaded equality makes destroyed masses compare equal to null, so both
            // empty entries and destroyed masses are skipped.
            if (mass != null)
            {
                if (mass.spotlight)
                {
                    // A spotlight mass pushes along its own up axis at full strength, whatever the
                    // distance.
                    totalForce += mass.transform.up * mass.gravitationalStrength;
                }
                else
                {
                    Vector3 pullPoint = body.position;

                    // With no gravity colliders, the pull aims at the mass's transform; otherwise
                    // it aims at the nearest point on any of its colliders.
                    if (mass.gravityColliders.Count == 0)
                    {
                        pullPoint = mass.transform.position;
                    }
                    else
                    {
                        float closestPointDistance = Mathf.Infinity;
                    
                        foreach (Collider collider in mass.gravityColliders)
                        {
                            // When the body is inside a collider, ClosestPoint returns the body's
                            // own position, so the direction normalizes to zero and that mass adds
                            // no force.
                            Vector3 newClosestPoint = collider.ClosestPoint(body.position);
                            float distance = Vector3.Distance(body.position, newClosestPoint);
                            if (distance < closestPointDistance)
                            {
                                closestPointDistance = distance;
                                pullPoint = newClosestPoint;
                            }
                        }
                    }
                    
                    
                    
                    // The direction is the unit vector from the body toward the pull point.
                    // radialLimit caps the strength for bodies closer than half of it.
                    Vector3 calculatedForce = CumulateGravitationalMass(body, pullPoint, Vector3.Normalize(pullPoint - body.position), mass.gravitationalStrength,
                        mass.gravitationalCurve, mass.radialLimit);


                    // Because of >=, a later mass with an equal force replaces an earlier one.
                    // Because highestForce starts at 0, a lone mass is chosen even when its force
                    // is zero.
                    if (calculatedForce.magnitude >= highestForce)
                    {
                        highestMass = mass;
                        highestForce = calculatedForce.magnitude;
                    }
                    
                    totalForce += calculatedForce;
                }
            }
        }
        
        if (player)
        {
            // Looks at every collider within chunkFinderRadius on magneticMask and keeps the
            // nearest point across all of them.
            if (player.magneticAttraction)
            {
                shortestDistance = Mathf.Infinity;
                closestPoint = Vector3.negativeInfinity;
                DEBUG_otherVertices = new List<Vector3>();
                foreach (var hitCollider in Physics.OverlapSphere(body.transform.position, player.chunkFinderRadius, player.magneticMask))
                {
                    int layer = UpdateClosestPointFromCollider(hitCollider, body, player);
                    // A collider returns its layer when it gives the closest point so far;
                    // otherwise the previous magneticLayer is kept.
                    if (layer != Int32.MinValue)
                    {
                        magneticLayer = layer;
                    }
                }

                // A component still at negative infinity means no collider produced a point, so no
                // magnetic pull is added.
                if (!float.IsNegativeInfinity(closestPoint.x) && !float.IsNegativeInfinity(closestPoint.y) && !float.IsNegativeInfinity(closestPoint.z))
                {
                    if (DEBUG_ShowGravity)
                    {
                        DEBUG_CrossDrawer.Instance.DEBUG_DrawVariablePointCross(closestPoint, DEBUG_CrossDrawer.Instance.timedRainbowColor, false, 0.1f, 0.1f, 10f);
                        Debug.DrawRay(body.transform.position, closestPoint - body.transform.position, Color.blue);
                        // Steps by three because UpdateClosestPointFromCollider appends one
                        // triangle's three corners at a time.
                        for (int i = 0; i < DEBUG_otherVertices.Count; i += 3)
                        {
                            Debug.DrawLine(DEBUG_otherVertices[i], DEBUG_otherVertices[i + 1], Color.yellow);
                            Debug.DrawLine(DEBUG_otherVertices[i + 1], DEBUG_otherVertices[i + 2], Color.yellow);
                            Debug.DrawLine(DEBUG_otherVertices[i + 2], DEBUG_otherVertices[i], Color.yellow);
                        }
                    }
                    
                    // Casting toward the chosen point on groundMask gives the surface point and
                    // normal, so the pull points straight into the surface along the negated
                    // normal rather than toward closestPoint itself.
                    RaycastHit hit;
                    Physics.Raycast(body.transform.position, 
                        closestPoint - body.transform.position, out hit, 
                        player.chunkFinderRadius, player.groundMask);

                    // Every entry matching magneticLayer adds its own pull, so duplicate layer
                    // entries add up.
                    foreach (var layerInfo in player.magneticLayers)
                    {
                        if (layerInfo.layer == magneticLayer)
                        {
                            totalForce += CumulateGravitationalMass(body, hit.point, -hit.normal, layerInfo.gravity.strength,
                                layerInfo.gravity.curve);
                        }
                    }
                }
            }
        
            // Only colliders on deconstructionMask whose parent has a SplineBuilding with an
            // unpaused itemSpline are considered; the nearest one that the body stands on wins.
            if (player.beltAttraction)
            {
                shortestDistance = Mathf.Infinity;
                closestPoint = Vector3.negativeInfinity;
                closestDir = Vector3.zero;
                foreach (var hitCollider in Physics.OverlapSphere(body.transform.position, player.chunkFinderRadius,
                    player.deconstructionMask))
                {
                    if (hitCollider.GetComponentInParent<SplineBuilding>())
                    {
                        if (!hitCollider.GetComponentInParent<SplineBuilding>().itemSpline.paused)
                        {
                            var spline = hitCollider.GetComponentInParent<SplineBuilding>().itemSpline.splineCurve;
                            // The nearest spline parameter is found in the spline's local space,
                            // then turned back into a world position.
                            float nearestTF = spline.GetNearestPointTF(spline.ToLocalPosition(body.transform.position));
                            Vector3 closestPointOnSpline = spline.Interpolate(nearestTF, Space.World);
                            float shortestDistanceToSpline = Vector3.Distance(body.transform.position, closestPointOnSpline);

                            // Casts along the spline's up direction from that point. The belt
                            // counts only if some hit collider is the body or one of its
                            // descendants, meaning the body is above the belt.
                            RaycastHit[] results =
                                Physics.RaycastAll(closestPointOnSpline, spline.GetOrientationUpFast(nearestTF, Space.World).normalized, Mathf.Infinity,
                                    GlobalVariables.Instance.everythingMask);
                            if (results.Length != 0 && shortestDistanceToSpline < shortestDistance)
                            {
                                if (results.Any(bodyHit =>
                                        bodyHit.collider.GetComponentsInParent<Transform>().Any(transform => transform == body)))
                                {
                                    shortestDistance = shortestDistanceToSpline;
                                    closestPoint = closestPointOnSpline;
                                    closestDir = spline.GetOrientationUpFast(nearestTF, Space.World).normalized;
                                }
                            }
                        }
                    }
                }

                // If no belt qualified, shortestDistance is still infinity and passes this test,
                // but closestDir is zero, so the added force is zero.
                if (shortestDistance > 0)
                {
                    if (DEBUG_ShowGravity)
                    {
                        DEBUG_CrossDrawer.Instance.DEBUG_DrawVariablePointCross(closestPoint, Color.green, false, 0.1f, 0.1f, 10f);
                        Debug.DrawLine(body.transform.position, closestPoint, Color.green);
                        Debug.DrawLine(closestPoint, closestPoint + closestDir, Color.green, 10f);
                    }
                
                    totalForce += CumulateGravitationalMass(body, closestPoint, -closestDir, player.beltWalkingGravity.strength, player.beltWalkingGravity.curve);
                }
            }
        }
        
        //Return results
        if (totalForce.magnitude > cutoff)
        {
            parentMass = highestMass;
        }
        else
        {
            parentMass = null;
        }

        return totalForce;
    }

    /// <summary>
    /// Updates the shared closest point and distance. It returns the collider's layer when it gives
    /// the closest point so far, and Int32.MinValue otherwise.
    /// </summary>
    private int UpdateClosestPointFromCollider(Collider passCollider, Transform body, PlayerManager player)
    {
        bool succeeded = false;
        // The type is compared exactly, so sphere, capsule and any other collider types never
        // update the search.
        if (passCollider.GetType() == typeof(MeshCollider))
        {
            MeshCollider collider = (MeshCollider)passCollider;
            
            if (collider.convex)
            {
                float closestPointDistance = Vector3.Distance(body.transform.position, collider.ClosestPoint(body.transform.position));
                if (closestPointDistance < shortestDistance)
                {
                    shortestDistance = closestPointDistance;
                    // ClosestPoint already returns a world position.
                    closestPoint = collider.ClosestPoint(body.transform.position);
                    succeeded = true;
                }
            }
            else
            {
                
                // Concave mesh: first find the nearest vertex. Vertices are placed in world space
                // by adding only the collider's position, so its rotation and scale are not
                // applied.
                float shortestMeshVertexDistance = Mathf.Infinity;
                Vector3 shortestMeshVertexPosition = Vector3.negativeInfinity;
                
                foreach (var vertex in collider.sharedMesh.vertices)
                {
                    float distance = Vector3.Distance(body.transform.position, vertex + collider.transform.position);
                    if (distance < shortestMeshVertexDistance)
                    {
                        shortestMeshVertexDistance = distance;
                        shortestMeshVertexPosition = vertex + collider.transform.position;
                    }
                }

                // The triangle refinement runs only when this mesh's nearest vertex beats the best
                // distance found so far.
                if (shortestMeshVertexDistance < shortestDistance)
                {
                    float shortestPairDistance = Mathf.Infinity;
                    DEBUG_otherVertices = new List<Vector3>();
                    //returns the index of all the vertices that have the same position.  We need to do them one by one  because we have 3 / 6 vertices per position.  We don't want to believe one position is finite when really it is skin deep.
                    foreach (var vertexIndex in FindAllIndices(shortestMeshVertexPosition - collider.transform.position, collider.sharedMesh.vertices.ToList()))
                    {
                        //returns the 2 other pair vertices
                        List<Vector3> vertexPair = FindOtherVerticesInTriangle(vertexIndex, collider.sharedMesh.vertices.ToList(), collider.sharedMesh.triangles.ToList());
                        
                        // For each copy of the vertex, the closer of its two triangle partners is
                        // kept; on a tie the second partner wins.
                        float vertexPairDistance1 = Vector3.Distance(body.transform.position, vertexPair[0] + collider.transform.position);
                        float vertexPairDistance2 = Vector3.Distance(body.transform.position, vertexPair[1] + collider.transform.position);

                        DEBUG_otherVertices.Add(shortestMeshVertexPosition);
                        DEBUG_otherVertices.Add(vertexPair[0] + collider.transform.position);
                        DEBUG_otherVertices.Add(vertexPair[1] + collider.transform.position);

                        //pick the closer one of the two, and then see if it's closer to the best point of the other vertices in the mesh
                        float finalDistance = vertexPairDistance1;
                        Vector3 finalPosition = vertexPair[0] + collider.transform.position;
                        if (vertexPairDistance2 <= vertexPairDistance1)
                        {
                            finalDistance = vertexPairDistance2;
                            finalPosition = vertexPair[1] + collider.transform.position;
                        }

                        if (finalDistance < shortestPairDistance)
                        {
                            shortestPairDistance = finalDistance;
                            
                            // The stored distance is the nearest vertex's distance, not the
                            // distance to the blended point. With triangleLerp 0.5, a vertex at
                            // (0,0,0) and a partner midpoint at (2,0,0) give closestPoint (1,0,0).
                            shortestDistance = shortestMeshVertexDistance;
                            
                            //Finally, if our second point we found is closer, we use it as the real target
                            closestPoint = Vector3.Lerp(shortestMeshVertexPosition,
                                Vector3.Lerp(vertexPair[0] + collider.transform.position,
                                    vertexPair[1] + collider.transform.position,
                                    0.5f), player.triangleLerp);

                            succeeded = true;
                        }
                    }
                }
            }
        }
        else if (passCollider.GetType() == typeof(BoxCollider))
        {
            // A box uses ClosestPoint directly, the same as the convex mesh case.
            BoxCollider collider = (BoxCollider)passCollider;
            float closestPointDistance = Vector3.Distance(body.transform.position, collider.ClosestPoint(body.transform.position));
            if (closestPointDistance < shortestDistance)
            {
                shortestDistance = closestPointDistance;
                closestPoint = collider.ClosestPoint(body.transform.position);
                succeeded = true;
            }
        }

        if (succeeded)
        {
            return passCollider.gameObject.layer;
        }
        return Int32.MinValue;
    }

    /// <summary>
    /// Returns every index whose vector equals searchVector. Unity's Vector3 == allows a tiny
    /// tolerance, so near-identical duplicates at a seam also match; no match gives an empty list.
    /// </summary>
    public List<int> FindAllIndices(Vector3 searchVector, List<Vector3> searchingList)
    {
        List<int> returnList = new List<int>();
        for (int i = 0; i < searchingList.Count; i++) {
                if (searchingList[i] == searchVector)
                {
                    returnList.Add(i);
                }
            }
        return returnList;
    }

    /// <summary>
    /// Treats index as a position in the triangles array: its triangle starts at index minus
    /// index%3, and the other two entries of that group of three are read as vertex indices. For
    /// example, index 4 reads triangles[3] and triangles[5].
    /// </summary>
    public List<Vector3> FindOtherVerticesInTriangle(int index, List<Vector3> vertices, List<int> triangles)
    {
        List<Vector3> returnList = new List<Vector3>();
        if (index % 3 == 0)
        {
            returnList.Add(vertices[triangles[index + 1]]); 
            returnList.Add(vertices[triangles[index + 2]]);
        }
        if (index % 3 == 1)
        {
            returnList.Add(vertices[triangles[index - 1]]);
            returnList.Add(vertices[triangles[index + 1]]);
        }
        if (index % 3 == 2)
        {
            returnList.Add(vertices[triangles[index - 2]]);
            returnList.Add(vertices[triangles[index - 1]]);
        }

        return returnList;
    }
    
    /// <summary>
    /// Gives the pull at a distance in three ranges. Example: mass 10, curve 2, no radialLimit: at
    /// distance 4 the result is 10/16 = 0.625 times the direction. With radialLimit 8, any distance
    /// from 1 up to 4 gives that same 0.625. The direction is not normalized here, so its length
    /// scales the result.
    /// </summary>
    private Vector3 CumulateGravitationalMass(Transform body, Vector3 centerOfMass, Vector3 gravitationalDirection,
        float mass, float curve, float radialLimit = 0f)
    {
        float distance = Vector3.Distance(body.position, centerOfMass);
        Vector3 totalForce = new Vector3();
        // Within one unit the full strength applies, so the force never grows from dividing by a
        // distance smaller than 1.
        if (distance <= 1.0f)
        {
            totalForce = gravitationalDirection * mass;
        }
        else if (distance < radialLimit / 2)
        {
            totalForce = gravitationalDirection * (mass / Mathf.Pow(radialLimit / 2, curve));
        }
        else
        {
            totalForce = gravitationalDirection * (mass / Mathf.Pow(distance, curve));
        }

        return totalForce;
    }
}
