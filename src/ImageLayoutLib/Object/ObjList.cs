/*
 * Lays out a list of slots, each an ObjLocator, and scrolls a window of data indices through them
 * by rotating slots. Create groups the Attrs by attr1: numeric keys are slot numbers and the key
 * "clip" defines a clip rectangle. AttachPanel loads the same panel into every slot and takes the
 * row height from the first one. Scroll and SetIndexArea assign data indices to slots and mark
 * them dirty. Update then reports each dirty slot through the registered callback, so the caller
 * fills slot content lazily, once per frame.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

namespace ImageLayoutLib.Object {
	public class ObjList : IILObject {
		public delegate void OnUpdateListCallback(string name,string subname,int idx);

		class Node {
			public int idx;
			public ObjLocator loc;
			/// <summary>
			/// Set when the slot's content must be refilled for its current idx; cleared in Update
			/// once the callback has run.
			/// </summary>
			public bool update;
		}

		private List<Node> Map;
		/// <summary>
		/// Home position of each row, in display order; Scroll places slots at these positions.
		/// </summary>
		private List<Vector2> NodePos;		// リスト構成物の相対座標
		private Rect clipArea;
		private OnUpdateListCallback UpdateListCB;
		private int listMin;
		private int listMax;
		private int listStartIndex;
		private float scrollPos;
		/// <summary>
		/// Row size from the first attached panel; its y is the step Scroll uses for smooth offset.
		/// </summary>
		private Vector2 sizeSel = Vector2.zero;

		public static GameObject Create(bool canvasmode, ImageLayout layout, string name, GameObject parent, List<Attr> info, Texture2D tex, Vector2 csize, float pri, int order) {
			if( info.Count==0 ) return null;
			GameObject obj;
			obj = new GameObject(name);
			obj.transform.SetParent(parent.transform);

			// \/\/\/ リストを作成
			ObjList olocs = obj.AddComponent<ObjList>();
			olocs.Map = new List<Node>();
			olocs.NodePos = new List<Vector2>();
			olocs.modeCanvas = canvasmode;
			olocs.nPriority = info[0].bi.pri;
			olocs.imageLayout = layout;
			olocs.clipArea = Rect.zero;

			// \/\/\/ ここからインスタンスの生成
			Dictionary<string,List<Attr>> f_map = new Dictionary<string,List<Attr>>();
			int n_max = -1;

			foreach( Attr item in info ) {
				if( !f_map.ContainsKey(item.attr1) ) f_map.Add(item.attr1,new List<Attr>());
				Attr a2 = new Attr();
				a2.attr1 = item.attr2;
				a2.attr2 = string.Empty;
				a2.bi = item.bi;
				f_map[item.attr1].Add(a2);
				if( item.attr1!="clip" ) {
					// Any key other than "clip" must parse as an integer, or int.Parse throws; the
					// largest value decides the slot count.
					int n = int.Parse(item.attr1);
					if( n>n_max ) n_max = n;
				} else {
					// The y value is flipped against the canvas height, so by is measured from the
					// top.
					olocs.clipArea = new Rect(item.bi.bx,csize.y-item.bi.by,item.bi.w,item.bi.h);
				}
			}
			// MAPを作る
			if( n_max!=-1 ) {
				// Slots are created for every number up to n_max, so missing numbers leave slots
				// whose loc stays null.
				for( int i=0; i<=n_max; i++ ) {
					Node node = new Node();
					node.idx = i;
					node.loc = null;
					node.update = false;
					olocs.Map.Add(node);
					olocs.NodePos.Add(Vector2.zero);
				}
			}
			// 各データを収容するロケータを配置する
			foreach( string k in f_map.Keys ) {
				if( k!="clip" ) {
					// Each slot's locator is built from the first Attr of its group and then moved
					// under the list object.
					GameObject go = ObjLocator.Create(canvasmode,layout,k,parent,f_map[k],tex,csize,pri,order);
					go.transform.SetParent(obj.transform);
					int n = int.Parse(k);
					if( olocs.Map[n].loc==null ) {
						olocs.Map[n].loc = go.GetComponent<ObjLocator>();
						if( olocs.Map[n].loc!=null ) {
							int idx = olocs.Map[n].idx;
							// Records the locator's local position as the home position for row n.
							olocs.NodePos[idx] = olocs.Map[n].loc.transform.localPosition;
						}
					}
				}
			}
			olocs.bVisible = true;
			olocs.bEnable = true;
			return obj;
		}

		/// <summary>
		/// パネルを結合する
		/// </summary>
		/// <param name="name"></param>
		public void AttachPanel(string name) {
			bool first = false;
			foreach( Node node in Map ) {
				if( node.loc!=null ) {
					node.loc.Attach(name);
					node.update = true;
					if( !first ) {
						// Later slots are assumed to share this size.
						sizeSel = node.loc.GetAttachSize();
						first = true;
					}
				}
			}
		}

		/// <summary>
		/// リストの内容を更新する
		/// </summary>
		public void UpdateList() {
			foreach( Node node in Map ) {
				node.update = true;
			}
		}

		public void RegistUpdateListCB(OnUpdateListCallback cb) {
			UpdateListCB = cb;
		}

		/// <summary>
		/// リストの内容充填を行うインデックスの割り当て。
		/// 基本は非選択パネルの枚数 ± 画面外の１枚分
		/// </summary>
		/// <param name="min"></param>
		/// <param name="max"></param>
		public void SetIndexArea(int min, int max) {
			listMin = min;
			listMax = max;
			int n = listStartIndex;
			// Gives consecutive data indices from min, starting at slot listStartIndex and
			// wrapping; with 4 slots and min=10 the slots get 10 to 13.
			for( int i=0; i<Map.Count; i++ ) {
				if( n>=Map.Count ) n = 0;
				Map[n].idx = listMin + i;
				n ++;
			}
		}

		public void Scroll(float pos) {
			scrollPos = pos;
			if( scrollPos<listMin ) scrollPos = listMin;
			if( scrollPos>listMax ) scrollPos = listMax;
			// The fractional part shifts the whole list by part of a row: pos=5.25 with row height
			// 100 moves it up 25.
			float sft = (scrollPos % 1) * sizeSel.y;
			transform.localPosition = new Vector3(0,sft,0);
			int si = (int)Mathf.Floor(scrollPos);
			// Slots rotate as the integer position advances: with 4 slots and pos=5.25, slot 1
			// gets index 5 at row 0, slot 2 gets 6, slot 3 gets 7, and slot 0 gets 8 at row 3.
			int ni = si % Map.Count;
			for( int i=0; i<Map.Count; i++ ) {
				if( ni>=Map.Count ) ni = 0;
				Map[ni].idx = si;
				ObjLocator loc = Map[ni].loc;
				if( loc!=null ) {
					loc.SetPosition((Vector3)NodePos[i]);
				}
				Map[ni].update = true;
				ni ++;
				si ++;
			}
		}

		void Start() {
			_Start();
		}

		void Update() {
			_Update();
			// 更新処理
			foreach( Node node in Map ) {
				if( node.loc!=null ) {
					if( node.update ) {
						// The flag is cleared only when a callback exists, so dirty slots wait
						// until one is registered.
						if( UpdateListCB!=null ) {
							UpdateListCB(gameObject.name,node.loc.gameObject.name,node.idx);
							node.update = false;
						}
					}
				}
			}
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
			foreach( Node node in Map ) {
				if( node.loc!=null ) {
					// The first path element selects a slot's locator by name; the remaining
					// elements are passed on to it.
					if( node.loc.name==name[0] ) {
						string[] sft = new string[(name.Length-1)];
						Array.Copy(name,1,sft,0,sft.Length);
						return node.loc.FindChild(sft);
					}
				}
			}
			return null;
		}

		public override List<IILObject> FindChildArray(string[] name) {
			return null;
		}

		/// <summary>
		/// スケールを指定する
		/// </summary>
		/// <param name="v"></param>
		public override void SetScale(Vector3 v) {
			foreach( Node node in Map ) {
				if( node.loc!=null ) {
					node.loc.SetScale(v);
				}
			}
		}
	}
}
