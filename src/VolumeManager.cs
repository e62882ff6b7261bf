using UnityEngine;

public class VolumeManager : MonoBehaviour {
	/// <summary>
	/// Mixer range in decibels: -80 dB is treated as silent and 0 dB as full volume.
	/// </summary>
	private const float VolumeMin = -80f;
	private const float VolumeMax = 0f;

	public UnityEngine.Audio.AudioMixer TargetMixer;
	public string MixerParamName;

	public void SetVolume (float newVolumePct) {
		// Saves the raw percent, not the decibel value, so GetVolume returns what the slider set.
		PlayerPrefs.SetFloat (SavedPrefKey, newVolumePct);

		Debug.Log ("setting param=" + MixerParamName + " to volume=" + newVolumePct);
		// Use a cube function for volume percent normalization, to make things more perceptually linear.
		float cubeVolumePct = 1f - (1f - newVolumePct) * (1f - newVolumePct) * (1f - newVolumePct);
		// Example: 0.5 gives 1 - 0.125 = 0.875, which maps to -10 dB.
		TargetMixer.SetFloat (MixerParamName, Mathf.Lerp (VolumeMin, VolumeMax, cubeVolumePct));
	}

	public float GetVolume () {
		// With no saved value, volume defaults to full (1).
		return PlayerPrefs.GetFloat(SavedPrefKey, 1f);
	}

	// Volume param name as key to save volume value in PlayerPrefs.
	private string SavedPrefKey {
		get {
			// Each VolumeManager needs a distinct MixerParamName, or their saved volumes overwrite
			// each other.
			return MixerParamName;
		}
	}

	// Set the default volume values when we start.
	void Start () {
		SetVolume (GetVolume ());
	}
}
