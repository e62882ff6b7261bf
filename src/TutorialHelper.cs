using UnityEngine;
using System.Collections;

/// <summary>
/// The tutorial's finger hint: moves the finger between its lifted pose and its pressed pose, which
/// lies PressedOffset away, with a short animation.
/// </summary>
public class TutorialHelper : MonoBehaviour
{
	public Transform Finger;
	public Vector3 PressedOffset = new Vector3(0f, -0.5f, 0f);
	public float AnimationTime = 0.15f;

	private Vector3 liftedPosition;
	private bool fingerDown;
	private Coroutine currentAnim;

	public bool IsAnimating()
	{
		return currentAnim != null;
	}

	/// <summary>
	/// Does nothing when the finger is already down, so it can be called every frame.
	/// </summary>
	public void TapFingerDown()
	{
		if (!fingerDown)
		{
			fingerDown = true;
			moveFinger(liftedPosition + PressedOffset);
		}
	}

	public void LiftFingerUp()
	{
		if (fingerDown)
		{
			fingerDown = false;
			moveFinger(liftedPosition);
		}
	}

	private void Awake()
	{
		liftedPosition = Finger.localPosition;
	}

	private void OnDisable()
	{
		// Coroutines stop with the object, so the finger is left at its target pose.
		currentAnim = null;
		Finger.localPosition = fingerDown ? liftedPosition + PressedOffset : liftedPosition;
	}

	private void moveFinger(Vector3 target)
	{
		if (currentAnim != null)
			StopCoroutine(currentAnim);
		currentAnim = null;
		if (gameObject.activeInHierarchy)
			currentAnim = StartCoroutine(animateFinger(target));
		else
			Finger.localPosition = target;
	}

	private IEnumerator animateFinger(Vector3 target)
	{
		Vector3 start = Finger.localPosition;
		for (float t = 0; t < AnimationTime; t += Time.deltaTime)
		{
			Finger.localPosition = Vector3.Lerp(start, target, t / AnimationTime);
			yield return null;
		}
		Finger.localPosition = target;
		currentAnim = null;
	}
}
