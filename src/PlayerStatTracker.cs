using System.Collections.Generic;
using System.Globalization;
using UnityEngine;
using MiniJSON;

public class PlayerStatTracker : MonoBehaviour
{
	/// <summary>
	/// Trick level climbs by one per chained jump and stops at this cap, so the multiplier never
	/// exceeds 10.
	/// </summary>
	private const int MAX_TRICK_LEVEL = 10;

	/// <summary>
	/// This must be set in the editor
	/// </summary>
	public Player PlayerToTrack;

	private readonly List<JumpStats> AllJumps = new List<JumpStats>();
	private readonly List<Vector3> PlayerPathTemp = new List<Vector3>();
	private readonly List<Rigidbody2D> PlayerBodyParts = new List<Rigidbody2D>();
	private bool isJumping;
	private Vector2 minPos;

	public float DownhillTime { get; private set; }

	public float MaxSpeed { get; private set; }

	public float CrashPos { get; private set; }

	public float CrashMax { get; private set; }

	// Gets how far the player traveled after the initial crash
	public float CrashDistance { get { return CrashMax - CrashPos; } }

	/// <summary>
	/// This will contain a reference to the object holding the 
	/// jump stats being recorded right now
	/// </summary>
	public JumpStats CurrentJumpStats { get { return AllJumps.Count == 0 ? null : AllJumps[AllJumps.Count - 1]; } }

	public void Reset()
	{
		AllJumps.Clear();
		DownhillTime = 0;
		CrashPos = 0;
		CrashMax = 0;
		MaxSpeed = 0;
		isJumping = false;
		// A large start value so the first non-crashed frame's Min() replaces it with the real
		// body position; zero would pin the origin wrongly for paths that stay positive.
		minPos = Vector2.one * 100000f;
	}

	/// <summary>
	/// Return the entire path as a list of the form "[x1,y1,x2,y2,...]"
	/// </summary>
	public string GetPathPointsList()
	{
		string coords = string.Empty;
		PlayerPathTemp.Clear();
		PlayerToTrack.GetTrackedPositions(PlayerPathTemp);

		if (PlayerPathTemp.Count == 0)
		{
			return "[]";
		}

		for (int i = 0; i < PlayerPathTemp.Count; i++)
		{
			coords += PlayerPathTemp[i].x.ToString(CultureInfo.InvariantCulture) + ",";
			coords += PlayerPathTemp[i].y.ToString(CultureInfo.InvariantCulture) + ",";
		}

		// Drops the trailing comma left by the loop; safe only because the empty case returned
		// early above.
		return "[" + coords.Substring(0, coords.Length - 1) + "]";
	}

	public float GetMaxHeight()
	{
		float maxHeight = 0;

		for (int i = 0; i < AllJumps.Count; i++)
		{
			maxHeight = Mathf.Max(maxHeight, AllJumps[i].Height);
		}

		return maxHeight;
	}

	public float GetMaxJumpDist()
	{
		float maxDist = 0;

		for (int i = 0; i < AllJumps.Count; i++)
		{
			maxDist = Mathf.Max(maxDist, AllJumps[i].Distance);
		}

		return maxDist;
	}

	public float GetMaxHangTime()
	{
		float maxHangTime = 0;

		for (int i = 0; i < AllJumps.Count; i++)
		{
			maxHangTime = Mathf.Max(maxHangTime, AllJumps[i].HangTime);
		}

		return maxHangTime;
	}

	public int GetTotalScore()
	{
		int totalScore = 0;

		int numToCount = AllJumps.Count;
		// The last entry is still in the air and its score is not final, so it is left out of the
		// total until SetLanded.
		if (isJumping) numToCount--;

		for (int i = 0; i < numToCount; i++)
		{
			totalScore += AllJumps[i].Score;
		}

		return totalScore;
	}

	public int GetMaxMultiplier()
	{
		int multi = 0;

		for (int i = 0; i < AllJumps.Count; i++)
		{
			multi = Mathf.Max(multi, AllJumps[i].TrickLevel);
		}

		return multi;
	}

	private void Start()
	{
		Reset();
	}

	private void Update()
	{
		// Stats accumulate only while a player exists; DownhillTime does not advance before that.
		if (PlayerToTrack == null) // must be null-checked. In factory levels missions player is created later
		{
			return;
		}

		float dt = Time.deltaTime;
		DownhillTime += dt;

		bool crashed = PlayerToTrack.IsCrashed;

		if (crashed)
		{
			// CrashPos is captured once, on the first crashed frame; Reset sets it back to zero to
			// allow the next capture.
			if (CrashPos <= 0)
			{
				CrashPos = PlayerToTrack.transform.position.x - minPos.x;
			}
			PlayerBodyParts.Clear();
			// CrashMax follows the farthest ragdoll part, so CrashDistance grows as limbs slide
			// on, e.g. crash at 40 and a limb reaching 52 gives 12.
			PlayerToTrack.RagdollRoot.GetComponentsInChildren(PlayerBodyParts);
			for (int i = 0; i < PlayerBodyParts.Count; ++i)
			{
				CrashMax = Mathf.Max(CrashMax, PlayerBodyParts[i].position.x - minPos.x);
			}
		}
		else
		{
			Rigidbody2D body = PlayerToTrack.MainRigidBody;

			// Calculate the maximum speed obtained
			MaxSpeed = Mathf.Max(body.velocity.x, MaxSpeed);

			// calculate how far the player traveled
			minPos.x = Mathf.Min(minPos.x, body.position.x);
			minPos.y = Mathf.Min(minPos.y, body.position.y);
		}

		// Record any stats while jumping
		if (isJumping && !crashed)
		{
			CurrentJumpStats.HangTime += dt;
			// Height is measured from the lowest point reached so far, not from the takeoff point.
			CurrentJumpStats.Height = Mathf.Max(CurrentJumpStats.Height, PlayerToTrack.MainRigidBody.position.y - minPos.y);
			CurrentJumpStats.LandPos = PlayerToTrack.MainRigidBody.position.x;
		}
	}

	public void SetJumping()
	{
		if (!isJumping)
		{
			isJumping = true;

			int trickLevel = 0;
			// A new jump continues the previous jump's level: after a perfect landing at level 3
			// the next jump is 4, after a broken streak (level reset to 0) it is 1.
			if (AllJumps.Count > 0)
			{
				// Calc the next level
				trickLevel = CurrentJumpStats.TrickLevel;
			}

			// Allocate a new stats to record things
			AllJumps.Add(new JumpStats());
			CurrentJumpStats.TrickLevel = Mathf.Min(MAX_TRICK_LEVEL, trickLevel + 1);

			Rigidbody2D b = PlayerToTrack.MainRigidBody;
			CurrentJumpStats.JumpPos = b.position.x;
			CurrentJumpStats.LandPos = CurrentJumpStats.JumpPos;
			CurrentJumpStats.JumpSpeed = b.velocity.magnitude;
		}
	}

	public void SetLanded(bool continueStreak, int scoreBonus)
	{
		if (isJumping)
		{
			isJumping = false;
			CurrentJumpStats.LandPos = PlayerToTrack.MainRigidBody.position.x;
			CurrentJumpStats.ScoreBonus = scoreBonus;
			CurrentJumpStats.PerfectLanding = continueStreak;

			// Interrupted the streak, so discontinue it
			if (!continueStreak)
			{
				// Zeroing the level here makes the next SetJumping start the streak again from 1.
				CurrentJumpStats.TrickLevel = 0;
			}
		}
	}
}
