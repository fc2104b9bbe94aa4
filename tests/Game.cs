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
