// Stand-in for the Unity engine (headless): objects, components, transforms, engine messages,
// coroutines and the frame loop. It draws nothing. Not Unity's code; written from its callers in src/.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
	public class Object
	{
		internal bool destroyed;
		string _name = string.Empty;
		public virtual string name { get => _name; set => _name = value; }

		static bool IsNull(Object o) => o is null || o.destroyed;
		public static bool operator ==(Object a, Object b)
		{
			if (IsNull(a) || IsNull(b)) return IsNull(a) && IsNull(b);
			return ReferenceEquals(a, b);
		}
		public static bool operator !=(Object a, Object b) => !(a == b);
		public static implicit operator bool(Object o) => !IsNull(o);
		public override bool Equals(object o) => o is Object u ? this == u : o is null && destroyed;
		public override int GetHashCode() => base.GetHashCode();
		public override string ToString() => name;

		/// <summary>Only registered prefabs are instantiated: the copy is built again by its factory.</summary>
		public static T Instantiate<T>(T original) where T : Object
		{
			var go = original as GameObject;
			if (go == null || go.prefabPath == null) throw new ArgumentException("Instantiate takes a prefab loaded from Resources");
			return Engine.InstantiatePrefab(go.prefabPath) as T;
		}
		public static void Destroy(Object o)
		{
			if (!IsNull(o)) Engine.destroyQueue.Add(o);
		}
		public static void DontDestroyOnLoad(Object o)
		{
			GameObject go = o is Component c ? c.gameObject : o as GameObject;
			// In this stub the mark goes on the root of the object's hierarchy, so passing a child
			// keeps its whole tree across scene loads; Unity honours only root objects and warns
			// for a child.
			if (go != null) go.transform.root.gameObject.keep = true;
		}
	}

	public class GameObject : Object
	{
		internal readonly List<Component> components = new List<Component>();
		internal bool activeSelf = true, keep, asset;
		internal string prefabPath;
		/// <summary>
		/// Any string is taken as a tag here, unlike Unity, whose setter throws for a tag not
		/// defined in the project.
		/// </summary>
		public string tag { get; set; } = "Untagged";

		public GameObject() : this("New Game Object") { }
		public GameObject(string name)
		{
			this.name = name;
			asset = Engine.buildingAsset;
			AddComponent<Transform>();
			if (!asset) Engine.objects.Add(this);
		}

		public Transform transform => (Transform)components[0];
		public GameObject gameObject => this;
		public bool activeInHierarchy => !destroyed && activeSelf && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

		public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));
		public Component AddComponent(Type t)
		{
			var c = (Component)Activator.CreateInstance(t, true);
			c.gameObject = this;
			components.Add(c);
			if (c is TextMesh && GetComponent<MeshRenderer>() == null) AddComponent<MeshRenderer>();
			if (c is BoxCollider box) box.FitRenderer();
			if (c is MonoBehaviour mb) {
				if (!asset) Engine.behaviours.Add(mb);
				// Awake is sent here, but this stub never sends OnEnable; Unity sends it after
				// Awake and again whenever the component or its object becomes active, and
				// enabling a behaviour here sends nothing either.
				if (activeInHierarchy && !Engine.deferAwake) Engine.Awake(mb);
			}
			return c;
		}
		public T GetComponent<T>() where T : class
		{
			foreach (var c in components) if (c is T t && !c.destroyed) return t;
			return null;
		}
		public T[] GetComponents<T>() where T : class => components.Where(c => !c.destroyed).OfType<T>().ToArray();
		public Component GetComponent(Type t) => components.FirstOrDefault(c => t.IsInstanceOfType(c) && !c.destroyed);

		public void SetActive(bool value)
		{
			if (activeSelf == value) return;
			bool was = activeInHierarchy;
			activeSelf = value;
			if (asset) return;
			if (!was && activeInHierarchy) Engine.Activate(this);
			else if (was && !activeInHierarchy) Engine.Deactivate(this);
		}

		public static GameObject Find(string name)
		{
			// Only an exact name is matched, unlike Unity, which also reads a path of names joined
			// by slashes.
			foreach (var o in Engine.objects) if (!o.destroyed && o.name == name && o.activeInHierarchy) return o;
			return null;
		}

		public static GameObject CreatePrimitive(PrimitiveType type)
		{
			var go = new GameObject(type.ToString());
			// Every primitive type gets the same unit quad and a MeshCollider, which
			// Physics.Raycast here never tests; Unity builds the matching shape with its own
			// collider, such as a sphere with a SphereCollider.
			go.AddComponent<MeshFilter>().mesh = Mesh.Quad();
			go.AddComponent<MeshRenderer>();
			go.AddComponent<MeshCollider>();
			return go;
		}
	}

	public enum PrimitiveType { Sphere, Capsule, Cylinder, Cube, Plane, Quad }

	public class Component : Object
	{
		public GameObject gameObject { get; internal set; }
		public override string name { get => gameObject.name; set => gameObject.name = value; }
		public Transform transform => gameObject.transform;
		public string tag { get => gameObject.tag; set => gameObject.tag = value; }
		public T GetComponent<T>() where T : class => gameObject.GetComponent<T>();
	}

	public class Behaviour : Component
	{
		bool _enabled = true;
		public bool enabled
		{
			get => _enabled;
			set {
				if (_enabled == value) return;
				_enabled = value;
				if (!value && this is MonoBehaviour mb && gameObject.activeInHierarchy) Engine.Send(mb, "OnDisable");
			}
		}
	}

	public class Coroutine
	{
		internal IEnumerator routine;
		internal MonoBehaviour owner;
		internal object waiting;
	}

	public class MonoBehaviour : Behaviour
	{
		internal bool awoken, started;
		public Coroutine StartCoroutine(IEnumerator routine)
		{
			var co = new Coroutine { routine = routine, owner = this };
			// No active check is made, unlike Unity, which refuses to start a coroutine on an
			// inactive object; here such a coroutine runs to its first yield and is then dropped
			// by the next Frame.
			if (Engine.Step(co)) Engine.coroutines.Add(co);
			return co;
		}
	}

	public class WaitForFixedUpdate { }
	public class WaitWhile
	{
		internal Func<bool> predicate;
		public WaitWhile(Func<bool> predicate) { this.predicate = predicate; }
	}

	public class Transform : Component, IEnumerable
	{
		Transform _parent;
		internal readonly List<Transform> children = new List<Transform>();
		public Vector3 localPosition { get; set; }
		public Quaternion localRotation { get; set; } = Quaternion.identity;
		public Vector3 localScale { get; set; } = Vector3.one;

		public Transform parent { get => _parent; set => SetParent(value); }
		public Transform root => _parent == null ? this : _parent.root;
		public int childCount => children.Count;
		public Transform GetChild(int i) => children[i];
		/// <summary>
		/// Only direct children are searched, by exact name; Unity's Transform.Find also takes a
		/// slash-separated path to a deeper child.
		/// </summary>
		public Transform Find(string n) => children.FirstOrDefault(c => c.gameObject.name == n && !c.destroyed);
		public IEnumerator GetEnumerator() => children.ToList().GetEnumerator();
		public void SetSiblingIndex(int i)
		{
			var list = _parent?.children;
			if (list == null) return;
			list.Remove(this);
			list.Insert(Math.Clamp(i, 0, list.Count), this);
		}

		public void SetParent(Transform p) => SetParent(p, true);
		public void SetParent(Transform p, bool worldPositionStays)
		{
			Vector3 pos = position;
			Quaternion rot = rotation;
			Vector3 scale = lossyScale;
			_parent?.children.Remove(this);
			_parent = p;
			p?.children.Add(this);
			if (worldPositionStays) {
				position = pos;
				localRotation = _parent == null ? rot : Quaternion.Inverse(_parent.rotation) * rot;
				Vector3 ps = _parent == null ? Vector3.one : _parent.lossyScale;
				localScale = new Vector3(Div(scale.x, ps.x), Div(scale.y, ps.y), Div(scale.z, ps.z));
			}
		}
		static float Div(float a, float b) => b == 0 ? 0 : a / b;

		public Quaternion rotation => _parent == null ? localRotation : _parent.rotation * localRotation;
		public Vector3 lossyScale => _parent == null ? localScale : Vector3.Scale(_parent.lossyScale, localScale);
		public Vector3 position
		{
			get => _parent == null ? localPosition : _parent.TransformPoint(localPosition);
			set => localPosition = _parent == null ? value : _parent.InverseTransformPoint(value);
		}
		public Vector3 TransformPoint(Vector3 p)
		{
			Vector3 v = localPosition + localRotation * Vector3.Scale(localScale, p);
			return _parent == null ? v : _parent.TransformPoint(v);
		}
		public Vector3 InverseTransformPoint(Vector3 p)
		{
			Vector3 v = (_parent == null ? p : _parent.InverseTransformPoint(p)) - localPosition;
			v = Quaternion.Inverse(localRotation) * v;
			return new Vector3(Div(v.x, localScale.x), Div(v.y, localScale.y), Div(v.z, localScale.z));
		}
	}

	/// <summary>
	/// The frame loop of the stand-in: scenes and prefabs registered by the start, engine messages,
	/// coroutines, destruction at the end of the frame and scene changes.
	/// </summary>
	public static class Engine
	{
		public static readonly Dictionary<string, Action> scenes = new Dictionary<string, Action>();
		public static readonly Dictionary<string, Func<GameObject>> prefabs = new Dictionary<string, Func<GameObject>>();
		internal static readonly List<GameObject> objects = new List<GameObject>();
		internal static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
		internal static readonly List<Coroutine> coroutines = new List<Coroutine>();
		internal static readonly List<Object> destroyQueue = new List<Object>();
		internal static readonly Dictionary<string, GameObject> prefabAssets = new Dictionary<string, GameObject>();
		internal static bool buildingAsset, deferAwake;
		internal static string pendingScene;
		public static int frame;
		public static int errors;
		public static bool quit;
		public static Action<string> output = Console.WriteLine;

		public static IEnumerable<GameObject> Objects => objects.Where(o => !o.destroyed);

		/// <summary>Drops every object, behaviour and loaded resource, for a fresh start in the same process.</summary>
		public static void Reset()
		{
			foreach (var o in objects) { o.destroyed = true; foreach (var c in o.components) c.destroyed = true; }
			objects.Clear(); behaviours.Clear(); coroutines.Clear(); destroyQueue.Clear(); prefabAssets.Clear();
			pendingScene = null; frame = 0; errors = 0; quit = false;
			Time.time = 0;
			Input.Reset();
			Resources.cache.Clear();
			AssetBundle.loaded.Clear();
		}

		internal static void Error(Exception e)
		{
			errors++;
			Debug.LogError(e.InnerException ?? e);
		}

		static readonly Dictionary<(Type, string), MethodInfo> methods = new Dictionary<(Type, string), MethodInfo>();
		static MethodInfo Method(Type t, string name)
		{
			if (methods.TryGetValue((t, name), out var m)) return m;
			for (Type c = t; c != null && m == null; c = c.BaseType)
				m = c.GetMethod(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
			return methods[(t, name)] = m;
		}
		internal static void Send(MonoBehaviour mb, string message)
		{
			var m = Method(mb.GetType(), message);
			if (m == null) return;
			try {
				object r = m.Invoke(mb, null);
				if (r is IEnumerator e) mb.StartCoroutine(e);
			}
			catch (Exception e) { Error(e); }
		}

		internal static void Awake(MonoBehaviour mb)
		{
			if (mb.awoken || mb.destroyed) return;
			mb.awoken = true;
			Send(mb, "Awake");
		}

		static IEnumerable<GameObject> Subtree(GameObject go)
		{
			yield return go;
			foreach (Transform c in go.transform.children.ToList())
				foreach (var g in Subtree(c.gameObject)) yield return g;
		}
		internal static void Activate(GameObject go)
		{
			foreach (var g in Subtree(go).ToList())
				if (g.activeInHierarchy)
					foreach (var c in g.components.OfType<MonoBehaviour>().ToList()) Awake(c);
		}
		internal static void Deactivate(GameObject go)
		{
			foreach (var g in Subtree(go).ToList())
				if (g.activeSelf)
					foreach (var c in g.components.OfType<MonoBehaviour>().ToList())
						if (c.awoken && c.enabled) Send(c, "OnDisable");
		}

		/// <summary>Advances a coroutine to its next yield; false when it has ended.</summary>
		internal static bool Step(Coroutine co)
		{
			try {
				if (!co.routine.MoveNext()) return false;
				co.waiting = co.routine.Current;
				if (co.waiting is IEnumerator nested) co.waiting = co.owner.StartCoroutine(nested);
				return true;
			}
			catch (Exception e) { Error(e); return false; }
		}

		static bool Ready(object w)
		{
			if (w is WaitWhile ww) return !ww.predicate();
			if (w is Coroutine c) return !coroutines.Contains(c);
			// Any other yielded value, null and WaitForFixedUpdate included, resumes the coroutine
			// on the next Frame, whereas Unity waits for the next physics step on
			// WaitForFixedUpdate.
			return true;
		}

		internal static GameObject PrefabAsset(string path)
		{
			if (prefabAssets.TryGetValue(path, out var go)) return go;
			if (!prefabs.TryGetValue(path, out var build)) return null;
			bool outer = buildingAsset;
			buildingAsset = true;
			try { go = build(); } finally { buildingAsset = outer; }
			go.prefabPath = path;
			return prefabAssets[path] = go;
		}

		internal static GameObject InstantiatePrefab(string path)
		{
			bool outer = deferAwake;
			deferAwake = true;
			int first = objects.Count;
			GameObject root;
			try { root = prefabs[path](); } finally { deferAwake = outer; }
			var made = objects.GetRange(first, objects.Count - first);
			root.name = root.name + "(Clone)";
			if (!outer)
				foreach (var g in made)
					if (g.activeInHierarchy)
						foreach (var c in g.components.OfType<MonoBehaviour>().ToList()) Awake(c);
			return root;
		}

		/// <summary>Builds a registered scene, after ending the current one.</summary>
		public static void LoadScene(string name)
		{
			foreach (var go in objects.ToList())
				if (!go.destroyed && go.transform.parent == null && !go.keep) {
					if (go.activeInHierarchy) Deactivate(go);
					DestroyNow(go);
				}
			Prune();
			if (!scenes.TryGetValue(name, out var build)) throw new ArgumentException("no scene " + name);
			build();
		}

		static void DestroyNow(Object o)
		{
			if (o.destroyed) return;
			if (o is GameObject go) {
				foreach (Transform c in go.transform.children.ToList()) DestroyNow(c.gameObject);
				foreach (var c in go.components) c.destroyed = true;
				go.destroyed = true;
				go.transform.parent?.children.Remove(go.transform);
			}
			else if (o is Component c) {
				// Only OnDisable is sent on destruction; this stub never sends OnDestroy, which
				// Unity sends to destroyed behaviours.
				if (c is MonoBehaviour mb && mb.awoken && mb.enabled && c.gameObject.activeInHierarchy) Send(mb, "OnDisable");
				c.destroyed = true;
			}
			else o.destroyed = true;
		}
		static void Prune()
		{
			objects.RemoveAll(o => o.destroyed);
			behaviours.RemoveAll(b => b.destroyed);
			coroutines.RemoveAll(c => c.owner.destroyed);
		}

		/// <summary>Runs one frame: Start, Update, coroutines, then destruction and a pending scene load.</summary>
		public static void Frame()
		{
			foreach (var mb in behaviours.ToList()) {
				if (mb.destroyed || !mb.enabled || !mb.awoken || !mb.gameObject.activeInHierarchy) continue;
				if (!mb.started) { mb.started = true; Send(mb, "Start"); }
				if (!mb.destroyed && mb.enabled && mb.gameObject.activeInHierarchy) Send(mb, "Update");
			}
			foreach (var co in coroutines.ToList()) {
				if (co.owner.destroyed || !co.owner.gameObject.activeInHierarchy) { coroutines.Remove(co); continue; }
				if (Ready(co.waiting) && !Step(co)) coroutines.Remove(co);
			}
			DestroyQueued();
			if (pendingScene != null) {
				string s = pendingScene;
				pendingScene = null;
				LoadScene(s);
				DestroyQueued();
			}
			frame++;
			Time.time += Time.deltaTime;
			Input.EndFrame();
		}

		static void DestroyQueued()
		{
			foreach (var o in destroyQueue.ToList()) {
				if (o is GameObject go && go.activeInHierarchy) Deactivate(go);
				DestroyNow(o);
			}
			destroyQueue.Clear();
			Prune();
		}

		public static void Quit()
		{
			foreach (var mb in behaviours.ToList())
				if (!mb.destroyed && mb.awoken) Send(mb, "OnApplicationQuit");
			quit = true;
		}
	}
}
