/*
 * Shows one of several ObjButton children at a time, steps through them with direction keys, and
 * can show optional arrow buttons. Create groups the attribute list by attr1. The keys "&L"/"&U"
 * and "&R"/"&D" become the two arrows, and every other key becomes a selectable button whose name
 * is appended to objArray in creation order. PushArrow only shows the matching arrow pressed.
 * ReleaseArrow computes the neighbouring index, wrapping or clamping according to bRotate, and
 * RotateButton then swaps the shown button and reports MOVE. Pointer push and release reach only
 * the current button, and child actions are reported again with this object's name in front.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;


namespace ImageLayoutLib.Object
{
    public class ObjRoundButton : IILObject
    {
        /// <summary>
        /// The selectable buttons by name. The arrow buttons are not in it.
        /// </summary>
        private Dictionary<string, ObjButton> Map;
        /// <summary>
        /// The one button left visible. Pointer push and release are forwarded only to it.
        /// </summary>
        private ObjButton CurrentButton;
        /// <summary>
        /// Button names in creation order. The direction keys step through this array by index.
        /// </summary>
        private string[] objArray;
        /// <summary>
        /// Index of CurrentButton in objArray. It starts at 0, the first selectable button created.
        /// </summary>
        private int currentArrayIndex;

        /// <summary>
        /// Which key pair steps the selection. It is LR by default and set by SetRoundType.
        /// </summary>
        private ROUNDDIR roundDir;
        /// <summary>
        /// Arrow buttons: [0] comes from "&amp;L" or "&amp;U" and steps back, [1] comes from
        /// "&amp;R" or "&amp;D" and steps forward. Either may stay null.
        /// </summary>
        private ObjButton[] objArrow;
        private bool bActive;
        /// <summary>
        /// True means stepping past either end wraps around. False means the selection stops at the
        /// end.
        /// </summary>
        private bool bRotate = true;


        public enum ROUNDDIR
        {
            LR,
            UD
        }

        #region 生成関数

        static public GameObject Create(
            bool canvasmode, ImageLayout layout,string name, GameObject parent, List<Attr> info, Texture2D tex, Vector2 csize, float pri, int order)
        {

            // No entries means no object is made, and the caller gets null.
            if (info.Count == 0)
            {
                return null;
            }

            GameObject newobj = new GameObject(name);
            newobj.transform.SetParent(parent.transform);
            newobj.transform.localPosition = Vector3.zero;
            
            ObjRoundButton obj = newobj.AddComponent<ObjRoundButton>();
            obj.Map = new Dictionary<string, ObjButton>();
            obj.modeCanvas = canvasmode; 
            obj.nPriority = info[0].bi.pri;
            obj.imageLayout = layout;
            obj.objArrow = new ObjButton[2];
            obj.objArrow[0] = obj.objArrow[1] = null;

            Dictionary<string, List<Attr>> objMap = new Dictionary<string, List<Attr>>();
            int count = 0;
            // first marks the first entry of each attr1 group, so count rises once per distinct
            // name not starting with '&'. For example, attr1 values A, A, B, &L, &R give count 2.
            // attr1 must be non-empty, because its first character is read.
            bool first = false;
            foreach (Attr item in info)
            {
                first = false;
                if (!objMap.ContainsKey(item.attr1))
                {
                    objMap.Add(item.attr1, new List<Attr>());
                    first = true;
                }

                // attr2 becomes the image key inside the child button, and bi is kept.
                Attr tmp = new Attr();
                tmp.attr1 = item.attr2;
                tmp.attr2 = string.Empty;
                tmp.bi = item.bi;
                objMap[item.attr1].Add(tmp);

                if (item.attr1[0] != '&' && first)
                {
                    count++;
                }
            }

            // オブジェクト名配列の作成
            obj.objArray = new string[count];
            obj.CurrentButton = null;
            count = 0;
            // サブオブジェクト（ボタン）を生成
            foreach (string key in objMap.Keys)
            {
                GameObject child = ObjButton.Create(canvasmode, layout, key, parent, objMap[key], tex, csize, pri, order);
                child.transform.SetParent(newobj.transform);
                
                ObjButton subobj = child.GetComponent<ObjButton>();
                subobj.RegistActionCallback(obj.OnActionChild);

                // Arrow keys are matched exactly. If two keys fill the same slot, the one
                // enumerated later replaces the earlier one.
                if (key == "&L" || key == "&U")
                {
                    obj.objArrow[0] = subobj;
                }
                else if(key == "&R" || key == "&D")
                {
                    obj.objArrow[1] = subobj;
                }
                else
                {
                    obj.Map.Add(key, subobj);
                    // The first selectable button becomes current. count is still 0 at that point,
                    // so the starting index is 0.
                    if (obj.CurrentButton == null)
                    {
                        obj.CurrentButton = subobj;
                        obj.currentArrayIndex = count;
                    }

                    // オブジェクト名設定
                    obj.objArray[count] = key;
                    count++;
                }
            }

            // All selectable buttons except the current one start hidden. The arrows keep their
            // visibility.
            foreach (var val in obj.Map.Values)
            {
                if(val != obj.CurrentButton)
                {
                    val.Visible(false);
                }
            }

            obj.bVisible = true;
            obj.bEnable = true;
            obj.roundDir = ROUNDDIR.LR;

            return newobj;
        }

        #endregion
        /// <summary>
        /// 現在の選択項目を取得
        /// </summary>
        /// <returns></returns>
        public string GetCurrent()
        {
            // Returns the name of the shown button. For example, it returns "B" after one step
            // right from "A" in [A, B, C].
            return objArray[currentArrayIndex];
        }

        /// <summary>
        /// 現在の選択項目のインデックス
        /// </summary>
        /// <returns></returns>
        public int GetCurrentIndex()
        {
            return currentArrayIndex;
        }

        /// <summary>
        /// ボタンのローテートタイプを設定
        /// </summary>
        /// <param name="type"></param>
        public void SetRoundType(ROUNDDIR type)
        {
            roundDir = type;
        }

        /// <summary>
        /// 回転を行うかどうか
        /// </summary>
        /// <param name="rot"></param>
        public void SetRotateMode(bool rot)
        {
            bRotate = rot;
        }

        /// <summary>
        /// 使用可能状態の設定
        /// </summary>
        /// <param name="e"></param>
        public override void Enable(bool e)
        {
            // Only the selectable buttons follow the flag, so the arrows are neither enabled nor
            // disabled here. Disabling also drops focus.
            this.bEnable = e;

            // 子オブジェクトのEnableも更新
            foreach (ObjButton val in Map.Values)
            {
                val.Enable(e);
            }

            if(!e)
            {
                bActive = false;
            }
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

        /// <summary>
        /// 子供からアクションのコールバック
        /// </summary>
        /// <param name="act"></param>
        /// <param name="name"></param>
        public void OnActionChild(int player,ACTION act, string name)
        {
            if (ActionFunc != null)
            {
                // Children report as the round name, a dot, then the child name. For example,
                // round "Sel" and button "B" give "Sel.B".
                string newname = gameObject.name + "." + name;
                ActionFunc(player, act, newname);
            }
        }

        #region 入力のコールバック

        public override void CheckActive(int player, GameObject obj)
        {
            if (!bEnable)
            {
                return;
            }
            if (bDisableAtMotion && IsPlayMotion())
            {
                return;
            }

            // Hover is checked on every selectable button, hidden ones included.
            foreach (ObjButton val in Map.Values)
            {
                val.CheckActive(player, obj);
            }
        }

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

            // Only a hit on this object itself counts. The current button then receives its own
            // GameObject as the hit, so it treats the press as landing on itself.
            if (obj == this.gameObject)
            {
                CurrentButton.CheckPush(player, CurrentButton.gameObject);
            }
        }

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

            // Routed like CheckPush: only a hit on this object counts, and it reaches the current
            // button as a hit on itself.
            if (obj == this.gameObject)
            {
                CurrentButton.CheckRelease(player, CurrentButton.gameObject);
            }
        }

        #endregion
        /// <summary>
        /// 子オブジェクトの検索
        /// </summary>
        /// <param name="name">オブジェクト名(親からのパス)</param>
        /// <returns>検索結果</returns>
        public override IILObject FindChild(string[] name)
        {
            // Walks the path as ObjRadio does. Arrow buttons cannot be reached because they are
            // not in Map.
            if (name.Length == 0)
            {
                return null;
            }
            if (!Map.ContainsKey(name[0]))
            {
                return null;
            }
            if (name.Length == 1)
            {
                return Map[name[0]];
            }

            string[] newname = new string[name.Length - 1];
            System.Array.Copy(name, 1, newname, 0, newname.Length);
            return Map[name[0]].FindChild(newname);
        }

        public override List<IILObject> FindChildArray(string[] name)
        {
            // An empty path lists the selectable buttons, without the arrows. Otherwise the rest
            // of the path goes to the named button.
            if (name.Length == 0)
            {
                List<IILObject> ret = new List<IILObject>();
                foreach (ObjButton val in Map.Values)
                {
                    ret.Add(val);
                }
                return ret;
            }
            if (!Map.ContainsKey(name[0]))
            {
                return null;
            }

            string[] newname = new string[name.Length - 1];
            System.Array.Copy(name, 1, newname, 0, newname.Length);
            return Map[name[0]].FindChildArray(newname);
        }

        public override void SetActive(bool active)
        {
            // The focus is stored so that SetCurrent can give a newly chosen button the same
            // state.
            bActive = active;

            // Every other button is deactivated, so at most the current one shows focus.
            foreach (ObjButton val in Map.Values)
            {
                if (val != CurrentButton)
                {
                    val.SetActive(false);
                }
            }

            if (CurrentButton != null)
            {
                CurrentButton.SetActive(active);
            }

            // The arrows mirror focus: "H" when focused, "N" otherwise.
            for(int i=0;i<2;i++)
            {
                if(objArrow[i] != null)
                {
                    if (active)
                    {
                        objArrow[i].SetActive("H", "N");
                    }
                    else
                    {
                        objArrow[i].SetActive("N", "N");
                    }
                }
            }
        }

        /// <summary>
        /// ラウンドボタンの矢印を表示するか
        /// </summary>
        /// <param name="show"></param>
        public void ShowArrow(bool show)
        {
            // Shows or hides both arrows. The selection and focus are unaffected.
            if(objArrow[0] != null)
            {
                objArrow[0].Visible(show);
            }
            if(objArrow[1] != null)
            {
                objArrow[1].Visible(show);
            }
        }

        /// <summary>
        /// 方向キーによる押しアクション
        /// </summary>
        /// <param name="player">プレイヤー番号</param>
        /// <param name="dir">方向</param>
        /// <returns></returns>
        public override bool PushArrow(int player,InputGroup.LINK dir)
        {
            // Returns false when disabled, when a motion blocks input, or for a key on the other
            // axis. Other keys return true.
            if (!bEnable)
            {
                return false;
            }
            if (bDisableAtMotion && IsPlayMotion())
            {
                return false;
            }

            switch (roundDir)
            {
                // Pressing only changes the arrow's look. The selection moves on release, in
                // ReleaseArrow.
                case ROUNDDIR.LR:
                    switch (dir)
                    {
                        case InputGroup.LINK.UP:
                        case InputGroup.LINK.DOWN:
                            return false;

                        case InputGroup.LINK.LEFT:
                            if (objArrow[0] != null)
                            {
                                objArrow[0].SetActive("P", "N");
                            }
                            break;

                        case InputGroup.LINK.RIGHT:
                            if (objArrow[1] != null)
                            {
                                objArrow[1].SetActive("P", "N");
                            }
                            break;
                    }

                    break;

                case ROUNDDIR.UD:
                    switch (dir)
                    {
                        case InputGroup.LINK.LEFT:
                        case InputGroup.LINK.RIGHT:
                            return false;

                        case InputGroup.LINK.UP:
                            if (objArrow[0] != null)
                            {
                                objArrow[0].SetActive("P", "N");
                            }
                            break;

                        case InputGroup.LINK.DOWN:
                            if (objArrow[1] != null)
                            {
                                objArrow[1].SetActive("P", "N");
                            }
                            break;
                    }

                    break;
            }

            return true;
        }

        /// <summary>
        /// 方向キーによる開放アクション
        /// </summary>
        /// <param name="player">プレイヤー番号</param>
        /// <param name="dir">方向</param>
        /// <returns></returns>
        public override bool ReleaseArrow(int player, InputGroup.LINK dir)
        {
            if (!bEnable)
            {
                return false;
            }
            if (bDisableAtMotion && IsPlayMotion())
            {
                return false;
            }

            // Works on a copy of the index, and the selection changes only if the copy ends up
            // different. Example with objArray [A, B, C] at index 0: LEFT with bRotate gives 2.
            // Without bRotate it clamps to 0 and nothing moves.
            int next = currentArrayIndex;

            switch (roundDir)
            {
                case ROUNDDIR.LR:
                    switch (dir)
                    {
                        case InputGroup.LINK.UP:
                        case InputGroup.LINK.DOWN:
                            return false;

                        case InputGroup.LINK.LEFT:
                            next--;
                            if (bRotate)
                            {
                                if (next < 0)
                                {
                                    next = objArray.Length - 1;
                                }
                            }
                            else
                            {
                                if (next < 0)
                                {
                                    next = 0;
                                }
                            }
                            // On release the arrow goes from the press look back to hover, whether
                            // or not the index moved.
                            if (objArrow[0] != null)
                            {
                                objArrow[0].SetActive("H", "N");
                            }
                            break;

                        case InputGroup.LINK.RIGHT:
                            next++;
                            if (bRotate)
                            {
                                if (next >= objArray.Length)
                                {
                                    next = 0;
                                }
                            }
                            else
                            {
                                if (next >= objArray.Length)
                                {
                                    next = objArray.Length - 1;
                                }
                            }
                            if (objArrow[1] != null)
                            {
                                objArrow[1].SetActive("H", "N");
                            }
                            break;
                    }

                    break;

                case ROUNDDIR.UD:
                    switch (dir)
                    {
                        case InputGroup.LINK.LEFT:
                        case InputGroup.LINK.RIGHT:
                            return false;

                        // Uses the same stepping as LEFT and RIGHT, on the vertical keys.
                        case InputGroup.LINK.UP:
                            next--;
                            if (bRotate)
                            {
                                if (next < 0)
                                {
                                    next = objArray.Length - 1;
                                }
                            }
                            else
                            {
                                if (next < 0)
                                {
                                    next = 0;
                                }
                            }
                            if (objArrow[0] != null)
                            {
                                objArrow[0].SetActive("H", "N");
                            }
                            break;

                        case InputGroup.LINK.DOWN:
                            next++;
                            if (bRotate)
                            {
                                if (next >= objArray.Length)
                                {
                                    next = 0;
                                }
                            }
                            else
                            {
                                if (next >= objArray.Length)
                                {
                                    next = objArray.Length - 1;
                                }
                            }
                            if (objArrow[1] != null)
                            {
                                objArrow[1].SetActive("H", "N");
                            }
                            break;
                    }

                    break;
            }

            // 変更アリ
            if (next != currentArrayIndex)
            {
                // Reached only when next differs. With a single item, wrapping lands back on 0, so
                // no MOVE is reported.
                RotateButton(player, next);
            }

            // Returns true even when the index is unchanged, since the key was on this button's
            // axis.
            return true;
        }

        /// <summary>
        /// インデックスのボタンに切り替えます
        /// </summary>
        /// <param name="next">インデックス</param>
        void RotateButton(int player,int next)
        {
            // next must be a valid index into objArray, and its name is then looked up in Map.
            CurrentButton = Map[objArray[next]];
            foreach (ObjButton val in Map.Values)
            {
                if (val != CurrentButton)
                {
                    val.SetActive(false);
                    val.Visible(false);
                }
            }

            // The new button is made active and visible regardless of bActive.
            if (CurrentButton != null)
            {
                CurrentButton.SetActive(true);
                CurrentButton.Visible(true);
            }

            currentArrayIndex = next;

            if (ActionFunc != null)
            {
                // MOVE is reported under this object's own name, not a child's. GetCurrent gives
                // the new selection.
                ActionFunc(player, ACTION.MOVE, gameObject.name);
            }
        }

        /// <summary>
        /// スケールをセットします
        /// </summary>
        /// <param name="v"></param>
        public override void SetScale(Vector3 v)
        {
            foreach (var val in Map.Values)
            {
                val.SetScale(v);
            }
        }

        /// <summary>
        /// マテリアルを変更します
        /// </summary>
        /// <param name="mat"></param>
        public override void ChangeMaterial(Material mat)
        {
            foreach (var val in Map.Values)
            {
                val.ChangeMaterial(mat);
            }
        }

        /// <summary>
        /// 現在のオブジェクトをセットする(名前)
        /// </summary>
        /// <param name="name"></param>
        public void SetCurrent(string name)
        {
            // A linear search by name. An unknown name leaves the selection unchanged.
            for(int i=0;i<objArray.Length;i++)
            {
                if(objArray[i] == name)
                {
                    SetCurrent(i);
                    break;
                }
            }
        }

        /// <summary>
        /// 現在のオブジェクトをセットする(インデックス)
        /// </summary>
        /// <param name="idx"></param>
        public void SetCurrent(int idx)
        {
            // Indexes at or past the end are ignored.
            if (idx >= objArray.Length)
            {
                return;
            }

            // 現在のセットするボタンを取得
            this.CurrentButton = Map[objArray[idx]];
            currentArrayIndex = idx;

            //  表示ー＞現在ボタン・それ以外は非表示
            foreach (ObjButton val in Map.Values)
            {
                if (val != CurrentButton)
                {
                    val.SetActive(false);
                    val.Visible(false);
                }
                else
                {
                    // Unlike RotateButton, the chosen button takes the stored focus state and no
                    // MOVE is reported.
                    val.SetActive(bActive);
                    val.Visible(true);
                }
            }
        }
    }
}
