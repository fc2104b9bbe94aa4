/*
 * Runs one jigsaw puzzle scene. It cuts a grid of pieces from textures in an asset bundle, lays
 * the unplaced pieces in a scrollable tray, and lets the mouse drag pieces or whole linked groups
 * onto the board. There, pieces that sit in their neighbour's relative cell with the same rotation
 * snap together, and the puzzle is complete when every piece is on the board, unrotated and in
 * place. Start builds everything in a fixed order and either restores a save or shuffles the tray.
 * Update then handles input each frame, but yields first to help and config overlays, the debug
 * auto-solver and the completion animation. Progress is encrypted to a per-puzzle file when the
 * object is disabled or the app quits, and that file is deleted on completion.
 */
namespace Jigsaw {
	using PieceModel = Jigsaw.Piece.Model;
    using System.Collections;
    using System.Collections.Generic;
    using ImageLayoutLib;
    using ImageLayoutLib.Object;
    using UnityEngine;
    using UnityEngine.SceneManagement;

    public class JigsawMain : MonoBehaviour {
        /// <summary>
        /// Copied from GameManager in Start; when set, the A key can start the automatic test mode
        /// in Update.
        /// </summary>
        private bool modeDebug;

        /// <summary>
        /// Background mat sprite object, destroyed and recreated by LoadSkin whenever the skin
        /// changes.
        /// </summary>
        private GameObject goImageLayoutMat;

        /// <summary>
        /// Tray layout object for the current trayID, rebuilt by LoadSkin.
        /// </summary>
        private GameObject goImageLayout;

        /// <summary>
        /// Tray layout component; Start reads its locators ("traypiece", "tray_w*", "tray_h*",
        /// "trayarea", "main", "trayall", "scroll") to size and place the tray.
        /// </summary>
        private ImageLayout imageLayout;

        /// <summary>
        /// Button layout object, rebuilt by LoadButtons when the language changes.
        /// </summary>
        private GameObject goImageLayoutBtn;

        private ImageLayout imageLayoutBtn;

        /// <summary>
        /// Pieces that have been taken onto the board. sortPiece orders them to assign draw
        /// priority, and they are saved together with the tray.
        /// </summary>
        private List<PieceModel> listPiece;

        /// <summary>
        /// Tray order, in which visible entries fill slots one after another. While a piece is
        /// held, the shared emptyPiece occupies its old index until RemoveEmptyFromReserve purges
        /// it.
        /// </summary>
        private List<PieceModel> listReserve;

        /// <summary>
        /// Number of tray columns, counted from consecutive "tray_w0", "tray_w1"... locators;
        /// forced to at least 1 so the modulo and division in slot math never divide by zero.
        /// </summary>
        private int listReserveWidthCount;

        /// <summary>
        /// World position of the first slot of each tray column.
        /// </summary>
        private Vector2[] listReserveBasePosition;

        /// <summary>
        /// Per-column step from one tray row to the next, taken as the "tray_h" locator minus the
        /// "tray_w" locator of the same column.
        /// </summary>
        private Vector2[] listReserveNextLineOffset;

        /// <summary>
        /// Number of tray rows that fit in the tray area along the scroll direction, always made
        /// non-negative.
        /// </summary>
        private int listReserveLineCount;

        /// <summary>
        /// One tray slot, sized from the "traypiece" locator, used for hit-testing drops into the
        /// tray and as the wheel scroll step.
        /// </summary>
        private Rect rectListPiece;

        /// <summary>
        /// Skin button names; index i corresponds to skinID i + 1.
        /// </summary>
        private string[] skinNameArray = new string[] { "skin1", "skin2", "skin3", "skin4", "skin5", "skin6", "skin7", "skin8" };

        /// <summary>
        /// Tray button names; index i corresponds to trayID i + 1.
        /// </summary>
        private string[] trayNameArray = new string[] { "trayc1", "trayc2", "trayc3", "trayc4", "trayc5" };

        private Texture2D Tex;

        private Texture2D MaskTex;

        private Texture2D FrameTex;

        /// <summary>
        /// Grid columns; Height is grid rows, both from the current piece-count mode.
        /// </summary>
        private int Width;

        private int Height;

        /// <summary>
        /// Horizontal start of the board; cell x's left edge is fLeft + x * vBlockSize.x.
        /// </summary>
        private float fLeft;

        /// <summary>
        /// Vertical start of the board; row y sits at fTop + y * vBlockSize.y, so row numbers grow
        /// upward.
        /// </summary>
        private float fTop;

        /// <summary>
        /// Pieces currently held. Update treats an empty list as nothing being held and branches on
        /// it.
        /// </summary>
        private List<PieceModel> dragPieceList;

        /// <summary>
        /// Piece the user actually grabbed; the held group's pixel offsets and block offsets are
        /// measured from it.
        /// </summary>
        private PieceModel dragMain;

        /// <summary>
        /// Size of one board cell, i.e. frame size divided by the cell count, e.g. an 800 by 600
        /// frame with 8 by 6 cells gives 100 by 100.
        /// </summary>
        private Vector2 vBlockSize;

        /// <summary>
        /// Half a cell; GetPiecePos adds it to turn a cell corner into the cell centre.
        /// </summary>
        private Vector2 vBlockExSize;

        public string BundleName;

        public Material PieceMaterial;

        public Material ListPieceMaterial;

        public Material PieceDockingMaterial;

        public Material BGMaterial;

        /// <summary>
        /// Parent of every tray piece; scrolling the tray moves this object rather than the pieces.
        /// </summary>
        private GameObject goListBase;

        /// <summary>
        /// Scroll bounds for goListBase along the scroll axis, recomputed by CalcListLimit whenever
        /// tray contents change.
        /// </summary>
        private float vlistLimitMin;

        private float vlistLimitMax;

        /// <summary>
        /// Tray index a piece was pulled from, used by DropPiece to put it back when the drop lands
        /// nowhere valid.
        /// </summary>
        private int nMoveBeforeIndex;

        /// <summary>
        /// Increasing stamp written into each dropped piece; the sort uses it as a tie-break. It
        /// starts at 1 and is restored from the save.
        /// </summary>
        private int nClickCount;

        /// <summary>
        /// U scrolls the tray horizontally and V vertically; the field is fixed to V.
        /// </summary>
        private enum SCROLLDIR { U, V };
        private SCROLLDIR scrollDir = SCROLLDIR.V;

        /// <summary>
        /// When set, only border pieces (and the placeholder) are shown in the tray.
        /// </summary>
        private bool bEdgeFilter;

        private bool bPreview;

        private GameObject goPreviewWindow;

        /// <summary>
        /// Current puzzle settings; Start may replace its current mode with the one stored in the
        /// save.
        /// </summary>
        private PuzzleInfo pzSetting;

        /// <summary>
        /// Seconds elapsed since the first release of a possible double click.
        /// </summary>
        private float beforeClickTime;

        /// <summary>
        /// Releases counted toward a double click (0, 1 or 2).
        /// </summary>
        private int nDblClickCheckCounter;

        /// <summary>
        /// Cursor position at the press that began a possible double click.
        /// </summary>
        private Vector2 vDblClickCheckPos;

        private Vector2 vDragStart;

        /// <summary>
        /// Tray rectangle. A single held piece released inside it goes back into the tray, and page
        /// up/down scroll by its height.
        /// </summary>
        private Rect areaTray;

        /// <summary>
        /// Board drop zone; releases outside it never snap to a cell.
        /// </summary>
        private Rect mainArea;

        /// <summary>
        /// Whole tray region; board pieces under the cursor inside it are ignored by
        /// GetMouseHitPiece.
        /// </summary>
        private Rect trayAllArea;

        private PreviewWindow previewWindow;

        /// <summary>
        /// Set once progress has been saved or the puzzle cleared, so OnDisable and
        /// OnApplicationQuit do not write the save file again.
        /// </summary>
        private bool execSave;

        /// <summary>
        /// 1-based skin number; skinNameArray is indexed with skinID - 1.
        /// </summary>
        private int skinID;

        /// <summary>
        /// 1-based tray number; trayNameArray is indexed with trayID - 1.
        /// </summary>
        private int trayID;

        /// <summary>
        /// Whether pieces start randomly rotated and can be rotated by the player; a save overrides
        /// it.
        /// </summary>
        private bool rotPiece;

        private GameObject objScroll;

        private ScrollBar scrollBar;

        /// <summary>
        /// Tween that eases goListBase for page scrolling; Update moves the scroll bar while it
        /// runs.
        /// </summary>
        private ImageLayoutLib.MoveTransform moveScrollBar = new MoveTransform();

        private GameObject objComplete;

        /// <summary>
        /// Set by ClearPuzzle; after that OnAction ignores input and Update waits for the animation
        /// and then leaves the scene.
        /// </summary>
        private bool bComplete;

        /// <summary>
        /// Set once the scene change has been requested; Update then does nothing.
        /// </summary>
        private bool bWaitQuit;

        /// <summary>
        /// Saved play parameters (grid size, rotation, piece-count index). PreLoad fills it from a
        /// save, otherwise Start builds it from the current settings.
        /// </summary>
        private SaveData.PLAYINFO playInfo;

        /// <summary>
        /// Debug auto-solve mode, switched on with A while nothing is held.
        /// </summary>
        private bool testAutoMode;

        /// <summary>
        /// Auto-solve steps cycle PICK, MOVE, DROP, DOCKING and back to PICK; SLEEP does nothing.
        /// </summary>
        private enum AUTOFLOW { PICK, MOVE, DROP, DOCKING, SLEEP, };
        private AUTOFLOW autoFlow;

        private PieceModel testMovePiece;

        /// <summary>
        /// Time spent in the DOCKING step; testMoveTime counts frames within MOVE and DOCKING.
        /// </summary>
        private float testStillTime;

        /// <summary>
        /// Set by pressing A during auto-solve; the mode ends at the next DOCKING step.
        /// </summary>
        private bool testPreCancel;

        private int testMoveTime;

        private GameObject objBG;

        /// <summary>
        /// Fades the background sprite in and out as a dimming mask behind the help and config
        /// overlays.
        /// </summary>
        private EasingSprite bgEasing;

        private Help objHelp;

        /// <summary>
        /// While set, Update only waits for the help overlay to close.
        /// </summary>
        private bool dispHelp;

        private Config objConfig;

        /// <summary>
        /// While set, Update only reacts to config changes and waits for the overlay to close.
        /// </summary>
        private bool dispConfig;

        /// <summary>
        /// BGM folder and language as they were when config opened; Update compares them every
        /// frame to apply changes.
        /// </summary>
        private string beforeBgmFolder;

        private GameManager.LANGUAGE currentLang;

        /// <summary>
        /// One placeholder shared by every pickup. It fills a tray slot while that slot's piece is
        /// held, so the other tray pieces keep their places until the drop.
        /// </summary>
        private PieceModel emptyPiece;

