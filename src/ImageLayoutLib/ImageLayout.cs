/*
 * Builds a screen layout from a named texture node and routes mouse and key input to the objects
 * it creates. Load resolves the name through macro pairs, fetches the node from TextureManage and
 * prepares empty state. Realize must follow: it creates one child object per block of the node,
 * fills the locator map from MAP blocks, sorts the children by priority and wires their action
 * callbacks back here. Update then advances a scroll tween and turns pointer raycasts and
 * per-player key presses into hover, push, release, move and cancel events, which reach the caller
 * through one registered callback. Key navigation works over named input groups, which are grids
 * of object names linked to neighbouring groups, with one active group slot per player.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace ImageLayoutLib {
    public class ImageLayout : MonoBehaviour {

        /// <summary>
        /// Texture node that TextureManage returned for the resolved name; its Map supplies the
        /// blocks Realize turns into objects, and its canvas size feeds GetCanvasSize.
        /// </summary>
        private TextureManage.NODE Info;
        private GameObject Root;
        /// <summary>
        /// Name after macro replacement, kept so Dispose releases exactly the node that Load
        /// acquired.
        /// </summary>
        private string sourceName = string.Empty;

        /// <summary>
        /// Children created by Realize, sorted by descending priority; every broadcast (hover,
        /// push, release, material, sorting layer) and every name lookup walks this list in that
        /// order.
        /// </summary>
        private List<ImageLayoutLib.Object.IILObject> ObjList;

        private bool enableInput = true;
        /// <summary>
        /// Set from the pointer in Start; Update compares the current pointer position against
        /// CursorX and CursorY to decide whether to run a hover raycast.
        /// </summary>
        private float CursorX;
        private float CursorY;
        private OnActionCallback OnActionFunc;
        /// <summary>
        /// True when Realize ran as the top-level layout rather than attached under another parent.
        /// </summary>
        private bool bRootObj;

        private Dictionary<string, InputGroup> inputGroup;
        /// <summary>
        /// One group name per input slot, or null when that slot has no group. The whole array is
        /// null when Load got no players, and CreateGroup, SetActive, MoveCursor and MoveGroup then
        /// return at once. Its length follows ILInput.Instance.PlayerCount, not the count passed to
        /// Load.
        /// </summary>
        private string[] activeGroup;

        /// <summary>
        /// Rectangles from MAP blocks, keyed by "block.attr1", or by the block name alone when
        /// attr1 is empty; the first entry for a key wins.
        /// </summary>
        private Dictionary<string, Attr> LocatorMap;

        private INPUTMODE inputMode;
        /// <summary>
        /// When true, every player shares slot 0 of activeGroup, and Update handles key input only
        /// for the first player that pressed or released something in a frame.
        /// </summary>
        private bool inputUnion;
        private int playerCount;

        private GameObject screenLocator;
        private Canvas objCanvas;

        /// <summary>
        /// Flat list of search and replace pairs applied in order, with an odd last element
        /// ignored; kept so FindObject and FindChildObjects resolve names the same way Load
        /// resolved the layout name.
        /// </summary>
        public string[] tableMacro;
        private bool modeCanvas;
        private Vector2 screenSize;

        /// <summary>
        /// Area in which a left-button release counts; Rect.zero turns the check off.
        /// </summary>
        private Rect enableArea;

        /// <summary>
        /// Tween for the screen locator; Scroll starts it and Update advances it once per frame.
        /// </summary>
        private MoveTransform moveLocator = new MoveTransform();

        /// <summary>
        /// Releases the texture node named by sourceName; call it once the layout is no longer
        /// used, pairing it with the Load that acquired the node.
        /// </summary>
        public void Dispose() {
            TextureManage.Instance.Release(sourceName);
        }

        /// <summary>
        /// Creates a GameObject carrying this component and loads its texture node, but creates no
        /// visible children; Realize does that. Returns null when no node exists. Unless child is
        /// set, a positive playercount also adds an InputManager under the new object. basepri
        /// becomes its local z.
        /// </summary>
        public static GameObject Load(string name, int playercount, string[] macro = null, float basepri = 0f, bool child = false) {
            string temp = name;
            if (macro != null) {
                // Each pass replaces all occurrences of macro[i] with macro[i + 1], so later pairs
                // see earlier results. Example: macro {"$L", "en", "$P", "2"} turns
                // "ui/title_$L_$P" into "ui/title_en_2"; the Length - 1 bound skips a trailing
                // unpaired entry.
                for (int i = 0; i < macro.Length - 1; i += 2) {
                    temp = temp.Replace(macro[i], macro[i + 1]);
                }
            }
            // Only the file-name part of the resolved path names the object, so "ui/title_en_2"
            // gives "title_en_2", and FindObject matches against names like this.
            GameObject gameobj = new GameObject(System.IO.Path.GetFileName(temp));
            ImageLayout script = gameobj.AddComponent<ImageLayout>();
            gameobj.transform.localPosition = new Vector3(0f, 0f, basepri);
            script.tableMacro = macro;

            script.sourceName = temp;
            script.Info = TextureManage.Instance.Load(temp);
            // Returns null when the texture manager has no node for the name after macro
            // replacement, and drops the half-made object.
            if (script.Info == null) {
                Destroy(gameobj);
                return null;
            }
            script.ObjList = new List<ImageLayoutLib.Object.IILObject>();
            script.OnActionFunc = null;

            script.Root = gameobj;

            if (!child && playercount > 0) {
                GameObject inputobj = InputManager.Create(playercount);
                inputobj.transform.SetParent(gameobj.transform);
            }

            script.inputGroup = new Dictionary<string, InputGroup>();

            script.LocatorMap = new Dictionary<string, Attr>();

            script.inputMode = INPUTMODE.MOUSE;
            script.inputUnion = true;
            // activeGroup is sized from ILInput's player count; if ILInput.Instance is null at
            // this point, the array stays null and group navigation stays off.
            if (playercount > 0) {
                if (ILInput.Instance != null) {
                    script.activeGroup = new string[ILInput.Instance.PlayerCount];
                }
            }
            else {
                script.activeGroup = null;
            }
            script.playerCount = playercount;

            script.enableArea = Rect.zero;

            // Default pointer functions read UnityEngine.Input; ChangeInputFunction can replace
            // them later.
            script._Input_GetMousePos = script.Input_GetMousePos_Def;
            script._Input_GetMouseUp = script.Input_GetMouseUp_Def;
            script._Input_GetMouseDown = script.Input_GetMouseDown_Def; 

            return gameobj;
        }

        /// <summary>
        /// Builds the visible hierarchy; call it once after Load. As root in canvas mode, it
        /// instantiates the Canvas and Panel prefabs and places children under the panel's
        /// "Locator" unless a parent is given. As root in non-canvas mode, children go directly
        /// under Root. As non-root, Root moves under parent, which must then be non-null, and input
        /// is switched off for this layout. order shifts every child's priority.
        /// </summary>
        public void Realize(bool canvasmode, Vector2 screensize, GameObject parent = null, bool root = true, int order = 0) {
            GameObject panelobj = null;
            modeCanvas = canvasmode;
            screenSize = screensize;

            if (root) {
                GameObject canvasobj = null;
                if (modeCanvas) {
                    GameObject canvasprefab = Resources.Load("ImageLayout/Prefabs/Canvas") as GameObject;
                    canvasobj = Instantiate(canvasprefab);
                    canvasobj.name = "ImageLayoutCanvas";
                    Canvas cv = canvasobj.GetComponent<Canvas>();
                    cv.worldCamera = Camera.main;
                    canvasobj.transform.SetParent(this.Root.transform);
                    canvasobj.transform.localPosition = new Vector3(0f, 0f, 0f);
                    objCanvas = cv;

                    GameObject panelprefab = Resources.Load("ImageLayout/Prefabs/Panel") as GameObject;
                    panelobj = Instantiate(panelprefab);
                    panelobj.name = "ImageLayoutPanel";
                    panelobj.transform.SetParent(canvasobj.transform);
                    panelobj.transform.localPosition = Vector3.zero;
                    RectTransform rectparent = panelobj.GetComponent<RectTransform>();
                    // The panel is sized to the full screen size passed in.
                    rectparent.sizeDelta = screensize;

                    screenLocator = panelobj.transform.Find("Locator").gameObject;

                    if (parent == null) { 
                        parent = screenLocator;
                    }
                }
                else { 
                    canvasobj = this.Root;
                    parent = this.Root;
                    objCanvas = null;
                }
            }
            else {
                Root.transform.SetParent(parent.transform);
                Root.transform.localPosition = Vector3.zero;
                Root.transform.localScale = Vector3.one;
                parent = Root;

                inputMode = INPUTMODE.DISABLE;
            }
            GameObject realparent = parent;
            bRootObj = root;
            float si = 0f;
            // Each block gets a depth offset si (0, -1, -2, ...) and a priority counting down from
            // Map.Count + order. Example: 3 blocks with order 10 give priorities 13, 12 and 11 in
            // the map's key order. Both counters also step for MAP blocks and for block types not
            // handled here, so those leave gaps.
            int orderpri = Info.Map.Count + order;

            Vector2 canvassize = GetCanvasSize();

            // Each handled type follows one pattern: the type's Create builds the object under
            // realparent from the block's attributes and the shared texture, and its component is
            // added to ObjList.
            foreach ( BlockNode bn in Info.Map.Keys ) {
                switch (bn.type) {
                    case BLOCKTYPE.IMAGE:
                        GameObject objimage = ImageLayoutLib.Object.ObjImage.Create(canvasmode, this, bn.name, realparent, Info.Map[bn], Info.Tex, screensize, si, orderpri);
                        ImageLayoutLib.Object.ObjImage image = objimage.GetComponent<ImageLayoutLib.Object.ObjImage>();
                        ObjList.Add(image);
                        break;
                    case BLOCKTYPE.IMGDIC:
                        GameObject objimgdic = ImageLayoutLib.Object.ObjImgDic.Create(canvasmode, this, bn.name, realparent, Info.Map[bn], Info.Tex, screensize, si, orderpri);
                        ImageLayoutLib.Object.ObjImgDic imgdic = objimgdic.GetComponent<ImageLayoutLib.Object.ObjImgDic>();
                        ObjList.Add(imgdic);
                        break;
                    case BLOCKTYPE.BUTTON:
                        GameObject objbutton = ImageLayoutLib.Object.ObjButton.Create(canvasmode, this, bn.name, realparent, Info.Map[bn], Info.Tex, screensize, si, orderpri);
                        ImageLayoutLib.Object.ObjButton button = objbutton.GetComponent<ImageLayoutLib.Object.ObjButton>();
                        ObjList.Add(button);
                        break;
                    case BLOCKTYPE.TEXT:
                        GameObject objtext = ImageLayoutLib.Object.ObjText.Create(canvasmode, this, bn.name, realparent, Info.Map[bn], Info.Tex, screensize, si, orderpri);
                        ImageLayoutLib.Object.ObjText text = objtext.GetComponent<ImageLayoutLib.Object.ObjText>();
                        ObjList.Add(text);
                        break;
                    case BLOCKTYPE.CHECKBOX:
                        GameObject objcheck = ImageLayoutLib.Object.ObjCheckBox.Create(canvasmode, this, bn.name, realparent, Info.Map[bn], Info.Tex, screensize, si, orderpri);
                        ImageLayoutLib.Object.ObjCheckBox check = objcheck.GetComponent<ImageLayoutLib.Object.ObjCheckBox>();
                        ObjList.Add(check);
                        break;
                    case BLOCKTYPE.RADIO:
                        GameObject objradio = ImageLayoutLib.Object.ObjRadio.Create(canvasmode, this, bn.name, realparent, Info.Map[bn], Info.Tex, screensize, si, orderpri);
                        ImageLayoutLib.Object.ObjRadio radio = objradio.GetComponent<ImageLayoutLib.Object.ObjRadio>();
                        ObjList.Add(radio);
                        break;
                    case BLOCKTYPE.LOCATOR:
                        GameObject objloc = ImageLayoutLib.Object.ObjLocator.Create(canvasmode, this, bn.name, realparent, Info.Map[bn], Info.Tex, screensize, si, orderpri);
                        ImageLayoutLib.Object.ObjLocator locator = objloc.GetComponent<ImageLayoutLib.Object.ObjLocator>();
                        ObjList.Add(locator);
                        break;
                    case BLOCKTYPE.PLANE:
                        GameObject objplane = ImageLayoutLib.Object.ObjPlane.Create(canvasmode, this, bn.name, realparent, Info.Map[bn], Info.Tex, screensize, si, orderpri);
                        ImageLayoutLib.Object.ObjPlane plane = objplane.GetComponent<ImageLayoutLib.Object.ObjPlane>();
                        ObjList.Add(plane);
                        break;
                    case BLOCKTYPE.ROUNDBUTTON:
                        GameObject objroundbutton = ImageLayoutLib.Object.ObjRoundButton.Create(canvasmode, this, bn.name, realparent, Info.Map[bn], Info.Tex, screensize, si, orderpri);
                        ImageLayoutLib.Object.ObjRoundButton roundbutton = objroundbutton.GetComponent<ImageLayoutLib.Object.ObjRoundButton>();
                        ObjList.Add(roundbutton);
                        break;
                    case BLOCKTYPE.MAP:
                        // MAP blocks create no object; each attribute only adds a named rectangle,
                        // which the GetLocatorMap methods and SetEnableArea read.
                        foreach (Attr attr in Info.Map[bn]) {
                            string name;
                            if (attr.attr1 != string.Empty) {
                                name = bn.name + "." + attr.attr1;
                            }
                            else {
                                name = bn.name;
                            }
                            if (!LocatorMap.ContainsKey(name)) { 
                                LocatorMap.Add(name, attr);
                            }
                        }
                        break;
                    case BLOCKTYPE.CURSOR:
                        GameObject objcursor = ImageLayoutLib.Object.ObjCursor.Create(canvasmode, this, bn.name, realparent, Info.Map[bn], Info.Tex, screensize, si, orderpri);
                        ImageLayoutLib.Object.ObjCursor cursor = objcursor.GetComponent<ImageLayoutLib.Object.ObjCursor>();
                        ObjList.Add(cursor);
                        break;
                    case BLOCKTYPE.INPUTTEXT:
                        GameObject objiptext = ImageLayoutLib.Object.ObjInputText.Create(canvasmode, this, bn.name, realparent, Info.Map[bn], Info.Tex, screensize, si, orderpri);
                        ImageLayoutLib.Object.ObjInputText iptext = objiptext.GetComponent<ImageLayoutLib.Object.ObjInputText>();
                        ObjList.Add(iptext);
                        break;
                    case BLOCKTYPE.ELLTEXT:
                        GameObject objelltext = ImageLayoutLib.Object.ObjEllText.Create(canvasmode, this, bn.name, realparent, Info.Map[bn], Info.Tex, screensize, si, orderpri);
                        ImageLayoutLib.Object.ObjEllText elltext = objelltext.GetComponent<ImageLayoutLib.Object.ObjEllText>();
                        ObjList.Add(elltext);
                        break;
                    case BLOCKTYPE.LIST:
                        GameObject objlist = ImageLayoutLib.Object.ObjList.Create(canvasmode, this, bn.name, realparent, Info.Map[bn], Info.Tex, screensize, si, orderpri);
                        ImageLayoutLib.Object.ObjList list = objlist.GetComponent<ImageLayoutLib.Object.ObjList>();
                        ObjList.Add(list);
                        break;
                    case BLOCKTYPE.PUSHBOX:
                        GameObject objpushbox = ImageLayoutLib.Object.ObjPushBox.Create(canvasmode, this, bn.name, realparent, Info.Map[bn], Info.Tex, screensize, si, orderpri);
                        ImageLayoutLib.Object.ObjPushBox pushbox = objpushbox.GetComponent<ImageLayoutLib.Object.ObjPushBox>();
                        ObjList.Add(pushbox);
                        break;
                    case BLOCKTYPE.TRANSBUTTON:
                        GameObject objtransbutton = ImageLayoutLib.Object.ObjTransButton.Create(canvasmode, this, bn.name, realparent, Info.Map[bn], Info.Tex, screensize, si, orderpri);
                        ImageLayoutLib.Object.ObjTransButton transbutton = objtransbutton.GetComponent<ImageLayoutLib.Object.ObjTransButton>();
                        ObjList.Add(transbutton);
                        break;
                    case BLOCKTYPE.SPRITE:
                        GameObject objsprite = ImageLayoutLib.Object.ObjSprite.Create(canvasmode, this, bn.name, realparent, Info.Map[bn], Info.Tex, screensize, si, orderpri);
                        ImageLayoutLib.Object.ObjSprite spbutton = objsprite.GetComponent<ImageLayoutLib.Object.ObjSprite>();
                        ObjList.Add(spbutton);
                        break;
                    case BLOCKTYPE.MASK:
                        GameObject objmask = ImageLayoutLib.Object.ObjMask.Create(canvasmode, this, bn.name, realparent, Info.Map[bn], Info.Tex, screensize, si, orderpri);
                        ImageLayoutLib.Object.ObjMask spmask = objmask.GetComponent<ImageLayoutLib.Object.ObjMask>();
                        ObjList.Add(spmask);
                        break;
                }
                si -= 1f;
                orderpri--;
            }
            // Sorts by descending priority; larger values come first.
            ObjList.Sort((ImageLayoutLib.Object.IILObject a, ImageLayoutLib.Object.IILObject b) => {
                return b.GetObjPriority() - a.GetObjPriority();
            });

            // After sorting, each child reports actions through OnActionChild, learns the player
            // count and takes its list position as sibling index, so the highest priority gets
            // index 0.
            int i = 0;
            foreach (ImageLayoutLib.Object.IILObject obj in ObjList) {
                obj.RegistActionCallback(OnActionChild);
                obj.SetPlayerCount(playerCount);
                obj.SetSiblingIndex(i);
                i++;
            }

            if (panelobj != null) { 
                // The panel's scale is set back to one after the children are attached to it.
                panelobj.transform.localScale = Vector3.one;
            }

            // Looks up the "#enable#" locator from the MAP blocks; without one, the area is
            // Rect.zero and mouse releases are accepted anywhere.
            SetEnableArea("#enable#");
        }

        /// <summary>
        /// Replaces the release area with a locator rectangle in bottom-left coordinates from
        /// GetLocatorMapRectLB; an unknown name gives Rect.zero, which turns the check off.
        /// </summary>
        public void SetEnableArea(string name) {
            enableArea = GetLocatorMapRectLB(name);
        }

        /// <summary>
        /// Instantiates the EventSystem prefab under this object when it exists in Resources;
        /// nothing happens when the prefab is missing.
        /// </summary>
        public void AppendEventSystem() {
            GameObject eventobj = Resources.Load("ImageLayout/Prefabs/EventSystem") as GameObject;
            if (eventobj != null) { 
                GameObject obj = Instantiate(eventobj);
                obj.transform.SetParent(gameObject.transform);
            }
        }

        /// <summary>
        /// Returns the panel's Locator in canvas root mode, otherwise Root; Scroll moves this
        /// object.
        /// </summary>
        public GameObject GetScreenLocator() {
            if (screenLocator != null) { 
                return screenLocator;
            }
            return Root;
        }

        /// <summary>
        /// Splits a dotted path such as "menu.item.icon" into segments for the array overload; an
        /// empty string becomes one empty segment, not an empty array.
        /// </summary>
        public ImageLayoutLib.Object.IILObject FindObject(string name) {
            string [] key = name.Split('.');
            return FindObject(key);
        }

        /// <summary>
        /// Resolves macros in every segment, then finds the first top-level child whose GameObject
        /// name equals the first segment. With one segment it returns that child; longer paths pass
        /// the remaining segments to its FindChild. The search stops at the first name match even
        /// if the child lookup finds nothing. It returns null when no top-level name matches or the
        /// array is empty.
        /// </summary>
        public ImageLayoutLib.Object.IILObject FindObject(string[] arr) {

            if (arr.Length == 0) {
                return null;
            }

            string[] key;

            if (tableMacro != null) {
                // Writing into a new array leaves the caller's array unchanged.
                key = new string[arr.Length];
                for (int j = 0; j < arr.Length; j++) {
                    key[j] = arr[j];
                    for ( int i = 0; i < tableMacro.Length -1 ; i += 2 ) {
                        key[j] = key[j].Replace(tableMacro[i], tableMacro[i + 1]);
                    }
                }
            }
            else {
                key = arr;
            }

            foreach (ImageLayoutLib.Object.IILObject obj in ObjList) {
                var gameobj = obj.GetGameObject();
                if ( gameobj.name == key[0] ) {
                    if (key.Length == 1) { 
                        return obj;
                    }
                    string[] args = new string[key.Length - 1];
                    Array.Copy(key, 1, args, 0, args.Length);
                    return obj.FindChild(args);
                }
            }
            return null;
        }

        public List<ImageLayoutLib.Object.IILObject> FindChildObjects(string name) {

            string[] key = name.Split('.');
            return FindChildObjects(key);
        }

        /// <summary>
        /// Same lookup as FindObject, but returns the matched child's FindChildArray result for the
        /// remaining segments, which are empty when only one segment is given; returns null when no
        /// top-level name matches.
        /// </summary>
        public List<ImageLayoutLib.Object.IILObject> FindChildObjects(string[] arr) {

            if (arr.Length == 0) {
                // 空の配列を渡された場合は、ルート以下のオブジェクトを全部返します
                List<ImageLayoutLib.Object.IILObject> ret = new List<ImageLayoutLib.Object.IILObject>();
                foreach (ImageLayoutLib.Object.IILObject obj in ObjList) {
                    ret.Add(obj);
                }
                return ret;
            }

            string[] key;

            if (tableMacro != null) {
                key = new string[arr.Length];
                for (int j = 0; j < arr.Length; j++) {
                    key[j] = arr[j];
                    for (int i = 0; i < tableMacro.Length - 1; i += 2) {
                        key[j] = key[j].Replace(tableMacro[i], tableMacro[i + 1]);
                    }
                }
            }
            else {
                key = arr;
            }

            foreach (ImageLayoutLib.Object.IILObject obj in ObjList) {
                var gameobj = obj.GetGameObject();
                if (gameobj.name == key[0]) {
                    string[] args = new string[key.Length - 1];
                    Array.Copy(key, 1, args, 0, args.Length);
                    return obj.FindChildArray(args);
                }
            }
            return null;
        }

        public void SetInputMode(INPUTMODE mode) {
            inputMode = mode;
        }

        /// <summary>
        /// Creates a navigation grid of w by h cells, filled row by row from objs; it does nothing
        /// when no player slots exist or the name is already used. Names beyond w*h are dropped,
        /// and cells past the end of objs stay empty. Example: w = 3, h = 2 and four names fill
        /// (0,0), (1,0), (2,0) and (0,1).
        /// </summary>
        public void CreateGroup(string groupname, int w, int h, string[] objs) {
            if (activeGroup == null) {
                return;
            }
            if (!inputGroup.ContainsKey(groupname)) {
                InputGroup newgroup = new InputGroup(groupname, w, h, this);
                for (int i = 0, y = 0; y < h && i < objs.Length; y++) { 
                    for (int x = 0; x < w && i < objs.Length; i++, x++  ) {
                        // ここのobjsはディクショナリに入ってる名前で参照される。マクロで書き換えちゃったやつ
                        // ディクショナリのキー検索用にマクロをつけたまま入れておく
                        newgroup.RegistNode(x, y, objs[i]);
                    }
                }
                inputGroup.Add(groupname, newgroup);

                // Each player slot without a group takes the new one, so the first group created
                // becomes active for all players.
                for (int i = 0; i < activeGroup.Length; i++) {
                    if (activeGroup[i] == null) {
                        activeGroup[i] = groupname;
                    }
                }
            }
        }

        /// <summary>
        /// Clears every player slot pointing at the group before removing it; groups exist only
        /// after CreateGroup, which requires activeGroup, so the loop sees a non-null array.
        /// </summary>
        public void DeleteGroup(string name) {
            if (inputGroup.ContainsKey(name)) {
                for (int i = 0; i < activeGroup.Length; i++) { 
                    if (activeGroup[i] != null && activeGroup[i] == name) {
                        activeGroup[i] = null;
                    }
                }
                inputGroup.Remove(name);
            }
        }

        public void InputUnion(bool u) { 
            inputUnion = u;
        }

        /// <summary>
        /// Maps a player to an activeGroup slot: 0 when there are no slots, when the index is
        /// outside the array or when inputs are united; otherwise the player index itself.
        /// </summary>
        private int GetPlayerIndex(int p) {
            if (activeGroup == null) {
                return 0;
            }
            if (p < 0 || p >= activeGroup.Length) {
                return 0;
            }
            if (inputUnion) { 
                return 0;
            }
            return p;
        }

        /// <summary>
        /// Makes group the active group of the player's slot and passes obj, which may be null, to
        /// the group's SetActive; unknown group names are ignored.
        /// </summary>
        public void SetActive(int player, string group, string obj = null) {
            if (activeGroup == null) {
                return;
            }
            int idx = GetPlayerIndex(player);
            if (inputGroup.ContainsKey(group)) {
                activeGroup[idx] = group;
                InputGroup ig = inputGroup[activeGroup[idx]];
                if (ig != null) { 
                    ig.SetActive(obj);
                }
            }
        }

        public bool IsExistLocatorMap(string name) {
            return LocatorMap.ContainsKey(name);
        }

        /// <summary>
        /// Adds half the screen size to the block's ox and oy, moving a centre-based offset to a
        /// corner origin. Example: with a 1280 x 720 screen, ox = -40 and oy = 10 give (600, 370,
        /// 0). Unknown names give Vector3.zero, the same as a real zero position, so check
        /// IsExistLocatorMap first when that matters.
        /// </summary>
        public Vector3 GetLocatorMapPosition(string name) {
            if (!LocatorMap.ContainsKey(name)) {
                return Vector3.zero;
            }
            Attr attr = LocatorMap[name];
            Vector3 ret = new Vector3(attr.bi.ox + screenSize.x * 0.5f, attr.bi.oy + screenSize.y * 0.5f, 0);
            return ret;
        }

        /// <summary>
        /// Width and height of the locator block, with z = 0; zero for unknown names.
        /// </summary>
        public Vector3 GetLocatorMapSize(string name) {
            if (!LocatorMap.ContainsKey(name)) {
                return Vector3.zero;
            }
            Attr attr = LocatorMap[name];
            Vector3 ret = new Vector3(attr.bi.w, attr.bi.h, 0);
            return ret;
        }

        /// <summary>
        /// Rectangle from the block's bx/by corner and its size, in the block's own coordinates;
        /// Rect.zero for unknown names.
        /// </summary>
        public Rect GetLocatorMapRect(string name) {
            if (!LocatorMap.ContainsKey(name)) {
                return Rect.zero;
            }
            Attr attr = LocatorMap[name];
            Vector2 pos = new Vector2(attr.bi.bx, attr.bi.by);
            Vector2 size = new Vector2(attr.bi.w, attr.bi.h);
            return new Rect(pos, size);
        }

        /// <summary>
        /// Same rectangle with y flipped against the screen height so the origin is bottom-left: y
        /// = screenSize.y - (by + h). Example: with height 720, by = 100 and h = 50 give y = 570.
        /// It depends on screenSize, so it gives meaningful results only after Realize.
        /// </summary>
        public Rect GetLocatorMapRectLB(string name) {
            if (!LocatorMap.ContainsKey(name)) {
                return Rect.zero;
            }
            Attr attr = LocatorMap[name];
            Vector2 pos = new Vector2(attr.bi.bx, screenSize.y-(attr.bi.by+attr.bi.h));
            Vector2 size = new Vector2(attr.bi.w, attr.bi.h);
            return new Rect(pos, size);
        }

        /// <summary>
        /// Tweens the screen locator toward target over t with the given easing. The motion
        /// advances in Update, so it pauses while Camera.main is null, because Update then returns
        /// early.
        /// </summary>
        public void Scroll(Vector3 target, float t, MoveTransform.EASING easing) {
            moveLocator.Move(GetScreenLocator().transform, target, t, easing);
        }

        /// <summary>
        /// Records the pointer at start so the first hover check in Update has a reference
        /// position.
        /// </summary>
        void Start() {
            CursorX = Input.mousePosition.x;
            CursorY = Input.mousePosition.y;
        }

        // Update is called once per frame
        void Update() {
            // Without a main camera, neither the tween nor any input runs this frame.
            if (Camera.main == null) {
                return;
            }

            moveLocator.Update();

            if (enableInput) {
                // Mouse input always acts as player 0.
                if (inputMode == INPUTMODE.KEYMOUSE || inputMode == INPUTMODE.MOUSE) {

                    // The default pointer function returns a world-space point; each raycast below
                    // turns it back into screen space before building the ray.
                    Vector2 pos = _Input_GetMousePos();
                    // The hover check runs when the pointer differs from the position stored in
                    // Start; a miss passes null to every child.
                    if (CursorX != pos.x || CursorY != pos.y) {
                        RaycastHit hit;
                        Vector2 wpos = Camera.main.WorldToScreenPoint(pos);
                        Ray ray = Camera.main.ScreenPointToRay(wpos);
                        if (Physics.Raycast(ray, out hit)) {
                            CheckObjectActive(0, hit.collider.gameObject);
                        }
                        else {
                            CheckObjectActive(0, null);
                        }
                    }
                    // A press raycasts and pushes whatever collider it hits; a miss sends nothing.
                    if (_Input_GetMouseDown(0)) {
                        RaycastHit hit;
                        Vector2 wpos = Camera.main.WorldToScreenPoint(pos);
                        Ray ray = Camera.main.ScreenPointToRay(wpos);
                        if (Physics.Raycast(ray, out hit)) {
                            CheckObjectPush(0, hit.collider.gameObject);
                        }
                    }
                    // A release outside a set enable area becomes a cancel instead of a release
                    // raycast.
                    if (_Input_GetMouseUp(0)) {
                        bool skip = false;
                        if (enableArea != Rect.zero) {
                            Vector2 mousepos = _Input_GetMousePos();
                            if (!enableArea.Contains(mousepos)) {
                                ActionCancel(0, false);
                                skip = true;
                            }
                        }
                        if (!skip) {
                            RaycastHit hit;
                            Vector2 wpos = Camera.main.WorldToScreenPoint(pos);
                            Ray ray = Camera.main.ScreenPointToRay(wpos);
                            if (Physics.Raycast(ray, out hit)) {
                                CheckObjectRelease(0, hit.collider.gameObject);
                            }
                        }
                    }
                    else if (_Input_GetMouseUp(1)){
                        ActionCancel(0, false);
                    }
                }
                // Under KEYMOUSE, key input runs in the same frame as mouse input.
                if (inputMode == INPUTMODE.KEYMOUSE || inputMode == INPUTMODE.KEY) {

                    ILInput input = ILInput.Instance;
                    if (input != null) {
                        bool incursor = false;
                        // Players are handled in turn, and pushes come before releases, so a press
                        // and release of one key in the same frame act in that order.
                        for (int i = 0; i < input.PlayerCount; i++) {
                            if (input.IsPush(i, ILInput.KEY.UP)) {
                                MoveCursor(i, InputGroup.LINK.UP, true);
                                incursor = true;
                            }
                            if (input.IsPush(i, ILInput.KEY.DOWN)) {
                                MoveCursor(i, InputGroup.LINK.DOWN, true);
                                incursor = true;
                            }
                            if (input.IsPush(i, ILInput.KEY.LEFT)) {
                                MoveCursor(i, InputGroup.LINK.LEFT, true);
                                incursor = true;
                            }
                            if (input.IsPush(i, ILInput.KEY.RIGHT)) {
                                MoveCursor(i, InputGroup.LINK.RIGHT, true);
                                incursor = true;
                            }
                            if (input.IsPush(i, ILInput.KEY.DECIDE)) {
                                ActionDecide(i, true);
                                incursor = true;
                            }
                            if (input.IsPush(i, ILInput.KEY.CANCEL)) {
                                ActionCancel(i, true);
                                incursor = true;
                            }
                            if (input.IsRelease(i, ILInput.KEY.UP)) {
                                MoveCursor(i, InputGroup.LINK.UP, false);
                                incursor = true;
                            }
                            if (input.IsRelease(i, ILInput.KEY.DOWN)) {
                                MoveCursor(i, InputGroup.LINK.DOWN, false);
                                incursor = true;
                            }
                            if (input.IsRelease(i, ILInput.KEY.LEFT)) {
                                MoveCursor(i, InputGroup.LINK.LEFT, false);
                                incursor = true;
                            }
                            if (input.IsRelease(i, ILInput.KEY.RIGHT)) {
                                MoveCursor(i, InputGroup.LINK.RIGHT, false);
                                incursor = true;
                            }
                            if (input.IsRelease(i, ILInput.KEY.DECIDE)) {
                                ActionDecide(i, false);
                                incursor = true;
                            }
                            if (input.IsRelease(i, ILInput.KEY.CANCEL)) {
                                ActionCancel(i, false);
                                incursor = true;
                            }
                            // With united inputs, the first player that produced any key event
                            // ends the loop for this frame, so players sharing slot 0 don't act
                            // twice.
                            if (inputUnion && incursor) {
                                break;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Turns all pointer and key handling in Update off or on; the scroll tween keeps running
        /// either way.
        /// </summary>
        public void EnableInput(bool e) {
            enableInput = e;
        }

        /// <summary>
        /// Handles the decide key for a player. With no active group, an unknown group or no active
        /// object, only the release reports DECIDE with an empty name. Otherwise the active object
        /// is found by name and handled through CheckObjectPush or CheckObjectRelease, the same
        /// path mouse presses take.
        /// </summary>
        private void ActionDecide(int p, bool push) {
            if (activeGroup == null) {
                return;
            }
            int idx = GetPlayerIndex(p);

            if (activeGroup[idx] == null) {
                if (!push && OnActionFunc != null) {
                    OnActionFunc(p, ACTION.DECIDE, string.Empty);
                }
                return;
            }
            if (!inputGroup.ContainsKey(activeGroup[idx])) {
                if (!push && OnActionFunc != null) {
                    OnActionFunc(p, ACTION.DECIDE, string.Empty);
                }
                return;
            }
            InputGroup group = inputGroup[activeGroup[idx]];
            string actobj = group.GetActive();
            if (actobj != null) {
                ImageLayoutLib.Object.IILObject obj = FindObject(actobj);
                if (push) {
                    CheckObjectPush(p, obj.gameObject);
                }
                else {
                    CheckObjectRelease(p, obj.gameObject);
                }
            }
            else if (!push && OnActionFunc != null) {
                OnActionFunc(p, ACTION.DECIDE, string.Empty);
            }
        }
        /// <summary>
        /// Only the release reports CANCEL; the press is ignored.
        /// </summary>
        private void ActionCancel(int p, bool push) {
            if (!push && OnActionFunc != null) {
                OnActionFunc(p, ACTION.CANCEL, string.Empty);
            }
        }

        /// <summary>
        /// On a press, tries to move within the active group. When that fails, the cursor jumps to
        /// the linked group in that direction; on success, MOVE is reported with the new active
        /// name. Releases only go to the group's MoveCursorRelease.
        /// </summary>
        private void MoveCursor(int p, InputGroup.LINK dir, bool push) {
            if (activeGroup == null) {
                return;
            }
            int idx = GetPlayerIndex(p);
            if (activeGroup[idx] != null) { 
                InputGroup group = inputGroup[activeGroup[idx]];
                if (group != null) {
                    if (push) {
                        if (!group.MoveCursor(p, dir)) {
                            // 見つからなかったので、グループカーソル移動
                            MoveGroup(p, dir);
                        }
                        else {
                            if (OnActionFunc != null) {
                                OnActionFunc(p, ACTION.MOVE, group.GetActive());
                            }
                        }
                    }
                    else {
                        group.MoveCursorRelease(p, dir);
                    }
                }
            }
        }

        /// <summary>
        /// Follows the active group's link in dir. When a linked group exists, the old group's
        /// actives are cleared, the slot switches to the linked group, its active object is reset
        /// through SetActive with null, and CHANGEGROUP is reported with the new group name. A
        /// missing link leaves everything unchanged.
        /// </summary>
        private void MoveGroup(int p, InputGroup.LINK dir) {
            if (activeGroup == null) {
                return;
            }
            int idx = GetPlayerIndex(p);
            InputGroup ret = inputGroup[activeGroup[idx]].GetLink(dir);
            if (ret != null) {
                inputGroup[activeGroup[idx]].ResetActiveAll();
                activeGroup[idx] = ret.GetGroupName();
                SetActive(p, activeGroup[idx], null);

                if (OnActionFunc != null) {
                    OnActionFunc(p, ACTION.CHANGEGROUP, activeGroup[idx]);
                }
            }
        }

        /// <summary>
        /// Sets all four links of a group at once; null or unknown names give null links, so every
        /// call overwrites links set earlier. An unknown source group does nothing.
        /// </summary>
        public void SetInputGroupLink(string group, string up, string down, string left, string right) {
            if (inputGroup.ContainsKey(group)) {
                InputGroup fromGroup = inputGroup[group];
                InputGroup upGroup = null;
                InputGroup downGroup = null;
                InputGroup leftGroup = null;
                InputGroup rightGroup = null;
                if (up != null && inputGroup.ContainsKey(up)) {
                    upGroup = inputGroup[up];
                }
                if (down != null && inputGroup.ContainsKey(down)) {
                    downGroup = inputGroup[down];
                }
                if (left != null && inputGroup.ContainsKey(left)) {
                    leftGroup = inputGroup[left];
                }
                if (right != null && inputGroup.ContainsKey(right)) {
                    rightGroup = inputGroup[right];
                }
                fromGroup.SetLink(InputGroup.LINK.UP, upGroup);
                fromGroup.SetLink(InputGroup.LINK.DOWN, downGroup);
                fromGroup.SetLink(InputGroup.LINK.LEFT, leftGroup);
                fromGroup.SetLink(InputGroup.LINK.RIGHT, rightGroup);
            }
        }

        /// <summary>
        /// Canvas width and height come from the texture node's info, not from the screen size
        /// given to Realize.
        /// </summary>
        public Vector2 GetCanvasSize() {
            Vector2 size = new Vector2(Info.Info.Canvas.Width, Info.Info.Canvas.Height);
            return size;
        }

        /// <summary>
        /// Only one callback is kept; a later call replaces the earlier one, and null silences all
        /// reports.
        /// </summary>
        public void RegistActionFunc(OnActionCallback func) {
            OnActionFunc = func;
        }

        /// <summary>
        /// Registered on every child in Realize, so child actions reach the same callback as the
        /// layout-level ones.
        /// </summary>
        public void OnActionChild(int player, ACTION act, string name) {
            if (OnActionFunc != null) {
                OnActionFunc(player, act, name);
            }
        }

        /// <summary>
        /// Shows num as digits on objects named basename plus a place value: basename1 for ones,
        /// basename10 for tens and so on, for col places. Each digit's image is the first entry tmn
        /// finds under the digit's text; a missing object or digit leaves that place unchanged.
        /// Example: basename "score", num 305 and col 3 set score1 to 5, score10 to 0 and score100
        /// to 3. Digits above col places are dropped.
        /// </summary>
        public void AttachNumImageFont(string basename, TextureManage.NODE tmn, int num, int col) {
            ImageLayoutLib.Object.IILObject[] images = new ImageLayoutLib.Object.IILObject[col];
            int base10 = 1;
            for ( int i = 0; i < col; i++ ) {
                images[i] = FindObject(basename + base10);
                base10 *= 10;
            }
            for (int i = 0; i < col; i++) {
                int number = num % 10;
                // The comparison also treats destroyed objects as null.
                if ( images[i] != null ) {
                    ImageLayoutLib.Object.ObjImage img = images[i].GetComponent<ImageLayoutLib.Object.ObjImage>();
                    List<Attr> la = tmn.Search(number.ToString());
                    if (la.Count > 0) { 
                        img.SetImage(la[0], tmn.Tex);
                    }
                }
                num /= 10;
            }
        }

        /// <summary>
        /// In canvas mode only the canvas gets the layer; otherwise every child sets its own.
        /// </summary>
        public void SetSortingLayerName(string layer) {
            if (modeCanvas) { 
                if (objCanvas != null) {
                    objCanvas.sortingLayerName = layer;
                }
            }
            else {
                foreach (ImageLayoutLib.Object.IILObject obj in ObjList) {
                    obj.SetSortingLayerName(layer);
                }
            }
        }

        /// <summary>
        /// Hover, push and release are broadcast to every child with the player index and the hit
        /// GameObject, which is null for a hover miss.
        /// </summary>
        public void CheckObjectActive(int player, GameObject hit) {
            foreach (ImageLayoutLib.Object.IILObject obj in ObjList) {
                obj.CheckActive(player, hit);
            }
        }

        public void CheckObjectPush(int player, GameObject hit) {
            foreach (ImageLayoutLib.Object.IILObject obj in ObjList) {
                obj.CheckPush(player, hit);
            }
        }

        public void CheckObjectRelease(int player, GameObject hit) {
            foreach (ImageLayoutLib.Object.IILObject obj in ObjList) {
                obj.CheckRelease(player, hit);
            }
        }

        /// <summary>
        /// Forwards to ILInput when it exists; otherwise nothing happens.
        /// </summary>
        public void EnableDefaultInput(bool enable) {
            if ( ILInput.Instance != null) { 
                ILInput.Instance.EnableDefault(enable);
            }
        }

        /// <summary>
        /// Passes the material to every child in ObjList.
        /// </summary>
        public void ChangeMaterial(Material mat) {
            foreach (ImageLayoutLib.Object.IILObject obj in ObjList) {
                obj.ChangeMaterial(mat);
            }
        }

        public delegate Vector2 Input_GetMousePos();
        public delegate bool Input_GetMouseUp(int idx);
        public delegate bool Input_GetMouseDown(int idx);

        /// <summary>
        /// Replaces all three pointer functions at once; Update calls them without null checks, so
        /// each must be non-null while mouse input is on.
        /// </summary>
        public void ChangeInputFunction(Input_GetMousePos pos, Input_GetMouseUp up, Input_GetMouseDown down) {
            _Input_GetMousePos = pos;
            _Input_GetMouseUp = up;
            _Input_GetMouseDown = down;
        }

        Input_GetMousePos _Input_GetMousePos;
        Input_GetMouseUp _Input_GetMouseUp;
        Input_GetMouseDown _Input_GetMouseDown;

        /// <summary>
        /// Converts the screen-space mouse position to world space through the main camera and
        /// drops z.
        /// </summary>
        Vector2 Input_GetMousePos_Def() {
            return Camera.main.ScreenToWorldPoint(Input.mousePosition);
        }
        bool Input_GetMouseUp_Def(int idx) {
            return Input.GetMouseButtonUp(idx);
        }
        bool Input_GetMouseDown_Def(int idx) {
            return Input.GetMouseButtonDown(idx);
        }
    }
}
