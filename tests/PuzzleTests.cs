/*
 * Drives the jigsaw scene reached from the menu: pieces built into the tray, drops snapping to
 * blocks and moving linked pieces, completion with its saved clear and achievements, rotation by
 * right click and double click, tray scrolling, side buttons, and save and continue. Helpers map a
 * grid cell to its piece object and model, read and decrypt a puzzle's info file, drag pieces to
 * the centres of their blocks, and right-click a piece until it reaches a given turn. Going by the
 * piece counts the tests check, option 1 gives a 2x2 puzzle and option 2 a 3x2 one.
 */
using System.IO;
using System.Linq;
using Steamworks;
using UnityEngine;
using Xunit;
using PieceModel = Jigsaw.Piece.Model;

/// <summary>
/// Scene "JigsawMain", reached from the menu. The board is 1200x840 with its bottom-left corner at
/// (192, 152); a 2x2 puzzle has blocks of 600x420, a 3x2 one of 400x420.
/// </summary>
public class PuzzleTests
{
	static PieceModel Model(int x, int y) => Puzzle.Piece(x, y).GetComponent<PieceModel>();

	static void Solve2x2(Game g)
	{
		// Block centres: 192 + 600*x + 300 = 492 + 600x and 152 + 420*y + 210 = 362 + 420y, so
		// (1,1) goes to (1092,782).
		foreach (var (x, y) in new[] { (0, 0), (1, 0), (0, 1), (1, 1) }) g.Drag(Puzzle.Piece(x, y), 492 + 600 * x, 362 + 420 * y);
	}

	static PuzzleSaveInfo SaveInfo(Game g, string id) =>
		JsonUtility.FromJson<PuzzleSaveInfo>(Crypt.Decrypt(File.ReadAllText(Path.Combine(g.Save, "info", id + ".info"))));

	[Fact]
	public void NewPuzzleBuildsItsPiecesInTheTray()
	{
		using var g = new Game();
		g.OpenFreePack();
		g.StartFreeP1(2, true);
		Assert.NotNull(Game.Find("JigsawMain"));
		// Option 2 gives six pieces, indexed as i%3, i/3 on a 3x2 grid.
		Assert.Equal(6, Game.Find("list base").transform.childCount);
		Assert.All(Enumerable.Range(0, 6), i => Assert.Equal(PieceModel.PLACE.LIST, Model(i % 3, i / 3).Place));
		Assert.True(GameManager.Instance.puzzleMainInfo.enableRotation);
		// The index is zero-based, so option 2 stores 1.
		Assert.Equal(1, GameManager.Instance.puzzleMainInfo.idxPieceCount);
		// Starting a puzzle marks it as in play in its info file.
		Assert.True(SaveInfo(g, "free_p1").play);
		Assert.Equal(0, Engine.errors);
	}

	[Fact]
	public void DropsSnapToTheBlockUnderTheCursorAndLinkedPiecesMoveTogether()
	{
		using var g = new Game();
		g.OpenFreePack();
		g.StartFreeP1(1, false);
		// 1000 lies between 792 and 1392 and 700 between 572 and 992, so the drop falls in block
		// (1,1) and snaps to its centre (1092,782).
		g.Drag(Puzzle.Piece(0, 0), 1000, 700);
		Assert.Equal(new Vector2(1092, 782), (Vector2)Puzzle.Piece(0, 0).transform.position);
		Assert.Equal(PieceModel.PLACE.MAIN, Model(0, 0).Place);
		// Each piece goes into its own correct block, side by side, so the two link.
		g.Drag(Puzzle.Piece(0, 0), 450, 300);
		g.Drag(Puzzle.Piece(1, 0), 1050, 330);
		Assert.Same(Model(1, 0), Model(0, 0).Link.First(l => l != null));
		// Dragging (0,0) to the centre of block (0,1) carries linked (1,0) along to block (1,1) at
		// (1092,782).
		g.Drag(Puzzle.Piece(0, 0), 492, 782);
		Assert.Equal(new Vector2(1092, 782), (Vector2)Puzzle.Piece(1, 0).transform.position);
		Assert.Equal(0, Engine.errors);
	}

