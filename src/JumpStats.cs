/*
 * Holds one jump's measurements and derives its distance and score from them.
 */
using UnityEngine;

public class JumpStats
{
	public float JumpPos;
	public float LandPos;
	public float JumpSpeed;
	public float Height;
	public float HangTime;
	public int TrickLevel;
	public bool PerfectLanding;
	public int ScoreBonus;

	public float Distance {
		get { return LandPos-JumpPos; }
	}

	public int Score {
		get {
			// For example, 1.25 s of hang time, a bonus of 50 and trick level 3 with a perfect
			// landing gives 3*(1250+50)=3900; without the perfect landing it gives 1300.
			int mult = PerfectLanding ? TrickLevel : 1;
			return mult*(int)((HangTime*1000) + ScoreBonus);
		}
	}
}
