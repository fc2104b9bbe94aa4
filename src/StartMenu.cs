/*
 * Shows a start menu for one TreeNodeInfo, where the player picks one of three piece counts and
 * fixed or rotating pieces, then plays or cancels. Show rebuilds the per-language layout, places a
 * framed preview from ThumbnailFrame, labels each option with its piece total and scales the
 * window in. The layout reports input through OnAction. DECIDE actions change the selection and
 * CHANGESTATE actions track which option button is active; both then call ChangePieceCount or
 * ChangeRotMode to pick the image for each option. Play or cancel sets Select and calls Hide,
 * input is ignored while either scale motion runs, and callers read the result through
 * GetSelection, GetPieceCountIndex and IsRotation.
 */
using UnityEngine;
using ImageLayoutLib;

public class StartMenu : MonoBehaviour
{
    public enum SELECT
    {
        None,
        Start,
        Cancel,
    }

    // ImageLayout
    private ImageLayout				imageLayout = null;
    private GameObject				goImageLayout = null;
	
	// モード情報
	private TreeNodeInfo			infoCurrent;

	// サムネイル
	private GameObject				objThumbnailFrame = null;

	// ウインドウ
	private ImageLayoutLib.Object.ObjImage	objMode = null;
	private bool					fadeinWindow = false;
	private bool					fadeoutWindow = false;

	// ピース
	private int						selPiece = 0;
	private int						activePiece = -1;

	// 回転
	private int						selRot = 0;
	private int						activeRot = -1;

	private SELECT					Select = SELECT.None;
	private SELECT					preSelect = SELECT.None;

	// Use this for initialization
	void Start ()
    {
		Select = SELECT.None;
		fadeinWindow = false;
		fadeoutWindow = false;
	}
	
	// Update is called once per frame
	void Update ()
    {
		if (fadeinWindow)
		{
			bool anime = false;
			if (objMode != null)
			{
				anime |= objMode.IsPlayMotion();
			}
			fadeinWindow = anime;
		}

		if (fadeoutWindow)
		{
			bool anime = false;
			if (objMode != null)
			{
				anime |= objMode.IsPlayMotion();
			}
			fadeoutWindow = anime;

			// Once the scale-down motion stops, the layout is deactivated until the next Show
			// turns it back on.
			if (anime == false)
			{
				imageLayout.gameObject.SetActive(false);
			}
		}

		return;
	}

