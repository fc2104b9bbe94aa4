using System.Collections.Generic;
using Steamworks;

/// <summary>
/// The game's calls to Steam: DLC ownership, the store page and achievements.
/// </summary>
public static class SteamLib
{
	// The last install state seen for each DLC, so a newly installed one is reported once.
	private static Dictionary<uint, bool> dlcState = new Dictionary<uint, bool>();

	public static void Initialize()
	{
		dlcState.Clear();
	}

	public static bool IsInstalled( uint dlcid )
	{
		bool installed = SteamManager.Initialized && SteamApps.BIsDlcInstalled( new AppId_t( dlcid ) );
		dlcState[dlcid] = installed;
		return installed;
	}

	/// <summary>
	/// True once, on the poll where the DLC is found installed after it was last seen missing.
	/// </summary>
	public static bool IsUpdateDLCInstalled( uint dlcid )
	{
		bool before;
		dlcState.TryGetValue( dlcid, out before );
		return IsInstalled( dlcid ) && !before;
	}

	public static void OpenStore( uint dlcid )
	{
		if( SteamManager.Initialized )
		{
			SteamFriends.ActivateGameOverlayToStore( new AppId_t( dlcid ), EOverlayToStoreFlag.k_EOverlayToStoreFlag_None );
		}
	}

	public static void SetAchievement( string id )
	{
		if( SteamManager.Initialized && !string.IsNullOrEmpty( id ) )
		{
			SteamUserStats.SetAchievement( id );
			SteamUserStats.StoreStats();
		}
	}

	public static bool GetAchievementState( string id )
	{
		bool achieved = false;
		if( SteamManager.Initialized )
		{
			SteamUserStats.GetAchievement( id, out achieved );
		}
		return achieved;
	}
}
