/*
 * Pins the chosen parts of the object's transform to values captured in Awake, and captured again
 * on each enable when ResetOnEnable is set. Update writes them back every frame, in local or world
 * space as LockLocalTransform picks.
 */
using UnityEngine;

public class LockTransform:MonoBehaviour
{
	public bool LockLocalTransform = false;
	public bool LockPosition = false;
	public bool LockRotation = false;
	public bool LockScale = false;

	public bool ResetOnEnable = false;

	private Vector3 lockedPos = Vector3.zero;
	private Quaternion lockedRot = Quaternion.identity;
	private Vector3 lockedScale = Vector3.one;

	private void Awake()
	{
		reset();
	}

	private void OnEnable()
	{
		if(ResetOnEnable)
			reset();
	}

	private void reset()
	{
		lockedPos = LockLocalTransform ? transform.localPosition : transform.position;
		lockedRot = LockLocalTransform ? transform.localRotation : transform.rotation;
		// Scale is always captured and restored as localScale, because Unity's world scale is
		// read-only, so LockLocalTransform has no effect on it.
		lockedScale = transform.localScale;
	}

	private void Update()
	{
		if(LockPosition)
		{
			if(LockLocalTransform)
				transform.localPosition = lockedPos;
			else
				transform.position = lockedPos;
		}

		if(LockRotation)
		{
			if(LockLocalTransform)
				transform.localRotation = lockedRot;
			else
				transform.rotation = lockedRot;
		}

		if(LockScale)
		{
			transform.localScale = lockedScale;
		}
	}
}
