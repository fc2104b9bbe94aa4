/*
 * Base component shared by the layout objects. It holds priority, visibility, enable state and an
 * action callback, and gives no-op defaults for the input hooks. Position and scale tweens run
 * through one MoveTransform, which _Update advances. Every move, scale and position helper first
 * calls _Start, which records the starting local position once as both the reset point and the
 * distance base. Subclasses build instances in static Create methods, fill these protected fields
 * directly, and forward Unity's Start and Update to _Start and _Update.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using System.Collections.Generic;


namespace ImageLayoutLib.Object
{
	public class IILObject : MonoBehaviour {

		protected int		nPriority;
		protected bool		bVisible;
		protected bool		bEnable;
		protected Vector3	orgPos;
		protected bool		setOrgPos;
		protected	OnActionCallback	ActionFunc;
		protected int		playerCount;
		protected	ImageLayout		imageLayout;

		protected bool	setDistanceBase;
		protected Vector3	distanceBase = Vector3.zero;

		/// <summary>
		/// One tween driver serves both moving and scaling, and it is advanced only through
		/// _Update.
		/// </summary>
		protected MoveTransform moveTransform = new MoveTransform();

		protected bool	modeCanvas;

		/// <summary>
		/// Defaults to true, so IsEnableInput refuses input while a motion plays unless
		/// DisableAtMotion(false) is called.
		/// </summary>
		protected bool bDisableAtMotion = true;

		public	IILObject()
		{
		}


		// プレイヤー数
		public void SetPlayerCount(int count)
		{
			playerCount = count;
		}
		// コールバック
		public void RegistActionCallback(OnActionCallback func)
		{
			ActionFunc = func;
		}

		public virtual void CheckActive(int p, GameObject obj)
		{
			// なにもしない
		}

		public virtual void CheckPush(int p, GameObject obj)
		{
			// なにもしない
		}

		public virtual void CheckRelease(int p, GameObject obj)
		{
			// なにもしない
		}



		// 優先順位の取得
		public virtual int GetObjPriority()
		{
			return nPriority;
		}

		public virtual void SetSiblingIndex(int index)
		{
			gameObject.transform.SetSiblingIndex(index);
		}

		public virtual GameObject GetGameObject()
		{
			return gameObject;
		}

		public virtual IILObject FindChild(string[] name)
		{
			return null;
		}

		public virtual List<IILObject> FindChildArray(string[] name)
		{
			return null;
		}

		// 選択
		public virtual void SetActive(bool active)
		{
		}

		// 方向
		public virtual bool PushArrow(int p, InputGroup.LINK dir)
		{
			return false;
		}
		public virtual bool ReleaseArrow(int p, InputGroup.LINK dir)
		{
			return false;
		}

		// 表示・非表示
		public virtual void Visible(bool v)
		{
			gameObject.SetActive(v);
			bVisible = v;
		}

		public virtual	bool IsVisible()
		{
			return bVisible;
		}

		// 有効・無効
		public virtual void Enable(bool e)
		{
			bEnable = e;
		}
		// 操作有効中にモーションをしていたら無効回避するかどうか
		public	void DisableAtMotion(bool f)
		{
			bDisableAtMotion = f;
		}
		// 操作の入力が受け付けられるかどうか
		public	bool IsEnableInput()
		{
			if (!bEnable) {
				return false;
			}
			if (bDisableAtMotion && IsPlayMotion()) {
				return false;
			}
			return true;
		}

		/// <summary>
		/// Each value is captured only while its flag is unset, so later calls keep the first
		/// position. ObjImgDic sets setDistanceBase itself so its own base is not replaced here.
		/// </summary>
		protected	void _Start()
		{
			if (!setOrgPos) {
				orgPos = gameObject.transform.localPosition;
				setOrgPos = true;
			}

			if (!setDistanceBase) {
				distanceBase = gameObject.transform.localPosition;
				setDistanceBase = true;
			}
		}

		protected	void _Update()
		{
			moveTransform.Update();
		}

		//--------------------------------
		// 移動
		public void Move(Vector3 target, float t, MoveTransform.EASING easing)
		{
			_Start();
			moveTransform.Move(gameObject.transform, target, t, easing);
		}
		public void Move(GameObject target, float t, MoveTransform.EASING easing)
		{
			_Start();
			// The target's local position is copied as a plain vector, so both objects end at the
			// same spot only when their parents share a space.
			Move(target.transform.localPosition, t, easing);
		}
		public void Move(IILObject target, float t, MoveTransform.EASING easing)
		{
			_Start();
			Move(target.gameObject.transform.localPosition, t, easing);
		}
		// からーの移動
		public void MoveRelative(Vector3 _from, Vector3 _to, float t, MoveTransform.EASING easing)
		{
			_Start();
			// Both offsets are relative to the current position: at (10,0), from (0,-5) and to
			// (0,0) snap the object to (10,-5) and then tween it back to (10,0).
			_from += gameObject.transform.localPosition;
			_to += gameObject.transform.localPosition;
			gameObject.transform.localPosition = _from;
			Move(_to, t, easing);
		}

		//--------------------------------
		// 拡縮
		public void Scale(Vector3 target, float t, MoveTransform.EASING easing)
		{
			_Start();
			moveTransform.Scale(gameObject.transform, target, t, easing);
		}
		public void Scale(GameObject target, float t, MoveTransform.EASING easing)
		{
			_Start();
			Scale(target.transform.localScale, t, easing);
		}
		public void Scale(IILObject target, float t, MoveTransform.EASING easing)
		{
			_Start();
			Scale(target.gameObject.transform.localScale, t, easing);
		}
		// からーの拡縮
		public void ScaleRelative(Vector3 _from, Vector3 _to, float t, MoveTransform.EASING easing)
		{
			_Start();
			// Offsets add to the current scale: at (1,1,1), from (-1,-1,0) and to (0,0,0) start at
			// (0,0,1) and grow back to (1,1,1).
			_from += gameObject.transform.localScale;
			_to += gameObject.transform.localScale;
			gameObject.transform.localScale = _from;
			Scale(_to, t, easing);
		}


		//! 移動や拡縮をとばす
		public void SkipMove()
		{
			moveTransform.Skip();
		}


		// 基準ポジからの距離を取る
		public Vector3	GetDistance(IILObject s1)
		{
			_Start();

			// s1's base is read without running its _Start, so it is still the zero default if s1
			// has neither started nor set it.
			Vector3 _p1 = s1.distanceBase;
			Vector3 _p2 = distanceBase;

			// The result points from this object's base to s1's: bases (0,0) here and (30,10) on
			// s1 give (30,10).
			return _p1 - _p2;
		}


		//! 座標を指定する
		public	void	SetPosition(Vector3 pos)
		{
			_Start();
			gameObject.transform.localPosition = pos;
		}

		//! 座標を戻す
		public	void ResetPosition()
		{
			_Start();
			gameObject.transform.localPosition = orgPos;
		}

		//! スケールを変更する
		public	virtual void	SetScale(Vector3 v)
		{
			gameObject.transform.localScale = v;
		}


		//! 元の座標を取得する
		// 元座標とは生成時の座標　ResetPos()とかに使用する
		public	Vector3	GetOrgPosition()
		{
			_Start();
			return orgPos;
		}

		//! 再生中かどうか
		public	virtual bool IsPlayMotion()
		{
			// An object inactive in the hierarchy never counts as moving, even with a tween
			// pending.
			if (!gameObject.activeInHierarchy) {
				return false;
			}
			return moveTransform.IsMoving();
		}

		//! ソートレイヤーの変更
		public	virtual void SetSortingLayerName(string layer)
		{
			// Only sprite mode is affected; in canvas mode, or without a SpriteRenderer, nothing
			// changes.
			if (!modeCanvas) {
				SpriteRenderer rend = gameObject.GetComponent<SpriteRenderer>();
				if (rend != null) {
					rend.sortingLayerName = layer;
				}
			}
		}

		public	virtual int GetSortingLayerID()
		{
			// 0 is returned in canvas mode or when no SpriteRenderer is found.
			int ret = 0;
			if (!modeCanvas) {
				SpriteRenderer rend = gameObject.GetComponent<SpriteRenderer>();
				if (rend != null) {
					ret = rend.sortingLayerID;
				}
			}

			return ret;
		}

		//! マスクのON・OFF
		public	virtual void	EnableMask(bool enable)
		{
			if (!modeCanvas) {
				SpriteRenderer rend = gameObject.GetComponent<SpriteRenderer>();
				if (rend != null) {
					// Enabling makes the sprite draw only outside sprite masks; disabling makes it
					// ignore masks.
					if (enable) {
						rend.maskInteraction = SpriteMaskInteraction.VisibleOutsideMask;
					}
					else {
						rend.maskInteraction = SpriteMaskInteraction.None;
					}
				}
			}
		}

		//! マテリアル変更
		public	virtual void		ChangeMaterial(Material mat)
		{
		}
	}
}
