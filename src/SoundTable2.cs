using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Music and sound effects, kept as one instance across scenes. Music tracks come from the music
/// asset bundles through AssetBundleBGM; effects load from Resources "Sound/se/<name>" and play on
/// a small pool of AudioSources. Volumes run from 0 to 10.
/// </summary>
public class SoundTable2 : MonoBehaviour
{
	public enum SE
	{
		Decide,
		Select,
		Cancel,
		Focus,
		Favorite,
		Unfavorite,
		Drop,
		Docking,
		Rotate,
		Pickup,
		Trophy,
		Trophy2,
	}

	public delegate void BGMStopCallback( int index );

	public static SoundTable2 Instance = null;

	private const int SE_CHANNELS = 8;

	private AssetBundleBGM bgmList = new AssetBundleBGM();
	private string tableName = string.Empty;
	private List<string> table = new List<string>();
	private int bgmIndex = -1;
	private bool bgmPlaying;
	private BGMStopCallback bgmStopCB;

	private AudioSource bgmSource;
	private AudioSource[] seSources;
	private float bgmVolume = 1f;
	private float seVolume = 1f;

	private bool fading;
	private float fadeTime;
	private float fadeElapsed;

	void Awake()
	{
		if( Instance != null && Instance != this )
		{
			Destroy( gameObject );
			return;
		}
		Instance = this;
		DontDestroyOnLoad( gameObject );

		bgmSource = gameObject.AddComponent<AudioSource>();
		seSources = new AudioSource[SE_CHANNELS];
		for( int i = 0; i < SE_CHANNELS; i++ )
		{
			seSources[i] = gameObject.AddComponent<AudioSource>();
		}
	}

	void Update()
	{
		if( fading )
		{
			fadeElapsed += Time.deltaTime;
			float rate = fadeTime > 0 ? Mathf.Clamp01( fadeElapsed / fadeTime ) : 1f;
			bgmSource.volume = bgmVolume * ( 1f - rate );
			if( rate >= 1f )
			{
				fading = false;
				bgmPlaying = false;
				bgmSource.Stop();
			}
		}
		else if( bgmPlaying && !bgmSource.isPlaying )
		{
			// The track has ended by itself: the listener picks what follows.
			bgmPlaying = false;
			if( bgmStopCB != null )
			{
				bgmStopCB( bgmIndex );
			}
		}
	}

	/// <summary>
	/// The folder that holds the music bundles.
	/// </summary>
	public string GetBgmFolder()
	{
		return Application.dataPath + "/BGM";
	}

	public List<string> GetBgmFolderList()
	{
		bgmList.InitABList( GetBgmFolder() );
		return new List<string>( bgmList.GetABList() );
	}

	/// <summary>
	/// Takes the tracks of the named music bundle; false when no such bundle is in the folder.
	/// </summary>
	public bool MakeTable( string name )
	{
		bgmList.InitABList( GetBgmFolder() );
		if( !bgmList.IsAssetBundle( name ) )
		{
			return false;
		}
		if( name != tableName )
		{
			bgmIndex = -1;
		}
		tableName = name;
		table = bgmList.GetFiles( name );
		if( GameManager.Instance != null && GameManager.Instance.configInfo != null )
		{
			SetBGMVolume( GameManager.Instance.configInfo.vol_bgm );
			SetSEVolume( GameManager.Instance.configInfo.vol_se );
		}
		return true;
	}

	public int GetTableCount()
	{
		return table.Count;
	}

	public int GetBGMIndex()
	{
		return bgmIndex;
	}

	public void PlayBGM( int index )
	{
		if( index < 0 || index >= table.Count )
		{
			return;
		}
		AudioClip clip = bgmList.GetAudioClip( tableName, table[index] );
		if( clip == null )
		{
			return;
		}
		fading = false;
		bgmIndex = index;
		bgmSource.clip = clip;
		bgmSource.volume = bgmVolume;
		bgmSource.Play();
		bgmPlaying = true;
	}

	public bool IsPlayingBGM()
	{
		return bgmSource.isPlaying;
	}

	public void FadeStopBGM( float seconds )
	{
		if( !bgmSource.isPlaying )
		{
			return;
		}
		fading = true;
		fadeTime = seconds;
		fadeElapsed = 0f;
	}

	public void RegistBGMStopCB( BGMStopCallback callback )
	{
		bgmStopCB = callback;
	}

	public void SetBGMVolume( int vol )
	{
		bgmVolume = Mathf.Clamp( vol, 0, 10 ) / 10f;
		if( !fading )
		{
			bgmSource.volume = bgmVolume;
		}
	}

	public void SetSEVolume( int vol )
	{
		seVolume = Mathf.Clamp( vol, 0, 10 ) / 10f;
		foreach( AudioSource s in seSources )
		{
			s.volume = seVolume;
		}
	}

	public void PlaySE( SE se )
	{
		PlayEffect( se.ToString().ToLower() );
	}

	public void StopSE()
	{
		foreach( AudioSource s in seSources )
		{
			s.Stop();
		}
	}

	/// <summary>
	/// The jingle of a completed puzzle.
	/// </summary>
	public void PlayComplete()
	{
		PlayEffect( "complete" );
	}

	private void PlayEffect( string name )
	{
		AudioClip clip = Resources.Load( "Sound/se/" + name, typeof( AudioClip ) ) as AudioClip;
		if( clip == null )
		{
			return;
		}
		foreach( AudioSource s in seSources )
		{
			if( !s.isPlaying )
			{
				s.clip = clip;
				s.volume = seVolume;
				s.Play();
				return;
			}
		}
	}
}