        /// <summary>
        /// Setup order matters. The save is preloaded first because it can change rotation and the
        /// piece-count mode. LoadSkin and LoadButtons run before the tray locators are read. Pieces
        /// are created and wired before Load repositions them, and the tray is laid out before the
        /// scroll bar is sized.
        /// </summary>
        private void Start() {
            Debug.Log("start Main");

            modeDebug = GameManager.Instance.modeDebug;
            GameManager.Instance.clearInfo.Reset();

            skinID = GameManager.Instance.puzzleMainInfo.skinID;
            trayID = GameManager.Instance.puzzleMainInfo.trayID;
            rotPiece = GameManager.Instance.puzzleMainInfo.enableRotation;
            // A trayID of 0 is treated as 1 because button lookups index trayNameArray with trayID
            // - 1.
            if (trayID == 0) { trayID = 1; }

            dragPieceList = new List<PieceModel>();

            nClickCount = 1;
            bPreview = false;

            beforeClickTime = 0.0f;
            nDblClickCheckCounter = 0;
            dragMain = null;

            listPiece = new List<PieceModel>();
            listReserve = new List<PieceModel>();
            bool bLoad = false;

            SaveData data = null;
            if (GameManager.Instance.puzzleMainInfo.resetPuzzle == false) {
                // PreLoad also fills playInfo as a side effect, which decides the branch below.
                data = PreLoad();
                if (data != null) {
                    rotPiece = data.play_info.rotate;
                }
            }

            pzSetting = GameManager.Instance.puzzleMainInfo.puzzleInfo;
            // A saved game overrides the mode picked in the menu so the grid matches the saved
            // piece layout.
            if (playInfo != null) {
                GameManager.Instance.puzzleMainInfo.idxPieceCount = playInfo.piececount_idx;
                pzSetting.current = pzSetting.mode[playInfo.piececount_idx];
            }
            else {
                playInfo = new SaveData.PLAYINFO();
                playInfo.block_width = pzSetting.current.blockWidth;
                playInfo.block_height = pzSetting.current.blockHeight;
                playInfo.rotate = GameManager.Instance.puzzleMainInfo.enableRotation;
                playInfo.piececount_idx = GameManager.Instance.puzzleMainInfo.idxPieceCount;
            }

            Width = pzSetting.current.blockWidth;
            Height = pzSetting.current.blockHeight;

            // Cell size from frame size, e.g. a 960 by 720 frame with 8 by 6 cells gives 120 by
            // 120 cells and a 60 by 60 half-cell.
            vBlockSize = new Vector2((float)pzSetting.current.frameW / Width, (float)pzSetting.current.frameH / Height);
            vBlockExSize = new Vector2(vBlockSize.x / 2.0f, vBlockSize.y / 2.0f);
            // Board centred horizontally on x 792, spanning vertically from fTop up to y 992.
            fLeft = 792 - pzSetting.current.frameW * 0.5f;
            fTop = 992 - pzSetting.current.frameH;

            // Looked up by scene name before LoadSkin, because LoadSkin changes the scroll bar
            // sprite.
            objScroll = GameObject.Find("ScrollBar");
            scrollBar = objScroll.GetComponent<ScrollBar>();

            // LoadSkin creates imageLayout, which MakeMainCamera and every locator read below
            // depend on.
            LoadSkin();
            MakeMainCamera();
            LoadButtons();

            AssetBundle assetBundle = GameManager.Instance.puzzleMainInfo.assetBundle;
            Tex = assetBundle.LoadAsset(pzSetting.current.nameMain, typeof(Texture2D)) as Texture2D;
            MaskTex = assetBundle.LoadAsset(pzSetting.current.nameMask, typeof(Texture2D)) as Texture2D;
            FrameTex = assetBundle.LoadAsset(pzSetting.current.nameFrame, typeof(Texture2D)) as Texture2D;

            // All three materials get the same main, mask and frame textures; each material is
            // optional.
            if (PieceMaterial != null) {
                PieceMaterial.SetTexture("_MainTex", Tex);
                PieceMaterial.SetTexture("_MaskTex", MaskTex);
                PieceMaterial.SetTexture("_FrameTex", FrameTex);
            }

            if (ListPieceMaterial != null) {
                ListPieceMaterial.SetTexture("_MainTex", Tex);
                ListPieceMaterial.SetTexture("_MaskTex", MaskTex);
                ListPieceMaterial.SetTexture("_FrameTex", FrameTex);
            }

            if (PieceDockingMaterial != null) {
                PieceDockingMaterial.SetTexture("_MainTex", Tex);
                PieceDockingMaterial.SetTexture("_MaskTex", MaskTex);
                PieceDockingMaterial.SetTexture("_FrameTex", FrameTex);
            }

            MakeMainFrame();

            Vector2 anchor;
            Rect rp, rq;
            rq = new Rect();
            rq.Set(0, 0, vBlockSize.x, vBlockSize.y);
            PieceModel.CREATEPARAM param;
            param = new PieceModel.CREATEPARAM();
            param.parent = gameObject;
            param.mat = PieceMaterial;
            param.mat_list = ListPieceMaterial;
            param.mat_dock = PieceDockingMaterial;
            param.tex_main = Tex;
            param.tex_mask = MaskTex;
            // Ratio of the real mask texture size to the mask size in the settings, e.g. a
            // 2048-pixel texture for a 1024 mask gives 2.0.
            param.mask_scale = new Vector2((float)MaskTex.width / pzSetting.current.maskW, (float)MaskTex.height / pzSetting.current.maskH);
            param.col_area = rq;
            // Docking flags per side: 0 up, 1 down, 2 left, 3 right, the same side order
            // GetPieceDirDif uses.
            param.docking = new bool[4];

            if (imageLayout != null) {
                // Slot size comes from the "traypiece" locator. rectListPiece is that slot centred
                // on the origin, and the pieces receive half of it.
                param.listpiece_size = (Vector2)imageLayout.GetLocatorMapSize("traypiece");
                rectListPiece = new Rect(-param.listpiece_size.x/2f, param.listpiece_size.y/2f, param.listpiece_size.x, param.listpiece_size.y);

                param.listpiece_size.x /= 2f;
                param.listpiece_size.y /= 2f;

                listReserveWidthCount = 0;
                // Columns are counted until the first missing index, so "tray_w0" and "tray_w1"
                // without "tray_w2" give 2 columns.
                for (int i = 0; ; i++) {
                    if (imageLayout.IsExistLocatorMap("tray_w" + i) == false) { break; }
                    listReserveWidthCount++;
                }
                if (listReserveWidthCount == 0) { listReserveWidthCount = 1; }

                listReserveBasePosition = new Vector2[listReserveWidthCount]; 
                listReserveNextLineOffset = new Vector2[listReserveWidthCount];
                for (int i = 0; i < listReserveWidthCount; i++) { 
                    listReserveBasePosition[i] = imageLayout.GetLocatorMapPosition("tray_w" + i);

                    Vector2 maxp;
                    maxp = imageLayout.GetLocatorMapPosition("tray_h" + i);
                    listReserveNextLineOffset[i] = maxp - listReserveBasePosition[i];
                }

                areaTray= imageLayout.GetLocatorMapRectLB("trayarea");
                if (scrollDir == SCROLLDIR.U) {
                    // Visible rows = tray extent divided by the row step. The step may be negative
                    // when rows go down, hence the absolute value next: height 600 with step -100
                    // gives -6, then 6.
                    listReserveLineCount = (int)(areaTray.width/ listReserveNextLineOffset[0].x);
                }
                else { 
                    listReserveLineCount = (int)(areaTray.height / listReserveNextLineOffset[0].y);
                }
                if (listReserveLineCount < 0) { listReserveLineCount = -listReserveLineCount; }

                mainArea = imageLayout.GetLocatorMapRectLB("main");
                trayAllArea = imageLayout.GetLocatorMapRectLB("trayall");
                
                // Routes the tray layout's input through InputCapture so it reads the same cursor
                // and buttons as the piece handling.
                imageLayout.ChangeInputFunction(InputCapture.GetCursorWorldPos, InputCapture.GetMouseButtonUp, InputCapture.GetMouseButtonDown);
            }
            else {
                // Without a tray layout, falls back to one column of 40-unit slots 42 units apart
                // and 100 by 100 tray and board areas.
                param.listpiece_size = new Vector2(40, 40);
                listReserveWidthCount = 1; 
                listReserveBasePosition = new Vector2[1]; 
                listReserveNextLineOffset = new Vector2[1]; 
                listReserveBasePosition[0] = new Vector2(0, 0);
                listReserveNextLineOffset[0] = new Vector2(42, 0);
                areaTray = new Rect(new Vector2(0, 0), new Vector2(100, 100));
                mainArea = new Rect(new Vector2(0, 0), new Vector2(100, 100));
            }

            PieceModel[,] pieces;
            // The grid is indexed [row, column] and used only to wire neighbours below.
            pieces = new PieceModel[Height, Width];

            for (int ys = 0; ys < Height; ys++) {
                for (int xs = 0; xs < Width; xs++) {
                    // getSpritePos supplies the texture rectangle, anchor and mask rectangle for
                    // this cell.
                    getSpritePos(out rp, out anchor, xs, ys, vBlockSize.x, vBlockSize.y, Width, Height, out Rect mr);
                    param.block_pos.Set(xs, ys);
                    param.piece_area = rp;
                    param.anchor = anchor;
                    param.mask_area = mr;
                    param.random_rot = rotPiece;

                    param.docking[0] = true;
                    param.docking[1] = true;
                    param.docking[2] = true;
                    param.docking[3] = true;
                    // Cells on the outer border have no neighbour on that side, so docking there
                    // is off; e.g. the top row (ys == Height - 1) cannot dock upward.
                    if (xs == 0) { param.docking[2] = false; }
                    if (xs == Width - 1) { param.docking[3] = false; }
                    if (ys == 0) { param.docking[1] = false; }
                    if (ys == Height - 1) { param.docking[0] = false; }
                    PieceModel pieceObj = PieceModel.Create(param);
                    
                    pieceObj.vDragOffset = new Vector2(0.0f, 0.0f);
                    pieceObj.Place = PieceModel.PLACE.LIST;

                    // Every piece starts in the tray in row-major order; randomList or Load
                    // reorders them afterwards.
                    listReserve.Add(pieceObj);
                    pieces[ys,xs] = pieceObj;
                }
            }

            for (int ys = 0; ys < Height; ys++) {
                for (int xs = 0; xs < Width; xs++) {
                    PieceModel up, down, left, right;
                    up = down = left = right = null;
                    // "Up" is row ys + 1, consistent with rows growing upward in GetPiecePos and
                    // GetPieceDirDif.
                    if (ys < Height - 1) {
                        up = pieces[ys+1,xs];
                    }
                    if(ys > 0) {
                        down = pieces[ys-1,xs];
                    }
                    if(xs >0) {
                        left = pieces[ys,xs-1];
                    }
                    if(xs < Width -1) {
                        right = pieces[ys,xs+1];
                    }
                    pieces[ys,xs].SetAroundPiece(up, down, left, right);
                }
            }
            // Needs listReserve filled and the tray geometry set above.
            CalcListLimit();

            // Created before Load and setList, which parent the tray pieces to it.
            goListBase = new GameObject("list base");

            if (data != null) {
                bLoad = Load(data);
            }

            // Restored board pieces are snapped to the centres of their saved cells and relinked,
            // and sortPiece rebuilds their draw order.
            if (bLoad) {
                float px, py;
                foreach (PieceModel p in listPiece) {
                    GetPiecePos(out px, out py, p.nNowBlockX, p.nNowBlockY);
                    p.setPos(px, py);
                    checkLink(p);
                }
                sortPiece();
            }
            else {
                randomList();
            }
            
            setList();

            if (scrollBar != null) {
                // The scroll bar area comes from the "scroll" locator; OnScroll receives its
                // drags.
                Rect rectList = imageLayout.GetLocatorMapRectLB("scroll");
                scrollBar.SetArea(rectList);
                scrollBar.SetZ(500.0f);
                scrollBar.SetSortingLayer("PZ_scroll");
                scrollBar.SetCallback(OnScroll);
                SetScrollBarSize();
            }

            GameObject goPreview = GameObject.Find("PreviewWindow");
            if(goPreview != null) {
                previewWindow = goPreview.GetComponent<PreviewWindow>();
                previewWindow.AttachTexture(GameManager.Instance.puzzleMainInfo.texThumbnail);
            }
            goPreviewWindow = goPreview;

            emptyPiece = PieceModel.CreateEmpty(gameObject);

            objComplete = GameObject.Find("Complete");
            if (objComplete != null) {
                objComplete.SetActive(false);
            }

            Transform tfBg = gameObject.transform.Find("bg");
            if (tfBg != null) {
                objBG = tfBg.gameObject;
                bgEasing = objBG.GetComponent<EasingSprite>();
            }

            objHelp = GameManager.Instance.CreateHelp();
            objConfig = GameManager.Instance.CreateConfig();

            // When a track ends, onBgmStopCallback chains to the next one.
            SoundTable2.Instance.RegistBGMStopCB(onBgmStopCallback);

            GameManager.Instance.playPuzzleCount++;
            // Help opens automatically on the very first puzzle played, and the global counter is
            // saved right away.
            if (GameManager.Instance.playPuzzleCount == 1) {
                DispHelp();
            }
            GameManager.Instance.SaveGlobalData();
        }

