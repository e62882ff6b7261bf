using UnityEngine;

// Utilities for detecting various platforms/devices/capabilities.
public class PlatformDetectionHelpers : MonoBehaviour {

	public static bool ForceTvInEditor = false;

	/// <summary>Whether we should be using a 10-foot UI for TV devices.</summary>
	public static bool IsTvPlatform () {
		// Evaluates tvOS first; on every other platform this goes on to the Android calls below.
		return IsTvOS () || IsAndroidTv ();
	}

	/// <summary>Whether we're running Apple's TV OS platform.</summary>
	public static bool IsTvOS () {
		return Application.platform == RuntimePlatform.tvOS;
	}

	/// <summary>Whether we're running Android's TV platform.</summary>
	public static bool IsAndroidTv () {
		// Uses Unity's Android bridge, so this only works when running on Android.
		AndroidJavaClass unityPlayer = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
		AndroidJavaObject currentActivity = unityPlayer.GetStatic<AndroidJavaObject>("currentActivity");
		
		AndroidJavaClass ctx = new AndroidJavaClass("android.content.Context");
		AndroidJavaObject strUiModeService = ctx.GetStatic<AndroidJavaObject>("UI_MODE_SERVICE");
		AndroidJavaObject objUiManager = currentActivity.Call<AndroidJavaObject>("getSystemService", strUiModeService);
		int currentModeType = objUiManager.Call<int> ("getCurrentModeType");

		AndroidJavaClass configuration = new AndroidJavaClass("android.content.res.Configuration");
		int uiModeTelevision = configuration.GetStatic<int> ("UI_MODE_TYPE_TELEVISION");
		// True only when the activity's UiModeManager reports the television mode type.
		return uiModeTelevision == currentModeType;
	}
}
