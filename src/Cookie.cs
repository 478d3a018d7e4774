/*
 * Holds a set of colliders. UpdateCookie refills cookieColliders with every Collider on this
 * GameObject and drops the previous list.
 */
using System.Collections.Generic;
using UnityEngine;

public class Cookie : MonoBehaviour
{
	[SerializeField]
	public bool createsTerrain;

	[SerializeField]
	public int defaultMineralIndex;

	[HideInInspector]
	public List<Collider> cookieColliders = new List<Collider>();

	public void UpdateCookie() {
		cookieColliders = new List<Collider>();
		cookieColliders.AddRange(GetComponents<Collider>());
	}
}
