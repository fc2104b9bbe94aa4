/*
 * Builds and drives one tile in a list of puzzle entries. Create either builds a puzzle tile
 * through MakeOverlay or a back-button tile through MakeBack; both add child GameObjects with
 * sprite renderers and trigger colliders under this transform. Later calls toggle those children:
 * the favorite icons and balloon, the new mark, the counter, the disable mask, the clear badges
 * and a pressed offset. Callers hit-test by passing a hit object to IsPanelCollider or
 * IsFavoriteCollider. Update runs a three-phase badge animation that ExecClearEffect starts.
 * Create reads langIndex and bFavorite, so ChangeLang and SetFavorite calls made before it decide
 * the first sprites.
 */
using UnityEngine;

public class ListNodeInfo : MonoBehaviour {
	private GameObject					objPanelCollider;
	private GameObject					objFavoriteCollider;
	private GameObject					objPanelSprite;
	private GameObject					objNewMark;
	private GameObject					objCounter;
	private GameObject					objCounterBG;
	private GameObject					objDisableMask;
	private GameObject					objShadow;
	private GameObject					objFavBalloon;
	private GameObject					objClearMask;
	private SpriteRenderer				srClearMask;
	private Sprite						spFavBalloon;
	private Sprite						spUnFavBalloon;

	private TreeNodeInfo				info;

	private bool						enablePannel;
	private string						nodeID;
	private bool						backButton;

	/// <summary>
	/// Index 0 holds the "off" icon and index 1 the "on" icon. Both stay null on back buttons and
	/// on entries with an empty puzzle ID.
	/// </summary>
	private GameObject[]				objFavorite = new GameObject[2];

	/// <summary>
	/// Three badge slots, each with a fixed and a rotated variant. Slot i sits at local x = 39 +
	/// 43*i, so slots 0, 1 and 2 sit at x = 39, 82 and 125.
	/// </summary>
	private GameObject[]				objClearFix = new GameObject[3];
	private GameObject[]				objClearRot = new GameObject[3];

	/// <summary>
	/// Guards DispFavBalloon and HideFavBalloon, so a repeated call does not restart the same
	/// tween.
	/// </summary>
	private bool						dispBalloon;
	private bool						bFavorite;
	private EasingSprite				esFavBalloon;

	private int							langIndex;

	/// <summary>
	/// Phases of the clear-badge effect, advanced once per frame in Update.
	/// </summary>
	private enum EffFlow {
		init,
		light_on,
		light_off,
		resize,
	}

	/// <summary>
	/// Effect state shared between ExecClearEffect and Update. effClearPass is the time spent in
	/// the current phase and resets at each phase change.
	/// </summary>
	private EffFlow						flowEffClear;
	private bool						execEffClear;
	private GameObject					goEffClear;
	private float						effClearPass;
	private int							clearEffIndex;

	/// <summary>
	/// The badges exist only on tiles built by MakeOverlay. index picks slot 0 to 2, and rot picks
	/// the rotated variant over the fixed one.
	/// </summary>
	public void ExecClearEffect( int index, bool rot ) {
		if (rot) {
			goEffClear = objClearRot[index];
		}
		else {
			goEffClear = objClearFix[index];
		}
		// Hides the badge so it appears only when the light-on phase reaches full brightness.
		goEffClear.SetActive(false);
		execEffClear = true;
		// The init phase runs on the next Update, not here.
		flowEffClear = EffFlow.init;
		clearEffIndex = index;
	}

	public bool IsExecClearEffect() {
		return execEffClear;
	}

	public TreeNodeInfo GetInfo() {
		return info;
	}

	public void Create( string id, TreeNodeInfo n, bool back ) {
		nodeID = id;
		info = n;
		backButton = back;

		// Every build starts the tile enabled, whatever state it had before.
		enablePannel = true;

		if( !back ) {
			MakeOverlay( n );
		}
		else {
			MakeBack();
		}
	}

	public string GetID() {
		return nodeID;
	}

