/*
 * Shows one layout block as an image: a UI RawImage in canvas mode, a SpriteRenderer otherwise. It
 * also animates the block's color. Create builds the object from the first attribute of a block
 * and attaches this component. SetColor writes to whichever renderer that mode created, and Fade
 * and Blink store parameters that Update applies each frame through SetColor.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace ImageLayoutLib.Object
{
	// Sprite表示オブジェクト
	public class ObjSprite : IILObject
	{
		/// <summary>
		/// Holds the last color passed to SetColor; Fade starts from it and Blink changes only its
		/// alpha.
		/// </summary>
		protected Color Col = Color.white;
		protected Color fadeColor;
		protected Color fadeBeforeColor;
		protected float fadeTime;
		protected float fadeElapsedTime;
		protected bool isFade = false;

		protected bool blinkEnable = false;
		protected float blinkStartAlpha;
		protected float blinkEndAlpha;
		protected float blinkSpeed;
		protected float blinkTime;
		
		public ObjSprite()
		{}

		static public GameObject Create(bool canvasmode, ImageLayout layout, string name, GameObject parent, List<Attr> info, Texture2D tex, Vector2 csize, float pri, int order)
		{
			if (info.Count == 0) return null;
			return Create(canvasmode, layout, name, parent, info[0], tex, csize, pri, order);
		}

		static public GameObject Create(bool canvasmode, ImageLayout layout, string name, GameObject parent, Attr info, Texture2D tex, Vector2 csize, float pri, int order)
		{
			GameObject obj = null;

			// The float is cast to int before halving, so a canvas width of 1281.0 gives 640.
			int cw = (int)csize.x / 2;
			int ch = (int)csize.y / 2;
			if (canvasmode)
			{
				// Canvas mode shows the texture on a RawImage, placed as ObjImage places its own.
				obj = new GameObject(name);
				RawImage rawimg = obj.AddComponent<RawImage>();
				rawimg.texture = Resources.Load<Texture2D>(info.attr1);
				obj.transform.SetParent(parent.transform);
				obj.transform.localPosition = new Vector3(info.bi.ox, info.bi.oy, 0);
				obj.transform.localScale = Vector3.one;
			}
			else
			{
				// J-MODEモード
				obj = new GameObject(name);
				SpriteRenderer renderer = obj.AddComponent<SpriteRenderer>();
				renderer.sprite = Resources.Load<Sprite>(info.attr1);
				renderer.sortingOrder = order;
				
				obj.transform.SetParent(parent.transform);
				// Sprite mode shifts the block by half the canvas size and uses the negated draw
				// priority as depth, which separates blocks by priority.
				obj.transform.localPosition = new Vector3(info.bi.ox + cw, info.bi.oy + ch, -pri);
				obj.transform.localScale = Vector3.one;
				
			}
			ObjSprite s = obj.AddComponent<ObjSprite>();
			s.nPriority = info.bi.pri;
			s.imageLayout = layout;
			s.modeCanvas = canvasmode;
			s.bVisible = true;
			s.Col = Color.white;
			
			return obj;
		}

		public override void ChangeMaterial(Material mat)
		{
			SpriteRenderer rend = GetComponent<SpriteRenderer>();
			if (rend != null)
				rend.material = mat;
		}

		public void SetImage(string sp)
		{
			SpriteRenderer rend = gameObject.GetComponent<SpriteRenderer>();
			if (rend != null)
			{
				rend.sprite = Resources.Load<Sprite>(sp);
			}
		}


		/// <summary>
		/// Canvas mode only hides the RawImage, so Update keeps running; sprite mode deactivates
		/// the GameObject, which also stops Update and pauses any fade or blink.
		/// </summary>
		public override void Visible(bool v)
		{
			if (modeCanvas)
			{
				RawImage img = GetComponent<RawImage>();
				if (img != null)
				{
					img.enabled = v;
				}
			}
			else
			{
				gameObject.SetActive(v);
			}
			bVisible = v;
		}


		public void SetColor(Color col)
		{
			Col = col;
			if (modeCanvas)
			{
				RawImage img = gameObject.GetComponent<RawImage>();
				if (img != null)
				{
					img.color = Col;
				}
			}
			else
			{
				SpriteRenderer rend = gameObject.GetComponent<SpriteRenderer>();
				if (rend != null)
				{
					// The color is written to the renderer's material, not to
					// SpriteRenderer.color.
					rend.material.color = Col;

				}
			}
		}



		public void Fade(Color col, float t)
		{
			isFade = true;
			fadeColor = col;
			fadeBeforeColor = Col;
			fadeTime = t;
			fadeElapsedTime = 0.0f;
		}

		public override bool IsPlayMotion()
		{
			if (gameObject.activeInHierarchy == false) return false;
			if (moveTransform.IsMoving() || isFade) return true;
			return false;
		}


		public void Blink(bool enable, float sa, float ea, float t)
		{
			blinkEnable = enable;
			blinkStartAlpha = sa;
			blinkEndAlpha = ea;
			blinkSpeed = t;
			blinkTime = 0.0f;
			// Turning blinking off resets the color to opaque white, which also drops any tint set
			// earlier.
			if (enable == false)
			{
				SetColor(Color.white);
			}
		}


		void Start()
		{
			_Start();
		}

		void Update()
		{
			_Update();

			if (isFade)
			{
				fadeElapsedTime += Time.deltaTime;
				if (fadeElapsedTime >= fadeTime)
				{
					SetColor(fadeColor);
					isFade = false;
				}
				// Color.Lerp clamps its factor, so on the finishing frame a ratio above 1 still
				// gives fadeColor.
				Color col = Color.Lerp(fadeBeforeColor, fadeColor, fadeElapsedTime / fadeTime);
				SetColor(col);
			}

			if (blinkEnable)
			{
				blinkTime += Time.deltaTime;
				// Wraps the elapsed time into the range from 0 up to blinkSpeed.
				while (blinkTime >= blinkSpeed)
				{
					blinkTime -= blinkSpeed;
				}

				if (blinkStartAlpha < blinkEndAlpha)
				{
					// PingPong goes from 0 up to the span and back; with a start of 0.2 and an end
					// of 1.0 the span is 0.8, and a blinkTime of 0.5 gives alpha 0.7.
					Col.a = Mathf.PingPong(blinkTime, blinkEndAlpha - blinkStartAlpha) + blinkStartAlpha;
				}
				else if (blinkStartAlpha > blinkEndAlpha)
				{
					// This is the descending case: the positive span is subtracted from the start
					// alpha.
					float span = -(blinkEndAlpha - blinkStartAlpha);
					Col.a = -Mathf.PingPong(blinkTime, span) + blinkStartAlpha;
				}
				else
				{
					Col.a = blinkStartAlpha;
				}
             	// Blink runs after the fade and reuses Col, so on frames where both are active its
             	// alpha replaces the fade's alpha.
             	SetColor(Col);
            }

        }

	}
}
