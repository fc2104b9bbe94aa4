/*
 * Scans the top level of a folder with the pattern "*." and loads each matching file as an
 * AssetBundle, keeping only bundles that hold a run of numbered clips named BGM01, BGM02 and so
 * on. InitABList builds a map from file name to full path and clip names, and GetAudioClip later
 * loads one clip from a listed bundle. At most one bundle is kept loaded, in currentBundle.
 * LoadCurrentBundle swaps it when a different name is asked for. A rescan reuses the current
 * bundle's entry so that bundle is not reloaded.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

class AssetBundleBGM
{
	private class ListInfo
	{
		public string       fullpath;
		public List<string> files;
	};

	AssetBundle currentBundle;
	string      currentBundleName = string.Empty;
	Dictionary<string, ListInfo>   ABList = new Dictionary<string, ListInfo>();

	public void InitABList(string folder)
	{
		ListInfo ret = null;

		// The current bundle's entry is saved before the map is cleared, so the rescan can put it
		// back without opening the file a second time.
		if (ABList.ContainsKey(currentBundleName)) {
			ret = ABList[currentBundleName];
		}
		ABList.Clear();
		try {
			string[] lst = System.IO.Directory.GetFiles(folder, "*.", System.IO.SearchOption.TopDirectoryOnly);

			foreach (string file in lst) {
				string name = System.IO.Path.GetFileName(file);
				if (currentBundleName == name && ret != null) {
					ABList.Add(name, ret);
				}
				else {
					// A current bundle whose entry was dropped by an earlier scan is still loaded,
					// so it is listed from memory.
					AssetBundle ab = (currentBundleName == name && currentBundle != null) ? currentBundle
					                                                                    : AssetBundle.LoadFromFile(file);
					if (ab != null) {
						List<string> files = GetValidateFiles(ab);

						if (files.Count > 0) {
							ListInfo info = new ListInfo();

							info.fullpath = file;
							info.files    = files;
							ABList.Add(name, info);
						}
						// Each bundle is loaded only to list its clip names, then fully unloaded; the
						// current one stays loaded.
						if (ab != currentBundle) {
							ab.Unload(true);
						}
					}
				}
			}
		}
		catch (Exception ex) {
			// An exception ends the scan early, leaving only the entries added before the failure,
			// for example none when the folder does not exist.
			Debug.LogError(ex.Message);
		}
	}

	/// <summary>
	/// Counts up from BGM01 and stops at the first missing name, so a bundle with BGM01, BGM02 and
	/// BGM04 yields two names. A bundle without BGM01 yields an empty list and is not listed.
	/// </summary>
	List<string> GetValidateFiles(AssetBundle ab)
	{
		List<string> ret = new List<string>();

		int n = 1;
		do {
			string name = "BGM" + n.ToString("D2");

			if (ab.Contains(name)) {
				ret.Add(name);
				n++;
			}
			else {
				break;
			}
		} while (true);
		return ret;
	}

	/// <summary>
	/// Names come back in the dictionary's enumeration order.
	/// </summary>
	public string[] GetABList()
	{
		string[] ret = new string[ABList.Count];
		int      n   = 0;
		foreach (string key in ABList.Keys) {
			ret[n] = key;
			n++;
		}
		return ret;
	}

	public int GetClipCount(string name)
	{
		int ret = 0;

		if (ABList.ContainsKey(name)) {
			ret = ABList[name].files.Count;
		}
		return ret;
	}

	/// <summary>
	/// Returns the cached list itself rather than a copy, so changing it changes the stored entry.
	/// Unknown names give null.
	/// </summary>
	public List<string> GetFiles(string name)
	{
		if (ABList.ContainsKey(name)) {
			return ABList[name].files;
		}
		return null;
	}

	public AudioClip GetAudioClip(string name, string file)
	{
		AudioClip ret = null;

		LoadCurrentBundle(name);
		if (currentBundle != null) {
			ret = currentBundle.LoadAsset<AudioClip>(file);
		}
		return ret;
	}

	/// <summary>
	/// Unload(true) also destroys assets already loaded from the previous bundle, so clips returned
	/// by earlier GetAudioClip calls stop being usable after a switch. The name is recorded even
	/// when it is not in the map.
	/// </summary>
	void LoadCurrentBundle(string name)
	{
		if (currentBundleName != name) {
			if (currentBundle != null) {
				currentBundle.Unload(true);
			}
			if (ABList.ContainsKey(name)) {
				currentBundle = AssetBundle.LoadFromFile(ABList[name].fullpath);
			}
			currentBundleName = name;
		}
	}

	public bool IsAssetBundle(string name)
	{
		return ABList.ContainsKey(name);
	}
}