	private void MakeOverlay( TreeNodeInfo n ) {
		// A null node leaves every child unbuilt. The setters null-check their objects, so later
		// calls do nothing.
		if( n == null )		return;

		TreeNodeInfo.Info info = n.GetInfo();

		Vector2						pivot = new Vector2( 0.5f, 0.5f );
		Sprite						spCover = null;
		// If the thumbnail does not load, the cover sprite stays null and the collider falls back
		// to 300 by 300.
		Texture2D					texPuzzle = (Texture2D)Resources.Load( info.GetThumbnail(), typeof( Texture2D ) );
		if( texPuzzle != null ) {
			Rect					rectS = new Rect( 0f, 0f, texPuzzle.width, texPuzzle.height );
			// One pixel per unit makes one local unit equal one texel, so the collider size below
			// matches the texture size in pixels.
			spCover = Sprite.Create( texPuzzle, rectS, pivot, 1 );
		}

		// Sorting orders on the ListPiece layer run from back to front: shadow 0, cover 1, disable
		// mask 10, counter background 20, new mark 21, fixed badge 22, rotated badge 23, favorite
		// icons 25 and 26, balloon 27, counter text 30.
		GameObject					panel = new GameObject( "Sprite" );
		panel.transform.SetParent( transform );
		panel.transform.localPosition = Vector3.zero;
		SpriteRenderer				sr = panel.AddComponent<SpriteRenderer>();
		sr.sprite = spCover;
		sr.sortingLayerName = "ListPiece";
		sr.sortingOrder = 1;
		objPanelSprite = panel;

		// The shadow is parented to the root, not to the panel, so the offset in ActivePanel moves
		// the cover but leaves the shadow in place.
		GameObject objShadow = new GameObject( "Shadow" );
		objShadow.transform.SetParent( transform );
		objShadow.transform.localPosition = Vector3.zero;
		SpriteRenderer				srShadow = objShadow.AddComponent<SpriteRenderer>();
		srShadow.sprite = Resources.Load<Sprite>( "Images/pl_shadow" );
		srShadow.sortingLayerName = "ListPiece";
		srShadow.sortingOrder = 0;
		this.objShadow = objShadow;

		objPanelCollider = new GameObject( "Collider" );
		objPanelCollider.transform.SetParent( transform );
		objPanelCollider.transform.localPosition = Vector3.zero;
		BoxCollider					coll = objPanelCollider.AddComponent<BoxCollider>();
		coll.isTrigger = true;
		if( texPuzzle != null ) {
			coll.size = new Vector3( texPuzzle.width, texPuzzle.height, 0f );
		}
		else {
			coll.size = new Vector3( 300f, 300f, 0f );
		}
		coll.center = new Vector3( 0.5f, 0.5f, 0f );

		// The font size is set to 0 on the loaded prefab asset as well as on the instance. On a
		// TextMesh, 0 means the font's default size is used.
		GameObject objCount = Resources.Load( "Prefab/CountFont" ) as GameObject;
		if( objCount != null ) {
			TextMesh tmPrefab = objCount.GetComponent<TextMesh>();
			tmPrefab.fontSize = 0;

			GameObject obj = Instantiate( objCount );
			obj.name = "Counter";
			obj.transform.SetParent( panel.transform );
			// The counter is a child of the panel, so it moves with the cover when the panel is
			// pressed.
			obj.transform.localPosition = new Vector3( 140f, -120f, 100f );

			TextMesh					tm = obj.GetComponent<TextMesh>();
			tm.fontSize = 0;
			tm.characterSize = 7f;

			objCounter = obj;

			Renderer					render = obj.GetComponent<Renderer>();
			if( render != null ) {
				render.sortingLayerName = "ListPiece";
				render.sortingOrder = 30;
			}
		}

		GameObject counterbg = new GameObject( "counterbg" );
		counterbg.transform.SetParent( panel.transform );
		counterbg.transform.localPosition = new Vector3( 0f, 0f, 1f );
		SpriteRenderer				srCounterBG = counterbg.AddComponent<SpriteRenderer>();
		srCounterBG.sprite = Resources.Load<Sprite>( "Images/pl_infoframe" );
		srCounterBG.sortingLayerName = "ListPiece";
		srCounterBG.sortingOrder = 20;
		objCounterBG = counterbg;

		GameObject newMark = new GameObject( "New" );
		newMark.transform.SetParent( panel.transform );
		newMark.transform.localPosition = new Vector3( 0f, 0f, 3f );
		SpriteRenderer				srNewMark = newMark.AddComponent<SpriteRenderer>();
		srNewMark.sprite = Resources.Load<Sprite>( "Images/pl_new" );
		srNewMark.sortingLayerName = "ListPiece";
		srNewMark.sortingOrder = 21;
		objNewMark = newMark;

		GameObject disableMask = new GameObject( "DisableMask" );
		disableMask.transform.SetParent( panel.transform );
		disableMask.transform.localPosition = new Vector3( 0f, 0f, 1f );
		SpriteRenderer				srDisableMask = disableMask.AddComponent<SpriteRenderer>();
		srDisableMask.sprite = Resources.Load<Sprite>( "Images/pl_disable" );
		srDisableMask.sortingLayerName = "ListPiece";
		srDisableMask.sortingOrder = 10;
		disableMask.SetActive( false );
		objDisableMask = disableMask;

		// Both badge variants start hidden. SetClear and the clear effect switch them on later.
		for( int i = 0; i < 3; i++ ) {
			GameObject fg = new GameObject( "ClearFix" + ( i + 1 ) );
			fg.transform.SetParent( panel.transform );
			fg.transform.localPosition = new Vector3( 39f + 43f * i, 120f, 1f );
			fg.transform.localScale = new Vector3( 0.5f, 0.5f, 1f );
			SpriteRenderer				srClearFix = fg.AddComponent<SpriteRenderer>();
			srClearFix.sprite = Resources.Load<Sprite>( "Images/pl_clear"+(i+1)+"_f" );
			srClearFix.sortingLayerName = "ListPiece";
			srClearFix.sortingOrder = 22;
			fg.SetActive( false );
			objClearFix[i] = fg;

			GameObject rg = new GameObject( "ClearRot" + ( i + 1 ) );
			rg.transform.SetParent( panel.transform );
			rg.transform.localPosition = new Vector3( 39f + 43f * i, 120f, 1f );
			rg.transform.localScale = new Vector3( 0.5f, 0.5f, 1f );
			SpriteRenderer				srClearRot = rg.AddComponent<SpriteRenderer>();
			srClearRot.sprite = Resources.Load<Sprite>( "Images/pl_clear" + (i + 1) + "_r" );
			srClearRot.sortingLayerName = "ListPiece";
			rg.SetActive( false );
			srClearRot.sortingOrder = 23;
			objClearRot[i] = rg;
		}

		// The flash mask sits on the MainPiece layer, not ListPiece. Its position and scale are
		// set when the effect starts.
		GameObject objMask = new GameObject( "ClearMask" );
		objMask.transform.SetParent( panel.transform );
		SpriteRenderer				srMask = objMask.AddComponent<SpriteRenderer>();
		srMask.sprite = Resources.Load<Sprite>( "Images/pl_clear_m" );
		srMask.sortingLayerName = "MainPiece";
		srMask.sortingOrder = 31;
		objMask.SetActive( false );
		objClearMask = objMask;
		srClearMask = srMask;


		// Resetting these first lets later null checks treat "no favorite UI" the same on every
		// build.
		objFavorite[0] = null;
		objFavorite[1] = null;
		// Only entries with a puzzle ID get favorite icons, a favorite collider and a balloon.
		if( n.GetPuzzleID() != string.Empty ) {
			GameObject favOn = new GameObject( "FavoriteOn" );
			favOn.transform.SetParent( panel.transform );
			favOn.transform.localPosition = new Vector3( 0f, 0f, 2f );
			SpriteRenderer			srOn = favOn.AddComponent<SpriteRenderer>();
			srOn.sprite = Resources.Load<Sprite>( "Images/pl_fav_on" );
			srOn.sortingLayerName = "ListPiece";
			srOn.sortingOrder = 25;
			// The "on" icon's texture rect sizes and places the favorite hit area.
			Rect					rect = srOn.sprite.textureRect;
			objFavorite[1] = favOn;

			GameObject favOff = new GameObject( "FavoriteOff" );
			favOff.transform.SetParent( panel.transform );
			favOff.transform.localPosition = new Vector3( 0f, 0f, 2f );
			SpriteRenderer			srOff = favOff.AddComponent<SpriteRenderer>();
			srOff.sprite = Resources.Load<Sprite>( "Images/pl_fav_off" );
			srOff.sortingLayerName = "ListPiece";
			srOff.sortingOrder = 26;
			objFavorite[0] = favOff;

			// The favorite collider is parented to the root, so pressing the panel does not move
			// it. It sits at z -10, in front of the panel collider at z 0.
			objFavoriteCollider = new GameObject( "FavCollider" );
			objFavoriteCollider.transform.SetParent( transform );
			objFavoriteCollider.transform.localPosition = new Vector3( rect.min.x - 180f, rect.min.y - 180f, -10f );
			BoxCollider				collider = objFavoriteCollider.AddComponent<BoxCollider>();
			collider.isTrigger = true;
			collider.size = new Vector3( rect.width, rect.height, 0f );
			collider.center = new Vector3( rect.width / 2f, rect.height / 2f, 0f );

			spFavBalloon = Resources.Load<Sprite>( "Images/pl_fav_balloon_" + langIndex );
			spUnFavBalloon = Resources.Load<Sprite>( "Images/pl_unfav_balloon_" + langIndex );
			GameObject favBalloon = new GameObject( "FavoriteBalloon" );
			favBalloon.transform.SetParent( panel.transform );
			favBalloon.transform.localPosition = new Vector3( 0f, 0f, 2f );
			SpriteRenderer			srBalloon = favBalloon.AddComponent<SpriteRenderer>();
			// Uses the favorite state set by any SetFavorite call made before Create. The balloon
			// offers the opposite action.
			if( bFavorite ) {
				srBalloon.sprite = spUnFavBalloon;
			}
			else {
				srBalloon.sprite = spFavBalloon;
			}
			srBalloon.sortingLayerName = "ListPiece";
			srBalloon.sortingOrder = 27;
			objFavBalloon = favBalloon;

			// The balloon starts fully transparent and 5 units low. This matches the end state of
			// HideFavBalloon, so the first DispFavBalloon tweens in from there.
			esFavBalloon = objFavBalloon.AddComponent<EasingSprite>();
			if( esFavBalloon != null ) {
				esFavBalloon.SetColor( new Color( 1f, 1f, 1f, 0f ) );
				esFavBalloon.SetPos( new Vector3( 0f, -5f, 0f ) );
			}
		}
	}

