/*
 * Text object that cuts a string down with a trailing "..." when it is wider than its rectangle,
 * while keeping the full string for GetString. Create instantiates a text prefab from Resources,
 * sizes its RectTransform from the attribute width and height, and places it by its bottom-left
 * corner.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;


namespace ImageLayoutLib.Object
{
	public class ObjEllText : IILObject {

		string orgText = string.Empty;

		//-------------------------------------------------------------
		// 生成管理

		//! コンストラクタ
		public	ObjEllText()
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
			GameObject prefab = Resources.Load("ImageLayout/Prefabs/ObjText") as GameObject;
			if (prefab == null) {
				return null;
			}

			GameObject obj = Instantiate(prefab);
			obj.name = name;
			obj.transform.SetParent(parent.transform);
			
			ObjEllText le = obj.AddComponent<ObjEllText>();
			le.nPriority = info.bi.pri;
			le.imageLayout = layout;
			le.modeCanvas = canvasmode;

			RectTransform rc = obj.GetComponent<RectTransform>();
			rc.sizeDelta = new Vector2(info.bi.w, info.bi.h);
			// The pivot is at the bottom-left, so the centre offset is shifted by half the size:
			// offset (100,50) with size 200x40 puts the corner at (0,30).
			rc.pivot = new Vector2(0, 0);
			obj.transform.localPosition = new Vector3(info.bi.ox-info.bi.w/2f, info.bi.oy-info.bi.h/2f);

			le.bVisible = true;
			return obj;
		}
		//-------------------------------------------------------------
		// public
		public Text GetText()
		{
			return GetComponent<Text>();
		}

	    public	void SetString(string str)
	    {
	    	// The full string is stored before truncation, so GetString returns what was set
	    	// rather than what is shown.
	    	orgText = str;
	    	SetEllipsisText(str);
	    }

	    public	string GetString()
	    {
	        return orgText;
	    }

	    private	void SetEllipsisText(string txt)
	    {
	    	Text ctl = GetText();
			if (ctl == null) { return; }

			ctl.text = txt;
			// Measured after assigning the whole text, since preferredWidth reflects the text
			// currently set.
			float preferredWidth = ctl.preferredWidth;

			RectTransform rc = GetComponent<RectTransform>();
			float width = rc.rect.width;

			if (width >= preferredWidth) {
		    	ctl.text = txt;	
			}
			else {
				var str = string.Empty;
	        	var fix = "...";
	        	// Grows a prefix one character at a time and keeps the longest prefix plus "..."
	        	// that fits. If "ab..." fits but "abc..." does not, "ab..." is shown; if not even
	        	// one character fits, only "..." is shown.
	        	for (var i = 0; i < txt.Length; i++) {
	            	str += txt[i];
	            	var candidate = str + "...";
	            	ctl.text = candidate;
	            	preferredWidth = ctl.preferredWidth;
	            	if (width < preferredWidth) {
	                	ctl.text = fix;
	                	break;
	            	}
	            	fix = candidate;
	        	}
			}
	    }

	    public	void SetAreaMode(bool h_overflow, bool v_overflow)
	    {
			// Wrap settings change only in canvas mode.
			if (modeCanvas) {
		    	Text ctl = GetText();
				if (ctl != null) {
					if (h_overflow) {
						ctl.horizontalOverflow = HorizontalWrapMode.Overflow;
					}
					else {
						ctl.horizontalOverflow = HorizontalWrapMode.Wrap;
					}

					if (v_overflow) {
						ctl.verticalOverflow = VerticalWrapMode.Overflow;
					}
					else {
						ctl.verticalOverflow = VerticalWrapMode.Truncate;
					}
				}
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
		//-------------------------------------------------------------
	}
}