	[Fact]
	public void CompletingAPuzzleStoresTheClearAndReturnsToTheMenuWithItsBadge()
	{
		using var g = new Game();
		// The other five puzzles' achievements are set first, so clearing free_p1 also earns the
		// pack achievement.
		foreach (int p in new[] { 2, 3, 4, 5, 6 }) SteamUserStats.SetAchievement($"ACH_FREE_P{p}");
		g.OpenFreePack();
		g.StartFreeP1(1, false);
		Solve2x2(g);
		Assert.True(Game.Find("Complete").activeInHierarchy);
		Assert.True(SaveInfo(g, "free_p1").clear_fix[0]);
		Assert.False(SaveInfo(g, "free_p1").play);
		// A clear removes the saved game in progress and the playing-list entry.
		Assert.False(File.Exists(Path.Combine(g.Save, "puzzle", "free_free_p1.sav")));
		Assert.DoesNotContain("free_p1", Crypt.Decrypt(File.ReadAllText(Path.Combine(g.Save, "playing.tree"))));
		Assert.Contains("ACH_FREE_P1", SteamUserStats.achievements);
		Assert.Contains("ACH_PACK_FREE_ALL", SteamUserStats.achievements);

		// The first click after the wait leaves the completion screen, and the BGM has stopped
		// before the menu loads.
		g.Run("wait 400", "click 960 540", "wait 40");
		Assert.False(SoundTable2.Instance.IsPlayingBGM());
		g.Run("wait 210");
		Assert.NotNull(Game.Find("MainMenu"));
		Assert.Contains("free_p1", Game.ListNodes());
		g.Run("wait 120");
		// The clear badge shows only after a further wait, once the list is built.
		Assert.NotNull(Game.Find("free_p1/Sprite/ClearFix1"));
		Assert.Equal(0, Engine.errors);
	}

	[Fact]
	public void RightClickAndDoubleClickRotatePiecesWhenRotationIsOn()
	{
		using var g = new Game();
		g.OpenFreePack();
		g.StartFreeP1(2, true);
		int rot = Model(0, 0).Rot;
		Vector3 p = Puzzle.Piece(0, 0).transform.position;
		// A right click (button 1) on a tray piece turns it a quarter.
		g.Run($"click {p.x} {p.y} 1", "wait 30");
		Assert.Equal((rot + 1) % 4, Model(0, 0).Rot);

		// (392,362) is block (0,0)'s centre on the 3x2 board: 192 + 200 and 152 + 210.
		g.Drag(Puzzle.Piece(0, 0), 392, 362);
		rot = Model(0, 0).Rot;
		// Two presses one frame apart at the cursor's last spot, the dropped piece, make a double
		// click.
		g.Run("wait 30", "down 0", "wait 1", "up 0", "wait 1", "down 0", "wait 1", "up 0", "wait 30");
		Assert.Equal((rot + 1) % 4, Model(0, 0).Rot);
		Assert.Equal(PieceModel.PLACE.MAIN, Model(0, 0).Place);
		// A right click on the board turns the piece once more.
		g.Run("move 392 362", "wait 1", "down 1", "wait 1", "up 1", "wait 30");
		Assert.Equal((rot + 2) % 4, Model(0, 0).Rot);

		// A double click that turns the last piece right completes the puzzle.
		foreach (var (x, y) in new[] { (0, 0), (1, 0), (2, 0), (0, 1), (1, 1) }) {
			// Each piece is turned to 0 first, since on a board with rotation turned pieces don't
			// complete the puzzle.
			TurnTo(g, x, y);
			g.Drag(Puzzle.Piece(x, y), 392 + 400 * x, 362 + 420 * y);
		}
		TurnTo(g, 2, 1, 3);
		// (2,1) stays at turn 3 when dropped at 192 + 800 + 200 = 1192, 152 + 420 + 210 = 782, so
		// the double click after it gives the final turn.
		g.Drag(Puzzle.Piece(2, 1), 1192, 782);
		g.Run("wait 30", "down 0", "wait 1", "up 0", "wait 1", "down 0", "wait 1", "up 0", "wait 30");
		Assert.NotNull(Game.Find("Complete"));
		Assert.Equal(0, Engine.errors);
	}