	/// <summary>
	/// Builds only the cover, shadow and collider, using a language-indexed texture. The setters
	/// for other children then find nulls and do nothing.
	/// </summary>
	private void MakeBack() {
		Vector2						pivot = new Vector2( 0.5f, 0.5f );
		Sprite						spCover = null;
		Texture2D					texPuzzle = (Texture2D)Resources.Load( "Images/pl_back"+langIndex, typeof( Texture2D ) );
		if( texPuzzle != null ) {
			Rect					rectS = new Rect( 0f, 0f, texPuzzle.width, texPuzzle.height );
			spCover = Sprite.Create( texPuzzle, rectS, pivot, 1 );
		}

		GameObject					panel = new GameObject( "Sprite" );
		panel.transform.SetParent( transform );
		panel.transform.localPosition = Vector3.zero;
		SpriteRenderer				sr = panel.AddComponent<SpriteRenderer>();
		sr.sprite = spCover;
		sr.sortingLayerName = "ListPiece";
		sr.sortingOrder = 1;
		objPanelSprite = panel;

		GameObject objShadow = new GameObject( "Shadow" );
		objShadow.transform.SetParent( transform );
		objShadow.transform.localPosition = Vector3.zero;
		SpriteRenderer				srShadow = objShadow.AddComponent<SpriteRenderer>();
		srShadow.sprite = Resources.Load<Sprite>( "Images/pl_shadow" );
		srShadow.sortingLayerName = "ListPiece";
		srShadow.sortingOrder = 0;
		this.objShadow = objShadow;

		objPanelCollider = new GameObject( "Collider" );
		objPanelCollider.transform.SetParent( transform );
		objPanelCollider.transform.localPosition = Vector3.zero;
		BoxCollider					coll = objPanelCollider.AddComponent<BoxCollider>();
		coll.isTrigger = true;
		if( texPuzzle != null ) {
			coll.size = new Vector3( texPuzzle.width, texPuzzle.height, 0f );
		}
		else {
			coll.size = new Vector3( 300f, 300f, 0f );
		}
		coll.center = new Vector3( 0.5f, 0.5f, 0f );
	}