        /// <summary>
        /// Saves at most once; whichever of this and OnDisable runs first sets execSave, and after
        /// the return button or completion neither writes.
        /// </summary>
        private void OnApplicationQuit() {
            if (execSave == false) {
                Save();
            }
            execSave = true;
        }

        private void OnDisable() {
            if (execSave == false) {
                Save();
            }
            execSave = true;
        }

        /// <summary>
        /// The checks run in priority order: pending quit, help overlay, config overlay, debug auto
        /// mode, completion, then normal piece input.
        /// </summary>
        private void Update() {
            if (bWaitQuit) {
                return;
            }

            if (dispHelp) {
                if (objHelp != null) {
                    if (objHelp.IsClose()) {
                        HideHelp();
                    }
                }
                return;
            }
            if (dispConfig) {
                if (objConfig != null) {
                    // A language change rebuilds the button layout so its images match.
                    if (currentLang != GameManager.Instance.configInfo.language) {
                        currentLang = GameManager.Instance.configInfo.language;
                        LoadButtons();
                    }
                    // A new BGM folder stops the current track, rebuilds the track table, starts
                    // from track 0 and remembers the folder so this runs once per change.
                    if(beforeBgmFolder != GameManager.Instance.configInfo.bgmfolder) {
                        StopBGM();
                        SoundTable2.Instance.MakeTable(GameManager.Instance.configInfo.bgmfolder);
                        PlayBGM(0);
                        beforeBgmFolder = GameManager.Instance.configInfo.bgmfolder;
                        objConfig.UpdateBGMCounter();
                    }

                    if (objConfig.IsClose()) {
                        HideConfig();
                    }
                }
                return;
            }

            if (modeDebug) {
                if (testAutoMode) {
                    UpdateAutoMode();
                    return;
                }
                else {
                    // Auto mode can only start while nothing is held.
                    if (InputCapture.GetKeyUp(KeyCode.A)) {
                        if (dragPieceList.Count == 0) {
                            testAutoMode = true;
                            testPreCancel = false;
                            autoFlow = AUTOFLOW.PICK;
                            return;
                        }
                    }
                }
            }

            // Waits while the completion animation plays, then starts a white fade to the menu
            // once; bWaitQuit stops further frames.
            if (bComplete) {
                if (objComplete != null) {
                    Complete comp = objComplete.GetComponent<Complete>();
                    if (comp != null) {
                        if (comp.IsPlay()) { return; }
                    }
                }
                FadeManager.Instance.fadeColor = Color.white;
                FadeManager.Instance.LoadScene("MainMenu", 0.5f);
                bWaitQuit = true;
                return;
            }

            // Runs every frame before the branches so its timer advances whether or not a piece is
            // held.
            bool doubleClick = CheckDoubleClick();


            // With nothing held: a left press picks up, a right release rotates, otherwise the
            // wheel scrolls the tray.
            if (dragPieceList.Count == 0) {
                if (InputCapture.GetMouseButtonDown(0)) {
                    PieceModel m;
                    m = GetMouseHitPiece();

                    if (m != null) {
                        // A piece still sliding, such as a tray piece moving to its slot, cannot
                        // be picked up.
                        if (!m.IsMoving()) {
                            PlaySE(SoundTable2.SE.Pickup);
                            // Halts tray slides so slots stop moving under the cursor during the
                            // pickup.
                            stopMoveReserve();
                            // A board piece is lifted together with everything linked to it; a
                            // tray piece goes through ListToMain.
                            if (m.Place == PieceModel.PLACE.MAIN) {
                                MakeDragList(m, PieceModel.PLACE.MAIN);
                                vDragStart = InputCapture.GetCursorWorldPos();
                                dragMain = m;
                            }
                            else {
                                ListToMain(m);
                            }
                        }
                    }
                }
                else if (rotPiece && InputCapture.GetMouseButtonUp(1)) {
                    PieceModel m;
                    m = GetMouseHitPiece();

                    if (m != null) {
                        PlaySE(SoundTable2.SE.Rotate);
                        if (m.Place == PieceModel.PLACE.MAIN) {
                            // Right-click on the board rotates the clicked piece's whole linked
                            // group about it, tries to dock, and releases the group at once.
                            MakeDragList(m, PieceModel.PLACE.MAIN); 
                            rotatePiece(m);
                            if (checkLink(dragPieceList)) {
                                PlaySE(SoundTable2.SE.Docking);
                                checkLinkCount();
                            }
                            foreach(PieceModel pm in dragPieceList) {
                                pm.Place = PieceModel.PLACE.MAIN;
                            }
                            clearDragList();
                            if (CheckClear()) {
                                ClearPuzzle();
                            }
                        }
                        else {
                            rotateListPiece(m);
                        }
                    }
                }
                else {
                    if (previewWindow.IsCursorOnPreview() == false) {
                        float lWheel = InputCapture.GetMouseWheel();
                        // The wheel is reduced to ±1 per frame and each notch moves half a slot; a
                        // positive wheel moves the tray base down, e.g. an 80-unit slot moves 40
                        // units.
                        if (lWheel > 0) {
                            lWheel = 1;
                        }
                        if (lWheel < 0) {
                            lWheel = -1;
                        }
                        float dx = 0.0f;
                        float dy = 0.0f;
                        if (lWheel != 0.0f) {
                            if (scrollDir == SCROLLDIR.U) {
                                dx = rectListPiece.width * -lWheel * 0.5f;
                            }
                            else {
                                dy = rectListPiece.height * -lWheel * 0.5f;
                            }
                        }
                        if (dx != 0.0f || dy != 0.0f) {
                            ScrollList(dx, dy);
                            SetScrollBarPosition();
                        }
                    }
                 }
            }
            else {
                if (dragPieceList.Count != 0) {
                    bool move = true;
                    // A double click while holding rotates. If the grabbed piece has board
                    // coordinates (not both -1), the group turns in place, docks and is released;
                    // a piece from the tray only turns itself and stays held.
                    if (rotPiece && doubleClick && dragMain.IsMoving() == false) {
                        PlaySE(SoundTable2.SE.Rotate);
                        if (dragMain.nNowBlockX != -1 || dragMain.nNowBlockY != -1) {
                            rotatePiece(dragMain);
                            if (checkLink(dragPieceList)) {
                                PlaySE(SoundTable2.SE.Docking);
                                checkLinkCount();
                            }
                            foreach(PieceModel pm in dragPieceList) {
                                pm.Place = PieceModel.PLACE.MAIN;
                            }
                            clearDragList();
                            dragMain = null;
                            if (CheckClear()) {
                                ClearPuzzle();
                            }
                            move = false;
                        }
                        else {
                            rotateListPiece(dragMain);
                        }
                    }

                    if (move) { 
                        // On release: DropPiece places the group, the placeholder is purged,
                        // scroll limits and bar are refreshed, the drag state is cleared and the
                        // board is re-sorted, then completion is checked.
                        if (!InputCapture.GetMouseButton(0)) {
                            DropPiece();
                            int no = RemoveEmptyFromReserve();
                            // A purged placeholder leaves a gap, so every tray piece from index 0
                            // slides to its slot.
                            if ( no >= 0 ) {
                                moveReserve(0);
                            } 
                            CalcListLimit();
                            SetScrollBarSize();
                            SetScrollBarPosition();
                            clearDragList();
                            sortPiece();
                            dragMain = null;
                            if (CheckClear()) {
                                ClearPuzzle();
                            }
                        }
                        else {
                            DragPiece();
                        }
                    }
                }
            }
            
            // Page-scroll tween steps here, and the scroll bar follows while it moves.
            if(moveScrollBar.Update()) {
                SetScrollBarPosition();
            }
        }

        /// <summary>
        /// Debug auto-solver, one step per frame. It takes the first visible tray piece, turns it
        /// in the tray until unrotated, pulls it out and animates it to its solved cell. It drops
        /// after 30 frames (at once with Ctrl), waits 30 frames, then repeats; it stops when no
        /// visible tray piece remains or after A is pressed again.
        /// </summary>
        private void UpdateAutoMode() {
            if (!modeDebug) { return; }
            if (InputCapture.GetKeyUp(KeyCode.A)) {
                testPreCancel = true;
            }

            switch (autoFlow) {
                case AUTOFLOW.PICK:
                    if (listReserve.Count > 0) {
                        PieceModel testPiece = null;
                        for (int i = 0; i < listReserve.Count; i++) {
                            if (listReserve[i].disp) {
                                testPiece = listReserve[i];
                                break;
                            }
                        }

                        if (testPiece != null) {
                            // Rotates one step per PICK frame until Rot is 0, so the piece always
                            // lands unrotated.
                            if (testPiece.Rot != 0) {
                                rotateListPiece(testPiece);
                            }
                            else {
                                PlaySE(SoundTable2.SE.Pickup);
                                ListToMain(testPiece);

                                float tx, ty;
                                GetPiecePos(out tx, out ty, testPiece.nBlockPosX, testPiece.nBlockPosY);
                                // With Ctrl held the move lasts one 60th of a second instead of
                                // half a second.
                                if (InputCapture.GetKey(KeyCode.LeftControl) || InputCapture.GetKey(KeyCode.RightControl)) {
                                    testPiece.movePos(tx, ty, 1.0f / 60.0f);
                                }
                                else {
                                    testPiece.movePos(tx, ty, 0.5f);
                                }
                                testMovePiece = testPiece;
                                autoFlow = AUTOFLOW.MOVE;
                                testMoveTime = 0;
                            }
                        }
                        else {
                            testAutoMode = false;
                        }
                    }
                    else {
                        testAutoMode = false;
                    }
                    break;

                case AUTOFLOW.MOVE:
                    testMoveTime++;
                    if (InputCapture.GetKey(KeyCode.LeftControl) || InputCapture.GetKey(KeyCode.RightControl)) {
                        autoFlow = AUTOFLOW.DROP;
                    }
                    else if (testMoveTime >= 30) {
                        autoFlow = AUTOFLOW.DROP;
                    }
                    break;

                case AUTOFLOW.DROP:
                    // Removes the placeholder left by ListToMain and slides the tray from index 0.
                    RemoveEmptyFromReserve();
                    moveReserve(0);

                    float px, py;
                    GetPiecePos(out px, out py, testMovePiece.nBlockPosX, testMovePiece.nBlockPosY);
                    bool dock = false;
                    foreach (PieceModel pp in dragPieceList) {
                        pp.setPos(px, py);
                        // Block coordinates are the moved piece's solved cell plus each piece's
                        // offset from the grabbed piece.
                        pp.nNowBlockX = testMovePiece.nBlockPosX + pp.nDragBlockX;
                        pp.nNowBlockY = testMovePiece.nBlockPosY + pp.nDragBlockY;
                        if (pp.IsEnableCombine()) {
                            dock |= checkLink(pp);
                        }
                        pp.nClickCount = nClickCount;
                        pp.Place = PieceModel.PLACE.MAIN;
                        nClickCount++;
                    }
                    if (dock) {
                        PlaySE(SoundTable2.SE.Docking);
                        checkLinkCount();
                    }
                    else {
                        PlaySE(SoundTable2.SE.Drop);
                    }
                    clearDragList();
                    sortPiece();
                    dragMain = null;
                    testStillTime = 0.0f;
                    testMoveTime = 0;
                    autoFlow = AUTOFLOW.DOCKING;
                    break;

                case AUTOFLOW.DOCKING:
                    testStillTime += Time.deltaTime;
                    testMoveTime++;
                    if (InputCapture.GetKey(KeyCode.LeftControl) || InputCapture.GetKey(KeyCode.RightControl)) {
                        autoFlow = AUTOFLOW.PICK;
                    }
                    else if (testMoveTime >= 30) {
                        autoFlow = AUTOFLOW.PICK;
                    }
                    if (testPreCancel) {
                        testAutoMode = false;
                    }
                    break;

                case AUTOFLOW.SLEEP:
                    // idle
                    break;
            }
        }

