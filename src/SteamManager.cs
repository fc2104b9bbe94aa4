using UnityEngine;
using Steamworks;

/// <summary>
/// Keeps the Steam API running: the first use creates a kept object whose Awake starts the API,
/// Update runs its callbacks and quitting shuts it down.
/// </summary>
public class SteamManager : MonoBehaviour
{
	private static SteamManager instance;
	private bool initialized;

	public static bool Initialized
	{
		get {
			if( instance == null )
			{
				new GameObject( "SteamManager" ).AddComponent<SteamManager>();
			}
			return instance.initialized;
		}
	}

	void Awake()
	{
		instance = this;
		DontDestroyOnLoad( gameObject );
		initialized = SteamAPI.Init();
		if( !initialized )
		{
			Debug.LogError( "SteamAPI.Init failed" );
		}
	}

	void Update()
	{
		if( initialized )
		{
			SteamAPI.RunCallbacks();
		}
	}

	void OnApplicationQuit()
	{
		if( initialized )
		{
			SteamAPI.Shutdown();
			initialized = false;
		}
	}
}
