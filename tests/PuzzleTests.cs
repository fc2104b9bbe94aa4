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
		Assert.Equal(6, Game.Find("list base").transform.childCount);
		Assert.All(Enumerable.Range(0, 6), i => Assert.Equal(PieceModel.PLACE.LIST, Model(i % 3, i / 3).Place));
		Assert.True(GameManager.Instance.puzzleMainInfo.enableRotation);
		Assert.Equal(1, GameManager.Instance.puzzleMainInfo.idxPieceCount);
		Assert.True(SaveInfo(g, "free_p1").play);
		Assert.Equal(0, Engine.errors);
	}

	[Fact]
	public void DropsSnapToTheBlockUnderTheCursorAndLinkedPiecesMoveTogether()
	{
		using var g = new Game();
		g.OpenFreePack();
		g.StartFreeP1(1, false);
		g.Drag(Puzzle.Piece(0, 0), 1000, 700);
		Assert.Equal(new Vector2(1092, 782), (Vector2)Puzzle.Piece(0, 0).transform.position);
		Assert.Equal(PieceModel.PLACE.MAIN, Model(0, 0).Place);
		g.Drag(Puzzle.Piece(0, 0), 450, 300);
		g.Drag(Puzzle.Piece(1, 0), 1050, 330);
		Assert.Same(Model(1, 0), Model(0, 0).Link.First(l => l != null));
		g.Drag(Puzzle.Piece(0, 0), 492, 782);
		Assert.Equal(new Vector2(1092, 782), (Vector2)Puzzle.Piece(1, 0).transform.position);
		Assert.Equal(0, Engine.errors);
	}

	[Fact]
	public void CompletingAPuzzleStoresTheClearAndReturnsToTheMenuWithItsBadge()
	{
		using var g = new Game();
		foreach (int p in new[] { 2, 3, 4, 5, 6 }) SteamUserStats.SetAchievement($"ACH_FREE_P{p}");
		g.OpenFreePack();
		g.StartFreeP1(1, false);
		Solve2x2(g);
		Assert.True(Game.Find("Complete").activeInHierarchy);
		Assert.True(SaveInfo(g, "free_p1").clear_fix[0]);
		Assert.False(SaveInfo(g, "free_p1").play);
		Assert.False(File.Exists(Path.Combine(g.Save, "puzzle", "free_free_p1.sav")));
		Assert.DoesNotContain("free_p1", Crypt.Decrypt(File.ReadAllText(Path.Combine(g.Save, "playing.tree"))));
		Assert.Contains("ACH_FREE_P1", SteamUserStats.achievements);
		Assert.Contains("ACH_PACK_FREE_ALL", SteamUserStats.achievements);

		g.Run("wait 400", "click 960 540", "wait 250");
		Assert.NotNull(Game.Find("MainMenu"));
		Assert.Contains("free_p1", Game.ListNodes());
		g.Run("wait 120");
		Assert.NotNull(Game.Find("free_p1/Sprite/ClearFix1"));
		Assert.Equal(0, Engine.errors);
	}
}
