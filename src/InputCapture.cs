/*
 * Records mouse and selected key input frame by frame and plays it back. During a replay, code
 * that reads input through the static getters here, instead of through Input, sees the recorded
 * state. Capture appends one Node per event, stamped with a frame counter that Update advances.
 * Replay walks the same list and applies every node whose frame equals the counter. Recordings are
 * saved to and loaded from JSON files. Only one instance is kept: Awake destroys any later copy,
 * and the static methods act on the kept one.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

public class InputCapture : MonoBehaviour
{
	//マウス座標リプレイ用
	struct ReplayInfo
	{
		/// <summary>
		/// Allocates fresh arrays and clears all state. The 512-entry arrays are indexed by a
		/// KeyCode's integer value. Up and down flags last one frame, while mouse and key hold
		/// their state until the matching up event.
		/// </summary>
		public void Reset()
		{
			mouse_pos.x = 0;
			mouse_pos.y = 0;
			mouse_up = new bool[2];			//true:フレーム中に押された
			mouse_down = new bool[2];
			mouse = new bool[2];
			for( int i=0; i<2; ++i ){
				mouse_up[i] = false;
				mouse_down[i] = false;
				mouse[i] = false;
			}
			wheel = 0;
			key_up = new bool[512];
			key_down = new bool[512];
			key = new bool[512];
			for( int i=0; i<512; ++i ){
				key_up[i] = false;
				key_down[i] = false;
				key[i] = false;
			}
		}
		public Vector2 mouse_pos;
		public bool[] mouse_up;
		public bool[] mouse_down;
		public float wheel;
		public bool[] key_up;
		public bool[] key_down;
		public bool[] mouse;
		public bool[] key;
	}


	/// <summary>
	/// The static getters dereference this directly, so they require an instance to exist in the
	/// scene.
	/// </summary>
	private static InputCapture Instance = null;

	/// <summary>
	/// Frame counter shared by capture and replay; capture stamps it on each node, and replay
	/// compares nodes against it.
	/// </summary>
	uint passFrame;
	bool execCapture;
	List<Node> listCapture = null;
	bool replayCapture;
	int currentReplayIndex;
	/// <summary>
	/// When true, replay jumps over frames that have no recorded input.
	/// </summary>
	bool replaySkipFrame;

	GameObject objCursor;
	GameObject objRec;

	ReplayInfo replayInfo;
	Vector2 beforeCursor;

	/// <summary>
	/// Only these keys are recorded; the Ctrl keys also hold back frame skipping during replay.
	/// </summary>
	static KeyCode[] CapKeyTable =
	{
		KeyCode.A,
		KeyCode.LeftControl,
		KeyCode.RightControl,
	};



	private void Awake()
	{
		if( Instance != null ){
			GameObject.Destroy( this.gameObject );
			return;
		}
		Instance = this;
		execCapture = false;
		replayCapture = false;
		replaySkipFrame = false;
		replayInfo.Reset();
	}

	void Start () {
		objCursor = this.transform.Find("Cursor").gameObject;
		objRec = this.transform.Find("Rec").gameObject;
		objCursor.SetActive( false );
		objRec.SetActive( false );
	}

	void Update () {
		// Cursor moves are recorded only when the position changes. The counter is incremented
		// after all events, so every event of one frame shares its number.
		if( execCapture ){
			Vector2 cur = GetCursorWorldPos();
			if( beforeCursor != cur ){
				AddNode( InputType.MouseMove, cur );
				beforeCursor = cur;
			}
			for( int i=0; i<2; ++i ){
				if( Input.GetMouseButtonUp(i) ){
					AddNode( InputType.MouseUp, i );
				}
				if( Input.GetMouseButtonDown(i) ){
					AddNode( InputType.MouseDown, i );
				}
			}
			float wheel = Input.GetAxis("Mouse ScrollWheel");
			if( wheel != 0.0f ){
				AddNode( InputType.Wheel, wheel );
			}
			foreach(KeyCode k in CapKeyTable){
				if( Input.GetKeyUp(k) ){
					AddNode( InputType.KeyUp, (float)k );
				}
				if( Input.GetKeyDown(k) ){
					AddNode( InputType.KeyDown, (float)k );
				}
			}
			passFrame++;
		}
		if( replayCapture ){
			// One-frame flags are cleared before this frame's nodes are applied, while held button
			// and key state carries over.
			if( listCapture.Count > currentReplayIndex ){
				for( int i=0; i<2; ++i ){
					replayInfo.mouse_up[i] = false;
					replayInfo.mouse_down[i] = false;
				}
				replayInfo.wheel = 0;
				for( int i=0; i<512; ++i ){
					replayInfo.key_up[i] = false;
					replayInfo.key_down[i] = false;
				}
				// Consumes every node stamped with the current frame, in recorded order.
				while( listCapture.Count > currentReplayIndex &&
						listCapture[ currentReplayIndex ].frame == passFrame ){
					switch( listCapture[currentReplayIndex].type ){
						case InputType.MouseMove:
							replayInfo.mouse_pos.x = listCapture[currentReplayIndex].ex1;
							replayInfo.mouse_pos.y = listCapture[currentReplayIndex].ex2;
							if( objCursor != null ){
								objCursor.transform.localPosition = replayInfo.mouse_pos;
							}
							break;
						case InputType.MouseUp:
							replayInfo.mouse_up[ (int)listCapture[currentReplayIndex].ex1 ] = true;
							replayInfo.mouse[ (int)listCapture[currentReplayIndex].ex1 ] = false;
							break;
						case InputType.MouseDown:
							replayInfo.mouse_down[ (int)listCapture[currentReplayIndex].ex1 ] = true;
							replayInfo.mouse[ (int)listCapture[currentReplayIndex].ex1 ] = true;
							break;
						case InputType.Wheel:
							replayInfo.wheel = listCapture[currentReplayIndex].ex1;
							break;
						case InputType.KeyUp:
							replayInfo.key_up[ (int)listCapture[currentReplayIndex].ex1 ] = true;
							replayInfo.key[ (int)listCapture[currentReplayIndex].ex1 ] = false;
							break;
						case InputType.KeyDown:
							replayInfo.key_down[ (int)listCapture[currentReplayIndex].ex1 ] = true;
							replayInfo.key[ (int)listCapture[currentReplayIndex].ex1 ] = true;
							break;
					}
					currentReplayIndex++;
				}
			}else{
				// The list is used up, so the replay ends.
				StopReplay();
			}
			passFrame++;
			// When skipping is on, the counter jumps straight to the next node's frame unless a
			// Ctrl key is held or released in the replayed state. Example: with the counter at 121
			// and the next node at frame 300, the next Update applies that node instead of waiting
			// 179 frames.
			if( replaySkipFrame && listCapture.Count > currentReplayIndex ){
				if( !GetKey( KeyCode.LeftControl ) && !GetKeyUp( KeyCode.LeftControl ) &&
					!GetKey( KeyCode.RightControl ) && !GetKeyUp( KeyCode.RightControl ) ){
					passFrame = listCapture[currentReplayIndex].frame;
				}
			}
		}
	}

	/// <summary>
	/// Each getter returns the replayed state during a replay and the live Input value otherwise.
	/// </summary>
	public static bool GetMouseButtonUp(int idx)
	{
		if( Instance.replayCapture ){
			return Instance.replayInfo.mouse_up[idx];
		}else{
			return Input.GetMouseButtonUp(idx);
		}
	}

	public static bool GetMouseButtonDown(int idx)
	{
		if( Instance.replayCapture ){
			return Instance.replayInfo.mouse_down[idx];
		}else{
			return Input.GetMouseButtonDown(idx);
		}
	}
	public static bool GetMouseButton(int idx)
	{
		if( Instance.replayCapture ){
			return Instance.replayInfo.mouse[idx];
		}else{
			return Input.GetMouseButton(idx);
		}
	}
	public static float GetMouseWheel()
	{
		if( Instance.replayCapture ){
			return Instance.replayInfo.wheel;
		}else{
			return Input.GetAxis("Mouse ScrollWheel");
		}
	}
	public static bool GetKeyUp(KeyCode k)
	{
		int idx = (int)k;
		if( Instance.replayCapture ){
			return Instance.replayInfo.key_up[idx];
		}else{
			return Input.GetKeyUp(k);
		}
	}
	public static bool GetKeyDown(KeyCode k)
	{
		int idx = (int)k;
		if( Instance.replayCapture ){
			return Instance.replayInfo.key_down[idx];
		}else{
			return Input.GetKeyDown(k);
		}
	}
	public static bool GetKey(KeyCode k)
	{
		int idx = (int)k;
		if( Instance.replayCapture ){
			return Instance.replayInfo.key[idx];
		}else{
			return Input.GetKey(k);
		}
	}

	public static Vector2 GetCursorWorldPos()
	{
		if( Instance.replayCapture ){
			return Instance.replayInfo.mouse_pos;
		}else{
			return Camera.main.ScreenToWorldPoint( Input.mousePosition );
		}
	}
	/// <summary>
	/// Replayed positions are stored in world space, so they are converted back to screen
	/// coordinates.
	/// </summary>
	public static Vector2 GetCursorPos()
	{
		if( Instance.replayCapture ){
			return Camera.main.WorldToScreenPoint( Instance.replayInfo.mouse_pos );
		}else{
			return Input.mousePosition;
		}
	}


	/// <summary>
	/// Starts a new recording at frame 0, stores the current cursor as the first node so a replay
	/// begins from it, and shows the recording marker.
	/// </summary>
	public static bool StartCapture()
	{
		if( Instance == null ){
			return false;
		}
		Instance.listCapture = new List<Node>();
		Instance.passFrame = 0;
		Instance.execCapture = true;
		Instance.beforeCursor = GetCursorWorldPos();
		Instance.AddNode( InputType.MouseMove, Instance.beforeCursor );
		if( Instance.objRec != null ){
			Instance.objRec.SetActive(true);
		}

		return true;
	}

	public static bool StopCapture()
	{
		if( Instance == null ){
			return false;
		}
		Instance.execCapture = false;
		if( Instance.objRec != null ){
			Instance.objRec.SetActive(false);
		}

		return true;
	}

	/// <summary>
	/// These overloads carry a button index, wheel delta or key code in ex1; the Vector2 overload
	/// stores a cursor position in ex1 and ex2.
	/// </summary>
	private void AddNode(InputType type, float ex)
	{
		Node node = new Node();
		node.frame = passFrame;
		node.type = type;
		node.ex1 = ex;
		node.ex2 = 0;
		Instance.listCapture.Add( node );
	}
	private void AddNode(InputType type, float ex1, float ex2)
	{
		Node node = new Node();
		node.frame = passFrame;
		node.type = type;
		node.ex1 = ex1;
		node.ex2 = ex2;
		Instance.listCapture.Add( node );
	}
	private void AddNode(InputType type, Vector2 v)
	{
		Node node = new Node();
		node.frame = passFrame;
		node.type = type;
		node.ex1 = v.x;
		node.ex2 = v.y;
		Instance.listCapture.Add( node );
	}

	private enum InputType
	{
		MouseMove,
		MouseUp,
		MouseDown,
		Wheel,
		KeyUp,
		KeyDown,
	}

	/// <summary>
	/// Serializable so that JsonUtility can write lists of it.
	/// </summary>
	[Serializable]
	struct Node
	{
		public uint frame;
		public InputType type;
		public float ex1;
		public float ex2;
	}

	public static bool isCapturing()
	{
		if( Instance == null ){
			return false;
		}else{
			return Instance.execCapture;
		}
	}
	public static bool isReplaying()
	{
		if( Instance == null ){
			return false;
		}else{
			return Instance.replayCapture;
		}
	}

	public static void SaveCapture( string filename )
	{
		if( Instance == null ){
			return;
		}

		LapList w = new LapList();
		w.list = Instance.listCapture;
		string json = JsonUtility.ToJson(w);
		File.WriteAllText( filename, json );
	}

	/// <summary>
	/// JsonUtility serializes objects rather than bare lists, so the list is wrapped in this class.
	/// </summary>
	[System.Serializable]
	private class LapList
	{
		public List<Node> list;
	}

	/// <summary>
	/// Loads a recording, replacing any captured list, and replays it from frame 0 with skipping
	/// off and the cursor marker shown.
	/// </summary>
	public static void ReplayCapture( string filename )
	{
		if( Instance == null ){
			return;
		}

		string j = File.ReadAllText( filename );
		if( j == null ){
			return;
		}
		LapList w = JsonUtility.FromJson<LapList>(j);
		Instance.listCapture = w.list;
		Instance.passFrame = 0;
		Instance.replayCapture = true;
		Instance.currentReplayIndex = 0;
		// Nothing is held at the start, whatever the last replay ended with.
		Instance.replayInfo.Reset();
		Instance.replaySkipFrame = false;
		if( Instance.objCursor != null ){
			Instance.objCursor.SetActive( true );
		}
	}

	public static void StopReplay()
	{
		if( Instance == null ){
			return;
		}
		Instance.replayCapture = false;
		if( Instance.objCursor != null ){
			Instance.objCursor.SetActive(false);
		}
	}

	/// <summary>
	/// Can be toggled during a replay, because the skip check runs on every Update.
	/// </summary>
	public static void ReplaySkipEmptyFrame( bool enable )
	{
		if( Instance == null ){
			return;
		}
		Instance.replaySkipFrame = enable;
	}
	public static bool GetReplaySkipEmptyMode()
	{
		if( Instance == null ){
			return false;
		}
		return Instance.replaySkipFrame;
	}
}
