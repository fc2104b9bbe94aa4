/*
 * Creates an orthographic camera object tagged MainCamera that frames a width-by-height canvas,
 * and passes that size to an attached AspectCamera.
 */
using UnityEngine;

namespace ImageLayoutLib
{
	/// <summary>
	/// カメラ作成
	/// </summary>
	public class ILCamera
	{
		/// <summary>
		/// カメラオブジェクトを作り返します
		/// </summary>
		public static GameObject Create( int width, int height )
		{
			GameObject o = new GameObject("ImageLayoutCamera");
			Camera camera = o.AddComponent<Camera>();
			camera.tag = "MainCamera";
			camera.backgroundColor = Color.black;
			AspectCamera ac = o.AddComponent<AspectCamera>();
			o.tag = "MainCamera";
			ac.aspect = new Vector2( width, height );
			// Centred on the canvas with size half its height: for 1280x720, position (640, 360,
			// -10) and size 360.
			Vector3 v = new Vector3( width * 0.5f, height * 0.5f, -10 );
			o.transform.position = v;
			camera.orthographic = true;
			camera.orthographicSize = v.y;
			camera.nearClipPlane = 0.3f;
			camera.farClipPlane = 1000.0f;
			camera.backgroundColor = Color.black;
			return o;
		}
	}
}