        /// <summary>
        /// Action callback for both the tray and button layouts; ignored after completion.
        /// </summary>
        public void OnAction(int player, ACTION act, string name) {
            if (bComplete) { return; }
            
            switch (act) {
                case ACTION.CHANGESTATE:
                    // Preview visibility follows the toggle's checked state; the sound plays only
                    // if the preview window exists.
                    if (name == "preview") {
                        ObjPushBox objBtn = imageLayoutBtn.FindObject(name) as ObjPushBox;
                        if (objBtn != null) {
                            bPreview = objBtn.IsChecked();
                            if (previewWindow != null) {
                                previewWindow.Visible(bPreview);
                                if (bPreview) {
                                    PlaySE(SoundTable2.SE.Decide);
                                }
                                else {
                                    PlaySE(SoundTable2.SE.Cancel);
                                }
                            }
                        }
                    }
                    else if (name == "edge") {
                        // The edge filter changes which tray pieces are visible, so the tray is
                        // laid out again and the scroll bar refreshed.
                        ObjPushBox objBtn = imageLayoutBtn.FindObject(name) as ObjPushBox;
                        if (objBtn != null) {
                            PlaySE(SoundTable2.SE.Decide);
                            bEdgeFilter = objBtn.IsChecked();
                            ChangeFilter(bEdgeFilter);
                            setList();
                            SetScrollBarSize();
                            SetScrollBarPosition();
                        }
                    }
                    else {
                        ObjPushBox objBtn = imageLayoutBtn.FindObject(name) as ObjPushBox;
                        if (objBtn != null) {
                            // Skin and tray buttons behave as a radio group: checking one releases
                            // the others. Unchecking the selected one pushes it back, so one
                            // always stays selected.
                            if (objBtn.IsChecked() == true) {
                                for (int i=0 ; i<skinNameArray.Length ; i++) {
                                    if (name == skinNameArray[i]) {
                                        PlaySE(SoundTable2.SE.Decide);
                                        ResetSkinButton(i);
                                        // Button index i maps to skinID i + 1. LoadSkin is
                                        // reloaded before the chosen button is pushed again, and
                                        // the loop stops at the first match.
                                        skinID = i + 1;
                                        GameManager.Instance.puzzleMainInfo.skinID = skinID;

                                        LoadSkin();
                                        ObjPushBox objBtnRe = imageLayoutBtn.FindObject(skinNameArray[skinID-1]) as ObjPushBox;
                                        if (objBtnRe != null) {
                                            objBtnRe.SetPush(true);
                                        }
                                            break;
                                    }
                                }

                                for (int i = 0; i < trayNameArray.Length; i++) {
                                    if (name == trayNameArray[i]) {
                                        PlaySE(SoundTable2.SE.Decide);
                                        ResetTrayButton(i);
                                        // Button index i maps to trayID i + 1; LoadSkin rebuilds
                                        // the tray layout, mat and scroll bar sprite for the new
                                        // tray.
                                        trayID = i + 1;
                                        GameManager.Instance.puzzleMainInfo.trayID = trayID;

                                        LoadSkin();
                                        ObjPushBox objBtnRe = imageLayoutBtn.FindObject(trayNameArray[trayID - 1]) as ObjPushBox;
                                        if (objBtnRe != null) {
                                            objBtnRe.SetPush(true);
                                        }
                                        break;
                                    }
                                }

                            }
                            else {
                                objBtn.SetPush(true);
                            }
                        }
                    }
                    break;

                case ACTION.DECIDE:
                    if (name == "pageup") {
                        // Page up and down scroll one tray height with easing.
                        ScrollListSmooth(0.0f, -areaTray.height);
                    }
                    else if (name == "pagedown") {
                        ScrollListSmooth(0.0f, areaTray.height);
                    }
                    else if (name == "return") {
                        PlaySE(SoundTable2.SE.Cancel);
                        // Saves right away and marks it done, so OnDisable during the scene change
                        // does not save again.
                        Save();
                        execSave = true;
                        FadeManager.Instance.fadeColor = Color.white;
                        FadeManager.Instance.LoadScene("MainMenu", 0.5f);
                    }
                    else if (name == "tips") {
                        PlaySE(SoundTable2.SE.Decide);
                        DispHelp();
                    }
                    else if (name == "config") {
                        PlaySE(SoundTable2.SE.Decide);
                        DispConfig();
                    }
                    break;

                case ACTION.FOCUS:
                    PlaySE(SoundTable2.SE.Focus);
                    break;
            }
        }

        /// <summary>
        /// Moves a tray piece into the held state. emptyPiece takes the piece's tray parent and
        /// local position so the slot stays occupied, while the piece moves under this object at
        /// the cursor with priority 10000 and joins listPiece once. nMoveBeforeIndex keeps its tray
        /// index for a cancelled drop. Nothing happens if m is not in the tray.
        /// </summary>
        private void ListToMain(PieceModel m) {
            int no = listReserve.FindIndex(s => s == m);
            if (no >= 0) {
                emptyPiece.transform.SetParent(m.transform.parent);
                Vector3 p = m.transform.localPosition;
                emptyPiece.transform.localPosition = new Vector3(p.x, p.y, p.z);

                m.Place = PieceModel.PLACE.MAIN;
                m.transform.SetParent(gameObject.transform);
                Vector2 cp = InputCapture.GetCursorWorldPos();
                m.setPos(cp.x, cp.y);
                m.changePri(10000);
                int index = listPiece.FindIndex(s => s == m);
                if (index < 0) {
                    listPiece.Add(m);
                }
                MakeDragList(m, PieceModel.PLACE.LIST);
                listReserve[no] = emptyPiece;
                nMoveBeforeIndex = no;
                vDragStart = cp;
                dragMain = m;
            }
        }

        /// <summary>
        /// Removes every placeholder entry and returns the index of the first one removed, or -1.
        /// E.g. [A, empty, B] becomes [A, B] and returns 1. The index does not advance after a
        /// removal, so consecutive placeholders are all caught.
        /// </summary>
        private int RemoveEmptyFromReserve() {
            int res = -1;
            int i = 0;
            while (i < listReserve.Count) {
                if (listReserve[i].bEmpty) {
                    listReserve.RemoveAt(i);
                    if(res == -1) {
                        res = i;
                    }
                }
                else {
                    i++;
                }
            }
            return res;
        }

        /// <summary>
        /// The puzzle is solved only when all Width * Height pieces are on the board, none is held,
        /// the tray is empty, and every piece is unrotated and in its right position. Placeholders
        /// are purged first so they do not count as tray pieces.
        /// </summary>
        private bool CheckClear() {
            RemoveEmptyFromReserve();
            if (listPiece.Count != Width * Height) { return false; }
            if (dragMain != null) { return false; }
            if (listReserve.Count != 0) { return false; }

            foreach (PieceModel pm in listPiece) {
                if (pm.Rot != 0) { return false; }
                if(pm.IsRightPos() == false) { return false; }
            }
            return true;
        }

        /// <summary>
        /// Counts two left-button releases as a double click. The timer starts at the first press
        /// and runs only after the first release, so the second release must come within 0.5 s.
        /// Each release must stay within 4 units of that press on both axes. Returns true only on
        /// the frame of the second release.
        /// </summary>
        private bool CheckDoubleClick() {
            bool res = false;

            if (nDblClickCheckCounter == 1) {
                beforeClickTime += Time.deltaTime;
                if (beforeClickTime > 0.5f) {
                    nDblClickCheckCounter = 0;
                    beforeClickTime = 0;
                }
            }

            if (InputCapture.GetMouseButtonDown(0)) {
                if (nDblClickCheckCounter == 0) {
                    vDblClickCheckPos = InputCapture.GetCursorWorldPos();
                    beforeClickTime = 0.0f;
                }
            }

            if (InputCapture.GetMouseButtonUp(0)) {
                nDblClickCheckCounter++;
                Vector2 mp = InputCapture.GetCursorWorldPos();
                if (Mathf.Abs(vDblClickCheckPos.x - mp.x) >= 4.0f || Mathf.Abs(vDblClickCheckPos.y - mp.y) >= 4.0f) {
                    nDblClickCheckCounter = 0;
                    beforeClickTime = 0.0f;
                }
                if (nDblClickCheckCounter == 2) {
                    res = true;
                    nDblClickCheckCounter = 0;
                    beforeClickTime = 0;
                }
            }
            return res;
        }

