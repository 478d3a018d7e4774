/*
 * Gathers every Cookie below this object when Start runs, or when UpdateCookieList is called
 * again, and refreshes each one's collider list. While this object is selected in the editor with
 * DEBUG_drawCookieMesh on, it draws sphere, box and mesh colliders as gizmos: red for cookies with
 * createsTerrain set and cyan otherwise. Capsules only log a warning.
 */
using System.Collections.Generic;
using UnityEngine;

public class CookieCutterManager : MonoBehaviour
{
	[SerializeField]
	bool DEBUG_drawCookieMesh = false;

	[SerializeField]
	bool DEBUG_drawPerlinMap = false;

	[SerializeField]
	bool roundPerlin = false;

	Texture2D textureXY;
	Texture2D textureYZ;
	Texture2D textureZX;

	[HideInInspector]
	public List<Cookie> cookies = new List<Cookie>();

    // Start is called before the first frame update
    public void Start()
    {
		UpdateCookieList();
	}

	/// <summary>
	/// A new list replaces the old one, so removed cookies drop out. GetComponentsInChildren also
	/// returns a Cookie on this object itself.
	/// </summary>
	public void UpdateCookieList() {
		cookies = new List<Cookie>();
		cookies.AddRange(GetComponentsInChildren<Cookie>());

		foreach (Cookie cookie in cookies) {
			cookie.UpdateCookie();
		}
	}

	private void OnDrawGizmosSelected() {
		if (DEBUG_drawCookieMesh) {
			foreach (Cookie cookie in cookies) {
				if (cookie.createsTerrain) {
					Gizmos.color = Color.red;
				} else {
					Gizmos.color = Color.cyan;
				}
				foreach (Collider collider in cookie.cookieColliders) {
					// Type checks are exact, so a subclass of these collider types is not drawn.
					if (collider.GetType() == typeof(SphereCollider)) {
						Gizmos.DrawSphere(Vector3.Scale(((SphereCollider)collider).center, cookie.transform.localScale) + cookie.transform.position, ((SphereCollider)collider).radius * (cookie.transform.lossyScale.x + cookie.transform.lossyScale.y + cookie.transform.lossyScale.z) / 3);
					}
					if (collider.GetType() == typeof(BoxCollider)) {
						Gizmos.DrawCube(Vector3.Scale(((BoxCollider)collider).center, cookie.transform.localScale) + cookie.transform.position, Vector3.Scale(((BoxCollider)collider).size, cookie.transform.lossyScale));
					}
					if (collider.GetType() == typeof(CapsuleCollider)) {
						Debug.LogWarning("Solidification does not support drawing capsules, because 10/01 Lanvivia can't be bothered right now.");
					}
					if (collider.GetType() == typeof(MeshCollider)) {
						Gizmos.DrawMesh(((MeshCollider)collider).sharedMesh);
					}
				}
			}
		}
	}
}
