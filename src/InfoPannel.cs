using UnityEngine;
using System.Collections.Generic;

public class InfoPannel : MonoBehaviour {

    //--------------------------------------------------
	private Vector3  posThumbnail  = Vector3.zero;	// 画像の表示位置
	private Vector2  areaThumbnail = Vector2.zero;	// 画像の表示範囲
	private Vector3  posBase       = Vector3.zero;	// ベースの描写位置
	private Vector2  areaBase      = Vector2.zero;	// ベースの面積
    private GameObject
		thumbFrame;
    private GameObject
		goPanelBase;
    private GameObject
		goPanelLine;
	private SpriteRenderer
		srPanelLine;
    private GameObject
		goTitle;
	private SpriteRenderer
		srTitle;
    private GameObject
		goPuzzleCount;
	private TextMesh
		tmPuzzleCount;
    private GameObject
		goCopyright;
	private TextMesh
		tmCopyright;
    private GameObject
		goListLocator;
	/// <summary>
	/// The locator's y at zero scroll, set by each layout; scroll offsets from OnScroll and
	/// ScrollList are added to it.
	/// </summary>
	private float
		locatorBase;
    private GameObject
		goListMask;
	private SpriteMask
		smListMask;
    private GameObject
		goScrollBar;
	private ScrollBar
		scrollBar;
	/// <summary>
	/// The largest scroll offset, which is the list height minus the visible height; it is assigned
	/// only when the list overflows.
	/// </summary>
	private float
		scrollMax = 0;

    //--------------------------------------------------
	private class ThumbnailList {
		public GameObject	go;
		public SpriteRenderer sr;
	};

	private List<ThumbnailList>
		thumbnailList = new List<ThumbnailList>();

    //--------------------------------------------------
	private class InfoObjList {
		public GameObject go;
		public InfoObj info;
	};

	private List<InfoObjList>
		infoObjList = new List<InfoObjList>();

    //--------------------------------------------------
	/// <summary>
	///		表示範囲を設定する
	/// </summary>
	public void SetArea(Vector3 p_thumb, Vector2 a_thumb, Vector3 p_txt, Vector2 a_txt){
		this.posThumbnail  = p_thumb;
		this.areaThumbnail = a_thumb;
		this.posBase       = p_txt;
		this.areaBase      = a_txt;
		// Shifts the base up by half its height, so p_txt.y 100 with a_txt.y 400 gives posBase.y
		// 300; z is forced to 750 whatever the input.
		this.posBase.y += this.areaBase.y / 2;
		this.posBase.z = 750f;
		// Before Start has run the root does not exist yet, and Start applies posBase itself when
		// it creates the root.
		if (goPanelBase != null) {
			goPanelBase.transform.localPosition = posBase;
		}
	}