        /// <summary>
        /// The cursor picks the outcome. On the board, the group snaps to the cell under the
        /// cursor. In the tray with a single piece held, it is inserted at the slot there. Anywhere
        /// else, pieces lifted from the board return to their backed-up positions and tray pieces
        /// go back to their old slot.
        /// </summary>
        private void DropPiece(){
            int bx, by;
            Vector2 m = InputCapture.GetCursorWorldPos();
            if (SearchBlockFromPos(out bx, out by, m.x, m.y)) {
                float px, py;
                GetPiecePos(out px, out py, bx, by);
                bool dock = false;
                foreach (PieceModel pm in dragPieceList) {
                    // Each piece keeps its pixel and cell offset from the grabbed piece, e.g. a
                    // right neighbour landing with the grabbed piece on cell (3,2) takes cell
                    // (4,2).
                    float cpx = px + pm.vDragOffset.x;
                    float cpy = py + pm.vDragOffset.y;
                    pm.setPos(cpx, cpy);
                    pm.nNowBlockX = bx + pm.nDragBlockX;
                    pm.nNowBlockY = by + pm.nDragBlockY;
                    if (pm.IsEnableCombine()) {
                        dock |= checkLink(pm);
                    }
                    // Each dropped piece gets a fresh, increasing stamp used as the sort
                    // tie-break.
                    pm.nClickCount = nClickCount;
                    pm.Place = PieceModel.PLACE.MAIN;
                    nClickCount++;
                }
                if (dock) {
                    PlaySE(SoundTable2.SE.Docking);
                    checkLinkCount();
                }
                else {
                    PlaySE(SoundTable2.SE.Drop);
                }
            }
            else if (areaTray.Contains(m) && dragPieceList.Count == 1) {
                stopMoveReserve();
                // The insert index is the slot under the cursor, or the end of the tray when no
                // slot matches.
                int ins = searchPieceFromPos(m);
                InsertList(ins, dragPieceList[0]);
                moveReserve(ins);
                removeMainPiece(dragPieceList[0]);
                dragPieceList[0].changePri(0);
                PlaySE(SoundTable2.SE.Drop);
            }
            else {
                foreach (PieceModel m2 in dragPieceList) {
                    if (m2.bBackup && m2.BeforePlace == PieceModel.PLACE.MAIN) {
                        m2.RestorePos();
                    }
                    else {
                        // InsertList returns true when it refilled the placeholder at that index;
                        // otherwise the tray slide starts one index later.
                        bool reused = InsertList(nMoveBeforeIndex, m2);
                        int no = nMoveBeforeIndex;
                        if (reused == false) {
                            no++;
                        }
                        moveReserve(no);
                    }
                }
                PlaySE(SoundTable2.SE.Drop);
            }
        }

        /// <summary>
        /// Every held piece follows the cursor, offset by its distance from the grabbed piece.
        /// </summary>
        private void DragPiece() {
            Vector2 m = InputCapture.GetCursorWorldPos();
            foreach(PieceModel pm in dragPieceList) {
                pm.setPos(m.x + pm.vDragOffset.x, m.y + pm.vDragOffset.y);
            }
        }

        /// <summary>
        /// Shifts the tray base by the delta and clamps it to the scroll limits; the vertical clamp
        /// checks vlistLimitMin first and then vlistLimitMax.
        /// </summary>
        private void ScrollList(float delta_x, float delta_y) {
            if (delta_x != 0.0f || delta_y != 0.0f) {
                Vector3 p = goListBase.transform.position;
                p.x += delta_x;
                p.y += delta_y;
                if (scrollDir == SCROLLDIR.U) {
                    if (p.x > vlistLimitMin) {
                        p.y = vlistLimitMin;
                    }
                    if (p.x < vlistLimitMax) {
                        p.y = vlistLimitMax;
                    }
                }
                else {
                    if (p.y < vlistLimitMin) {
                        p.y = vlistLimitMin;
                    }
                    if (p.y > vlistLimitMax) {
                        p.y = vlistLimitMax;
                    }
                }
                goListBase.transform.position = p;
                SetScrollBarSize();
            }
        }

        /// <summary>
        /// Computes the same clamped target as ScrollList, but eases goListBase there over 0.2 s
        /// instead of jumping.
        /// </summary>
        private void ScrollListSmooth(float delta_x, float delta_y) {
            if (delta_x != 0.0f || delta_y != 0.0f) {
                Vector3 p = goListBase.transform.position;
                p.x += delta_x;
                p.y += delta_y;
                if (scrollDir == SCROLLDIR.U) {
                    if (p.x > vlistLimitMin) {
                        p.y = vlistLimitMin;
                    }
                    if (p.x < vlistLimitMax) {
                        p.y = vlistLimitMax;
                    }
                }
                else {
                    if (p.y < vlistLimitMin) {
                        p.y = vlistLimitMin;
                    }
                    if (p.y > vlistLimitMax) {
                        p.y = vlistLimitMax;
                    }
                }
                SetScrollBarSize();
                moveScrollBar.Move(goListBase.transform, p, 0.2f, MoveTransform.EASING.OUT);
            }
        }

        /// <summary>
        /// Absolute position from the scroll bar. The value is the distance from vlistLimitMin, the
        /// same measure SetScrollBarPosition reports, so bar and tray stay in step.
        /// </summary>
        private void ScrollList(float p) {
            Vector3 v = goListBase.transform.position;
            if (scrollDir == SCROLLDIR.U) {
                v.x = p + vlistLimitMin;
            }
            else {
                v.y = p + vlistLimitMin;
            }
            SetScrollBarSize();
            goListBase.transform.position = v;
        }

        /// <summary>
        /// Records the clear for this piece-count index. Rotation and fixed clears are flagged
        /// separately, and a fixed clear is reported as new only if neither flag was set. It also
        /// drops the playing entry, deletes the save, sets achievements, disables input and starts
        /// the completion animation; execSave stops OnDisable from writing a new save.
        /// </summary>
        private void ClearPuzzle() {
            Debug.Log("Puzzle Clear!!");

            Database<PuzzleSaveInfo> db = GameManager.Instance.puzzleSaveInfoDB;
            PuzzleSaveInfo realInfo = db.GetInfo(GameManager.Instance.puzzleMainInfo.databaseId);
            if (realInfo != null) {
                if (rotPiece) {
                    if (realInfo.clear_rot[GameManager.Instance.puzzleMainInfo.idxPieceCount] == false) {
                        GameManager.Instance.clearInfo.clear_new = true;
                        GameManager.Instance.clearInfo.rotate = true;
                        GameManager.Instance.clearInfo.index = GameManager.Instance.puzzleMainInfo.idxPieceCount;
                    }
                    realInfo.clear_rot[GameManager.Instance.puzzleMainInfo.idxPieceCount] = true;
                    realInfo.play = false;
                }
                else {
                    if (realInfo.clear_rot[GameManager.Instance.puzzleMainInfo.idxPieceCount] == false &&
                        realInfo.clear_fix[GameManager.Instance.puzzleMainInfo.idxPieceCount] == false) {
                        GameManager.Instance.clearInfo.clear_new = true;
                        GameManager.Instance.clearInfo.rotate = false;
                        GameManager.Instance.clearInfo.index = GameManager.Instance.puzzleMainInfo.idxPieceCount;
                    }
                    realInfo.clear_fix[GameManager.Instance.puzzleMainInfo.idxPieceCount] = true;
                    realInfo.play = false;
                }

                if (realInfo.play == false) {
                    GameManager.Instance.ErasePlaying(GameManager.Instance.puzzleMainInfo.databaseId);
                    GameManager.Instance.ExportPlayingTree();
                }

                db.AddInfo(GameManager.Instance.puzzleMainInfo.databaseId, "info", realInfo);
            }
            db.FlushList();

            DeleteSave();
            RegistAchievement();

            bComplete = true;
            imageLayoutBtn.EnableInput(false);
            imageLayout.EnableInput(false);

            if (objComplete != null) {
                Complete comp = objComplete.GetComponent<Complete>();
                if (comp != null) {
                    comp.Play(Tex);
                }
            }
            execSave = true;
        }

        /// <summary>
        /// Sets this puzzle's achievement, then the combined one once every listed achievement
        /// reports set; the check stops at the first one not set.
        /// </summary>
        private void RegistAchievement() {
            SteamLib.SetAchievement(GameManager.Instance.puzzleMainInfo.idAchievement);

            List<string> allList = GameManager.Instance.puzzleMainInfo.AchievementAllCondition;
            if (allList != null && allList.Count > 0) {
                bool conditionAll = true;
                foreach (string ach in allList) {
                    if (SteamLib.GetAchievementState(ach) == false) {
                        Debug.Log("Check All Clear : no cleared " + ach);
                        conditionAll = false;
                        break;
                    }
                }
                if (conditionAll) {
                    SteamLib.SetAchievement(GameManager.Instance.puzzleMainInfo.idAchievementAll);
                }
            }
        }

        /// <summary>
        /// Raycasts from the cursor and returns the piece on the first collider hit, or null. A
        /// board piece counts only when the cursor is outside the whole tray region, so pieces
        /// lying under the tray cannot be grabbed through it.
        /// </summary>
        private PieceModel GetMouseHitPiece() {
            PieceModel res = null;
            RaycastHit hit;
            Vector2 mp = InputCapture.GetCursorPos();
            Ray r = Camera.main.ScreenPointToRay(mp);
            if (Physics.Raycast(r, out hit)) {
                res = hit.collider.gameObject.GetComponent<PieceModel>();
                if (res != null) {
                    if (res.Place == PieceModel.PLACE.MAIN) {
                        if (trayAllArea.Contains(InputCapture.GetCursorWorldPos())) {
                            res = null;
                        }
                    }
                }
            }
            return res;
        }

        /// <summary>
        /// For cell (x,y) of a dx by dy grid: r is the texture rectangle with a half-cell margin
        /// around the cell (clamped at 0), 2w wide inside and 1.5w on border cells. anc is the cell
        /// centre within r. mr is the mask rectangle, where every cell owns a 2w by 2h slot and
        /// border cells drop the outer half-cell.
        /// </summary>
        private static void getSpritePos(out Rect r, out Vector2 anc, int x, int y, float width, float height, int dx, int dy, out Rect mr) {
            float ws = width / 2.0f;
            float hs = height / 2.0f;
            float sx = width + ws * 2;
            float sy = height + hs * 2;

            if (x == 0 || x == dx - 1) {
                sx = width + ws;
            }
            if (y == 0 || y == dy - 1) {
                sy = height + hs;
            }
            float ax = 0.5f;
            float ay = 0.5f;
            // Border cells have a margin on one side only, so the centre sits at a third or two
            // thirds. With width 100, x 0 gives r.x 0 (-50 clamped), width 150 and centre 50/150;
            // the last column gives centre 100/150.
            if (x == 0) {
                ax = 1.0f / 3.0f;
            }
            if (y == 0) {
                ay = 1.0f / 3.0f;
            }
            if (x == dx - 1) {
                ax = 2.0f / 3.0f;
            }
            if (y == dy - 1) {
                ay = 2.0f / 3.0f;
            }
            float px, py;
            px = x * width - ws;
            py = y * height - hs;
            if (px < 0) {
                px = 0;
            }
            if (py < 0) {
                py = 0;
            }

            r = new Rect();
            r.Set(px, py, sx, sy);
            anc = new Vector2();
            anc.Set(ax, ay);

            sx = width + ws * 2;
            sy = height + hs * 2;
            // Mask slots are laid out 2w by 2h per cell, e.g. width 100 gives x 0 at mr.x 50 with
            // width 150, and x 1 at mr.x 200 with width 200.
            px = x * sx;
            py = y * sy;

            if (x == 0 || x == dx - 1) {
                sx = width + ws;
            }
            if (y == 0 || y == dy - 1) {
                sy = height + hs;
            }
            if (x == 0) {
                px += ws;
            }
            if (y == 0) {
                py = hs;
            }
            mr = new Rect();
            mr.Set(px, py, sx, sy);
        }

        /// <summary>
        /// Current scroll displacement of the tray base from the first column's base position.
        /// </summary>
        private Vector2 GetListBaseOffset() {
            Vector2 vec;
            vec = (Vector2)goListBase.transform.position - listReserveBasePosition[0];
            return vec;
        }

