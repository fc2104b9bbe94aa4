/*
 * Creates a GameObject holding this component and the shared ILInput instance, then advances
 * ILInput once per frame from Unity's Update so its edge flags stay current.
 */
using UnityEngine;

namespace ImageLayoutLib
{
	/// <summary>
	/// 簡易UI操作マネージャー
	/// </summary>
    public class InputManager : MonoBehaviour
	{
		/// <summary>
		/// ヒエラルキーを作り簡易UI操作インタフェースを作成します
		/// </summary>
	    public static GameObject Create(int count)
	    {
		    GameObject obj = new GameObject("InputManager");
		    obj.AddComponent<InputManager>();
		    ILInput.Create(count);
		    return obj;
	    }
	    // Use this for initialization
	    void Start () {

	    }
		
		void Update () {
			if (ILInput.Instance != null) {
				ILInput.Instance.Update();
			}
		}
	}
}
