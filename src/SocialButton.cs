using UnityEngine;
using UnityEngine.UI;

/// <summary>Attached to buttons in the main menu to light up social-specific logos.</summary>
public class SocialButton : MonoBehaviour {
	public Image GoogleImage;
	public Image GameCenterImage;

	Button button;

	void Awake () {
		button = GetComponent <Button> ();
		// Always sets up the Google logo; the Game Center branch is only reached with false.
		setup (true);
	}

	void setup (bool isGoogle) {
		Image img = isGoogle ? GoogleImage : GameCenterImage;
		Image imgOff = isGoogle ? GameCenterImage : GoogleImage;

		img.gameObject.SetActive (true);
		imgOff.gameObject.SetActive (false);

		// The shown logo becomes the graphic that reacts to button hover and press states.
		button.targetGraphic = img;
	}
}
