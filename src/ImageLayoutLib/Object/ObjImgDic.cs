/*
 * Group that holds several ObjImage children keyed by integer ID and shows one at a time. Create
 * builds one child per distinct numeric attribute name and shows the smallest ID. ChangeID
 * switches the visible child, and scale, material and sorting-layer calls are forwarded to every
 * child.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;


namespace ImageLayoutLib.Object
{
	// グループ
	public class ObjImgDic : IILObject {

		private Dictionary<int, ObjImage> Map;

		int dispID;

		//-------------------------------------------------------------
		// 生成管理

		//! コンストラクタ
		public	ObjImgDic()
		{
		}

		//! 生成
		public	static GameObject Create(bool canvasmode, ImageLayout layout, string name, GameObject parent, List<Attr> info, Texture2D tex, Vector2 csize, float pri, int order)
		{
			if (info.Count == 0) {
				return null;
			}

			GameObject obj = new GameObject(name);
			obj.name = name;
			obj.transform.SetParent(parent.transform);
			obj.transform.localPosition = Vector3.zero;
			obj.transform.localScale = Vector3.one;

			ObjImgDic group	= obj.AddComponent<ObjImgDic>();
			group.Map		= new Dictionary<int, ObjImage>();
			group.modeCanvas = canvasmode;

			group.nPriority = info[0].bi.pri;
			group.imageLayout = layout;

			int min = int.MaxValue;

			foreach (Attr bi in info) {
				// attr1 must parse as an int, since int.Parse throws otherwise; a repeated ID
				// keeps its first image.
				int id = int.Parse(bi.attr1);
				if (!group.Map.ContainsKey(id)) {
					GameObject o = ObjImage.Create(canvasmode, layout, bi.attr1, obj, bi, tex, csize, pri, order);
					ObjImage img = o.GetComponent<ObjImage>();
					group.Map.Add(id, img);

					if (min > id) {
						min = id;
					}
				}
			}

			foreach (int key in group.Map.Keys) {
				group.Map[key].Visible(key == min);
			}
			group.dispID = min;

			// The base comes from the first shown child because the group object sits at zero;
			// setting the flag stops _Start from replacing it.
			group.distanceBase = group.Map[min].transform.localPosition;
			group.setDistanceBase = true;

			return obj;
		}

		public void ChangeID(int id)
		{
			// Unknown IDs are ignored and the current image stays shown.
			if (Map.ContainsKey(id)) {
				dispID = id;
				foreach (int key in Map.Keys) {
					Map[key].Visible(key == dispID);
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
		// IILObject

		//! スケールを変更する
		public	override void SetScale(Vector3 v)
		{
			foreach (IILObject obj in Map.Values) {
				obj.SetScale(v);
			}
		}


		//! 再生中かどうか
		public	override bool IsPlayMotion()
		{
			if (!gameObject.activeInHierarchy) {
				return false;
			}
			// Only the displayed child's motion counts, not the group's own tween.
			return Map[dispID].IsPlayMotion();
		}

		//! マテリアル変更
		public	override void ChangeMaterial(Material mat)
		{
			foreach (IILObject obj in Map.Values) {
				obj.ChangeMaterial(mat);
			}
		}

		//! ソートレイヤーの変更
		public	override void SetSortingLayerName(string layer)
		{
			foreach (IILObject obj in Map.Values) {
				obj.SetSortingLayerName(layer);
			}
		}


	}
}
