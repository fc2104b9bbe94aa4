// Stand-in for the Unity engine (headless): camera projection, renderers that keep their state
// only, textures, sprites, fonts, colliders and raycasts. Nothing is drawn. Not Unity's code;
// written from its callers in src/.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
	public static class Screen
	{
		/// <summary>
		/// Fixed sizes here; Unity reports the size of the current window or display.
		/// </summary>
		public static int width = 1920;
		public static int height = 1080;
	}

	public enum TransparencySortMode { Default, Perspective, Orthographic, CustomAxis }

	public class Camera : Behaviour
	{
		public bool orthographic;
		public float orthographicSize = 5, nearClipPlane = 0.3f, farClipPlane = 1000;
		public Color backgroundColor;
		public Rect rect = new Rect(0, 0, 1, 1);
		public TransparencySortMode transparencySortMode;
		public Vector3 transparencySortAxis;

		public static Camera main
		{
			get {
				foreach (var go in Engine.Objects)
					if (go.tag == "MainCamera" && go.activeInHierarchy) {
						var c = go.GetComponent<Camera>();
						if (c != null && c.enabled) return c;
					}
				return null;
			}
		}

		Rect PixelRect => new Rect(rect.x * Screen.width, rect.y * Screen.height, rect.width * Screen.width, rect.height * Screen.height);
		float UnitsPerPixel => 2 * orthographicSize / PixelRect.height;

		public Vector3 ScreenToWorldPoint(Vector3 p)
		{
			Rect r = PixelRect;
			Vector3 c = transform.position;
			// Every camera is treated as orthographic and unrotated here: the orthographic flag
			// and the camera's rotation are ignored, unlike Unity, which uses the camera's full
			// projection. With the defaults, a size of 5 over 1080 pixels gives about 0.00926
			// units per pixel, so the screen centre (960, 540) maps to the camera's own x and y.
			return new Vector3(c.x + (p.x - (r.x + r.width / 2)) * UnitsPerPixel, c.y + (p.y - (r.y + r.height / 2)) * UnitsPerPixel, c.z + p.z);
		}
		public Vector3 WorldToScreenPoint(Vector3 w)
		{
			Rect r = PixelRect;
			Vector3 c = transform.position;
			return new Vector3(r.x + r.width / 2 + (w.x - c.x) / UnitsPerPixel, r.y + r.height / 2 + (w.y - c.y) / UnitsPerPixel, w.z - c.z);
		}
		public Ray ScreenPointToRay(Vector3 p) => new Ray(ScreenToWorldPoint(new Vector3(p.x, p.y, nearClipPlane)), Vector3.forward);
	}

	/// <summary>Sorting layer names get an id on first use.</summary>
	static class SortingLayers
	{
		static readonly List<string> names = new List<string> { "Default" };
		public static int Id(string n)
		{
			int i = names.IndexOf(n ?? "Default");
			if (i < 0) { names.Add(n); i = names.Count - 1; }
			return i;
		}
		public static string Name(int id) => id >= 0 && id < names.Count ? names[id] : "Default";
	}

	public class Renderer : Component
	{
		Material _material;
		public bool enabled = true;
		public int sortingLayerID, sortingOrder;
		public string sortingLayerName { get => SortingLayers.Name(sortingLayerID); set => sortingLayerID = SortingLayers.Id(value); }
		public Material material { get => _material ??= new Material(); set => _material = value == null ? null : new Material(value); }
	}
	public class MeshRenderer : Renderer { }

	public class Material : Object
	{
		public Color color = Color.white;
		public readonly Dictionary<string, Texture> textures = new Dictionary<string, Texture>();
		public readonly Dictionary<string, float> floats = new Dictionary<string, float>();
		public Material() { }
		public Material(Material m)
		{
			name = m.name; color = m.color;
			foreach (var kv in m.textures) textures[kv.Key] = kv.Value;
			foreach (var kv in m.floats) floats[kv.Key] = kv.Value;
		}
		public void SetTexture(string n, Texture t) => textures[n] = t;
		public void SetFloat(string n, float f) => floats[n] = f;
	}

	public enum SpriteDrawMode { Simple, Sliced, Tiled }
	public enum SpriteMaskInteraction { None, VisibleInsideMask, VisibleOutsideMask }

	public class SpriteRenderer : Renderer
	{
		Sprite _sprite;
		Vector2 _size;
		public Color color = Color.white;
		public SpriteDrawMode drawMode;
		public SpriteMaskInteraction maskInteraction;
		public Sprite sprite { get => _sprite; set { _sprite = value; if (value != null) _size = value.Size; } }
		public Vector2 size { get => _size; set => _size = value; }
		internal Bounds LocalBounds => drawMode == SpriteDrawMode.Simple ? sprite?.LocalBounds ?? new Bounds() : new Bounds(Vector3.zero, size);
	}

	public class SpriteMask : Renderer
	{
		public Sprite sprite;
		public bool isCustomRangeActive;
		public float alphaCutoff;
		public int backSortingLayerID, frontSortingLayerID, frontSortingOrder;
	}

	public enum TextureWrapMode { Repeat, Clamp, Mirror, MirrorOnce }

	public class Texture : Object
	{
		internal int w, h;
		public virtual int width => w;
		public virtual int height => h;
		public TextureWrapMode wrapMode;
	}

	public class Texture2D : Texture
	{
		public Texture2D(int width, int height) { w = width; h = height; }
		/// <summary>A PNG's size is read from its header; no pixels are kept.</summary>
		internal static Texture2D FromPng(string name, byte[] data)
		{
			if (data.Length < 24) return null;
			int Big(int o) => data[o] << 24 | data[o + 1] << 16 | data[o + 2] << 8 | data[o + 3];
			return new Texture2D(Big(16), Big(20)) { name = name };
		}
	}

	public class Sprite : Object
	{
		public Texture2D texture { get; private set; }
		public Rect textureRect { get; private set; }
		public Vector2 pivot { get; private set; }
		public float pixelsPerUnit { get; private set; }
		internal Vector2 Size => new Vector2(textureRect.width / pixelsPerUnit, textureRect.height / pixelsPerUnit);
		internal Bounds LocalBounds => new Bounds(new Vector3((0.5f - pivot.x) * Size.x, (0.5f - pivot.y) * Size.y, 0), Size);

		public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit = 100, uint extrude = 0)
			=> texture == null ? throw new ArgumentNullException(nameof(texture))
			: new Sprite { texture = texture, textureRect = rect, pivot = pivot, pixelsPerUnit = pixelsPerUnit, name = texture.name };
	}

	public class Mesh : Object
	{
		public Vector3[] vertices = new Vector3[0];
		public Vector2[] uv = new Vector2[0], uv2 = new Vector2[0];
		public int[] triangles = new int[0];
		public Bounds bounds;
		/// <summary>
		/// Empty here; Unity computes the normals from the triangles.
		/// </summary>
		public void RecalculateNormals() { }
		internal static Mesh Quad() => new Mesh {
			name = "Quad",
			vertices = new[] { new Vector3(-0.5f, -0.5f), new Vector3(0.5f, 0.5f), new Vector3(0.5f, -0.5f), new Vector3(-0.5f, 0.5f) },
			uv = new[] { new Vector2(0, 0), new Vector2(1, 1), new Vector2(1, 0), new Vector2(0, 1) },
			triangles = new[] { 0, 1, 2, 1, 0, 3 },
			bounds = new Bounds(Vector3.zero, new Vector3(1, 1, 0)),
		};
	}

	public class MeshFilter : Component
	{
		public Mesh mesh;
	}

	public enum FontStyle { Normal, Bold, Italic, BoldAndItalic }
	public enum TextAnchor { UpperLeft, UpperCenter, UpperRight, MiddleLeft, MiddleCenter, MiddleRight, LowerLeft, LowerCenter, LowerRight }
	public enum HorizontalWrapMode { Wrap, Overflow }
	public enum VerticalWrapMode { Truncate, Overflow }

	public struct CharacterInfo
	{
		public int advance;
	}

	public class Font : Object
	{
		/// <summary>No glyphs are drawn: every character advances by about half its size.</summary>
		public bool GetCharacterInfo(char ch, out CharacterInfo info, int size, FontStyle style)
		{
			info = new CharacterInfo { advance = ch == ' ' ? size / 3 : ch > 0xff ? size : size * 3 / 5 };
			// Always true here, where Unity returns false for a character the font does not have.
			return true;
		}
	}

	public class TextMesh : Component
	{
		public string text = string.Empty;
		public Color color = Color.white;
		public float characterSize = 1;
		public Font font;
		public FontStyle fontStyle;
		public int fontSize;
		public TextAnchor anchor;
		internal Bounds LocalBounds
		{
			get {
				int size = fontSize == 0 ? 13 : fontSize;
				string[] lines = (text ?? string.Empty).Split('\n');
				float w = lines.Max(l => l.Sum(c => (font ?? new Font()).GetCharacterInfo(c, out var ci, size, fontStyle) ? ci.advance : 0));
				float h = lines.Length * size;
				float s = characterSize * 0.1f;
				int col = (int)anchor % 3, row = (int)anchor / 3;
				return new Bounds(new Vector3((0.5f - col * 0.5f) * w * s, (row * 0.5f - 0.5f) * h * s, 0), new Vector3(w * s, h * s, 0));
			}
		}
	}

	public class Collider : Component
	{
		public bool enabled = true;
		public bool isTrigger;
	}
	public class MeshCollider : Collider { }

	public class BoxCollider : Collider
	{
		public Vector3 center;
		public Vector3 size = Vector3.one;

		/// <summary>A box added to an object with a sprite or text takes that renderer's bounds.</summary>
		internal void FitRenderer()
		{
			Bounds? b = gameObject.GetComponent<SpriteRenderer>() is SpriteRenderer sr && sr.sprite != null ? sr.LocalBounds
				: gameObject.GetComponent<TextMesh>() is TextMesh tm ? tm.LocalBounds : (Bounds?)null;
			if (b != null) { center = b.Value.center; size = b.Value.size; }
		}

		/// <summary>Ray against the box in its object's world transform; the distance along the ray.</summary>
		internal bool Hit(Ray ray, out float distance)
		{
			distance = 0;
			Transform t = transform;
			Quaternion rot = t.rotation;
			Vector3 scale = t.lossyScale;
			Vector3 c = t.TransformPoint(center) - ray.origin;
			float tmin = float.NegativeInfinity, tmax = float.PositiveInfinity;
			Vector3[] axes = { new Vector3(1, 0, 0), new Vector3(0, 1, 0), new Vector3(0, 0, 1) };
			float[] half = { Math.Abs(size.x * scale.x) / 2, Math.Abs(size.y * scale.y) / 2, Math.Abs(size.z * scale.z) / 2 };
			for (int i = 0; i < 3; i++) {
				Vector3 u = rot * axes[i];
				float p = Vector3.Dot(u, c), f = Vector3.Dot(u, ray.direction);
				if (Math.Abs(f) > 1e-6f) {
					float t1 = (p - half[i]) / f, t2 = (p + half[i]) / f;
					tmin = Math.Max(tmin, Math.Min(t1, t2));
					tmax = Math.Min(tmax, Math.Max(t1, t2));
				}
				else if (Math.Abs(p) > half[i] + 1e-4f) return false;
			}
			if (tmax < tmin - 1e-4f || tmax < 0) return false;
			distance = Math.Max(tmin, 0);
			return true;
		}
	}

	public static class Physics
	{
		public static bool Raycast(Ray ray, out RaycastHit hit)
		{
			hit = default;
			float best = float.PositiveInfinity;
			foreach (var go in Engine.Objects.ToList()) {
				if (!go.activeInHierarchy) continue;
				// Only BoxColliders are tested; a MeshCollider or any other collider is never hit,
				// unlike Unity.
				foreach (var box in go.components.OfType<BoxCollider>())
					if (box.enabled && !box.destroyed && box.Hit(ray, out float d) && d < best) {
						best = d;
						hit = new RaycastHit { collider = box, distance = d, point = ray.origin + ray.direction * d };
					}
			}
			return hit.collider != null;
		}
	}
}
