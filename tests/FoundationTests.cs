/*
 * Tests the lower layers on their own: layout loading and click dispatch, the text cipher, DLC
 * install reporting, and background music moving to the next track. Each test gets a fresh engine
 * from Engine.Reset and a temporary Application.dataPath, which Dispose restores and deletes.
 * Parallel runs are turned off for the assembly because these are global static settings. Helpers
 * build the smallest PNG header and the 8 kHz mono 8-bit WAV the loaders need, plus layout JSON
 * blocks.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using ImageLayoutLib;
using Steamworks;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class FoundationTests : IDisposable
{
	/// <summary>
	/// xUnit makes a new instance for each test, so each test gets its own empty folder here.
	/// </summary>
	readonly string data = Directory.CreateTempSubdirectory("jigsaw-data").FullName;
	readonly string oldData = Application.dataPath;

	public FoundationTests()
	{
		Engine.Reset();
		Application.dataPath = data;
	}

	public void Dispose()
	{
		Application.dataPath = oldData;
		Directory.Delete(data, true);
	}

	void Write(string path, byte[] bytes)
	{
		Directory.CreateDirectory(Path.GetDirectoryName(Path.Combine(data, path)));
		File.WriteAllBytes(Path.Combine(data, path), bytes);
	}

	static byte[] Png(int w, int h)
	{
		// PNG signature in the first 8 bytes, then width and height as big-endian ints at offsets
		// 16 and 20, where the IHDR chunk keeps them; every other byte stays zero.
		var b = new byte[33];
		new byte[] { 0x89, (byte)'P', (byte)'N', (byte)'G', 13, 10, 26, 10 }.CopyTo(b, 0);
		BitConverter.GetBytes(System.Buffers.Binary.BinaryPrimitives.ReverseEndianness(w)).CopyTo(b, 16);
		BitConverter.GetBytes(System.Buffers.Binary.BinaryPrimitives.ReverseEndianness(h)).CopyTo(b, 20);
		return b;
	}

	static byte[] Wav(float seconds)
	{
		// At one byte per sample, size counts both samples and data bytes, e.g. 0.5 s gives 4000
		// bytes and a RIFF size of 4036.
		int rate = 8000, size = (int)(rate * seconds);
		var m = new MemoryStream();
		var w = new BinaryWriter(m);
		w.Write("RIFF"u8.ToArray()); w.Write(36 + size); w.Write("WAVEfmt "u8.ToArray());
		w.Write(16); w.Write((short)1); w.Write((short)1); w.Write(rate); w.Write(rate); w.Write((short)1); w.Write((short)8);
		w.Write("data"u8.ToArray()); w.Write(size); w.Write(new byte[size]);
		return m.ToArray();
	}

	/// <summary>
	/// Turns an offset from the screen centre into a top-left corner with y down: ox -300, w 100
	/// gives bx 610; oy 0, h 50 gives by 515.
	/// </summary>
	static string Block(string file, float ox, float oy, float w, float h, int pri) =>
		$"{{\"filename\":\"{file}\",\"id\":0,\"bx\":{960 + ox - w / 2},\"by\":{540 - oy - h / 2},\"u1\":0,\"v1\":0,\"u2\":0.1,\"v2\":0.1," +
		$"\"vx\":0,\"vy\":0,\"w\":{w},\"h\":{h},\"ox\":{ox},\"oy\":{oy},\"pri\":{pri}}}";

	[Fact]
	public void LayoutMergesBlocksAndMouseReachesCallbackAsDecide()
	{
		// Three blocks share the name ok with suffixes N, H and P; the asserts below expect them
		// merged into one texture key and one button object.
		string json = "{\"Canvas\":{\"Width\":1920,\"Height\":1080},\"Block\":[],\"CenterBlock\":[" +
			Block("ok.button.N", -300, 0, 100, 50, 1) + "," + Block("ok.button.H", -300, 0, 100, 50, 2) + "," +
			Block("ok.button.P", -300, 0, 100, 50, 3) + "," + Block("go.transbutton", 300, 100, 80, 80, 4) + "]}";
		Write("Resources/Images/t.json", System.Text.Encoding.UTF8.GetBytes(json));
		Write("Resources/Images/t.png", Png(1920, 1080));

		ILCamera.Create(1920, 1080);
		GameObject obj = ImageLayout.Load("Images/t", 1);
		ImageLayout layout = obj.GetComponent<ImageLayout>();
		layout.Realize(false, new Vector2(1920, 1080));
		var got = new List<(ACTION, string)>();
		layout.RegistActionFunc((p, act, name) => got.Add((act, name)));

		Assert.Single(TextureManage.Instance.Find("Images/t").Map.Keys, k => k.name == "ok");
		Assert.IsType<ImageLayoutLib.Object.ObjButton>(layout.FindObject("ok"));

		Engine.Frame();
		// (660,540) is the centre of the ok block and (1260,640) that of go, at 960+300 and
		// 540+100; move, press and release each get their own frame.
		foreach (var (x, y) in new[] { (660f, 540f), (1260f, 640f) }) {
			Input.mousePosition = new Vector3(x, y);
			Engine.Frame();
			Input.SetMouseButton(0, true);
			Engine.Frame();
			Input.SetMouseButton(0, false);
			Engine.Frame();
		}
		Assert.Contains((ACTION.DECIDE, "ok"), got);
		Assert.Contains((ACTION.DECIDE, "go"), got);
		Assert.Equal(0, Engine.errors);
	}

	[Fact]
	public void CryptRoundTripsAndRejectsForeignText()
	{
		string text = "{\"vol_bgm\":5,\"name\":\"パズル\"}";
		string sec = Crypt.Encrypt(text);
		Assert.NotEqual(text, sec);
		Assert.Equal(text, Crypt.Decrypt(sec));
		Assert.ThrowsAny<Exception>(() => Crypt.Decrypt(text));
		Assert.ThrowsAny<Exception>(() => Crypt.Decrypt(Convert.ToBase64String(new byte[32])));
	}

	[Fact]
	public void DlcIsMissingUntilInstalledAndReportedOnce()
	{
		// DLC state is static, so it is reset both before and after the test.
		SteamApps.ResetDlc();
		SteamLib.Initialize();
		Assert.False(SteamLib.IsInstalled(4001));
		Assert.False(SteamLib.IsUpdateDLCInstalled(4001));
		SteamApps.InstallDlc(4001);
		// The install is reported as an update only once; the next query returns false while
		// IsInstalled stays true.
		Assert.True(SteamLib.IsUpdateDLCInstalled(4001));
		Assert.False(SteamLib.IsUpdateDLCInstalled(4001));
		Assert.True(SteamLib.IsInstalled(4001));
		SteamApps.ResetDlc();
	}

	[Fact]
	public void MusicMovesToTheNextTrackWhenOneEnds()
	{
		string bundle = Path.Combine(data, "src");
		Directory.CreateDirectory(bundle);
		File.WriteAllBytes(Path.Combine(bundle, "BGM01.wav"), Wav(0.5f));
		File.WriteAllBytes(Path.Combine(bundle, "BGM02.wav"), Wav(0.5f));
		Directory.CreateDirectory(Path.Combine(data, "BGM"));
		// The zip goes under BGM as mine, with no extension, and holds BGM01 and BGM02.
		ZipFile.CreateFromDirectory(bundle, Path.Combine(data, "BGM", "mine"));

		var sound = new GameObject("SoundTable").AddComponent<SoundTable2>();
		Assert.False(sound.MakeTable("absent"));
		Assert.True(sound.MakeTable("mine"));
		Assert.Equal(2, sound.GetTableCount());
		var ended = new List<int>();
		// The stop callback plays the next track, wrapping to 0 after the last.
		sound.RegistBGMStopCB(i => { ended.Add(i); sound.PlayBGM((i + 1) % sound.GetTableCount()); });
		sound.PlayBGM(0);
		// Only the first track is expected to end within these frames, so ended holds just 0 and
		// index 1 is still playing.
		for (int i = 0; i < 40; i++) Engine.Frame();
		Assert.Equal(new[] { 0 }, ended);
		Assert.Equal(1, sound.GetBGMIndex());
		Assert.True(sound.IsPlayingBGM());
	}
}
