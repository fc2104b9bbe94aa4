/*
 * Maps string ids to small JSON records and loads them on demand. A Database wraps a
 * DatabaseTable, which is the id-to-path index. Records come from Resources or an AssetBundle, or,
 * in import mode, are read and written as encrypted files under the persistent data path. A
 * DatabaseTable is built from a JSON list that may pull in sub-lists. After loading, the list is
 * folded into a dictionary and dropped, and Export rebuilds it only to serialize. The remaining
 * classes are the record types stored through these databases and parsed with JsonUtility.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

//------------------------------------------------------------------------------
// 汎用データベース
//------------------------------------------------------------------------------
public class Database<InfoType>
{
	//========================================
	//
	//
	//
	//========================================
	public Database( string tablepath, AssetBundle ab, bool import = false )
	{
		// The mode and bundle stored here decide where every later GetInfo reads from. In import
		// mode tablepath is a file path; otherwise it is a Resources or bundle asset name.
		assetBundle	= ab;
		modeImport  = import;
		tablePath	= tablepath;

		if( modeImport )
		{
			// ファイルからインポート
			if( tablepath != null )
			{
				// The table file itself is decrypted before parsing, just like each record file in
				// import mode.
				DBTable = DatabaseTable.ImportFromFile( tablepath, true );
			}
		}
		else
		{
			// AssetBundleからロード
			if( tablepath != null )
			{
				DBTable = DatabaseTable.LoadTable( tablepath, ab );
			}
		}

		// 読み込みに失敗したら空のリストを作る
		if( DBTable == null )
		{
			// A null tablepath, a missing asset or a table that parses to null all end here, so
			// DBTable is never null afterwards and unknown ids simply return nothing.
			DBTable = new DatabaseTable();
		}
	}



	//========================================
	//
	//
	//
	//========================================
	public InfoType GetInfo( string id )
	{
		// Resolves the id to a relative path through the table, then reads JSON text from the
		// source fixed at construction and deserializes a new InfoType. A null id, an unknown id
		// or a missing asset gives default(InfoType), which is null for class types.
		if( id == null ) return default( InfoType );

		string path = DBTable.GetInfo( id );
		if( path == null ) { return default( InfoType ); }

		string json = null;
		if( modeImport )
		{
			// ファイルインポート
			string fullpath = Application.persistentDataPath + "/" + path;
			// For example, a table path of "info/p01.info" is read from persistentDataPath +
			// "/info/p01.info" and decrypted before parsing; a read error is logged and not
			// rethrown.
			try
			{
				json = File.ReadAllText( fullpath );
				if( json != null )
				{
					json = Crypt.Decrypt( json );
				}
			}
			catch( Exception e )
			{
				Debug.LogError( e.Message );
			}
		}
		else
		{
			TextAsset asset = null;
			if( assetBundle == null )
			{
				// With no bundle the path goes to Resources.Load, which takes a path relative to a
				// Resources folder without file extension.
				asset = Resources.Load( path, typeof( TextAsset ) ) as TextAsset;
			}
			else
			{
				asset = assetBundle.LoadAsset( path, typeof( TextAsset ) ) as TextAsset;
			}

			if( asset == null ) { return default( InfoType ); }

			json = asset.text;
		}

		InfoType info = JsonUtility.FromJson<InfoType>( json );

		return info;
	}



	//========================================
	//
	//
	//
	//========================================
	public void AddInfo( string id, string folder, InfoType info )
	{
		// Only import mode adds records; in Resources or bundle mode this call does nothing.
		if( modeImport )
		{
			// ファイルインポート
			string path     = folder + "/" + id + ".info";
			// For id "p01" and folder "info", the stored path is "info/p01.info" and the file goes
			// to persistentDataPath/info/p01.info. The folder has to exist already, otherwise
			// WriteAllText throws and the error is logged.
			string fullpath = Application.persistentDataPath + "/" + path;

			// The entry goes into the table before the file is written and stays there even if the
			// write below fails. For an id already present, the table keeps its earlier path.
			DBTable.AddInfo( id, path );

			try
			{
				string json = JsonUtility.ToJson( info );
				if( json != null )
				{
					json = Crypt.Encrypt( json );
					File.WriteAllText( fullpath, json );
				}
			}
			catch( Exception e )
			{
				Debug.LogError( e.Message );
			}
		}
	}



	//========================================
	//
	//
	//
	//========================================
	public void FlushList()
	{
		// Writes the in-memory table, including entries added by AddInfo, back to the path given
		// at construction, encrypted. Without this call, new entries last only for the session.
		DBTable.Export( tablePath, true );
	}



	//========================================
	//
	//
	//
	//========================================
	DatabaseTable DBTable;
	/// <summary>
	/// Set once in the constructor and not reassigned.
	/// </summary>
	AssetBundle assetBundle;
	bool modeImport;
	string tablePath;
}




//------------------------------------------------------------------------------
// データベースのリストファイル
//------------------------------------------------------------------------------
[System.Serializable]

public class DatabaseTable
{
	//========================================
	//
	//
	//
	//========================================
	[System.Serializable]
	public class DBTableNode
	{
		//========================================
		//
		//
		//
		//========================================
		[SerializeField]
		public string id;       // ID

		/// <summary>
		/// Each node pairs a record id with the relative path of its record file; after loading,
		/// info already has the table's basedir prepended.
		/// </summary>
		[SerializeField]
		public string info;     // infoファイルへのパス
	}



	//========================================
	//
	//
	//
	//========================================
	public DatabaseTable()
	{
		// Starts empty; the static loaders replace Map with their own dictionary when they build
		// one.
		Map = new Dictionary<string, string>();
	}



	//========================================
	//
	//
	//
	//========================================
	public static DatabaseTable LoadTable( string path, AssetBundle ab, bool makemap = true )
	{
		// Reads the table JSON from the bundle if one is given, otherwise from Resources, and
		// returns null when the asset is missing. Sub-lists are loaded recursively with makemap
		// false so they keep their node list for merging; only the outermost call builds Map.
		TextAsset asset = null;
		if( ab != null )
		{
			asset = ab.LoadAsset( path, typeof( TextAsset ) ) as TextAsset;
		}
		else
		{
			asset = Resources.Load( path, typeof( TextAsset ) ) as TextAsset;
		}

		if( asset == null ) return null;

		// Only basedir, sublist and list come from the JSON; Map is NonSerialized and is filled
		// below.
		DatabaseTable table = JsonUtility.FromJson<DatabaseTable>( asset.text );
		if( table != null )
		{
			// なぜかリストがNULLになることがあるので、その時は空のリストを作る
			if( table.list == null ) { table.list = new List<DBTableNode>(); }

			// ベースディレクトリを付け加える
			foreach( DBTableNode node in table.list )
			{
				// Example: basedir "puzzle/" and info "p01.info" give "puzzle/p01.info". The
				// concatenation adds no separator, so basedir carries its own trailing slash.
				node.info = table.basedir + node.info;
			}

			// サブリストが指定されているなら読み込む
			if( table.sublist != null )
			{
				// サブリストのベースディレクトリを作る
				string basedir = Path.GetDirectoryName( path );

				// Sub-list paths are relative to the parent table's folder: for path
				// "database/infolist.json" and entry "sub.json", the child loads from
				// "database/sub.json", and its own sub-lists resolve against that folder in turn.
				// Each child applies its own basedir before its nodes are merged, and a missing
				// child yields null, which MergeList ignores.
				foreach( string p in table.sublist )
				{
					// 子jsonへのパスを作成
					string sublistpath = basedir + "/" + p;

					// 子jsonを読み込み
					DatabaseTable subtable = DatabaseTable.LoadTable( sublistpath, ab, false );

					// 読み込んだリストを結合する
					table.MergeList( subtable );
				}
			}

			// マップを作る(jsonから取ったリストはキーの重複チェックをしていないので、ここで行う)
			if( makemap )
			{
				// Duplicate ids across the parent and all merged sub-lists are logged, and the
				// first one in list order wins. Parent nodes come before sub-list nodes.
				table.Map = new Dictionary<string, string>();
				foreach( DBTableNode node in table.list )
				{
					if( table.Map.ContainsKey( node.id ) )
					{
						Debug.LogError( "ID [" + node.id + "] が重複しています" );
					}
					else
					{
						table.Map.Add( node.id, node.info );
					}
				}

				// リストはもういらない
				table.list.Clear();
				// With list null, MergeList on this table does nothing, so all merging has to
				// happen before this point.
				table.list = null;
			}
		}

		return table;
	}



	//========================================
	//
	//
	//
	//========================================
	public static DatabaseTable ImportFromFile( string path, bool crypt )
	{
		// Parses like LoadTable but from a file on disk, optionally decrypted, and ignores
		// sublist. Unlike LoadTable, it builds Map and drops list whenever parsing succeeds.
		DatabaseTable table = null;

		try
		{
			string json = File.ReadAllText( path );

			if( crypt )
			{
				json = Crypt.Decrypt( json );
			}
			table = JsonUtility.FromJson<DatabaseTable>( json );
			if( table != null )
			{
				// なぜかリストがNULLになることがあるので、その時は空のリストを作る
				if( table.list == null ) { table.list = new List<DBTableNode>(); }

				// ベースディレクトリを付け加える
				foreach( DBTableNode node in table.list )
				{
					// Export writes an empty basedir, so on re-import this prefix is empty and the
					// stored paths come back unchanged.
					node.info = table.basedir + node.info;
				}

				table.Map = new Dictionary<string, string>();

				foreach( DBTableNode node in table.list )
				{
					if( table.Map.ContainsKey( node.id ) )
					{
						Debug.LogError( "ID [" + node.id + "] が重複しています" );
					}
					else
					{
						table.Map.Add( node.id, node.info );
					}
				}

				table.list.Clear();
				table.list = null;
			}
		}
		catch( Exception e )
		{
			Debug.LogError( e.Message );

			// Any exception, including a missing file on first launch, yields an empty table with
			// an empty Map rather than null.
			table      = new DatabaseTable();
			table.Map  = new Dictionary<string, string>();
			table.list = null;
		}

		return table;
	}



	//========================================
	//
	//
	//
	//========================================
	public bool Export( string path, bool crypt )
	{
		// Map is NonSerialized, so it is copied back into list only for ToJson. The entry order
		// follows dictionary enumeration. The paths in Map already carry basedir, so none is
		// written.
		basedir = string.Empty;
		list = new List<DBTableNode>();
		foreach( KeyValuePair<string, string> pair in Map )
		{
			DBTableNode node = new DBTableNode();
			node.id   = pair.Key;
			node.info = pair.Value;
			list.Add( node );
		}

		// Result turns true only after WriteAllText returns; a serialization or I/O exception is
		// logged and Result stays false.
		bool Result = false;
		try
		{
			string json = JsonUtility.ToJson( this );
			if( json != null )
			{
				if( crypt )
				{
					json = Crypt.Encrypt( json );
				}

				File.WriteAllText( path, json );
				Result = true;
			}
		}
		catch( Exception e )
		{
			Debug.LogError( e.Message );
		}

		// The temporary list is dropped again so Map stays the only copy; basedir remains empty on
		// this instance after the call.
		list.Clear();
		list = null;

		return Result;
	}



	//========================================
	//
	//
	//
	//========================================
	public string GetInfo( string id )
	{
		// Returns null for an id not in the table, which Database.GetInfo turns into a default
		// record.
		if( !Map.ContainsKey( id ) ) { return null; }

		return Map[id];
	}



	//========================================
	//
	//
	//
	//========================================
	public void AddInfo( string id, string info )
	{
		// Adding an id that already exists is ignored rather than overwriting it, matching the
		// first-wins rule used when the map is built from JSON.
		if( !Map.ContainsKey( id ) )
		{
			Map.Add( id, info );
		}
	}



	//========================================
	//
	//
	//
	//========================================
	void MergeList( DatabaseTable src )
	{
		// Appends the source nodes after this table's own, so when the map is built afterwards, an
		// earlier node wins any id clash.
		if( src == null ) return;
		if( src.list == null ) return;
		if( list == null ) return;

		list.AddRange( src.list );
	}



	//========================================
	//
	//
	//
	//========================================
	[SerializeField]
	private string basedir;           // 記録されているファイルへのパスのベースディレクトリのパス(AssetDatabase上)
	[SerializeField]
	private List<string> sublist;     // サブリストへのパス(これを先に処理)
	[SerializeField]
	private List<DBTableNode> list;   // ここにリストとして保持しているテーブルデータがここに入る

	/// <summary>
	/// Holds id to record path after loading; every lookup and every export goes through it.
	/// </summary>
	[System.NonSerialized]
	private Dictionary<string, string> Map;		// ここにマップとしてハッシュのデータを作る
}




//------------------------------------------------------------------------------
// AssetBundleの情報
//------------------------------------------------------------------------------
[System.Serializable]

public class AssetNodeInfo
{
	//========================================
	//
	//
	//
	//========================================
	public AssetNodeInfo()
	{

	}



	//========================================
	//
	//
	//
	//========================================
	public string GetDirectory()
	{
		// An empty dir means the bundle sits under StreamingAssets; otherwise dir is relative to
		// Application.dataPath, so dir "Bundles" gives dataPath + "/Bundles".
		if( dir == string.Empty ) { return Application.streamingAssetsPath; }
		else { return Application.dataPath + "/" + dir; }
	}



	//========================================
	//
	//
	//
	//========================================
	public string GetAssetName()
	{
		return asset;
	}



	//========================================
	//
	//
	//
	//========================================
	public uint GetDlcID()
	{
		return dlcid;
	}



	//========================================
	//
	//
	//
	//========================================
	public string GetAssetPath()
	{
		// Combined with the asset name, "Bundles" and "pack01" give dataPath + "/Bundles/pack01";
		// GameManager checks and loads bundles at this path.
		return GetDirectory() + "/" + GetAssetName();
	}



	//========================================
	//
	//
	//
	//========================================
	[SerializeField]
	private string dir;   // アセットバンドルが置かれているディレクトリがAssets/下を起点にしたパス

	[SerializeField]
	private string asset;   // アセットバンドル名

	[SerializeField]
	private uint dlcid;     // DLCのID

	[System.NonSerialized]
	private bool verification;  // GetDirectory等を使用する前に一度だけアセットバンドルの整合性をチェックする
}



//------------------------------------------------------------------------------
// アセットバンドルのパズル情報
//------------------------------------------------------------------------------
[System.Serializable]

public class PuzzleInfo
{
	//========================================
	//
	//
	//
	//========================================
	[System.Serializable]
	public class Mode
	{
		//========================================
		//
		//
		//
		//========================================
		[SerializeField]
		public string nameMain;    // マスクをかけた通常画像
		public string nameMask;    // 光っているマスク
		public string nameFrame;   // 枠画像
		public string nameFull;    // 完成図

		public int blockWidth;     // ブロックの横分割数
		public int blockHeight;    // ブロックの縦分割数

		public int frameX;         // フレーム矩形のx位置
		public int frameY;         // フレーム矩形のy位置
		public int frameW;         // フレームの幅
		public int frameH;         // フレームの高さ

		public int maskW;          // マスク(パズル画像)の幅
		public int maskH;          // マスク(パズル画像)の高さ
	}



	//========================================
	//
	//
	//
	//========================================
	[SerializeField]
	public List<Mode> mode;

	/// <summary>
	/// Not serialized, so it is null after loading until some code assigns one of the mode entries.
	/// </summary>
	[System.NonSerialized]
	public Mode current;
}




//------------------------------------------------------------------------------
// プレイ状況などの保存用
//------------------------------------------------------------------------------
[System.Serializable]
public class PuzzleSaveInfo
{
	//========================================
	//
	//
	//
	//========================================
	public void Reset()
	{
		// Puts a record back to its never-played state: three false slots in each clear list,
		// selection and seed zeroed, and the record marked as new.
		play              = false;
		clear_fix         = new List<bool>();
		clear_rot         = new List<bool>();
		for( int i=0; i<3; ++i )
		{
			clear_fix.Add( false );
			clear_rot.Add( false );
		}
		piece_idx         = 0;
		arrangement       = 0;
		favorite          = false;

		isNew             = true;
	}



	//========================================
	//
	//
	//
	//========================================
	public bool IsNew()
	{
		return isNew;
	}



	//========================================
	//
	//
	//
	//========================================
	public void ClearNew()
	{
		isNew = false;
	}



	//========================================
	//
	//
	//
	//========================================
	public bool IsClear()
	{
		// いずれかのパターンがクリアされていたら true
		foreach( bool f in clear_fix )
		{
			// A puzzle counts as cleared when any slot of either list is true, whether fixed or
			// rotation clears.
			if( f ) { return true; }
		}
		foreach( bool f in clear_rot )
		{
			if( f ) { return true; }
		}

		return false;
	}



	//========================================
	//
	//
	//
	//========================================
	[SerializeField]
	public bool play;                       // プレイ状態
	public int  piece_idx;                  // 前回選択したモード

	public List<bool> clear_fix;            // クリアフラグ
	public List<bool> clear_rot;            // クリアフラグ(回転)
	public int arrangement;                 // ピースのランダム配置のシード値
	public bool favorite;                   // お気に入りかどうか

	/// <summary>
	/// Private and not marked SerializeField, so JsonUtility neither writes nor reads it. A record
	/// loaded from disk reports IsNew false; only Reset makes it true.
	/// </summary>
	private bool isNew;
}



//------------------------------------------------------------------------------
// ツリーノード情報
//------------------------------------------------------------------------------
[System.Serializable]
public class TreeNodeInfo
{
	//========================================
	//
	//
	//
	//========================================
	[System.Serializable]
	public class Piece
	{
		//========================================
		//
		//
		//
		//========================================
		[SerializeField]
		public int width;

		[SerializeField]
		public int height;
	}


	//========================================
	//
	//
	//
	//========================================
	[System.Serializable]
	public class Info
	{
		//========================================
		//
		//
		//
		//========================================
		[System.Serializable]
		public class InfoObj
		{
			[SerializeField]
			public string type;         // タイプ("text", "image", "link")
			public int size;            // タイプがimageの場合のサイズ
			public List<string> text;   // タイプがtextの場合のテキスト
			public string link;         // タイプがlinkの場合、リンク先のURL
		}

		//========================================
		//
		//
		//
		//========================================
		public string GetThumbnail()
		{
			return thumbnail;
		}



		//========================================
		//
		//
		//
		//========================================
		public string GetTitle()
		{
			return title;
		}



		//========================================
		//
		//
		//
		//========================================
		public string GetPreview()
		{
			return preview;
		}



		//========================================
		//
		//
		//
		//========================================
		public string GetText()
		{
			// Uses LANGUAGE as the index (English 0, Chinese 1, Japanese 2) and falls back to
			// entry 0 when the list is shorter. For example, with two entries and Japanese
			// selected, Count 2 <= 2, so text[0] is returned. An empty list gives the empty
			// string.
			if( text.Count == 0 )
			{
				return string.Empty;
			}
			int LangIndex = (int) GameManager.Instance.configInfo.language;
			if( text.Count <= LangIndex )
			{
				return text[0];
			}
			return text[LangIndex];
		}



		//========================================
		//
		//
		//
		//========================================
		public string GetTextImage()
		{
			// Same selection rule as GetText, applied to the per-language image names.
			if( textimg.Count == 0 )
			{
				return string.Empty;
			}
			int LangIndex = (int)GameManager.Instance.configInfo.language;
			if( textimg.Count <= LangIndex )
			{
				return textimg[0];
			}
			return textimg[LangIndex];
		}



		//========================================
		//
		//
		//
		//========================================
		public int GetInformationType()
		{
			return info_type;
		}



		//========================================
		//
		//
		//
		//========================================
		public string GetInformationTitleImage()
		{
			return info_titleimg;
		}



		//========================================
		//
		//
		//
		//========================================
		public List< string > GetInformationThumbnails()
		{
			return info_thumbnails;
		}



		//========================================
		//
		//
		//
		//========================================
		public string GetCopyright()
		{
			return copyright;
		}



		//========================================
		//
		//
		//
		//========================================
		public int GetPuzzleCount()
		{
			return puzzle_count;
		}



		//========================================
		//
		//
		//
		//========================================
		public void SetPuzzleCount( int cnt )
		{
			puzzle_count = cnt;
		}



		//========================================
		//
		//
		//
		//========================================
		public TreeNodeInfo.Piece GetPieceInfo( int idx )
		{
			// An index past the end returns null instead of throwing.
			if( idx >= piece.Count ) return null;
			return piece[idx];
		}



		//========================================
		//
		//
		//
		//========================================
		public List<TreeNodeInfo.Info.InfoObj> GetInfoObj()
		{
			return info_obj;
		}



		//========================================
		//
		//
		//
		//========================================
		[SerializeField]
		private string thumbnail;   // サムネイル画像名

		[SerializeField]
		private string preview;		// プレビュー画像(パズルを選択すると表示される)

		[SerializeField]
		private string title;		// タイトル

		[SerializeField]
		private List<string> text;	// 解説テキスト(言語分)
		[SerializeField]
		private List<string> textimg;	// 解説テキストの画像(言語分)

		[SerializeField]
		private int info_type;          // 追加情報のタイプ（0=制限なし, 1=すぐ近くにある, 2=倉庫）

		[SerializeField]
		private string info_titleimg;   // 追加情報を見れるようになったときのタイトル画像名

		[SerializeField]
		private List< string > info_thumbnails;	// 追加情報のサムネイル画像

		[SerializeField]
		private List< InfoObj > info_obj;		// 追加情報をクリックしたときのイベント

		[SerializeField]
		private string copyright;		// 著作権表記

		/// <summary>
		/// Filled in at run time through SetPuzzleCount and not stored in the JSON.
		/// </summary>
		[System.NonSerialized]
		private int puzzle_count;       // このパスの下にあるパズルの個数

		[SerializeField]
		private List<Piece> piece;      // パズルのピースの分割数
	}




	//========================================
	//
	//
	//
	//========================================
	public string GetPackageID()
	{
		return package_id;
	}



	//========================================
	//
	//
	//
	//========================================
	public string GetAssetID()
	{
		return asset_id;
	}



	//========================================
	//
	//
	//
	//========================================
	public string GetPuzzleID()
	{
		return puzzle_id;
	}



	//========================================
	//
	//
	//
	//========================================
	public string GetAchievementID()
	{
		return achievement;
	}



	//========================================
	//
	//
	//
	//========================================
	public List<string> GetAchievementCondition()
	{
		return achievement_condition;
	}



	//========================================
	//
	//
	//
	//========================================
	public Info GetInfo()
	{
		return info;
	}



	//========================================
	//
	//
	//
	//========================================
	public string GetDatabaseID()
	{
		return dbid;
	}



	//========================================
	//
	//
	//
	//========================================
	public void SetDatabaseID( string id )
	{
		dbid = id;
	}



	//========================================
	//
	//
	//
	//========================================
	public bool IsPuzzleNode()
	{
		// A node with a non-empty puzzle_id is a single puzzle.
		return puzzle_id == string.Empty ? false : true;
	}



	//========================================
	//
	//
	//
	//========================================
	public bool IsPackageNode()
	{
		// A package node names a bundle but no puzzle; a node with both ids empty is neither a
		// package nor a puzzle.
		return ( ( asset_id != string.Empty ) && ( puzzle_id == string.Empty ) ) ? true : false;
	}



	//========================================
	//
	//
	//
	//========================================
	[SerializeField]
	private string package_id;     // パッケージ名

	[SerializeField]
	private string asset_id;       // アセットバンドル名

	[SerializeField]
	private string puzzle_id;      // パズル名

	[SerializeField]
	private string achievement;    // 入手する実績

	// 実績解除条件
	[SerializeField]
	private List<string> achievement_condition;

	[SerializeField]
	private Info info;				// info

	/// <summary>
	/// Not in the JSON; set through SetDatabaseID, because the record body does not contain the key
	/// it was looked up by.
	/// </summary>
	[System.NonSerialized]
	private string dbid;            // Databaseに登録されているID
}
