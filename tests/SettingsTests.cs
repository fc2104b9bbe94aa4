using System.IO;
using System.Linq;
using System.Threading;
using UnityEngine;
using Xunit;

/// <summary>
/// Settings, help, gallery and music, driven by typed input. The settings panel puts the BGM knob
/// at (660 + 40 * volume, 660), the SE knob at (660 + 40 * volume, 580), and music list row n at
/// y = 550 - 50 * n.
/// </summary>
public class SettingsTests
{
	/// <summary>
	/// Index 0 of these sources carries the music track, as the clip-name checks show; the others
	/// are searched for sound effects.
	/// </summary>
	static AudioSource[] Sources => SoundTable2.Instance.gameObject.GetComponents<AudioSource>();

	/// <summary>
	/// Calling it bare asserts a listing, because First throws when none of the five rows shows the
	/// folder. Its result gives the click height: row 2 is clicked at y = 450.
	/// </summary>
	static int Row(string folder) => Enumerable.Range(1, 5).First(i => Game.Find($"list{i}").GetComponent<TextMesh>().text == folder);

	[Fact]
	public void SettingsSetVolumesLanguageAndMusicAndAreSavedForTheNextBoot()
	{
		using var g = new Game();
		g.Run("click 140 480", "wait 10");
		// The drag starts on the knob at volume 5 (660 + 40 * 5 = 860) and releases at 740, which
		// is volume 2.
		g.Run("move 860 660", "wait 1", "down 0", "wait 1", "move 740 660", "wait 1", "up 0", "wait 1");
		Assert.Equal(2, GameManager.Instance.configInfo.vol_bgm);
		// Volume 2 shows up on the music source as 0.2, compared to three decimal places.
		Assert.Equal(0.2f, Sources[0].volume, 3);
		g.Run("click 860 780", "wait 2");
		Assert.Equal(GameManager.LANGUAGE.Chinese, GameManager.Instance.configInfo.language);
		Assert.NotNull(Game.Find("package/10"));

		g.Run($"click 860 {550 - 50 * Row("calm")}", "wait 2");
		Assert.Equal("calm", GameManager.Instance.configInfo.bgmfolder);
		Assert.Equal(0, SoundTable2.Instance.GetBGMIndex());
		Assert.True(SoundTable2.Instance.IsPlayingBGM());
		// This button steps the track index from 0 to 1, and the counter reads "2 / 2"; the click
		// at 860 steps it back.
		g.Run("click 1060 220", "wait 2");
		Assert.Equal(1, SoundTable2.Instance.GetBGMIndex());
		Assert.Equal("2 / 2", Game.Find("bgmcount").GetComponent<TextMesh>().text);
		g.Run("click 860 220", "wait 2");
		Assert.Equal("1 / 2", Game.Find("bgmcount").GetComponent<TextMesh>().text);

		string added = Path.Combine(Application.dataPath, "BGM", "added");
		try {
			File.Copy(Path.Combine(Application.dataPath, "BGM", "calm"), added);
			// Polls for up to 100 rounds of a 20 ms sleep plus one frame, until the copied folder
			// shows in one of the five rows.
			for (int i = 0; i < 100 && !Enumerable.Range(1, 5).Any(r => Game.Find($"list{r}").GetComponent<TextMesh>().text == "added"); i++) {
				Thread.Sleep(20);
				g.Run("wait 1");
			}
			Row("added");
			// Adding a folder leaves the counter of the playing bundle unchanged.
			Assert.Equal("1 / 2", Game.Find("bgmcount").GetComponent<TextMesh>().text);
		}
		finally {
			// Runs even when an assertion fails, so the data folder gets its contents back.
			File.Delete(added);
		}

		// The playing bundle, taken away while the settings are closed, is listed again on its
		// return.
		string calm = Path.Combine(Application.dataPath, "BGM", "calm"), away = Path.Combine(g.Save, "calm");
		g.Run("click 1480 880", "wait 5");
		File.Move(calm, away);
		try {
			// Settings are opened and closed once while "calm" sits in the save folder, before it
			// is moved back.
			g.Run("click 140 480", "wait 10", "click 1480 880", "wait 5");
		}
		finally {
			File.Move(away, calm);
		}
		g.Run("click 140 480", "wait 10");
		Row("calm");

		g.Run("click 1480 880", "wait 5");
		Assert.Null(Game.Find("Config"));
		// Rebooting checks that volume, language and music folder were written to the save rather
		// than only held in memory.
		g.Boot();
		Assert.Equal(2, GameManager.Instance.configInfo.vol_bgm);
		Assert.Equal(GameManager.LANGUAGE.Chinese, GameManager.Instance.configInfo.language);
		Assert.Equal("calm", GameManager.Instance.configInfo.bgmfolder);
		Assert.Equal(0, Engine.errors);
	}

