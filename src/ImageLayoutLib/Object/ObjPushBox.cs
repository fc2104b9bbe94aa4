/*
 * Builds a push button out of several image children keyed by attr1, shows one of them at a time,
 * and handles focus, press and release for it. Create makes one hidden ObjImage child per entry,
 * gives each a trigger BoxCollider, and then shows the "N" image. The input callbacks compare the
 * hit object with the shown image and switch images through SetActive(string), which adds the
 * checked flag to the key. A release either toggles the checked flag or only sets it, depending on
 * SetSwitchMode. It reports CHANGESTATE when the button is both focused and pressed at release.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;


namespace ImageLayoutLib.Object
{
    /// <summary>
    /// 押しボタン
    /// </summary>
    public class ObjPushBox : IILObject
    {
        /// <summary>
        /// Look images keyed by attr1. SetActive appends "P" to the requested key while checked, so
        /// "H" becomes "HP"; "NP" ("N" while unchecked) is the fallback.
        /// </summary>
        private Dictionary<string, IILObject> Map;
        /// <summary>
        /// True while the pointer is on the shown image. CheckActive or SetActive(bool) sets it,
        /// and it is cleared when focus leaves.
        /// </summary>
        private bool bActive;
        /// <summary>
        /// True between a matching CheckPush and the next matching CheckRelease. CheckActive also
        /// clears it when focus leaves, so a release after sliding off does not fire CHANGESTATE.
        /// </summary>
        private bool bPush;
        /// <summary>
        /// Checked state. While it is true, SetActive(string) adds a "P" suffix to every look key.
        /// </summary>
        private bool bChecked;
        /// <summary>
        /// True means each matching release flips bChecked. False means a release can only turn it
        /// on, and only after a press.
        /// </summary>
        private bool modeSwitch = true;

        /// <summary>
        /// The image child currently shown. The input callbacks compare the hit object with its
        /// GameObject, so it must already be set, by SetActive("N") in Create, when input arrives.
        /// </summary>
        private IILObject CurrentObj;
        /// <summary>
        /// The last attribute requested from SetActive(string), without the checked suffix.
        /// SetPrefix requests it again.
        /// </summary>
        private string CurrentAttr;

        /// <summary>
        /// 呼びだしプレフィックス
        /// </summary>
        private string Prefix = string.Empty;

        /// <summary>
        /// 生成関数
        /// </summary>
        /// <param name="canvasmode">キャンバスモード</param>
        /// <param name="layout">レイアウト情報</param>
        /// <param name="name">オブジェクト名</param>
        /// <param name="parent">親オブジェクト</param>
        /// <param name="info">アトリビュート情報</param>
        /// <param name="tex">テクスチャ</param>
        /// <param name="csize">キャンバスサイズ</param>
        /// <param name="pri">プライオリティ</param>
        /// <param name="order">デフォルトのソーティングレイヤー内の順序</param>
        /// <returns></returns>
        static public GameObject Create(
            bool canvasmode, ImageLayout layout, string name, GameObject parent, List<Attr> info, Texture2D tex, Vector2 csize, float pri, int order)
        {
            // With no entries there is nothing to show, so no GameObject is made and the caller
            // gets null.
            if (info.Count == 0)
            {
                return null;
            }

            GameObject newobj = new GameObject(name);
            newobj.transform.SetParent(parent.transform);
            newobj.transform.localPosition = Vector3.zero;
            
            ObjPushBox obj = newobj.AddComponent<ObjPushBox>();
            obj.Map = new Dictionary<string, IILObject>();
            obj.modeCanvas = canvasmode;
            obj.nPriority = info[0].bi.pri;
            obj.imageLayout = layout;
            // This is the starting attribute. The Map is still empty here, and SetActive("N")
            // below sets it again.
            obj.CurrentAttr = "N";

            for(int i = 0; i < info.Count; i++)
            {
                // Each image is created under parent and then moved under newobj, so it ends up as
                // a child of the button.
                GameObject child = ObjImage.Create(canvasmode, layout, info[i].attr1, parent, info[i], tex, csize, pri, order);
                child.transform.SetParent(newobj.transform);
                
                // The key is attr1 as given, for example "N", "H", "P" or "NP". A repeated attr1
                // makes Dictionary.Add throw ArgumentException. Every image starts hidden, and
                // SetActive(string) later shows exactly one.
                obj.Map.Add(info[i].attr1, child.GetComponent<IILObject>());
                child.SetActive(false);

                // The trigger collider covers the image's w by h with zero depth and is centred on
                // the child. A hit therefore lands on the child GameObject that CheckActive
                // compares with CurrentObj.
                BoxCollider col = child.AddComponent<BoxCollider>();
                col.isTrigger = true;
                col.size = new Vector3(info[i].bi.w, info[i].bi.h, 0);
                col.center = Vector3.zero;

                // 親子のコライダー判定があるときはタッチ判定されないので、自身の判定をオフにします
                MeshCollider mc = newobj.GetComponent<MeshCollider>();
                // This runs once per entry but only acts on newobj's own collider, so the repeats
                // change nothing more.
                if(mc != null)
                {
                    mc.enabled = false;
                }
            }

            // 通常ボタンの座標を取得
            obj.SetActive("N");
            // distanceBase takes the "N" image's local position, or Vector3.zero when there is no
            // "N" entry.
            obj.distanceBase = obj.GetNormalButtonPos();
            obj.setDistanceBase = true;

            // These flags are set after SetActive("N"). bChecked still held its default false at
            // that point, so the plain "N" key was used.
            obj.bActive = false;
            obj.bPush = false;
            obj.bChecked = false;
            obj.bVisible = true;
            obj.bEnable = true;

            return newobj;
        }
        
        /// <summary>
        /// 使用可能状態の設定
        /// </summary>
        /// <param name="e"></param>
        public override void Enable(bool e)
        {
            this.bEnable = e;
        }

        /// <summary>
        /// 起動時アクション
        /// 親オブジェクトが非表示になっている間はコールされないので注意
        /// </summary>
        void Start()
        {
            _Start();
        }

        /// <summary>
        /// フレーム毎アクション
        /// </summary>
        void Update()
        {
            _Update();
        }

        public bool IsChecked()
        {
            return this.bChecked;
        }

        #region 入力コールバック

        /// <summary>
        /// Tracks hover. Here obj is the object under the pointer, or null. Entering the shown
        /// image sets focus, fires FOCUS once and shows "H". Touching any other object, or nothing,
        /// drops focus, cancels a pending press and shows "N". Repeated calls with the same obj
        /// change nothing.
        /// </summary>
        public override void CheckActive(int player, GameObject obj)
        {
            if(!bEnable)
            {
                return;
            }
            // When bDisableAtMotion is set and a motion is playing, the input is ignored entirely.
            // CheckPush and CheckRelease use the same guard.
            if (bDisableAtMotion && IsPlayMotion())
            {
                return;
            }

            if (obj != null)
            {
                if(CurrentObj.gameObject != obj)
                {
                    if(bActive)
                    {
                        SetActive("N");
                        bActive = false;
                        bPush = false;
                    }
                }
                else
                {
                    if(!bActive)
                    {
                        // フォーカス状態のアクションを呼びだし
                        if (ActionFunc != null)
                        {
                            // FOCUS is reported before the look changes, and only on the
                            // transition into focus.
                            ActionFunc(player, ACTION.FOCUS, gameObject.name);
                        }

                        SetActive("H");
                        bActive = true;
                    }
                }
            }
            else
            {
                if(bActive)
                {
                    SetActive("N");
                    bActive = false;
                    bPush = false;
                }
            }
        }

        /// <summary>
        /// Either the shown image or the button itself counts as a hit. The press look is "P", or
        /// "PP" when checked, with the fallback that SetActive(string) applies.
        /// </summary>
        public override void CheckPush(int player, GameObject obj)
        {
            if (!bEnable)
            {
                return;
            }
            if (bDisableAtMotion && IsPlayMotion())
            {
                return;
            }

            if (CurrentObj.gameObject == obj || obj == this.gameObject)
            {
                SetActive("P");
                bPush = true;
            }
        }

        /// <summary>
        /// Example in toggle mode: the button is unchecked, focused and pressed, so it shows "P".
        /// The release flips bChecked to true. Since bActive and bPush are both set, it then shows
        /// "HP" (or "NP" if that is absent) and fires CHANGESTATE.
        /// </summary>
        public override void CheckRelease(int player, GameObject obj)
        {
            if (!bEnable)
            {
                return;
            }
            if (bDisableAtMotion && IsPlayMotion())
            {
                return;
            }

            if (CurrentObj.gameObject == obj || obj == this.gameObject)
            {
                // In toggle mode the flag flips on any matching release, even without a prior
                // press. In one-way mode it needs bPush and is never turned off here.
                if(modeSwitch)
                {
                    bChecked = !bChecked;
                }
                else
                {
                    if(!bChecked && bPush)
                    {
                        bChecked = true;    // オンのみ（チェック移動型）
                    }
                }
                

                // Released while still focused: back to the hover look, and CHANGESTATE is
                // reported. Pressed but no longer focused: normal look and no report. With no
                // press the look is left as it is.
                if (bActive && bPush)
                {
                    SetActive("H");
                    if (ActionFunc != null)
                    {
                        ActionFunc(player, ACTION.CHANGESTATE, gameObject.name);
                    }

                }
                else if (bPush)
                {
                    SetActive("N");
                }

                bPush = false;
            }
        }

        #endregion

        /// <summary>
        /// リセット（子供を非表示にします)
        /// </summary>
        void Reset()
        {
            // Hides every image child, the shown one included, so the caller must show one again
            // afterwards.
            foreach (IILObject val in Map.Values)
            {
                val.gameObject.SetActive(false);
            }
        }

        /// <summary>
        /// 通常ボタンの座標を返す
        /// </summary>
        public Vector3 GetNormalButtonPos()
        {
            // Falls back to Vector3.zero when there is no "N" image.
            if (Map.ContainsKey("N"))
            {
                return Map["N"].gameObject.transform.localPosition;
            }
            return Vector3.zero;
        }

        /// <summary>
        /// フェードします
        /// </summary>
        /// <param name="col">色</param>
        /// <param name="t">時間</param>
        public void Fade(Color col, float t)
        {
            // Only the shown image animates. Hidden images take the target colour at once, so a
            // later switch already shows it.
            foreach (IILObject item in Map.Values)
            {
                ObjImage obj = item as ObjImage;
                if(obj != null)
                {
                    if (obj == CurrentObj)
                    {
                        obj.Fade(col, t);
                    }
                    else
                    {
                        obj.SetColor(col);
                    }
                }
            }
        }

        /// <summary>
        /// 点灯切り替えをするか設定
        /// </summary>
        /// <param name="mode">false: オンのみ、true: オン/オフ</param>
        public void SetSwitchMode(bool mode)
        {
            modeSwitch = mode;
        }

        public override bool IsPlayMotion()
        {
            // An inactive hierarchy reports no motion, so the input guards do not block on it.
            if (!gameObject.activeInHierarchy)
            {
                return false;
            }

            if (moveTransform.IsMoving())
            {
                return true;
            }

            // Any image child still in motion counts, whether it is visible or not.
            foreach (var val in Map)
            {
                ObjImage obj = val.Value as ObjImage;
                if(obj != null)
                {
                    if (obj.IsPlayMotion())
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// 色を設定します. RGBAのみが色設定対象です。
        /// </summary>
        /// <param name="col"></param>
        public void SetColor(Color col)
        {
            // Only the shown image is recoloured. The other images keep their colour until a Fade,
            // or a SetColor made while they are shown.
            if (CurrentObj != null)
            {
                ObjImage img = CurrentObj as ObjImage;
                if(img != null)
                {
                    img.SetColor(col);
                }
            }
        }

        /// <summary>
        /// 呼びだしプレフィックスを設定する
        /// </summary>
        /// <param name="p"></param>
        public void SetPrefix(string p)
        {
            // Requests the current attribute again so the look is refreshed after the prefix
            // changes.
            Prefix = p;
            SetActive(CurrentAttr);
        }

        /// <summary>
        /// アクティブ化
        /// </summary>
        /// <param name="attr">アトリビュート（H:ホバー, P:プッシュ）</param>
        public void SetActive(string attr)
        {
            // For example, SetActive("P") while checked looks up "PP" first. If that key is
            // missing, it falls back to "NP" ("N" when unchecked). If neither exists, nothing
            // changes.
            string key = attr;
            if (bChecked)
            {
                key += "P";
            }
            if (Map.ContainsKey(key))
            {
                // Hiding everything first leaves exactly one image visible afterwards.
                Reset();
                Map[key].gameObject.SetActive(true);
                CurrentObj = Map[key];
                CurrentAttr = attr;
            }
            else
            {
                key = bChecked ? "NP" : "N";
                if (Map.ContainsKey(key))
                {
                    Reset();
                    Map[key].gameObject.SetActive(true);
                    CurrentObj = Map[key];
                    // CurrentAttr keeps the requested attr even when the fallback image is shown.
                    // For example, it holds "H" while "N" is visible, so SetPrefix requests "H"
                    // again.
                    CurrentAttr = attr;
                }
            }
        }

        /// <summary>
        /// 子オブジェクトの検索
        /// </summary>
        /// <param name="name">オブジェクト名(親からのパス)</param>
        /// <returns>検索結果</returns>
        public override IILObject FindChild(string[] name)
        {
            // The lookup goes one level only: name[0] selects an image by its attr1, and any
            // further path elements are ignored.
            if (name.Length == 0)
            {
                return null;
            }
            if (!Map.ContainsKey(name[0]))
            {
                return null;
            }

            return Map[name[0]];
        }

        /// <summary>
        /// 子オブジェクトの検索
        /// </summary>
        /// <param name="name">オブジェクト名(親からのパス)</param>
        /// <returns>検索結果</returns>
        public override System.Collections.Generic.List<IILObject> FindChildArray(string[] name)
        {
            // An empty path returns all image children in a new list. Any non-empty path returns
            // null.
            if (name.Length == 0)
            {
                List<IILObject> ret = new List<IILObject>();
                ret.AddRange(Map.Values);
                return ret;
            }
            return null;
        }

        /// <summary>
        /// Sets focus in code. It shows "H" or "N" without firing FOCUS and leaves bPush untouched.
        /// </summary>
        public override void SetActive(bool active)
        {
            if(active)
            {
                SetActive("H");
                bActive = true;
            }
            else
            {
                SetActive("N");
                bActive = false;
            }
        }

        /// <summary>
        /// Sets the checked flag in code and refreshes the look to match the current focus. For
        /// example, SetPush(true) while unfocused shows "NP". No CHANGESTATE is fired.
        /// </summary>
        public void SetPush(bool check)
        {
            this.bChecked = check;
            if (!bActive)
            {
                SetActive("N");
            }
            else
            {
                SetActive("H");
            }
        }

        /// <summary>
        /// スケールをセットします
        /// </summary>
        /// <param name="v"></param>
        public override void SetScale(Vector3 v)
        {
            // Applies to every image child, hidden ones included, so a later switch keeps the same
            // scale.
            foreach (IILObject val in Map.Values)
            {
                val.SetScale(v);
            }
        }

        /// <summary>
        /// ソーティングレイヤー名を変更します
        /// </summary>
        /// <param name="layer"></param>
        public override void SetSortingLayerName(string layer)
        {
            // The sorting layer goes to every image child, as with SetScale.
            foreach (IILObject val in Map.Values)
            {
                val.SetSortingLayerName(layer);
            }
        }

        /// <summary>
        /// Every image child gets the material, whether it is shown or not.
        /// </summary>
        public override void ChangeMaterial(Material mat)
        {
            foreach (IILObject val in Map.Values)
            {
                val.ChangeMaterial(mat);
            }
        }
    }
}
