/*
 * Shows a texture in a floating preview window that the user can drag and zoom. Awake finds the
 * "Window" and "Image" children, and Start hides the window. While not dragging, a mouse press
 * that raycasts onto the window collider starts a drag, and the wheel over the window changes
 * Scale. While dragging, Update follows the mouse until the button is released. AttachTexture and
 * SetScale resize the image and window from the texture size.
 */
using UnityEngine;

public class PreviewWindow : MonoBehaviour {

	/// <summary>
	/// Zoom in tenths: Update keeps it between 4 and 10, giving an image scale of 0.4 to 1.0.
	/// </summary>
	private int Scale=6;

	private GameObject goWindow;
	private GameObject goImage;

	private SpriteRenderer spWindow;
	private SpriteRenderer spImage;

	private bool bDrag;
	private Vector2 posWindow;
	private Texture2D Tex;

	// Use this for initialization
	void Awake () {

		goWindow = null;
		goImage = null;
		spWindow = null;
		spImage = null;

		// Missing children leave their fields null, and the later steps check for null.
		for ( int i=0; i<this.transform.childCount; i++ ) {
			var child = this.transform.GetChild( i );
			if ( child.gameObject.name == "Window" ) {
				goWindow = child.gameObject;
				spWindow = child.gameObject.GetComponent<SpriteRenderer>();
			} else
			if ( child.gameObject.name == "Image" ) {
				goImage = child.gameObject;
				spImage = child.gameObject.GetComponent<SpriteRenderer>();
			}
		}

		// The root is scaled by 100, so SetScale gives the window size in hundredths of pixels.
		this.transform.localScale = new Vector3( 100, 100, 1 );
	}

	void Start() {
		Visible( false );
	}

	// Update is called once per frame
	void Update () {

		if ( this.bDrag ) {
			if ( InputCapture.GetMouseButtonUp( 0 ) ) {
			    this.bDrag = false;
			}
		} else {
		    if ( InputCapture.GetMouseButtonDown( 0 ) ) {
			RaycastHit h;
			Ray r;
			r = Camera.main.ScreenPointToRay( Input.mousePosition );
			if ( Physics.Raycast( r, out h ) ) {
			    if ( h.collider.gameObject == this.goWindow ) {
				this.bDrag = true;
			    }
			}
		    } else
		    if ( IsCursorOnPreview() ) {
			float scroll = InputCapture.GetMouseWheel();
			if ( scroll != 0 ) {	//Scroll発生時
				// SetScale runs on any wheel movement, even when Scale is already at its limit.
				if ( scroll > 0 && this.Scale < 10 ) this.Scale++;
				if ( scroll < 0 && this.Scale > 4 ) this.Scale--;
				SetScale();
			}
		    }
		}

		if ( this.bDrag ) {
		    // The world position is kept within 0–1920 by 0–1080.
		    this.posWindow = Camera.main.ScreenToWorldPoint( Input.mousePosition );
		    if ( this.posWindow.x < 0 ) 	this.posWindow.x = 0;
		    if ( this.posWindow.x > 1920 ) 	this.posWindow.x = 1920;
		    if ( this.posWindow.y < 0 ) 	this.posWindow.y = 0;
		    if ( this.posWindow.y > 1080 ) 	this.posWindow.y = 1080;
		    SetPosition( this.posWindow );
		}

	}

	public bool IsCursorOnPreview() {
		RaycastHit h;
		Ray r;
		bool over=false;
		r = Camera.main.ScreenPointToRay( Input.mousePosition );
		if ( Physics.Raycast( r, out h ) ) {
		    if ( h.collider.gameObject == this.goWindow )
			over = true;
		}
		return over;
	}

	public void Visible( bool v ) {
		this.gameObject.SetActive( v );
	}
	public void SetPosition( Vector2 pos ) {
		this.transform.localPosition = pos;
	}

	/// <summary>
	/// A null texture gives a zero-size rectangle and scale values of 0.
	/// </summary>
	public void AttachTexture( Texture2D tex ) {
		this.Tex = tex;
		float sx=0, sy=0;
		if ( tex != null ) {
		    sx = tex.width;
		    sy = tex.height;
		}
		Rect r = new Rect( 0, 0, sx, sy );
		Vector2 p = new Vector2( 0.5f, 0.5f );
		if ( this.spImage != null )
			this.spImage.sprite = Sprite.Create( tex, r, p );
		SetScale();
	}
	public void SetScale() {
	    Vector3 s1 = Vector3.one;
	    float sx = 0, sy = 0;
	    if ( this.Tex != null ) {
		sx = this.Tex.width;
		sy = this.Tex.height;
	    }
	    float w=1.0f, h=1.0f;
	    // Example: an 800x600 texture at Scale 6 gives scale 0.6 and an image of 480x360.
	    float sc = this.Scale*0.1f;
	    s1 = new Vector3( sc, sc, 1 );
	    w = sx*sc;
	    h = sy*sc;
	    if ( this.goImage != null )
		this.goImage.transform.localScale = s1;
	    if ( this.spWindow != null ) {
		// A 32-unit border is added and divided by 100 for the root scale: 480x360 gives a window
		// and collider of 5.12x3.92.
		float w1 = (w+32)/100.0f;
		float h1 = (h+32)/100.0f;
		Vector2 s2 = new Vector2( w1,h1 );
		this.spWindow.size = s2;
		var bc = this.goWindow.GetComponent<BoxCollider>();
		if ( bc != null ) {
		    bc.size = s2;
		}
	    }
	}
}
