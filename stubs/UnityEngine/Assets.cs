// Stand-in for the Unity engine (headless): application paths, log, input, time, Resources and
// asset bundles read from files, audio timing (no sound), JsonUtility on Newtonsoft.Json and scene
// loading. Not Unity's code; written from its callers in src/.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Serialization;

namespace UnityEngine
{
	public enum SystemLanguage { Chinese = 6, English = 10, Japanese = 22, ChineseSimplified = 40, ChineseTraditional = 41, Unknown = 42 }

	public static class Application
	{
		public static string dataPath = Path.Combine(AppContext.BaseDirectory, "Data");
		public static string persistentDataPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".jigsaw");
		public static string streamingAssetsPath => dataPath + "/StreamingAssets";
		/// <summary>
		/// Only LANG is read here, and any language it does not name as Japanese or Chinese gives
		/// English, where Unity reports the system's own language.
		/// </summary>
		public static SystemLanguage systemLanguage
		{
			get {
				string lang = Environment.GetEnvironmentVariable("LANG") ?? string.Empty;
				if (lang.StartsWith("ja")) return SystemLanguage.Japanese;
				if (lang.StartsWith("zh_TW") || lang.StartsWith("zh_HK")) return SystemLanguage.ChineseTraditional;
				if (lang.StartsWith("zh")) return SystemLanguage.ChineseSimplified;
				return SystemLanguage.English;
			}
		}
		/// <summary>Ends the frame loop after OnApplicationQuit.</summary>
		public static void Quit() => Engine.Quit();
	}

	public static class Debug
	{
		public static void Log(object m) => Engine.output($"[{Engine.frame}] {m}");
		public static void LogError(object m) => Engine.output($"[{Engine.frame}] Error: {m}");
	}

	public static class Time
	{
		/// <summary>
		/// Each frame counts as exactly 1/60 s here, where Unity measures the real time of the last
		/// frame.
		/// </summary>
		public static float deltaTime => 1f / 60f;
		public static float time { get; internal set; }
	}

	public enum KeyCode
	{
		None = 0, Backspace = 8, Tab = 9, Return = 13, Escape = 27, Space = 32,
		Alpha0 = 48, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
		A = 97, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
		UpArrow = 273, DownArrow, RightArrow, LeftArrow,
		RightShift = 303, LeftShift, RightControl, LeftControl, RightAlt, LeftAlt,
	}

	/// <summary>Mouse and keys as the start's typed commands set them; Down and Up last one frame.</summary>
	public static class Input
	{
		public static Vector3 mousePosition { get; set; }
		static readonly HashSet<int> held = new HashSet<int>(), down = new HashSet<int>(), up = new HashSet<int>();
		static readonly HashSet<KeyCode> keys = new HashSet<KeyCode>(), keysDown = new HashSet<KeyCode>(), keysUp = new HashSet<KeyCode>();
		static float wheel;

		public static void SetMouseButton(int b, bool pressed)
		{
			if (pressed && held.Add(b)) down.Add(b);
			if (!pressed && held.Remove(b)) up.Add(b);
		}
		public static void SetKey(KeyCode k, bool pressed)
		{
			if (pressed && keys.Add(k)) keysDown.Add(k);
			if (!pressed && keys.Remove(k)) keysUp.Add(k);
		}
		public static void SetWheel(float d) => wheel = d;
		internal static void EndFrame() { down.Clear(); up.Clear(); keysDown.Clear(); keysUp.Clear(); wheel = 0; }
		internal static void Reset() { EndFrame(); held.Clear(); keys.Clear(); mousePosition = Vector3.zero; }

		public static bool GetMouseButton(int b) => held.Contains(b);
		public static bool GetMouseButtonDown(int b) => down.Contains(b);
		public static bool GetMouseButtonUp(int b) => up.Contains(b);
		/// <summary>
		/// Only "Mouse ScrollWheel" gives a value here; every other axis gives 0, where Unity reads
		/// its configured axes and throws for an undefined name.
		/// </summary>
		public static float GetAxis(string axis) => axis == "Mouse ScrollWheel" ? wheel : 0;
		public static bool GetKey(KeyCode k) => keys.Contains(k);
		public static bool GetKeyDown(KeyCode k) => keysDown.Contains(k);
		public static bool GetKeyUp(KeyCode k) => keysUp.Contains(k);
		public static bool GetKey(string name) => GetKey(KeyOf(name));
		public static KeyCode KeyOf(string name) => name switch {
			"up" => KeyCode.UpArrow, "down" => KeyCode.DownArrow, "left" => KeyCode.LeftArrow, "right" => KeyCode.RightArrow,
			"return" => KeyCode.Return, "escape" => KeyCode.Escape,
			_ => Enum.Parse<KeyCode>(name, true),
		};
	}

	public class TextAsset : Object
	{
		public string text { get; }
		public TextAsset(string text) { this.text = text; }
	}

	public class AudioClip : Object
	{
		public float length { get; private set; }
		/// <summary>The length comes from the WAV header: data bytes over bytes per second.</summary>
		internal static AudioClip FromWav(string name, byte[] d)
		{
			int byteRate = 0, dataSize = 0;
			for (int p = 12; p + 8 <= d.Length;) {
				string id = System.Text.Encoding.ASCII.GetString(d, p, 4);
				int size = BitConverter.ToInt32(d, p + 4);
				if (id == "fmt ") byteRate = BitConverter.ToInt32(d, p + 12);
				if (id == "data") dataSize = size;
				p += 8 + size + (size & 1);
			}
			return new AudioClip { name = name, length = byteRate == 0 ? 0 : (float)dataSize / byteRate };
		}
	}

	public class AudioSource : Behaviour
	{
		float startTime;
		bool playing;
		public AudioClip clip;
		public float volume = 1;
		public bool loop;
		public bool isPlaying => playing && clip != null && (loop || Time.time - startTime < clip.length);
		/// <summary>
		/// Play makes no sound here and only records the start time, so isPlaying turns false after
		/// clip.length seconds of Time.time, while Unity plays the audio.
		/// </summary>
		public void Play() { playing = true; startTime = Time.time; }
		public void Stop() { playing = false; }
	}

	public class SerializeField : Attribute { }

	public static class Resources
	{
		internal static readonly Dictionary<(string, Type), Object> cache = new Dictionary<(string, Type), Object>();

		public static T Load<T>(string path) where T : Object => Load(path, typeof(T)) as T;
		public static Object Load(string path) => Load(path, typeof(Object));
		public static Object Load(string path, Type type)
		{
			if (cache.TryGetValue((path, type), out var o)) return o;
			if (type == typeof(Object) || type == typeof(GameObject)) {
				o = Engine.PrefabAsset(path);
				if (o != null || type == typeof(GameObject)) return o;
			}
			string file = Path.Combine(Application.dataPath, "Resources", path);
			o = AssetBundle.Read(Path.GetFileName(path), type, ext => File.Exists(file + ext) ? File.ReadAllBytes(file + ext) : null);
			if (o != null) cache[(path, type)] = o;
			return o;
		}
	}

	public class AssetBundle : Object
	{
		internal static readonly HashSet<string> loaded = new HashSet<string>();
		string path;
		ZipArchive zip;

		public static AssetBundle LoadFromFile(string path)
		{
			string full = Path.GetFullPath(path);
			if (!File.Exists(full) || loaded.Contains(full)) return null;
			try {
				var ab = new AssetBundle { path = full, zip = ZipFile.OpenRead(full), name = Path.GetFileName(full) };
				loaded.Add(full);
				return ab;
			}
			catch (InvalidDataException) { return null; }
		}

		ZipArchiveEntry Entry(string n) => zip?.Entries.FirstOrDefault(e =>
			string.Equals(e.FullName, n, StringComparison.OrdinalIgnoreCase) ||
			string.Equals(Path.ChangeExtension(e.FullName, null), n, StringComparison.OrdinalIgnoreCase));

		public bool Contains(string n) => Entry(n) != null;
		public T LoadAsset<T>(string n) where T : Object => LoadAsset(n, typeof(T)) as T;
		public Object LoadAsset(string n, Type type) => Read(n, type, ext => {
			var e = Entry(n + ext);
			if (e == null) return null;
			using var s = e.Open();
			using var m = new MemoryStream();
			s.CopyTo(m);
			return m.ToArray();
		});
		public void Unload(bool unloadAllLoadedObjects)
		{
			zip?.Dispose();
			zip = null;
			loaded.Remove(path);
		}

		/// <summary>Reads an asset of the asked type from the first file of a fitting extension.</summary>
		internal static Object Read(string name, Type type, Func<string, byte[]> read)
		{
			byte[] d;
			bool Any(Type t) => type == typeof(Object) || type.IsAssignableFrom(t) || t.IsAssignableFrom(type);
			if (Path.HasExtension(name) && (d = read("")) != null) {
				string ext = Path.GetExtension(name).ToLowerInvariant();
				if (ext == ".png") return Texture2D.FromPng(name, d);
				if (ext == ".wav") return AudioClip.FromWav(name, d);
				return new TextAsset(System.Text.Encoding.UTF8.GetString(d)) { name = name };
			}
			if (type == typeof(Sprite) && (d = read(".png")) != null) {
				var tex = Texture2D.FromPng(name, d);
				return Sprite.Create(tex, new Rect(0, 0, tex.width, tex.height), new Vector2(0.5f, 0.5f), 1);
			}
			if (Any(typeof(Texture2D)) && type != typeof(Sprite) && (d = read(".png")) != null) return Texture2D.FromPng(name, d);
			if (Any(typeof(AudioClip)) && (d = read(".wav")) != null) return AudioClip.FromWav(name, d);
			if (Any(typeof(TextAsset)))
				foreach (string ext in new[] { ".txt", ".json", ".bytes" })
					if ((d = read(ext)) != null) return new TextAsset(System.Text.Encoding.UTF8.GetString(d)) { name = name };
			if (type == typeof(Font) && read(".ttf") != null) return new Font { name = name };
			return null;
		}
	}

	/// <summary>Unity's rules on Newtonsoft.Json: fields only (public, or marked SerializeField), enums as numbers.</summary>
	public static class JsonUtility
	{
		class Fields : DefaultContractResolver
		{
			protected override List<MemberInfo> GetSerializableMembers(Type t) => SerializedFields(t).Cast<MemberInfo>().ToList();
			protected override JsonProperty CreateProperty(MemberInfo m, MemberSerialization ms)
			{
				var p = base.CreateProperty(m, ms);
				p.Readable = p.Writable = true;
				return p;
			}
		}
		static readonly JsonSerializerSettings settings = new JsonSerializerSettings {
			ContractResolver = new Fields(), ObjectCreationHandling = ObjectCreationHandling.Replace,
		};

		static IEnumerable<FieldInfo> SerializedFields(Type t)
		{
			var all = new List<FieldInfo>();
			for (Type c = t; c != null && c != typeof(object); c = c.BaseType)
				all.InsertRange(0, c.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
					.Where(f => !f.IsInitOnly && !f.IsDefined(typeof(NonSerializedAttribute)) && (f.IsPublic || f.IsDefined(typeof(SerializeField)))));
			return all;
		}

		public static T FromJson<T>(string json) => JsonConvert.DeserializeObject<T>(json, settings);

		public static string ToJson(object obj) => ToJson(obj, false);
		public static string ToJson(object obj, bool prettyPrint) =>
			obj == null ? string.Empty : ToToken(obj, obj.GetType(), 0).ToString(prettyPrint ? Formatting.Indented : Formatting.None);

		static JToken ToToken(object v, Type t, int depth)
		{
			if (t == typeof(string)) return new JValue((string)v ?? string.Empty);
			if (t.IsEnum) return new JValue(Convert.ToInt64(v));
			if (t.IsPrimitive || t == typeof(decimal)) return new JValue(v);
			var element = t.IsArray ? t.GetElementType() : t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>) ? t.GetGenericArguments()[0] : null;
			if (element != null) {
				var a = new JArray();
				if (v != null && depth < 10) foreach (var e in (IEnumerable)v) a.Add(ToToken(e, element, depth + 1));
				return a;
			}
			var o = new JObject();
			if (depth >= 10) return o;
			v ??= Activator.CreateInstance(t, true);
			foreach (var f in SerializedFields(t)) {
				if (!f.FieldType.IsPrimitive && !f.FieldType.IsEnum && f.FieldType != typeof(string) && !f.FieldType.IsArray
					&& !(f.FieldType.IsGenericType && f.FieldType.GetGenericTypeDefinition() == typeof(List<>))
					&& !f.FieldType.IsDefined(typeof(SerializableAttribute))) continue;
				o[f.Name] = ToToken(f.GetValue(v), f.FieldType, depth + 1);
			}
			return o;
		}
	}
}