	public void Show(TreeNodeInfo info)
	{
		// Any previous layout is disposed and destroyed before a new one is loaded, so the
		// language setting is read again on every Show.
		if (imageLayout != null)
		{
			imageLayout.Dispose();
			imageLayout = null;
		}
		if (goImageLayout != null)
		{
			GameObject.Destroy(goImageLayout);
			goImageLayout = null;
		}

		ImageLayoutSetup();

		// サムネイル消す
		if (objThumbnailFrame != null)
		{
			// The old framed preview is destroyed before a new one is built.
			GameObject.Destroy(objThumbnailFrame);
		}
		objThumbnailFrame = null;

		// スケールを戻しておく
		if (objMode != null)
		{
			objMode.SetScale(new Vector3(1.0f, 1.0f, 1.0f));
		}

		// アタッチしている情報
		infoCurrent = info;


		// サムネイル作成
		Texture2D thumbTex = (Texture2D)Resources.Load(info.GetInfo().GetPreview(), typeof(Texture2D));
		if (thumbTex != null)
		{
			Rect	rect = new Rect(0.0f, 0.0f, thumbTex.width, thumbTex.height);
			Sprite	spr = Sprite.Create(thumbTex, rect , new Vector2(0.5f,0.5f), 1.0f);

			// The frame is fitted to the "thumb" locator's size, placed at its position with z set
			// to 200, and parented to the window so it follows the scale motion. objMode must
			// exist whenever a preview texture loads.
			Vector3		locpos = imageLayout.GetLocatorMapPosition("thumb");
			Vector2		size = (Vector2)imageLayout.GetLocatorMapSize("thumb");
			objThumbnailFrame = ThumbnailFrame.Create(spr, size, "Gallery", 5);
			locpos.z = 200.0f;
			objThumbnailFrame.transform.localPosition = locpos;
			objThumbnailFrame.transform.localScale = Vector3.one;
			objThumbnailFrame.transform.SetParent(objMode.transform);
		}

		// Each label shows option ii's piece total, width times height, so a 6x4 setting reads "24
		// Pieces". Each label is then parented to the window so it scales with it.
		ImageLayoutLib.Object.ObjImage	window = imageLayout.FindObject("window") as ImageLayoutLib.Object.ObjImage;
		string[] objtex = new string[3]{ "text1", "text2", "text3" };
		for (int ii = 0; ii < 3; ii++)
		{
			ImageLayoutLib.Object.ObjText objText = imageLayout.FindObject(objtex[ii]) as ImageLayoutLib.Object.ObjText;

			TreeNodeInfo.Info info2 = info.GetInfo();
			TreeNodeInfo.Piece piece = info2.GetPieceInfo(ii);
			int total = piece.width * piece.height;

			objText.SetText(total.ToString() + " Pieces");

			objText.transform.SetParent(window.transform);
		}

		if (objMode != null)
		{
			// The window starts at zero scale and grows to full size over 0.25 seconds.
			objMode.SetScale(new Vector3(0.0f, 0.0f, 1.0f));
			objMode.Scale(Vector3.one, 0.25f, MoveTransform.EASING.IN);
		}
		fadeinWindow = true;

		imageLayout.gameObject.SetActive(true);

		// Every Show resets to the first piece count and fixed rotation with no active option,
		// then refreshes the option images to match.
		selPiece = 0;
		activePiece = -1;

		selRot = 0;
		activeRot = -1;

		ChangePieceCount(selPiece, activePiece);
		ChangeRotMode(selRot, activeRot);

		Select = SELECT.None;
	}

	public void Hide()
	{
		if (objMode != null)
		{
			objMode.Scale(new Vector3(0.0f, 0.0f, 1.0f), 0.25f, MoveTransform.EASING.IN);
		}

		fadeoutWindow = true;
	}

	public SELECT GetSelection()
    {
		return Select;
	}

	/// <summary>
	/// Index 0 to 2 of the chosen piece-count option, the same index Show passes to GetPieceInfo
	/// for that option's label.
	/// </summary>
	public int GetPieceCountIndex()
	{
		return selPiece;
	}

	/// <summary>
	/// True only when the "rot" option is selected.
	/// </summary>
	public bool IsRotation()
	{
		if (selRot == 1)
		{
			return true;
		}

		return false;
	}

    public TreeNodeInfo GetAttachInfo()
    {
        return infoCurrent;
    }

	/// <summary>
	/// True while either scale motion runs, and OnAction ignores all input during that time.
	/// </summary>
	public bool IsFade()
	{
		return fadeinWindow || fadeoutWindow;
	}

