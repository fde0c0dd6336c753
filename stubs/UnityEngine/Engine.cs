// Stand-in for Unity's player loop, which the host (the example, or a test) calls once a frame: pending Awake and
// Start, Update, coroutines and Time, as DESIGN.md describes. An exception thrown by a script method is printed and
// the frame goes on, as in Unity.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
	public static class Engine
	{
		internal static List<GameObject> objects = new List<GameObject>();
		internal static List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
		internal static List<Coroutine> coroutines = new List<Coroutine>();
		internal static int frameCount;
		static List<Action> nextFrame = new List<Action>();
		static Stopwatch clock;
		static Dictionary<(Type, string), MethodInfo> methods = new Dictionary<(Type, string), MethodInfo>();

		public static void Frame()
		{
			float now = clock == null ? 0 : (float)clock.Elapsed.TotalSeconds;
			clock = clock ?? Stopwatch.StartNew();
			// The frame gap is never capped, so a long stall becomes one large deltaTime, unlike
			// Unity, which limits it by Time.maximumDeltaTime.
			Time.deltaTime = now - Time.lastFrame;
			Time.lastFrame = now;
			Time.time += Time.deltaTime;
			frameCount++;

			List<Action> due = nextFrame;
			nextFrame = new List<Action>();
			foreach (Action a in due)
				Run(a);
			foreach (MonoBehaviour mb in behaviours.ToList())
			{
				if (!mb.destroyed && !mb.started && mb.isActiveAndEnabled)
				{
					mb.started = true;
					Call(mb, "Start");
				}
			}
			foreach (MonoBehaviour mb in behaviours.ToList())
				if (!mb.destroyed && mb.started && mb.isActiveAndEnabled)
					Call(mb, "Update");
			foreach (Coroutine c in coroutines.ToList())
			{
				if (c.done)
					continue;
				if (c.owner.destroyed || !c.owner.gameObject.activeInHierarchy)
					c.done = true;
				else if (c.Ready)
					c.Step();
			}
			coroutines.RemoveAll(c => c.done);
			behaviours.RemoveAll(b => b.destroyed);
		}

		/// <summary>Ends the run as Unity does on quit: every object is destroyed, then PlayerPrefs are saved.</summary>
		public static void Quit()
		{
			// No OnApplicationQuit is sent before objects are destroyed, unlike Unity, which sends
			// it to scripts on quit.
			foreach (GameObject go in objects.Where(g => g.transform.parent == null).ToList())
				DestroyObject(go);
			coroutines.Clear();
			nextFrame.Clear();
			PlayerPrefs.Save();
		}

		// Services answer on a later frame, as the real ones do.
		internal static void Later(Action a) { nextFrame.Add(a); }

		internal static void Run(Action a)
		{
			try
			{
				a();
			}
			catch (Exception e)
			{
				Debug.LogError(e is TargetInvocationException && e.InnerException != null ? e.InnerException : e);
			}
		}

		internal static void Call(MonoBehaviour mb, string method)
		{
			Type type = mb.GetType();
			MethodInfo m;
			if (!methods.TryGetValue((type, method), out m))
			{
				for (Type t = type; m == null && t != typeof(MonoBehaviour); t = t.BaseType)
					m = t.GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
				methods[(type, method)] = m;
			}
			if (m != null)
				Run(() => {
					if (m.Invoke(mb, null) is IEnumerator routine)
						mb.StartCoroutine(routine);
				});
		}

		internal static void Awaken(MonoBehaviour mb)
		{
			if (!mb.awoken)
			{
				mb.awoken = true;
				Call(mb, "Awake");
			}
			if (mb.enabled && !mb.destroyed)
				Call(mb, "OnEnable");
		}

		internal static void ActiveChanged(GameObject go, bool nowActive)
		{
			foreach (MonoBehaviour mb in go.components.OfType<MonoBehaviour>().ToList())
			{
				if (nowActive)
					Awaken(mb);
				else if (mb.awoken && mb.enabled)
					Call(mb, "OnDisable");
			}
			foreach (Transform child in go.transform.children.ToList())
				if (child.gameObject.active)
					ActiveChanged(child.gameObject, nowActive);
		}

		internal static void DestroyObject(GameObject go)
		{
			if (go == null)
				return;
			if (go.activeInHierarchy)
				ActiveChanged(go, false);
			Dispose(go);
			go.transform.Adopt(null);
		}

		static void Dispose(GameObject go)
		{
			foreach (Transform child in go.transform.children.ToList())
				Dispose(child.gameObject);
			foreach (Component c in go.components)
			{
				if (c is MonoBehaviour mb && mb.awoken)
					Call(mb, "OnDestroy");
				c.destroyed = true;
			}
			go.destroyed = true;
			objects.Remove(go);
		}

		/// <summary>
		/// A Transform is removed like any other component here, unlike Unity, which refuses to
		/// destroy a Transform and logs an error.
		/// </summary>
		internal static void RemoveComponent(Component c)
		{
			if (c is MonoBehaviour mb && mb.awoken)
			{
				if (mb.enabled && c.gameObject.activeInHierarchy)
					Call(mb, "OnDisable");
				Call(mb, "OnDestroy");
			}
			c.destroyed = true;
			c.gameObject.components.Remove(c);
		}

		// Deep-clones a hierarchy, keeping each object's active state, and re-points fields that referred inside
		// the original at the clone's own objects. Script fields are copied as Unity serializes them.
		internal static GameObject Clone(GameObject original, Transform parent)
		{
			Dictionary<Object, Object> map = new Dictionary<Object, Object>(ReferenceEqualityComparer.Instance);
			GameObject copy = CloneTree(original, map);
			copy.transform.Adopt(parent);
			foreach (KeyValuePair<Object, Object> pair in map)
				if (pair.Key is Component c && !(c is Transform))
					CopyFields(c, (Component)pair.Value, map);
			if (copy.activeInHierarchy)
				ActiveChanged(copy, true);
			return copy;
		}

		static GameObject CloneTree(GameObject original, Dictionary<Object, Object> map)
		{
			// The clone keeps the original's name, unlike Unity, which appends "(Clone)", so
			// GameObject.Find by that name can return either object.
			GameObject copy = new GameObject(original.name, original.transform is RectTransform ? new[] { typeof(RectTransform) } : Type.EmptyTypes);
			copy.active = false;
			copy.tag = original.tag;
			map[original] = copy;
			map[original.transform] = copy.transform;
			copy.transform.localPosition = original.transform.localPosition;
			copy.transform.eulerAngles = original.transform.eulerAngles;
			copy.transform.localScale = original.transform.localScale;
			if (original.transform is RectTransform rt)
				((RectTransform)copy.transform).rect = rt.rect;
			foreach (Component c in original.components)
			{
				if (c is Transform)
					continue;
				Component cc = (Component)Activator.CreateInstance(c.GetType());
				copy.Attach(cc);
				map[c] = cc;
			}
			foreach (Transform child in original.transform.children)
				CloneTree(child.gameObject, map).transform.Adopt(copy.transform);
			copy.active = original.active;
			return copy;
		}

		static void CopyFields(Component from, Component to, Dictionary<Object, Object> map)
		{
			if (from is Behaviour b)
				((Behaviour)to).enabledField = b.enabledField;
			bool engineType = from.GetType().Assembly == typeof(Engine).Assembly;
			for (Type t = from.GetType(); t != typeof(MonoBehaviour) && t != typeof(Behaviour) && t != typeof(Component); t = t.BaseType)
			{
				foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					Type ft = f.FieldType;
					bool serializable = ft.IsValueType || ft == typeof(string) || typeof(Object).IsAssignableFrom(ft) || ft.IsArray
						|| (ft.IsGenericType && ft.GetGenericTypeDefinition() == typeof(List<>));
					if (engineType || (serializable && ((f.IsPublic && !f.IsDefined(typeof(NonSerializedAttribute))) || f.IsDefined(typeof(SerializeField)))))
						f.SetValue(to, Remap(f.GetValue(from), map));
				}
			}
		}

		static object Remap(object value, Dictionary<Object, Object> map)
		{
			Object mapped;
			if (value is Object o && map.TryGetValue(o, out mapped))
				return mapped;
			// Arrays are not generic, so they fall through: the clone shares the original's array
			// and its elements are not re-pointed, unlike Unity, which serializes them into a new
			// array.
			if (value is IList list && value.GetType().IsGenericType)
			{
				IList copy = (IList)Activator.CreateInstance(value.GetType());
				foreach (object e in list)
					copy.Add(Remap(e, map));
				return copy;
			}
			return value;
		}
	}

	public sealed class Coroutine
	{
		internal IEnumerator routine;
		internal MonoBehaviour owner;
		internal bool done;
		object waitingFor;
		float resumeAt;
		int frame;

		internal Coroutine(IEnumerator routine, MonoBehaviour owner)
		{
			this.routine = routine;
			this.owner = owner;
		}

		internal bool Ready
		{
			get
			{
				if (waitingFor is WaitForSeconds)
					return Time.time >= resumeAt;
				if (waitingFor is Coroutine c)
					return c.done;
				return Engine.frameCount > frame;
			}
		}

		internal void Step()
		{
			try
			{
				if (!routine.MoveNext())
				{
					done = true;
					return;
				}
			}
			catch (Exception e)
			{
				Debug.LogError(e);
				done = true;
				return;
			}
			waitingFor = routine.Current;
			frame = Engine.frameCount;
			if (waitingFor is WaitForSeconds w)
				resumeAt = Time.time + w.seconds;
		}
	}

	public class WaitForSeconds
	{
		internal float seconds;

		public WaitForSeconds(float seconds) { this.seconds = seconds; }
	}
}
