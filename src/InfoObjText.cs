/*
 * Row that shows an entry's text in the configured language. When the entry has a link, the row
 * highlights on mouse hover and opens the link through the shell on left-button release. Hover is
 * found by raycasting against a BoxCollider that SetInfo adds, so Awake must have found the "Text"
 * child first.
 */
using UnityEngine;


public class InfoObjText : InfoObj
{
	private GameObject goText;
	private TextMesh Text;
	private bool activeID;
	private Color linkNorm	= new Color(1f, 1f, 1f);
	private Color linkActive= new Color(83f/255f, 1f, 87f/255f);

	public override void SetInfo(TreeNodeInfo.Info.InfoObj info)
	{
		base.SetInfo (info);
		// The language setting's numeric value indexes the entry's text array.
		var language = (int)GameManager.Instance.configInfo.language;
		if (Text != null) {
			Text.fontSize = info.size;
			Text.text = info.text [language];
			if (info.link != string.Empty) {
				Text.color = linkNorm;
			} else {
				Text.color = Color.white;
			}
		}
		// The added collider is both the raycast target and the height source: its y size plus 8
		// units of padding.
		var box = goText.AddComponent<BoxCollider> ();
		if (box != null) {
			Height = (int)box.size.y + 8;
		} else {
			Height = info.size + 8;
		}
	}

	private void Awake()
	{
		Transform tf;
		tf = this.transform.Find("Text");
		if (tf != null) {
			goText = tf.gameObject;
			Text = goText.GetComponent<TextMesh>();
		}
	}

	private void Start()
	{
	}

	void Update()
	{
		if (enableInput == true && Info.link != string.Empty) {
			var active = SearchActive ();
			// Colour changes only when hover state flips; activeID holds the previous state.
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
		// Only the nearest hit counts, so any collider in front of the text blocks hover.
		if (Physics.Raycast(ray, out hit) == true) {
			var hitObj = hit.collider.gameObject;
			if (hitObj == goText) {
				return true;
			}
		}
		return false;
	}
}
