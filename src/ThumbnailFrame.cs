/*
 * Builds a preview object made of a thumbnail sprite fitted inside a given size, with a sliced
 * frame sprite drawn just behind it.
 */
using UnityEngine;

public class ThumbnailFrame : MonoBehaviour
{
	private Sprite Frame;
	private Sprite Thumbnail;

	static public GameObject Create(Sprite thumbnail, Vector2 size, string sort, int order)
	{
		// 親
		GameObject	obj = new GameObject("ThumbnailFrame");
		obj.transform.localPosition = Vector3.zero;
		obj.AddComponent<ThumbnailFrame>();

		// サムネイル
		GameObject	thumb = new GameObject("Thumbnail");
		thumb.transform.localPosition = Vector3.zero;
		thumb.transform.SetParent(obj.transform);
		SpriteRenderer srThumb;
		srThumb = thumb.AddComponent<SpriteRenderer>();
		srThumb.sprite = thumbnail;
		srThumb.sortingLayerName = sort;
		// The thumbnail draws at order+1, one step above the frame at order, on the same sorting
		// layer.
		srThumb.sortingOrder = order + 1;
		// The fit scale keeps the aspect ratio, so a 400x200 sprite in a 200x150 box gets a rate
		// of 0.5 and is drawn at 200x100.
		float thumbWidth = thumbnail.textureRect.width;
		float thumbHeight = thumbnail.textureRect.height;

		float rateX = size.x / thumbWidth;
		float rateY = size.y / thumbHeight;

		float rate = Mathf.Min(rateX, rateY);
		thumb.transform.localScale = new Vector3(rate, rate, 1.0f);

		float posX = 0;
		float posY = 0;

		// 枠
		GameObject goFrame = new GameObject("Frame");
		goFrame.transform.localPosition = new Vector3(posX, posY, 0.0f);
		goFrame.transform.SetParent(obj.transform);
		SpriteRenderer srFrame;
		srFrame = goFrame.AddComponent<SpriteRenderer>();
		srFrame.sprite = (Sprite)Resources.Load("Images/ThumbnailFrame", typeof(Sprite));
		srFrame.drawMode = SpriteDrawMode.Sliced;
		srFrame.sortingLayerName = sort;
		srFrame.sortingOrder = order;

		float newPicWidth = thumbWidth * rate;
		float newPicHeight = thumbHeight * rate;
		// The frame is the scaled picture plus 16 units in each dimension, so a 200x100 picture
		// gets a 216x116 frame. Sliced drawing stretches the frame's middle while keeping its
		// border.
		float patchSize = 16.0f;

		float sizeX = newPicWidth + patchSize;
		float sizeY = newPicHeight + patchSize;

		srFrame.size = new Vector2(sizeX, sizeY);

		return obj;
	}


	// Use this for initialization
	void Start () {
		
	}
	
	// Update is called once per frame
	void Update () {
		
	}
}