	public bool IsPanelCollider( GameObject obj ) {
		// A reference comparison. When no favorite UI was built, IsFavoriteCollider returns true
		// for a null argument, because both sides are null.
		return (objPanelCollider == obj);
	}

	public bool IsFavoriteCollider( GameObject obj ) {
		return (objFavoriteCollider == obj);
	}

	public GameObject GetPanelSprite() {
		return objPanelSprite;
	}

	/// <summary>
	/// The visible icon follows fav, while the balloon shows the opposite action. bFavorite is
	/// stored so that MakeOverlay and ChangeLang pick the same balloon sprite.
	/// </summary>
	public void SetFavorite( bool fav ) {
		if( fav ) {
			if( objFavorite[0] != null ) {
				objFavorite[0].SetActive( false );
			}
			if( objFavorite[1] != null ) {
				objFavorite[1].SetActive( true );
			}

			if( objFavBalloon != null ) {
				SpriteRenderer			sr = objFavBalloon.GetComponent<SpriteRenderer>();
				if( sr != null ) {
					sr.sprite = spUnFavBalloon;
				}
			}
		}
		else {
			if( objFavorite[0] != null ) {
				objFavorite[0].SetActive( true );
			}
			if( objFavorite[1] != null ) {
				objFavorite[1].SetActive( false );
			}

			if( objFavBalloon != null ) {
				SpriteRenderer			sr = objFavBalloon.GetComponent<SpriteRenderer>();
				if( sr != null ) {
					sr.sprite = spFavBalloon;
				}
			}
		}
		bFavorite = fav;
	}

