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
		bg.transform.localScale = new Vector3( 120f, 67.5f, 1f );
		menu.AddComponent<MainMenu>();

		new GameObject( "ModeSelect" ).AddComponent<ModeSelect>();
		new GameObject( "StartMenu" ).AddComponent<StartMenu>();

		GameObject gallery = new GameObject( "Gallery" );
		GameObject img = EasingChild( gallery, "img", "Images/white", Color.white );
		img.transform.localPosition = new Vector3( 960f, 540f, 40f );
		gallery.AddComponent<Gallery>();
	}
}
