using UnityEngine;

// Opens the URL upon enabling the GameObject.
public class OpenURL : MonoBehaviour {
	public string UrlOpenedOnEnable;

	public void OpenUrl (string url) {
		Application.OpenURL (url);
	}

	void OnEnable () {
		// Disabling first keeps this component from acting again until re-enabled, so each enable
		// opens the URL once.
		enabled = false;
		OpenUrl (UrlOpenedOnEnable);
	}
}
