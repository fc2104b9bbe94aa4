/*
 * Fills Engine.prefabs with builders keyed by the paths the game passes to Resources.Load, which
 * asks Engine.PrefabAsset for such a path when an Object or GameObject is wanted. Each builder
 * returns a new GameObject with the renderers, colliders and children that its component needs,
 * and the children are made before the component is added. Register has to run before any of these
 * paths is loaded; Program.Boot calls it before loading the first scene.
 */
using UnityEngine;

/// <summary>
/// The prefabs that the code loads from Resources, built in code.
/// </summary>
public static class Prefabs
{
	public static void Register()
	{
		// Config and InfoObjBlank get only their component, with no renderer or child.
		Engine.prefabs["Prefab/Config"] = () => new GameObject( "Config" ).AddComponent<Config>().gameObject;
		Engine.prefabs["Prefab/Help"] = Help;
		Engine.prefabs["Prefab/ScrollBar"] = () => ScrollBar( "Images/configscroll" );
		Engine.prefabs["Prefab/InfoScrollBar"] = () => ScrollBar( "Images/scroll1" );
		Engine.prefabs["Prefab/InfoText"] = () => Text( "InfoText", 24 );
		Engine.prefabs["Prefab/InfoCopyright"] = () => Text( "InfoCopyright", 20 );
		Engine.prefabs["Prefab/CountFont"] = () => Text( "CountFont", 0 );
		Engine.prefabs["Prefab/InfoObjText"] = InfoObjText;
		Engine.prefabs["Prefab/InfoObjBorder"] = InfoObjBorder;
		Engine.prefabs["Prefab/InfoObjBlank"] = () => new GameObject( "InfoObjBlank" ).AddComponent<InfoObjBlank>().gameObject;
		Engine.prefabs["Prefab/InfoObjTwitter"] = InfoObjTwitter;
		Engine.prefabs["Prefab/MainFrame"] = MainFrame;
	}

	static GameObject Help()
	{
		GameObject go = new GameObject( "Help" );
		go.transform.localPosition = new Vector3( 960f, 540f, 10f );
		go.AddComponent<SpriteRenderer>();
		go.AddComponent<Help>();
		return go;
	}

	static GameObject ScrollBar( string sprite )
	{
		GameObject go = new GameObject( "ScrollBar" );
		// A sprite path that is not found leaves the renderer without a sprite.
		go.AddComponent<SpriteRenderer>().sprite = Resources.Load<Sprite>( sprite );
		go.AddComponent<BoxCollider>();
		go.AddComponent<ScrollBar>();
		return go;
	}

	static GameObject Text( string name, int size )
	{
		GameObject go = new GameObject( name );
		TextMesh tm = go.AddComponent<TextMesh>();
		tm.font = Resources.Load<Font>( "Font/@font02" );
		tm.fontSize = size;
		tm.characterSize = 10f;
		// UpperCenter makes the object's position the top middle of the text block.
		tm.anchor = TextAnchor.UpperCenter;
		return go;
	}

	/// <summary>
	/// Returns the child so that a component can be added in the same expression.
	/// </summary>
	static GameObject Child( GameObject parent, GameObject child )
	{
		child.transform.SetParent( parent.transform );
		return child;
	}

	static GameObject InfoObjText()
	{
		GameObject go = new GameObject( "InfoObjText" );
		Child( go, Text( "Text", 30 ) );
		go.AddComponent<InfoObjText>();
		return go;
	}

	static GameObject InfoObjBorder()
	{
		GameObject go = new GameObject( "InfoObjBorder" );
		Child( go, new GameObject( "Line" ) ).AddComponent<SpriteRenderer>().sprite = Resources.Load<Sprite>( "InfoImage/info_line" );
		go.AddComponent<InfoObjBorder>();
		return go;
	}

	static GameObject InfoObjTwitter()
	{
		GameObject go = new GameObject( "InfoObjTwitter" );
		Child( go, Text( "Adr", 30 ) );
		Child( go, new GameObject( "Icon" ) ).AddComponent<SpriteRenderer>().sprite = Resources.Load<Sprite>( "Images/Icon_TW" );
		// A trigger collider reports overlaps without pushing other colliders.
		Child( go, new GameObject( "Corider" ) ).AddComponent<BoxCollider>().isTrigger = true;
		go.AddComponent<InfoObjTwitter>();
		return go;
	}

	static GameObject MainFrame()
	{
		GameObject go = new GameObject( "MainFrame" );
		go.transform.localPosition = new Vector3( 792f, 572f, 0f );
		SpriteRenderer sr = go.AddComponent<SpriteRenderer>();
		sr.sprite = Resources.Load<Sprite>( "Images/mainframe" );
		// Sliced draws the sprite in nine parts, so the frame can be resized without stretching
		// its borders.
		sr.drawMode = SpriteDrawMode.Sliced;
		return go;
	}
}
