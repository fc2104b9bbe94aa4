/*
 * Artist header panel: a name line plus an optional id line with an icon and a clickable collider.
 * SetTwitter builds the open address from the id and lays out the icon and collider the same way
 * as InfoObjTwitter; an empty id hides that line instead. Its extra height feeds GetHeight. Update
 * turns the id red while the collider is hovered and opens the address on left-button release.
 * Awake must have found the children before SetName and SetTwitter are called.
 */
using UnityEngine;

public class InfoPanelArtist : MonoBehaviour
{
	private GameObject goName;
	private GameObject goIconTW;
	private GameObject goIdTW;
	private GameObject goCorider;
	private TextMesh tmName;
	private TextMesh tmIdTW;
	/// <summary>
	/// Height added by the id line; 0 when it is hidden.
	/// </summary>
	private float exHeight;
	private bool enableInput = true;
	private bool activeID;
	/// <summary>
	/// Empty means a click opens nothing.
	/// </summary>
	private string openAdr = string.Empty;

	public	void SetName(string name)
	{
		if (tmName != null) {
			tmName.text = name;
		}
	}
	public	void SetTwitter(string id)
	{
		if (id != string.Empty) {
			openAdr	= "https://twitter.com/" + id;
			if (tmIdTW != null) {
				tmIdTW.text = id;
				if (goIconTW != null) {
					// The icon sits half the id's width plus 32 to the left of the text position.
					float cw = GetWidth (tmIdTW) / 2f;
					Vector3 v = goIconTW.transform.localPosition;
					v.x = -cw - 32f;
					goIconTW.transform.localPosition = v;
				}
				var c = goCorider.GetComponent<BoxCollider> ();
				if (c != null) {
					Vector3 v = c.size;
					// The collider spans the id plus 64 units and is 32 high, so it covers both
					// icon and text.
					v.x = GetWidth (tmIdTW) + 32f + 32f;
					v.y = 32f;
					c.size = v;
				}
				// Reparented so the -24, -16 offset is measured from the id text.
				goCorider.transform.SetParent(goIdTW.transform);
				Vector3 o = goCorider.transform.localPosition;
				o.x = -24f;
				o.y = -16f;
				goCorider.transform.localPosition = o;
				exHeight = tmIdTW.fontSize + 8f;		//fontSizeで計算しているが、characterSizeの関係で実際より少し広くなる
			}
		} else {
			openAdr = string.Empty;
			if (goIconTW != null) {
				goIconTW.SetActive (false);
			}
			if (goIdTW != null) {
				goIdTW.SetActive (false);
			}
			if (goCorider != null) {
				// A deactivated collider can't be hit by the raycast, so hover never triggers.
				goCorider.SetActive (false);
			}
			exHeight = 0f;
		}
	}
	public	float	GetHeight()
	{
		return 38f + exHeight + 16f;
	}
	public void EnableInput(bool enable)
	{
		enableInput = enable;
	}

	/// <summary>
	/// Same measurement as InfoObj.GetTextWidth.
	/// </summary>
	private	float GetWidth(TextMesh mesh)
	{
		float w = 0f;
		foreach(char c in mesh.text) {
			CharacterInfo chinfo;
			if (mesh.font.GetCharacterInfo (c, out chinfo, mesh.fontSize, mesh.fontStyle) == true) {
				w += chinfo.advance;
			}
		}
		return (float)w * mesh.characterSize * 0.1f;		//fontSizeは関係なさそう？でもfontSizeそのままにしておかないと何もキャラがない時に0になる
	}

	private void Awake()
	{
		Transform tf;

		tf = this.transform.Find("Artist");
		if (tf != null) {
			goName = tf.gameObject;
		}
		tf = this.transform.Find("Icon_TW");
		if (tf != null) {
			goIconTW = tf.gameObject;
		}
		tf = this.transform.Find("Twitter");
		if (tf != null) {
			goIdTW = tf.gameObject;
		}
		tf = this.transform.Find("Corider");
		if (tf != null) {
			goCorider = tf.gameObject;
		}
		if (goName != null) {
			tmName = goName.GetComponent<TextMesh> ();
		}
		if (goIdTW != null) {
			tmIdTW = goIdTW.GetComponent<TextMesh> ();
		}
    }

	void Update()
	{
		// No link check here; an empty openAdr is caught at click time instead.
		if (enableInput == true) {
			var active = SearchActive ();
			if (active == true && activeID == false) {
				if (tmIdTW != null) {
					tmIdTW.color = Color.red;
				}
                activeID = true;
            } else if (active == false && activeID == true) {
				if (tmIdTW != null) {
					tmIdTW.color = Color.white;
				}
				activeID = false;
			}
			if (activeID == true) {
				if (Input.GetMouseButtonUp (0) == true) {
					if (openAdr != string.Empty) {
						System.Diagnostics.Process.Start(openAdr);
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
			// Only the nearest hit counts, and it must be the collider itself.
			if (hitObj == goCorider) {
				return true;
			}
		}
		return false;
	}
}
