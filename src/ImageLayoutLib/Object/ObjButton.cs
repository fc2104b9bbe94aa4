/*
 * Builds a button from layout attribute entries: each entry becomes a hidden ObjImage child keyed
 * by its attr1, such as N, H or P. An ObjTransButton child serves as the hit target. At most one
 * state image shows at a time, chosen by SetActive(string, string). CheckActive, CheckPush and
 * CheckRelease take a player number and a GameObject to compare with the button. They step it
 * through normal, highlight and pressed images, sending FOCUS on entering highlight and DECIDE on
 * a highlighted release of a press that began here. Scale, sorting layer, material and enable
 * changes are passed to every state image.
 */
using UnityEngine;
using System.Collections.Generic;


namespace ImageLayoutLib.Object
{
	public class ObjButton : IILObject
	{
		/// <summary>
		/// State images keyed by attr1; keys may carry the Prefix suffix, since SetActive looks up
		/// attr + Prefix.
		/// </summary>
		Dictionary<string, IILObject> Map;
		GameObject Btn;
		/// <summary>
		/// bActive tracks highlight; bPush records a press that began on this button and has not
		/// yet been released.
		/// </summary>
		bool bActive;
		bool bPush;
		/// <summary>
		/// CurrentObj is the state image now shown; CurrentAttr is its key without the Prefix.
		/// </summary>
		IILObject CurrentObj;
		string CurrentAttr;
		string Prefix = string.Empty;

		/// <summary>
		/// ヒエラルキーを作り、属性「N」(Normal)「H」(Hilight)「P」(Push)のボタンを作り設置する
		/// </summary>
		/// <param name="info">編集ツールのレイアウト情報</param>
		/// <param name="tex">生成オブジェクトの元テクスチャ</param>
		/// <param name="csize">キャンバスサイズ (幅、高さ)</param>
		/// <param name="pri">画像ブロック毎のプライオリティオフセットのかける値</param>
		public static GameObject Create( bool canvasmode, ImageLayout layout, string name, GameObject parent, List<Attr> info, Texture2D tex, Vector2 csize, float pri, int order )
		{
			if( info.Count == 0 ) {
				return null;
			}
			GameObject obj = new GameObject(name);
			// base親の下に置いて操作しておく
			obj.transform.SetParent(parent.transform);
			obj.transform.localPosition = Vector3.zero;
			ObjButton btn = obj.AddComponent<ObjButton>();

			btn.Map = new Dictionary<string, IILObject>();
			btn.modeCanvas = canvasmode;
			btn.nPriority = info[0].bi.pri;
			btn.imageLayout = layout;
			btn.CurrentAttr = "N";
			// Each state image is created hidden under the button object; only the one chosen by
			// SetActive below is shown.
			foreach( var a in info ) {
				GameObject m = ObjImage.Create( canvasmode, layout, a.attr1, parent, a, tex, csize, pri, order );
				m.transform.SetParent(obj.transform);
				btn.Map.Add( a.attr1, m.GetComponent<IILObject>() );
				m.SetActive(false);
				MeshCollider mh = obj.GetComponent<MeshCollider>();
				if( mh != null ) {
					mh.enabled = false;
				}
			}
			if( info.Count > 0 ) {
				btn.Btn = ObjTransButton.Create( canvasmode, layout, "button", parent, info, tex, csize, pri, order );
				btn.Btn.transform.SetParent(obj.transform);
			}
			btn.SetActive( "N" ,"N" );
			// distanceBase is taken from the N image's local position, or zero if there is no N
			// entry.
			btn.distanceBase = btn.GetNormalButtonPos();
			btn.setDistanceBase = true;
			btn.bActive = false;
			btn.bPush = false;
			btn.bVisible = true;
			btn.bEnable = true;
			return obj;
		}

		/// <summary>
		/// ボタンの動作許可設定
		/// </summary>
		/// <param name="e">true or false</param>
		public override void Enable( bool e )
		{
			bEnable = e;
			foreach(IILObject i in Map.Values ) {
				i.Enable(e);
				GameObject o = i.GetGameObject();
				if( o != null ) {
					BoxCollider box = o.GetComponent<BoxCollider>();
					if( box != null ) {
						box.enabled = e;
					}
				}
			}
		}

		//-------------------------------------------------------------------------------
		/// <summary>
		/// Use this for initialization
		/// </summary>
		//-------------------------------------------------------------------------------
		void Start()
	    {
			_Start();
	    }

		//-------------------------------------------------------------------------------
		/// <summary>
		/// Update is called once per frame
		/// </summary>
		//-------------------------------------------------------------------------------
		void Update()
	    {
			_Update();
	    }

		/// <summary>
		/// ボタンのアクティブチェック時の処理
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

			// A non-null obj that is not Btn counts as leaving, as does null; in both cases the
			// button drops back to N and forgets any press.
			if( obj != null ) {
				if( Btn != obj ) {
			        if(bActive ) {
				        SetActive( "N", "N" );
						bActive = false;
						bPush = false;
			        }
				}
				else {
			        // FOCUS is sent only on the transition into highlight, not on every call while
			        // the same object stays under it.
			        if(!bActive ) {
						// 通知
						if( ActionFunc != null ) {
							ActionFunc(player, ACTION.FOCUS, this.gameObject.name);
						}
				        SetActive( "H", "N" );
				        bActive = true;
			        }
				}
		    }
		    else {
			    if(bActive ) {
				    SetActive( "N", "N" );
				    bActive = false;
					bPush = false;
			    }
		    }
		}
		/// <summary>
		/// ボタンの押下時の処理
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

