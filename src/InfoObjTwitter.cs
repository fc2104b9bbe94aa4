/*
 * Row showing a single id with an icon to its left, and a collider covering both that works as the
 * link hotspot. SetInfo measures the text, places the icon, sizes the collider and moves it under
 * the text object. Hover and click work as in InfoObjText, but the raycast target is the separate
 * collider. Awake must find the "Adr", "Icon" and "Corider" children before SetInfo runs.
 */
using UnityEngine;


public class InfoObjTwitter : InfoObj
{
	private GameObject goText;
	private TextMesh Text;
	private GameObject goIcon;
	private GameObject goCorider;
	private bool activeID;
	private Color linkNorm	= new Color(1f, 1f, 1f);
	private Color linkActive= new Color(83f/255f, 1f, 87f/255f);

	public override void SetInfo(TreeNodeInfo.Info.InfoObj info)
	{
		base.SetInfo (info);
		if (Text != null) {
			Text.fontSize = info.size;
			// Always the first text entry; the language setting isn't used here.
			Text.text = info.text[0];
			Text.color = linkNorm;
			if (goIcon != null) {
				// The icon goes half the text width plus 32 to the left; for example, a 200-wide
				// text puts it at x = -132.
				float cw = GetTextWidth (Text) / 2f;
				Vector3 v = goIcon.transform.localPosition;
				v.x = -cw - 32f;
				goIcon.transform.localPosition = v;
			}
			if (goCorider != null) {
				var c = goCorider.GetComponent<BoxCollider> ();
				if (c != null) {
					Vector3 v = c.size;
					// The width covers the text plus 64 for the icon and margin, and the height is
					// fixed at 32; a 200-wide text gives 264.
					v.x = GetTextWidth (Text) + 32f + 32f;
					v.y = 32f;
					c.size = v;
				}
				// After reparenting, the -24, -16 offset is relative to the text object.
				goCorider.transform.SetParent(goText.transform);
				Vector3 o = goCorider.transform.localPosition;
				o.x = -24f;
				o.y = -16f;
				goCorider.transform.localPosition = o;
			}
			// Height comes from font size plus 8, not from the measured collider.
			Height = info.size + 8;
		}
	}

	private void Awake()
	{
		Transform tf;
		tf = this.transform.Find("Adr");
		if (tf != null) {
			goText = tf.gameObject;
			Text = goText.GetComponent<TextMesh>();
		}
		tf = this.transform.Find("Icon");
		if (tf != null) {
			goIcon = tf.gameObject;
		}
		tf = this.transform.Find("Corider");
		if (tf != null) {
			goCorider = tf.gameObject;
		}
	}

	private void Start()
	{
	}

	void Update()
	{
		if (enableInput == true && Info.link != string.Empty) {
			var active = SearchActive ();
			if (active == true && activeID == false) {
				if (Text != null) {
					Text.color = linkActive;
				}
				activeID = true;
			} else if (active == false && activeID == true) {
				if (Text != null) {
					Text.color = linkNorm;
				}
				activeID = false;
			}
			if (activeID == true) {
				if (Input.GetMouseButtonUp (0) == true) {
					if (Info != null) {
						System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(Info.link) { UseShellExecute = true });
					}
				}
			}
		}
	}

	private bool SearchActive()
	{
		var ray = Camera.main.ScreenPointToRay(Input.mousePosition);
		RaycastHit hit;
		if (Physics.Raycast(ray, out hit) == true) {
			var hitObj = hit.collider.gameObject;
			if (hitObj == goCorider) {
				return true;
			}
		}
		return false;
	}
}
