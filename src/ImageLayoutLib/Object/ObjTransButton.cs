/*
 * An invisible button made only of a trigger BoxCollider over the block's area, which turns
 * pointer events into actions. For each player, the caller passes in the object under the pointer.
 * CheckActive focuses or unfocuses the button, and CheckPush marks a press on it. CheckRelease
 * raises DECIDE only if the button is still active and pressed when released over it. Leaving the
 * button clears both bActive and bPush.
 */
using System.Collections.Generic;
using UnityEngine;

namespace ImageLayoutLib.Object
{
	// ボタン表示オブジェクト
	public class ObjTransButton : IILObject
	{
		private bool bActive;
		private bool bPush;

		public ObjTransButton()
		{}

		static public GameObject Create(bool canvasmode, ImageLayout layout, string name, GameObject parent, List<Attr> info, Texture2D tex, Vector2 csize, float pri, int order)
		{
			if (info.Count == 0) return null;

			#region ボタンオブジェクト作成

			GameObject obj = new GameObject(name);
			obj.transform.SetParent(parent.transform);
			obj.transform.localPosition = Vector3.zero;

			ObjTransButton b = obj.AddComponent<ObjTransButton>();
			b.modeCanvas = canvasmode;
			b.nPriority = info[0].bi.pri;
			b.imageLayout = layout;

			// 当たり判定データ保存
			Attr a = info[0];
			// Here csize is halved as a float, unlike the integer halving used for sprites and
			// text.
			obj.transform.localPosition = new Vector3(a.bi.ox + csize.x / 2f, a.bi.oy + csize.y / 2f, 0);
			BoxCollider coll = obj.AddComponent<BoxCollider>();
			coll.isTrigger = true;
			// The collider matches the block's width and height and has zero depth.
			coll.size = new Vector3(a.bi.w, a.bi.h, 0);
			coll.center = Vector3.zero;
			// 移動用座標
			b.distanceBase = b.GetNormalButtonPos();
			b.setDistanceBase = true;
			// ボタン状態の初期化
			b.bActive = false;
			b.bPush = false;
			b.bVisible = true;
			b.bEnable = true;

			#endregion

			return obj;
		}


		public override void Enable(bool e)
		{
			bEnable = e;
			BoxCollider c = gameObject.GetComponent<BoxCollider>();
			if (c != null) c.enabled = e;
		}


		public override void CheckActive(int player, GameObject obj)
		{
			if (!bEnable) return;
			if (bDisableAtMotion)
			{
				if (IsPlayMotion()) return;
			}
			

			// ボタンオブジェクトにマウスがあったらアクティブにする

			if (obj != null)
			{
				// Moving onto another object, or off everything, drops focus, sends CHANGESTATE
				// and cancels any pending press, so a later release cannot decide.
				if (gameObject != obj)
				{
					// 他のオブジェクトがヒットしているのでアクティブにしない

					if (bActive == true)
					{
						bActive = false;

						if (ActionFunc != null) ActionFunc(player, ACTION.CHANGESTATE, gameObject.name);
						// 押し判定も取り消す
						bPush = false;
					}
					return;
				}
			}
			else
			{
				if (bActive == true)
				{
					bActive = false;
					if (ActionFunc != null) ActionFunc(player, ACTION.CHANGESTATE, gameObject.name);
					// 押し判定も取り消す
					bPush = false;
				}
				return;
			}
			
			// アクティブ化
			if (bActive == false)
			{
				bActive = true;
				// アクション生成
				if (ActionFunc != null)
				{
					// FOCUS is sent before CHANGESTATE, once on entry; bActive stops repeats while
					// the pointer stays on the button.
					ActionFunc(player, ACTION.FOCUS, gameObject.name);
					ActionFunc(player, ACTION.CHANGESTATE, gameObject.name);
				}
			}
		}

		public override void CheckPush(int player, GameObject obj)
		{
			// Unlike CheckActive and CheckRelease, this records a press even while the button is
			// disabled or in motion.
			if (obj == gameObject)
			{
					// 押し判定を与える
				bPush = true;
			}
		}

		public override void CheckRelease(int player, GameObject obj)
		{
			if (!bEnable) return;
			if (bDisableAtMotion) 
			{
				if (IsPlayMotion()) return;
			}
			

			if (obj == gameObject)
			{
				// アクティブであったら
				if (bActive == true)
				{
					if (bPush == true)
					{
						if (ActionFunc != null)
						{
							ActionFunc(player, ACTION.DECIDE, gameObject.name);
						}
					}
				}
				// Any release over this button clears the press, whether or not DECIDE was sent.
				bPush = false;
			}
		}

		public Vector3 GetNormalButtonPos()
		{
			return gameObject.transform.localPosition;
		}

		/// <summary>
		/// Sets the focus flag without sending any action.
		/// </summary>
		public override void SetActive(bool active)
		{
			if (!active)
			{
				bActive = false;
			}
			else
			{
				bActive = true;
			}
		}

		public override void SetScale(Vector3 v)
		{
			gameObject.transform.localScale = v;
		}

		public bool IsActive()
		{
			return bActive;
		}




		void Start()
		{
			_Start();
		}

		void Update()
		{
			_Update();
		}
	}
}
