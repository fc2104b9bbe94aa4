/*
 * Shows a mode-choice window for one TreeNodeInfo and records whether the player picks Start, Load
 * or Cancel. The window is built from a per-language ImageLayout. Show rebuilds the layout, fills
 * in the preview sprite and starts a 0.25-second scale-in, after which the layout reports input
 * through OnAction. Start opens a confirmation dialog and only its ok button commits the choice,
 * while Load and Cancel commit at once. Committing calls Hide, which scales the window down, and
 * Update deactivates the layout when that motion ends; callers poll GetSelection, which stays None
 * until something is committed.
 */
using UnityEngine;
using ImageLayoutLib;

public class ModeSelect : MonoBehaviour
{
    /// <summary>
    /// Result read through GetSelection; None means nothing has been committed since the last Show.
    /// </summary>
    public enum SELECT
    {
        None,
        Start,
        Load,
        Cancel,
    }

    // ImageLayout
    private ImageLayout				imageLayout = null;
    private GameObject				goImageLayout = null;
	
	// モード情報
	private TreeNodeInfo			infoCurrent;

	// サムネイル
	private GameObject				objThumbnail = null;

	// 警告
	private bool					dispWarning = false;

	// ウインドウ
	private ImageLayoutLib.Object.ObjImage	objMode = null;
	private ImageLayoutLib.Object.ObjImage	objWarning = null;
	/// <summary>
	/// Set while the window's scale motion runs; Update clears each one once IsPlayMotion reports
	/// false.
	/// </summary>
	private bool					fadeinWindow = false;
	private bool					fadeoutWindow = false;

	/// <summary>
	/// Select is the committed result, while preSelect holds the choice waiting on the warning
	/// dialog, and the ok button copies it into Select.
	/// </summary>
	private SELECT					Select = SELECT.None;
	private SELECT					preSelect = SELECT.None;

	// Use this for initialization
	void Start ()
    {
		Select = SELECT.None;
		preSelect = SELECT.None;
		dispWarning = false;
		fadeinWindow = false;
		fadeoutWindow = false;
	}
	
	// Update is called once per frame
	void Update ()
    {
		// Polls the scale-in motion; with no window object the flag clears on the first frame.
		if (fadeinWindow)
		{
			bool anime = false;
			if (objMode != null)
			{
				anime |= objMode.IsPlayMotion();
			}
			fadeinWindow = anime;
		}

		// When the scale-down motion finishes, the whole layout is deactivated until the next Show
		// turns it back on.
		if (fadeoutWindow)
		{
			bool anime = false;
			if (objMode != null)
			{
				anime |= objMode.IsPlayMotion();
			}
			fadeoutWindow = anime;
			if (fadeoutWindow == false)
			{
				imageLayout.gameObject.SetActive(false);
			}
		}

		return;
	}

