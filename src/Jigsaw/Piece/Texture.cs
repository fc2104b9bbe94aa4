/*
 * Loads a Texture2D from Resources by path, caches its size and sets clamp wrapping.
 */
using UnityEngine;

namespace Jigsaw.Piece {
public class Texture {

	public int Width;
	public int Height;
	public Texture2D Tex;

	public Texture(string file) {

		Tex = Resources.Load(file, typeof(Texture2D)) as Texture2D;
		Width = Tex.width;
		Height = Tex.height;
		Tex.wrapMode = TextureWrapMode.Clamp;

	}
	public void Destroy() {
	}
	public Texture2D Get() {
		return Tex;
	}
}
}
