/*
 * Shows one puzzle image from an asset bundle in a full-screen viewer, first scaled so its height
 * fits 1080 units, with buttons that switch between that fit size and actual size, where it can be
 * scrolled vertically. Update runs a state machine: Show enters Disp, each finished fade settles
 * in DispWait, and a right-click release starts Hide, which unloads the bundle and returns to
 * Wait. OnAction starts the Up and Down transitions, and Update finishes them once the
 * EasingSprite stops moving. CheckDrag, CheckScroll and DispWheel share the drag flags and the
 * current button. Start must have run before Show is called.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using ImageLayoutLib;
using ImageLayoutLib.Object;

public class Gallery : MonoBehaviour
{
	/// <summary>
	/// Child object named "img"; every move, scale and fade of it goes through easingSprite.
	/// </summary>
	private GameObject img;
	/// <summary>
	/// 1080 divided by the texture height, set in LoadImage; for example, a 2160-high texture gives
	/// 0.5. The zoom buttons are used only when this is below 1.
	/// </summary>
	private float minScale;

	private ImageLayout imageLayout;
	private ObjButton btnUp;
	private ObjButton btnDown;
	private ObjButton btnCurrent;
	/// <summary>
	/// Duration in seconds shared by every fade, scale and eased move.
	/// </summary>
	private float fadeTime = 0.25f;
	private ObjImage imgWheel1;
	private ObjImage imgWheel2;

	private Mode mode;
	private float frame;
	/// <summary>
	/// Seconds the cursor has stayed still while the current button is shown; 2 seconds hides the
	/// button.
	/// </summary>
	private float passCursorStop;
	private bool hideBtn;
	private Vector2 beforePos;
	/// <summary>
	/// True while the image is at actual size; only then do dragging and the wheel scroll move it.
	/// </summary>
	private bool modeUp;
	/// <summary>
	/// Clamp range for the image's y position at actual size, computed in LoadImage.
	/// </summary>
	private float posMin;
	private float posMax;

	private EasingSprite easingSprite;
	/// <summary>
	/// Kept so that Hide can unload the bundle after the fade-out.
	/// </summary>
	private AssetBundle assetBundle;
	private bool dispWheel;
	/// <summary>
	/// Phase of the wheel icon's bob, wrapped into 0 to 2.5 seconds.
	/// </summary>
	private float passWheel;
	private Vector3 posWheel;
	private Vector3 posOrgWheel;

	/// <summary>
	/// modePreDrag means the left button is down but the cursor hasn't passed the move threshold;
	/// modeDrag means the image follows the cursor.
	/// </summary>
	private bool modeDrag;
	private bool modePreDrag;
	private Vector2 vDragStart;
	private enum Mode : int
	{
		Wait,
		Disp,
		DispWait,
		Hide,
		Up,
		Down,
	};

	void Start()
	{
		Transform tf;
		tf = this.gameObject.transform.Find("img");
		if (tf != null) {
			img = tf.gameObject;
			img.SetActive (false);
			easingSprite = img.GetComponent<EasingSprite> ();
		}

		//ボタン初期化
		GameObject objBtn;
		// The button layout is realized once and kept for the viewer's lifetime; its DECIDE
		// actions arrive in OnAction.
		objBtn = ImageLayout.Load("Images/gallerybtn", 1, null, 50f, true);
		if (objBtn != null) {
			ImageLayout imageLayout = objBtn.GetComponent<ImageLayout>();
			if (imageLayout != null) {
				var canvasSize = imageLayout.GetCanvasSize();
				imageLayout.RegistActionFunc(OnAction);
				imageLayout.Realize(false, canvasSize, null, true);
				imageLayout.SetSortingLayerName("Gallery");
				btnUp = imageLayout.FindObject("up") as ObjButton;
				btnDown = imageLayout.FindObject("down") as ObjButton;
				if (btnUp != null) {
					btnUp.Visible(false);
				}
				if (btnDown != null) {
					btnDown.Visible(false);
				}
				imgWheel1 = imageLayout.FindObject("wheel1") as ObjImage;
				imgWheel2 = imageLayout.FindObject("wheel2") as ObjImage;
				DispWheel (false);
				// wheel2 is the icon that bobs; its layout position is the centre of the bob.
				posOrgWheel = imgWheel2.GetOrgPosition ();
			}
			this.imageLayout = imageLayout;
		}

		dispWheel = false;
		modeDrag = false;
		modePreDrag = false;
		mode = Mode.Wait;
	}

	void Update()
	{
		if (dispWheel == true) {
			// Sine bob with a 2.5 s period and 30 units amplitude; for example, passWheel 0.625
			// gives r 0.25, sin(π/2) = 1, so the icon sits 30 units above its origin.
			passWheel += Time.deltaTime;
			if (passWheel >= 2.5f) {
				passWheel -= 2.5f;
			}
			float r = passWheel / 2.5f;
			var y = Mathf.Sin (r * Mathf.PI * 2f);
			posWheel = posOrgWheel;
			posWheel.y += y * 30f;
			imgWheel2.SetPosition (posWheel);
		}
		if (modeUp == true) {
			// Runs before the switch so DispWait sees this frame's drag flags.
			CheckDrag ();
		}

		switch (mode) {
		case Mode.Disp:
			if (easingSprite.IsMotion () == false) {		//フェードが終了
				mode = Mode.DispWait;
				// The up button appears only when the image is taller than the screen.
				if (minScale < 1f) {
					if (btnUp != null) {
						btnUp.Visible (true);
					}
					btnCurrent = btnUp;
				}
				// DispWheel forces false unless btnCurrent is btnDown, so at fit size this only
				// records the wheel as hidden.
				DispWheel (true);
				hideBtn = false;
				passCursorStop = 0f;
				beforePos = GetMousePos ();
			}
			break;

		case Mode.DispWait:
			// Releasing the right button closes the viewer from either zoom level.
			if (Input.GetMouseButtonUp (1) == true) {
				frame = 0f;
				mode = Mode.Hide;
				easingSprite.ColorTo (new Color (1f, 1f, 1f, 0f), fadeTime, EasingSprite.EASING.OUT);
				if (btnUp != null) {
					btnUp.Visible (false);
				}
				if (btnDown != null) {
					btnDown.Visible (false);
				}
				DispWheel(false);
				btnCurrent = null;
				modeUp = false;
			} else {
				if (minScale < 1f && btnCurrent != null) {
					if (hideBtn == true) {							//ボタンを消している
						// A hidden button comes back only on cursor movement outside any drag, so
						// a drag doesn't bring it back mid-gesture.
						if (beforePos != GetMousePos () && modeDrag == false && modePreDrag == false) {		//カーソルが動いたらボタン表示
							hideBtn = false;
							btnCurrent.Visible (true);
							DispWheel (true);
							passCursorStop = 0f;
						}
					} else if (btnCurrent.IsActive () == false) {
						// Time is counted only while IsActive reports false and the cursor hasn't
						// moved since last frame.
						if (beforePos == GetMousePos ()) {
							passCursorStop += Time.deltaTime;
							if (passCursorStop >= 2f) {
								hideBtn = true;
								btnCurrent.Visible (false);
								DispWheel (false);
								passCursorStop = 0f;
							}
						}
					} else {
						passCursorStop = 0f;			//カーソルを放置して止めているかどうか。動くとOFFになり
					}
					// Refreshed each frame so every comparison is against the previous frame's
					// position.
					beforePos = GetMousePos();
				}
			}
			// On the frame that starts Hide, modeUp is already false, so this does nothing.
			CheckScroll ();
			break;

		case Mode.Hide:
			if (easingSprite.IsMotion () == false) {		//フェードが終了
				mode = Mode.Wait;
				img.SetActive (false);
				if (assetBundle != null) {
					// Passing false keeps objects already loaded from the bundle, such as the
					// texture behind the current sprite.
					assetBundle.Unload (false);
					assetBundle = null;
				}
			}
			break;

		case Mode.Up:
			if (easingSprite.IsMotion () == false) {		//フェードが終了
				mode = Mode.DispWait;
				// Actual size reached: scrolling is enabled and the down button becomes current,
				// which is what lets DispWheel show the wheel.
				modeUp = true;
				if (btnDown != null) {
					btnDown.Visible (true);
				}
				btnCurrent = btnDown;
				DispWheel (true);
			}
			break;

		case Mode.Down:
			if (easingSprite.IsMotion () == false) {		//フェードが終了
				mode = Mode.DispWait;
				modeUp = false;
				if (btnUp != null) {
					btnUp.Visible (true);
				}
				btnCurrent = btnUp;
				DispWheel (true);
			}
			break;

		default:
			break;
		}
	}


	/// <summary>
	/// Receives button decisions from the layout. "up" scales to 1 about the current position,
	/// while "down" recentres to (960, 540) and scales back to minScale. The mode switch only
	/// starts the motion; Update finishes it once the EasingSprite stops.
	/// </summary>
	void OnAction(int player, ImageLayoutLib.ACTION act, string name)
	{
		switch (act) {
		case ImageLayoutLib.ACTION.DECIDE:
			if (name == "up") {
				easingSprite.ScaleTo (new Vector3 (1f, 1f, 1f), fadeTime, EasingSprite.EASING.OUT);		//等倍へ
				mode = Mode.Up;
				if (btnUp != null) {
					btnUp.Visible (false);
				}
			} else if (name == "down") {
				easingSprite.MoveTo (new Vector3 (960f, 540f, 0f), fadeTime, EasingSprite.EASING.OUT);
				easingSprite.ScaleTo (new Vector3 (minScale, minScale, 1f), fadeTime, EasingSprite.EASING.OUT);		//縮小へ
				mode = Mode.Down;
				if (btnDown != null) {
					btnDown.Visible (false);
				}
			}
			break;
		}
	}
	Vector2 GetMousePos()
	{
		// The world point is narrowed to Vector2, dropping z, so position comparisons ignore
		// depth.
		return Camera.main.ScreenToWorldPoint (Input.mousePosition);
	}

	void CheckScroll()
	{
		if (modeUp == true) {
			float fScl = Input.GetAxis ("Mouse ScrollWheel");
			if (fScl != 0) {
				Vector3 v = img.transform.localPosition;
				// One wheel notch maps to 1000 units per axis step; for example, an axis value of
				// 0.1 lowers y by 100 before clamping.
				var posY = v.y - (fScl * 1000f);
				posY = Mathf.Clamp (posY, posMin, posMax);
				easingSprite.MoveTo (new Vector3 (960f, posY, 0f), fadeTime, EasingSprite.EASING.OUT);
			}
		}
	}


	public	void Show(string package, string puzzle)
	{
		img.SetActive (false);
		// Must come before SetScale, because LoadImage sets minScale.
		LoadImage (package, puzzle);
		easingSprite.SetPos (new Vector3 (960f, 540f, 0f));
		easingSprite.SetScale (new Vector3 (minScale, minScale, 1f));
		easingSprite.SetColor (new Color (1f, 1f, 1f, 0f));
		easingSprite.ColorTo (new Color (1f, 1f, 1f, 1f), fadeTime, EasingSprite.EASING.OUT);
		img.SetActive (true);
		btnCurrent = null;
		frame = 0f;
		mode = Mode.Disp;
		modeUp = false;
	}
	public	bool	IsActive()
	{
		// Also true during the closing fade, until Hide finishes.
		if (mode == Mode.Wait) {
			return false;
		}
		return true;
	}

	void LoadImage(string package, string puzzle)
	{
		AssetBundle bundle = GameManager.Instance.GetAssetBundle (package);
		// The puzzle's info list is read from the same bundle; the first mode entry names the full
		// image texture.
		Database<PuzzleInfo> database = new Database<PuzzleInfo> ("infolist.json", bundle);
		PuzzleInfo info = database.GetInfo (puzzle);
		if (info == null) {
			return;
		}
		Texture2D tex2D = bundle.LoadAsset (info.mode [0].nameFull, typeof(Texture2D)) as Texture2D;
		if (img != null && tex2D != null) {
			Rect rect = new Rect(0, 0, tex2D.width, tex2D.height);
			// One pixel per unit with a centred pivot, so texture pixels map directly to world
			// units.
			Sprite sprite = Sprite.Create(tex2D, rect, new Vector2(0.5f, 0.5f), 1f);
			var renderer = img.GetComponent<SpriteRenderer>();
			if (renderer != null) {
				renderer.sprite = sprite;
			}
			// For example, height 2160 gives minScale 0.5, size 540, and a range of 0 to 1080.
			// Height 1080 gives scale 1 and the range 540 to 540.
			minScale = 1080f / tex2D.height;
			float size = (tex2D.height - 1080f) / 2f;
			posMin = 540f - size;
			posMax = 540f + size;
		}
		assetBundle = bundle;
	}

	void DispWheel(bool disp)
	{
		// The wheel may show only at actual size, with the down button current, and never during a
		// press or drag.
		if (btnCurrent != btnDown) {
			disp = false;
		}
		if (modeDrag || modePreDrag) {
			disp = false;
		}
		if (imgWheel1 != null) {
			imgWheel1.Visible (disp);
		}
		if (imgWheel2 != null) {
			imgWheel2.Visible (disp);
		}
		// The bob restarts from its origin only when the wheel turns on, not on repeated calls.
		if (disp == true && dispWheel == false) {
			imgWheel2.SetPosition (posOrgWheel);
			passWheel = 0f;
		}
		dispWheel = disp;
	}

	void CheckDrag()
	{
		// A pending press becomes a drag once the cursor moves more than 4 units vertically from
		// the press point; releasing first cancels it.
		if (modePreDrag == true) {
			if (Input.GetMouseButtonUp (0) == true) {
				modePreDrag = false;
			} else {
				Vector3 mp = Camera.main.ScreenToWorldPoint(Input.mousePosition);
				mp.x -= vDragStart.x;
				mp.y -= vDragStart.y;
				if (Mathf.Abs (mp.y) > 4) {						//移動しきい値を越える
					modePreDrag = false;
					modeDrag = true;
					// The start is reset at the threshold so the image doesn't jump by the
					// distance already moved.
					vDragStart = Camera.main.ScreenToWorldPoint (Input.mousePosition);
					//ドラッグモードに入ったらボタンを消す
					hideBtn = true;
					btnCurrent.Visible (false);
					DispWheel (false);
				}
			}
		}

		if (modeDrag == false) {
			if (modePreDrag == false && Input.GetMouseButtonDown (0) == true) {		//ドラッグ開始フラグ
				vDragStart = Camera.main.ScreenToWorldPoint (Input.mousePosition);
				modePreDrag = true;
			}
		} else {
			if (Input.GetMouseButtonUp (0) == true) {			//ドラッグを終了
				modeDrag = false;
			} else {
				Vector3 mp = Camera.main.ScreenToWorldPoint (Input.mousePosition);
				Vector3 v = img.transform.localPosition;
				// Moves by the cursor's vertical change since last frame, applied at once with
				// zero duration; for example, y 540 with a 20-unit move gives 560, clamped to
				// posMin..posMax.
				var y = mp.y - vDragStart.y;
				y = Mathf.Clamp (v.y + y, posMin, posMax);
				easingSprite.MoveTo (new Vector3 (960f, y, 0f), 0f, EasingSprite.EASING.NONE);
				vDragStart = mp;
			}
		}
	}
}
