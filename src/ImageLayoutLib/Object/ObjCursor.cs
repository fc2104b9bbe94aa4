/*
 * Cursor that steps an image between named anchor points. Create turns each non-"img" attribute
 * into an anchor, turns the "img" attribute into a child ObjImage, and sorts the anchor names into
 * index order. Arrow input moves the current index along one axis, tweens the image and reports
 * MOVE through the action callback. A release on the cursor object while it is active reports
 * DECIDE.
 */
using UnityEngine;
using System.Collections.Generic;


namespace ImageLayoutLib.Object
{
	public class ObjCursor : IILObject {
		public enum DIR {
			LR, UD
		}

		private Dictionary<string, Vector2> Map;
		private bool bActive;
		private int Current;

		private ObjImage	imgCursor;

		private string[] Index;

		DIR Dir;

		//-------------------------------------------------------------
		// 生成管理

		//! コンストラクタ
		public	ObjCursor()
		{
		}

		//! 生成
		public	static GameObject Create(bool canvasmode, ImageLayout layout, string name, GameObject parent, List<Attr> info, Texture2D tex, Vector2 csize, float pri, int order)
		{
			if (info.Count == 0) {
				return null;
			}

			// Half the canvas size, truncated to int, turns layout offsets into anchor positions:
			// canvas 1280x720 and offset (-100,50) give (540,410).
			int cw2 = (int)csize.x/2;
			int ch2 = (int)csize.y/2;

			GameObject obj = new GameObject(name);
			obj.transform.SetParent(parent.transform);
			
			ObjCursor cs = obj.AddComponent<ObjCursor>();
			cs.Map = new Dictionary<string, Vector2>();
			cs.modeCanvas = canvasmode;
			cs.nPriority = info[0].bi.pri;
			cs.imageLayout = layout;

			foreach (Attr bi in info) {
				if (bi.attr1 == "img") {
					GameObject o = ObjImage.Create(canvasmode, layout, bi.attr1, obj, bi, tex, csize, pri, order);
					cs.imgCursor = o.GetComponent<ObjImage>();
				}
				else {
					// Dictionary.Add throws if two attributes share a name.
					cs.Map.Add(bi.attr1, new Vector2(bi.bi.ox + cw2, bi.bi.oy + ch2));
				}
			}
			
			cs.Index = new string[cs.Map.Count];
			int i = 0;
			foreach (string s in cs.Map.Keys) {
				cs.Index[i] = s;
				i++;
			}

			// The sorted order fixes index order, so anchors named "0", "1" and "2" become indices
			// 0, 1 and 2 whatever their order in the attribute list.
			System.Array.Sort( cs.Index );

			cs.bActive = false;
			cs.bVisible = true;
			cs.bEnable = true;

			cs.Dir = DIR.LR;

			return obj;
		}
		//-------------------------------------------------------------
		// public

		public override void Enable(bool e)
		{
			bEnable = e;
			if (e) {
			}
			else {
				bActive = false;
			}
		}


		/// <summary>
		/// The replacement array must hold keys of Map, because SetPosition and MovePosition look
		/// each entry up there.
		/// </summary>
		public void SetPositionArray(string[] arr)
		{
			Index = arr;
		}

		/// <summary>
		/// Snaps the image with no tween and no callback; indices at or past the array length are
		/// ignored.
		/// </summary>
		public void SetPosition(int idx)
		{
			if (idx < Index.Length) {
				Current = idx;

				if (imgCursor != null) {
					Vector2 target = Map[Index[Current]];
					imgCursor.transform.localPosition = target;
				}
			}
		}

		public int	GetPosition()
		{
			return Current;
		}

		public void MovePosition(int player, int idx)
		{
			if (idx < Index.Length) {
				Current = idx;

				if (imgCursor != null) {
					Vector2 target = Map[Index[Current]];
					// Only the child image tweens, over 0.15 seconds; the cursor object itself
					// stays where it was created.
					imgCursor.Move(target, 0.15f, MoveTransform.EASING.OUT);
				}

				if (ActionFunc != null) {
					ActionFunc(player, ACTION.MOVE, gameObject.name);
				}
			}
		}

		public void SetDirection(DIR dir)
		{
			Dir = dir;
		}


		/// <summary>
		/// Returns false when disabled or for a direction across the axis. A direction along the
		/// axis returns true even at an end where the index cannot change. For example, with LR and
		/// three anchors at index 2, RIGHT keeps index 2, fires no MOVE, and still returns true.
		/// </summary>
		public override bool PushArrow(int player, InputGroup.LINK dir)
		{
			if (!bEnable) { return false; }

			int next = Current;

			if (Dir == DIR.LR) {
				if (dir == InputGroup.LINK.UP) return false;
				if (dir == InputGroup.LINK.DOWN) return false;
				
				if      (dir == InputGroup.LINK.LEFT  && 0 < next)              { next--; }
				else if (dir == InputGroup.LINK.RIGHT && next < Index.Length-1) { next++; }
			}

			if (Dir == DIR.UD) {
				if (dir == InputGroup.LINK.LEFT)  return false;
				if (dir == InputGroup.LINK.RIGHT) return false;
		
				if      (dir == InputGroup.LINK.UP   && 0 < next)              { next--; }
				else if (dir == InputGroup.LINK.DOWN && next < Index.Length-1) { next++; }
			}


			if (next != Current) {
				MovePosition(player, next);
			}
			
			return true;
		}

		//! 点滅
		public void Blink(bool enable, float sa, float ea, float t)
		{
			if (imgCursor != null) {
				imgCursor.Blink(enable, sa, ea, t);
			}
		}


		//-------------------------------------------------------------
		// MonoBehaviour

		private void Start()
		{
			_Start();
		}

		private void Update()
		{
			_Update();
		}

		public override void CheckActive(int player, GameObject obj)
		{
			if (!bEnable) { return; }
		}

		public override void CheckPush(int player, GameObject obj)
		{
			if (!bEnable) { return; }
		}

		public override void CheckRelease(int player, GameObject obj)
		{
			if (!bEnable) { return; }

			// DECIDE needs both the released object to be this cursor and a prior SetActive(true);
			// Enable(false) clears the active flag.
			if (obj == gameObject) {
				if (bActive && ActionFunc != null) {
		        	ActionFunc(player, ACTION.DECIDE, gameObject.name);
		        }
			}
		}

		private void Reset()
		{
		}
		//-------------------------------------------------------------
		// IILObject
		public override void SetActive(bool active)
		{
			if (active) {
				bActive = true;
				
			}
			else {
				bActive = false;
				
			}
		}

		public override void SetScale(Vector3 v)
		{
		}
		//-------------------------------------------------------------
	}
}
