/*
 * Builds and drives a text input element from the "ImageLayout/Prefabs/ObjInputText" prefab.
 * Create instantiates the prefab, attaches this component, sizes and places it from the first
 * Attr's box info, and wires the InputField's value-changed and end-edit events to OnChangeInput
 * and OnEndInput. Those forward to whatever callbacks RegistInputCallback last stored, so
 * callbacks may be registered after Create. The other methods read or set the InputField on the
 * same GameObject and do nothing when it is absent.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace ImageLayoutLib.Object {
	public class ObjInputText : IILObject {
		public delegate void OnInputCallback(string txt);
		private Text objText;

		private OnInputCallback onChangeInputCallback;
		private OnInputCallback onEndInputCallback;

		public static GameObject Create(bool canvasmode, ImageLayout layout, string name, GameObject parent, List<Attr> info, Texture2D tex, Vector2 csize, float pri, int order) {
			// Only the first Attr is used; an empty list yields null and nothing is created.
			if( info.Count==0 ) return null;
			return Create(canvasmode,layout,name,parent,info[0],tex,csize,pri,order);
		}

		public static GameObject Create(bool canvasmode, ImageLayout layout, string name, GameObject parent, Attr info, Texture2D tex, Vector2 csize, float pri, int order) {
			GameObject go = Resources.Load("ImageLayout/Prefabs/ObjInputText") as GameObject;
			// Returns null when the prefab cannot be loaded, before anything is instantiated.
			if( go==null ) return null;
			GameObject obj;
			obj = GameObject.Instantiate(go);
			obj.name = name;
			obj.transform.SetParent(parent.transform);

			ObjInputText oit = obj.AddComponent<ObjInputText>();
			oit.nPriority = info.bi.pri;
			oit.imageLayout = layout;
			oit.modeCanvas = canvasmode;

			for( int i=0; i<obj.transform.childCount; i++ ) {
				Transform t = obj.transform.GetChild(i);
				// Caches the child named "Text" for GetText and SetAreaMode; if no child has that
				// name, objText stays null.
				if( t.gameObject.name=="Text" ) {
					oit.objText = t.gameObject.GetComponent<Text>();
				}
				RectTransform rtCh = t.gameObject.GetComponent<RectTransform>();
				rtCh.pivot = new Vector2(0,0);      // 子供側は常に矩形左下を原点とする
			}
			RectTransform rt = obj.GetComponent<RectTransform>();
			rt.sizeDelta = new Vector2(info.bi.w,info.bi.h);
			rt.pivot = new Vector2(0,0);
			// Because the pivot is bottom-left, subtracting half the size puts the box's centre at
			// (ox, oy): ox=100, w=40 gives x=80.
			obj.transform.localPosition = new Vector3(info.bi.ox-info.bi.w/2f,info.bi.oy-info.bi.h/2f);
			oit.bVisible = true;

			InputField inp = obj.GetComponent<InputField>();
			inp.onEndEdit.AddListener(oit.OnEndInput);
			inp.onValueChanged.AddListener(oit.OnChangeInput);

			return obj;
		}

		public Text GetText() {
			return objText;
		}

		public Text GetPlaceholder() {
			Transform found = transform.Find("Placeholder");
			if( found!=null ) {
				Text txt = found.gameObject.GetComponent<Text>();
				return txt;
			} else {
				return null;
			}
		}

		public void SetLimit(int limit) {
			InputField inp = gameObject.GetComponent<InputField>();
			if( inp!=null ) {
				inp.characterLimit = limit;
			}
		}

		public void SetInteractable(bool enable) {
			InputField inp = gameObject.GetComponent<InputField>();
			if( inp!=null ) {
				// Writes only when the value differs, so repeated calls with the same state leave
				// the field untouched.
				if( inp.interactable != enable ) inp.interactable = enable;
			}
		}

		public void SetString(string s) {
			InputField inp = gameObject.GetComponent<InputField>();
			if( inp!=null ) {
				inp.text = s;
			}
		}

		public string GetString() {
			string s = string.Empty;
			InputField inp = gameObject.GetComponent<InputField>();
			if( inp!=null ) {
				s = inp.text;
			}
			return s;
		}

		public void SetFocus() {
			InputField inp = gameObject.GetComponent<InputField>();
			if( inp!=null ) {
				inp.ActivateInputField();
			}
		}

		public void SetAreaMode(bool h_overflow, bool v_overflow) {
			// Takes effect only in canvas mode and only when the "Text" child was found in Create.
			if( modeCanvas ) {
				Text text = GetText();
				if( text!=null ) {
					if( h_overflow ) {
						text.horizontalOverflow = HorizontalWrapMode.Overflow;
					} else {
						text.horizontalOverflow = HorizontalWrapMode.Wrap;
					}
					if( v_overflow ) {
						text.verticalOverflow = VerticalWrapMode.Overflow;
					} else {
						text.verticalOverflow = VerticalWrapMode.Truncate;
					}
				}
			}
		}

		public void RegistInputCallback(OnInputCallback cbchange, OnInputCallback cbend) {
			onChangeInputCallback = cbchange;
			onEndInputCallback = cbend;
		}

		public void OnChangeInput(string txt) {
			// Called by the InputField on every edit; with no callback registered the change is
			// ignored.
			if( onChangeInputCallback!=null ) onChangeInputCallback(txt);
		}

		public void OnEndInput(string txt) {
			if( onEndInputCallback!=null ) onEndInputCallback(txt);
		}

		void Start() {
			_Start();
		}

		void Update() {
			_Update();
		}
	}
}
