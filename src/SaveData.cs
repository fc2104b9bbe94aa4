/*
 * Serializable shapes that SaveLoad writes and reads with JsonUtility. SaveData holds one puzzle's
 * progress, and GlobalSaveData holds settings and counters. Field names serve as the JSON keys, so
 * renaming a field stops existing JSON from filling it.
 */
using System;
using System.Collections.Generic;
using Jigsaw;
using UnityEngine;

[Serializable]
public class SaveData
{
	[Serializable]
	public class MAININFO {
		public string name;
		public int    x;
		public int    y;
		public int    rot;
		/// <summary>
		/// Neighbour piece names, with an empty string when there is no neighbour.
		/// </summary>
		public string link_t;
		public string link_b;
		public string link_l;
		public string link_r;
		public int    click;
	};
	[Serializable]
	public class RESERVEINFO {
		public string name;
		/// <summary>
		/// Slot index in the reserve list, not a coordinate.
		/// </summary>
		public int    x;
		public int    rot;
	};
	[Serializable]
	public class PLAYINFO {
		public int  piececount_idx;
		public int  block_width;
		public int  block_height;
		public bool rotate;
	};

	[SerializeField]
	public List<MAININFO>	 main_info;
	[SerializeField]
	public List<RESERVEINFO> reserve_info;
	[SerializeField]
	public PLAYINFO          play_info;
	[SerializeField]
	public int               click_count;
}

[Serializable]
public class GlobalSaveData
{
	public int lang_idx;
	public int volume_bgm;
	public int volume_se;
	public string bgmfolder;
	public int play_count;
	public int play_count_puzzle;
	public bool first_help;
	public bool first_help2;
}
