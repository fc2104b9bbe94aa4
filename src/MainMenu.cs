/*
 * Runs the main menu scene. Start loads the menu and background layouts, works out the list grid
 * from layout locators, and restores the tab and scroll position saved before a puzzle was
 * launched. Update is a per-frame state machine on currentMode: overlay modes only poll their
 * panel until it closes, while list modes handle hover, clicks, favourites, right-click back, drag
 * and wheel scrolling. Any tree change goes through MakeCurrentList, which builds and sorts
 * currentNodeList, and then the LoadList coroutine, which rebuilds the panels; BootPuzzle writes
 * the chosen puzzle into GameManager state and loads the JigsawMain scene.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using ImageLayoutLib;
using ImageLayoutLib.Object;


public class MainMenu : MonoBehaviour {
    // レイアウト
    private ImageLayout imageLayout = null;
    // ボタン
    private string currentSelectName = null;
    /// <summary>
    /// Menu button that was selected before the last menu change; closing the config dialog makes
    /// it the selection again and restores its selected image.
    /// </summary>
    private string beforeSelectName = null;
    /// <summary>
    /// Name of the active sort button. ChangeSort picks the comparison from it, and Start sets it
    /// to b_sort1, so lists are sorted by title until another sort button is decided.
    /// </summary>
    private string currentSortName = null;
    // リスト
    private MODE currentMode = MODE.unknown;
    /// <summary>
    /// Mode to return to when an overlay (mode select, start menu, config or help) closes. Each
    /// method that opens an overlay stores currentMode here before switching.
    /// </summary>
    private MODE beforeMode = MODE.unknown;
    /// <summary>
    /// Parent of every list panel; scrolling moves only this object, so panel positions stay in
    /// grid coordinates.
    /// </summary>
    private GameObject listBase = null;
    /// <summary>
    /// Panel objects in display order. The alignment methods place them by index, so the order here
    /// is the grid order.
    /// </summary>
    private List<GameObject> currentObjList = new List<GameObject>();
    /// <summary>
    /// Column spacing (x) and row spacing (y), measured between the list00/list01 and list00/list10
    /// locators in Start.
    /// </summary>
    private Vector2 listStride = new Vector2();
    /// <summary>
    /// Panel sprite under the cursor last frame; Update compares it with the current hit so focus
    /// and preview change only when the hovered panel changes.
    /// </summary>
    private GameObject activeThumbnail = null;
    /// <summary>
    /// Node whose favourite button was under the cursor last frame, used the same way to show or
    /// hide the favourite balloon only on change.
    /// </summary>
    private GameObject activeFavorite = null;
    private float anmTime = 0.0f;
    private Vector3 anmScale = new Vector3(1.0f, 1.0f, 1.0f);
    /// <summary>
    /// Area where hovering counts. Outside it, SearchActive and SearchActiveFavorite return null
    /// without raycasting.
    /// </summary>
    private Rect listArea;
    /// <summary>
    /// Scroll clamp range for listPos.y. listMin stays 0 and listMax grows with the number of rows
    /// in the alignment methods.
    /// </summary>
    private float listMin = 0.0f;
    private float listMax = 0.0f;
    /// <summary>
    /// Scroll offset added to listBasePos; only y is ever changed.
    /// </summary>
    private Vector3 listPos = new Vector3(0, 0, 0);
    /// <summary>
    /// Unscrolled origin of the list. Every scroll step sets listBase to this plus listPos, so
    /// offsets never accumulate on the transform.
    /// </summary>
    private Vector3 listBasePos;
    // 情報表示
    private InfoPannel infoPannel = null;
    // モード選択
    private ModeSelect modeSelect = null;
    // スタート設定
    private StartMenu startSetting = null;
    // ギャラリー
    private Gallery dispGallery = null;
    // カレントツリー
    private PuzzleTree currentTree = null;
    // リストロード中フラグ
    private bool loadingList = false;
    /// <summary>
    /// Set by a new LoadList while another is running. The running one stops after its current
    /// node, clears both flags and exits, and only then does the new one start.
    /// </summary>
    private bool cancelList = false;
    // コンフィグ
    private Config objConfig = null;
    // ヘルプ
    private Help objHelp = null;
    // 黒帯
    private GameObject objBG = null;
    /// <summary>
    /// Easing component on the bg child, used by DispMask and HideMask to fade the dark backdrop
    /// behind overlays.
    /// </summary>
    private EasingSprite bgEasing = null;
    // 削除処理中のパネル
    private GameObject removingPanel = null;
    // Get pack ID
    private string getPackAssetID = string.Empty;
    // BGM
    private string beforeBgmFolder;
    // 言語
    private GameManager.LANGUAGE currentLang;

    // ドラッグ用
    private bool modeDrag = false;
    /// <summary>
    /// True after a press outside the info area until the pointer moves more than 4 world units
    /// vertically (drag starts) or the button is released (a plain click).
    /// </summary>
    private bool modePreDrag = false;
    /// <summary>
    /// World position of the press, then the last drag position; each drag frame moves the list by
    /// the change since this point.
    /// </summary>
    private Vector2 vDragStart = new Vector2();
    // ノードクリアエフェクト
    private ListNodeInfo clearEffTarget = null;
    /// <summary>
    /// While true, Update returns early every frame until clearEffTarget reports that its effect
    /// has ended.
    /// </summary>
    private bool execClearEffect = false;
    // 情報表示部分
    private Rect infoArea;

    /// <summary>
    /// 初期化
    /// </summary>
    void Start() {
        // アセットバンドルのアンロードを行います
        if (GameManager.Instance.puzzleMainInfo.assetBundle != null) {
            // Unload(true) also destroys the objects loaded from the bundle the last puzzle used;
            // the reference is cleared so that BootPuzzle can store the next bundle.
            GameManager.Instance.puzzleMainInfo.assetBundle.Unload(true);
            GameManager.Instance.puzzleMainInfo.assetBundle = null;
        }
        // 情報表示
        GameObject obj = GameObject.Find("InfoPannel");
        // Each overlay component is looked up by object name; a missing object leaves its field
        // null.
        if (obj != null) {
            infoPannel = obj.GetComponent<InfoPannel>();
        }
        // モード選択
        obj = GameObject.Find("ModeSelect");
        if (obj != null) {
            modeSelect = obj.GetComponent<ModeSelect>();
        }
        // スタート設定
        obj = GameObject.Find("StartMenu");
        if (obj != null) {
            startSetting = obj.GetComponent<StartMenu>();
        }
        // ギャラリー
        obj = GameObject.Find("Gallery");
        if (obj != null) {
            dispGallery = obj.GetComponent<Gallery>();
        }
        // インフォメーションレイアウト
        obj = ImageLayout.Load("Images/mainmenu", 1);
        if (obj != null) {
            ImageLayout layout = obj.GetComponent<ImageLayout>();
            if (layout != null) {
                // canvasサイズ
                Vector2 size = layout.GetCanvasSize();
                int sceneWidth = (int)(size.x);
                int sceneHeight = (int)(size.y);
                // カメラ作成
                GameObject camera = ILCamera.Create(sceneWidth, sceneHeight);
                // 必要に応じて追加設定を行う
                var cameraComp = camera.GetComponent<Camera>();
                // Transparent renderers are ordered by their position along the -z axis instead of
                // by distance from the camera, so the z values given to the layers decide draw
                // order.
                cameraComp.transparencySortMode = TransparencySortMode.CustomAxis;
                cameraComp.transparencySortAxis = new Vector3(0, 0, -1);
                // レイアウト
                layout.RegistActionFunc(OnAction);
                layout.Realize(false, size, null, true, 0);
                layout.SetSortingLayerName("TopFrame");
                // The get-pack button starts hidden; LoadList shows it only when package mode
                // lists a puzzle whose asset bundle is missing.
                ObjButton btn = layout.FindObject("getpack") as ObjButton;
                if (btn != null) {
                    btn.Visible(false);
                }
                ObjText vertext = layout.FindObject("version") as ObjText;
                if (vertext != null) {
                    vertext.SetColor(new Color32(0x81, 0x4B, 0x3A, 0xFF));
                    vertext.SetSize(24);
                    vertext.SetTextAnchor(TextAnchor.UpperLeft);
                    vertext.SetText(GameManager.Instance.Version);
                    vertext.SetSortingLayerName("Preview");
                }
                if (infoPannel != null) {
                    ObjSprite sprobj = layout.FindObject("base") as ObjSprite;
                    if (sprobj != null) {
                        // The info panel receives the sorting layer of the base sprite, and that
                        // sprite is turned into a mask for the panel contents.
                        int maskLayer = sprobj.GetSortingLayerID();
                        infoPannel.SetMaskLayer(maskLayer);
                        sprobj.EnableMask(true);
                    }
                }
            }
            // This is still null when the object has no ImageLayout component, which ends Start
            // just below.
            imageLayout = layout;
        }
        // Without the menu layout nothing below can run. currentMode is still unknown, so Update
        // returns at once every frame.
        if (imageLayout == null)
            return;

        // 背景レイアウト
        obj = ImageLayout.Load("Images/mainmenubg", 1, null, 900, true);
        if (obj != null) {
            ImageLayout layout = obj.GetComponent<ImageLayout>();
            if (layout != null) {
                // canvasサイズ
                Vector2 size = layout.GetCanvasSize();
                layout.Realize(false, size);
            }
        }

        // リスト
        Vector2 v0 = (Vector2)imageLayout.GetLocatorMapPosition("list00");
        Vector2 v1 = (Vector2)imageLayout.GetLocatorMapPosition("list01");
        Vector2 v2 = (Vector2)imageLayout.GetLocatorMapPosition("list10");
        listStride.x = v1.x - v0.x;
        listStride.y = v2.y - v0.y;
        listBase = new GameObject("listbase");
        Vector3 v = imageLayout.GetLocatorMapPosition("list00");
        // x and y come from the locator, while depth is set to a fixed 850.
        v.z = 850.0f;// 27.08.2018 変更
        listBase.transform.localPosition = v;
        listBasePos = v;
        // listArea and infoArea are later tested with Rect.Contains against world-space mouse
        // positions.
        listArea = imageLayout.GetLocatorMapRectLB("listarea");
        if (infoPannel != null) {
            Vector2 thumbpos = (Vector2)imageLayout.GetLocatorMapPosition("infothumb");
            Vector2 thumbsiz = (Vector2)imageLayout.GetLocatorMapSize("infothumb");
            Vector2 textpos = (Vector2)imageLayout.GetLocatorMapPosition("infotext");
            Vector2 textsiz = (Vector2)imageLayout.GetLocatorMapSize("infotext");
            // Thumbnail and text areas are handed to the info panel, and the text rectangle is
            // kept so that wheel and drag input over it scrolls the panel instead of the list.
            infoPannel.SetArea(thumbpos, thumbsiz, textpos, textsiz);
            infoArea = imageLayout.GetLocatorMapRectLB("infotext");
        }

        // ボタン初期値
        currentSortName = "b_sort1";
        ChangeButtonImgID(currentSortName, 2);
        // Applied before the start mode is restored, so the restored tab can then take its
        // selected image.
        ChangeLanguage();

        // スタート開始の件
        int lang = (int)GameManager.Instance.configInfo.language;
        // Only package, favourite and playing are restored. Passing false to ChangeButton makes
        // package mode reuse startInfo.currentTree, so the player returns to the package the
        // puzzle was launched from. Any other start mode leaves currentMode unknown and no list is
        // built.
        switch (GameManager.Instance.startInfo.mode) {
        case GameManager.PuzzleStartInfo.MODE.package:
            currentSelectName = "b_package";
            ChangeButtonImgID(currentSelectName, 2 + (lang * 10));
            ChangeButton(MODE.package, false);
            break;
        case GameManager.PuzzleStartInfo.MODE.favorite:
            currentSelectName = "b_favorite";
            ChangeButtonImgID(currentSelectName, 2 + (lang * 10));
            ChangeButton(MODE.favorite, false);
            break;
        case GameManager.PuzzleStartInfo.MODE.playing:
            currentSelectName = "b_playing";
            ChangeButtonImgID(currentSelectName, 2 + (lang * 10));
            ChangeButton(MODE.playing, false);
            break;
        }
        // StartCoroutine runs LoadList up to its first yield at once, and that part resets listPos
        // to zero, so the saved offset has to be written after ChangeButton to survive.
        listPos.y = GameManager.Instance.startInfo.listPos;
        listBase.transform.localPosition = listBasePos + listPos;

        // 黒帯
        Transform tbg = this.gameObject.transform.Find("bg");
        if (tbg != null) {
            objBG = tbg.gameObject;
            bgEasing = objBG.GetComponent<EasingSprite>();
        }

        // コンフィグ
        objConfig = GameManager.Instance.CreateConfig();
        // Recorded so that config mode can notice a language change made in the dialog.
        currentLang = GameManager.Instance.configInfo.language;

        // ヘルプ
        objHelp = GameManager.Instance.CreateHelp();

        // サウンド
        SoundTable2.Instance.RegistBGMStopCB(onBgmStopCallback);
        // BGM is started only when nothing is playing, so coming back from a puzzle keeps the
        // current track. Otherwise the track after the current table index is played.
        if (SoundTable2.Instance.IsPlayingBGM() == false) {
            PlayBGM(SoundTable2.Instance.GetBGMIndex() + 1);
        }

        // ヘルプ先頭
        if (GameManager.Instance.firstHelp == false) {
            DispHelp1();
            currentMode = MODE.help;
            GameManager.Instance.firstHelp = true;
            GameManager.Instance.SaveGlobalData();
        }

        // A press left over from before the scene load must not start a drag.
        modeDrag = false;
        modePreDrag = false;
    }

    /// <summary>
    /// 更新
    /// </summary>
    void Update() {
        // LoadList disabled layout input when it started the effect; input comes back here on the
        // first frame after the effect ends.
        if (execClearEffect) {
            if (clearEffTarget.IsExecClearEffect()) {
                return;
            } else {
                execClearEffect = false;
                clearEffTarget = null;
                imageLayout.EnableInput(true);
            }
        }
        // Read once per frame so that CheckDrag can cancel them on the frame a drag ends.
        bool click = Input.GetMouseButtonUp(0);
        bool rightclick = Input.GetMouseButtonUp(1);
        
        // A removed panel is kept until its shrink easing has finished, then destroyed.
        if (removingPanel != null) {
            bool erase = true;
            EasingSprite esp = removingPanel.GetComponent<EasingSprite>();
            if (esp != null) {
                if (esp.IsMotion()) {
                    erase = false;
                }
            }
            if (erase) {
                Destroy(removingPanel);
                removingPanel = null;
            }
        }

        // Overlay modes return after polling their panel, so list input is ignored under them.
        // List modes break out and continue to the hover and click handling below. MODE.gallery
        // has no case, so it reaches that handling without drag support.
        switch (currentMode) {
        // モード選択
        case MODE.selmode:
            // Selections other than the three listed leave the mode unchanged, so the menu is
            // polled again next frame.
            switch (modeSelect.GetSelection()) {
                case ModeSelect.SELECT.Start:
                    PlaySE(SoundTable2.SE.Decide);
                    {
                        // From mode select, the start menu opens without a second fade and without
                        // overwriting beforeMode, so cancelling it goes back to the list mode
                        // saved by ShowSelectMode.
                        TreeNodeInfo attach = modeSelect.GetAttachInfo();
                        ShowStartSetting(
                            attach, 
                            false
                        );
                    }
                    break;
                case ModeSelect.SELECT.Load:
                    PlaySE(SoundTable2.SE.Decide);
                    {
                        TreeNodeInfo attach = modeSelect.GetAttachInfo();
                        // Continue: no rotation, no reset, and piece index -1 so that BootPuzzle
                        // reuses the saved piece count. The mode becomes unknown so nothing reacts
                        // during the scene fade.
                        BootPuzzle(
                            attach, 
                            false, 
                            false, 
                            -1
                        );
                        currentMode = MODE.unknown;
                    }
                    break;
                case ModeSelect.SELECT.Cancel:
                    if (imageLayout != null) {
                        imageLayout.EnableInput(true);
                    }
                    PlaySE(SoundTable2.SE.Cancel);
                    HideMask();
                    currentMode = beforeMode;
                    break;
            }
            return;
        // スタート設定
        case MODE.startmenu:
            switch (startSetting.GetSelection()) {
                case StartMenu.SELECT.Start:
                    PlaySE(SoundTable2.SE.Decide);
                    {
                        TreeNodeInfo attach = startSetting.GetAttachInfo();
                        // A new game uses the chosen rotation and piece count and asks for a reset
                        // of any saved state.
                        BootPuzzle(
                            attach, 
                            startSetting.IsRotation(), 
                            true, 
                            startSetting.GetPieceCountIndex()
                        );
                        currentMode = MODE.unknown;
                    }
                    break;
                case StartMenu.SELECT.Cancel:
                    // Cancel is ignored while the start menu is fading, and the selection is
                    // checked again next frame.
                    if (startSetting.IsFade() == false) {
                        if (imageLayout != null) {
                            imageLayout.EnableInput(true);
                        }
                        PlaySE(SoundTable2.SE.Cancel);
                        HideMask();
                        currentMode = beforeMode;
                    }
                    break;
            }
            return;
        // ギャラリー
        case MODE.gallery_disp:
            // When the gallery view closes, control returns to the gallery list.
            if (IsActiveGallery() == false) {
                imageLayout.EnableInput(true);
                HideMask();
                currentMode = MODE.gallery;
            }
            return;
        // コンフィグ
        case MODE.config:
            if (objConfig != null) {
                // 言語切り替え
                if (currentLang != GameManager.Instance.configInfo.language) {
                    currentLang = GameManager.Instance.configInfo.language;
                    ChangeLanguage();
                }
            	// BGM切り替え
                if (beforeBgmFolder != GameManager.Instance.configInfo.bgmfolder) {
                    // A new BGM folder rebuilds the sound table, restarts from track 0, and
                    // records the folder so the change is handled only once.
                    StopBGM();
                    SoundTable2.Instance.MakeTable(GameManager.Instance.configInfo.bgmfolder);
                    PlayBGM(0);
					beforeBgmFolder = GameManager.Instance.configInfo.bgmfolder;
                    objConfig.UpdateBGMCounter();
                }
                // 終了
                if (objConfig.IsClose()) {
                    HideMask();
                    currentMode = beforeMode;
                    ChangeButtonImgID(currentSelectName, 0);
                    ChangeButtonImgID(beforeSelectName, 2);
                    currentSelectName = beforeSelectName;
                    imageLayout.EnableInput(true);
                }
            }
            return;
        // ヘルプ
        case MODE.help:
            // HideHelp leaves the mode unchanged until the help object reports that it is closed.
            HideHelp();
            return;
        // リスト
        case MODE.package:
        case MODE.favorite:
        case MODE.playing:
            // CheckDrag returns true on the release that ends a drag; dropping both clicks stops
            // that release from also selecting the panel under the cursor.
            if(CheckDrag()) {
                click = false;
                rightclick = false;
            }
            break;
        // 起動していない場合は
        case MODE.unknown:
            return;
        }
        
        // 対象プレビューチェック
        if (CheckDLCInstalled()) {
            MakeCurrentList(currentTree);
            StartCoroutine(LoadList());
            return;
        }
        // プレビュー画像の変更
        GameObject obj = SearchActive();
        // 25.09.2015 お気に入りボタンの変更
        GameObject objFav = SearchActiveFavorite();
        // 25.09.2015 お気に入り管理上、親ノードをもらっておく
        GameObject objp = null;
        if (obj != null) {
            // The panel sprite is a child of the node object that carries ListNodeInfo, and the
            // node lookups below use that parent.
            objp = obj.transform.parent.gameObject;
        }
        // Focus sound, panel highlight and preview run only on the frame the hovered panel
        // changes. Moving off all panels removes the highlight but leaves the last preview shown.
        if (activeThumbnail != obj) {
            // ノードのパネルをディアクティブ
            if (activeThumbnail != null) {
                GameObject parentObj = activeThumbnail.transform.parent.gameObject;
                ListNodeInfo ni = GetNodeFromGameObj(parentObj);
                if (ni != null) {
                    ni.ActivePanel(false);
                }
            }
            if (obj != null) {
                PlaySE(SoundTable2.SE.Focus);
                // ノードのパネルをアクティブ
                GameObject parentObj = obj.transform.parent.gameObject;
                ListNodeInfo ni = GetNodeFromGameObj(parentObj);
                if (ni != null) {
                    ni.ActivePanel(true);
                }
            }
            activeThumbnail = obj;
            if ((infoPannel != null) && (activeThumbnail != null)) {
                ShowPreview(objp);
            }
        }
        // お気に入りはNodeInfoで制御する。
        if (activeFavorite != objFav) {
            // 前のを非表示
            if (activeFavorite != null) {
                ListNodeInfo ofavinfo = GetNodeFromGameObj(activeFavorite);
                if (ofavinfo != null) {
                    ofavinfo.HideFavBalloon();
                }
            }
            // 新しいのを表示
            if (objFav != null) {
                ListNodeInfo nfavinfo = GetNodeFromGameObj(objFav);
                if (nfavinfo != null) {
                    nfavinfo.DispFavBalloon();
                }
            }
            activeFavorite = objFav;
        }

        // 選択操作
        if ((activeThumbnail != null) && (activeFavorite == null)) {
            if (click) {
                switch (currentMode) {
                case MODE.package:
                case MODE.favorite:
                case MODE.playing:
                    TreeNodeInfo info = GetInfoFromGameObj(objp);
                    ListNodeInfo node = GetNodeFromGameObj(objp);
                    // The back button has no TreeNodeInfo, so it is checked first and moves up one
                    // tree level.
                    if (node.IsBackButton()) {
                        if (loadingList == false) {
                            MoveParent();
                        }
                    } else if (info != null) {
                        // Nodes with a puzzle ID are puzzles and start a game; nodes without one
                        // are packages and are entered.
                        if (info.GetPuzzleID() != string.Empty) {
                        // b2_1 18.04.2016 リストが動いていない時のみクリック処理
                            if (node.IsEnable() && (loadingList == false)) {
                                PlaySE(SoundTable2.SE.Decide);
                                // The tab and scroll offset are saved so that Start can rebuild
                                // this view when the menu scene loads again.
                                switch (currentMode) {
                                case MODE.package:
                                    GameManager.Instance.startInfo.mode = GameManager.PuzzleStartInfo.MODE.package;
                                    break;
                                case MODE.favorite:
                                    GameManager.Instance.startInfo.mode = GameManager.PuzzleStartInfo.MODE.favorite;
                                    break;
                                case MODE.playing:
                                    GameManager.Instance.startInfo.mode = GameManager.PuzzleStartInfo.MODE.playing;
                                    break;
                                }
                                GameManager.Instance.startInfo.listPos = listPos.y;
                                // 継続したければ選択モードにする
                                if (IsEnableContinue(info)) {
                                    ShowSelectMode(info);
                                // 新規ならスタート設定モードにする
                                } else {
                                    beforeMode = currentMode;
                                    ShowStartSetting(info, true);
                                }
                            }
                        } else {
                            // パッケージにClearのマークは付けない 25.09.2015
                            if (loadingList == false) {
                                // Entering a package clears its new mark in the save data before
                                // the child list is built.
                                ClearNewMark(node);
                                PlaySE(SoundTable2.SE.Decide);
                                currentTree = currentTree.MoveToChild(node.GetID());
                                MakeCurrentList(currentTree);
                                StartCoroutine(LoadList());
                            }
                        }
                    }
                    break;
                case MODE.gallery:
                    // In the gallery a puzzle node opens the picture view and a package node is
                    // entered. LoadList enables gallery puzzles only when they are cleared, so
                    // uncleared ones do nothing.
                    TreeNodeInfo ginfo = GetInfoFromGameObj(objp);
                    ListNodeInfo gnode = GetNodeFromGameObj(objp);
                    if (gnode.IsBackButton()) {
                        if (loadingList == false) {
                            MoveParent();
                        }
                    } else if (ginfo != null) {
                        if (gnode.IsEnable()) {
                            PlaySE(SoundTable2.SE.Decide);
                            TreeNodeInfo dbinfo = gnode.GetInfo();
                            if (dbinfo.IsPuzzleNode()) {
                                DispGallery(dbinfo.GetAssetID(), dbinfo.GetPuzzleID());
                                currentMode = MODE.gallery_disp;
                            } else {
                                if (loadingList == false) {
                                    currentTree = currentTree.MoveToChild(gnode.GetID());
                                    MakeCurrentList(currentTree);
                                    StartCoroutine(LoadList());
                                }
                            }
                        }
                    }
                    break;
                }
            }
        } else if ((activeFavorite != null) && click) {
            // The stored flag is flipped and written first, then the panel shows the result.
            ListNodeInfo fnode = GetNodeFromGameObj(activeFavorite);
            if (fnode != null)  {
                bool fav = FlipFavorite(fnode);
                SetFavorite(fnode, fav);
                if (fav) {
                    PlaySE(SoundTable2.SE.Favorite);
                } else {
                    PlaySE(SoundTable2.SE.Unfavorite);
                    // お気に入りを解除したら削除
                    if (currentMode == MODE.favorite) {
                        if (fav == false) {
                            RemovePannel(activeFavorite);
                            activeFavorite = null;
                        }
                    }
                }
            }
        }
        // 戻る(右クリック)
        if (rightclick) {
            switch (currentMode) {
            case MODE.package:
            case MODE.favorite:
            case MODE.playing:
            case MODE.gallery:
                if (loadingList == false) {
                    MoveParent();
                }
                break;
            }
        }
        // スクロール
        switch (currentMode) {
        case MODE.package:
        case MODE.favorite:
        case MODE.playing:
        case MODE.gallery:
            // Only the wheel direction is used. Each notch moves the list 100 units: a wheel-down
            // value such as -0.1 becomes -1, so listPos.y grows by 100 (clamped to listMax) and
            // lower rows come into view. Over the info text the info panel scrolls by 20 instead.
            float scroll = Input.GetAxis("Mouse ScrollWheel");
            if (scroll > 0) {
                scroll = 1;
            }
            if (scroll < 0) {
                scroll = -1;
            }
            if (scroll != 0.0f) {
                Vector2 clickPos = (Vector2)Camera.main.ScreenToWorldPoint(Input.mousePosition);
                if (infoArea.Contains(clickPos) == false) {
                    listPos.y += (-scroll) * 100.0f;
                    listPos.y = Mathf.Clamp(listPos.y, listMin, listMax);
                    listBase.transform.localPosition = listBasePos + listPos;
                } else {
                    if (infoPannel != null) {
                        infoPannel.ScrollList((-scroll) * 20.0f);
                    }
                }
            }
            break;
        }
    }

    // メニュー選択時のコールバック
    private void OnAction(int player, ImageLayoutLib.ACTION act, string name) {
        // All layout events are dropped during a list load, so tabs, sorts and the config can't be
        // changed while panels are being built.
        if (loadingList) {
            return;
        }
        switch (act) {
        // Hover shows image 1 on an active button and 0 otherwise. The selected menu or sort
        // button is skipped so that its selected image (2) is not overwritten.
        case ACTION.CHANGESTATE:
           if (IsMenuObjectName(name)) {
                // 同じだったら処理しないほうが軽い
                if (currentSelectName != name) {
                    // タイトル
                    ObjTransButton btn = (ObjTransButton)imageLayout.FindObject(name);
                    if (btn != null) {
                        if (btn.IsActive()) {
                            ChangeButtonImgID(name, 1);
                            PlaySE(SoundTable2.SE.Focus);
                        } else {
                            ChangeButtonImgID(name, 0);
                        }
                    }
                }
            } else if (IsSortObjectName(name)) {
                // 同じだったら処理しないほうが軽い
                if (currentSortName != name) {
                    // タイトル
                    ObjTransButton btn = (ObjTransButton)imageLayout.FindObject(name);
                    if (btn != null) {
                        if (btn.IsActive()) {
                            ChangeButtonImgID(name, 1);
                            PlaySE(SoundTable2.SE.Focus);
                        } else {
                            ChangeButtonImgID(name, 0);
                        }
                    }
                }
            }
            break;
        case ACTION.DECIDE:
            // Opens the store for the last locked asset that LoadList recorded; nothing happens if
            // no asset has been recorded.
            if (name == "getpack") {
				if (getPackAssetID != string.Empty) {
					GameManager.Instance.OpenStore(getPackAssetID);
				}
			} else if (name == "tips") {
                PlaySE(SoundTable2.SE.Decide);
                DispHelp2();
            } else if (IsMenuObjectName(name)) {
                // 現在のと違ったらメニュー入れ替え
                if (currentSelectName != name) {
                    // 選択変更
                    beforeSelectName = currentSelectName;
                    ChangeButtonImgID(currentSelectName, 0);
                    ChangeButtonImgID(name, 2);
                    currentSelectName = name;
                    PlaySE(SoundTable2.SE.Decide);
                    // カレントの変更
                    switch (name) {
                    case "b_package":
                        ChangeButton(MODE.package);
                        break;
                    case "b_favorite":
                        ChangeButton(MODE.favorite);
                        break;
                    case "b_playing":
                        ChangeButton(MODE.playing);
                        break;
                    case "b_gallery":
                        ChangeButton(MODE.gallery);
                        break;
                    // Config is an overlay. The list mode is saved, and the BGM folder is recorded
                    // so that Update can detect a change made in the dialog.
                    case "b_config":
                        if (objConfig != null) {
                            beforeMode = currentMode;
                            currentMode = MODE.config;
							beforeBgmFolder = GameManager.Instance.configInfo.bgmfolder;
                            DispMask();
                            imageLayout.EnableInput(false);
                            objConfig.Open();
                        }
                        break;
                    case "b_exit":
                        Application.Quit();
                        break;
                    }
                }
            } else if (IsSortObjectName(name)) {
                // 既に同じのを選択していたら何もしない
                if (currentSortName != name) {
                    // 前の処理結果を選択を切り替え
                    if (currentSortName != string.Empty) {
                        ChangeButtonImgID(currentSortName, 0);
                    }
                    ChangeButtonImgID(name, 2);
                    currentSortName = name;
                    PlaySE(SoundTable2.SE.Decide);
                    // 現在の1覧から
                    MakeCurrentList(currentTree);
                    // 切り替えて表示
                    UpdateList();
                }
            }
            break;
        }
    }

    // 菅ノードの表示切り替え
    private void MoveParent() {
        // At the root MoveToParent returns null and the current list stays.
        PuzzleTree parent = currentTree.MoveToParent();
        if (parent != null) {
            currentTree = parent;
            MakeCurrentList(currentTree);
            StartCoroutine(LoadList());
        }
    }

    // メニュー選択対象か
    private bool IsMenuObjectName(string name) {
        switch (name) {
        case "b_package":
        case "b_favorite":
        case "b_playing":
        case "b_gallery":
        case "b_config":
        case "b_exit":
            return true;
        }
        return false;
    }

    // プレビュー表示・非表示
    private void ShowPreview(GameObject obj) {
        // A panel without TreeNodeInfo, such as the back button, hides the preview.
        if(obj != null) {
            TreeNodeInfo ti = GetInfoFromGameObj(obj);
            if (ti != null) {
                Texture2D tex = GetPreview(ti);
                infoPannel.Show(tex, ti.GetInfo());
                return;
            }
        }
        HidePreview();
    }
    private void HidePreview() {
        infoPannel.Hide();
    }

    // ソートリスト対象か
    private bool IsSortObjectName(string name) {
        switch (name) {
        case "b_sort1":
        case "b_sort2":
        case "b_sort3":
        case "b_sort4":
            return true;
        }
        return false;
    }

    // ボタンの画像切り替え
    private void ChangeButtonImgID(string btnname, int id) {
        // A button named "b_xxx" drives the image object "xxx" (the first two characters are
        // dropped). The id is used as 0 idle, 1 hovered, 2 selected, and ten times the language is
        // added. Example: b_favorite, state 2, language 1 changes image "favorite" to ID 12.
        // Nothing changes unless both objects exist.
        string spname = btnname.Substring(2);

        ObjImgDic sp = (ObjImgDic)imageLayout.FindObject(spname);
        ObjTransButton btn = (ObjTransButton)imageLayout.FindObject(btnname);
        if ((sp != null) && (btn != null)) {
            sp.ChangeID(id + ((int)currentLang * 10));
        }
    }

    // モードの変更
    private void ChangeButton(MODE active, bool root = true) {
        // Choosing the mode already shown does nothing, so its list is not reloaded. root false
        // takes startInfo.currentTree for package and gallery, which brings back the level saved
        // before a puzzle was launched.
        if (currentMode != active) {
            // ルートから
            if (active == MODE.package) {
                if (root) {
                    currentTree = GameManager.Instance.mainTree;
                } else {
                    currentTree = GameManager.Instance.startInfo.currentTree;
                }
            }
            // お気に入り
            if (active == MODE.favorite) {
                currentTree = GameManager.Instance.favoriteTree;
            }
            // プレイ中
            if (active == MODE.playing) {
                currentTree = GameManager.Instance.playingTree;
            }
            // ギャラリー
            if (active == MODE.gallery) {
                if (root) {
                    currentTree = GameManager.Instance.mainTree;
                } else {
                    currentTree = GameManager.Instance.startInfo.currentTree;
                }
            }
            // モード変更
            currentMode = active;
            MakeCurrentList(currentTree);
            StartCoroutine(LoadList());
        }
    }

    // リストの更新
    private void UpdateList() {
        StartCoroutine(LoadList());
    }

    // リストのソート
    private void ChangeSort(string name, List<PuzzleListNode> list) {
        // The comparisons always put the back button first. A name not listed here leaves the
        // order in which MakeCurrentList built the list.
        switch (name) {
        case "b_sort1":
            {
                // タイトルの比較関数 // 25.09.2015
                Comparison<PuzzleListNode> comp = new Comparison<PuzzleListNode>(Sort_Title);
                list.Sort(comp);
            }
            break;
        case "b_sort2":
            {
                // ニューの比較関数
                Comparison<PuzzleListNode> comp = new Comparison<PuzzleListNode>(Sort_New);
                list.Sort(comp);
            }               
            break;
        case "b_sort3":
            {
                // お気に入りの比較関数
                Comparison<PuzzleListNode> comp = new Comparison<PuzzleListNode>(Sort_Favorite);
                list.Sort(comp);
            }
            break;
        case "b_sort4":
            {
                // プレイ中の比較関数
                Comparison<PuzzleListNode> comp = new Comparison<PuzzleListNode>(Sort_Playing);
                list.Sort(comp);
            }
            break;
        }
    }

    // 現在のリストの破棄
    private void ClearCurrentList() {
        // Destroy takes effect at the end of the frame, but the list is emptied at once so that
        // alignment no longer sees the old panels.
        foreach (GameObject l in currentObjList) {
            Destroy(l); 
        }
        currentObjList.Clear();
    }

    // リストのコルーチン読み込み
    private IEnumerator LoadList() {
        // A running load is told to stop, and this one waits until it has cleared loadingList
        // before building anything.
        if (loadingList) {
            cancelList = true;
            yield return new WaitWhile(()=>loadingList);
        }
        loadingList = true;
        // Each load starts scrolled to the top.
        listPos.y = 0;
        listBase.transform.localPosition = listBasePos;

        ClearCurrentList();
        bool getpack = false;
        bool puzzle = false;
        // One node is made per physics step, so a long list fills in over several frames and input
        // is blocked by loadingList meanwhile. A copy is walked, as the list may be remade or lose
        // a favourite before the load ends.
        foreach (PuzzleListNode l in currentNodeList.ToArray()) {
            // 登録リストオブジェクト作成
            GameObject fl = CreateListNode(l);
            // 座標補正
            ListNodeInfo info = fl.GetComponent<ListNodeInfo>();
            switch (currentMode) {
            case MODE.package:
            case MODE.favorite:
            case MODE.playing:
            case MODE.help:
                // In list modes a panel is enabled only when its asset bundle verifies. A locked
                // panel loses its favourite button and new mark, and in package mode a locked
                // puzzle makes the get-pack button visible for that asset; when several are
                // locked, the last one listed is used. Help mode is included because a load can
                // still be running when a help overlay opens.
                if (l.info != null) {
                    string assetID = l.info.GetAssetID();
                    if (assetID != string.Empty) {
                        bool act = GameManager.Instance.VerifyAssetBundle(assetID);
                        info.Enable(act);
                        if (act == false) {
                            info.HideFavorite();
                            info.SetNewMark(false);
                            if (currentMode == MODE.package) {
                                if (l.info.GetPuzzleID() != string.Empty) {
                                    getpack = true;
                                    getPackAssetID = assetID;
                                }
                            }
                        }
                        // Any enabled puzzle in the list marks it for the second help.
                        if (l.info.GetPuzzleID() != string.Empty) {
                            if (act) {
                                puzzle = true;
                            }
                            // クリアしたかどうか
                            if (GameManager.Instance.clearInfo.clear_new) {
                                if ((GameManager.Instance.puzzleMainInfo.puzzleId == l.info.GetPuzzleID()) &&
                                    (GameManager.Instance.puzzleMainInfo.assetId == l.info.GetAssetID())) {
                                    ListNodeInfo ni = GetNodeFromGameObj(fl);
                                    if (ni != null) {
                                        ni.ExecClearEffect(GameManager.Instance.clearInfo.index, GameManager.Instance.clearInfo.rotate);
                                        clearEffTarget = ni;
                                        execClearEffect = true;
                                        imageLayout.EnableInput(false);
                                    }
                                }
                            }
                        }
                    }
                }
                break;
            // In the gallery a panel is enabled only when its asset is present and it is either a
            // package or a cleared puzzle; a puzzle with no save data stays disabled.
            case MODE.gallery:
                if (l.info != null) {
                    bool act = false;
                    string assetID = l.info.GetAssetID();
                    if (assetID != string.Empty) { 
                        if (GameManager.Instance.VerifyAssetBundle(assetID)) {
                            if (l.info.IsPuzzleNode()) {
                                if (l.psi != null) {
                                    act = l.psi.IsClear();
                                }
                            } else {
                                act = true;
                            }
                        }
                    }
                    info.Enable(act);
                }
                break;
            }
            info.ChangeLang((int)GameManager.Instance.configInfo.language);
            currentObjList.Add(fl);
            // Every panel is placed again after each addition, so the scroll limits always match
            // the panels built so far.
            AlignmentList();
            // The check comes after the current node has been added, so a cancelled load leaves a
            // partial list that the next load clears.
            if (cancelList) {
                loadingList = false;
                cancelList = false;
                yield break;
            }
            yield return new WaitForFixedUpdate();
        }
        // パズル入手がないならボタン不可視に
        if (imageLayout != null) {
            ObjButton gp = imageLayout.FindObject("getpack") as ObjButton;
            if (gp != null) {
                gp.Visible(getpack);
            }
        }
        loadingList = false;
        cancelList = false;

        // パズルがあり、2ページ以上めくると出すヘルプ
        if (puzzle) {
            if (GameManager.Instance.firstHelp2 == false) {
                DispHelp2();
                currentMode = MODE.help;
                GameManager.Instance.firstHelp2 = true;
                GameManager.Instance.SaveGlobalData();
            }
        }
        // The clear info is reset after a full load so that the effect is not played again. A
        // cancelled load exits before this point, so the load that replaced it still sees the
        // clear.
        GameManager.Instance.clearInfo.Reset();
    }

    // リストから取り除く
    private void RemovePannel(GameObject obj) {
        // remove node
        TreeNodeInfo nd = GetInfoFromGameObj(obj);
        // The first data entry whose info is the same object is removed, so later loads and
        // alignments no longer include it.
        for (int i = 0; i < currentNodeList.Count; i++) {
            if (currentNodeList[i].info == nd) {
                currentNodeList.RemoveAt(i);
                break;
            }
        }
        // transition
        if (removingPanel != null) {
            Destroy(removingPanel);
        }
        removingPanel = obj;
        currentObjList.Remove(obj);
        // The remaining panels ease into their new slots while the removed one shrinks to zero
        // over 0.2 s; Update destroys it when that motion ends.
        AlignmentListWithMotion();
        EasingSprite esp = obj.GetComponent<EasingSprite>();
        if (esp != null) {
            esp.ScaleTo(new Vector3(0.0f, 0.0f, 1.0f), 0.2f);
        }
    }

    // リストオブジェクト生成
    private GameObject CreateListNode(PuzzleListNode n) {
        string name;
        // The back entry has an empty id, so its object gets a fixed name.
        if (n.back) {
            name = "Back";
        } else {
            name = n.id;
        }
        GameObject ret = new GameObject(name);
        ret.transform.SetParent(listBase.transform);
        ListNodeInfo nodeinfo = ret.AddComponent<ListNodeInfo>();
        nodeinfo.Create(n.id, n.info, n.back);
        // Every panel gets an EasingSprite, which lets removal and realignment animate it.
        ret.AddComponent<EasingSprite>();
        // 保存情報
        PuzzleSaveInfo ps = GameManager.Instance.puzzleSaveInfoDB.GetInfo(n.id);
        SetCounter(nodeinfo, ps);
        SetPackageNewMark(nodeinfo, ps);
        SetFavorite(nodeinfo, ps);
        SetClearMark(nodeinfo, ps);
        SetDisable(nodeinfo, ps);
        return ret;
    }

    // リストからパズル情報を取得
    private TreeNodeInfo GetInfoFromGameObj(GameObject obj) {
        // Returns null when the object carries no ListNodeInfo.
        ListNodeInfo ln = obj.GetComponent<ListNodeInfo>();
        if (ln == null) {
            return null;
        }
        return ln.GetInfo();
    }

    // リストからノード情報を取得
    private ListNodeInfo GetNodeFromGameObj(GameObject obj) {
        ListNodeInfo ln = obj.GetComponent<ListNodeInfo>();
        return ln;
    }

    // リスト配置
    private void AlignmentList() {
        // Panels fill rows of three from the top left. After the loop y is the number of rows that
        // are full and x the panels in the last row. Example with stride.y -300: 7 panels end with
        // x 1, y 2, so listMax is 300; 6 panels end with x 0, y 2, so listMax is 300-300 = 0. Two
        // rows fit without scrolling, and each further row adds one stride.
        listMin = 0.0f;
        listMax = 0.0f;
        int x = 0;
        int y = 0;
        foreach (GameObject l in currentObjList) {
            l.transform.localPosition = new Vector3(x * listStride.x, y * listStride.y, 0);
            x++;
            if (x >= 3) {
                x = 0;
                y++;
            }
        }
        if (y >= 2) {
            listMax = (-listStride.y) * (y - 1);
            if (x == 0) {
                listMax += listStride.y;
            }
        }
    }

    // リスト配置
    private void AlignmentListWithMotion() {
        // Same layout and scroll limits as AlignmentList, but panels with an EasingSprite move to
        // their slots over 0.2 s instead of jumping there.
        listMin = 0.0f;
        listMax = 0.0f;
        int x = 0;
        int y = 0;
        foreach (GameObject l in currentObjList) {
            Vector3 t = new Vector3(x * listStride.x, y * listStride.y, 0);
            EasingSprite esp = l.GetComponent<EasingSprite>();
            if (esp != null) {
                esp.MoveTo(t, 0.2f, EasingSprite.EASING.OUT);
            } else {
                l.transform.localPosition = t;
            }
            x++;
            if (x >= 3) {
                x = 0;
                y++;
            }
        }
        if (y >= 2) {
            listMax = (-listStride.y) * (y - 1);
            if (x == 0) {
                listMax += listStride.y;
            }
        }
    }
    
    // カウンターセッティング
    private void SetCounter(ListNodeInfo info, PuzzleSaveInfo ps) {
        // Puzzle panels show "Pieces: arranged/total" only when the puzzle can be continued, with
        // the total being width times height of the saved piece setting; gallery puzzles show
        // nothing. Package panels show "Puzzles: n", or in the gallery "cleared / total" (for
        // example 5 of 12 children cleared gives "5 / 12"), and store their child count in the
        // package info.
        if (info == null) {
            return;
        }
        string cnt = string.Empty;
        TreeNodeInfo nodeinfo = info.GetInfo();
        if (nodeinfo == null) {
            return;
        }
        // パズルインデックス
        if (nodeinfo.IsPuzzleNode() && (currentMode != MODE.gallery)) {
            TreeNodeInfo.Info pzinfo = nodeinfo.GetInfo();
            if (IsEnableContinue(nodeinfo)) {
                TreeNodeInfo.Piece p = pzinfo.GetPieceInfo(ps.piece_idx);
                if (p != null) {
                    int maxpiece = p.width * p.height;
                    int currentpiece = 0;
                    if (ps != null) {
                        currentpiece = ps.arrangement;
                    }
                    cnt = "Pieces: " + currentpiece.ToString() + "/" + maxpiece.ToString();

                }
            }
        } 
        // パッケージインデックス（パズル数）
        else if (nodeinfo.IsPackageNode()) {
            PuzzleTree tree = currentTree.MoveToChild(info.GetID());
            if (tree != null) {
                if (currentMode != MODE.gallery) {
                    cnt = "Puzzles: " + tree.GetListCount().ToString();
                } else {
                    int clearpacks = 0;
                    List<string> phlist = tree.GetIDList();
                    foreach (string ph in phlist) {
                        PuzzleSaveInfo psi = GameManager.Instance.puzzleSaveInfoDB.GetInfo(ph);
                        if (psi != null) {
                            if (psi.IsClear()) {
                                clearpacks++;
                            }
                        }
                    }
                    cnt = clearpacks.ToString() + " / " + tree.GetListCount().ToString();
                }
                TreeNodeInfo.Info pkinfo = nodeinfo.GetInfo();
                pkinfo.SetPuzzleCount(tree.GetListCount());
            }
        }
        info.SetCounter(cnt);
    }

    // 新規マークセッティング
    private void SetPackageNewMark(ListNodeInfo info, PuzzleSaveInfo ps) {
        // No new mark in the gallery or on disabled panels. A node without save data counts as
        // new; otherwise its saved flag is used.
        bool flg = true;
        if ((currentMode == MODE.gallery) || (info.IsEnable() == false)) {
            flg = false;
        } else if (ps != null) {
            flg = ps.IsNew();
        }
        info.SetNewMark(flg);
    }

    // お気に入りパネル状態セッティング
    private void SetFavorite(ListNodeInfo info, PuzzleSaveInfo ps) {
        // Non-puzzle nodes have no favourite button. Puzzles show their saved flag, which is false
        // when there is no save data.
        if (info == null) {
            return;
        }
        TreeNodeInfo ndinfo = info.GetInfo();
        if (ndinfo == null) {
            return;
        }
        if (ndinfo.IsPuzzleNode() == false) {
            info.HideFavorite();
        } else {
            bool favorite = false;
            if (ps != null) {
                favorite = ps.favorite;
            }
            info.SetFavorite(favorite);
        }
    }
    /// <summary>
    /// Same as the overload above, but uses a given flag; Update calls it right after a toggle.
    /// </summary>
    private void SetFavorite(ListNodeInfo info, bool fav) {
        if (info == null) {
            return;
        }
        TreeNodeInfo ndinfo = info.GetInfo();
        if (ndinfo == null) {
            return;
        }
        if (ndinfo.IsPuzzleNode() == false) {
            info.HideFavorite();
        } else {
            info.SetFavorite(fav);
        }
    }

    // パズルクリアセッティング
    private void SetClearMark(ListNodeInfo info, PuzzleSaveInfo ps) {
        // Three slots each for fixed and rotation clears are filled from the save lists as far as
        // their lengths go, and the rest stay false. Packages always get all false.
        if (info == null) {
            return;
        }
        TreeNodeInfo ndinfo = info.GetInfo();
        if (ndinfo == null) {
            return;
        }
        bool[] clear_fix = new bool[3];
        bool[] clear_rot = new bool[3];
        for (int i = 0; i < 3; i++) {
            clear_fix[i] = false;
            clear_rot[i] = false;
            if (ndinfo.IsPuzzleNode()) {
                if (ps != null) {
                    if (ps.clear_fix.Count > i) {
                        clear_fix[i] = ps.clear_fix[i];
                    }
                    if (ps.clear_rot.Count > i) {
                        clear_rot[i] = ps.clear_rot[i];
                    }
                }
            }
        }
        info.SetClear(clear_fix, clear_rot);
    }

    // アビリティの変更(今のところ使わない)
    private void SetDisable(ListNodeInfo info, PuzzleSaveInfo ps) {    
    }

    // インデックスのお気に入り登録設定
    private bool FlipFavorite(ListNodeInfo n) {
        // A node without save data gets a fresh reset record, so the first toggle turns favourite
        // on. The record is written and flushed before the favourite tree is updated and exported.
        PuzzleSaveInfo info = GameManager.Instance.puzzleSaveInfoDB.GetInfo(n.GetID());
        if (info == null) {
            info = new PuzzleSaveInfo();
            info.Reset();
        }
        info.favorite = !info.favorite;
        Database<PuzzleSaveInfo> db = GameManager.Instance.puzzleSaveInfoDB;
        db.AddInfo(n.GetID(), "info",  info);
        db.FlushList();
        if (info.favorite) {
            GameManager.Instance.AddFavorite(n.GetID());
        } else {
            GameManager.Instance.EraseFavorite(n.GetID());
        }
        GameManager.Instance.ExportFavoriteTree();
        return info.favorite;
    }

    // セーブデータの新規マーククリア
    private void ClearNewMark(ListNodeInfo n) {
        // The record is written only when the node is new. A disabled new node still gets its
        // record written but keeps the new flag.
        PuzzleSaveInfo info = GameManager.Instance.puzzleSaveInfoDB.GetInfo(n.GetID());
        if (info == null) {
            info = new PuzzleSaveInfo();
            info.Reset();
        }
        if (info.IsNew()) {
            if (n.IsEnable()) {
                info.ClearNew();
            }
            Database<PuzzleSaveInfo> db = GameManager.Instance.puzzleSaveInfoDB;
            db.AddInfo(n.GetID(), "info",  info);
            db.FlushList();
        }
    }

    // 現在のマウスカーソル位置を取得
    private Vector2 GetMousePos() {
        return (Vector2)Camera.main.ScreenToWorldPoint(Input.mousePosition);
    }
    
    // アクティブなリストノードを探す
    private GameObject SearchActive() {
        // The cursor must be inside listArea. The raycast hit's parent must carry ListNodeInfo,
        // and only its panel or favourite colliders count; the panel sprite is returned in both
        // cases.
        Vector2 cPos = GetMousePos();
        if (listArea.Contains(cPos) == false) {
            return null;
        }
        GameObject ret = null;
        RaycastHit hit;
        Ray ray = Camera.main.ScreenPointToRay(Input.mousePosition);
        if (Physics.Raycast(ray, out hit)) {
            Transform target = hit.collider.gameObject.transform.parent;
            if (target != null) {
                ListNodeInfo sninfo = GetNodeFromGameObj(target.gameObject);
                if (sninfo != null) {
                    if (sninfo.IsPanelCollider(hit.collider.gameObject) ||
                        sninfo.IsFavoriteCollider(hit.collider.gameObject)) {
                        ret = sninfo.GetPanelSprite();
                    }
                }
            }
        }
        return ret;
    }

    // 25.09.2015 アクティブなお気に入りボタンを検索
    private GameObject SearchActiveFavorite() {
        // Same test as SearchActive, but only the favourite collider counts, and the node object
        // is returned instead of its sprite.
        Vector2 cPos = GetMousePos();
        if (listArea.Contains(cPos) == false) {
            return null;
        }
        GameObject ret = null;
        RaycastHit hit;
        Ray ray = Camera.main.ScreenPointToRay(Input.mousePosition);
        if (Physics.Raycast(ray, out hit)) {
            Transform target = hit.collider.gameObject.transform.parent;
            if (target != null) {
                ListNodeInfo sninfo = GetNodeFromGameObj(target.gameObject);
                if ((sninfo != null) && sninfo.IsFavoriteCollider(hit.collider.gameObject)) {
                    ret = sninfo.gameObject;
                }
            }
        }
        return ret;
    }

    // プレビュー画像取得
    private Texture2D GetPreview(TreeNodeInfo n) {
        // The preview is a Resources path from the node info; Resources.Load gives null when
        // nothing is found there.
        if (n == null) {
            return null;
        }
        Texture2D ret = (Texture2D)Resources.Load(n.GetInfo().GetPreview(), typeof(Texture2D));
        return ret;
    }

    // パズル起動
    private void BootPuzzle(TreeNodeInfo n, bool rot, bool reset, int piece_idx) {
        // Input is turned off first so that no other menu action can start during the scene fade.
        if (imageLayout != null) {
            imageLayout.EnableInput(false);
        }
        // プレイ中フラグをオン
        Database<PuzzleSaveInfo> db = GameManager.Instance.puzzleSaveInfoDB;
        // Save data is keyed by database ID here, which MakeCurrentList sets from the tree ID. A
        // missing record is created and marked as playing.
        PuzzleSaveInfo psi = db.GetInfo(n.GetDatabaseID());
        if (psi == null) {
            psi = new PuzzleSaveInfo();
            psi.Reset();
        }
        psi.play = true;
        // ピース数も保存
        if (piece_idx != -1) {
            psi.piece_idx = piece_idx;
        } else {
            piece_idx = psi.piece_idx;
        }
        // 新規フラグをオフにする
        psi.ClearNew();
        db.AddInfo(n.GetDatabaseID(), "info", psi);
        db.FlushList();
        // プレイ中ノードにIDを登録
        GameManager.Instance.AddPlaying(n.GetDatabaseID());
        GameManager.Instance.ExportPlayingTree();
        // アセット取得
        GameManager.Instance.puzzleMainInfo.puzzleId = n.GetPuzzleID();
        GameManager.Instance.puzzleMainInfo.assetId = n.GetAssetID();
        GameManager.Instance.puzzleMainInfo.databaseId = n.GetDatabaseID();
        GameManager.Instance.puzzleMainInfo.enableRotation = rot;
        GameManager.Instance.puzzleMainInfo.resetPuzzle = reset;
        GameManager.Instance.puzzleMainInfo.texThumbnail = GetPreview(n);
        GameManager.Instance.puzzleMainInfo.idxPieceCount = piece_idx;
        GameManager.Instance.puzzleMainInfo.idAchievement = n.GetAchievementID();
        // パッケージ情報データベースから吸い出す
        string pid = n.GetPackageID(); 
        Database<TreeNodeInfo> pdb = GameManager.Instance.puzzleNodeDB;
        if (pdb != null) {
            TreeNodeInfo pi = pdb.GetInfo(pid);
            if (pi != null) {
                GameManager.Instance.puzzleMainInfo.idAchievementAll = pi.GetAchievementID();
                GameManager.Instance.puzzleMainInfo.AchievementAllCondition = pi.GetAchievementCondition();
            }
        }
        // 戻り位置を記録しておく
        GameManager.Instance.startInfo.currentTree = currentTree; 
        GameManager.Instance.startInfo.listPos = listPos.y;
        // ロードとバボソ起動
        AssetBundle bundle = GameManager.Instance.GetAssetBundle(n.GetAssetID());
        // The bundle is kept in puzzleMainInfo, and Start unloads it when the menu loads again.
        GameManager.Instance.puzzleMainInfo.assetBundle = bundle;
        Database<PuzzleInfo> infodb = new Database<PuzzleInfo>("infolist.json", bundle);
        PuzzleInfo info = infodb.GetInfo(n.GetPuzzleID());
        // 1ピース数のパズル情報を切り替える
        info.current = info.mode[piece_idx];
        GameManager.Instance.puzzleMainInfo.puzzleInfo = info;
        //パズル選択
        FadeManager.Instance.fadeColor = Color.white; // 28.09.2015 ホワイトフェードに変更
        FadeManager.Instance.LoadScene("JigsawMain", 0.5f);
    }

    // ギャラリーの表示
    private void DispGallery(string package, string puzzle) {
        // Without a gallery component nothing happens and the mode stays unchanged.
        if (dispGallery == null) {
            return;
        }
        imageLayout.EnableInput(false);
        DispMask();
        dispGallery.Show(package, puzzle);
    }
    /// <summary>
    /// Reports false when there is no gallery component, so gallery_disp mode then ends on the next
    /// frame.
    /// </summary>
    private bool IsActiveGallery() {
        if (dispGallery == null) {
            return false;
        }
        return dispGallery.IsActive();
    }

    // 現在のツリーをリストに変換する
    private List<PuzzleListNode> currentNodeList = new List<PuzzleListNode>();
    /// <summary>
    /// DLC IDs of listed nodes whose asset bundle is missing; CheckDLCInstalled polls these every
    /// frame.
    /// </summary>
    private HashSet<uint> currentDLCIDTable = new HashSet<uint>();
    // 現在のリストを作る
    private void MakeCurrentList(PuzzleTree t) {
        // Both collections are emptied first, so a null tree gives an empty list.
        currentNodeList.Clear();
        currentDLCIDTable.Clear();
        if (t == null) {
            return;
        }
        // Below the root, a back entry with no id, info or save data comes first.
        if (t.IsValidParent()) {
            PuzzleListNode back = new PuzzleListNode();
            back.back = true;
            back.id = string.Empty;
            back.info = null;
            back.psi = null;
            currentNodeList.Add(back);
        }
        List<string> l = t.GetIDList();
        Database<TreeNodeInfo> db = GameManager.Instance.puzzleNodeDB;
        Database<PuzzleSaveInfo> sdb = GameManager.Instance.puzzleSaveInfoDB;
        foreach (string i in l) {
            PuzzleListNode n = new PuzzleListNode();
            n.back = false;
            n.id = i;
            n.info = db.GetInfo(i);
            // Each node gets its database ID so that later lookups by GetDatabaseID find its save
            // data.
            if (n.info != null) {
				n.info.SetDatabaseID(i);
                n.psi = sdb.GetInfo(i);
                currentNodeList.Add(n);
                string assetId = n.info.GetAssetID();
                if (assetId != string.Empty) {
                    // Only locked assets with a nonzero DLC ID are tracked.
                    if (!GameManager.Instance.VerifyAssetBundle(assetId)) {
                        uint did = GameManager.Instance.GetDLCID(assetId);
                        if (did != 0) {
                            currentDLCIDTable.Add(did);
                        }
                    }
                }
            } else {
                // IDs with no node data are left out of the list in every mode; in the favourite
                // and playing lists they are also erased from those trees.
                switch (currentMode) {
                case MODE.favorite:
                    GameManager.Instance.EraseFavorite(i);
                    break;
                case MODE.playing:
                    GameManager.Instance.ErasePlaying(i);
                    break;
                }
            }
        }
        // The list follows the chosen sort button.
        ChangeSort(currentSortName, currentNodeList);
        // Rebuilding the list also ends any drag or pending drag.
        modePreDrag = false;
        modeDrag = false;
    }

    // パズルを開始できるか
    private bool IsEnableContinue(TreeNodeInfo info) {
        // Continue needs a save record, its playing flag, and an existing save file for this asset
        // and puzzle; any one missing gives false.
        Database<PuzzleSaveInfo> sdb = GameManager.Instance.puzzleSaveInfoDB;
        PuzzleSaveInfo psv = sdb.GetInfo(info.GetDatabaseID());
		// 25.05.2016 b2_1 フラグがない時は対象外
		if (psv == null) {
            return false;
		}
		// プレイ中フラグがオンになっているか
        if (psv.play == false) {
            return false;
        }
        // セーブファイルがあるか
        string p = GameManager.Instance.GetPuzzleMainSavePath(info.GetAssetID(), info.GetPuzzleID());
        return System.IO.File.Exists(p);
    }

    // 背景マスクの表示オフオン
    private void DispMask() {
        // Fades the backdrop to full alpha over 0.15 s; HideMask fades it back to zero.
        if (bgEasing != null) {
            bgEasing.ColorTo(new Color32(0xff, 0xff, 0xff, 0xff), 0.15f, EasingSprite.EASING.NONE);
        }
    }
    private void HideMask() {
        if (bgEasing != null) {
            bgEasing.ColorTo(new Color32(0xff, 0xff, 0xff, 0x00), 0.15f, EasingSprite.EASING.NONE);
        }
    }

    // ヘルプ1
    private void DispHelp1() {
        // A one-page help. The backdrop renderer is handed to the help as its mask, and layout
        // input stays off until HideHelp sees it closed.
        if (objHelp != null) {
            string[] list = {
                "mainmenu_help00"
            };
            beforeMode = currentMode;
            currentMode = MODE.help;
            DispMask();
            SpriteRenderer rend = objBG.GetComponent<SpriteRenderer>();
            objHelp.AttachMask(rend);
            imageLayout.EnableInput(false);
            objHelp.Open(list);
        }
    }

    // ヘルプ2
    private void DispHelp2() {
        // A three-page help. The preview is hidden first, then the same mask and input handling as
        // DispHelp1.
        if (objHelp != null) {
            string[] list = {
                "mainmenu_help10",
                "mainmenu_help11",
                "mainmenu_help12"
            };
            beforeMode = currentMode;
            currentMode = MODE.help;
            HidePreview();
            DispMask();
            SpriteRenderer rend = objBG.GetComponent<SpriteRenderer>();
            objHelp.AttachMask(rend);
            imageLayout.EnableInput(false);
            objHelp.Open(list);
        }
    }
    /// <summary>
    /// Polled every frame in help mode; restores the saved mode and input only once the help
    /// reports closed.
    /// </summary>
    private void HideHelp() {
        if (objHelp != null) {
            if (objHelp.IsClose()) {
                HideMask();
                currentMode = beforeMode;
                imageLayout.EnableInput(true);
            }
        }
    }
    // セーブ
    private void SaveData() {
        GameManager.Instance.SaveGlobalData();
    }

    // モード選択
    private void ShowSelectMode(TreeNodeInfo info) {
        // The backdrop fades in before mode select opens; beforeMode is stored only when the mode
        // select component exists.
        DispMask();
        if (modeSelect != null) {
            if (imageLayout != null) {
                imageLayout.EnableInput(false);
            }
            modeSelect.Show(info);
            beforeMode = currentMode;
            currentMode = MODE.selmode;
        }
    }

    // スタート設定画面
    private void ShowStartSetting(TreeNodeInfo info, bool bgfade) {
        // With bgfade false, the caller has already faded the backdrop and set beforeMode, so both
        // steps are skipped.
        if (bgfade) {
            DispMask();
        }
        if (startSetting != null) {
            if (imageLayout != null) {
                imageLayout.EnableInput(false);
            }
            startSetting.Show(info);
            if (bgfade) {
                beforeMode = currentMode;
            }
            currentMode = MODE.startmenu;
        }
    }
    private void LoadBgmAsset(string id) {
    
    }

    // 言語切り替え
    private void ChangeLanguage() {
        // Menu images use language times ten, and the config button adds 2 while its dialog is
        // open so that it stays selected. Every other menu button goes back to idle. Titles use
        // the language index itself. Example with language 1: package 10, config in config mode
        // 12, listtitle 1.
        if (imageLayout == null) {
            return;
        }
        int lang = (int)GameManager.Instance.configInfo.language;
        bool sel = false;
        if (currentMode == MODE.config) {
            sel = true;
        }
        ChangeLanguage_Menu(lang, "package", false);
        ChangeLanguage_Menu(lang, "favorite", false);
        ChangeLanguage_Menu(lang, "playing", false);
        ChangeLanguage_Menu(lang, "gallery", false);
        ChangeLanguage_Menu(lang, "config", sel);
        ChangeLanguage_Menu(lang, "exit", false);
        ChangeLanguage_Title(lang, "listtitle");
        ChangeLanguage_Title(lang, "information");
        foreach (GameObject l in currentObjList) {
            ListNodeInfo linfo = l.GetComponent<ListNodeInfo>();
            if (linfo != null) {
                linfo.ChangeLang(lang);
            }
        }
    }
    /// <summary>
    /// Base image state 0, or 2 when sel is set, plus ten times the language index.
    /// </summary>
    private void ChangeLanguage_Menu(int idx, string n, bool sel) {
        ObjImgDic objimg = imageLayout.FindObject(n) as ObjImgDic;
        if (objimg != null) {
            int sidx = 0;
            if (sel) {
                sidx = 2;
            }
            objimg.ChangeID(sidx + (idx * 10));
        }
    }
    /// <summary>
    /// Title images are indexed by language alone.
    /// </summary>
    private void ChangeLanguage_Title(int idx, string n) {
        ObjImgDic objimg = imageLayout.FindObject(n) as ObjImgDic;
        if (objimg != null) {
            objimg.ChangeID(idx);
        }
    }

    // BGM再生
    private void PlayBGM(int index) {
        SoundTable2.Instance.PlayBGM(index);
    }
    private void StopBGM() {
        // Fades the BGM out over 0.5 s.
        SoundTable2.Instance.FadeStopBGM(0.5f);
    }

    // SE再生
    private void PlaySE(SoundTable2.SE se) {
        SoundTable2.Instance.PlaySE(se);
    }
    private void StopSE() {
        SoundTable2.Instance.StopSE();
    }

    // BGM終了コールバック
    public void onBgmStopCallback(int idx) {
        // Moves to the next track and wraps to 0 after the last one. Example with 3 tracks: idx 2
        // becomes 3, which is not below 3, so track 0 plays.
        int max = SoundTable2.Instance.GetTableCount();
        idx++;
        if (max <= idx) {
            idx = 0;
        }
        PlayBGM(idx);
    }

    // タイトルの比較の比較関数
    private static int Sort_Title(PuzzleListNode s1, PuzzleListNode s2) {
        // The back entry always sorts first. Untitled entries come before titled ones, two
        // untitled entries compare by id, and titles use string.Compare.
        if (s1.back) {
            return -1;
        }
        if (s2.back) {
            return 1;
        }
        TreeNodeInfo.Info i1 = s1.info.GetInfo();
        TreeNodeInfo.Info i2 = s2.info.GetInfo();
        string p1 = i1.GetTitle();
        string p2 = i2.GetTitle();
		if (p1 == string.Empty && p2 == string.Empty) {
			return string.Compare(s1.id, s2.id);
		}
        if (p1 == string.Empty) {
            return -1;
        }
        if (p2 == string.Empty) {
            return 1;
        }
        return string.Compare(p1, p2);
    }

    // ニューの比較関数
    private static int Sort_New(PuzzleListNode s1, PuzzleListNode s2) {
        // A node without save data counts as new. New nodes come first, and ties fall back to the
        // title order.
        if (s1.back) {
            return -1;
        }
        if (s2.back) {
            return 1;
        }
        bool new1 = true;
        bool new2 = true;
        if (s1.psi != null) {
            new1 = s1.psi.IsNew();
        }
        if (s2.psi != null) {
            new2 = s2.psi.IsNew();
        }
        if ((new1 == true) && (new2 == false)) {
            return -1;
        }
        if ((new1 == false) && (new2 == true)) {
            return 1;
        }
        return Sort_Title(s1, s2);
    }

    // プレイ中比較関数
    private static int Sort_Playing(PuzzleListNode s1, PuzzleListNode s2) {
        // Nodes with more arranged pieces come first: 30 against 10 gives -20, so the one with 30
        // sorts earlier. A missing save counts as 0, and ties use the title order.
        if (s1.back) {
            return -1;
        }
        if (s2.back) {
            return 1;
        }
        int ap1 = 0;
        int ap2 = 0;
        if (s1.psi != null) {
            ap1 = s1.psi.arrangement;
        }
        if (s2.psi != null) {
            ap2 = s2.psi.arrangement;
        }
        if (ap1 != ap2) {
            return ap2 - ap1;
        }
        return Sort_Title(s1, s2);
    }

    // お気に入り比較関数
    private static int Sort_Favorite(PuzzleListNode s1, PuzzleListNode s2) {
        // Favourites come first; a node without save data is not a favourite, and ties use the
        // title order.
        if (s1.back) {
            return -1;
        }
        if (s2.back) {
            return 1;
        }
        bool fav1 = false;
        bool fav2 = false;
        if (s1.psi != null) {
            fav1 = s1.psi.favorite;
        }
        if (s2.psi != null) {
            fav2 = s2.psi.favorite;
        }
        if ((fav1 == true) && (fav2 == false)) {
            return -1;
        }
        if ((fav1 == false) && (fav2 == true)) {
            return 1;
        }
        return Sort_Title(s1, s2);
    }

    // 25.04.2016 b2_1 リストのドラッグ操作
    // 25.09.2015 リストのドラッグ管理
    private bool CheckDrag() {
        // A press outside the info area arms a drag. A vertical move of more than 4 world units
        // starts it, and on that same frame the start point is reset, so the list moves from the
        // next frame. Each drag frame adds the pointer's y change to listPos within the scroll
        // range. A release while armed lets the click through; a release after dragging returns
        // true.
        bool ret = false;
        if (modePreDrag) {
            // もしもクリックが確定したらモードドラッグのみをキャンセルするだけ
            if (Input.GetMouseButtonUp(0)) {
                modePreDrag = false;
            } else {
                Vector2 clickPos = (Vector2)Camera.main.ScreenToWorldPoint(Input.mousePosition);
                clickPos.x -= vDragStart.x;
                clickPos.y -= vDragStart.y;
                if (Mathf.Abs(clickPos.y) > 4.0f) {
                    modePreDrag = false;
                    modeDrag = true;
                    vDragStart = (Vector2)Camera.main.ScreenToWorldPoint(Input.mousePosition);
                }
            }
        }
        if(modeDrag) {
            if (Input.GetMouseButtonUp(0)) {
                modeDrag = false;
                ret = true;
            } else {
                Vector2 clickPos = (Vector2)Camera.main.ScreenToWorldPoint(Input.mousePosition);
                listPos.y += clickPos.y - vDragStart.y;
                listPos.y = Mathf.Clamp(listPos.y, listMin, listMax);
                listBase.transform.localPosition = listBasePos + listPos;
                vDragStart = clickPos;
            }
        } else {
            if (modePreDrag == false) {
                if (Input.GetMouseButtonDown(0)) {
                    vDragStart = (Vector2)Camera.main.ScreenToWorldPoint(Input.mousePosition);
                    if (infoArea.Contains(vDragStart) == false) {
                        modePreDrag = true;
                    }
                }
            }
        }
        return ret;
    }
    // active DLCのテーブルがあるか
    private bool CheckDLCInstalled() {
        // True when any tracked DLC is now reported as installed by SteamLib.IsUpdateDLCInstalled;
        // an empty table gives false without a query.
        if (currentDLCIDTable.Count <= 0) {
            return false;
        }
        foreach (uint dlcid in currentDLCIDTable) {
            if (SteamLib.IsUpdateDLCInstalled(dlcid)) {
                return true;
            }
        }
        return false;
    }
    // 26.11.2015 b8 ノードクリアのエフェクト
    private void ExecClearEffect() {
        // Starts the clear effect on the first panel whose puzzle and asset IDs match the puzzle
        // just played, using the saved clear index and rotation, and blocks input until the effect
        // ends.
        foreach (GameObject l in currentObjList) {
            TreeNodeInfo i = GetInfoFromGameObj(l);
            if (i != null) {
                if ((GameManager.Instance.puzzleMainInfo.puzzleId == i.GetPuzzleID()) &&
                    (GameManager.Instance.puzzleMainInfo.assetId == i.GetAssetID())) {
                    ListNodeInfo ni = GetNodeFromGameObj(l);
                    if (ni != null) {
                        ni.ExecClearEffect(GameManager.Instance.clearInfo.index, GameManager.Instance.clearInfo.rotate);
                        clearEffTarget = ni;
                        execClearEffect = true;
                        imageLayout.EnableInput(false);
                        break;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Starts the clear effect with index 0 and no rotation on the first panel that has both an
    /// asset ID and a puzzle ID.
    /// </summary>
    private void ExecClearEffectTest() {
        foreach (GameObject l in currentObjList) {
            TreeNodeInfo i = GetInfoFromGameObj(l);
            if (i != null) {
                if ((i.GetAssetID() != string.Empty) && (i.GetPuzzleID() != string.Empty)) {
                    ListNodeInfo ni = GetNodeFromGameObj(l);
                    if (ni != null) {
                        ni.ExecClearEffect(0, false);
                        clearEffTarget = ni;
                        execClearEffect = true;
                        imageLayout.EnableInput(false);
                        break;
                    }
                }
            }
        }
    }
    // 表示モード
    private enum MODE {
        package,
        favorite,
        playing,
        gallery,
        config,
        gallery_disp,
        selmode,
        startmenu,
        help,
        /// <summary>
        /// Starting mode, also set after BootPuzzle; in it Update does nothing.
        /// </summary>
        unknown
    }
    /// <summary>
    /// One entry of the current list. back marks the back button, whose id is empty and whose info
    /// and save data are null; psi may also be null for nodes that have no save data.
    /// </summary>
    private class PuzzleListNode {
        public bool back;                       // バックフラグ
        public string id;                       // ID
        public TreeNodeInfo info;               // 情報
        public PuzzleSaveInfo psi;              // セーブデータ表示ようデータ
    }
}
