/*
 * Keeps play statistics on a singleton: wipeouts, total score, total distance, and use counts per
 * name for characters and hats. Instance finds the component in the scene, or creates one and
 * keeps it across loads. Serialize and Deserialize share one routine: each sets the key prefix and
 * a direction flag, then every Serialise overload writes its value to PlayerPrefs or reads it
 * back.
 */
using System;
using UnityEngine;
using System.Collections.Generic;

public class StatsManager : MonoBehaviour {

	public static StatsManager Instance {
		get
		{
			if (s_Instance == null)
			{
				s_Instance = FindObjectOfType(typeof(StatsManager)) as StatsManager;
				if (s_Instance == null)
                {
                    GameObject managerGameObject = new GameObject("StatsManager");
					s_Instance = managerGameObject.AddComponent<StatsManager>();
					DontDestroyOnLoad(managerGameObject);
				}
			}
			return s_Instance; 
		}
	}

	private static StatsManager s_Instance;

	// Stats
	public int wipeouts;
	public int totalScore;
	public int totalDistance;
	public Dictionary<string, int> charUseCount = new Dictionary<string, int>();
	public Dictionary<string, int> hatUseCount = new Dictionary<string, int>();

	private string serialisePrefix;
	private bool serialising = false;
	
	/// <summary>
	/// Returns the key with the highest count, or null for an empty dictionary. On a tie, the key
	/// found first in enumeration is kept.
	/// </summary>
	public string Fav (Dictionary<string, int> dict) {
		string best = null;
		foreach (KeyValuePair<string, int> item in dict) {
			if (best == null || item.Value > dict[best]) {
				best = item.Key;
			}
		}
		return best;
	}
	
	/// <summary>
	/// Starts a name at 1 on its first use and adds 1 on each later use.
	/// </summary>
	public void Used (Dictionary<string, int> dict, string name) {
		if (dict.ContainsKey(name)) {
			dict[name]++;
		}
        else {
			dict[name] = 1;
		}
	}

	/// <summary>
	/// When reading and the key is absent, the value keeps its current content.
	/// </summary>
	void Serialise (ref int v, string name) {
		name = serialisePrefix + name;
		if (serialising) {
			PlayerPrefs.SetInt(name, v);
		}
        else if (PlayerPrefs.HasKey(name)) {
			v = PlayerPrefs.GetInt(name);
		}
	}

	/// <summary>
	/// Stored as "name|count|" pairs, for example "a|3|b|5|". Splitting that string gives five
	/// entries, the last one empty, so the loop stops before Length - 1 and reads two pairs.
	/// Reading merges into the existing dictionary without clearing it.
	/// </summary>
	void Serialise (ref Dictionary<string, int> v, string name) {
		name = serialisePrefix + name;
		if (serialising) {
			string outstr = string.Empty;
			foreach (KeyValuePair<string, int> item in v) {
				outstr = outstr + item.Key + "|" + item.Value.ToString() + "|";
			}
			PlayerPrefs.SetString(name, outstr);
		}
        else if (PlayerPrefs.HasKey(name)) {
			string[] entries = PlayerPrefs.GetString(name).Split('|');
			for (int i = 0; i < entries.Length - 1; i += 2) {
				v[entries[i]] = Int32.Parse(entries[i + 1]);
			}
		}
	}
	
	void Serialise () {
		Serialise(ref wipeouts, "wipeouts");
		Serialise(ref totalScore, "score");
		Serialise(ref totalDistance, "distance");
		Serialise(ref charUseCount, "favChar");
		Serialise(ref hatUseCount, "favHat");
	}

	public void Serialize(string rootKey) {
		serialisePrefix = rootKey + "stat.";
		serialising = true;
		Serialise();
	}
	
	public void Deserialize(string rootKey) {
		serialisePrefix = rootKey + "stat.";
		serialising = false;
		Serialise();
	}

	void Start () {

	}
	
	void Update () {

	}
}
