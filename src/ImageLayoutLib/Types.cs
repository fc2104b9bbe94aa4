using System;

namespace ImageLayoutLib
{
	/// <summary>
	/// One block of a layout: the attributes read from its file name and its place in the atlas.
	/// </summary>
	public class Attr
	{
		public string attr1;
		public string attr2;
		public LayoutInfo.BlockInfo bi;
	}

	/// <summary>
	/// Blocks with the same name and type merge into one widget, so the pair is a Dictionary key.
	/// </summary>
	public class BlockNode : IEquatable<BlockNode>
	{
		public string name;
		public BLOCKTYPE type;

		public bool Equals(BlockNode other)
		{
			return other != null && name == other.name && type == other.type;
		}
		public override bool Equals(object obj)
		{
			return Equals(obj as BlockNode);
		}
		public override int GetHashCode()
		{
			return HashCode.Combine(name, type);
		}
	}

	public enum BLOCKTYPE
	{
		IMAGE,
		IMGDIC,
		BUTTON,
		TEXT,
		CHECKBOX,
		RADIO,
		LOCATOR,
		PLANE,
		ROUNDBUTTON,
		MAP,
		CURSOR,
		INPUTTEXT,
		ELLTEXT,
		LIST,
		PUSHBOX,
		TRANSBUTTON,
		SPRITE,
		MASK,
	}

	public enum ACTION
	{
		DECIDE,
		CANCEL,
		MOVE,
		CHANGEGROUP,
		FOCUS,
		CHANGESTATE,
	}

	public enum INPUTMODE
	{
		MOUSE,
		KEY,
		KEYMOUSE,
		DISABLE,
	}

	public delegate void OnActionCallback(int player, ACTION act, string name);
}
