/*
 * Image object that draws one rectangle of a texture. In canvas mode it uses a RawImage from a
 * prefab; in sprite mode it uses a SpriteRenderer. Its tint is kept in Col. Each frame Update
 * advances any colour fade and alpha blink after the base tween, and both end in SetColor, which
 * writes the tint to the renderer the mode uses. IsPlayMotion counts a running fade as motion, so
 * input can be held off until it ends.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;


namespace ImageLayoutLib.Object
{
	public class ObjImage : IILObject {

		Color	Col;

		Color fadeColor;
		Color fadeBeforeColor;
		float fadeTime;
		float fadeElapsedTime;
		bool isFade;

		// 点滅
		bool blinkEnable;
		float blinkStartAlpha;
		float blinkEndAlpha;
		float blinkSpeed;
		float blinkTime;

		//-------------------------------------------------------------
		// 生成管理

		//! コンストラクタ
		public	ObjImage()
		{
		}

		//! 生成
		public	static GameObject Create(bool canvasmode, ImageLayout layout, string name, GameObject parent, List<Attr> info, Texture2D tex, Vector2 csize, float pri, int order)
		{
			if (info.Count == 0) {
				return null;
			}

			return Create(canvasmode, layout, name, parent, info[0], tex, csize, pri, order);
		}

		public	static GameObject Create(bool canvasmode, ImageLayout layout, string name, GameObject parent, Attr info, Texture2D tex, Vector2 csize, float pri, int order)
		{
			GameObject obj = null;

			int cw2 = (int)csize.x/2;
			int ch2 = (int)csize.y/2;

			if (canvasmode) {
				GameObject prefab = Resources.Load("ImageLayout/Prefabs/ObjImage") as GameObject;
				if (prefab == null) {
					return null;
				}

				obj = Instantiate(prefab);
				obj.name = name;
				obj.transform.SetParent(parent.transform);

				RawImage rawimg = obj.GetComponent<RawImage>();
				rawimg.texture = tex;
				// V is flipped: v1 0.2 and v2 0.5 give a rect starting at y 0.5 with height 0.3.
				rawimg.uvRect = new Rect(
						info.bi.u1, 1.0f - info.bi.v2,
						info.bi.u2 - info.bi.u1, info.bi.v2 - info.bi.v1);

				Rect rcClip = new Rect(-(csize.x/2), -(csize.y/2), csize.x, csize.y);
				rawimg.SetClipRect(rcClip, true);

				RectTransform rc = obj.GetComponent<RectTransform>();
				rc.sizeDelta = new Vector2(info.bi.w, info.bi.h);
				obj.transform.localPosition = new Vector3(info.bi.ox, info.bi.oy, 0);
				obj.transform.localScale = new Vector3(1, 1, 1);
			}
			else {
				obj = new GameObject(name);

				Vector2 pivot = new Vector2(0.5f, 0.5f);
				// The same flipped UV rect scaled to pixels; with 1 pixel per unit, each texture
				// pixel spans one local unit.
				Rect rect = new Rect(info.bi.u1 *tex.width, (1.0f - info.bi.v2)*tex.height,
					 		(info.bi.u2 - info.bi.u1)*tex.width, (info.bi.v2-info.bi.v1)*tex.height);
				Sprite sprite = Sprite.Create(tex, rect, pivot, 1.0f, 0);

				SpriteRenderer rend = obj.GetComponent<SpriteRenderer>();
				if (rend == null) {
					rend = obj.AddComponent<SpriteRenderer>();	
					rend.sortingOrder = order;
				}

				rend.sprite = sprite;
				obj.transform.SetParent(parent.transform);
				// Sprite mode adds the half canvas size to the offset and puts -pri into z, while
				// canvas mode above uses the offset unchanged.
				obj.transform.localPosition = new Vector3(info.bi.ox + cw2, info.bi.oy + ch2, -pri);
				obj.transform.localScale = new Vector3(1, 1, 1);
			}

			ObjImage	img	 	= obj.AddComponent<ObjImage>();
			img.nPriority = info.bi.pri;
			img.imageLayout = layout;
			img.modeCanvas = canvasmode;

		
			img.bVisible	= true;
			img.Col			= Color.white;
			return obj;
		}


		//! マテリアル変更
		public override void ChangeMaterial(Material mat)
		{
			SpriteRenderer rend = GetComponent<SpriteRenderer>();
			if (rend != null) {
				rend.material = mat;
			}
		}
		//-------------------------------------------------------------
		// public

		public	void SetImage(Attr info, Texture2D tex)
		{
			RawImage rawimg = GetComponent<RawImage>();
			if (rawimg != null) {
				rawimg.texture = tex;
				rawimg.uvRect = new Rect(
					info.bi.u1, 1.0f - info.bi.v2,
					info.bi.u2 - info.bi.u1, info.bi.v2 - info.bi.v1);
			}
		}

		public	override	void Visible(bool v)
		{
			// Canvas mode only disables the RawImage, so the object stays active and keeps
			// updating; sprite mode deactivates the whole object.
			if (modeCanvas) {
				RawImage rawimg = GetComponent<RawImage>();
				if (rawimg != null) {
					rawimg.enabled = v;
				}
			}
			else {
				gameObject.SetActive(v);
			}
			bVisible = v;
		}


		public	void	SetColor(Color col)
		{
			Col = col;

			if (modeCanvas) {
				var comp = gameObject.GetComponent<RawImage>();
				if (comp != null) {
					comp.color = Col;
				}
			} 
			else {
				var rend = gameObject.GetComponent<SpriteRenderer>();
				if (rend != null) {
					rend.material.color = Col;
				}
			}
		}

		public	void SetRotate(Quaternion r)
		{
			transform.localRotation = r;
		}

		public	void Fade(Color col, float t)
		{
			isFade = true;
			fadeColor = col;
			// The fade starts from Col, the tint last written through SetColor or the blink, not
			// from a value read back from the renderer.
			fadeBeforeColor = Col;
			fadeTime = t;
			fadeElapsedTime = 0;
		}


		//! 再生中かどうか
		public	override bool IsPlayMotion()
		{
			if (!gameObject.activeInHierarchy) {
				return false;
			}
			return (moveTransform.IsMoving() || isFade);
		}

		//! 点滅
		public	void	Blink(bool enable, float sa, float ea, float t)
		{
			blinkEnable = enable;
			blinkStartAlpha = sa;
			blinkEndAlpha = ea;
			blinkSpeed = t;
			blinkTime = 0;

			// Turning blinking off restores opaque white rather than the colour used before the
			// blink.
			if (!enable) {
				SetColor(Color.white);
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

			if (isFade) {
				fadeElapsedTime += Time.deltaTime;
				if (fadeElapsedTime >= fadeTime) {
					SetColor(fadeColor);
					isFade = false;
				}
				// Color.Lerp clamps its factor, so the last step stays at the fade target; with t
				// 0.5, 0.25 seconds in gives the halfway colour.
				Color col = Color.Lerp(fadeBeforeColor, fadeColor, fadeElapsedTime/fadeTime);
				SetColor(col);
			}
			if (blinkEnable) {
				blinkTime += Time.deltaTime;
				// Wraps blinkTime back into one period of blinkSpeed.
				while (blinkTime >= blinkSpeed) {
					blinkTime -= blinkSpeed;
				}

				if (blinkStartAlpha < blinkEndAlpha) {
					// PingPong swings alpha between the two ends: start 0.2, end 1 and blinkTime
					// 1.0 give PingPong(1.0, 0.8) = 0.6, so alpha is 0.8.
					Col.a = Mathf.PingPong(blinkTime, blinkEndAlpha - blinkStartAlpha) + blinkStartAlpha;
				}
				else if (blinkStartAlpha > blinkEndAlpha) {
					var span = -(blinkEndAlpha - blinkStartAlpha);
					// The falling case mirrors this downward from the start alpha.
					Col.a = -Mathf.PingPong(blinkTime, span) + blinkStartAlpha;
				}
				else {
					Col.a = blinkStartAlpha;
				}
				// Col still holds any fade tint, so the blink only rewrites its alpha.
				SetColor(Col);
			}
		}
	}
}