	/// <summary>
	///		パズルセット情報を表示する
	/// </summary>
	public void Show(Texture2D thumb, TreeNodeInfo.Info info){
		// The previous preview is destroyed on every call so repeated calls never stack frames;
		// with a null texture no preview is shown.
		if (thumbFrame != null) {
			Destroy (thumbFrame);
		}
		thumbFrame = null;
		Sprite bgImage = null;
		if (thumb != null) {
			Rect bgRect = new Rect( 0, 0, thumb.width, thumb.height );
			// The pivot is centred and one pixel maps to one unit, so the sprite's size in units
			// equals the texture's pixel size.
			bgImage = Sprite.Create( thumb, bgRect, new Vector2(0.5f, 0.5f), 1.0f);
			thumbFrame = ThumbnailFrame.Create(bgImage, areaThumbnail, "Preview", 0);
			thumbFrame.transform.localPosition = posThumbnail;
		}

		// Any other type changes only the preview, and the rest of the panel keeps its previous
		// layout.
		switch( info.GetInformationType() ){
		case 0:
			SetupPackage(info);
			break;
		case 1:
			SetupPuzzle(info);
			break;
		}
	}
	private void SetupPackage(TreeNodeInfo.Info info){
		float thumbsize = 0f;
		float basepos   = 0f;

		// パッケージタイトル
		if (goTitle != null) {
			srTitle.sprite = (Sprite)Resources.Load (info.GetInformationTitleImage (), typeof(Sprite));
			if (srTitle.sprite != null) {
				thumbsize = srTitle.sprite.texture.height;
			}
			// The title starts 24 below the top and then claims its texture height; if the sprite
			// fails to load that height stays 0.
			basepos += -24;
			goTitle.transform.localPosition = new Vector3(0f,basepos,-20f);
			goTitle.SetActive (true);
			basepos += -thumbsize;
		}

		// 下線
		if (goPanelLine != null) {
			// The underline moves back up 8, into the bottom of the title's slot.
			basepos += 8;
			goPanelLine.transform.localPosition = new Vector3(0f,basepos,-20f);
			goPanelLine.SetActive (true);
		}

		// パズル数
		if (goPuzzleCount != null) {
			basepos += -32;
			goPuzzleCount.transform.localPosition = new Vector3(0f,basepos,-20f);
			tmPuzzleCount.text = "Puzzle Count : " + info.GetPuzzleCount ();
			goPuzzleCount.SetActive (true);
			basepos += -30;
		}

		// コピーライト
		if (goCopyright != null) {
			goCopyright.SetActive (false);
		}

		// サムネイル一覧
		if( goListLocator != null ){
			basepos += -16;
			// The locator and the mask share this left-edge position, so the visible window starts
			// at the top of the list.
			goListLocator.transform.localPosition = new Vector3(-(areaBase.x/2f),basepos,-20f);
			goListLocator.SetActive (true);
			locatorBase = basepos;
		}
		float area_x = 304f + 18*2 + 2;
		// With a 40-high title, basepos is -24-40+8-32-30-16 = -134, and posBase.y 400 gives a
		// visible list height of 400-134-60 = 206.
		float area_y = this.posBase.y + basepos - 60;
		if( goListMask != null ){
			goListMask.transform.localPosition = new Vector3(-(areaBase.x/2f),basepos,-20f);
			goListMask.transform.localScale = new Vector3(area_x/32f,area_y/32f,1f);
			goListMask.SetActive (true);
		}
		float area;
		MakeThumbnailList (info, out area);

		// スクロールバー
		if(area > area_y ){
			// The bar hugs the right edge and spans from basepos down to basepos-area_y. For
			// example, 7 thumbnails (275) against 206 give a scroll range of 69.
			Rect pos = new Rect( areaBase.x/2f - 24f, basepos - area_y, 32f, area_y );
			scrollBar.SetArea(pos);
			scrollBar.SetPage(area - area_y, area_y);
			scrollMax = area - area_y;
			goScrollBar.SetActive(true);
		}else{
			goScrollBar.SetActive (false);
		}
	}
	private void SetupPuzzle(TreeNodeInfo.Info info){
		float thumbsize = 0f;
		float basepos   = 0f;

		// パズルタイトル
		if (goTitle != null) {
			srTitle.sprite = (Sprite)Resources.Load (info.GetInformationTitleImage (), typeof(Sprite));
			if (srTitle.sprite != null) {
				thumbsize = srTitle.sprite.texture.height;
			}
			basepos += -24;
			goTitle.transform.localPosition = new Vector3(0f,basepos,-20f);
			goTitle.SetActive (true);
			basepos += -thumbsize;
		}

		// 下線
		if (goPanelLine != null) {
			basepos += 8;
			goPanelLine.transform.localPosition = new Vector3(0f,basepos,-20f);
			goPanelLine.SetActive (true);
		}

		// パズル数
		if (goPuzzleCount != null) {
			goPuzzleCount.SetActive (false);
		}
		// This gap sits outside the null check, so the layout is the same whether or not the count
		// object exists.
		basepos +=-32;

		// コピーライト
		if (goCopyright != null) {
			tmCopyright.text = info.GetCopyright ();
			goCopyright.transform.localPosition = new Vector3 (0f, -580, -20f);
			goCopyright.SetActive (true);
		}

		// 製作者一覧
		if( goListLocator != null ){
			basepos += -16;
			goListLocator.transform.localPosition = new Vector3(-(areaBase.x/2f),basepos,-20f);
			goListLocator.SetActive (true);
			locatorBase = basepos;
		}
		float area_x = 304f + 18*2 + 2;
		// With a 40-high title, basepos is -24-40+8-32-16 = -104, so posBase.y 400 gives
		// 400-104-80 = 216.
		float area_y = this.posBase.y + basepos - 80;
		if( goListMask != null ){
			goListMask.transform.localPosition = new Vector3(-(areaBase.x/2f),basepos,-20f);
			goListMask.transform.localScale = new Vector3(area_x/32f,area_y/32f,1f);
			goListMask.SetActive (true);
		}
		float area;
		MakeArtistList (info, out area);

		// スクロールバー
		if(area > area_y ){
			Rect pos = new Rect( areaBase.x/2f - 24f, basepos - area_y, 32f, area_y );
			scrollBar.SetArea(pos);
			scrollBar.SetPage(area - area_y, area_y);
			scrollMax = area - area_y;
			goScrollBar.SetActive(true);
		}else{
			goScrollBar.SetActive (false);
		}
	}

