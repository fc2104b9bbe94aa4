using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Steamworks;
using UnityEngine;

/// <summary>
/// The game as the start runs it: a fresh boot with its own save folder, fed typed commands.
/// </summary>
public sealed class Game : IDisposable
{
	public readonly string Save = Directory.CreateTempSubdirectory("jigsaw-save").FullName;
	public readonly List<string> Log = new List<string>();

	public Game(bool pastHelp = true)
	{
		SteamApps.ResetDlc();
		SteamFriends.storePagesOpened.Clear();
		SteamUserStats.achievements.Clear();
		Boot();
		if (pastHelp) Run("wait 70", "click 960 540", "wait 80");
	}

	/// <summary>Starts the program again on the same save folder.</summary>
	public void Boot()
	{
		Engine.output = Log.Add;
		Program.Boot(Save);
	}

	public void Run(params string[] lines)
	{
		foreach (string l in lines) Program.Command(l);
	}

	public static GameObject Find(string path)
	{
		string[] names = path.Split('/');
		foreach (var go in Engine.Objects.ToList()) {
			if (go.name != names[0]) continue;
			Transform t = go.transform;
			foreach (string n in names.Skip(1)) t = t?.Find(n);
			if (t != null && t.gameObject.activeInHierarchy) return t.gameObject;
		}
		return null;
	}

	/// <summary>Names of the list nodes, in their order on screen.</summary>
	public static List<string> ListNodes()
	{
		var list = Find("listbase");
		return list.transform.Cast<Transform>().Where(c => c.gameObject.activeInHierarchy)
			.OrderBy(c => -c.position.y).ThenBy(c => c.position.x).Select(c => c.gameObject.name).ToList();
	}

	public void Dispose()
	{
		Engine.output = Console.WriteLine;
		SteamApps.ResetDlc();
		Directory.Delete(Save, true);
	}
}

public static class Puzzle
{
	const string Help = "wait 150";

	/// <summary>Opens the free package past its first help.</summary>
	public static void OpenFreePack(this Game g) =>
		g.Run("click 720 760", "wait 80", "click 960 540", Help, "click 960 540", Help, "click 960 540", Help);

	/// <summary>From the free package, starts free_p1 with piece option 1..3, fixed or rotating.</summary>
	public static void StartFreeP1(this Game g, int option, bool rotate, bool firstHelp = true)
	{
		g.Run("click 720 760", "wait 30", $"click 760 {800 - 110 * option}", rotate ? "click 900 340" : "click 660 340", "click 1240 340", "wait 120");
		if (firstHelp) g.Run("click 960 540", Help, "click 960 540", Help, "click 960 540", Help);
	}

	public static GameObject Piece(int x, int y) => Game.Find($"piece_{x:00}_{y:00}");

	/// <summary>Drags from the piece's place to a screen point and lets go.</summary>
	public static void Drag(this Game g, GameObject piece, float x, float y)
	{
		g.Run("wait 30");
		Vector3 p = piece.transform.position;
		g.Run($"move {p.x} {p.y}", "wait 1", "down 0", "wait 1", $"move {x} {y}", "wait 1", "up 0", "wait 1");
	}
}