        /// <summary>
        /// Returns false outside mainArea; otherwise gives the cell under the point relative to
        /// fLeft and fTop. Points left of or below the board give negative cells, e.g. x -10 with
        /// 100-unit cells gives -1. Cells may fall outside the grid if mainArea is larger than the
        /// board.
        /// </summary>
        private bool SearchBlockFromPos(out int bx, out int by, float x, float y) {
            bx = by = 0;
            if (mainArea.Contains(new Vector2(x, y)) == false) { return false; }

            x -= fLeft;
            y -= fTop;

            int bbx;
            if (x < 0.0f) {
                bbx = (int)((-x + vBlockSize.x) / vBlockSize.x);
                bbx = -bbx;
            }
            else {
                bbx = (int)(x / vBlockSize.x);
            }

            int bby;
            if (y < 0.0f) {
                bby = (int)((-y + vBlockSize.y) / vBlockSize.y);
                bby = -bby;
            }
            else {
                bby = (int)(y / vBlockSize.y);
            }
            bx = bbx; by = bby;

            return true;
        }

        /// <summary>
        /// Shuffles by 10000 random pair swaps (a pair may be the same index); trays with zero or
        /// one piece are left as they are.
        /// </summary>
        private void randomList() {
            if (listReserve.Count <= 1) { return; }
            for (int i = 0; i < 10000; i++) {
                int a, b;
                a = UnityEngine.Random.Range(0, listReserve.Count);
                b = UnityEngine.Random.Range(0, listReserve.Count);
                PieceModel tmp = listReserve[a];
                listReserve[a] = listReserve[b];
                listReserve[b] = tmp;
            }
        }

        /// <summary>
        /// Lays out every visible tray piece by slot number. Slot n goes to column n % columns and
        /// row n / columns, e.g. with 3 columns slot 7 is column 1, row 2, at base[1] + 2 *
        /// step[1]. Hidden pieces are deactivated but keep their list index. The tray base is reset
        /// to its start at z 400, which also resets scrolling.
        /// </summary>
        private void setList() {
            int slotNo = 0;

            goListBase.transform.localPosition = new Vector3(listReserveBasePosition[0].x, listReserveBasePosition[0].y, 400);
            foreach (PieceModel m in listReserve) {
                m.transform.SetParent(goListBase.transform);
                if (m.disp) {
                    m.gameObject.SetActive(true);
                    int YY = slotNo / listReserveWidthCount;
                    int XX = slotNo % listReserveWidthCount;
                    float px = listReserveBasePosition[XX].x + listReserveNextLineOffset[XX].x * YY - goListBase.transform.localPosition.x;
                    float py = listReserveBasePosition[XX].y + listReserveNextLineOffset[XX].y * YY - goListBase.transform.localPosition.y;
                    m.setPos(px, py);
                    slotNo++;
                }
                else {
                    m.gameObject.SetActive(false);
                }
            }
            CalcListLimit();
        }

        /// <summary>
        /// The page length is the scroll range plus any overshoot of the base past vlistLimitMax;
        /// the visible length is the tray height.
        /// </summary>
        private void SetScrollBarSize() {
            float overScroll = 0;
            if (goListBase.transform.localPosition.y > vlistLimitMax) {
                overScroll = goListBase.transform.localPosition.y - vlistLimitMax;
            }
            scrollBar.SetPage((vlistLimitMax - vlistLimitMin) + overScroll, areaTray.height);
        }

        private void SetScrollBarPosition() {
            Vector3 v = goListBase.transform.position;
            float p = v.y - vlistLimitMin;
            scrollBar.SetPosition(p);
        }

        public void OnScroll(GameObject obj, float pos) {
            ScrollList(pos);
        }

        /// <summary>
        /// Returns the index of the first visible tray piece whose slot rectangle, centred on that
        /// piece, contains p; otherwise listReserve.Count, meaning append.
        /// </summary>
        private int searchPieceFromPos(Vector2 p) {
            Rect r = new Rect(rectListPiece);
            Vector2 offset = new Vector2(rectListPiece.width / 2.0f, rectListPiece.height / 2.0f);
            int emptyCount = 0;
            for (int i=0; i<listReserve.Count; i++) {
                if (listReserve[i] != null) {
                    if (listReserve[i].disp) {
                        r.position = listReserve[i].transform.position - (Vector3)offset;
                        if (r.Contains(p)) {
                            return i;
                        }
                    }
                    if (listReserve[i].bEmpty) {
                        emptyCount++;
                    }
                }
            }
            return listReserve.Count;
        }

        /// <summary>
        /// Slot number for a list index, i.e. the number of visible entries before it, e.g. [A
        /// visible, B hidden, C visible] with idx 2 gives 1.
        /// </summary>
        private int getReserveListPos(int idx) {
            int res = 0;
            for (int i=0 ; i<listReserve.Count ; i++) {
                if (listReserve[i] != null) {
                    if (listReserve[i].disp == true) {
                        if (i >= idx) {
                            break;
                        }
                        res++;
                    }
                }
            }
            return res;
        }

        /// <summary>
        /// Animates visible, non-placeholder tray pieces from index start onward to their slots on
        /// a grid of slot-sized cells relative to the tray base. Rows go downward, and slots
        /// continue from the number of visible entries before start.
        /// </summary>
        private void moveReserve(int start) {
            int cnt = getReserveListPos(start);
            Vector2 listPieceSize;
            if (imageLayout != null) {
                listPieceSize = (Vector2)imageLayout.GetLocatorMapSize("traypiece");
            }
            else {
                listPieceSize = new Vector2(40,40);
            }

            for (int k = start; k < listReserve.Count; k++) {
                PieceModel m = listReserve[k];
                if (m != null) {
                    if (m.disp == true && m.bEmpty == false) {
                        int XX = cnt % listReserveWidthCount;
                        int YY = cnt / listReserveWidthCount;
                        float px = listPieceSize.x * XX;
                        float py = -listPieceSize.y * YY;

                        m.movePos(px, py, 0.13333334f);
                        cnt++;
                    }
                }
            }
        }

        private void stopMoveReserve() {
            foreach (PieceModel m in listReserve) {
                if (m != null) {
                    if (m.disp == true) {
                        m.stopMove();
                    }
                }
            }
        }

        private void removeMainPiece(PieceModel m) {
            int find = listPiece.FindIndex(s => s == m);
            if (find != -1) {
                listPiece.RemoveAt(find);
            }
        }

        /// <summary>
        /// Vertical mode: min is the first slot's y, and there is no scrolling for 12 or fewer
        /// visible pieces. Otherwise rows are rounded as (count + columns / 2) / columns and max =
        /// -(rows * step + step / 2). E.g. 25 pieces in 4 columns with step -90 gives 6 rows and
        /// max 585.
        /// </summary>
        private void CalcListLimit() {
            if (scrollDir == SCROLLDIR.U) {
                vlistLimitMin = areaTray.x;
                int allpiece = 0;
                foreach (PieceModel p in listReserve) {
                    if (p.disp) {
                        allpiece++;
                    }
                }
                // Horizontal mode allows no scrolling below 16 visible pieces.
                if (allpiece < 16) {
                    vlistLimitMax = areaTray.x;
                }
                else {
                    float xdif = listReserveNextLineOffset[0].x;
                    vlistLimitMax = -((allpiece - listReserveLineCount) * xdif);
                }
            }
            else {
                vlistLimitMin = listReserveBasePosition[0].y;
                int allpiece = 0;
                foreach (PieceModel p in listReserve) {
                    if (p.disp) {
                        allpiece++;
                    }
                }
                if (allpiece <= 12) {
                    vlistLimitMax = vlistLimitMin;
                }
                else {
                    float ydif = listReserveNextLineOffset[0].y;
                    allpiece += listReserveWidthCount / 2; 
                    allpiece /= listReserveWidthCount;
                    vlistLimitMax = -(allpiece * ydif + (ydif / 2.0f));
                }
            }
        }

        /// <summary>
        /// Starts a new held group from m: m's offsets become zero, then m and every piece linked
        /// to it, directly or through others, join dragPieceList.
        /// </summary>
        private void MakeDragList(PieceModel m, PieceModel.PLACE place) {
            dragPieceList.Clear();
            m.vDragOffset.Set(0.0f, 0.0f);
            m.nDragBlockX = 0;
            m.nDragBlockY = 0;
            _MakeDragList(m, m.transform.localPosition, m, place);
        }

        /// <summary>
        /// Depth-first over Link. tmpMark keeps a piece from being added twice when links form
        /// loops, and it stays set until clearDragList. Each piece backs up its position, remembers
        /// where it came from, and stores its pixel and cell offset from the grabbed piece.
        /// </summary>
        private void _MakeDragList(PieceModel m, Vector3 bp, PieceModel bm, PieceModel.PLACE place) {
            dragPieceList.Add(m);
            m.BackupPos();
            m.BeforePlace = place;
            m.tmpMark = true;
            m.Place = PieceModel.PLACE.DRAG;
            m.vDragOffset = new Vector2(m.transform.localPosition.x - bp.x, m.transform.localPosition.y - bp.y);
            m.nDragBlockX = m.nNowBlockX - bm.nNowBlockX;
            m.nDragBlockY = m.nNowBlockY - bm.nNowBlockY;
            for (int i=0 ; i<4 ; i++) {
                if (m.Link[i] != null) {
                    if (m.Link[i].tmpMark != true) {
                        _MakeDragList(m.Link[i], bp, bm, place);
                    }
                }
            }
        }

        /// <summary>
        /// Clears the marks set by _MakeDragList; without this a later pickup would skip the marked
        /// pieces.
        /// </summary>
        private void clearDragList() {
            foreach (PieceModel m in dragPieceList) {
                m.tmpMark = false;
            }
            dragPieceList.Clear();
        }

        /// <summary>
        /// Clears marks left on board pieces by _checkLinkCount.
        /// </summary>
        private void clearMark() {
            foreach (PieceModel m in listPiece) {
                m.tmpMark = false;
            }
        }

        private void SetPieceAround() {
        }

        /// <summary>
        /// Tries to dock every piece in the list that can combine; true if any new link formed.
        /// </summary>
        private bool checkLink(List<PieceModel> list) {
            bool res = false;
            foreach (PieceModel m in list) {
                if (m.IsEnableCombine()) {
                    res |= checkLink(m);
                }
            }
            return res;
        }