	private void MakeThumbnailList(TreeNodeInfo.Info info, out float area_y){
		// Both lists are cleared because either kind of entry may still hang under the shared
		// locator from an earlier Show.
		ClearThumbnailList ();
		ClearArtistList ();
		area_y = 0f;
		int	idx = 0;

		// サムネイルの読み込みと設置
		List<string> thumbnails = info.GetInformationThumbnails ();
		foreach (string thumb in thumbnails) {
			ThumbnailList tl = new ThumbnailList ();

			tl.go = new GameObject("Thumbnail "+idx);
			tl.go.transform.SetParent(goListLocator.transform);
			// スプライトレンダラー
			tl.sr = tl.go.AddComponent<SpriteRenderer> ();
			tl.sr.sortingLayerName = "InfoPanel";
			tl.sr.sprite = (Sprite)Resources.Load (thumb, typeof(Sprite));

			// 表示位置
			float posx = (idx%3*95) + 34;
			float posy = (idx/3*95);
			tl.go.transform.localPosition = new Vector3 (posx, -posy, 0f);

			thumbnailList.Add (tl);
			idx++;
		}
		// A partial last row counts as a row, so 6 thumbnails give 2*95-10 = 180 units of list
		// height, and 7 give 3*95-10 = 275.
		area_y = ((idx+2)/3)*95 - 10;
	}
	private void ClearThumbnailList(){
		foreach (ThumbnailList tl in thumbnailList) {
			if (tl.go != null) {
				Destroy (tl.go);
			}
		}
		thumbnailList.Clear ();
	}

