/*
 * Builds a check box from layout attribute entries sorted by the first letter of attr1. B entries
 * become base images, M entries check marks and T entries text, each a hidden child keyed by its
 * full attr1. An entry named area adds a trigger BoxCollider to the root for hit testing.
 * SetActive(string) shows one base image for the state, the mark when checked, and the text.
 * CheckPush toggles the checked flag, CheckActive switches between N and H, and CheckRelease sends
 * DECIDE while highlighted.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace ImageLayoutLib.Object
{
	public class ObjCheckBox : IILObject
	{
		private Dictionary<string, IILObject> Base;
		private Dictionary<string, IILObject> Mark;
		private Dictionary<string, IILObject> Text;
		private bool bActive;
		private bool bChecked;
		/// <summary>
		/// In radio mode a press only ever checks the box; unchecking is left to SetCheck.
		/// </summary>
		private bool bModeRadio = false;

		/// <summary>
		/// ヒエラルキーを作る
		/// </summary>
		/// <param name="info">編集ツールのレイアウト情報</param>
		/// <param name="tex">生成オブジェクトの元テクスチャ</param>
		/// <param name="csize">キャンバスサイズ (幅、高さ)</param>
		/// <param name="pri">画像ブロック毎のプライオリティオフセットのかける値</param>
		public static GameObject Create( bool canvasmode, ImageLayout layout, string name, GameObject parent, List<Attr> info, Texture2D tex, Vector2 csize, float pri, int order )
		{
			if (info.Count == 0)
			{
				return null;
			}
			GameObject obj = new GameObject(name);
			obj.transform.SetParent(parent.transform);
			ObjCheckBox btn = obj.AddComponent<ObjCheckBox>();
			btn.Base = new Dictionary<string, IILObject>();
			btn.Mark = new Dictionary<string, IILObject>();
			btn.Text = new Dictionary<string, IILObject>();
			btn.modeCanvas = canvasmode;
			btn.ActionFunc = null;
			btn.nPriority = info[0].bi.pri;
			btn.bModeRadio = false;
			btn.imageLayout = layout;
			btn.bChecked = false;
			foreach (var a in info)
			{
				if (a.attr1[0] == 'B')
				{
					GameObject o = ObjImage.Create( canvasmode, layout, a.attr1, parent, a, tex, csize, pri, order );
					o.transform.SetParent(obj.transform);
					o.SetActive(false);
					btn.Base.Add(a.attr1, o.GetComponent<ObjImage>());
				}
				else if (a.attr1[0] == 'M')
				{
					GameObject mo = ObjImage.Create( canvasmode, layout, a.attr1, parent, a, tex, csize, pri, order );
					mo.transform.SetParent(obj.transform);
					mo.SetActive(false);
					btn.Mark.Add(a.attr1, mo.GetComponent<ObjImage>());
				}
				else if (a.attr1[0] == 'T')
				{
					GameObject mo = ObjText.Create( canvasmode, layout, a.attr1, parent, a, tex, csize, pri, order );
					mo.transform.SetParent(obj.transform);
					mo.SetActive(false);
					btn.Text.Add(a.attr1, mo.GetComponent<ObjText>());
				}
				else if (a.attr1 == "area")
				{
					// The collider covers w by h from the local origin: for w 200 and h 40, size
					// (200, 40, 0) with centre (100, 20, 0).
					BoxCollider box = obj.AddComponent<BoxCollider>();
					box.isTrigger = true;
					box.size = new Vector3(a.bi.w, a.bi.h, 0);
					box.center = new Vector3(box.size.x * 0.5f, box.size.y * 0.5f, 0);
					// box.transform is the check box root, so this places the whole check box at
					// (ox, oy, pri).
					box.transform.localPosition = new Vector3(a.bi.ox, a.bi.oy, pri);
				}
			}
			// Called after all entries are added so the BN base image and T text are visible from
			// the start; the mark stays hidden because bChecked is false.
			btn.SetActive( "N" );
			btn.bActive = false;
			btn.bVisible = true;
			btn.bEnable = true;
			return obj;
		}
		/// <summary>
		/// チェックボックスの動作許可設定
		/// </summary>
		/// <param name="e">true or false</param>
		public override void Enable( bool e )
		{
			bEnable = e;
			// Disabling shows the G state and clears highlight; re-enabling shows N even if the
			// box was highlighted before.
			if( e ) {
				SetActive("N");
			}
			else {
				SetActive("G");
				bActive = false;
			}
		}
		public void SetRadioMode()
		{
			bModeRadio = true;
		}
		public void SetCheck( bool c )
		{
			// Redraws at once so the mark matches the new value in the current highlight state.
			bChecked = c;
			if( bActive ) {
				SetActive("H");
			}
			else {
				SetActive("N");
			}
		}
		public bool IsChecked()
		{
			return bChecked;
		}
		void Start()
		{
			_Start();
		}
		void Update()
		{
			_Update();
		}
		/// <summary>
		/// チェックボックスのアクティブチェック時の処理
		/// プレイヤー操作に関する処理のひとつ
		/// </summary>
		public override void CheckActive( int player, GameObject obj )
		{
			if( !bEnable ) {
				return;
			}
			if( bDisableAtMotion && IsPlayMotion() ) {
				return;
			}
			// Hit testing compares against the root object that carries the area collider; unlike
			// ObjButton, no FOCUS is sent on highlight.
			if( obj != null ) {
				if( this.gameObject != obj ) {
			        if(bActive ) {
				        SetActive( "N" );
				        bActive = false;
			        }
				}
				else {
			        if(!bActive ) {
				        SetActive( "H" );
				        bActive = true;
			        }
				}
		    }
		    else {
			    if(bActive ) {
				    SetActive( "N" );
				    bActive = false;
			    }
		    }
		}
		/// <summary>
		/// チェックボックスの押下時の処理
		/// プレイヤー操作に関する処理のひとつ
		/// </summary>
		public override void CheckPush( int player, GameObject obj )
		{
			if( !bEnable ) {
				return;
			}
			if( bDisableAtMotion && IsPlayMotion() ) {
				return;
			}
			if( this.gameObject == obj ) {
				if( bModeRadio ) {
					// A checked radio box returns before any change, so it also skips the P image.
					if( bChecked ) {
						return;
					}
				}
				// The value flips on press, not release, so IsChecked already shows the new value
				// before DECIDE is sent.
				bChecked = !bChecked;
				SetActive("P");
			}
		}
		/// <summary>
		/// チェックボックスの放上時の処理
		/// プレイヤー操作に関する処理のひとつ
		/// </summary>
		public override void CheckRelease( int player, GameObject obj )
		{
			if( !bEnable ) {
				return;
			}
			if( bDisableAtMotion && IsPlayMotion() ) {
				return;
			}
			if( this.gameObject == obj ) {
				// DECIDE is sent whenever a release lands here while highlighted, whether or not
				// the press started on this box.
				if( bActive ) {
					SetActive("H");
					// 通知
					if( ActionFunc != null ) {
						ActionFunc(player, ACTION.DECIDE, this.gameObject.name);
					}
				}
				else {
					SetActive("N");
				}
			}
			
		}
		/// <summary>
		/// チェックボックスのデフォルト状態にセットする
		/// </summary>
		void Reset()
		{
			foreach( var o in Base ) {
				o.Value.gameObject.SetActive(false);
			}
			foreach( var o in Mark ) {
				o.Value.gameObject.SetActive(false);
			}
			foreach( var o in Text ) {
				o.Value.gameObject.SetActive(false);
			}
		}
		/// <summary>
		/// チェックボックスのアクティブ属性「N」「H」「P」のいずれかの属性を持つ画像を表示する
		/// </summary>
		private void SetActive( string attr )
		{
			// For attr H the base shown is BH if present, otherwise BN; the mark uses M, or MG
			// when attr is G, and shows only when checked.
			string s = "B" + attr;
			string n = "BN";
			// Reset first hides every child so only the chosen base, mark and text remain visible.
			Reset();
			if( Base.ContainsKey(s) ) {
				Base[s].gameObject.SetActive(true);
			}
			else if( Base.ContainsKey(n) ) {
				Base[n].gameObject.SetActive(true);
			}
			if( bChecked ) {
				s = "M";
				if (attr == "G")
				{
					s = "MG";
				}
				if (Mark.ContainsKey(s))
				{
					Mark[s].gameObject.SetActive(true);
				}
			}
			s = "T";
			if( Text.ContainsKey(s) ) {
				Text[s].gameObject.SetActive(true);
			}
		}
		/// <summary>
		/// 名前から編集ツールで指定された子オブジェクトを探す
		/// </summary>
		/// <param name="name">拡張属性を含まないオブジェクト名配列(親、子の順)</param>
		public override IILObject FindChild(string[] name)
		{
			if( name.Length == 0 ) {
				return null;
			}
			// Lookups use full keys such as BN or M, searched in Base, Mark, Text order; only
			// name[0] is used.
			if( Base.ContainsKey( name[0] )) {
				return Base[name[0]];
			}
			if( Mark.ContainsKey( name[0] )) {
				return Mark[name[0]];
			}
			if( Text.ContainsKey( name[0] )) {
				return Text[name[0]];
			}
			return null;
		}
		/// <summary>
		/// 名前から編集ツールで指定された子オブジェクトの配列を全て探す
		/// </summary>
		/// <param name="name">拡張属性を含まないオブジェクト名配列(親、子の順)</param>
		public override List<IILObject> FindChildArray(string[] name)
		{
			// An empty name array returns all children; any other input returns null.
			if( name.Length == 0 ) {
				var l = new List<IILObject>();
				l.AddRange( Base.Values );
				l.AddRange( Mark.Values );
				l.AddRange( Text.Values );
				return l;
			}
			return null;
		}
		/// <summary>
		/// アクティブ状態にする
		/// </summary>
		public override void SetActive( bool active )
		{
			if( !active ) {
				SetActive( "N" );
				bActive = false;
			}
			else {
				SetActive( "H" );
				bActive = true;
			}
		}
		/// <summary>
		/// スケール値をセットする
		/// </summary>
		public override void SetScale( Vector3 v )
		{
			foreach( var o in Base ) {
				o.Value.SetScale(v);
			}
			foreach( var o in Mark ) {
				o.Value.SetScale(v);
			}
			foreach( var o in Text ) {
				o.Value.SetScale(v);
			}
		}

		/// <summary>
		/// 使用中のマテリアルを変更する
		/// </summary>
		public override void ChangeMaterial(Material mat)
		{
			foreach( var o in Base ) {
				o.Value.ChangeMaterial(mat);
			}
			foreach( var o in Mark ) {
				o.Value.ChangeMaterial(mat);
			}
			foreach( var o in Text ) {
				o.Value.ChangeMaterial(mat);
			}
		}
	}
}
