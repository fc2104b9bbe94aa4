/*
 * Shows a layout block as text: a UI Text from a prefab in canvas mode, a TextMesh on a new
 * GameObject otherwise. Create places the object and records the block's width and height. Every
 * setter checks modeCanvas and passes the value to the component that mode uses, doing nothing if
 * that component is missing. Some settings work in only one mode: character size and font apply to
 * the TextMesh, overflow and wrapping to the UI Text.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace ImageLayoutLib.Object
{
	// テキスト表示オブジェクト
	public class ObjText : IILObject
	{
		private Vector2 areaSize;

		public ObjText()
		{}

		static public GameObject Create(bool canvasmode, ImageLayout layout, string name, GameObject parent, List<Attr> info, Texture2D tex, Vector2 csize, float pri, int order)
		{
			if (info.Count == 0) return null;
			return Create(canvasmode, layout, name, parent, info[0], tex, csize, pri, order);
		}

		public static GameObject Create(bool canvasmode, ImageLayout layout, string name, GameObject parent, Attr info, Texture2D tex, Vector2 csize, float pri, int order)
		{
            GameObject obj = null;

            if (canvasmode)
			{
				// If the prefab is not at this Resources path, no object is made and the caller
				// gets null.
				GameObject prefab = Resources.Load("ImageLayout/Prefabs/ObjText") as GameObject;
				if (prefab == null) return null;

				obj = UnityEngine.Object.Instantiate(prefab);
				obj.name = name;
				obj.transform.SetParent(parent.transform);
				RectTransform rc = obj.GetComponent<RectTransform>();
				rc.sizeDelta = new Vector2(info.bi.w, info.bi.h);
				// With the pivot at the bottom-left, subtracting half the size centers the
				// rectangle on ox, oy; ox 100 with width 200 puts the left edge at 0.
				rc.pivot = new Vector2(0, 0);

				obj.transform.localPosition = new Vector3(info.bi.ox - info.bi.w/2f, info.bi.oy - info.bi.h/2f);
			}
			else
			{
				int cw = (int)csize.x / 2;
				int ch = (int)csize.y / 2;
				obj = new GameObject(name);
				obj.transform.SetParent(parent.transform);

				TextMesh tm = obj.AddComponent<TextMesh>();
				tm.characterSize = 10;
				// Example: ox 100, width 200 and canvas width 1280 give x = 100 + 100 + 640 = 840,
				// and z is the negated priority.
				obj.transform.localPosition = new Vector3(info.bi.ox + info.bi.w / 2f + cw, info.bi.oy + info.bi.h / 2f + ch, -pri);
			}

			ObjText t = obj.AddComponent<ObjText>();
			t.nPriority = info.bi.pri;
			t.imageLayout = layout;
			// Returned by GetAreaSize; in canvas mode the same size is also applied to the
			// RectTransform.
			t.areaSize = new Vector2(info.bi.w, info.bi.h);
			t.modeCanvas = canvasmode;
			t.bVisible = true;
			return obj;
		}
		
		UnityEngine.UI.Text GetText()
		{
			// The canvas-mode setters depend on the prefab having a UI Text component.
			return GetComponent<UnityEngine.UI.Text>();
		}
		TextMesh GetTextMesh()
		{
			return GetComponent<TextMesh>();
		}



		public void SetColor(Color col)
		{
			if (modeCanvas)
			{
				UnityEngine.UI.Text t = GetText();
				if (t != null)
				{
					t.color = col;
				}
			}
			else
			{
				TextMesh t = GetTextMesh();
				if (t != null)
				{
					t.color = col;
				}

			}
		}

		public Vector2 GetAreaSize()
		{
			return areaSize;
		}


		public void SetSize(int size)
		{
			if (modeCanvas)
			{
				UnityEngine.UI.Text t = GetText();
				if (t != null)
				{
					t.fontSize = size;
				}
			}
			else
			{
				TextMesh t = GetTextMesh();
				if (t != null)
				{
					t.fontSize = size;
				}
			}
		}
		
		/// <summary>
		/// Only the TextMesh has a character size, so canvas mode ignores this call.
		/// </summary>
		public void SetCharacterSize(int size)
		{
			if (modeCanvas)
			{
			}
			else
			{
				TextMesh t = GetTextMesh();
				if (t != null)
				{
					t.characterSize = size;
				}
			}
		}

		public void SetTextAnchor(TextAnchor anc)
		{
			if (modeCanvas)
			{
				UnityEngine.UI.Text t = GetText();
				if (t != null)
				{
                    t.alignment = anc;
				}
			}
			else
			{
				TextMesh t = GetTextMesh();
				if (t != null)
				{
					t.anchor = anc;
				}
			}
		}

		public void SetText(string str)
		{
			if (modeCanvas)
			{
				UnityEngine.UI.Text t = GetText();
				if (t != null)
				{
					t.text = str;
				}
			}
			else
			{
				TextMesh t = GetTextMesh();
				if (t != null)
				{
                    t.text = str;
                }

			}

		}

		/// <summary>
		/// With both flags false, text wraps horizontally and is cut off vertically at the area's
		/// height; sprite mode ignores the call.
		/// </summary>
		public void SetAreaMode(bool h_overflow, bool v_overflow)
		{
            if (modeCanvas)
            {
				UnityEngine.UI.Text t = GetText();
				if (t != null)
				{
					if (h_overflow)
					{
						t.horizontalOverflow = HorizontalWrapMode.Overflow;
					}
					else
					{
						t.horizontalOverflow = HorizontalWrapMode.Wrap;
					}
					if (v_overflow)
					{
						t.verticalOverflow = VerticalWrapMode.Overflow;
					}
					else
					{
						t.verticalOverflow = VerticalWrapMode.Truncate;
					}

				}
            }
        }

        public void SetFont(string font)
        {
            if (modeCanvas)
            {
            }
            else
            {
                TextMesh t = GetTextMesh();
                if (t != null)
                {
                    // Font and material are loaded from the same resource path; the font is set to
                    // whatever the load returns, while the material is replaced only when one is
                    // found.
                    Font f = Resources.Load(font, typeof(Font)) as Font;
                    t.font = f;
                }
                MeshRenderer rend = gameObject.GetComponent<MeshRenderer>();
                if (rend != null)
                {
                    Material mat = Resources.Load(font, typeof(Material)) as Material;
                    if (mat != null) rend.material = mat;
                }


            }
        }

		/// <summary>
		/// Only sprite mode has a MeshRenderer whose sorting layer can be set here.
		/// </summary>
		public override void SetSortingLayerName(string layer)
		{
			if (modeCanvas == false)
			{
				MeshRenderer rend = gameObject.GetComponent<MeshRenderer>();
				if (rend != null)
				{
					rend.sortingLayerName = layer;
				}
			}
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
