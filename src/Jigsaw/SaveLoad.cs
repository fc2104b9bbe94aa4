/*
 * Converts jigsaw progress to and from JSON with JsonUtility, and does the same for the global
 * settings and counters kept on GameManager. Save flattens placed pieces into block position,
 * rotation, the names of four linked neighbours and a click count. Reserve pieces are saved with
 * their list index instead of a position. Loading takes two steps. Load(string, ref) parses the
 * text and hands back the play info. Load(SaveData, ...) then finds each saved name among the
 * caller's existing piece models and rebuilds both lists from them.
 */
using System.Collections.Generic;
using Jigsaw;
using UnityEngine;

namespace Jigsaw
{
	public class SaveLoad
{
		/// <summary>
		/// Link slots 0 to 3 are saved as top, bottom, left and right. An empty link is written as
		/// an empty string, which SearchModel turns back into null on load.
		/// </summary>
		public static string Save(List<Piece.Model> listPiece, List<Piece.Model> listReserve, SaveData.PLAYINFO playInfo, int click_count)
		{
			SaveData data = new SaveData();
			
			data.main_info    = new List<SaveData.MAININFO>();
			data.reserve_info = new List<SaveData.RESERVEINFO>();
			data.play_info    = playInfo;
			data.click_count  = click_count;
			
			foreach (Piece.Model model in listPiece) {
				SaveData.MAININFO info = new SaveData.MAININFO();
				
				info.name  = model.name;
				info.x     = model.nNowBlockX;
				info.y     = model.nNowBlockY;
				info.rot   = model.Rot;
				info.link_t = string.Empty;
				info.link_b = string.Empty;
				info.link_l = string.Empty;
				info.link_r = string.Empty;
				if (model.Link[0] != null) {
					info.link_t = model.Link[0].name;
				}
				if (model.Link[1] != null) {
					info.link_b = model.Link[1].name;
				}
				if (model.Link[2] != null) {
					info.link_l = model.Link[2].name;
				}
				if (model.Link[3] != null) {
					info.link_r = model.Link[3].name;
				}
				info.click = model.nClickCount;
				
				data.main_info.Add(info);
			}
			
			int n = 0;
			foreach (Piece.Model model in listReserve) {
				SaveData.RESERVEINFO info = new SaveData.RESERVEINFO();
				
				info.name = model.name;
				// The position in the reserve list is stored as x, so Load can put each piece back
				// in the same slot.
				info.x    = n;
				info.rot  = model.Rot;
				
				data.reserve_info.Add(info);
				
				n++;
			}
			
			string ans = JsonUtility.ToJson(data);
			return ans;
		}

		public static SaveData Load(string s, ref SaveData.PLAYINFO playInfo)
		{
			SaveData data = JsonUtility.FromJson<SaveData>(s);

			if (data == null) {
				playInfo = null;
				return null;
			}
			playInfo = data.play_info;
			return data;
		}

