/*
 * Groups several check boxes into a radio set that keeps one of them checked and forwards input to
 * all of them. Create splits the attribute list by attr1, builds one ObjCheckBox per group in
 * radio mode, and checks the first one built. The input callbacks pass through to every box. After
 * a push, a box that has just become checked becomes CheckedObj, and all the others are cleared
 * with SetCheck(false). Child actions are reported again with the radio's name in front.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

namespace ImageLayoutLib.Object
{
    public class ObjRadio : IILObject
    {
        /// <summary>
        /// The check boxes, keyed by their attr1 group name.
        /// </summary>
        private Dictionary<string, ObjCheckBox> Map;
        /// <summary>
        /// The box treated as selected. CheckPush compares it before and after a push to detect a
        /// change.
        /// </summary>
        private ObjCheckBox CheckedObj;

        #region 生成関数

        static public GameObject Create(
            bool canvasmode, ImageLayout layout, string name, GameObject parent, List<Attr> info, Texture2D tex, Vector2 csize, float pri, int order)
        {
            // No entries means no object is made, and the caller gets null.
            if (info.Count == 0)
            {
                return null;
            }

            GameObject newobj = new GameObject(name);
            newobj.transform.SetParent(parent.transform);
            ObjRadio obj = newobj.AddComponent<ObjRadio>();
            obj.Map = new Dictionary<string, ObjCheckBox>();
            obj.modeCanvas = canvasmode;
            obj.nPriority = info[0].bi.pri;
            obj.imageLayout = layout;

            // id -> name
            Dictionary<string, List<Attr>> objMap = new Dictionary<string, List<Attr>>();
            // An entry's attr1 picks the box, and its attr2 becomes the image key inside that box.
            // For example, (attr1 "A", attr2 "N") and (attr1 "A", attr2 "H") give box "A" with
            // images "N" and "H". bi is kept unchanged.
            foreach (Attr item in info)
            {
                if (!objMap.ContainsKey(item.attr1))
                {
                    objMap.Add(item.attr1, new List<Attr>());
                }

                Attr tmp = new Attr();
                tmp.attr1 = item.attr2;
                tmp.attr2 = string.Empty;
                tmp.bi = item.bi;
                objMap[item.attr1].Add(tmp);
            }

            obj.CheckedObj = null;
            // サブオブジェクト（チェックボックス）を生成
            foreach (string key in objMap.Keys)
            {
                // Each box is created under parent and then moved under the radio. Its actions
                // come back through OnActionChild.
                GameObject child = ObjCheckBox.Create(canvasmode, layout, key, parent, objMap[key], tex, csize, pri, order);
                child.transform.SetParent(newobj.transform);
                ObjCheckBox check = child.GetComponent<ObjCheckBox>();
                check.SetRadioMode();
                check.RegistActionCallback(obj.OnActionChild);
                obj.Map.Add(key, check);

                // The first box the dictionary enumerates becomes the initial selection.
                if (obj.CheckedObj == null)
                {
                    obj.CheckedObj = check;
                }
            }

            // 先頭のチェックボックスをオンにする
            if(obj.CheckedObj != null)
            {
                obj.CheckedObj.SetCheck(true);
            }

            obj.bVisible = true;
            obj.bEnable = true;

            return newobj;
        }

        #endregion

        /// <summary>
        /// 使用可能状態の設定
        /// </summary>
        /// <param name="e"></param>
        public override void Enable(bool e)
        {
            // The flag is passed on to every box as well.
            this.bEnable = e;

            // 子オブジェクトのEnableも更新
            foreach (ObjCheckBox val in Map.Values)
            {
                val.Enable(e);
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

        public void OnActionChild(int player, ACTION act, string name)
        {
            if(ActionFunc != null)
            {
                // Names are chained: radio "R" with box "A" reports "R.A".
                string newname = gameObject.name + "." + name;
                ActionFunc(player, act, newname);
            }
        }

        #region 入力関係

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

            // Every box checks the hit for itself, and nothing is filtered here.
            foreach (ObjCheckBox val in Map.Values)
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

            // Each box's state is compared before and after its own CheckPush. If several boxes
            // turn on in one call, the last one enumerated wins.
            var oldobj = CheckedObj;
            foreach (ObjCheckBox val in Map.Values)
            {
                bool oldflg = val.IsChecked();
                val.CheckPush(player, obj);

                if (oldflg != val.IsChecked() && val.IsChecked())
                {
                    CheckedObj = val;
                }
            }
            // Once the selection moves, every other box is cleared, the previous selection
            // included, so exactly one stays checked.
            if (CheckedObj != oldobj)
            {
                foreach (ObjCheckBox val in Map.Values)
                {
                    if (CheckedObj != val)
                    {
                        val.SetCheck(false);
                    }
                }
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

            // The release goes to every box unchanged. Selection changes are settled during the
            // push.
            foreach (ObjCheckBox val in Map.Values)
            {
                val.CheckRelease(player, obj);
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
            // The path walks downward: ["A"] returns box "A", and ["A", "N"] asks box "A" for
            // ["N"]. An empty path or an unknown first name gives null.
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
            // An empty path lists all boxes. Otherwise the rest of the path goes to the named box,
            // so ["A"] asks box "A" with an empty path.
            if (name.Length == 0)
            {
                List<IILObject> ret = new List<IILObject>();
                foreach(ObjCheckBox val in Map.Values)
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

        /// <summary>
        /// スケールをセットします
        /// </summary>
        /// <param name="v"></param>
        public override void SetScale(Vector3 v)
        {
            // Scale, like the material below, goes to every box.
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
    }
}
