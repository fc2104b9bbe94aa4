/*
 * Arranges named layout objects in a Width-by-Height grid and moves one active cursor between
 * them. RegistNode looks each name up through ImageLayout and stores it at index y * Width + x.
 * SetActive chooses the active cell by name, by index or from the previous position. MoveCursor
 * then steps through the grid, switching objects through ChangeActive and IILObject.SetActive.
 * When a move hits an edge, the arrow press goes to the active object instead. Neighbouring groups
 * can be stored with SetLink, but nothing here moves the cursor between groups.
 */
using UnityEngine;
using ImageLayoutLib.Object;

namespace ImageLayoutLib
{
	/// <summary>
	/// 格子状に並べたオブジェクト間のカーソル移動
	/// </summary>
	public class InputGroup
	{
		/// <summary>
		/// 隣接方向
		/// </summary>
		public enum LINK {
			UP,
			DOWN,
			LEFT,
			RIGHT
		}
		private struct NODE
		{
			public IILObject obj;
			public string name;
		}
		private string groupName;
		private int Width;
		private int Height;
		private NODE[] Node;
		private ImageLayout imageLayout;
		/// <summary>
		/// Index of the active cell in Node, or -1 when none is active.
		/// </summary>
		private int activeIndex;
		protected InputGroup[] link;

		public InputGroup( string name, int w, int h, ImageLayout il )
		{
			groupName = name;
			activeIndex = -1;
			Width = Height = 0;
			imageLayout = null;
			// With a zero width or height, Node is left empty and link unset.
			if( w == 0 || h == 0 ) {
				Node = new NODE[0];
				link = new InputGroup[4];
				return;
			}
			Width = w;
			Height = h;
			imageLayout = il;
			Node = new NODE[w * h];
			for( int i = 0;i < w * h;i++ ) {
				Node[i].obj = null;
			}
			link = new InputGroup[4];
			for( int i = 0;i < 4;i++ ) {
				link[i] = null;
			}
		}
		/// <summary>
		/// グループ名取得
		/// </summary>
		public string GetGroupName()
		{
			return groupName;
		}
		/// <summary>
		/// 指定位置にオブジェクトを登録する
		/// </summary>
		public bool RegistNode( int x, int y, string name )
		{
			if( x < 0 || x >= Width ) {
				return false;
			}
			if( y < 0 || y >= Height ) {
				return false;
			}
			int idx = y * Width + x;
			IILObject o = imageLayout.FindObject(name);
			if( o == null ) {
				return false;
			}
			Node[idx].obj = o;
			Node[idx].name = name;
			return true;
		}
		/// <summary>
		/// 隣接グループをセットする
		/// </summary>
		public void SetLink( LINK dir, InputGroup n )
		{
			link[(int)dir] = n;
		}
		/// <summary>
		/// 隣接グループを取得する
		/// </summary>
		public InputGroup GetLink( LINK dir )
		{
			return link[(int)dir];
		}
		/// <summary>
		/// 名前を指定してアクティブにする、nullの場合は直前の位置
		/// </summary>
		public bool SetActive( string obj )
		{
			if( Node.Length == 0 ) {
				return false;
			}
			if( obj == null ) {
				// Clearing activeIndex first stops ChangeActive from deactivating the old cell
				// before reactivating it; if activation fails, the group is left with nothing
				// active.
				int idx = activeIndex;
				activeIndex = -1;
				if( idx < 0 || idx >= Node.Length ) {
					idx = 0;
				}
				if( ChangeActive(idx) ) {
					activeIndex = idx;
					return true;
				}
			}
			else {
				// Only the first cell with a matching name is tried; if its object cannot be
				// activated the search stops.
				for( int i = 0;i < Node.Length;i++ ) {
					if( Node[i].name == obj ) {
						if( ChangeActive(i) ) {
							activeIndex = i;
							return true;
						}
						break;
					}
				}
			}
			return false;
		}
		/// <summary>
		/// 番号を指定してアクティブにする
		/// </summary>
		public bool SetActive( int idx )
		{
			if( idx < 0 || idx >= Node.Length ) {
				return false;
			}
			if( Node[idx].obj != null && activeIndex != idx && ChangeActive(idx) ) {
				activeIndex = idx;
				return true;
			}
			return false;
		}
		/// <summary>
		/// 全てのアクティブ状態を解除する
		/// </summary>
		public void ResetActiveAll()
		{
			for( int i = 0;i < Node.Length;i++ ) {
				if( Node[i].obj != null ) {
					Node[i].obj.SetActive(false);
				}
			}
			activeIndex = -1;
		}
		/// <summary>
		/// アクティブなオブジェクト名を取得する
		/// </summary>
		public string GetActive()
		{
			if( activeIndex < 0 || activeIndex >= Node.Length ) {
				return null;
			}
			return Node[activeIndex].name;
		}
		/// <summary>
		/// カーソル移動
		/// </summary>
		public bool MoveCursor( int player, LINK dir )
		{
			if( activeIndex == -1 ) {
				return false;
			}
			int idx = activeIndex;
			// Cells are row-major; with Width 3 and Height 2, cell 4 (x 1, y 1) moves UP to 1,
			// LEFT to 3, RIGHT to 5, and DOWN stays at 4 because 7 is not below 6.
			switch( dir ) {
				case LINK.UP:
					if( idx >= Width ) {
						idx -= Width;
					}
					break;
				case LINK.DOWN:
					if( idx + Width < Width * Height ) {
						idx += Width;
					}
					break;
				case LINK.LEFT:
					if( idx > 0 && idx % Width > 0 ) {
						idx--;
					}
					break;
				case LINK.RIGHT:
					if( idx % Width < Width - 1 ) {
						idx++;
					}
					break;
			}
			// Moving onto an empty cell makes ChangeActive return false and leaves the cursor
			// where it was.
			if( idx != activeIndex ) {
				return ChangeActive(idx);
			}
			// At a grid edge the press goes to the active object through PushArrow.
			if( activeIndex != -1 ) {
				Node[activeIndex].obj.PushArrow(player, dir);
			}
			return false;
		}
		/// <summary>
		/// カーソル移動キーの放上
		/// </summary>
		public bool MoveCursorRelease( int player, LINK dir )
		{
			if( activeIndex == -1 ) {
				return false;
			}
			return Node[activeIndex].obj.ReleaseArrow(player, dir);
		}
		private bool ChangeActive( int next )
		{
			if( next < 0 || next >= Width * Height ) {
				return false;
			}
			if( Node[next].obj == null ) {
				return false;
			}
			if( activeIndex != -1 ) {
				Node[activeIndex].obj.SetActive(false);
			}
			Node[next].obj.SetActive(true);
			activeIndex = next;
			return true;
		}
	}
}