		/// <summary>
		/// Searches both incoming lists, because a piece saved on the board may sit in the reserve
		/// list right now, or the other way round. A board entry with an unknown name returns
		/// false. In that case the caller's lists are not replaced, though models handled before it
		/// have already been changed.
		/// </summary>
		public static bool Load(SaveData data, ref List<Piece.Model> listPiece, ref List<Piece.Model> listReserve, out int click_count)
		{
			click_count = 0;
			if (data == null) {
				return false;
			}

			List<Piece.Model> lstPiece = new List<Piece.Model>();
			
			foreach (SaveData.MAININFO info in data.main_info) {
				Piece.Model pm = SearchModel(listPiece, listReserve, info.name);
				if (pm != null) {
					// If a name appears twice, only its first entry is applied.
					int n = lstPiece.FindIndex((sh) => sh == pm);

					if (n < 0) {
						pm.nNowBlockX = info.x;
						pm.nNowBlockY = info.y;
						pm.Rot        = info.rot;
						
						pm.Link[0] = SearchModel(listPiece, listReserve, info.link_t);
						pm.Link[1] = SearchModel(listPiece, listReserve, info.link_b);
						pm.Link[2] = SearchModel(listPiece, listReserve, info.link_l);
						pm.Link[3] = SearchModel(listPiece, listReserve, info.link_r);
						pm.Place   = Piece.Model.PLACE.MAIN;
						pm.RotateFix();
						pm.nClickCount = info.click;
						
						lstPiece.Add(pm);
					}
				}
				else {
					return false;
				}
			}
			
			List<Piece.Model> lstReserve = new List<Piece.Model>();
			// The list is filled with nulls first so lstReserve[info.x] can assign by index. An x
			// outside 0 to Count-1 throws, and slots no entry fills stay null.
			for (int i = 0; i < data.reserve_info.Count; i++) {
				lstReserve.Add(null);
			}
			foreach (SaveData.RESERVEINFO info in data.reserve_info) {
				Piece.Model pm = SearchModel(listPiece, listReserve, info.name);
				// Unlike board entries, reserve entries with unknown names are skipped rather than
				// failing the load.
				if (pm != null) {
					int n = lstReserve.FindIndex((sh) => sh == pm);

					if (n < 0) {
						pm.Rot   = info.rot;
						pm.Place = Piece.Model.PLACE.LIST;
						pm.RotateFix();
						lstReserve[info.x] = pm;
					}
				}
			}						
			
			// The ref lists are replaced only here, after both passes succeed. A piece named in
			// neither saved list ends up in neither list.
			listPiece      = lstPiece;
			listReserve    = lstReserve;
			click_count = data.click_count;
			return true;
		}

		public static string SaveGlobal()
		{
			GlobalSaveData data = new GlobalSaveData();

			data.lang_idx = (int)GameManager.Instance.configInfo.language;
			data.volume_bgm = GameManager.Instance.configInfo.vol_bgm;
			data.volume_se  = GameManager.Instance.configInfo.vol_se;
			data.bgmfolder  = GameManager.Instance.configInfo.bgmfolder;
			data.play_count = GameManager.Instance.playCount;
			data.play_count_puzzle = GameManager.Instance.playPuzzleCount;
			data.first_help = GameManager.Instance.firstHelp;
			data.first_help2 = GameManager.Instance.firstHelp2;

			string ans = JsonUtility.ToJson(data);
			return ans;
		}

		public static bool LoadGlobal(string s) 
		{
			GlobalSaveData data = JsonUtility.FromJson<GlobalSaveData>(s);

			if (data == null) {
				return false;
			}
			// The stored int is cast straight back to the enum, with no range check.
			GameManager.Instance.configInfo.language = (GameManager.LANGUAGE)data.lang_idx;
			GameManager.Instance.configInfo.vol_bgm = data.volume_bgm;
			GameManager.Instance.configInfo.vol_se  = data.volume_se;
			GameManager.Instance.configInfo.bgmfolder = data.bgmfolder;
			GameManager.Instance.playCount = data.play_count;
			GameManager.Instance.playPuzzleCount = data.play_count_puzzle;
			GameManager.Instance.firstHelp = data.first_help;
			GameManager.Instance.firstHelp2 = data.first_help2;
			return true;
		}

		/// <summary>
		/// Checks lst1 before lst2, and the first model whose PieceName matches wins. A null or
		/// empty name returns null, which is how empty link strings become null links.
		/// </summary>
		static Piece.Model SearchModel(List<Piece.Model> lst1, List<Piece.Model> lst2, string name)
		{
			if (name == null) {
				return null;
			}
			if (name.Length == 0) {
				return null;
			}
			foreach (Piece.Model pm in lst1) {
				if (pm.PieceName == name) {
					return pm;
				}
			}
			foreach (Piece.Model pm in lst2) {
				if (pm.PieceName == name) {
					return pm;
				}
			}
			return null;
		}
}
}
