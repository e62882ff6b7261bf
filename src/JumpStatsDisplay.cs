/*
 * Each frame copies the tracker's current jump into four labels, and skips the frame while the
 * tracker or its current jump is null.
 */
using UnityEngine;
using UnityEngine.UI;

public class JumpStatsDisplay:MonoBehaviour
{
	public PlayerStatTracker StatTracker;
	public Text DistanceDisplay, HeightDisplay, AirtimeDisplay, MultDisplay;

	private void Update()
	{
		JumpStats curJump = StatTracker == null ? null : StatTracker.CurrentJumpStats;
		if(curJump == null)
			return;

		DistanceDisplay.text = curJump.Distance.ToString("0.0") + " m";
		HeightDisplay.text = curJump.Height.ToString("0.0") + " m";
		AirtimeDisplay.text = curJump.HangTime.ToString("0.000") + " s";
		MultDisplay.text = "X" + curJump.TrickLevel;
	}
}
