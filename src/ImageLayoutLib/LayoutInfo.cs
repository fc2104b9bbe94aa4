/*
 * Serializable data classes holding a canvas size and two lists of block records, with public
 * fields so Unity's serializer can fill them.
 */
using UnityEngine;
using System.Collections.Generic;

namespace ImageLayoutLib {
	[System.Serializable]
	public class LayoutInfo
	{
		[System.Serializable]
		public class CanvasInfo {
			public int Width;
			public int Height;
		}
		[System.Serializable]
		public class BlockInfo {
			public string filename;
			public int id;
			public float bx;
			public float by;
			public float u1;
			public float v1;
			public float u2;
			public float v2;
			public float vx;
			public float vy;
			public float w;
			public float h;
			public float ox;
			public float oy;
			public int pri;
		}
		[SerializeField] public CanvasInfo Canvas;
		
		[SerializeField] public List<BlockInfo> Block;
		[SerializeField] public List<BlockInfo> CenterBlock;
	}
}