        /// <summary>
        /// Looks up the piece's solved-grid neighbours, ignoring those still in the tray. A
        /// neighbour links only if it has the same rotation and sits in the cell that side points
        /// to after rotating by m.Rot, e.g. with Rot 1 at (3,3) the up neighbour must be at (4,3).
        /// </summary>
        private bool checkLink(PieceModel m) {
            PieceModel up, down, left, right;
            bool res;

            m.GetAroundPiece(out up, out down, out left, out right);

            if (up != null) {
                if(up.Place == PieceModel.PLACE.LIST) {
                    up = null;
                }
            }
            if (down != null) {
                if (down.Place == PieceModel.PLACE.LIST) {
                    down = null;
                }
            }
            if (left != null) {
                if (left.Place == PieceModel.PLACE.LIST) {
                    left = null;
                }
            }
            if (right != null) {
                if (right.Place == PieceModel.PLACE.LIST) {
                    right = null;
                }
            }

            res = false;

            int px, py;
            px = m.nNowBlockX;
            py = m.nNowBlockY;

            int x, y;
            if (up != null) {
                if (up.Rot == m.Rot) {
                    GetPieceDirDif(m.Rot, 0, out x, out y);
                    if (up.nNowBlockX == px + x && up.nNowBlockY == py + y) {
                        res |= m.LinkPiece(up);
                    }
                }
            }
            if (down != null) {
                if (down.Rot == m.Rot) {
                    GetPieceDirDif(m.Rot, 1, out x, out y);
                    if (down.nNowBlockX == px + x && down.nNowBlockY == py + y) {
                        res |= m.LinkPiece(down);
                    }
                }
            }

            if (left != null) {
                if (left.Rot == m.Rot) {
                    GetPieceDirDif(m.Rot, 2, out x, out y);
                    if (left.nNowBlockY == py + y && left.nNowBlockX == px + x) {
                        res |= m.LinkPiece(left);
                    }
                }
            }

            if (right != null) {
                if (right.Rot == m.Rot) {
                    GetPieceDirDif(m.Rot, 3, out x, out y);
                    if (right.nNowBlockY == py + y && right.nNowBlockX == px + x) {
                        res |= m.LinkPiece(right);
                    }
                }
            }
            return res;
        }

        /// <summary>
        /// Offset of side dir (0 up, 1 down, 2 left, 3 right), turned a quarter clockwise rot
        /// times: up goes (0,1), (1,0), (0,-1), (-1,0), and Rot 4 returns to (0,1).
        /// </summary>
        private void GetPieceDirDif(int rot, int dir, out int x, out int y) {
            switch (dir) {
                case 0: x=0; y=1; break;
                case 1: x=0; y=-1; break;
                case 2: x=-1; y=0; break;
                case 3: x=1; y=0; break;
                default: x=0; y=0; break;
            }

            for (int i=0; i<rot ; i++) {
                if (x == 0 && y == 1) {
                    x = 1; y = 0;
                }
                else if (x == 0 && y == -1) {
                    x = -1; y = 0;
                } else if(x == -1 && y == 0) {
                    x = 0; y = 1;
                }
                else if(x == 1 && y == 0) {
                    x = 0; y = -1;
                }
            }
        }

        /// <summary>
        /// Stores each board piece's group size: 0 for a lone piece, n for a group of n, because
        /// the walk reaches back to the starting piece. Marks are cleared after each piece.
        /// </summary>
        private void checkLinkCount() {
            foreach (PieceModel m in listPiece) {
                m.currentLinkCount = _checkLinkCount(m);
                clearMark();
            }
        }

        /// <summary>
        /// Number of board pieces with at least one link; Save stores it as the arrangement
        /// progress.
        /// </summary>
        private int getLinkedPieceCount() {
            int res = 0;
            foreach(PieceModel m in listPiece) {
                for(int i=0 ; i<4 ; i++) {
                    if(m.Link[i] != null) {
                        res++;
                        break;
                    }
                }
            }
            return res;
        }

        /// <summary>
        /// Counts unmarked linked pieces recursively, marking each as it goes; the caller has to
        /// clear the marks afterwards.
        /// </summary>
        private int _checkLinkCount(PieceModel mm) {
            int res = 0;
            for (int i = 0; i < 4; i++) {
                if (mm.Link[i] != null) {
                    if (mm.Link[i].tmpMark != true) {
                        mm.Link[i].tmpMark = true;
                        res++;
                        res += _checkLinkCount(mm.Link[i]);
                    }
                }
            }
            return res;
        }

        /// <summary>
        /// Cell centre, e.g. 100-unit cells with fLeft 392 put cell x 2 at 2 * 100 + 50 + 392 =
        /// 642.
        /// </summary>
        private void GetPiecePos(out float px, out float py, int x, int y) {
            px = x*vBlockSize.x + vBlockExSize.x + fLeft;
            py = y*vBlockSize.y + vBlockExSize.y + fTop;
        }


        /// <summary>
        /// Orders pieces by larger group first, then by lower click stamp.
        /// </summary>
        public class PieceSortComparer : IComparer<PieceModel> {
            public PieceSortComparer() {
            }
            public int Compare(PieceModel m1, PieceModel m2) {
                if (m1.currentLinkCount < m2.currentLinkCount) { return 1; }
                if (m1.currentLinkCount > m2.currentLinkCount) { return -1; }
                return m1.nClickCount - m2.nClickCount;
            }
        }

        /// <summary>
        /// Priority increases along the sorted order, starting from 1.
        /// </summary>
        private void sortPiece() {
            PieceSortComparer comp = new PieceSortComparer();
            listPiece.Sort(comp);

            int i = 1;
            foreach (PieceModel m in listPiece) {
                m.changePri(i);
                i++;
            }
        }

        /// <summary>
        /// With the filter on, only border pieces stay visible; off, all are shown. Positions are
        /// not recomputed here.
        /// </summary>
        private void ChangeFilter(bool edge) {
            if (edge) {
                foreach (PieceModel m in listReserve) {
                    m.disp = isEdge(m);
                }
            }
            else {
                foreach (PieceModel m in listReserve) {
                    m.disp = true;
                }
            }
            bEdgeFilter = edge;
        }

        /// <summary>
        /// A placeholder counts as an edge so it stays visible and keeps its slot while the filter
        /// is on.
        /// </summary>
        private bool isEdge(PieceModel mm) {
            bool res = false;
            if (mm.bEmpty) {
                res = true;
            }
            else if (mm.nBlockPosX == 0 || mm.nBlockPosX == Width - 1) {
                res = true;
            }
            else if (mm.nBlockPosY == 0 || mm.nBlockPosY == Height - 1) {
                res = true;
            }
            return res;
        }

        /// <summary>
        /// Puts m at tray index idx and returns true if it refilled a placeholder there. Otherwise
        /// it inserts, one index further along when a placeholder lies before idx. The piece is
        /// placed at once at its slot relative to the tray base, loses its board cell (-1,-1) and
        /// gets its visibility from the filter.
        /// </summary>
        private bool InsertList(int idx, PieceModel m) {
            int cnt = getReserveListPos(idx);
            bool cancel = false;
            if (idx < listReserve.Count) {
                if (listReserve[idx].bEmpty) {
                    listReserve[idx] = m;
                    cancel = true;
                }
            }
            
            if (cancel == false) {
                int emptyIdx = FindEmptyIndex();
                int offs = 0;

                if (emptyIdx < idx) {
                    offs = 1;
                }
                listReserve.Insert(idx + offs, m);
            }

            m.transform.SetParent(goListBase.transform);


            int XX = cnt % listReserveWidthCount;
            int YY = cnt / listReserveWidthCount;
            float px, py;
            if (scrollDir == SCROLLDIR.U) {
                px = listReserveNextLineOffset[XX].x * YY;
                py = listReserveBasePosition[XX].y - listReserveBasePosition[0].y;
            }
            else {
                px = listReserveBasePosition[XX].x - listReserveBasePosition[0].x;
                py = listReserveNextLineOffset[XX].y * YY;
            }

            m.setPos(px, py);

            m.Place = PieceModel.PLACE.LIST;
            m.nNowBlockX = -1;
            m.nNowBlockY = -1;
            if (bEdgeFilter) {
                m.disp = isEdge(m);
            }
            else {
                m.disp = true;
            }
            m.gameObject.SetActive(m.disp);
            return cancel;
        }

        /// <summary>
        /// Index of the first placeholder, or Count when there is none.
        /// </summary>
        private int FindEmptyIndex() {
            for (int i=0; i<listReserve.Count; i++) {
                if (listReserve[i].bEmpty) { return i; }
            }
            return listReserve.Count;
        }

        /// <summary>
        /// Turns the held group a quarter turn about m's cell, so offset (ox,oy) becomes (oy,-ox),
        /// e.g. a piece one cell above m moves one cell to its right, matching GetPieceDirDif. Each
        /// piece gets its new cell and that cell's centre, and m's position is passed as the pivot.
        /// </summary>
        private void rotatePiece(PieceModel m) {
            Vector2 rot = m.transform.localPosition;
            if (dragPieceList.Count > 0) {
                foreach (PieceModel pm in dragPieceList) {
                    int ox = pm.nNowBlockX - m.nNowBlockX;
                    int oy = pm.nNowBlockY - m.nNowBlockY;
                    int bx = oy + m.nNowBlockX;
                    int by = -ox + m.nNowBlockY;
                    float px, py;
                    GetPiecePos(out px, out py, bx, by);
                    pm.Rotate(rot, bx, by, new Vector2(px, py));
                }
            }
            else {
                int bx = m.nNowBlockX;
                int by = m.nNowBlockY;
                float px, py;
                GetPiecePos(out px, out py, bx, by);
                m.Rotate(rot, bx, by, new Vector2(px, py));
            }
        }

        /// <summary>
        /// Tray pieces only turn themselves; they have no cell to move to.
        /// </summary>
        private void rotateListPiece(PieceModel m) {
            m.Rotate();
        }

        private string GetSavePath() {
            GameManager.PuzzleMainInfo pmi = GameManager.Instance.puzzleMainInfo;
            return GameManager.Instance.GetPuzzleMainSavePath(pmi.assetId, pmi.puzzleId);
        }

        /// <summary>
        /// Serialises board, tray, play info and click stamp, encrypts and writes them; a failed
        /// write is logged, not thrown. The database record is then updated with the linked-piece
        /// count either way.
        /// </summary>
        private void Save() {
            string str;
            str = SaveLoad.Save(listPiece, listReserve, playInfo, nClickCount);
            if (str != null) {
                string sec = Crypt.Encrypt(str);
                try {
                    System.IO.File.WriteAllText(GetSavePath(), sec);
                }
                catch (System.Exception e) {
                    Debug.LogError(e.Message);
                }
            }

            Database<PuzzleSaveInfo> db;
            db = GameManager.Instance.puzzleSaveInfoDB;
            PuzzleSaveInfo realInfo = db.GetInfo(GameManager.Instance.puzzleMainInfo.databaseId);
            if (realInfo == null) {
                realInfo = new PuzzleSaveInfo();
                realInfo.Reset();
            }
            realInfo.arrangement = getLinkedPieceCount();

            db.AddInfo(GameManager.Instance.puzzleMainInfo.databaseId, "info", realInfo);
            db.FlushList();

        }

        /// <summary>
        /// Reads, decrypts and parses the save, filling playInfo as a side effect. Any exception,
        /// such as a missing file, is logged and gives null, so Start begins a fresh puzzle.
        /// </summary>
        private SaveData PreLoad() {
            SaveData data;
            try {
                string sec = System.IO.File.ReadAllText(GetSavePath());
                if (sec == null) { return null; }

                string str = Crypt.Decrypt(sec);
                data = SaveLoad.Load(str, ref playInfo);

            }
            catch (System.Exception e) {
                Debug.LogError(e.Message);
                return null;
            }
            return data;
        }

        /// <summary>
        /// Applies preloaded data to the piece lists and click stamp; false on any failure, so
        /// Start shuffles the tray instead.
        /// </summary>
        private bool Load(SaveData data) {
            try {
                string sec = System.IO.File.ReadAllText(GetSavePath());
                if (sec == null) { return false; }

                string str = Crypt.Decrypt(sec);

                if (SaveLoad.Load(data, ref listPiece, ref listReserve, out nClickCount) == false) { return false; }
            }
            catch (System.Exception e) {
                Debug.LogError(e.Message);
                return false;
            }
            return true;
        }