	[Fact]
	public void TrayScrollsByWheelPageButtonsAndBar()
	{
		using var g = new Game();
		g.OpenFreePack();
		g.StartFreeP1(3, false);
		Transform tray = Game.Find("list base").transform;
		// Local positions of active pieces still in the tray.
		Vector2[] Slots() => tray.Cast<Transform>().Where(t => t.gameObject.activeInHierarchy && t.GetComponent<PieceModel>().Place == PieceModel.PLACE.LIST)
			.Select(t => (Vector2)t.localPosition).ToArray();
		Vector2[] slots = Slots();
		// Drags the piece at the tray's local origin, its first slot, out to the board.
		g.Drag(tray.Cast<Transform>().First(t => (Vector2)t.localPosition == Vector2.zero).gameObject, 500, 380);
		g.Run("wait 30");
		Assert.Equal(slots.Length - 1, Slots().Length);
		// Each remaining piece sits on a slot from the earlier layout.
		Assert.Subset(slots.ToHashSet(), Slots().ToHashSet());
		float top = tray.position.y;
		g.Run("move 1000 600", "wheel -1", "wait 1");
		// One wheel notch scrolls the tray 70 pixels.
		Assert.Equal(top + 70, tray.position.y);
		g.Run("wheel 1", "wait 1");
		Assert.Equal(top, tray.position.y);
		// (1670,120) and (1670,1040) are the page-down and page-up buttons.
		g.Run("click 1670 120", "wait 30");
		float bottom = tray.position.y;
		Assert.True(bottom > top);
		g.Run("click 1670 1040", "wait 30");
		Assert.Equal(top, tray.position.y);

		Vector3 bar = Game.Find("ScrollBar").transform.position;
		// Grabs the bar just inside its position and drags 1000 pixels down, past the end, so the
		// tray stops at the same bottom the page button reached.
		g.Run($"move {bar.x + 12} {bar.y - 10}", "wait 1", "down 0", "wait 1", $"move {bar.x + 12} {bar.y - 1000}", "wait 1", "up 0", "wait 1");
		Assert.Equal(bottom, tray.position.y);
		Assert.Equal(0, Engine.errors);
	}

	[Fact]
	public void EdgeFilterPreviewSkinsAndTraysFollowTheirButtons()
	{
		using var g = new Game();
		g.OpenFreePack();
		g.StartFreeP1(3, false);
		// (80,540) toggles the edge filter: the first click hides (2,1) and keeps (0,1), the
		// second brings (2,1) back.
		g.Run("click 80 540", "wait 5");
		Assert.Null(Puzzle.Piece(2, 1));
		Assert.NotNull(Puzzle.Piece(0, 1));
		g.Run("click 80 540", "wait 5");
		Assert.NotNull(Puzzle.Piece(2, 1));

		Assert.Null(Game.Find("PreviewWindow"));
		g.Run("click 80 640", "wait 5");
		GameObject preview = Game.Find("PreviewWindow");
		Assert.NotNull(preview);
		float scale = preview.transform.Find("Image").localScale.x;
		// Wheel up over the preview zooms its image; the drag after it moves the window to the
		// release point.
		g.Run("move 960 540", "wheel 1", "wait 1");
		Assert.True(preview.transform.Find("Image").localScale.x > scale);
		g.Run("down 0", "wait 1", "move 700 600", "wait 1", "up 0", "wait 1");
		Assert.Equal(new Vector2(700, 600), (Vector2)preview.transform.position);

		// (500,50) changes the mat skin and (1130,50) the tray skin and scroll bar.
		g.Run("click 500 50", "wait 5");
		Assert.Equal("basesp3", Game.Find("mat").GetComponent<SpriteRenderer>().sprite.name);
		g.Run("click 1130 50", "wait 5");
		Assert.NotNull(Game.Find("puzzlebase2"));
		Assert.Equal("scroll2", Game.Find("ScrollBar").GetComponent<SpriteRenderer>().sprite.name);

		// Returns to the menu, opens free_p2 at (1040,760), picks option 1 at y 800 - 110 = 690
		// with fixed pieces, and starts; the chosen skins carry over.
		g.Run("click 80 1020", "wait 80", "click 1040 760", "wait 30", "click 760 690", "click 660 340", "click 1240 340", "wait 120");
		Assert.Equal("free_p2", GameManager.Instance.puzzleMainInfo.puzzleId);
		Assert.Equal("basesp3", Game.Find("mat").GetComponent<SpriteRenderer>().sprite.name);
		Assert.NotNull(Game.Find("puzzlebase2"));
		Assert.Equal("scroll2", Game.Find("ScrollBar").GetComponent<SpriteRenderer>().sprite.name);
		Assert.Equal(0, Engine.errors);
	}