	/// <summary>
	/// Disposes and destroys any earlier layout first, so each call builds a fresh one for the
	/// current language setting.
	/// </summary>
	public void Show(TreeNodeInfo info)
	{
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

		// アタッチしている情報
		infoCurrent = info;

		// サムネイル作成
		Texture2D thumbTex = (Texture2D)Resources.Load(info.GetInfo().GetPreview(), typeof(Texture2D));
		if (objThumbnail != null)
		{
			SpriteRenderer sr = objThumbnail.GetComponent<SpriteRenderer>();
			if (sr != null)
			{
				Sprite spr = null;
				// With no texture the renderer gets a null sprite, so no preview is drawn and the
				// previous scale is left in place.
				if (thumbTex != null)
				{
					Rect rect = new Rect(0.0f, 0.0f, thumbTex.width, thumbTex.height);
					spr = Sprite.Create(thumbTex, rect, new Vector2(0.5f, 0.5f), 1.0f);

					
					Vector2 size = imageLayout.GetLocatorMapSize("thumb");
					float texWidth = thumbTex.width;
					float texHeight = thumbTex.height;

					// Fits the texture inside the "thumb" locator and keeps its aspect: a 400x200
					// texture in a 200x150 locator gives rateX 0.5 and rateY 0.75, so the scale of
					// 0.5 draws it at 200x100. The sprite uses one pixel per unit, so texture
					// pixels and locator units match.
					float rateX = size.x / texWidth;
					float rateY = size.y / texHeight;

					float rate = Mathf.Min(rateX, rateY);
					objThumbnail.transform.localScale = new Vector3(rate, rate, 1.0f);
				}
				sr.sprite = spr;
			}
		}


		if (objMode != null)
		{
			// The window starts at zero scale and grows to full size over 0.25 seconds, and
			// fadeinWindow tracks that motion.
			objMode.SetScale(new Vector3(0.0f, 0.0f, 1.0f));
			objMode.Scale(Vector3.one, 0.25f, MoveTransform.EASING.IN);
		}
		fadeinWindow = true;

		// Every Show opens with the warning dialog closed and start and load enabled.
		HideWarningDlg();
		imageLayout.gameObject.SetActive(true);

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

	/// <summary>
	/// Switches to the confirmation state: start and load stop responding, ok and cancel appear,
	/// and the enable area becomes "#enable2#". Every object named here except "lang" must exist in
	/// the layout, because the lookups are used without null checks.
	/// </summary>
	public void DispWarningDlg()
	{
		ImageLayoutLib.Object.ObjButton btn;
		btn = imageLayout.FindObject("start") as ImageLayoutLib.Object.ObjButton;
		btn.Enable(false);
		btn = imageLayout.FindObject("load") as ImageLayoutLib.Object.ObjButton;
		btn.Enable(false);
		btn = imageLayout.FindObject("ok") as ImageLayoutLib.Object.ObjButton;
		btn.Enable(true);
		btn.Visible(true);
		btn = imageLayout.FindObject("cancel") as ImageLayoutLib.Object.ObjButton;
		btn.Enable(true);
		btn.Visible(true);

		ImageLayoutLib.Object.ObjImage img;
		img = imageLayout.FindObject("warningdlg") as ImageLayoutLib.Object.ObjImage;
		img.Visible(true);
		img = imageLayout.FindObject("lang") as ImageLayoutLib.Object.ObjImage;
		if (img != null)
		{
			img.Visible(true);
		}

		imageLayout.SetEnableArea("#enable2#");

		dispWarning = true;
	}

	/// <summary>
	/// Reverses DispWarningDlg and restores the "#enable#" area. Show calls it, so the same objects
	/// must exist from the very first display.
	/// </summary>
	public void HideWarningDlg()
	{
		ImageLayoutLib.Object.ObjButton btn;
		btn = imageLayout.FindObject("start") as ImageLayoutLib.Object.ObjButton;
		btn.Enable(true);
		btn = imageLayout.FindObject("load") as ImageLayoutLib.Object.ObjButton;
		btn.Enable(true);
		btn = imageLayout.FindObject("ok") as ImageLayoutLib.Object.ObjButton;
		btn.Enable(false);
		btn.Visible(false);
		btn = imageLayout.FindObject("cancel") as ImageLayoutLib.Object.ObjButton;
		btn.Enable(false);
		btn.Visible(false);

		ImageLayoutLib.Object.ObjImage img;
		img = imageLayout.FindObject("warningdlg") as ImageLayoutLib.Object.ObjImage;
		img.Visible(false);
		img = imageLayout.FindObject("lang") as ImageLayoutLib.Object.ObjImage;
		if (img != null)
		{
			img.Visible(false);
		}

		imageLayout.SetEnableArea("#enable#");

		dispWarning = false;
	}

	public SELECT GetSelection()
    {
		return Select;
	}

    public TreeNodeInfo GetAttachInfo()
    {
        return infoCurrent;
    }

    void OnAction(int player, ImageLayoutLib.ACTION act, string name)
    {
		switch (act)
		{
			// Start only remembers the choice and opens the confirmation dialog; Select changes
			// only when ok is pressed.
			case ImageLayoutLib.ACTION.DECIDE:
				if (name == "start")
				{
					preSelect = SELECT.Start;
					DispWarningDlg();
					PlaySE(SoundTable2.SE.Decide);
				}
				else if (name == "load")
				{
					Select = SELECT.Load;
					Hide();
					PlaySE(SoundTable2.SE.Decide);
				}
				else if (name == "ok")
				{
					Select = preSelect;
					HideWarningDlg();
					Hide();
					PlaySE(SoundTable2.SE.Decide);
				}
				else if (name == "cancel")
				{
					HideWarningDlg();
					PlaySE(SoundTable2.SE.Cancel);
				}
				break;

			// The cancel action closes the warning dialog if it is open, and only otherwise
			// cancels the whole window.
			case ImageLayoutLib.ACTION.CANCEL:
				if (dispWarning)
				{
					HideWarningDlg();
					PlaySE(SoundTable2.SE.Cancel);
				}
				else
				{
					Select = SELECT.Cancel;
					Hide();
					PlaySE(SoundTable2.SE.Cancel);
				}
				break;
		}

		return;
    }

    private void ImageLayoutSetup()
    {
		// The language value selects the layout asset, so language 1 loads "Images/modewindow1".
		int lang = (int)GameManager.Instance.configInfo.language;

		goImageLayout = ImageLayout.Load("Images/modewindow"+lang, 1, null, 100.0f, true);
		if (goImageLayout != null)
		{
			ImageLayout	 layout = goImageLayout.GetComponent<ImageLayout>();
			if (layout != null)
			{
				Vector2 imageSize = layout.GetCanvasSize();


				// OnAction becomes the layout's callback for its DECIDE and CANCEL actions.
				layout.RegistActionFunc(OnAction);

				layout.Realize(false, imageSize, null, true, 0);
			}
			imageLayout = layout;
			// The layout stays inactive until Show has filled it in.
			goImageLayout.SetActive(false);
		}

		if (imageLayout != null)
		{
			imageLayout.SetSortingLayerName("Gallery");

			objMode = imageLayout.FindObject("window") as ImageLayoutLib.Object.ObjImage;
			if (objMode != null)
			{
				// Start and load become children of the window, so they follow its scale motion.
				ImageLayoutLib.Object.ObjButton btn  = imageLayout.FindObject("start") as ImageLayoutLib.Object.ObjButton;
				btn.transform.SetParent(objMode.transform);
				btn = imageLayout.FindObject("load") as ImageLayoutLib.Object.ObjButton;
				btn.transform.SetParent(objMode.transform);
				// The preview sits on the "thumb" map; the old one went with the old layout.
				objThumbnail = new GameObject("Thumbnail");
				SpriteRenderer thumbsr = objThumbnail.AddComponent<SpriteRenderer>();
				thumbsr.sortingLayerName = "Gallery";
				thumbsr.sortingOrder = 6;
				objThumbnail.transform.localPosition = imageLayout.GetLocatorMapPosition("thumb");
				if (objThumbnail != null)
				{
					objThumbnail.transform.SetParent(objMode.transform);
				}
			}
			
			objWarning = imageLayout.FindObject("warningdlg") as ImageLayoutLib.Object.ObjImage;
			if (objWarning != null)
			{
				// Ok and cancel move under the warning dialog object, so they follow its
				// transform.
				ImageLayoutLib.Object.ObjButton btn = imageLayout.FindObject("ok") as ImageLayoutLib.Object.ObjButton;
				btn.transform.SetParent(objWarning.transform);
				btn = imageLayout.FindObject("cancel") as ImageLayoutLib.Object.ObjButton;
				btn.transform.SetParent(objWarning.transform);
			}
		}

		// Clears the selection and dialog state for the freshly loaded layout.
		Select = SELECT.None;
		preSelect = SELECT.None;
		dispWarning = false;
		fadeinWindow = false;
		fadeoutWindow = false;
	}

	private void PlaySE(SoundTable2.SE se)
	{
		SoundTable2.Instance.PlaySE(se);
	}

}
