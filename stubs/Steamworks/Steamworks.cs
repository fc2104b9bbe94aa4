// Stand-in for the Steam client API, which cannot be had here: only the members that SteamLib and
// SteamManager call. It answers unpaid: no DLC is installed unless a test calls InstallDlc.
// It prints a line for each store page it is asked to open and each achievement set.
using System.Collections.Generic;

namespace Steamworks
{
	public struct AppId_t
	{
		public uint m_AppId;
		public AppId_t(uint value) { m_AppId = value; }
	}

	public enum EOverlayToStoreFlag { k_EOverlayToStoreFlag_None = 0, k_EOverlayToStoreFlag_AddToCart = 1 }

	public static class SteamAPI
	{
		internal static bool running;
		public static bool Init() { running = true; return true; }
		public static void RunCallbacks() { }
		public static void Shutdown() { running = false; }
	}

	public static class SteamApps
	{
		static readonly HashSet<uint> installed = new HashSet<uint>();
		public static bool BIsDlcInstalled(AppId_t appID) => SteamAPI.running && installed.Contains(appID.m_AppId);
		/// <summary>For tests only: the DLC counts as bought and installed from now on.</summary>
		public static void InstallDlc(uint appID) => installed.Add(appID);
		public static void ResetDlc() => installed.Clear();
	}

	public static class SteamFriends
	{
		public static readonly List<uint> storePagesOpened = new List<uint>();
		public static void ActivateGameOverlayToStore(AppId_t appID, EOverlayToStoreFlag flag)
		{
			storePagesOpened.Add(appID.m_AppId);
			UnityEngine.Engine.output("[Steam] store page " + appID.m_AppId);
		}
	}

	public static class SteamUserStats
	{
		public static readonly HashSet<string> achievements = new HashSet<string>();
		public static bool SetAchievement(string name)
		{
			if (!SteamAPI.running) return false;
			achievements.Add(name);
			UnityEngine.Engine.output("[Steam] achievement " + name);
			return true;
		}
		public static bool GetAchievement(string name, out bool achieved)
		{
			achieved = achievements.Contains(name);
			return SteamAPI.running;
		}
		public static bool StoreStats() => SteamAPI.running;
	}
}