	/// <summary>
	/// The list height is both returned and written to area_y; the caller uses only the out value.
	/// </summary>
	private float MakeArtistList(TreeNodeInfo.Info info, out float area_y){
		ClearThumbnailList ();
		ClearArtistList ();
		area_y = 0f;

		// パズル製作者一覧を取得
		int	i = 0;
		float y = 0f;
		List<TreeNodeInfo.Info.InfoObj> infoObj = info.GetInfoObj ();
		foreach (TreeNodeInfo.Info.InfoObj obj in infoObj) {
			InfoObjList iol = new InfoObjList ();
			iol.go = null;
			// An unknown type or a prefab that fails to load produces no entry, but i still
			// advances, so names can skip numbers and the height ignores that item.
			switch (obj.type) {
			case "text":	// テキスト
				GameObject ot = Resources.Load("Prefab/InfoObjText") as GameObject;
				if (ot != null) {
					iol.go = GameObject.Instantiate(ot);
				}
				break;
			case "border":	// 水平線
				GameObject ob = Resources.Load("Prefab/InfoObjBorder") as GameObject;
				if (ob != null) {
					iol.go = GameObject.Instantiate(ob);
				}
				break;
			case "twitter":	// ツイッター
				GameObject oi = Resources.Load("Prefab/InfoObjTwitter") as GameObject;
				if (oi != null) {
					iol.go = GameObject.Instantiate(oi);
				}
				break;
			case "blank":	// 空白
				GameObject oc = Resources.Load("Prefab/InfoObjBlank") as GameObject;
				if (oc != null) {
					iol.go = GameObject.Instantiate(oc);
				}
				break;
			}
			if (iol.go != null) {
				iol.go.name = "InfoObj "+ i;
				iol.go.transform.SetParent (goListLocator.transform);
				iol.info = iol.go.GetComponent<InfoObj> ();
				// Entries stack downward by each one's reported Height, and x 171 is half the
				// 342-wide list area.
				iol.go.transform.localPosition = new Vector3 (171f, -y, 0f);
				iol.info.SetInfo (obj);
				y += iol.info.Height;

				infoObjList.Add (iol);
			}
			i++;
		}
		area_y = y;
		return y;
	}
	private void ClearArtistList(){
		foreach (InfoObjList iol in infoObjList) {
			if (iol.go != null) {
				Destroy (iol.go);
			}
		}
		infoObjList.Clear ();
	}

	/// <summary>
	///		非表示にする
	/// </summary>
	public void Hide(){
		// Only thumbnails are destroyed here; artist entries become invisible with the inactive
		// locator and are destroyed by the next list build.
		if (thumbFrame != null) {
			Destroy (thumbFrame);
		}
		thumbFrame = null;
		if (goPanelLine != null) {
			goPanelLine.SetActive (false);
		}
		if (goTitle != null) {
			goTitle.SetActive (false);
		}
		if (goPuzzleCount != null) {
			goPuzzleCount.SetActive (false);
		}
		if (goCopyright != null) {
			goCopyright.SetActive (false);
		}
		if (goListMask != null) {
			goListMask.SetActive (false);
		}
		if (goListLocator != null) {
			goListLocator.SetActive (false);
		}
		if (goScrollBar != null) {
			goScrollBar.SetActive (false);
		}
		ClearThumbnailList ();
	}

	/// <summary>
	///		スクロール
	/// </summary>
	public void OnScroll( GameObject obj, float pos ){
		// pos is an offset from locatorBase, and raising the locator reveals entries placed
		// further down at negative y.
		Vector3 l = goListLocator.transform.localPosition;
		l.y = this.locatorBase + pos;
		goListLocator.transform.localPosition = l;
	}

	/// <summary>
	///		背面レイヤーを設定する
	/// </summary>
	public void SetMaskLayer(int id){
		if (smListMask != null) {
			// The custom range limits masking to sprites on layer id whose order lies between the
			// back order and 1000.
			smListMask.isCustomRangeActive = true;
			smListMask.backSortingLayerID  = id;		// どうやら、自力で上書きしないと駄目らしい
			smListMask.frontSortingLayerID = id;
			smListMask.backSortingLayerID  = id;
			smListMask.frontSortingOrder   = 1000;		// スプライトから何とか前面に表示したい
		}
	}

	/// <summary>
	///		領域をスクロールさせる
	/// </summary>
	public void ScrollList(float delta){
		// When the list fits, the bar is inactive and nothing scrolls, so a scrollMax left over
		// from an earlier layout is never used.
		if (goScrollBar.activeInHierarchy == false) {
			return;
		}
		Vector3 l = goListLocator.transform.localPosition;
		l.y += delta;
		// Clamped to [locatorBase, locatorBase+scrollMax]: with base -134 and max 69, a delta of
		// 300 from rest ends at -65.
		if( l.y < locatorBase){
			l.y = locatorBase;
		}
		if( l.y > locatorBase+scrollMax){
			l.y = locatorBase+scrollMax;
		}
		goListLocator.transform.localPosition = l;
		// The bar receives the same offset so its handle follows wheel or key scrolling.
		float bp = l.y - locatorBase;
		scrollBar.SetPosition (bp);
	}

