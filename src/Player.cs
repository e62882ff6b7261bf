/*
 * Drives the ragdoll snowboarder. Callers set crouch, tilt and downward force, and FixedUpdate
 * turns these into forces on the main body, then clears the tilt and force it used. Update builds
 * jump power while the player crouches on the ground, moves the torso joint, and drives particles
 * and sounds; trigger enter and exit set the grounded state. SetCrash only goes one way: it
 * destroys the main body, the animator and each part's joint so the parts fall freely. Gestures
 * run as a single coroutine that plays a state, returns to Idle, disables the animator and puts
 * the ragdoll bodies to sleep.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

public class Player:MonoBehaviour
{
	/// <summary>
	/// Crouching on the ground fills power from 0 to 1 in 0.5 s, and letting go drains it back to 0
	/// in 0.2 s.
	/// </summary>
	private const float PowerFillSecs = 0.5f;
	private const float PowerReleaseSecs = 0.2f;

	private const float ForceStrengthDown = 400;
	private const float ForceStrengthSpeedBoost = 50;
	private const float ForceStrengthUp = 5;
	private const float ForceStrengthDownAerial = 500;

	private const float TiltMoveMultiplier = 10;
	private const float TiltForceMultiplier = 2500;

	private const float MaxLandingAngle = 70;
	private const float MinSpeedToCrash = 0;

	private const float PositionTrackIntervalSecs = 0.2f;

	private const float FullVolumeSpeed = 60f;

	private const float MinVelocity = 10f;

	public GameObject RagdollRoot;
	public Rigidbody2D MainRigidBody;
	public AnchoredJoint2D TorsoLegJoint;
	public GameObject ImpactParticlesPrefab;
	public float RandomGestureInterval = 0;

	public bool IsGhost = false;
	public float SpeedLimit = 0;

	/// <summary>
	/// grounded is set only by the trigger callbacks, and crashed only ever changes from false to
	/// true, in SetCrash.
	/// </summary>
	private bool crouching = false, grounded = false, crashed = false;
	private float power = 0;
	/// <summary>
	/// Tilt and downward force add up over every call made between physics steps; FixedUpdate uses
	/// them and then sets them back to zero.
	/// </summary>
	private float frameTilt = 0;
	private float downForce = 0;
	private float timeUntilSavePosition = 0;

	private readonly List<Vector3> trackedPositions = new List<Vector3>();
	/// <summary>
	/// Limits impact particles to one burst per ground contact; leaving the trigger arms the next
	/// burst.
	/// </summary>
	private bool canImpact = true;

	/// <summary>
	/// The joint's rest anchor, so that Update can lower it from a fixed base instead of from its
	/// own earlier offset.
	/// </summary>
	private Vector2 torsoJointAnchor;

	private Dictionary<string,AnimationClip> allClips = new Dictionary<string, AnimationClip>();
	/// <summary>
	/// Clips whose names contain "Idle", the pool that random gestures are drawn from.
	/// </summary>
	private Dictionary<string,AnimationClip> idleClips = new Dictionary<string, AnimationClip>();

	private AudioSource loopingSnowboard,landingOnSnow,jumpingOffSnow,loopingWind;
	private bool wasGrounded = false;
	private ParticleSystem pSys, trickPSys;

	private float nextRandomAnimTime = 0;
	private Coroutine curAnimRoutine = null;

	private SaveData saveData;

	public float Power {
		get {
			return power;
		}
	}

	public bool IsGrounded {
		get { return grounded; }
	}

	public bool IsCrashed {
		get { return crashed; }
	}

	public bool IsCrouching {
		get { return crouching; }
	}

	public int AnimationCount {
		get { return allClips.Count; }
	}

	public void GetAllClipNames(List<string> clipNames)
	{
		clipNames.AddRange(allClips.Keys);
	}

	public void GetAllClipNames(ref string[] clipNames)
	{
		// The caller's array is reused only when its length matches the clip count; otherwise a
		// new one is assigned, which is why it is passed by ref.
		if(clipNames == null || clipNames.Length != allClips.Count)
			clipNames = new string[allClips.Count];

		int index = 0;
		foreach(string key in allClips.Keys)
		{
			clipNames[index++] = key;
		}
	}

	public AnimationClip GetAnimByName(string animClipName)
	{
		AnimationClip clip = null;
		allClips.TryGetValue(animClipName, out clip);

		if(clip == null)
		{
			Debug.LogWarning("AnimationClip was not found. name=" + animClipName);
		}

		return clip;
	}

	public void SetCrash()
	{
		SetCrash(false);
	}

	public void SetCrash(bool explode)
	{
		// Later calls do nothing, so the components are destroyed only once.
		if(crashed)
			return;

		Debug.Log("CRASH!");

		crashed = true;

		EnableColliders();

		// The root position is read before the main body is destroyed; with explode set, each part
		// is pushed away from it with force 10 and a random torque of 0 to 5.
		Vector2 rootPos = MainRigidBody.position;

		Destroy(MainRigidBody);
		Destroy(GetComponent<Animator>());

		foreach(Transform part in RagdollRoot.transform)
		{
			// Inactive parts are skipped.
			if(!part.gameObject.activeSelf)
				continue;

			AnchoredJoint2D joint = part.GetComponent<AnchoredJoint2D>();
			Destroy(joint);

			Rigidbody2D body = part.GetComponent<Rigidbody2D>();
			body.drag = 0.1f;

			if(explode)
			{
				body.AddForce((body.position - rootPos).normalized*10);
				body.AddTorque(Random.value*5);
			}
		}
	}

	public void SetCrouch(bool isCrouching)
	{
		crouching = isCrouching;
	}

	public void SetTilt(float tiltAmount)
	{
		frameTilt += tiltAmount;
	}

	public void SetDownwardForce(float forceAmount)
	{
		downForce += forceAmount;
	}

	public void EnableColliders()
	{
		foreach(Transform part in RagdollRoot.transform)
		{
			Collider2D col = part.GetComponent<Collider2D>();
			if(col != null)
				col.enabled = true;
		}
	}

	public void MoveCollidersAbove(float yPos)
	{
		// Lifts every part whose collider bottom is below yPos + 2.5 by the shortfall; with yPos 0
		// and a bottom at 1.0, dist is -1.5 and the part rises by 1.5. Parts without a collider
		// get dist 0 and stay put.
		float minHeight = yPos + 2.5f;
		foreach(Transform part in RagdollRoot.transform)
		{
			Collider2D col = part.GetComponent<Collider2D>();
			float dist = col != null ? col.bounds.min.y - minHeight : 0;
			if(dist < 0)
			{
				part.position -= Vector3.up*dist;
			}
		}
	}

	public void DestroyCollidersBelow(float yPos)
	{
		foreach(Transform part in RagdollRoot.transform)
		{
			Collider2D col = part.GetComponent<Collider2D>();
			// Parts without a collider get dist 0 and are never destroyed.
			float dist = col != null ? col.bounds.min.y - yPos : 0;
			if(dist < 0)
				Destroy(part.gameObject);
		}
	}

	public float GetMaxX()
	{
		// Starts far below any real position so that the first part replaces it; with no parts,
		// -100000 is returned.
		float maxX = -100000f;
		foreach(Transform part in RagdollRoot.transform)
		{
			if(part.transform.position.x > maxX)
				maxX = part.transform.position.x;
		}
		return maxX;
	}

	public void GetTrackedPositions(List<Vector2> positions)
	{
		for(int i=0;i<trackedPositions.Count;i++)
			positions.Add(trackedPositions[i]);
	}

	public void GetTrackedPositions(List<Vector3> positions)
	{
		positions.AddRange(trackedPositions);
	}

	public void SetGesture(string animStateName,float duration=0, int particleSystemStrength=0)
	{
		Debug.Log("Set Gesture:  " + animStateName + " for " + duration + " secs");

		if(curAnimRoutine != null)
		{
			StopCoroutine(curAnimRoutine);
		}

		// With no duration given, the clip's length is used; an empty name with no duration gives
		// a zero-length run that only falls back to Idle.
		if(duration <= 0 && !string.IsNullOrEmpty(animStateName))
		{
			AnimationClip clip = GetAnimByName(animStateName);
			duration = clip.length;
		}

		curAnimRoutine = StartCoroutine(runAnimation(animStateName, duration));

		if(particleSystemStrength > 0)
		{
			// Strengths 1 to 10 map to 0 to 1. For example, 4 gives 3/9 ≈ 0.33, a saturation of
			// 0.25+0.75*0.11 ≈ 0.33 and an emission rate of Lerp(200,500,0.33) ≈ 300.
			float strength = Mathf.Clamp01((particleSystemStrength-1)/9f);
			trickPSys.startColor = Color.HSVToRGB(Random.value, 0.25f+0.75f*strength*strength, 0.94f);
			var emission = trickPSys.emission;
			emission.rate = new ParticleSystem.MinMaxCurve(Mathf.Lerp(200,500,strength));
			trickPSys.Play();
		}
	}

	// Use this for initialization
	private void Awake()
	{
		initAnims();

		// Captured before Update applies any power offset.
		torsoJointAnchor = TorsoLegJoint.connectedAnchor;

		AudioSource[] sources = GetComponentsInChildren<AudioSource>();
		foreach(AudioSource src in sources)
		{
			// Sources are matched by lower-cased object name, and unmatched ones are ignored;
			// loopingsnow and loopingwind must be present, because updateSoundEffects uses them
			// without null checks.
			string lowerName = src.name.ToLowerInvariant();
			if(lowerName == "loopingsnow")
			{
				loopingSnowboard = src;
			}
			else if(lowerName == "snowjumping")
			{
				jumpingOffSnow = src;

			}
			else if(lowerName == "snowlanding")
			{
				landingOnSnow = src;

			}
			else if(lowerName == "loopingwind")
			{
				loopingWind = src;
			}
		}

		ParticleSystem[] psList = GetComponentsInChildren<ParticleSystem>();
		for(int i=0;i<psList.Length;i++)
		{
			// A name containing both "snow" and "trick" goes to pSys, and a later match replaces
			// an earlier one.
			if(psList[i].gameObject.name.ToLowerInvariant().Contains("snow"))
			{
				pSys = psList[i];
			}
			else if(psList[i].gameObject.name.ToLowerInvariant().Contains("trick"))
			{
				trickPSys = psList[i];
			}
		}

		Renderer[] renderers = RagdollRoot.GetComponentsInChildren<Renderer>(true);

		foreach(Renderer rend in renderers)
		{
			// Ghost renderers get 0.4 alpha; a renderer whose grandparent is named "head" draws at
			// sorting order 0 and the rest at 10, so each renderer needs two parent levels.
			if (IsGhost)
			{
			    Color tempColor = rend.material.color; 
			    tempColor.a = 0.4f; 
			    rend.material.color = tempColor; 
			    if(rend.transform.parent.parent.name == "head")
			    {
			    	rend.sortingOrder = 0;
			    }
			    else
				{
					rend.sortingOrder = 10;
				}
			}		
		}

		// A scene with no SaveData object stops Awake with an exception.
		if ((saveData = FindObjectOfType<SaveData>()) == null)
			throw new UnityException("No SaveData object found!");

		SkinManager skinManager = GetComponent<SkinManager>();
		if (skinManager != null)
		{
			int skinIndex = 0;
			if(saveData != null && saveData["skinIndex"] != null)
			{
				// The skin index is stored as a string and parsed here; text that is not a number
				// makes int.Parse throw.
				skinIndex = int.Parse(saveData["skinIndex"]);
			}
			else
			{
				Debug.Log("saveData or skinIndex came back as null");
			}
			skinManager.SetSkinIndex(skinIndex);
		}

	}

	private void initAnims()
	{
		Animator anim = GetComponent<Animator>();
		if(anim == null)
			throw new UnityException("No Animator component found on player!");

		AnimationClip[] clips = anim.runtimeAnimatorController.animationClips;
		for(int i=0;i<clips.Length;i++)
		{
			// Dictionary.Add throws on a name it already holds, so a clip that appears twice in
			// the controller stops initialization.
			allClips.Add(clips[i].name, clips[i]);

			if(clips[i].name.Contains("Idle"))
				idleClips.Add(clips[i].name, clips[i]);
		}
	}

	// Update is called once per frame
	private void Update()
	{
		if(crouching && grounded)
		{
			// At 60 fps each crouched frame adds 1/30, so power reaches 1 after 30 frames; in the
			// air it drops straight to 0.
			power += Time.deltaTime/PowerFillSecs;
		}
		else if(grounded)
		{
			power -= Time.deltaTime/PowerReleaseSecs;
		}
		else
		{
			power = 0;
		}
		power = Mathf.Clamp01(power);

		if(!crashed)
			TorsoLegJoint.connectedAnchor = torsoJointAnchor + (Vector2.down*(power/2));

		timeUntilSavePosition -= Time.deltaTime;

		nextRandomAnimTime -= Time.deltaTime;
		if(RandomGestureInterval > 0 && nextRandomAnimTime < 0)
		{
			string[] clipNames = idleClips.Keys.ToArray();
			if(clipNames.Length > 0)
			{
				int index = Random.Range(0, clipNames.Length);
				string clipName = clipNames[index];
				SetGesture(clipName);

				// The next gesture waits between 0.5 and 1.5 times the interval; with an interval
				// of 4 that is 2 to 6 seconds.
				nextRandomAnimTime = RandomGestureInterval * (0.5f + Random.value);
			}
		}

		if(pSys != null)
		{
			// Snow spray runs only while grounded, not crashed, and moving faster than 1 unit per
			// second.
			if(IsGrounded && !IsCrashed && MainRigidBody.velocity.sqrMagnitude > 1)
			{
				pSys.Play();
			}
			else
			{
				pSys.Stop();				
			}
		}

		updateSoundEffects();
	}

	private System.Collections.IEnumerator runAnimation(string animName, float animationTime)
	{
		// The animator may already have been destroyed by SetCrash.
		Animator anim = GetComponent<Animator>();
		if(anim == null)
			yield break;

		bool isAnim = !string.IsNullOrEmpty(animName);

		if(isAnim)
		{
			anim.enabled = true;
			anim.Play(animName);
		}

		// Counts the duration down frame by frame and stops early on a crash, then falls back to
		// Idle.
		while(isAnim && animationTime > 0 && !crashed)
		{
			yield return null;
			animationTime -= Time.deltaTime;
		}

		animationTime = 0;
		if(anim != null)
			anim.Play("Idle");
		yield return new WaitForSeconds(0.1f);
		if(anim != null)
			anim.enabled = false;

		Rigidbody2D[] ragdollBodies = RagdollRoot.GetComponentsInChildren<Rigidbody2D>();
		// Once crashed, bodies are not put to sleep, so the crash physics keep running.
		for(int i=0;i<ragdollBodies.Length && !crashed;i++)
			ragdollBodies[i].Sleep();
	}

	private void updateSoundEffects()
	{
		if(IsGrounded && !IsCrashed)
		{
			// Volume follows squared speed; at 30 units per second it is 900/3600 = 0.25, and it
			// reaches full at 60.
			loopingSnowboard.volume = Mathf.Clamp01(MainRigidBody.velocity.sqrMagnitude/(FullVolumeSpeed*FullVolumeSpeed));
		}
		else
		{
			loopingSnowboard.volume = 0;
		}

		// Comparing with the last frame's state plays the landing sound once on touchdown and the
		// jump sound once on leaving the ground.
		if(!wasGrounded && IsGrounded && landingOnSnow != null)
		{
			landingOnSnow.Play();
		}
		else if(wasGrounded && !IsGrounded && jumpingOffSnow != null)
		{
			jumpingOffSnow.Play();
		}


		if(IsGrounded || IsCrashed)
		{
			// On the ground or after a crash, wind volume loses 5% per frame down to a floor of
			// 0.15; in the air it rises by 0.2 per second.
			loopingWind.volume = Mathf.Max(0.15f, loopingWind.volume*0.95f);
		}
		else
		{
			loopingWind.volume += (0.2f*Time.deltaTime);
		}

		wasGrounded = IsGrounded;
	}

	private void FixedUpdate()
	{
		if(crashed)
			return;

		// Crouching on the ground presses the body down; after release, while power remains, a
		// small lift plus a boost along the current velocity is applied.
		if(crouching && grounded)
		{
			MainRigidBody.AddForce(Vector2.down*ForceStrengthDown);
		}
		else if(power > 0 && grounded)
		{
			MainRigidBody.AddForce(Vector2.up*ForceStrengthUp);
			MainRigidBody.AddForce(MainRigidBody.velocity.normalized*ForceStrengthSpeedBoost);
		}

		if(frameTilt != 0)
		{
			MainRigidBody.AddTorque(frameTilt*TiltForceMultiplier);
			frameTilt = 0;
		}

		if(downForce > 0 && !grounded)
		{
			MainRigidBody.AddForce(downForce*ForceStrengthDownAerial*Vector2.down);
		}
		// Cleared every step, so force gathered while grounded is not carried into the air.
		downForce = 0;

		if(timeUntilSavePosition <= 0)
		{
			// Adding the interval, instead of resetting the timer, keeps samples spaced 0.2 s
			// apart on average even though Update counts the timer down; z stores the body's
			// rotation in degrees.
			timeUntilSavePosition += PositionTrackIntervalSecs;
			trackedPositions.Add((Vector3)MainRigidBody.position + Vector3.forward*MainRigidBody.rotation);
		}

		// Kinematic bodies skip the speed rules below.
		if(MainRigidBody.isKinematic)
			return;

		//Enforce a minimum speed
		Vector2 rbVelocity = MainRigidBody.velocity;
		// For example, a velocity of (0.5, -3) has x raised to 1, giving (1, -3), which normalized
		// and scaled to 10 becomes about (3.16, -9.49).
		if(rbVelocity.x < 1 || rbVelocity.sqrMagnitude < MinVelocity*MinVelocity)
		{
			if(rbVelocity.x <= 1)
				rbVelocity.x = 1;
			rbVelocity = rbVelocity.normalized*MinVelocity;
			MainRigidBody.velocity = rbVelocity;
		}
		else if(SpeedLimit > 0 && rbVelocity.sqrMagnitude > (SpeedLimit*SpeedLimit))
		{
			rbVelocity = rbVelocity.normalized * SpeedLimit;
			MainRigidBody.velocity = rbVelocity;
		}
	}

	private void OnTriggerEnter2D(Collider2D other)
	{
		// Any trigger contact counts as ground.
		grounded = true;
	}

	private void OnTriggerExit2D(Collider2D other)
	{
		grounded = false;
		canImpact = true;
	}

	private void OnCollisionEnter2D(Collision2D coll)
	{
		if(crashed)
			return;

		Vector2 pointSum = Vector2.zero;
		Vector2 normalSum = Vector2.zero;
		for(int i=0;i<coll.contacts.Length;i++)
		{
			normalSum += coll.contacts[i].normal;
			pointSum += coll.contacts[i].point;
		}
		// Averages the contact normals and points over all contacts.
		normalSum *= (1f/coll.contacts.Length);
		pointSum *= (1f/coll.contacts.Length);

		bool landingIsSafe = true;

		if(!landingIsSafe)
		{
			SetCrash();
		}
		else
		{
			// Every collision while not crashed stops the body's spin.
			MainRigidBody.angularVelocity = 0;
			if(ImpactParticlesPrefab != null && canImpact)
			{
				GameObject particles = Instantiate(ImpactParticlesPrefab);
				// Particles are placed one physics step back along the velocity from the average
				// contact point.
				particles.transform.position = pointSum - (MainRigidBody.velocity*Time.fixedDeltaTime);
				canImpact = false;
			}
		}
	}
}
