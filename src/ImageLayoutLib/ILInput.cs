/*
 * Keeps one shared record of held, just-pushed and just-released flags for six logical keys per
 * player, and feeds player 0 from the keyboard. Create builds or resizes the instance. Update must
 * then run once per frame (InputManager does this) to clear the one-frame flags and poll keys.
 * Callers read the result through IsPush, IsPressed and IsRelease. Keys that any player holds
 * tagged with the PIM device are left out of keyboard polling.
 */
using UnityEngine;

namespace ImageLayoutLib {
    /// <summary>
    /// 簡易UI操作インタフェース
    /// </summary>
    public class ILInput
    {
	    private enum DEVICE {
		    NONE,
		    DEFAULT,
		    PIM
	    }
	    /// <summary>
	    /// 登録済みキー名
	    /// </summary>
	    public enum KEY {
		    UP,
		    DOWN,
		    LEFT,
		    RIGHT,
		    DECIDE,
		    CANCEL,
	    }
	    /// <summary>
	    /// インスタンス
	    /// </summary>
	    public static ILInput Instance = null;
	    /// <summary>
	    /// Per-player arrays indexed by KEY; device records which source set each key so keyboard
	    /// polling can skip keys tagged PIM.
	    /// </summary>
	    private struct STATE
	    {
		    public bool[] state;
		    public bool[] push;
		    public bool[] release;
		    public DEVICE[] device;
	    }
	    private STATE[] State;
	    /// <summary>
	    /// Unity key names in the same order as KEY, so (int)KEY indexes this array and the STATE
	    /// arrays alike.
	    /// </summary>
	    private string[] DefKeyName = {"up", "down", "left", "right",  "return", "escape" };
	    /// <summary>
	    /// プレイヤー数
	    /// </summary>
	    public int PlayerCount = 0;
	    private bool enableDefault = false;
	    private DEVICE[] devicePIM;
	    private ILInput( int count )
	    {
		    SetPlayerCount(count);
			enableDefault = true;
	    }
		/// <summary>
		/// インスタンスを作成し、プレイヤー数をセットする
		/// </summary>
		public static ILInput Create(int count)
		{
			if (Instance == null) {
				Instance = new ILInput(count);
			} else {
				Instance.SetPlayerCount(count);
			}
			Instance.enableDefault = true;
			return Instance;
		}
		/// <summary>
		/// プレイヤー数をセットする
		/// </summary>
		public void SetPlayerCount( int cnt )
	    {
		    // Arrays are rebuilt only when the count changes, so calling Create again with the
		    // same count keeps the current key states.
		    if( PlayerCount != cnt )
		    {
			    PlayerCount = cnt;
				// リセット実行
				enableDefault = true;
			    State = new STATE[PlayerCount];
			    int sz = DefKeyName.Length;
			    for(int i = 0;i < PlayerCount;i++ ) {
				    State[i].state = new bool[sz];
				    State[i].push = new bool[sz];
				    State[i].release = new bool[sz];
				    State[i].device = new DEVICE[sz];
				    for( int j = 0;j < sz;j++ ) {
					    State[i].state[j] = false;
					    State[i].push[j] = false;
					    State[i].release[j] = false;
					    State[i].device[j] = DEVICE.NONE;
				    }
			    }
				devicePIM = new DEVICE[sz];
				for(int i = 0;i < sz;i++ ) {
					devicePIM[i] = DEVICE.NONE;
				}
		    }
	    }
	    /// <summary>
	    /// 押下チェック
	    /// </summary>
	    public bool IsPush(int player, KEY key )
	    {
		    // Out-of-range players read as not pressed instead of throwing.
		    if( player < 0 || player >= PlayerCount ) {
			    return false;
		    }
		    return State[player].push[(int)key];
	    }
	    /// <summary>
	    /// 放上チェック
	    /// </summary>
	    public bool IsRelease(int player, KEY key )
	    {
		    if( player < 0 || player >= PlayerCount ) {
			    return false;
		    }
		    return State[player].release[(int)key];
	    }
	    /// <summary>
	    /// 押下維持チェック
	    /// </summary>
	    public bool IsPressed(int player, KEY key )
	    {
		    if( player < 0 || player >= PlayerCount ) {
			    return false;
		    }
		    return State[player].state[(int)key];
	    }
		/// <summary>
		/// ILEの範囲外を組み込みボタンで操作可能にする
		/// </summary>
		public void EnableDefault( bool e )
		{
			enableDefault = e;
		}
		/// <summary>
		/// プレイヤーの状態をクリアする
		/// </summary>
		public void ResetInput(int player)
		{
			if( player < PlayerCount ) {
				int sz = DefKeyName.Length;
				for( int j = 0;j < sz;j++ ) {
					State[player].state[j] = false;
					State[player].release[j] = false;
					State[player].push[j] = false;
					State[player].device[j] = DEVICE.NONE;
				}
			}
		}
		/// <summary>
		/// 更新処理
		/// </summary>
	    public void Update()
	    {
		    // Push and release are edge flags: cleared here first, they stay true only for the
		    // frame in which the change was seen.
		    for( int i = 0;i < PlayerCount;i++ ) {
			    for( int j = 0;j < DefKeyName.Length;j++ ) {
				    State[i].push[j] = false;
				    State[i].release[j] = false;
			    }
		    }

		    // The keyboard branch uses State[0] and devicePIM, so it relies on SetPlayerCount
		    // having built them for at least one player.
		    if( enableDefault ) {
				for (int i = 0; i < DefKeyName.Length; i++)
				{
					devicePIM[i] = DEVICE.NONE;
				}
				for( int p = 0;p < PlayerCount;p++ ) {
					for (int j = 0; j < DefKeyName.Length; j++)
					{
						if (State[p].device[j] == DEVICE.PIM) {
							devicePIM[j] = State[p].device[j];
						}
					}
				}
			    // Because of the break, only the first key whose state changes is handled, so at
			    // most one push or release is recorded per frame; pressing up and return together
			    // registers up now and return on a later frame.
			    for( int i = 0;i < DefKeyName.Length;i++ ) {
				    if (devicePIM[i] != DEVICE.NONE)
				    {
					    continue;
				    }
				    if( State[0].state[i] ) {
					    if( !Input.GetKey( DefKeyName[i] ) ) {
						    State[0].state[i] = false;
						    State[0].release[i] = true;
						    State[0].device[i] = DEVICE.NONE;
						    break;
					    }
				    }
				    else {
					    if( Input.GetKey( DefKeyName[i] ) ) {
						    State[0].state[i] = true;
						    State[0].push[i] = true;
						    State[0].device[i] = DEVICE.DEFAULT;
						    break;
					    }
				    }
			    }
		    }
	    }
    }
}