	/// <summary>
	/// Does not change bFavorite. SetFavorite shows the icons again but does not turn the favorite
	/// collider back on.
	/// </summary>
	public void HideFavorite() {
		if( objFavorite[0] != null ) {
			objFavorite[0].SetActive( false );
		}
		if( objFavorite[1] != null ) {
			objFavorite[1].SetActive( false );
		}
		if( objFavoriteCollider != null ) {
			objFavoriteCollider.SetActive( false );
		}
	}

	public void SetNewMark( bool n ) {
		if( objNewMark != null ) {
			objNewMark.SetActive( n );
		}
	}

	/// <summary>
	/// The background shows for any value other than string.Empty, so a null value also shows it.
	/// </summary>
	public void SetCounter( string c ) {
		if( objCounter != null ) {
			TextMesh				tm = objCounter.GetComponent<TextMesh>();
			if( tm != null ) {
				tm.text = c;
			}
		}

		if( objCounterBG != null ) {
			objCounterBG.SetActive( c != string.Empty );
		}
	}

	/// <summary>
	/// Per slot, rotated wins over fixed, and neither hides both. A slot past the end of either
	/// array is left as it was. Example: fix = {true, true} and rot = {false, true, true} shows
	/// fixed in slot 0 and rotated in slot 1, and leaves slot 2 untouched.
	/// </summary>
	public void SetClear( bool[] fix, bool[] rot ) {
		for( int i=0; i<3; i++ ) {
			if( fix.Length > i && rot.Length > i ) {
				if( rot[i] ) {
					if( objClearRot[i] != null ) {
						objClearRot[i].SetActive( true );
					}
					if( objClearFix[i] != null ) {
						objClearFix[i].SetActive( false );
					}
				}
				else if( fix[i] ) {
					if( objClearRot[i] != null ) {
						objClearRot[i].SetActive( false );
					}
					if( objClearFix[i] != null ) {
						objClearFix[i].SetActive( true );
					}
				}
				else {
					if( objClearRot[i] != null ) {
						objClearRot[i].SetActive( false );
					}
					if( objClearFix[i] != null ) {
						objClearFix[i].SetActive( false );
					}
				}
			}
		}
	}