    //--------------------------------------------------
    void Start () {

	    // パネルのルートを作る
		if (goPanelBase == null) {
			// Every part is parented to this root, so moving it in SetArea moves the whole panel.
			goPanelBase = new GameObject ("InfoPanel");
			goPanelBase.transform.SetParent (this.transform);
			goPanelBase.transform.localPosition = posBase;
		}

		// パネルのライン
		if (goPanelLine == null) {
			goPanelLine = new GameObject("InfoPannelLine");
			goPanelLine.transform.SetParent (goPanelBase.transform);
			srPanelLine = goPanelLine.AddComponent<SpriteRenderer> ();
			srPanelLine.sortingLayerName = "InfoPanel";
			srPanelLine.sprite = (Sprite)Resources.Load ("InfoImage/info_line", typeof(Sprite));
			goPanelLine.SetActive (false);
		}

		// 見出し
		if (goTitle == null) {
			goTitle = new GameObject ("InfoTitle");
			goTitle.transform.SetParent (goPanelBase.transform);
			srTitle = goTitle.AddComponent<SpriteRenderer> ();
			srTitle.sortingLayerName = "InfoPanel";
			srTitle.sprite = null;
			goTitle.SetActive (false);
		}

		// パズル数
		GameObject goPuzzleCount = Resources.Load("Prefab/InfoText") as GameObject;
		if (goPuzzleCount != null) {
			this.goPuzzleCount = GameObject.Instantiate(goPuzzleCount);
			this.goPuzzleCount.name = "PuzzleCount";
			this.goPuzzleCount.transform.SetParent (goPanelBase.transform);
			tmPuzzleCount = this.goPuzzleCount.GetComponent<TextMesh> ();
			this.goPuzzleCount.SetActive (false);
		}

		// コピーライト
		GameObject goCopyright = Resources.Load("Prefab/InfoCopyright") as GameObject;
		if (goCopyright != null) {
			this.goCopyright = GameObject.Instantiate(goCopyright);
			this.goCopyright.name = "Copyright";
			this.goCopyright.transform.SetParent (goPanelBase.transform);
			tmCopyright = this.goCopyright.GetComponent<TextMesh> ();
			this.goCopyright.SetActive (false);
		}

		// アーティスト一覧
		if (goListLocator == null) {
			goListLocator = new GameObject ("ListLocator");
			goListLocator.transform.SetParent (goPanelBase.transform);
			goListLocator.SetActive (false);
		}
		if (goListMask == null) {
			goListMask = new GameObject ("ListMask");
			goListMask.transform.SetParent (goPanelBase.transform);
			// Sprite pixels with alpha above 0.5 form the mask shape, and it sits on the panel's
			// own sorting layer.
			smListMask = goListMask.AddComponent<SpriteMask> ();
			smListMask.sortingLayerName = "InfoPanel";			// パネル本体のレイヤー
			smListMask.sprite = (Sprite)Resources.Load ("InfoImage/info_mask", typeof(Sprite));
			smListMask.alphaCutoff = 0.5f;
			goListMask.SetActive (false);
		}

		// スクロールバー
		GameObject goScrollBar = Resources.Load("Prefab/InfoScrollBar") as GameObject;
		if (goScrollBar != null) {
			this.goScrollBar = GameObject.Instantiate(goScrollBar);
			this.goScrollBar.name = "ScrollBar";
			this.goScrollBar.transform.SetParent (goPanelBase.transform);
			this.goScrollBar.SetActive (false);
			this.scrollBar = this.goScrollBar.GetComponent<ScrollBar> ();
			// Registering OnScroll lets the bar move the locator when its position changes.
			this.scrollBar.SetCallback (this.OnScroll);
		}
    }

    //--------------------------------------------------
    void Update () {

	}
}
