using UnityEngine;
using UnityEngine.SceneManagement;

// Puts the given GameObject in DontDestroyOnLoad(), and destroys all other duplicate instances that are made.
public class SingletonDontDestroy : MonoBehaviour {

	/// <summary>
	/// Runs in Awake so duplicates are removed before their Start or other setup runs.
	/// </summary>
	void Awake () {
		// Cache name, because once we are in the singleton, we can't trust the attached gameObject anymore.
		string name = gameObject.name;

		// Is there another singleton that will stick around?
		bool isDuplicate = false;
		SingletonDontDestroy[] singletons = FindObjectsOfType <SingletonDontDestroy> ();
		for (int x = 0; x < singletons.Length && !isDuplicate; ++x) {
			// Duplicates are matched by GameObject name, so only objects with the same name
			// conflict.
			isDuplicate |= singletons [x] != this && singletons [x].gameObject.name == name;
		}

		// If so, just destroy this one, so that it doesn't double instantiate things.
		if (isDuplicate) {
			Debug.Log ("Destroying duplicate gameObject " + name);
			// Destroy is deferred, so it is deactivated at once for a same-named instance waking
			// in this frame not to count it.
			gameObject.SetActive (false);
			// The first-loaded instance survives; later copies with the same name are destroyed.
			Destroy (gameObject);
		} else {
			// No conflict, so keep this persistent.
			DontDestroyOnLoad (gameObject);
		}
	}
}
