/*
 * Holds the game-wide state of a jigsaw game as a singleton that persists across scenes. Awake
 * keeps the first instance. Initialize builds the three databases, the main, favourite and playing
 * puzzle trees, default settings, save folders and the sound table, and reads the encrypted global
 * save. Other code reaches all of this through Instance. The info objects carry data between
 * screens, and the helper methods look up bundle records to check DLC ownership, load bundles,
 * open the store, unlock achievements and create the Config and Help prefabs.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using Jigsaw;

public class GameManager : MonoBehaviour
{
	//========================================
	//
	//
	//
	//========================================
	public class PuzzleMainInfo
	{
		//========================================
		//
		//
		//
		//========================================
		public PuzzleMainInfo()
		{
			// puzzleId, databaseId and the achievement fields stay null and idxPieceCount stays 0;
			// only the listed fields get explicit defaults, with skin and tray starting at 1.
			assetId     = string.Empty;
			puzzleInfo  = null;
			enableRotation = false;
			skinID = 1;
			trayID = 1;
			resetPuzzle = false;
			assetBundle = null;
			texThumbnail = null;
		}



		//========================================
		//
		//
		//
		//========================================
		public string puzzleId;
		public string assetId;
		public string databaseId;
		public PuzzleInfo puzzleInfo;
		public bool enableRotation;     // ピースを回転可能
		public int  idxPieceCount;      // ピース数種別インデックス
		public int skinID;              // ピーススキンID
		public int trayID;              // トレーID
		public bool resetPuzzle;		// パズルをリセットするかどうか
		public AssetBundle assetBundle;	// アセットバンドル
		public Texture2D texThumbnail;  // サムネイル

		public string idAchievement;		// クリア時に取得する実績
		public string idAchievementAll;		// 全クリして取得する実績
		public List<string> AchievementAllCondition;    // 全クリ実績の解除条件
	}



	//========================================
	//
	//
	//
	//========================================
	public enum LANGUAGE
	{
		/// <summary>
		/// Default (-1) means no language has been chosen yet and is replaced in Start. The other
		/// values are 0, 1 and 2 and serve directly as indices into per-language text lists and as
		/// the suffix of Help image names.
		/// </summary>
		Default = -1,
		English,
		Chinese,
		Japanese,
	}


	//========================================
	//
	//
	//
	//========================================
	public class PuzzleStartInfo
	{
		//========================================
		//
		//
		//
		//========================================
		public enum MODE
		{
			package,
			puzzle,
			favorite,
			playing,
		}

		//========================================
		//
		//
		//
		//========================================
		public MODE mode;
		public string package = string.Empty;
		public float listPos;
		public PuzzleTree currentTree;
	}


	//========================================
	//
	//
	//
	//========================================
	public class PuzzleClearInfo
	{
		//========================================
		//
		//
		//
		//========================================
		public PuzzleClearInfo()
		{
			
		}


		//========================================
		//
		//
		//
		//========================================
		public void Reset()
		{
			clear_new   = false;
			rotate      = false;
			index       = 0;
		}

		public bool clear_new;  // 初クリアしたかどうか
		public bool rotate;     // 回転でクリアしたフラグ
		public int index;       // 枚数
	}


	//========================================
	//
	//
	//
	//========================================
	public class ConfigInfo
	{
		public LANGUAGE language;   // 言語
		public int vol_bgm;         // BGM音量
		public int vol_se;          // SE音量
		public string bgmfolder;	// BGMフォルダ名称
	}



	//========================================
	//
	//
	//
	//========================================
	public static GameManager Instance
	{
		// Null until the first GameManager's Awake runs, so code such as TreeNodeInfo.Info.GetText
		// depends on that object existing.
		get { return _instance; }
	}



	//========================================
	//
	//
	//
	//========================================
	void Initialize()
	{
		// Steam初期化
		bool f = SteamManager.Initialized;
		// The order of steps below matters. The databases and trees are created before the global
		// save is read, and the sound table is built after both the defaults and that read,
		// because MakeSoundTable reads configInfo.bgmfolder.
		SteamLib.Initialize();

		puzzleMainInfo      = new PuzzleMainInfo();
		startInfo           = new PuzzleStartInfo();
		clearInfo           = new PuzzleClearInfo();

		configInfo                  = new ConfigInfo();
		configInfo.language         = LANGUAGE.Default;
		configInfo.vol_bgm          = 5;
		configInfo.vol_se           = 8;
		configInfo.bgmfolder		= "default";

		playCount	= 0;
		firstHelp   = false;

		// The puzzle and package tables load from Resources (null bundle, asset mode). Save
		// records use import mode: their table is an encrypted file under persistentDataPath, and
		// a missing file starts an empty table.
		puzzleNodeDB = new Database<TreeNodeInfo>( "database/infolist.json", null, false );
		assetDB      = new Database<AssetNodeInfo>( "database/packagelist.json", null, false );
		puzzleSaveInfoDB = new Database<PuzzleSaveInfo>( Application.persistentDataPath + "/info.table", null, true );

		// mainTree comes from bundled data; the favourite and playing trees come from the files
		// written by ExportFavoriteTree and ExportPlayingTree.
		mainTree     = PuzzleTree.LoadTree("tree", null);
		favoriteTree = PuzzleTree.Import( Application.persistentDataPath + "/favorite.tree" );
		playingTree  = PuzzleTree.Import( Application.persistentDataPath + "/playing.tree" );

		// スタート時のPuzzleListのツリーはメインを表示する
		startInfo.currentTree = mainTree;

		// フォルダ作成
		MakeSaveFolder( "info" );
		// These folders have to exist before files are written into them; GetPuzzleMainSavePath
		// builds paths under "puzzle".
		MakeSaveFolder( "puzzle" );

		// グローバルセーブデータ読み込み
		try
		{
			// A missing or unreadable config.sav, such as on first launch, is logged, and the
			// defaults set above stay in place.
			string json = File.ReadAllText( GetGlobalSavePath() );
			if( json != null )
			{
				string decryptJson = Crypt.Decrypt( json );
				Jigsaw.SaveLoad.LoadGlobal( decryptJson );
			}
		}
		catch( Exception e )
		{
			Debug.LogError( e.Message );
		}
		// Counted after the load attempt, whether or not it succeeded, so each launch adds one.
		playCount++;

		// サウンドテーブル
		GameObject obj = new GameObject( "SoundTable" );
		obj.AddComponent<SoundTable2>();
		MakeSoundTable();

		// デバッグモードかどうか
		modeDebug = false;
		string key = "DEBUG_KEY_PLACEHOLDER";
		// Debug mode turns on only when debug.dat in the data folder decrypts to exactly the key
		// string; a missing file or any error leaves it off without logging.
		string debugpath = Application.dataPath + "/debug.dat";
		try
		{
			string json = System.IO.File.ReadAllText( debugpath );
			if( json != null )
			{
				string decryptJson = Crypt.Decrypt( json );
				if( decryptJson.Equals( key ) )
				{
					modeDebug = true;
				}
			}
		}
		catch( Exception )
		{
		}
	}



	//========================================
	//
	//
	//
	//========================================
	public void MakeSoundTable()
	{
		// If the saved folder name is not found, the first available folder is used and written
		// back into configInfo. For example, a saved "old" with folders ["default", "jazz"]
		// becomes "default". With no folders at all, the name is left unchanged.
		SoundTable2 sd = SoundTable2.Instance;
		// 現在のBGMフォルダ名称を見つけられないときは、リストの先頭フォルダとして記録し直す
		if( !sd.MakeTable( configInfo.bgmfolder ) )
		{
			List<string> folder = sd.GetBgmFolderList();
			if( folder.Count != 0 )
			{
				configInfo.bgmfolder = folder[0];
				sd.MakeTable( configInfo.bgmfolder );
			}
		}
	}



	//========================================
	//
	//
	//
	//========================================
	void MakeSaveFolder( string f )
	{
		// Creates the folder under persistentDataPath only when it is absent, so it can run on
		// every launch.
		string path = Application.persistentDataPath + "/" + f;
		if( !System.IO.Directory.Exists( path ) )
		{
			System.IO.Directory.CreateDirectory( path );
		}
	}




	//========================================
	//
	//
	//
	//========================================
	private string GetGlobalSavePath()
	{
		string f    = "/config.sav";
		string path = Application.persistentDataPath + f;
		return path;
	}



	//========================================
	//
	//
	//
	//========================================
	public void SaveGlobalData()
	{
		// The JSON from SaveLoad.SaveGlobal is encrypted and written to the same path Initialize
		// reads. Unlike that read, there is no try/catch here, so an I/O exception reaches the
		// caller.
		string json = Jigsaw.SaveLoad.SaveGlobal();

		if( json != null )
		{
			string encryptJson = Crypt.Encrypt( json );

			File.WriteAllText( GetGlobalSavePath(), encryptJson );
		}
	}



	//========================================
	//
	//
	//
	//========================================
	public string GetPuzzleMainSavePath( string asset_id, string puzzle_id )
	{
		// For asset "pack01" and puzzle "p01" this gives persistentDataPath +
		// "/puzzle/pack01_p01.sav".
		string f    = asset_id + "_" + puzzle_id + ".sav";
		string path = Application.persistentDataPath + "/puzzle/" + f;
		return path;
	}



	//========================================
	//
	//
	//
	//========================================
	public void AddFavorite( string id )
	{
		// Changes only the in-memory tree; it is kept across launches only after
		// ExportFavoriteTree runs.
		favoriteTree.AddNode( id );
	}



	//========================================
	//
	//
	//
	//========================================
	public void EraseFavorite( string id )
	{
		favoriteTree.DeleteNode( id );
	}



	//========================================
	//
	//
	//
	//========================================
	public void AddPlaying( string id )
	{
		// Likewise in memory only until ExportPlayingTree is called.
		playingTree.AddNode( id );
	}


	//========================================
	//
	//
	//
	//========================================
	public void ErasePlaying( string id )
	{
		playingTree.DeleteNode( id );
	}



	//========================================
	//
	//
	//
	//========================================
	public bool ExportFavoriteTree()
	{
		// Writes to the same file Initialize imports at startup.
		return favoriteTree.Export( Application.persistentDataPath + "/favorite.tree" );
	}



	//========================================
	//
	//
	//
	//========================================
	public bool ExportPlayingTree()
	{
		return playingTree.Export( Application.persistentDataPath + "/playing.tree" );
	}



	//========================================
	//
	//
	//
	//========================================
	public bool VerifyAssetBundle( string id )
	{
		// アセットバンドルDBが存在しない
		if( assetDB == null ) return false;

		// アセットバンドルDBからノード情報を取り出す
		AssetNodeInfo node = assetDB.GetInfo( id );

		// ノード情報が存在しない
		if( node == null ) return false;

		// DLC IDが設定されているなら、インストールされているかどうかを確認
		uint dlcid = node.GetDlcID();
		// An id of 0 skips the ownership check; any other id has to be reported installed by
		// SteamLib.
		if( dlcid != 0 )
		{
			// このアセットバンドルは購入してからプレイ可能
			if( !SteamLib.IsInstalled( dlcid ) ) return false;
		}

		// アセットバンドルファイルが存在しているかどうか
		string path = node.GetAssetPath();
		// Only the file's existence is checked; the bundle is not opened here.
		if( !File.Exists( path ) ) return false;

		// 開くことができる
		return true;
	}



	//========================================
	//
	//
	//
	//========================================
	public uint GetDLCID( string id )
	{
		// アセットバンドルDBが存在しない
		if( assetDB == null ) return 0;

		// アセットバンドルDBからノード情報を取り出す
		AssetNodeInfo node = assetDB.GetInfo( id );

		// ノード情報が存在しない
		if( node == null ) return 0;

		// 0 is returned both for an unknown id and for a record without a DLC id.
		return node.GetDlcID();
	}



	//========================================
	//
	//
	//
	//========================================
	public void OpenStore( string id )
	{
		// アセットバンドルDBが存在しない
		if( assetDB == null ) return;

		// アセットバンドルDBからノード情報を取り出す
		AssetNodeInfo node = assetDB.GetInfo( id );

		// ノード情報が存在しない
		if( node == null ) return;

		// DLC IDが設定されているなら、ストアを開く
		uint dlcid = node.GetDlcID();
		// Records without a DLC id open nothing.
		if( dlcid != 0 )
		{
			SteamLib.OpenStore( dlcid );
		}
	}



	//========================================
	//
	//
	//
	//========================================
	public void SetAchievement( TreeNodeInfo tni )
	{
		if( tni == null ) return;

		// 実績を解除する
		SteamLib.SetAchievement( tni.GetAchievementID() );
	}



	//========================================
	//
	//
	//
	//========================================
	public AssetBundle GetAssetBundle( string id )
	{
		// アセットバンドルDBが存在しない
		if( assetDB == null ) return null;

		// アセットバンドルDBからノード情報を取り出す
		AssetNodeInfo node = assetDB.GetInfo( id );

		// ノード情報が存在しない
		if( node == null ) return null;

		string path = node.GetAssetPath();

		// Loads the bundle again on every call and returns null for an unknown id. Nothing here
		// caches or unloads the result, so the caller holds the returned bundle.
		return AssetBundle.LoadFromFile( path );
	}



	//========================================
	//
	//
	//
	//========================================
	public Config CreateConfig()
	{
		Config Result = null;

		// Returns null when the prefab is missing. Otherwise the instance is returned inactive, so
		// its Start runs only once it is activated later.
		GameObject prefab = ( Resources.Load( "Prefab/Config" ) ) as GameObject;
		if( prefab != null )
		{
			GameObject gameObject = Instantiate( prefab );
			gameObject.name = "Config";
			Result = gameObject.GetComponent<Config>();
			gameObject.SetActive( false );
		}

		return Result;
	}



	//========================================
	//
	//
	//
	//========================================
	public Help CreateHelp()
	{
		Help Result = null;

		// Same pattern as CreateConfig; Help.Open activates the object itself.
		GameObject prefab = (Resources.Load("Prefab/Help" )) as GameObject;
		if( prefab != null )
		{
			GameObject gameObject = Instantiate( prefab );
			gameObject.name = "Help";
			Result = gameObject.GetComponent<Help>();
			gameObject.SetActive( false );
		}
		return Result;
	}



	void Awake()
	{
		// The first instance wins. A later copy, for example from loading a scene that contains
		// one, destroys its GameObject and skips Initialize.
		if( _instance == null )
		{
			_instance = this;
		}
		else if( _instance != this )
		{
			Destroy( gameObject );
			return;
		}

		// Keeps the manager and the data it loaded alive across scene changes.
		DontDestroyOnLoad( gameObject );

		Initialize();
	}



	void Start()
	{
		// 言語設定
		if( configInfo.language == LANGUAGE.Default )
		{
			// Fills in a language only when none is set. Japanese and the three Chinese variants
			// map to their own values, and every other system language maps to English. This runs
			// after Awake, so a language set during Initialize is kept.
			switch( Application.systemLanguage )
			{
				case SystemLanguage.Japanese:
					configInfo.language = LANGUAGE.Japanese;
					break;

				case SystemLanguage.ChineseSimplified:
				case SystemLanguage.ChineseTraditional:
				case SystemLanguage.Chinese:
					configInfo.language = LANGUAGE.Chinese;
					break;

				default:
					configInfo.language = LANGUAGE.English;
					break;
			}
		}
	}



	void Update()
	{

	}



	private static GameManager _instance = null;

	public Database<TreeNodeInfo> puzzleNodeDB;
	public PuzzleTree mainTree;
	public PuzzleTree favoriteTree;
	public PuzzleTree playingTree;

	public PuzzleMainInfo	puzzleMainInfo;
	public PuzzleStartInfo	startInfo;        // 遷移してきた時の情報
	public PuzzleClearInfo  clearInfo;        // クリアしたときの情報
	public ConfigInfo		configInfo;		  // 設定情報

	public Database<AssetNodeInfo> assetDB;

	public Database<PuzzleSaveInfo> puzzleSaveInfoDB;

	public string Version = "Ver. 1.00";

	public int playCount;       // このゲームを起動した回数
	public int playPuzzleCount;		// プレイしたパズルの数
	public bool firstHelp;		// ヘルプを見たかどうか
	public bool firstHelp2;     // ヘルプを見たかどうか2
	public bool modeDebug;      // デバッグモードかどうか
}
