/*
 * Counts DestroyDelaySecs down each frame, destroying the GameObject at zero.
 */
using UnityEngine;

public class SelfDestruct : MonoBehaviour {

	public float DestroyDelaySecs;

	void Update () {
		DestroyDelaySecs -= Time.deltaTime;
		if (DestroyDelaySecs <= 0f) {
			Destroy (gameObject);
		}
	}
}
