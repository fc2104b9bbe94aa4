/*
 * Builds a coloured plane from the "ImageLayout/Prefabs/ObjPlane" prefab and tracks its colour in
 * Col. Fade records start and target colours, and Update moves the Image colour toward the target
 * over the given time using frame delta time. SetColor is the single place that both stores the
 * colour and applies it.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace ImageLayoutLib.Object {
	public class ObjPlane : IILObject {
		private Color Col;
		private Color fadeColor;
		private Color fadeBeforeColor;
		private float fadeTime;
		private float fadeElapsedTime;
		private bool isFade = false;

		public static GameObject Create(bool canvasmode, ImageLayout layout, string name, GameObject parent, List<Attr> info, Texture2D tex, Vector2 csize, float pri, int order) {
			if( info.Count==0 ) return null;
			return Create(canvasmode,layout,name,parent,info[0],tex,csize,pri,order);
		}

		public static GameObject Create(bool canvasmode, ImageLayout layout, string name, GameObject parent, Attr info, Texture2D tex, Vector2 csize, float pri, int order) {
			GameObject go = Resources.Load("ImageLayout/Prefabs/ObjPlane") as GameObject;
			if( go==null ) return null;
			GameObject obj;
			obj = GameObject.Instantiate(go);
			obj.name = name;
			obj.transform.SetParent(parent.transform);

			ObjPlane pln = obj.AddComponent<ObjPlane>();
			pln.nPriority = info.bi.pri;
			pln.imageLayout = layout;
			pln.modeCanvas = canvasmode;

			RectTransform rt = obj.GetComponent<RectTransform>();
			rt.sizeDelta = new Vector2(info.bi.w,info.bi.h);
			rt.pivot = new Vector2(0,0);
			// Unlike ObjLocator, z is set to +pri rather than -pri.
			obj.transform.localPosition = new Vector3(info.bi.ox,info.bi.oy,pri);
			pln.bVisible = true;
			pln.Col = Color.white;
			return obj;
		}

		public override void Visible(bool v) {
			// Hides only the Image component; the GameObject stays active and keeps updating.
			Image image = GetComponent<Image>();
			if( image!=null ) {
				image.enabled = v;
			}
			bVisible = v;
		}

		public void SetColor(Color col) {
			Col = col;
			Image image = gameObject.GetComponent<Image>();
			if( image!=null ) {
				image.color = Col;
			}
		}

		public void Fade(Color col, float t) {
			isFade = true;
			fadeColor = col;
			// Starts from the last colour set, so calling Fade mid-fade continues from the current
			// colour.
			fadeBeforeColor = Col;
			fadeTime = t;
			fadeElapsedTime = 0f;
		}

		void Start() {
			_Start();
		}

		void Update() {
			_Update();
			if( isFade ) {
				fadeElapsedTime += Time.deltaTime;
				// Once the time is reached, the target is applied and the fade stops; Color.Lerp
				// clamps the ratio, so the lerp below also yields the target.
				if( fadeElapsedTime >= fadeTime ) {
					SetColor(fadeColor);
					isFade = false;
				}
				// With t=2 and 0.5 seconds elapsed, the colour is a quarter of the way to the
				// target.
				Color col = Color.Lerp(fadeBeforeColor, fadeColor, fadeElapsedTime/fadeTime);
				SetColor(col);
			}
		}
	}
}
