/*
 * Acts as an anchor point that loads other layouts by name and hosts them as children. Each loaded
 * ImageLayout is realized under this object and kept in AttachMap under its object's name. Its
 * actions are re-raised through this object's ActionFunc with the locator name prefixed. Lookups,
 * size queries and active, push and release checks are forwarded to the attached layouts.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace ImageLayoutLib.Object {
	public class ObjLocator : IILObject {
		/// <summary>
		/// Attached layouts keyed by the loaded GameObject's name; Detach, GetAttachSize(string)
		/// and the Find methods use that key.
		/// </summary>
		private Dictionary<string, ImageLayout> AttachMap;

		~ObjLocator() {
			foreach( ImageLayout layout in AttachMap.Values ) {
				if( !ReferenceEquals(layout,null) ) layout.Dispose();
			}
		}
		
		public static GameObject Create(bool canvasmode, ImageLayout layout, string name, GameObject parent, List<Attr> info, Texture2D tex, Vector2 csize, float pri, int order) {
			if( info.Count==0 ) return null;
			return Create(canvasmode,layout,name,parent,info[0],tex,csize,pri,order);
		}

		public static GameObject Create(bool canvasmode, ImageLayout layout, string name, GameObject parent, Attr info, Texture2D tex, Vector2 csize, float pri, int order) {
			GameObject obj;
			obj = new GameObject(name);
			obj.transform.SetParent(parent.transform);

			ObjLocator oloc = obj.AddComponent<ObjLocator>();
			oloc.nPriority = info.bi.pri;
			oloc.imageLayout = layout;
			oloc.modeCanvas = canvasmode;
			oloc.AttachMap = new Dictionary<string,ImageLayout>();

			if( canvasmode ) {
				// Canvas mode uses the offset as given; otherwise it is shifted by half the canvas
				// size. In both cases z is set to -pri.
				obj.transform.localPosition = new Vector3(info.bi.ox,info.bi.oy,-pri);
			} else {
				obj.transform.localPosition = new Vector3(info.bi.ox+csize.x/2,info.bi.oy+csize.y/2,-pri);
			}
			oloc.bVisible = true;
			return obj;
		}

		public GameObject Attach(string name) {
			// Loads with this locator's player count and the parent layout's macro table, so the
			// attached layout shares them.
			GameObject obj = ImageLayout.Load(name,playerCount,imageLayout.tableMacro,0f,true);
			if( obj!=null ) {
				obj.transform.SetParent(gameObject.transform);
				ImageLayout layout = obj.GetComponent<ImageLayout>();
				if( layout!=null ) {
					layout.Realize(modeCanvas,Vector2.zero,gameObject);
					// Routes the child's actions through OnActionChild so they reach this
					// locator's own ActionFunc.
					layout.RegistActionFunc(OnActionChild);
					// Dictionary.Add throws if a layout with the same object name is already
					// attached.
					AttachMap.Add(obj.name,layout);
				}
			}
			return obj;
		}

		public void Detach(string name) {
			if( AttachMap.ContainsKey(name) ) {
				ImageLayout layout = AttachMap[name];
				if( layout!=null ) {
					layout.Dispose();
					// Disposes the layout before destroying its GameObject, then drops the entry
					// even when the stored layout was null.
					Destroy(layout.gameObject);
				}
				AttachMap.Remove(name);
			}
		}

		public Vector2 GetAttachSize(string name) {
			Vector2 size = Vector2.zero;
			if( AttachMap.ContainsKey(name) ) {
				size = AttachMap[name].GetLocatorMapSize("_selsize");
				// Falls back to the whole canvas size when "_selsize" gives a zero width or
				// height.
				if( size.x==0 || size.y==0 ) {
					size = AttachMap[name].GetCanvasSize();
				}
			}
			return size;
		}

		public Vector2 GetAttachSize() {
			Vector2 size = Vector2.zero;
			// Uses only the first non-null layout in dictionary enumeration order, with the same
			// fallback as the named overload.
			foreach( ImageLayout layout in AttachMap.Values ) {
				if( layout!=null ) {
					size = layout.GetLocatorMapSize("_selsize");
					if( size.x==0 || size.y==0 ) {
						size = layout.GetCanvasSize();
					}
					break;
				}
			}
			return size;
		}

		public void OnActionChild(int player, ACTION act, string name) {
			if( ActionFunc!=null ) {
				// Qualifies the child name with the locator's: locator "item3" and child "btnOk"
				// give "item3.btnOk".
				string subname = gameObject.name+"."+name;
				ActionFunc(player,act,subname);
			}
		}

		void Start() {
			_Start();
		}

		void Update() {
			_Update();
		}

		/// <summary>
		/// 子オブジェクトを求める。
		/// name = 名前
		/// クラス名 
		/// </summary>
		/// <param name="name"></param>
		/// <returns></returns>
		public override IILObject FindChild(string[] name) {
			if( name.Length==0 ) return null;
			if( !AttachMap.ContainsKey(name[0]) ) return null;
			// A one-element path returns the IILObject on the attached layout's own GameObject;
			// longer paths search inside that layout.
			if( name.Length==1 ) {
				return AttachMap[name[0]].gameObject.GetComponent<IILObject>();
			} else {
				string[] sft = new string[(name.Length-1)];
				Array.Copy(name,1,sft,0,sft.Length);
				return AttachMap[name[0]].FindObject(sft);
			}
		}

		public override List<IILObject> FindChildArray(string[] name) {
			// An empty path gathers matches from every attached layout; a non-empty path whose
			// first element is not attached returns null.
			if( name.Length==0 ) {
				List<IILObject> all = new List<IILObject>();
				foreach( ImageLayout layout in AttachMap.Values ) {
					List<IILObject> find = layout.FindChildObjects(name);
					all.AddRange(find);
				}
				return all;
			} else {
				if( !AttachMap.ContainsKey(name[0]) ) return null;
				string[] sft = new string[(name.Length-1)];
				Array.Copy(name,1,sft,0,sft.Length);
				return AttachMap[name[0]].FindChildObjects(sft);
			}
		}

		/// <summary>
		/// ロケータ下位にあるオブジェクトについてアクティブ判定を実施する
		/// </summary>
		/// <param name="obj"></param>
		public override void CheckActive(int player, GameObject obj) {
			foreach( ImageLayout layout in AttachMap.Values ) {
				if( layout!=null ) {
					layout.CheckObjectActive(player,obj);
				}
			}
		}

		/// <summary>
		/// ロケータ下位にあるオブジェクトについてPush判定を実施する
		/// </summary>
		/// <param name="obj"></param>
		public override void CheckPush(int player, GameObject obj) {
			foreach( ImageLayout layout in AttachMap.Values ) {
				if( layout!=null ) {
					layout.CheckObjectPush(player,obj);
				}
			}
		}

		/// <summary>
		/// ロケータ下位にあるオブジェクトについてRelease判定を実施する
		/// </summary>
		/// <param name="obj"></param>
		public override void CheckRelease(int player, GameObject obj) {
			foreach( ImageLayout layout in AttachMap.Values ) {
				if( layout!=null ) {
					layout.CheckObjectRelease(player,obj);
				}
			}
		}
	}
}