	[Fact]
	public void SettingsOpenFromAPuzzleAndRightClickSavesThem()
	{
		using var g = new Game();
		g.OpenFreePack();
		g.StartFreeP1(1, false);
		g.Run("click 80 820", "wait 10");
		Assert.NotNull(Game.Find("Config"));
		// Drags the effect knob from volume 8 (980) to volume 10 (1060).
		g.Run("move 980 580", "wait 1", "down 0", "wait 1", "move 1060 580", "wait 1", "up 0", "wait 1");
		Assert.Equal(10, GameManager.Instance.configInfo.vol_se);
		g.Run("click 1060 780", "wait 2");
		Assert.NotNull(Game.Find("puzzlebtn2"));
		// The trailing 1 makes this a right click, which closes the settings and saves them.
		g.Run("click 960 540 1", "wait 5");
		Assert.Null(Game.Find("Config"));
		g.Boot();
		Assert.Equal(10, GameManager.Instance.configInfo.vol_se);
		Assert.Equal(0, Engine.errors);
	}

	[Fact]
	public void TipsOpenHelpPagesThatStepOnAClickAndClose()
	{
		using var g = new Game();
		// Each page is checked after a click and a 130-frame wait; after the third page the help
		// object is gone.
		g.Run("click 140 120", "wait 70");
		foreach (string page in new[] { "mainmenu_help10_0", "mainmenu_help11_0", "mainmenu_help12_0" }) {
			Assert.Equal(page, Game.Find("Help").GetComponent<SpriteRenderer>().sprite.name);
			g.Run("click 960 540", "wait 130");
		}
		Assert.Null(Game.Find("Help"));

		g.OpenFreePack();
		g.StartFreeP1(1, false);
		// Opened from a puzzle, help starts on a different page than from the menu.
		g.Run("click 80 920", "wait 70");
		Assert.Equal("mainmenu_help20_0", Game.Find("Help").GetComponent<SpriteRenderer>().sprite.name);
		Assert.Equal(0, Engine.errors);
	}

	[Fact]
	public void GalleryShowsAClearedPuzzleZoomsMovesAndCloses()
	{
		using var g = new Game();
		// Marks free_p1 as cleared in the save data, so the gallery unmasks it while free_p2 stays
		// masked.
		var cleared = new PuzzleSaveInfo();
		cleared.Reset();
		cleared.clear_fix[0] = true;
		GameManager.Instance.puzzleSaveInfoDB.AddInfo("free_p1", "info", cleared);
		g.Run("click 140 570", "wait 10", "click 720 760", "wait 20");
		Assert.Null(Game.Find("free_p1/Sprite/DisableMask"));
		Assert.NotNull(Game.Find("free_p2/Sprite/DisableMask"));

		g.Run("click 720 760", "wait 40");
		Transform img = Game.Find("Gallery/img").transform;
		Assert.Equal("free_p1_full", img.GetComponent<SpriteRenderer>().sprite.name);
		Assert.Equal(0.5f, img.localScale.x);
		// The button at 1760 120 toggles the image between scale 0.5 and 1.
		g.Run("click 1760 120", "wait 40");
		Assert.Equal(1f, img.localScale.x);
		g.Run("wheel 1", "wait 30");
		Assert.Equal(0f, img.position.y);
		g.Run("move 900 500", "wait 1", "down 0", "wait 1", "move 900 520", "wait 1", "move 900 620", "wait 1", "up 0", "wait 1");
		Assert.Equal(100f, img.position.y);
		g.Run("click 1760 120", "wait 40");
		Assert.Equal(0.5f, img.localScale.x);
		g.Run("click 900 500 1", "wait 40");
		Assert.Null(Game.Find("Gallery/img"));

		// Closed while zoomed in, the gallery takes no more drags.
		g.Run("click 720 760", "wait 40", "click 1760 120", "wait 40", "click 900 500 1", "wait 40");
		Assert.Null(Game.Find("Gallery/img"));
		g.Run("move 900 500", "wait 1", "down 0", "wait 1", "move 900 600", "wait 1", "up 0", "wait 1");
		Assert.Equal(0, Engine.errors);
	}

	[Fact]
	public void MusicPlaysOnAndEffectsFollowActions()
	{
		using var g = new Game();
		Assert.True(SoundTable2.Instance.IsPlayingBGM());
		Assert.Equal("BGM01", Sources[0].clip.name);
		// After 200 frames the music has moved on to the second track.
		g.Run("wait 200");
		Assert.Equal(1, SoundTable2.Instance.GetBGMIndex());
		Assert.Equal("BGM02", Sources[0].clip.name);
		g.Run("click 140 750", "wait 1");
		// Skip(1) leaves out the music source, so only effect sources count.
		Assert.Contains(Sources.Skip(1), s => s.isPlaying && s.clip.name == "decide");
		Assert.Equal(0, Engine.errors);
	}
}
