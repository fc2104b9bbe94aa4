/*
 * Drives the thumb sprite of a vertical scrollbar inside rectArea, mapping a scroll value from 0
 * to Max onto the thumb's top edge. SetArea must come before SetPage, because the thumb size and
 * travel are worked out from the area. Update lets the user drag the thumb: it raycasts against
 * the BoxCollider, clamps the thumb to the area, converts its height back into a scroll value and
 * reports changes through the callback.
 */
using UnityEngine;
using UnityEngine.UI;

public class ScrollBar : MonoBehaviour
{
	public delegate void OnScrollCallback(GameObject obj, float pos);

	public Vector3   posCurrent = new Vector3();
	Rect    rectArea;
	Vector2 sizeCurrent;
	float   moveHeight;
	float   scrollPosition;
	float   Max = 100;
	float   Page = 10;
	Vector2 dragOffset = new Vector2();
	bool    dragStart = false;

	OnScrollCallback scrollCB = null;


	public void SetCallback(OnScrollCallback cb)
	{
		scrollCB = cb;
	}

	public void SetArea(Rect r)
	{
		rectArea = r;

		posCurrent.x = rectArea.xMin;
		posCurrent.y = rectArea.yMax;
		gameObject.transform.localPosition = posCurrent;
	}

	public void SetZ(float z)
	{
		posCurrent.z = z;
		gameObject.transform.localPosition = posCurrent;
	}

	public void SetPage(float max, float page)
	{
		Max  = max;
		Page = page;
		SetBarSize();
		SetPosition(scrollPosition);
	}

	public void SetPosition(float p)
	{
		scrollPosition = p;
		// With Max at 0 there is nothing to scroll, so the thumb is pinned to the top.
		if (Max == 0) {
			scrollPosition = 0;
			posCurrent.y = rectArea.yMax;
		}
		else {
			if (scrollPosition < 0) {
				scrollPosition = 0;
			}
			if (scrollPosition > Max) {
				scrollPosition = Max;
			}
			// The terms simplify to yMax - p * moveHeight / Max. For example, with moveHeight 100
			// and Max 100, p = 50 puts the thumb top 50 below yMax.
			posCurrent.y = rectArea.yMax + (sizeCurrent.y - scrollPosition * (moveHeight / Max)) - sizeCurrent.y;
		}
		gameObject.transform.localPosition = posCurrent;
	}

	void SetBarSize()
	{
		SpriteRenderer sr = gameObject.GetComponent<SpriteRenderer>();	

		sizeCurrent.x = sr.sprite.textureRect.width;
		if (Max > 0) {
			// Thumb height is the share Page takes of Max + Page, never less than 8. For example,
			// area height 200, Max 100 and Page 100 give a height of 100 and leave a moveHeight of
			// 100.
			sizeCurrent.y = rectArea.size.y * Page / (Max + Page);
			if (sizeCurrent.y < 8) {
				sizeCurrent.y = 8;
			}
		} else {
			sizeCurrent.y = rectArea.size.y;
		}
		sr.size = sizeCurrent;
		
		BoxCollider bc = gameObject.GetComponent<BoxCollider>();	
		bc.size = sizeCurrent;
		// The center is offset down by half the height, so the collider hangs below the position,
		// which marks the thumb's top edge.
		bc.center = new Vector2(sizeCurrent.x * 0.5f, -sizeCurrent.y * 0.5f);
		
		moveHeight = rectArea.height - sizeCurrent.y;
	}

	/// <summary>
	/// Reverses SetPosition: a thumb top 50 below yMax, with moveHeight 100 and Max 100, gives 50.
	/// It returns 0 when either divisor is 0.
	/// </summary>
	float ScreenToScroll(float screen)
	{
		float ans = 0.0f;

		if (moveHeight != 0 && Max != 0) {
			ans = rectArea.yMax - screen;
			ans /= moveHeight;
			ans *= Max;
		}
		return ans;
	}

	public void ChangeSprite(string sprite)
	{
		SpriteRenderer sr = gameObject.GetComponent<SpriteRenderer>();

		if (sr != null) {
			sr.sprite = (Sprite)Resources.Load(sprite, typeof(Sprite));
			sr.drawMode = SpriteDrawMode.Sliced;
		}
	}

	public void SetSortingLayer(string layer)
	{
		SpriteRenderer sr = gameObject.GetComponent<SpriteRenderer>();

		if (sr != null) {
			sr.sortingLayerName = layer;
		}
	}

	void Awake()
	{
	}

	// Use this for initialization
	void Start()
	{		

	}

	// Update is called once per frame
	void Update()
	{
		if (Input.GetMouseButtonDown(0)) {
			RaycastHit hit;
			Ray        ray = Camera.main.ScreenPointToRay(Input.mousePosition);

			if (Physics.Raycast(ray, out hit)) {
				if (hit.collider.gameObject == this.gameObject) {
					Vector2 p = Camera.main.ScreenToWorldPoint(Input.mousePosition);

					// The offset keeps the grabbed point under the cursor instead of jumping the
					// thumb top to it.
					dragOffset.x = p.x - this.gameObject.transform.localPosition.x;
					dragOffset.y = p.y - this.gameObject.transform.localPosition.y;

					dragStart = true;
				}
			}
		}
		if (dragStart) {
			if (Input.GetMouseButtonUp(0)) {
				dragStart = false;

				// On release the thumb snaps to the exact spot for the current scroll value.
				SetPosition(scrollPosition);
			}
			else {
				Vector2 p = Camera.main.ScreenToWorldPoint(Input.mousePosition);
				posCurrent.y = p.y - dragOffset.y;
				if (posCurrent.y > rectArea.yMax) {
					posCurrent.y = rectArea.yMax;
				}
				// The top may not rise above yMax, and the bottom edge, the top minus the height,
				// may not drop below yMin.
				if (posCurrent.y < rectArea.yMin + sizeCurrent.y) {
					posCurrent.y = rectArea.yMin + sizeCurrent.y;
				}
				this.gameObject.transform.localPosition = posCurrent;

				float pos = scrollPosition;
				scrollPosition = ScreenToScroll(posCurrent.y);
				// The callback fires only when the value actually changes, not on every frame of a
				// drag.
				if (scrollPosition != pos && scrollCB != null) {
					scrollCB(this.gameObject, scrollPosition);
				}
			}
		}
	}
}
