/*
 * Fills the result labels from the stat tracker once per enable: Update writes them on the first
 * frame that a tracker is set, and the updated flag then freezes them until OnEnable clears it.
 */
using UnityEngine;
using UnityEngine.UI;

public class GameResultsScreen:MonoBehaviour
{
	public PlayerStatTracker StatTracker;
	public Text DistanceDisplay;
	public Text AirtimeDisplay;
	public Text HeightDisplay;
	public Text ScoreDisplay;

	private bool updated = false;

	private void OnEnable()
	{
		updated = false;
	}

	private void Update()
	{
		if(StatTracker == null || updated)
			return;

		DistanceDisplay.text = StatTracker.CrashPos.ToString("0.00") + " m";
		AirtimeDisplay.text = StatTracker.GetMaxHangTime().ToString("0.00") + " s";
		HeightDisplay.text = StatTracker.GetMaxHeight().ToString("0.00") + " m";
		ScoreDisplay.text = "" + StatTracker.GetTotalScore();

		updated = true;
	}
}
