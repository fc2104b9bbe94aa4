/*
 * Creates a mask element. Outside canvas mode it carries a SpriteMask whose sprite is loaded from
 * Resources by the path in attr1, and it is drawn at the given sorting order. In canvas mode only
 * a positioned GameObject is made, so SortingLayerArea has no effect there.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace ImageLayoutLib.Object {
	/// <summary>
	/// Sprite mask element. The SpriteMask is only built outside canvas mode; canvas mode gets a
	/// plain object in its place.
	/// </summary>
	public class ObjMask : ObjSprite {
		public static GameObject Create(bool canvasmode, ImageLayout layout, string name, GameObject parent, List<Attr> info, Texture2D tex, Vector2 csize, float pri, int order) {
			if( info.Count==0 ) return null;
			return Create(canvasmode,layout,name,parent,info[0],tex,csize,pri,order);
		}

		public static GameObject Create(bool canvasmode, ImageLayout layout, string name, GameObject parent, Attr info, Texture2D tex, Vector2 csize, float pri, int order) {
			GameObject obj = null;
			// The halves are integer-truncated: a canvas width of 1281 gives 640.
			int halfW = (int)csize.x/2;
			int halfH = (int)csize.y/2;

			if( canvasmode ) {
				obj = new GameObject(name);
				obj.transform.SetParent(parent.transform);
				obj.transform.localPosition = new Vector3(info.bi.ox,info.bi.oy,0);
			} else {
				obj = new GameObject(name);
				SpriteMask sm = obj.AddComponent<SpriteMask>();
				sm.sprite = Resources.Load<Sprite>(info.attr1);
				sm.sortingOrder = order;
				// An alpha cutoff of 1.0 sets the threshold at full opacity for the mask sprite.
				sm.alphaCutoff = 1.0f;
	
				obj.transform.SetParent(parent.transform);
				obj.transform.localPosition = new Vector3(info.bi.ox+halfW,info.bi.oy+halfH,-pri);
				obj.transform.localScale = Vector3.one;
			}
			ObjMask omsk = obj.AddComponent<ObjMask>();
			omsk.nPriority = info.bi.pri;
			omsk.imageLayout = layout;
			omsk.modeCanvas = canvasmode;
			omsk.bVisible = true;
			omsk.Col = Color.white;
			return obj;
		}

		public void SortingLayerArea(int back, int front) {
			SpriteMask msk = GetComponent<SpriteMask>();
			if( msk!=null ) {
				// Turns on a custom range so the mask affects only renderers between the back and
				// front sorting layers.
				msk.isCustomRangeActive = true;
				msk.backSortingLayerID = back;
				msk.frontSortingLayerID = front;
			}
		}
	}
}
