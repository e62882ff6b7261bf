/*
 * Keeps two toggles in sync with PlayerPrefs: Awake stores enabled defaults for missing keys,
 * OnEnable loads the stored values into the toggles, and TogglesUpdated writes them back and
 * saves.
 */
using UnityEngine;
using UnityEngine.UI;

public class ToggleController : MonoBehaviour {
	public Toggle tutorialToggle;
	public Toggle trickCamToggle;

	/// <summary>
	/// True only while OnEnable assigns isOn, so a TogglesUpdated call during loading returns
	/// without writing.
	/// </summary>
	bool ignoreUpdates;

	string tutorialEnabledKey = "tutorialEnabled";
	string trickcamEnabledKey = "trickcamEnabled";

	void Awake () {
		bool didSave = false;

		if (!PlayerPrefs.HasKey (tutorialEnabledKey)) {
			Debug.Log ("Set tutorial default to enabled");
			PlayerPrefs.SetInt (tutorialEnabledKey, 1);
			didSave = true;
		}

		if (!PlayerPrefs.HasKey (trickcamEnabledKey)) {
			Debug.Log ("Set trick cam default to enabled");
			PlayerPrefs.SetInt (trickcamEnabledKey, 1);
			didSave = true;
		}

		// Saves once, and only when a default was written.
		if (didSave) {
			PlayerPrefs.Save ();
		}
	}

	void OnEnable () {
		Debug.Log ("Setting toggles to PlayerPrefs");
		ignoreUpdates = true;
		if (tutorialToggle != null) {
			// Any stored value above zero counts as on.
			tutorialToggle.isOn = PlayerPrefs.GetInt (tutorialEnabledKey) > 0;
		}

		if (trickCamToggle != null) {
			trickCamToggle.isOn = PlayerPrefs.GetInt (trickcamEnabledKey) > 0;
		}
		ignoreUpdates = false;
	}

	public void TogglesUpdated () {
		if (ignoreUpdates) {
			return;
		}

		Debug.Log ("Updating toggle values in PlayerPrefs");
		if (tutorialToggle != null) {
			PlayerPrefs.SetInt (tutorialEnabledKey, tutorialToggle.isOn ? 1 : 0);
			Debug.Log ("Setting " + tutorialEnabledKey + " to " + PlayerPrefs.GetInt (tutorialEnabledKey));
		}

		if (trickCamToggle != null) {
			PlayerPrefs.SetInt (trickcamEnabledKey, trickCamToggle.isOn ? 1 : 0);
			Debug.Log ("Setting " + trickcamEnabledKey + " to " + PlayerPrefs.GetInt (trickcamEnabledKey));
		}

		PlayerPrefs.Save();
	}
}