			// P has no fallback key, so with no P image the current image stays shown while bPush
			// is still set.
			if( Btn == obj || obj == this.gameObject ) {
					SetActive("P", null);
					bPush = true;
			}
		}
		/// <summary>
		/// ボタンの放上時の処理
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

			if( Btn == obj || obj == this.gameObject ) {
				if (bActive)
				{
					SetActive("H", "N");
					// 通知
					if (bPush && ActionFunc != null)
					{
						// Requiring bPush means a press that began elsewhere and was released here
						// does not send DECIDE.
						ActionFunc(player, ACTION.DECIDE, this.gameObject.name);
					}
				}
				else {
					SetActive("N", "N");
				}
				bPush = false;
			}
			
		}
		/// <summary>
		/// ボタンのデフォルト状態にセットする
		/// </summary>
		void Reset()
		{
			foreach( var o in Map ) {
				o.Value.gameObject.SetActive(false);
			}
		}
		/// <summary>
		/// ボタンの通常状態の座標を取得する
		/// </summary>
		public Vector3 GetNormalButtonPos()
		{
			if( Map.ContainsKey( "N" ) ) {
				return Map["N"].gameObject.transform.localPosition;
			}
			return Vector3.zero;
		}
		/// <summary>
		/// 指定色のフェードを行いパラメータによって挙動を変える
		/// </summary>
		public void Fade(Color col, float t)
		{
			// The shown image fades; the hidden ones take the colour at once, so a later state
			// switch shows the same tint.
			foreach( var g in Map ) {
				ObjImage img = g.Value as ObjImage;
				if( img != null ) {
					if( img == CurrentObj ) {
						img.Fade(col, t);
					}
					else
					{
						img.SetColor(col);
					}
				}
			}
		}

		/// <summary>
		/// モーション中かチェックする
		/// </summary>
		public override bool IsPlayMotion()
		{
			// An inactive button reports no motion, so bDisableAtMotion never blocks it while
			// hidden.
			if (!gameObject.activeInHierarchy)
			{
				return false;
			}
			if( moveTransform.IsMoving()) {
				return true;
			}
			foreach( var g in Map ) {
				ObjImage img = g.Value as ObjImage;
				if( img != null ) {
					if( img.IsPlayMotion() ) {
						return true;
					}
				}
			}
			return false;
		}
		/// <summary>
		/// 指定色をセットする
		/// </summary>
		public void SetColor(Color col)
		{
			if( CurrentObj != null ) {
				ObjImage img = CurrentObj as ObjImage;
				if( img != null ) {
					img.SetColor(col);
				}
			}
		}
		/// <summary>
		/// ボタンの属性N、H、P接頭子の付加する文字をセットする
		/// </summary>
		public void SetPrefix( string p )
		{
			Prefix = p;
			// Re-applies the current state under the new prefix, falling back to N when that key
			// is missing.
			SetActive(CurrentAttr, "N");
		}

		/// <summary>
		/// ボタンのアクティブ属性「N」「H」「P」のいずれかの属性を持つ画像を表示する
		/// </summary>
		public void SetActive( string attr, string sub = "N" )
		{
			// With Prefix "2" and attr "H" the key is "H2"; if absent, sub is used as given,
			// without the prefix, and a null sub leaves the current image unchanged.
			string s = attr + Prefix;
			if( Map.ContainsKey(s) ) {
				Reset();
				Map[s].gameObject.SetActive(true);
				CurrentObj = Map[s];
				CurrentAttr = attr;
			}
			else if( sub != null ) {
				if( Map.ContainsKey(sub) ) {
					Reset();
					Map[sub].gameObject.SetActive(true);
					CurrentObj = Map[sub];
					CurrentAttr = sub;
				}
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
			// Only name[0] is used, matched against the full attribute keys.
			if( !Map.ContainsKey( name[0] )) {
				return null;
			}
			return Map[name[0]];
		}
		/// <summary>
		/// 名前から編集ツールで指定された子オブジェクトの配列を全て探す
		/// </summary>
		/// <param name="name">拡張属性を含まないオブジェクト名配列(親、子の順)</param>
		public override List<IILObject> FindChildArray(string[] name)
		{
			// An empty name array returns every state image; any other input returns null.
			if( name.Length == 0 ) {
				var l = new List<IILObject>();
				l.AddRange( Map.Values );
				return l;
			}
			return null;
		}
		/// <summary>
		/// アクティブ状態にする
		/// </summary>
		public override void SetActive( bool active )
		{
			// This overload is what InputGroup calls when the cursor enters or leaves; it shows H
			// or N and sets bActive without sending FOCUS.
			if( !active ) {
				SetActive( "N", "N" );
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
			foreach( var o in Map ) {
				o.Value.SetScale(v);
			}
		}
		/// <summary>
		/// スプライトレイヤー名をセットする
		/// </summary>
		public override void SetSortingLayerName( string layer )
		{
			foreach( var o in Map ) {
				o.Value.SetSortingLayerName( layer );
			}
		}
		/// <summary>
		/// 使用中のマテリアルを変更する
		/// </summary>
        public override void ChangeMaterial(Material mat)
		{
			foreach( var o in Map ) {
				o.Value.ChangeMaterial(mat);
			}
		}
		/// <summary>
		/// アクティブ状態取得
		/// </summary>
		public bool IsActive()
		{
			return bActive;
		}
	}
}
