/*
 * Runs the game headless from standard input: Main takes an optional "--save <folder>", boots an
 * engine with scene "MainMenu" and passes each line to Command until input ends or the engine
 * quits. A command either changes the input state that the Input stub reports or advances the game
 * by calling Engine.Frame through Wait, so the game only moves during waits. Dump prints the
 * active object tree with each object's position, sprite, texture and text.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using UnityEngine;

/// <summary>
/// The start: sets the paths, registers the scenes and prefabs, loads scene "MainMenu" and hands
/// typed commands, one a line, to the engine stand-in's frame loop.
/// </summary>
public static class Program
{
	public static int Main( string[] args )
	{
		string save = null;
		// Stopping one short keeps args[i + 1] in range; a trailing "--save" with no folder is
		// ignored, and when the pair appears twice the last one wins.
		for( int i = 0; i < args.Length - 1; i++ )
		{
			if( args[i] == "--save" ) save = args[i + 1];
		}
		Boot( save );
		string line;
		while( !Engine.quit && ( line = Console.In.ReadLine() ) != null )
		{
			Command( line );
		}
		// End of input quits as the "quit" command would.
		if( !Engine.quit ) Application.Quit();
		return 0;
	}

	/// <summary>
	/// A fresh engine with scene "MainMenu" loaded; save is the persistentDataPath, or null for the default.
	/// </summary>
	public static void Boot( string save )
	{
		Engine.Reset();
		if( save != null ) Application.persistentDataPath = Path.GetFullPath( save );
		Directory.CreateDirectory( Application.persistentDataPath );
		Scenes.Register();
		Prefabs.Register();
		Engine.LoadScene( "MainMenu" );
	}

	static float F( string s )
	{
		return float.Parse( s, CultureInfo.InvariantCulture );
	}

	public static void Wait( int frames )
	{
		for( int i = 0; i < frames && !Engine.quit; i++ ) Engine.Frame();
	}

	/// <summary>
	/// Runs one typed command: it sets the mouse, wheel or keys, waits frames, dumps or quits.
	/// </summary>
	public static void Command( string line )
	{
		// A null separator splits on any whitespace, and lines starting with "#" are skipped.
		string[] a = line.Split( (char[])null, StringSplitOptions.RemoveEmptyEntries );
		if( a.Length == 0 || a[0].StartsWith( "#" ) ) return;
		switch( a[0] )
		{
			// A missing or non-numeric argument throws out of Command, and Main does not catch it.
			case "move": Input.mousePosition = new Vector3( F( a[1] ), F( a[2] ), 0 ); break;
			case "down": Input.SetMouseButton( int.Parse( a[1] ), true ); break;
			case "up": Input.SetMouseButton( int.Parse( a[1] ), false ); break;
			// "click 100 200" moves the mouse, then presses and releases button 0 one frame apart,
			// three frames in all.
			case "click":
				int b = a.Length > 3 ? int.Parse( a[3] ) : 0;
				Input.mousePosition = new Vector3( F( a[1] ), F( a[2] ), 0 );
				Wait( 1 );
				Input.SetMouseButton( b, true );
				Wait( 1 );
				Input.SetMouseButton( b, false );
				Wait( 1 );
				break;
			case "wheel": Input.SetWheel( F( a[1] ) ); break;
			case "key":
				Input.SetKey( Input.KeyOf( a[1] ), true );
				Wait( 1 );
				Input.SetKey( Input.KeyOf( a[1] ), false );
				Wait( 1 );
				break;
			case "keydown": Input.SetKey( Input.KeyOf( a[1] ), true ); break;
			case "keyup": Input.SetKey( Input.KeyOf( a[1] ), false ); break;
			case "wait": Wait( int.Parse( a[1] ) ); break;
			case "dump":
				// "dump Gallery" gives the name "Gallery"; with no name, each root object is
				// dumped.
				string name = line.Trim().Substring( 4 ).Trim();
				foreach( GameObject go in Engine.Objects.ToList() )
				{
					if( name.Length > 0 ? go.name == name : go.transform.parent == null ) Dump( go, 0 );
				}
				break;
			case "quit": Application.Quit(); break;
			default: Engine.output( "unknown command: " + line ); break;
		}
	}

	static void Dump( GameObject go, int depth )
	{
		if( !go.activeInHierarchy ) return;
		string s = new string( ' ', depth * 2 ) + go.name + " " + go.transform.position;
		SpriteRenderer sr = go.GetComponent<SpriteRenderer>();
		if( sr != null && sr.sprite != null ) s += " sprite=" + sr.sprite.name;
		MeshRenderer mr = go.GetComponent<MeshRenderer>();
		if( mr != null && mr.material.textures.Count > 0 ) s += " texture=" + mr.material.textures.Values.First()?.name;
		TextMesh tm = go.GetComponent<TextMesh>();
		if( tm != null ) s += " text=\"" + tm.text.Replace( "\n", "\\n" ) + "\"";
		Engine.output( s );
		foreach( Transform c in go.transform ) Dump( c.gameObject, depth + 1 );
	}
}
