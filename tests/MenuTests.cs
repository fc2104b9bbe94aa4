/*
 * Drives the main menu end to end through typed mouse commands, each test on a fresh Game with its
 * own save folder. The tests cover first-boot help and how a reboot skips it, the fallback when
 * save files hold foreign text, tabs, packages, Back and scrolling, sort orders, hover info
 * panels, opening a link through the system opener, favourites, the locked DLC package, and
 * quitting. The list has three nodes to a row, so the node at (720,760) is the first package or
 * puzzle and (1040,760) the second.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using Steamworks;
using UnityEngine;
using Xunit;

/// <summary>
/// Scene "MainMenu" driven by typed input. Nodes sit on a 320-pixel grid from (400, 760); the list
/// is sorted by title, so the root holds pack_dlc then pack_free.
/// </summary>
public class MenuTests
{
	[Fact]
	public void BootShowsTheFirstHelpOnceThenThePackageList()
	{
		using var g = new Game(pastHelp: false);
		g.Run("wait 70");
		Assert.Equal("mainmenu_help00_0", Game.Find("Help").GetComponent<SpriteRenderer>().sprite.name);
		g.Run("click 960 540", "wait 80");
		Assert.Null(Game.Find("Help"));
		Assert.Equal(new[] { "pack_dlc", "pack_free" }, Game.ListNodes());
		// Dismissing the help writes config.sav; the reboot below reads it back and shows no help.
		Assert.True(File.Exists(Path.Combine(g.Save, "config.sav")));

		// Boot reuses the same Save folder, and unlike the constructor it adds no waits or help
		// click.
		g.Boot();
		g.Run("wait 70");
		Assert.Null(Game.Find("Help"));
		Assert.Equal(new[] { "pack_dlc", "pack_free" }, Game.ListNodes());
		Assert.Equal(0, Engine.errors);
	}

	[Fact]
	public void ForeignSaveFilesFallBackToDefaults()
	{
		using var g = new Game();
		// Plain text in all four files, which Crypt.Decrypt rejects, so each load has to fall
		// back.
		foreach (string f in new[] { "config.sav", "favorite.tree", "playing.tree", "info.table" })
			File.WriteAllText(Path.Combine(g.Save, f), "not written by the game");
		g.Boot();
		Assert.Equal(5, GameManager.Instance.configInfo.vol_bgm);
		Assert.Equal("default", GameManager.Instance.configInfo.bgmfolder);
		// With the config reset the help shows again; (140,750) is the favourites tab, empty here,
		// and (140,840) the tab that lists both packages.
		g.Run("wait 70", "click 960 540", "wait 80", "click 140 750", "wait 10");
		Assert.Empty(Game.ListNodes());
		g.Run("click 140 840", "wait 10");
		Assert.Equal(new[] { "pack_dlc", "pack_free" }, Game.ListNodes());
		Assert.Equal(0, Engine.errors);
	}

	[Fact]
	public void BrowseTabsPackagesBackAndScroll()
	{
		using var g = new Game();
		g.Run("click 140 750", "wait 10");
		Assert.Empty(Game.ListNodes());
		g.Run("click 140 570", "wait 10");
		Assert.Equal(new[] { "pack_dlc", "pack_free" }, Game.ListNodes());
		g.Run("click 140 840", "wait 10");
		g.OpenFreePack();
		Assert.Equal(new[] { "Back", "free_p1", "free_p2", "free_p3", "free_p4", "free_p5", "free_p6" }, Game.ListNodes());
		// free_p6 is the seventh node, so it sits on the third row: 760 - 2*320 = 120.
		Assert.Equal(120f, Game.Find("free_p6").transform.position.y);

		// One wheel notch down scrolls the list 100 pixels, from 120 to 220.
		g.Run("move 700 500", "wheel -1", "wait 1");
		Assert.Equal(220f, Game.Find("free_p6").transform.position.y);
		// Dragging the list with the button held scrolls it as well, here from 220 to 300.
		g.Run("move 700 500", "wait 1", "down 0", "wait 1", "move 700 520", "wait 1", "move 700 600", "wait 1", "up 0", "wait 1");
		Assert.Equal(300f, Game.Find("free_p6").transform.position.y);
		// Four notches up would take it 100 past the top, so the list clamps at its start position
		// of 120.
		g.Run("wheel 1", "wait 1", "wheel 1", "wait 1", "wheel 1", "wait 1", "wheel 1", "wait 1");
		Assert.Equal(120f, Game.Find("free_p6").transform.position.y);

		// (400,760) is the Back node.
		g.Run("click 400 760", "wait 10");
		Assert.Equal(new[] { "pack_dlc", "pack_free" }, Game.ListNodes());
		// A right click (button 1) inside an open package also goes back to the root.
		g.Run("click 720 760", "wait 20", "click 700 500 1", "wait 10");
		Assert.Equal(new[] { "pack_dlc", "pack_free" }, Game.ListNodes());
		Assert.Equal(0, Engine.errors);
	}

	[Fact]
	public void SortButtonsReorderTheList()
	{
		using var g = new Game();
		var progress = new PuzzleSaveInfo();
		progress.Reset();
		progress.arrangement = 5;
		// Gives free_p3 a saved entry with arrangement 5, which the progress-based orders below
		// move ahead.
		GameManager.Instance.puzzleSaveInfoDB.AddInfo("free_p3", "info", progress);
		g.OpenFreePack();
		// (880,600) is the favourite button of free_p2, 160 left of and below its node; marking it
		// also gives free_p2 an info entry.
		g.Run("click 880 600", "wait 5");
		// This order puts the favourite first.
		g.Run("click 720 960", "wait 20");
		Assert.Equal(new[] { "Back", "free_p2", "free_p1", "free_p3", "free_p4", "free_p5", "free_p6" }, Game.ListNodes());
		// Here the two puzzles with saved entries go to the end.
		g.Run("click 560 960", "wait 20");
		Assert.Equal(new[] { "Back", "free_p1", "free_p4", "free_p5", "free_p6", "free_p2", "free_p3" }, Game.ListNodes());
		// free_p3's arrangement of 5 brings it to the front.
		g.Run("click 880 960", "wait 20");
		Assert.Equal(new[] { "Back", "free_p3", "free_p1", "free_p2", "free_p4", "free_p5", "free_p6" }, Game.ListNodes());
		// Back to title order.
		g.Run("click 400 960", "wait 20");
		Assert.Equal(new[] { "Back", "free_p1", "free_p2", "free_p3", "free_p4", "free_p5", "free_p6" }, Game.ListNodes());
		Assert.Equal(0, Engine.errors);
	}
}

public class MenuPanelTests
{
	[Fact]
	public void HoverShowsPackageAndPuzzleInfoAndTheWheelScrollsRows()
	{
		using var g = new Game();
		// Hovering alone, with no click, fills the info panel for the node under the cursor.
		g.Run("move 720 760", "wait 3");
		Assert.Equal("pack_free", Game.Find("InfoTitle").GetComponent<SpriteRenderer>().sprite.name);
		Assert.Equal("Puzzle Count : 6", Game.Find("PuzzleCount").GetComponent<TextMesh>().text);
		Assert.Equal(6, Game.Find("ListLocator").transform.childCount);
		Assert.NotNull(Game.Find("ThumbnailFrame"));

		g.OpenFreePack();
		g.Run("move 720 760", "wait 3");
		Assert.Equal("free_p1", Game.Find("InfoTitle").GetComponent<SpriteRenderer>().sprite.name);
		Assert.Equal("Artist line 1 (en)", Game.Find("InfoObj 0/Text").GetComponent<TextMesh>().text);
		Assert.NotNull(Game.Find("InfoObj 12/Adr"));
		Assert.NotNull(Game.Find("InfoPanel/ScrollBar"));
		// Over the panel at (1500,300) each wheel notch scrolls rows by 20; two notches up come
		// back only to the top, so the top is a clamp.
		float top = Game.Find("ListLocator").transform.position.y;
		g.Run("move 1500 300", "wheel -1", "wait 1");
		Assert.Equal(top + 20f, Game.Find("ListLocator").transform.position.y);
		g.Run("wheel 1", "wait 1", "wheel 1", "wait 1");
		Assert.Equal(top, Game.Find("ListLocator").transform.position.y);
		Assert.Equal(0, Engine.errors);
	}

	[Fact]
	public void ALinkRowHandsItsUrlToTheSystemOpener()
	{
		using var g = new Game();
		string dir = Directory.CreateTempSubdirectory("opener").FullName, opened = Path.Combine(dir, "opened");
		// A shell script named xdg-open, put first on PATH, writes its first argument to a .part
		// file and then renames it, so the poll below never reads a half-written file.
		File.WriteAllText(Path.Combine(dir, "xdg-open"), $"#!/bin/sh\necho \"$1\" > {opened}.part && mv {opened}.part {opened}\n");
		File.SetUnixFileMode(Path.Combine(dir, "xdg-open"), UnixFileMode.UserRead | UnixFileMode.UserWrite | UnixFileMode.UserExecute);
		string path = Environment.GetEnvironmentVariable("PATH");
		Environment.SetEnvironmentVariable("PATH", dir + ":" + path);
		try {
			g.OpenFreePack();
			g.Run("move 720 760", "wait 3", "move 1500 300");
			// Ten notches scroll row 12 far enough before its link position is read.
			for (int i = 0; i < 10; i++) g.Run("wheel -1", "wait 1");
			Vector3 p = Game.Find("InfoObj 12/Adr").transform.position;
			g.Run($"click {p.x} {p.y}", "wait 5");
			// The opener runs as its own process, so the test polls for up to 100 * 20 ms = 2 s.
			for (int i = 0; i < 100 && !File.Exists(opened); i++) Thread.Sleep(20);
			Assert.Equal("https://example.com/puzzle_artist\n", File.ReadAllText(opened));
		}
		finally {
			// PATH is restored even if an assert fails, so later tests use the real opener.
			Environment.SetEnvironmentVariable("PATH", path);
			Directory.Delete(dir, true);
		}
		Assert.Equal(0, Engine.errors);
	}

	[Fact]
	public void FavouritesAreSavedListedAndRemoved()
	{
		using var g = new Game();
		g.OpenFreePack();
		// (560,600) is the favourite button of free_p1; marking it writes its info file and adds
		// it to both encrypted tables.
		g.Run("click 560 600", "wait 5");
		Assert.NotNull(Game.Find("free_p1/Sprite/FavoriteOn"));
		Assert.True(File.Exists(Path.Combine(g.Save, "info", "free_p1.info")));
		Assert.Contains("free_p1", Crypt.Decrypt(File.ReadAllText(Path.Combine(g.Save, "info.table"))));
		Assert.Contains("free_p1", Crypt.Decrypt(File.ReadAllText(Path.Combine(g.Save, "favorite.tree"))));

		g.Run("click 140 750", "wait 10");
		Assert.Equal(new[] { "free_p1" }, Game.ListNodes());
		// Near the first node's favourite button, which here removes free_p1.
		g.Run("click 260 600", "wait 30");
		Assert.Empty(Game.ListNodes());
		Assert.DoesNotContain("free_p1", Crypt.Decrypt(File.ReadAllText(Path.Combine(g.Save, "favorite.tree"))));

		// One removed while the favourite list is still loading.
		g.Run("click 140 840", "wait 10", "click 720 760", "wait 20", "click 560 600", "click 880 600", "click 240 280", "click 560 280", "click 880 280");
		// The line before marks free_p1 to free_p5 with no waits; this one opens favourites and at
		// once removes the first, free_p1, before the list has finished loading.
		g.Run("click 140 750", "click 260 600", "wait 30");
		Assert.Equal(new[] { "free_p2", "free_p3", "free_p4", "free_p5" }, Game.ListNodes());

		// After a reboot the favourites tab reads the saved tree back in the same order.
		g.Boot();
		g.Run("wait 5", "click 140 750", "wait 10");
		Assert.Equal(new[] { "free_p2", "free_p3", "free_p4", "free_p5" }, Game.ListNodes());
		Assert.Equal(0, Engine.errors);
	}

	[Fact]
	public void DlcPackStaysDisabledAsksForItsStorePageAndRebuildsWhenInstalled()
	{
		using var g = new Game();
		// Game resets DLC state, so 4001 starts uninstalled and its package is masked.
		Assert.NotNull(Game.Find("pack_dlc/Sprite/DisableMask"));
		g.Run("click 400 760", "wait 10");
		Assert.Equal(new[] { "Back", "dlc_p1" }, Game.ListNodes());
		Assert.NotNull(Game.Find("dlc_p1/Sprite/DisableMask"));
		Assert.NotNull(Game.Find("getpack"));
		// Clicking the locked puzzle opens no start menu.
		g.Run("click 720 760", "wait 5");
		Assert.Null(Game.Find("StartMenu/startmenu0"));

		// (720,120) is the getpack button, which asks for the store page of 4001.
		g.Run("click 720 120", "wait 2");
		Assert.Equal(new uint[] { 4001 }, SteamFriends.storePagesOpened);

		// Installed while the root list is still loading.
		g.Run("click 700 500 1");
		// The right click just before this has no wait, so the install lands while the root list
		// is loading and must still reach it.
		SteamApps.InstallDlc(4001);
		g.Run("wait 10");
		Assert.Equal(new[] { "pack_dlc", "pack_free" }, Game.ListNodes());
		Assert.Null(Game.Find("pack_dlc/Sprite/DisableMask"));
		g.Run("click 400 760", "wait 10");
		Assert.Null(Game.Find("dlc_p1/Sprite/DisableMask"));
		Assert.Null(Game.Find("getpack"));
		Assert.Equal(0, Engine.errors);
	}

	[Fact]
	public void ExitQuits()
	{
		using var g = new Game();
		// (140,390) is the exit button, and it sets Engine.quit.
		g.Run("click 140 390");
		Assert.True(Engine.quit);
	}
}