    void OnAction(int player, ImageLayoutLib.ACTION act, string name)
    {
		// フェード中は操作できなす
		if (IsFade())
		{
			return;
		}

		switch (act)
		{
			case ImageLayoutLib.ACTION.DECIDE:
				// Play commits Start with no sound effect. The other options act only when the
				// choice actually changes, so pressing the current option does nothing.
				if (name == "play")
				{
					Select = SELECT.Start;
					Hide();
				}
				else if (name == "piece1")
				{
					if (selPiece != 0)
					{
						selPiece = 0;
						ChangePieceCount(selPiece, activePiece);
						PlaySE(SoundTable2.SE.Select);
					}
				}
				else if (name == "piece2")
				{
					if (selPiece != 1)
					{
						selPiece = 1;
						ChangePieceCount(selPiece, activePiece);
						PlaySE(SoundTable2.SE.Select);
					}
				}
				else if (name == "piece3")
				{
					if (selPiece != 2)
					{
						selPiece = 2;
						ChangePieceCount(selPiece, activePiece);
						PlaySE(SoundTable2.SE.Select);
					}
				}
				else if (name == "fix")
				{
					if (selRot != 0)
					{
						selRot = 0;
						ChangeRotMode(selRot, activeRot);
						PlaySE(SoundTable2.SE.Select);
					}
				}
				else if (name == "rot")
				{
					if (selRot != 1)
					{
						selRot = 1;
						ChangeRotMode(selRot, activeRot);
						PlaySE(SoundTable2.SE.Select);
					}
				}
				break;

			// CHANGESTATE reports a button's active state. The matching label switches to
			// "Font/@font02h" while its button is active and back to "Font/@font02" otherwise, and
			// the option images are refreshed.
			case ImageLayoutLib.ACTION.CHANGESTATE:
				if (name == "piece1")
				{
					var btn = imageLayout.FindObject(name) as ImageLayoutLib.Object.ObjTransButton;
					var text = imageLayout.FindObject("text1") as ImageLayoutLib.Object.ObjText;
					if (btn.IsActive())
					{
						activePiece = 0;
						text.SetFont("Font/@font02h");
					}
					else
					{
						activePiece = -1;
						text.SetFont("Font/@font02");
					}
					ChangePieceCount(selPiece, activePiece);
				}
				else if (name == "piece2")
				{
					var btn = imageLayout.FindObject(name) as ImageLayoutLib.Object.ObjTransButton;
					var text = imageLayout.FindObject("text2") as ImageLayoutLib.Object.ObjText;
					if (btn.IsActive())
					{
						activePiece = 1;
						text.SetFont("Font/@font02h");
					}
					else
					{
						activePiece = -1;
						text.SetFont("Font/@font02");
					}
					ChangePieceCount(selPiece, activePiece);
				}
				else if (name == "piece3")
				{
					var btn = imageLayout.FindObject(name) as ImageLayoutLib.Object.ObjTransButton;
					var text = imageLayout.FindObject("text3") as ImageLayoutLib.Object.ObjText;
					if (btn.IsActive())
					{
						activePiece = 2;
						text.SetFont("Font/@font02h");
					}
					else
					{
						activePiece = -1;
						text.SetFont("Font/@font02");
					}
					ChangePieceCount(selPiece, activePiece);
				}
				else if (name == "fix")
				{
					var btn = imageLayout.FindObject(name) as ImageLayoutLib.Object.ObjTransButton;
					if (btn.IsActive())
					{
						activeRot = 0;
					}
					else
					{
						activeRot = -1;
					}
					ChangeRotMode(selRot, activeRot);
				}
				else if (name == "rot")
				{
					var btn = imageLayout.FindObject(name) as ImageLayoutLib.Object.ObjTransButton;
					if (btn.IsActive())
					{
						activeRot = 1;
					}
					else
					{
						activeRot = -1;
					}
					ChangeRotMode(selRot, activeRot);
				}
				break;

			// Cancel closes the menu at once and, unlike the option buttons, plays no sound
			// effect.
			case ImageLayoutLib.ACTION.CANCEL:
				Select = SELECT.Cancel;
				Hide();
				break;
		}

		return;
    }

	/// <summary>
	/// Gives each check image an ID from two parts: 2 if it is the selected option, plus 1 if it is
	/// the active one, so IDs run from 0 to 3. With sel 1 and active 2, check1 shows 0, check2
	/// shows 2 and check3 shows 1. Images missing from the layout are skipped.
	/// </summary>
	private void ChangePieceCount(int sel, int active)
	{
		string[] objtex = new string[3] { "check1", "check2", "check3" };
		for (int ii = 0; ii < 3; ii++)
		{
			ImageLayoutLib.Object.ObjImgDic	obj = imageLayout.FindObject(objtex[ii]) as ImageLayoutLib.Object.ObjImgDic;

			if (obj != null)
			{
				if (ii == sel)
				{
					if (ii == active)
					{
						obj.ChangeID(3);
					}
					else
					{
						obj.ChangeID(2);
					}
				}
				else
				{
					if (ii == active)
					{
						obj.ChangeID(1);
					}
					else
					{
						obj.ChangeID(0);
					}
				}
			}
		}
	}

