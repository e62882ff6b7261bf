using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

//This script is designed to run the player prefabs, the skin unlock logic, and the current selected skin.
public class SkinChooserManager : MonoBehaviour {
	// Most of these are public to we can tweak in the inspector,
	// since otherwise we'll need a bunch of buttons (gameobjects / components / event listeners), and that is a pain.
	public GameObject TitlePlayer;
	public GameObject[] PlayerPrefabs;
	public GameObject[] Buttons;
	public GameObject[] Locks;
	public Sprite selectedSprite;
	private SaveData saveData;
    public SocialPlatformMgr socialPlatformMgr;

    /// <summary>
    /// Looked up in Awake so OnEnable, which can run before Start, already has saveData.
    /// </summary>
    void Awake () {
        if ((saveData = FindObjectOfType<SaveData>()) == null)
        { Debug.LogError("No SaveData object found!"); }
	}

    // Setup all player prefab skins.
	void Start () {
		// Set players to first preset index (these are done in Start(), so we don't need to check the Awake() call order)
		Debug.Log ("Setting up player skins for " + PlayerPrefabs.Length + " prefabs");
		for (int x = 0; x < PlayerPrefabs.Length; ++x) {
			GameObject playerPrefab = PlayerPrefabs [x];
			if (playerPrefab != null) {
				Debug.Log ("Setting initial skin for player prefab to index " + x);
				// Prefab index doubles as its skin index, so PlayerPrefabs order must match
				// material order.
				playerPrefab.GetComponent<SkinManager>().SetSkinIndex(x);
			} else {
				Debug.LogError ("Player prefab at index " + x + " is null, skin not set!");
			}
		}
	}

	// Update the locked/unlocked skins whenever we display the object.
	// We'll have at least as many buttons and locks as prefabs.
	void OnEnable () {
		Debug.Log ("Refreshing " + Locks.Length + " player locks");
		// Indexes Buttons with the Locks index, so Buttons must be at least as long as Locks.
		for (int x = 0; x < Locks.Length; ++x) {
			bool skinUnlocked = isSkinUnlocked (x);
            
            GameObject lockObject = Locks[x];
            if (lockObject)
            { lockObject.SetActive(!skinUnlocked); }
                
            GameObject button = Buttons[x];
            if (button)
            { button.SetActive(skinUnlocked); }
        }

        // Default to first skin.
	    int skinIndex = 0;
		if(saveData != null)
		{
			try
			{
				// A missing or non-numeric saved value is logged and skin 0 is kept.
				skinIndex = int.Parse(saveData["skinIndex"]);
			}
			catch(System.Exception ex)
			{
				Debug.LogError(ex);
			}
		}
		// Reapplies the saved choice every time the chooser is shown.
		SelectSkin (skinIndex);
	}

	// Public call for UI buttons to select the given skin.
	public void SelectSkin (int index) {
		for (int x = 0; x < Buttons.Length; ++x) {
			// Update the UI on whether/not this index is selected.
			if (Buttons[x] != null && Buttons[x].GetComponent<Image> () != null) {
				// If this skin is NOT unlocked, keep the button hidden.
				if (!isSkinUnlocked (x)) {
					Buttons [x].SetActive (false);
				}
				// If this item is selected, set the button's UI background image to the selectedSprite.
				else if (x == index) {
					Image buttonImage = Buttons [x].GetComponent<Image> ();
					buttonImage.overrideSprite = selectedSprite;

					if (TitlePlayer != null && TitlePlayer.GetComponent<SkinManager> () != null) {
						TitlePlayer.GetComponent<SkinManager> ().SetSkinIndex (x);
					}

					// Log an analytics event for the skin choice.
					AnalyticsEventLog.LogEvent ("Game", "select_skin", "Select Player Skin", x);

					// Save the selected skin index to the player prefs.
					if(saveData)
					{
						// Saved as a string, matching the int.Parse read in OnEnable.
						saveData["skinIndex"] = x.ToString();
					}

					// Make sure the EventSystem marks the new button as selected.
					// This is mostly to make sure keyboard/controller input doesn't get lost.
					Button newButton = Buttons [index].GetComponent <Button> ();
					if (UnityEngine.EventSystems.EventSystem.current.currentSelectedGameObject != newButton.gameObject) {
						newButton.Select ();
					}
				}
				// Otherwise, we're not selected and are unlocked, so allow hover states on this button.
				else {
					Image buttonImage = Buttons [x].GetComponent<Image> ();
					buttonImage.overrideSprite = null;
				}
			}
		}
	}

	// Unlock priority is ascending, (index = priority), using same id for Google / Apple.
	bool isSkinUnlocked (int index)
    {    
        bool isUnlocked = false;

        // Always unlock the first skin.
        if (index == 0)
        { isUnlocked = true; }
        else
        {
            // Any index up to the platform's unlocked total counts as unlocked; index 0 always
            // does.
            int totalUnlocked = socialPlatformMgr.GetTotalUnlocked();
            isUnlocked = index <= totalUnlocked;
        }

        Debug.Log("Skin at index " + index + " is " + (isUnlocked ? "unlocked" : "locked"));
        return isUnlocked;
	}
}
