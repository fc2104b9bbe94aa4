/*
 * Fills Engine.scenes with a builder for "MainMenu" and one for "JigsawMain", each creating that
 * scene's root objects in code. Objects are made in order: in MainMenu, GameManager and InfoPannel
 * come first, and every root gets its child objects and renderers before its component is added.
 * EasingChild is the common way to give a root a sprite child that carries an EasingSprite.
 */
using UnityEngine;

/// <summary>
/// The scenes, built in code: the objects that each scene holds, children before the component
/// whose Awake looks for them.
/// </summary>
public static class Scenes
{
	public static void Register()
	{
		Engine.scenes["MainMenu"] = MainMenu;
		Engine.scenes["JigsawMain"] = JigsawMain;
	}

	/// <summary>
	/// A child with a sprite that EasingSprite fades or moves.
	/// </summary>
	static GameObject EasingChild( GameObject parent, string name, string sprite, Color color )
	{
		GameObject go = new GameObject( name );
		go.transform.SetParent( parent.transform );
		SpriteRenderer sr = go.AddComponent<SpriteRenderer>();
		sr.sprite = Resources.Load<Sprite>( sprite );
		// The alpha of color sets the starting look: both bg children start fully transparent, and
		// the gallery img starts opaque white.
		sr.color = color;
		go.AddComponent<EasingSprite>();
		return go;
	}

	static void MainMenu()
	{
		new GameObject( "GameManager" ).AddComponent<GameManager>();
		new GameObject( "InfoPannel" ).AddComponent<InfoPannel>();

		GameObject menu = new GameObject( "MainMenu" );
		GameObject bg = EasingChild( menu, "bg", "Images/white", new Color( 1f, 1f, 1f, 0f ) );
		bg.transform.localPosition = new Vector3( 960f, 540f, 800f );
		// Scaled 120 by 67.5, the bg keeps a 16:9 ratio whatever the white sprite's size.
		bg.transform.localScale = new Vector3( 120f, 67.5f, 1f );
		menu.AddComponent<MainMenu>();

		new GameObject( "ModeSelect" ).AddComponent<ModeSelect>();
		new GameObject( "StartMenu" ).AddComponent<StartMenu>();

		GameObject gallery = new GameObject( "Gallery" );
		GameObject img = EasingChild( gallery, "img", "Images/white", Color.white );
		img.transform.localPosition = new Vector3( 960f, 540f, 40f );
		gallery.AddComponent<Gallery>();
	}

	static Material NamedMaterial( string name )
	{
		// Each material carries only a name, which is all that tells the three apart.
		Material m = new Material();
		m.name = name;
		return m;
	}

	static void JigsawMain()
	{
		GameObject main = new GameObject( "JigsawMain" );
		GameObject bg = EasingChild( main, "bg", "Images/white", new Color( 1f, 1f, 1f, 0f ) );
		bg.transform.localPosition = new Vector3( 960f, 540f, 200f );
		bg.transform.localScale = new Vector3( 120f, 67.5f, 1f );
		Jigsaw.JigsawMain jigsaw = main.AddComponent<Jigsaw.JigsawMain>();
		jigsaw.PieceMaterial = NamedMaterial( "Piece" );
		jigsaw.ListPieceMaterial = NamedMaterial( "ListPiece" );
		jigsaw.PieceDockingMaterial = NamedMaterial( "PieceDocking" );

		// Unlike the Prefabs scroll bar, this one belongs to the scene and draws its sprite
		// sliced.
		GameObject scroll = new GameObject( "ScrollBar" );
		SpriteRenderer sr = scroll.AddComponent<SpriteRenderer>();
		sr.sprite = Resources.Load<Sprite>( "Images/scroll1" );
		sr.drawMode = SpriteDrawMode.Sliced;
		scroll.AddComponent<BoxCollider>();
		scroll.AddComponent<ScrollBar>();

		GameObject preview = new GameObject( "PreviewWindow" );
		preview.transform.localPosition = new Vector3( 960f, 540f, 100f );
		GameObject window = new GameObject( "Window" );
		window.transform.SetParent( preview.transform );
		window.transform.localPosition = Vector3.zero;
		SpriteRenderer srWindow = window.AddComponent<SpriteRenderer>();
		srWindow.sprite = Resources.Load<Sprite>( "Images/white" );
		srWindow.drawMode = SpriteDrawMode.Sliced;
		window.AddComponent<BoxCollider>();
		GameObject image = new GameObject( "Image" );
		image.transform.SetParent( preview.transform );
		// The -0.1 z offset keeps Image and Window from sharing a depth.
		image.transform.localPosition = new Vector3( 0f, 0f, -0.1f );
		image.AddComponent<SpriteRenderer>();
		preview.AddComponent<PreviewWindow>();

		new GameObject( "Complete" ).AddComponent<Complete>();

		// Cursor and Rec are bare children with no components, made before InputCapture is added.
		GameObject capture = new GameObject( "InputCapture" );
		new GameObject( "Cursor" ).transform.SetParent( capture.transform );
		new GameObject( "Rec" ).transform.SetParent( capture.transform );
		capture.AddComponent<InputCapture>();
	}
}
