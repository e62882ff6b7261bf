/*
 * Keeps string key/value pairs in memory, filled once from a single PlayerPrefs entry holding a
 * JSON object and written back to it whenever something changed. The indexer rejects null or empty
 * keys and null values, and raises the dirty flag only when a value is new or different. A
 * coroutine started on enable checks that flag every half second and saves with a flush. An
 * instance that finds another SaveData destroys its own GameObject; the one that stays survives
 * scene loads.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using MiniJSON;
using UnityEngine;

public class SaveData : MonoBehaviour
{
	private const string kSavePrefKey = "savedata";

	private readonly Dictionary<string, string> allData = new Dictionary<string, string>();
	private Coroutine saveRoutine;
	private bool dirtyData;

	public string this[string key]
	{
		get
		{
			if (key == null)
			{
				throw new ArgumentNullException("SaveData key was null.");
			}
			if (key == string.Empty)
			{
				throw new UnityException("Attempting SaveData with key == \"\" (empty string) is not supported.");
			}

			string data;
			return allData.TryGetValue(key, out data) ? data : null;
		}
		set
		{
			if (key == null)
			{
				throw new ArgumentNullException("SaveData key was null.");
			}
			if (key == string.Empty)
			{
				throw new UnityException("Attempting SaveData with key == \"\" (empty string) is not supported.");
			}
			if (value == null)
			{
				throw new UnityException("Attempting SaveData to null value, key=" + key);
			}

			string oldValue;
			// The flag is OR-ed so an earlier unsaved change stays marked, while writing "3" over
			// "3" leaves clean data clean.
			dirtyData |= !allData.TryGetValue(key, out oldValue) || !oldValue.Equals(value);
			allData[key] = value;
		}
	}

	private void Awake()
	{
		// Ensure that we only have one of us alive, and never destroy us.
		SaveData[] saves = FindObjectsOfType<SaveData>();
		bool foundDupe = false;
		for (int i = 0; i < saves.Length; i++)
		{
			// The search also returns this instance, so only a different instance sets the flag.
			foundDupe |= (saves[i] != this);
		}
		if (foundDupe)
		{
			Destroy(gameObject);
			return;
		}
		DontDestroyOnLoad(gameObject);

		load();
	}

	private void OnEnable()
	{
		// Stopping the old coroutine first keeps a single save loop running after repeated
		// enables.
		if (saveRoutine != null)
		{
			StopCoroutine(saveRoutine);
		}
		saveRoutine = StartCoroutine(saveLoop());
	}

	private IEnumerator saveLoop()
	{
		WaitForSeconds wait = new WaitForSeconds(0.5f);
		while (true)
		{
			while (!dirtyData)
			{
				yield return wait;
			}

			const bool kFlushToDisk = true;
			save(kFlushToDisk);
		}
	}

	private void load()
	{
		// A missing entry yields "{}", so a first run loads zero values.
		string rawData = PlayerPrefs.GetString(kSavePrefKey, "{}");
		allData.Clear();

		Dictionary<string, object> json = Json.Deserialize(rawData) as Dictionary<string, object>;
		foreach(KeyValuePair<string, object> pair in json)
		{
			// Values go through ToString, so a non-string JSON value is stored as its text.
			allData.Add(pair.Key, pair.Value.ToString());
		}

		Debug.Log("SaveData loaded " + json.Count + " values from storage");
	}

	private void save(bool flush)
	{
		// Cleared first, so the save loop goes back to waiting after this save.
		dirtyData = false;
		string rawData = Json.Serialize(allData);
		PlayerPrefs.SetString(kSavePrefKey, rawData);
		if(flush)
		{
			PlayerPrefs.Save();
		}
		Debug.Log("SaveData saved " + allData.Count + " values to storage");
	}
}