        private void DeleteSave() {
            string path = GetSavePath();
            try {
                System.IO.File.Delete(path);
            }
            catch (System.Exception e) {
                Debug.LogError(e.Message);
            }
        }

        /// <summary>
        /// The frame sprite sits behind the board at z 800, 4 units larger than it in each
        /// direction.
        /// </summary>
        private void MakeMainFrame() {
            GameObject prefab = Resources.Load("Prefab/MainFrame") as GameObject;
            if (prefab != null) {
                GameObject obj = GameObject.Instantiate(prefab);
                obj.name = "MainFrame";
                obj.transform.SetParent(gameObject.transform);
                Vector3 pos = obj.transform.localPosition;
                pos.z = 800;
                obj.transform.localPosition = pos;
                SpriteRenderer sr = obj.GetComponent<SpriteRenderer>();
                if (sr != null) {
                    sr.size = new Vector2(pzSetting.current.frameW + 4, pzSetting.current.frameH + 4);
                    sr.sortingLayerName = "PZ_frame";
                }
            }
        }

        /// <summary>
        /// Releases every skin button except the active index; ResetTrayButton does the same for
        /// tray buttons.
        /// </summary>
        private void ResetSkinButton(int active) {
            if (imageLayoutBtn != null) {
                for (int i=0 ; i<skinNameArray.Length ; i++) {
                    if (i != active) {
                        ObjPushBox objBtn = imageLayoutBtn.FindObject(skinNameArray[i]) as ObjPushBox;
                        if (objBtn != null) {
                            objBtn.SetPush(false);
                        }
                    }
                }

            }
        }

        private void ResetTrayButton(int active) {
            if (imageLayoutBtn != null) {
                for (int i = 0; i < trayNameArray.Length; i++) {
                    if (i != active) {
                        ObjPushBox objBtn = imageLayoutBtn.FindObject(trayNameArray[i]) as ObjPushBox;
                        if (objBtn != null) {
                            objBtn.SetPush(false);
                        }
                    }
                }

            }
        }

        /// <summary>
        /// Replaces the mat and tray layout for the current skinID and trayID, and re-pushes the
        /// preview and edge toggles because the new layout starts unpressed.
        /// </summary>
        private void LoadSkin() {
            if (imageLayout != null) {
                imageLayout.Dispose();
                imageLayout = null;
            }

            if (goImageLayout != null) {
                GameObject.Destroy(goImageLayout);
                goImageLayout = null;
            }

            if (goImageLayoutMat != null) {
                GameObject.Destroy(goImageLayoutMat);
                goImageLayoutMat = null;
            }

            GameObject objMat = new GameObject("mat");
            objMat.transform.localPosition = new Vector3(0, 0, 900);
            SpriteRenderer srMat = objMat.AddComponent<SpriteRenderer>();
            srMat.sprite = Resources.Load<Sprite>("Images/basesp" + skinID);
            srMat.sortingLayerName = "PZ_mat";
            goImageLayoutMat = objMat;

            GameObject goImageLayoutW = ImageLayout.Load("Images/puzzlebase" + trayID, 1, null, 600, false);
            if (goImageLayoutW != null) {
                ImageLayout il = goImageLayoutW.GetComponent<ImageLayout>();
                if (il != null) {
                    Vector2 size = il.GetCanvasSize();
                    il.RegistActionFunc(OnAction);
                    il.Realize(false, size, null, true, 10);
                    il.SetSortingLayerName("PZ_tray");
                    il.SetInputMode(INPUTMODE.MOUSE);

                    foreach (string name in trayNameArray) {
                        ObjPushBox objBtn = il.FindObject(name) as ObjPushBox;
                        if (objBtn != null) {
                            objBtn.SetSwitchMode(false);
                        }
                    }

                    ObjPushBox objBtnSkin = il.FindObject(trayNameArray[trayID - 1]) as ObjPushBox;
                    if (objBtnSkin != null) {
                        objBtnSkin.SetPush(true);
                    }

                    ObjMask objMask;
                    objMask = il.FindObject("mask") as ObjMask;
                    if (objMask != null) {
                        // Briefly sets the mat's sorting layer to "PZ_drag" to read that layer's
                        // ID, then restores the original layer.
                        SpriteRenderer sr = goImageLayoutMat.GetComponent<SpriteRenderer>();
                        int idx = sr.sortingLayerID;
                        sr.sortingLayerName = "PZ_drag";
                        int idx2 = sr.sortingLayerID;
                        sr.sortingLayerID = idx;
                        objMask.SortingLayerArea(0, idx2);  //range : PZ_UI - PZ_drag
                    }
                }
                imageLayout = il;
                if (bPreview) {
                    ObjPushBox objBtn = imageLayout.FindObject("preview") as ObjPushBox;
                    if (objBtn != null) {
                        objBtn.SetPush(true);
                    }
                }
                if (bEdgeFilter) {
                    ObjPushBox objBtn = imageLayout.FindObject("edge") as ObjPushBox;
                    if (objBtn != null) {
                        objBtn.SetPush(true);
                    }
                }
            }
            goImageLayout = goImageLayoutW;

            if (scrollBar != null) {
                scrollBar.ChangeSprite("Images/scroll" + trayID);
            }
        }

        /// <summary>
        /// Camera sized to the tray layout canvas, sorting transparent objects along negative z.
        /// </summary>
        private void MakeMainCamera() {
            if (imageLayout != null) {
                Vector2 size = imageLayout.GetCanvasSize();
                int width = (int)size.x;
                int height = (int)size.y;

                GameObject go = ILCamera.Create(width, height);
                Camera cam = go.GetComponent<Camera>();
                cam.transparencySortMode = TransparencySortMode.CustomAxis;
                cam.transparencySortAxis = new Vector3(0, 0, -1);
            }
        }

        /// <summary>
        /// Dims the background, attaches it as the help mask and disables both layouts' input until
        /// HideHelp.
        /// </summary>
        private void DispHelp() {
            if (objHelp != null) {
                string[] name_array = new string[] { "mainmenu_help20", "mainmenu_help21", "mainmenu_help22" };
                dispHelp = true;
                DispMask();
                SpriteRenderer sp = objBG.GetComponent<SpriteRenderer>();
                objHelp.AttachMask(sp);
                imageLayoutBtn.EnableInput(false);
                imageLayout.EnableInput(false);
                objHelp.Open(name_array);
            }
        }
        private void HideHelp() {
            HideMask();
            objHelp.AttachMask(null);
            imageLayoutBtn.EnableInput(true);
            imageLayout.EnableInput(true);
            dispHelp = false;
        }

        /// <summary>
        /// Snapshots language and BGM folder so Update can detect changes made in the overlay.
        /// </summary>
        private void DispConfig() {
            if (objHelp != null) {
                currentLang = GameManager.Instance.configInfo.language;
                beforeBgmFolder = GameManager.Instance.configInfo.bgmfolder;
                dispConfig = true;
                DispMask();
                imageLayoutBtn.EnableInput(false);
                imageLayout.EnableInput(false);
                objConfig.Open();
            }
        }
        private void HideConfig() {
            HideMask();
            imageLayoutBtn.EnableInput(true);
            imageLayout.EnableInput(true);
            dispConfig = false;
        }


        /// <summary>
        /// Fades the background to full alpha over 0.15 s; HideMask fades it back to transparent.
        /// </summary>
        private void DispMask() {
            if (bgEasing != null) {
                bgEasing.ColorTo(new Color(1, 1, 1, 1), 0.15f, EasingSprite.EASING.NONE);
            }
        }

        private void HideMask() {
            if (bgEasing != null) {
                bgEasing.ColorTo(new Color(1, 1, 1, 0), 0.15f, EasingSprite.EASING.NONE);
            }
        }

        /// <summary>
        /// Rebuilds the button layout for the current language index and restores the pressed skin,
        /// tray, preview and edge buttons.
        /// </summary>
        private void LoadButtons() {
            if (imageLayoutBtn != null) {
                imageLayoutBtn.Dispose();
            }

            if (goImageLayoutBtn != null) {
                GameObject.Destroy(goImageLayoutBtn);
            }
            imageLayoutBtn = null;
            goImageLayoutBtn = null;

            int lang = (int)GameManager.Instance.configInfo.language;
            GameObject goImageLayoutW = ImageLayout.Load("Images/puzzlebtn" + lang, 1, null, 300, false);
            if (goImageLayoutW != null) {
                ImageLayout il = goImageLayoutW.GetComponent<ImageLayout>();
                if (il != null) {
                    Vector2 size = il.GetCanvasSize();
                    il.RegistActionFunc(OnAction);
                    il.Realize(false, size, null, true, 10);
                    il.SetSortingLayerName("PZ_UI");
                    il.SetInputMode(INPUTMODE.MOUSE);


                    foreach (string name in trayNameArray) {
                        ObjPushBox objBtn = il.FindObject(name) as ObjPushBox;
                        if (objBtn != null) {
                            objBtn.SetSwitchMode(false);
                        }
                    }

                    ObjPushBox objBtnSkin = il.FindObject(trayNameArray[trayID - 1]) as ObjPushBox;
                    if (objBtnSkin != null) {
                        objBtnSkin.SetPush(true);
                    }
                }

                imageLayoutBtn = il;
                if (bPreview) {
                    ObjPushBox objBtn = imageLayoutBtn.FindObject("preview") as ObjPushBox;
                    if (objBtn != null) {
                        objBtn.SetPush(true);
                    }
                }
                if (bEdgeFilter) {
                    ObjPushBox objBtn = imageLayoutBtn.FindObject("edge") as ObjPushBox;
                    if (objBtn != null) {
                        objBtn.SetPush(true);
                    }
                }
            }
            goImageLayoutBtn = goImageLayoutW;

            foreach (string name in skinNameArray) {
                ObjPushBox objBtn = imageLayoutBtn.FindObject(name) as ObjPushBox;
                if (objBtn != null) {
                    objBtn.SetSwitchMode(false);
                }
            }

            ObjPushBox objBtnRe = imageLayoutBtn.FindObject(skinNameArray[skinID - 1]) as ObjPushBox;
            if (objBtnRe != null) {
                objBtnRe.SetPush(true);
            }

            ObjPushBox objTray = imageLayoutBtn.FindObject(trayNameArray[trayID - 1]) as ObjPushBox;
            if (objTray != null) {
                objTray.SetPush(true);
            }
        }

        private void LoadBgmAsset(string id) {

        }

        private void PlayBGM(int index) {
            SoundTable2.Instance.PlayBGM(index);
        }

        private void StopBGM() {
            SoundTable2.Instance.FadeStopBGM(0.5f);
        }

        private void PlaySE(SoundTable2.SE se) {
            SoundTable2.Instance.PlaySE(se);
        }

        private void StopSE() {
            SoundTable2.Instance.StopSE();
        }

        /// <summary>
        /// Advances to the next track and wraps to 0 after the last, so tracks loop until
        /// completion.
        /// </summary>
        public void onBgmStopCallback(int idx) {
            if (bComplete) { return; }      // disable loopring BGM
            int tableCnt = SoundTable2.Instance.GetTableCount();
            idx++;
            if (tableCnt <= idx) {
                idx = 0;
            }
            PlayBGM(idx);
        }

        /// <summary>
        /// Loads the menu directly; OnDisable then saves if no save has been made yet.
        /// </summary>
        public void OnClickExit() {
            SceneManager.LoadScene("MainMenu");
        }
    }
}