	public void Enable( bool enable ) {
		if( objDisableMask != null ) {
			// The mask is the inverse of enable, so a disabled tile is greyed out.
			objDisableMask.SetActive( !enable );
		}
		enablePannel = enable;
	}

	public bool IsEnable() {
		return enablePannel;
	}

	/// <summary>
	/// The pressed look moves the cover and all its children to (5, -5), keeps z, and hides the
	/// shadow. Colliders stay in place, so hit-testing does not change.
	/// </summary>
	public void ActivePanel( bool a ) {
		if( a ) {
			if( objPanelSprite != null ) {
				Vector3				temp = objPanelSprite.transform.localPosition;
				objPanelSprite.transform.localPosition = new Vector3( 5f, -5f, temp.z );
			}
			if( objShadow != null ) {
				objShadow.SetActive( false );
			}
		}
		else {
			if( objPanelSprite != null ) {
				Vector3				temp = objPanelSprite.transform.localPosition;
				objPanelSprite.transform.localPosition = new Vector3( 0f, 0f, temp.z );
			}
			if( objShadow != null ) {
				objShadow.SetActive( true );
			}
		}
	}

	public bool IsBackButton() {
		return backButton;
	}

	/// <summary>
	/// Tweens the balloon up to its rest position while fading it to opaque over 0.15 s.
	/// </summary>
	public void DispFavBalloon() {
		if( !dispBalloon ) {
			dispBalloon = true;
			if( esFavBalloon != null ) {
				esFavBalloon.MoveTo( Vector3.zero, 0.15f, EasingSprite.EASING.OUT );
				esFavBalloon.ColorTo( Color.white, 0.15f, EasingSprite.EASING.OUT );
			}
		}
	}

	/// <summary>
	/// Reverses DispFavBalloon, back to 5 units low and transparent.
	/// </summary>
	public void HideFavBalloon() {
		if( dispBalloon ) {
			dispBalloon = false;
			if( esFavBalloon != null ) {
				esFavBalloon.MoveTo( new Vector3( 0f, -5f, 0f ), 0.15f, EasingSprite.EASING.OUT );
				esFavBalloon.ColorTo( new Color( 1f, 1f, 1f, 0f ), 0.15f, EasingSprite.EASING.OUT );
			}
		}
	}

	/// <summary>
	/// Reloads both balloon sprites and reapplies the one matching bFavorite. langIndex is stored
	/// so later builds use the same language.
	/// </summary>
	public void ChangeLang( int idx ) {
		spFavBalloon = Resources.Load<Sprite>( "Images/pl_fav_balloon_" + idx );
		spUnFavBalloon = Resources.Load<Sprite>( "Images/pl_unfav_balloon_" + idx );
		if( objFavBalloon ) {
			SpriteRenderer			sr = objFavBalloon.GetComponent<SpriteRenderer>();
			if( sr != null ) {
				if( bFavorite ) {
					sr.sprite = spUnFavBalloon;
				}
				else {
					sr.sprite = spFavBalloon;
				}
			}
		}
		// Back tiles load the language-indexed image as a Sprite here, while MakeBack builds its
		// sprite from a texture.
		if( backButton ) {
			SpriteRenderer			srPanel = objPanelSprite.GetComponent<SpriteRenderer>();
			if( srPanel != null ) {
				srPanel.sprite = Resources.Load<Sprite>( "Images/pl_back" + idx );
			}
		}
		langIndex = idx;
	}