namespace UnityEngine.SceneManagement
{
	public static class SceneManager
	{
		/// <summary>The scene changes at the end of the frame, as in Unity.</summary>
		public static void LoadScene(string name) => Engine.pendingScene = name;
	}
}

namespace UnityEngine.Events
{
	public delegate void UnityAction<T0>(T0 arg);
	public class UnityEvent<T0>
	{
		readonly List<UnityAction<T0>> listeners = new List<UnityAction<T0>>();
		/// <summary>
		/// Listeners are only stored: this stub has no Invoke, so nothing added here is ever
		/// called, unlike Unity's UnityEvent.
		/// </summary>
		public void AddListener(UnityAction<T0> a) => listeners.Add(a);
	}
}

namespace UnityEngine.UI
{
	public class Graphic : Behaviour { public virtual Color color { get; set; } = Color.white; }
	/// <summary>
	/// Only stores the rectangle and clips nothing, while Unity clips the drawn graphic to it.
	/// </summary>
	public class MaskableGraphic : Graphic { public Rect clipRect; public virtual void SetClipRect(Rect r, bool valid) => clipRect = r; }
	public class Image : MaskableGraphic { public Sprite sprite; }
	public class RawImage : MaskableGraphic { public Texture texture; public Rect uvRect; }
	public class Text : MaskableGraphic
	{
		public virtual string text { get; set; } = string.Empty;
		public int fontSize = 14;
		public TextAnchor alignment;
		public HorizontalWrapMode horizontalOverflow;
		public VerticalWrapMode verticalOverflow;
		/// <summary>
		/// Estimated here rather than measured from glyphs as in Unity: "abc" at fontSize 14 gives
		/// 3 × 14 × 0.6 = 25.2.
		/// </summary>
		public virtual float preferredWidth => (text ?? string.Empty).Length * fontSize * 0.6f;
	}
	public class Selectable : Behaviour { public bool interactable = true; }
	public class InputField : Selectable
	{
		public class EndEditEvent : UnityEngine.Events.UnityEvent<string> { }
		public class OnChangeEvent : UnityEngine.Events.UnityEvent<string> { }
		public EndEditEvent onEndEdit = new EndEditEvent();
		public OnChangeEvent onValueChanged = new OnChangeEvent();
		public int characterLimit;
		public string text = string.Empty;
		/// <summary>
		/// An empty body here, where Unity would focus the field for typing.
		/// </summary>
		public void ActivateInputField() { }
	}
}

namespace UnityEngine
{
	public class Canvas : Behaviour { public Camera worldCamera; public string sortingLayerName; }
	public class RectTransform : Transform { public Rect rect => new Rect(-sizeDelta.x * pivot.x, -sizeDelta.y * pivot.y, sizeDelta.x, sizeDelta.y); public Vector2 pivot = new Vector2(0.5f, 0.5f); public Vector2 sizeDelta; }
}
