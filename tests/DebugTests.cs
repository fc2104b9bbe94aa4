/*
 * Checks that key A auto-places pieces only in debug mode, and that captured mouse input replays
 * to the same board. The first test runs a game without debug.dat, then one with an encrypted
 * debug.dat in the data folder, and deletes the file in a finally block so later boots start in
 * normal mode. The second records two drags under a fixed random seed, saves them to a temp file,
 * and replays them on a second game seeded the same way, comparing a text snapshot of the board.
 */
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;
using PieceModel = Jigsaw.Piece.Model;

/// <summary>
/// Debug auto-play (only with a debug.dat that decrypts to GameManager's key) and input capture
/// and replay, in a 2x2 puzzle.
/// </summary>
public class DebugTests
{
	/// <summary>
	/// Piece models of every scene object that has one, skipping those flagged bEmpty; it is
	/// re-read on each access, so it follows the current scene.
	/// </summary>
	static PieceModel[] Pieces => Engine.Objects.Select(o => o.GetComponent<PieceModel>()).Where(m => m != null && !m.bEmpty).ToArray();

	[Fact]
	public void KeyAPlacesEveryPieceOnlyInDebugMode()
	{
		string debug = Path.Combine(Application.dataPath, "debug.dat");
		using (var g = new Game()) {
			g.OpenFreePack();
			g.StartFreeP1(1, false);
			g.Run("key A", "wait 300");
			// In normal mode the key does nothing, so every piece stays in the tray.
			Assert.All(Pieces, m => Assert.Equal(PieceModel.PLACE.LIST, m.Place));
		}
		try {
			File.WriteAllText(debug, Crypt.Encrypt("DEBUG_KEY_PLACEHOLDER"));
			using var g = new Game();
			Assert.True(GameManager.Instance.modeDebug);
			g.OpenFreePack();
			g.StartFreeP1(1, false);
			g.Run("key A", "wait 300");
			Assert.Equal(4, Pieces.Length);
			Assert.All(Pieces, m => Assert.True(m.Place == PieceModel.PLACE.MAIN && m.IsRightPos()));
			Assert.Equal(0, Engine.errors);
		}
		finally {
			File.Delete(debug);
		}
	}

	/// <summary>
	/// Snapshot of board pieces as name@x,y entries sorted by name and joined by spaces, so two
	/// placed pieces give exactly two entries.
	/// </summary>
	static string Board() => string.Join(" ", Pieces.Where(m => m.Place == PieceModel.PLACE.MAIN).OrderBy(m => m.name)
		.Select(m => $"{m.name}@{m.transform.position.x},{m.transform.position.y}"));

	[Fact]
	public void ACapturedGameReplaysOnAFreshOneWithTheSameResult()
	{
		string file = Path.GetTempFileName();
		string recorded;
		using (var g = new Game()) {
			g.OpenFreePack();
			// Both games seed before starting, so the tray layout, and with it where the captured
			// drags pick pieces up, is the same on replay.
			Random.InitState(7);
			g.StartFreeP1(1, false);
			Assert.True(InputCapture.StartCapture());
			g.Run("move 1600 930", "wait 1", "down 0", "wait 1", "move 500 380", "wait 1", "up 0", "wait 30",
				"move 1600 930", "wait 1", "down 0", "wait 1", "move 1100 300", "wait 1", "up 0", "wait 30");
			InputCapture.StopCapture();
			InputCapture.SaveCapture(file);
			recorded = Board();
		}
		Assert.Equal(2, recorded.Split(' ').Length);
		using (var g = new Game()) {
			g.OpenFreePack();
			Random.InitState(7);
			g.StartFreeP1(1, false);
			g.Run("move 10 10");
			InputCapture.ReplayCapture(file);
			g.Run("wait 80");
			Assert.False(InputCapture.isReplaying());
			Assert.Equal(recorded, Board());

			// A replay that ended with a button held leaves nothing held for the next one.
			Assert.True(InputCapture.StartCapture());
			g.Run("down 1", "wait 1");
			InputCapture.StopCapture();
			InputCapture.SaveCapture(file);
			g.Run("up 1", "wait 1");
			InputCapture.ReplayCapture(file);
			g.Run("wait 5");
			InputCapture.ReplayCapture(file);
			Assert.False(InputCapture.GetMouseButton(1));
			Assert.Equal(0, Engine.errors);
		}
		File.Delete(file);
	}
}