	private void Start() {
	
	}

	/// <summary>
	/// The init phase takes no time. Each later phase adds deltaTime and, on reaching its timer,
	/// writes the final value exactly before moving on. This means one frame that overshoots the
	/// timer still ends on the target.
	/// </summary>
	private void Update() {
		if( execEffClear ) {
			switch( flowEffClear ) {
			// Starts the mask transparent over the chosen slot. It enlarges both the mask and the
			// badge to 1.5 and lifts the badge to order 30, so it draws above the other ListPiece
			// children.
			case EffFlow.init: {
					effClearPass = 0f;
					flowEffClear = EffFlow.light_on;
					objClearMask.SetActive( true );
					Color c = new Color( 1f, 1f, 1f, 0f );
					srClearMask.color = c;
					objClearMask.transform.localPosition = new Vector3( 39f + 43f * clearEffIndex, 120f, 1f );
					objClearMask.transform.localScale = new Vector3( 1.5f, 1.5f, 1f );
					goEffClear.transform.localScale = new Vector3( 1.5f, 1.5f, 1f );
					SpriteRenderer	sr = goEffClear.GetComponent<SpriteRenderer>();
					sr.sortingOrder = 30;
					SoundTable2.Instance.PlaySE( SoundTable2.SE.Trophy2 );

					break;
				}
			case EffFlow.light_on: {
					// Fades the mask in over 0.5 s. For example, at 0.25 s the alpha is 0.5. At
					// the end the mask is fully white and the badge becomes visible under it.
					float		timer = 0.5f;
					effClearPass += Time.deltaTime;
					if( effClearPass >= timer ) {
						srClearMask.color = Color.white;
						goEffClear.SetActive( true );
						effClearPass = 0f;
						flowEffClear = EffFlow.light_off;
					}
					else {
						float	rate = Mathf.Lerp( 0f, 1f, effClearPass / timer );
						Color	c = srClearMask.color;
						c.a = rate;
						srClearMask.color = c;
					}
					break;
				}
			case EffFlow.light_off: {
					// Fades the mask out over 0.5 s. It then hides the mask and plays the second
					// sound effect.
					float		timer = 0.5f;
					effClearPass += Time.deltaTime;
					if( effClearPass >= timer ) {
						Color	c = srClearMask.color;
						c.a = 0f;
						srClearMask.color = c;
						objClearMask.SetActive( false );
						effClearPass = 0f;
						flowEffClear = EffFlow.resize;
						SoundTable2.Instance.PlaySE( SoundTable2.SE.Trophy );
					}
					else {
						float	rate = Mathf.Lerp( 1f, 0f, effClearPass / timer );
						Color	c = srClearMask.color;
						c.a = rate;
						srClearMask.color = c;
					}
					break;
				}
			case EffFlow.resize: {
					// Shrinks the badge from 1.5 to its resting 0.5 over 1.2 s. For example, at
					// 0.6 s the scale is 1.0. Mathf.Lerp clamps its t value, so the scale never
					// goes below 0.5.
					float		timer = 1.2f;
					effClearPass += Time.deltaTime;
					if( effClearPass >= timer ) {
						Vector3	vec = goEffClear.transform.localScale;
						vec.x = 0.5f;
						vec.y = 0.5f;
						goEffClear.transform.localScale = vec;
						execEffClear = false;
						SpriteRenderer	sr = goEffClear.GetComponent<SpriteRenderer>();
						// Restores the sorting order that MakeOverlay gave this variant: 23 for
						// rotated and 22 for fixed.
						sr.sortingOrder = ( goEffClear == objClearRot[ clearEffIndex ] ) ? 23 : 22;
					}
					else {
						float	rate = Mathf.Lerp( 1.5f, 0.5f, effClearPass / timer );
						Vector3	vec = goEffClear.transform.localScale;
						vec.x = rate;
						vec.y = rate;
						goEffClear.transform.localScale = vec;
					}
					break;
				}
			}
		}
	}
}
