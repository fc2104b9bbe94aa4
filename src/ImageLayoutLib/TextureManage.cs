/*
 * Caches parsed layout files and their textures under a lowercase name, through one static
 * instance. Load reads a JSON layout and sorts its blocks by priority. It then groups the center
 * blocks into a map keyed by the name and block type taken from each block's file name, loads the
 * texture with the same name and stores the result. Find returns a cached entry, and Release
 * removes one so the next Load reads it again.
 */
using System.Collections.Generic;
using UnityEngine;

namespace ImageLayoutLib
{
	// テクスチャの生成、参照、解放を管理する
	public class TextureManage
	{
		private static TextureManage _Instance = new TextureManage();

		private Dictionary<string, NODE> TexMap;

		public class NODE
		{
			/// <summary>
			/// Attribute lists per block, in ascending priority because the blocks are sorted
			/// before they are added.
			/// </summary>
			public Dictionary<BlockNode, List<Attr>> Map;
			public Texture2D Tex;
			public LayoutInfo Info;

			public NODE()
			{
				Map = new Dictionary<BlockNode, List<Attr>>();
				Tex = null;
			}
			~NODE()
			{
				Tex = null;
			}

			public List<Attr> Search(string name)
			{
				// Matches on name only; if two keys share a name but differ in type, which one is
				// returned depends on the dictionary's enumeration order.
				foreach (BlockNode key in Map.Keys)
				{
					if (key.name == name)
					{
						return Map[key];
					}
				}
				return null;
			}

		}

		public TextureManage()
		{
			TexMap = new Dictionary<string, NODE>();
		}

		// シングルトンインスタンスの取得
		public static TextureManage Instance
		{
			get { return _Instance; }
		}

		~TextureManage()
		{}


		// 画像レイアウトとテクスチャを読み込む
		public NODE Load(string name)
		{
			string n = name.ToLower();
			if (TexMap.ContainsKey(n))
			{
				return TexMap[n];
			}
			
			NODE node = new NODE();
			

			// 画像レイアウトの読み込み
			TextAsset file = Resources.Load(name + ".json") as TextAsset;
			// A missing layout returns null and caches nothing, so a later Load tries again.
			if (file == null) return null;

			node.Info = JsonUtility.FromJson<LayoutInfo>(file.text);

			// 描画優先度毎の表示テーブルの作成
			node.Info.Block.Sort((LayoutInfo.BlockInfo a, LayoutInfo.BlockInfo b) => { return a.pri - b.pri; });
			// Only CenterBlock is put into the map below; this sort keeps each list's attributes
			// in ascending pri.
			node.Info.CenterBlock.Sort((LayoutInfo.BlockInfo a, LayoutInfo.BlockInfo b) => { return a.pri - b.pri; });

			foreach (LayoutInfo.BlockInfo b in node.Info.CenterBlock)
			{
				string nm;
				BLOCKTYPE type;
				string attr1;
				string attr2;

				BlockNode bn = new BlockNode();
				Attr attr = new Attr();

				GetType(b.filename, out nm, out type, out attr1, out attr2);

				bn.name = nm;
				bn.type = type;
				// Blocks whose keys are equal by the dictionary's comparison share one list.
				if (!node.Map.ContainsKey(bn))
				{
					node.Map.Add(bn, new List<Attr>());
				}

				attr.attr1 = attr1;
				attr.attr2 = attr2;
				attr.bi = b;

				node.Map[bn].Add(attr);
			}
			
			// The texture path keeps the caller's case, while the cache key is lowercase.
			node.Tex = Resources.Load(name) as Texture2D;

			TexMap.Add(n, node);
			return node;
		}

		public NODE Find(string name)
		{
			string n = name.ToLower();
			if (TexMap.ContainsKey(n))
			{
				return TexMap[n];
			}
			return null;
		}

		public void Release(string name)
		{
			string n = name.ToLower();
			if (TexMap.ContainsKey(n))
			{
				TexMap.Remove(n);
			}
		}

		/// <summary>
		/// Splits a block file name on dots: "ok.button.a.b" gives name ok, type BUTTON, a1 a and
		/// a2 b. A missing or unknown type stays IMAGE, missing attributes stay empty, and parts
		/// after the fourth are ignored.
		/// </summary>
		private void GetType(string name, out string n, out BLOCKTYPE t, out string a1, out string a2)
		{
			n = string.Empty;
			t = BLOCKTYPE.IMAGE;
			a1 = string.Empty;
			a2 = string.Empty;

			string[] names = name.Split('.');
			if (names.Length == 0) return;

			n = names[0];

			if (names.Length >= 2)
			{
				if (names[1] == "image") t = BLOCKTYPE.IMAGE;
				if (names[1] == "imgdic") t = BLOCKTYPE.IMGDIC;
				if (names[1] == "button") t = BLOCKTYPE.BUTTON;
				if (names[1] == "text") t = BLOCKTYPE.TEXT;
				if (names[1] == "checkbox") t = BLOCKTYPE.CHECKBOX;
				if (names[1] == "radio") t = BLOCKTYPE.RADIO;
				if (names[1] == "locator") t = BLOCKTYPE.LOCATOR;
				if (names[1] == "plane") t = BLOCKTYPE.PLANE;
				if (names[1] == "roundbutton") t = BLOCKTYPE.ROUNDBUTTON;
				if (names[1] == "map") t = BLOCKTYPE.MAP;
				if (names[1] == "cursor") t = BLOCKTYPE.CURSOR;
				if (names[1] == "inputtext") t = BLOCKTYPE.INPUTTEXT;
				if (names[1] == "elltext") t = BLOCKTYPE.ELLTEXT;
				if (names[1] == "list") t = BLOCKTYPE.LIST;
				if (names[1] == "pushbox") t = BLOCKTYPE.PUSHBOX;
				if (names[1] == "transbutton") t = BLOCKTYPE.TRANSBUTTON;
				if (names[1] == "sprite") t = BLOCKTYPE.SPRITE;
				if (names[1] == "mask") t = BLOCKTYPE.MASK;

			}

			if (names.Length >= 3)
			{
				a1 = names[2];
			}
			if (names.Length >= 4)
			{
				a2 = names[3];
			}
			
		}
	}
}
