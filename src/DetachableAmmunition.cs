/*
 * Spawns a loose copy of each listed ammunition object, which falls and is pushed away. Each
 * copy's skinned meshes switch to a dissolve material and it gets a Dissolver added. The listed
 * objects themselves are left in place.
 */
using System.Collections.Generic;
using UnityEngine;

public class DetachableAmmunition : MonoBehaviour
{
    [SerializeField] private List<GameObject> releasingAmmunition = new List<GameObject>();
    [SerializeField] private Vector3 ejectForce;
    [SerializeField] private float dissolveDelay;
    [SerializeField] private float dissolveDuration;

    public void DetachAmmo()
    {
        foreach (GameObject ammo in releasingAmmunition)
        {
            GameObject newObj = Instantiate(ammo);
            // The copy and every child move to the real-world item layer.
            newObj.layer = GlobalVariables.Instance.layer_RealWorldItem;
            foreach (Transform child in newObj.transform.GetComponentsInChildren<Transform>())
            {
                child.gameObject.layer = GlobalVariables.Instance.layer_RealWorldItem;
            }
            // Copies the source's world scale, position and rotation so the detached copy matches
            // what was on screen.
            newObj.transform.localScale = ammo.transform.lossyScale;
            newObj.transform.SetParent(null);
            newObj.transform.position = ammo.transform.position;
            newObj.transform.rotation = ammo.transform.rotation;
            // Both physics flags are cleared before the push, which is applied along the copy's
            // own axes.
            newObj.GetComponent<Rigidbody>().isKinematic = false;
            newObj.GetComponent<InanimateGravity>().kinematic = false;
            newObj.GetComponent<Rigidbody>().AddRelativeForce(ejectForce);

            SkinnedMeshRenderer[] meshes = newObj.GetComponentsInChildren<SkinnedMeshRenderer>();
            foreach (SkinnedMeshRenderer mesh in meshes)
            {
                // Each material slot gets its own dissolve instance carrying over colour, metallic
                // and smoothness. Only SkinnedMeshRenderer materials are swapped.
                Material[] dissolveMaterials = new Material[mesh.materials.Length];
                for (int i = 0; i < mesh.materials.Length; i++)
                {
                    dissolveMaterials[i] = Instantiate(GlobalVariables.Instance.dissolveMaterial);
                    dissolveMaterials[i].SetColor("MainColour", mesh.materials[i].color);
                    dissolveMaterials[i].SetColor("EdgeColour", mesh.materials[i].color);
                    dissolveMaterials[i].SetFloat("Metallic", mesh.materials[i].GetFloat("_Metallic"));
                    dissolveMaterials[i].SetFloat("Smooth", mesh.materials[i].GetFloat("_Smoothness"));
                }
                mesh.materials = dissolveMaterials;
            }

            newObj.AddComponent<Dissolver>();
        }
    }
}