	/// <summary>
	/// Right-clicks up to four times and stops once Rot equals rot; four quarter turns reach every
	/// start value.
	/// </summary>
	static void TurnTo(Game g, int x, int y, int rot = 0)
	{
		for (int i = 0; i < 4 && Model(x, y).Rot != rot; i++) {
			Vector3 p = Puzzle.Piece(x, y).transform.position;
			g.Run($"click {p.x} {p.y} 1", "wait 30");
		}
	}

	[Fact]
	public void ReturnSavesAndContinueRestoresPiecesLinksAndRotations()
	{
		using var g = new Game();
		g.OpenFreePack();
		g.StartFreeP1(1, true);
		// Both top pieces are turned to 0 before placing, so they link and two of the four are on
		// the board.
		TurnTo(g, 0, 0);
		TurnTo(g, 1, 0);
		g.Drag(Puzzle.Piece(0, 0), 492, 362);
		g.Drag(Puzzle.Piece(1, 0), 1092, 362);
		int[] rots = { Model(0, 1).Rot, Model(1, 1).Rot };
		// (80,1020) returns to the menu and writes the game in progress.
		g.Run("click 80 1020", "wait 80");
		Assert.True(File.Exists(Path.Combine(g.Save, "puzzle", "free_free_p1.sav")));
		Assert.Equal("Pieces: 2/4", Game.Find("free_p1/Sprite/Counter").GetComponent<TextMesh>().text);

		g.Run("click 720 760", "wait 30");
		Assert.NotNull(Game.Find("modewindow0"));
		Assert.Equal("free_p1", Game.Find("modewindow0/window/Thumbnail").GetComponent<SpriteRenderer>().sprite.name);
		// (1160,350) in the mode window continues the saved game, restoring positions, links and
		// turns.
		g.Run("click 1160 350", "wait 80");
		Assert.Equal(new Vector2(492, 362), (Vector2)Puzzle.Piece(0, 0).transform.position);
		Assert.Same(Model(1, 0), Model(0, 0).Link.First(l => l != null));
		Assert.Equal(rots, new[] { Model(0, 1).Rot, Model(1, 1).Rot });
		Assert.Equal(PieceModel.PLACE.LIST, Model(1, 1).Place);

		// Returning again, the other path, (760,350) then (810,480), leads to the start menu, and
		// starting there builds all four pieces in the tray again.
		g.Run("click 80 1020", "wait 80", "click 720 760", "wait 30", "click 760 350", "wait 5", "click 810 480", "wait 30");
		Assert.NotNull(Game.Find("startmenu0"));
		g.Run("click 1240 340", "wait 120");
		Assert.Equal(4, Game.Find("list base").transform.childCount);
		Assert.Equal(0, Engine.errors);
	}
}