	/// <summary>
	/// Uses the same ID rule as ChangePieceCount for "fiximg" (index 0) and "rotimg" (index 1).
	/// With sel 1 and active -1, fiximg shows 0 and rotimg shows 2.
	/// </summary>
	private void ChangeRotMode(int sel, int active)
	{
		string[] objtex = new string[2] { "fiximg", "rotimg" };
		for (int ii = 0; ii < 2; ii++)
		{
			ImageLayoutLib.Object.ObjImgDic	obj = imageLayout.FindObject(objtex[ii]) as ImageLayoutLib.Object.ObjImgDic;

			if (obj != null)
			{
				if (ii == sel)
				{
					if (ii == active)
					{
						obj.ChangeID(3);
					}
					else
					{
						obj.ChangeID(2);
					}
				}
				else
				{
					if (ii == active)
					{
						obj.ChangeID(1);
					}
					else
					{
						obj.ChangeID(0);
					}
				}
			}
		}
	}


    private void ImageLayoutSetup()
    {
		int lang = (int)GameManager.Instance.configInfo.language;

		// The language value selects the asset, so language 2 loads "Images/startmenu2". The
		// object stays inactive until Show has filled it in.
		goImageLayout = ImageLayout.Load("Images/startmenu"+lang, 1, null, 100.0f, true);
		if (goImageLayout != null)
		{
			ImageLayout	 layout = goImageLayout.GetComponent<ImageLayout>();
			if (layout != null)
			{
				Vector2 imageSize = layout.GetCanvasSize();


				layout.RegistActionFunc(OnAction);

				layout.Realize(false, imageSize, null, true, 0);
			}
			imageLayout = layout;
			goImageLayout.SetActive(false);
		}

		if (imageLayout != null)
		{
			imageLayout.SetSortingLayerName("Gallery");

			// objMode and window both refer to the same "window" object.
			objMode = imageLayout.FindObject("window") as ImageLayoutLib.Object.ObjImage;

			ImageLayoutLib.Object.ObjImage	window = imageLayout.FindObject("window") as ImageLayoutLib.Object.ObjImage;
			string[] objtex = new string[3]{ "text1", "text2", "text3" };
			for (int ii = 0; ii < 3; ii++)
			{
				// Each option label gets its font, the "Config" sorting layer, character size 8
				// and a lower-left anchor, and moves 200 units left of its original position.
				ImageLayoutLib.Object.ObjText objText = imageLayout.FindObject(objtex[ii]) as ImageLayoutLib.Object.ObjText;
				objText.SetFont("Font/@font02");
				objText.SetSortingLayerName("Config");
				objText.SetAreaMode(true, true);
				objText.SetCharacterSize(8);
				Vector3	orgpos = objText.GetOrgPosition();
				Vector3 newLoc = new Vector3(orgpos.x, orgpos.y, orgpos.z);
				newLoc.x -= 200.0f;
				objText.SetPosition(newLoc);
				objText.SetTextAnchor(TextAnchor.LowerLeft);
			}

			// The check images, the play button and the rotation images become children of the
			// window so they scale with it. All six must exist in the layout, since each lookup is
			// used without a null check.
			string[] objcomp = new string[6] {	"check1", "check2", "check3",
												"play",
			 									"fiximg", "rotimg"
											};
			for (int ii = 0; ii < 6; ii++)
			{
				Component obj = imageLayout.FindObject(objcomp[ii]);
				obj.transform.SetParent(window.transform);
			}
		}

		Select = SELECT.None;
		fadeinWindow = false;
		fadeoutWindow = false;
	}

	private void PlaySE(SoundTable2.SE se)
	{
		SoundTable2.Instance.PlaySE(se);
	}

}
