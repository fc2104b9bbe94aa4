using System.IO;
using System.Linq;
using Steamworks;
using UnityEngine;
using Xunit;

/// <summary>
/// Scene "MainMenu" driven by typed input. Nodes sit on a 320-pixel grid from (400, 760); the list
/// is sorted by title, so the root holds pack_dlc then pack_free.
/// </summary>
public class MenuTests
{
	const string Help = "wait 150";

	static void OpenFreePack(Game g) => g.Run("click 720 760", "wait 80", "click 960 540", Help, "click 960 540", Help, "click 960 540", Help);

	[Fact]
	public void BootShowsTheFirstHelpOnceThenThePackageList()
	{
		using var g = new Game(pastHelp: false);
		g.Run("wait 70");
		Assert.Equal("mainmenu_help00_0", Game.Find("Help").GetComponent<SpriteRenderer>().sprite.name);
		g.Run("click 960 540", "wait 80");
		Assert.Null(Game.Find("Help"));
		Assert.Equal(new[] { "pack_dlc", "pack_free" }, Game.ListNodes());
		Assert.True(File.Exists(Path.Combine(g.Save, "config.sav")));

		g.Boot();
		g.Run("wait 70");
		Assert.Null(Game.Find("Help"));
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
		OpenFreePack(g);
		Assert.Equal(new[] { "Back", "free_p1", "free_p2", "free_p3", "free_p4", "free_p5", "free_p6" }, Game.ListNodes());
		Assert.Equal(120f, Game.Find("free_p6").transform.position.y);

		g.Run("move 700 500", "wheel -1", "wait 1");
		Assert.Equal(220f, Game.Find("free_p6").transform.position.y);
		g.Run("move 700 500", "wait 1", "down 0", "wait 1", "move 700 520", "wait 1", "move 700 600", "wait 1", "up 0", "wait 1");
		Assert.Equal(300f, Game.Find("free_p6").transform.position.y);
		g.Run("wheel 1", "wait 1", "wheel 1", "wait 1", "wheel 1", "wait 1", "wheel 1", "wait 1");
		Assert.Equal(120f, Game.Find("free_p6").transform.position.y);

		g.Run("click 400 760", "wait 10");
		Assert.Equal(new[] { "pack_dlc", "pack_free" }, Game.ListNodes());
		g.Run("click 720 760", "wait 20", "click 700 500 1", "wait 10");
		Assert.Equal(new[] { "pack_dlc", "pack_free" }, Game.ListNodes());
		Assert.Equal(0, Engine.errors);
	}

	[Fact]
	public void SortButtonsReorderTheList()
	{
		using var g = new Game();
		OpenFreePack(g);
		g.Run("click 880 600", "wait 5");
		g.Run("click 720 960", "wait 20");
		Assert.Equal(new[] { "Back", "free_p2", "free_p1", "free_p3", "free_p4", "free_p5", "free_p6" }, Game.ListNodes());
		g.Run("click 560 960", "wait 20");
		Assert.Equal(new[] { "Back", "free_p1", "free_p3", "free_p4", "free_p5", "free_p6", "free_p2" }, Game.ListNodes());
		g.Run("click 400 960", "wait 20");
		Assert.Equal(new[] { "Back", "free_p1", "free_p2", "free_p3", "free_p4", "free_p5", "free_p6" }, Game.ListNodes());
		Assert.Equal(0, Engine.errors);
	}
}
