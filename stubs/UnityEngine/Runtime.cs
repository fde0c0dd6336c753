// Stand-in for Unity's runtime services: Time, Input, Screen, Debug, PlayerPrefs, Application, Random and the
// script attributes. The host sets input and screen size; PlayerPrefs live in memory and load from one file, whose
// path is a setting, on first use.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace UnityEngine
{
	public static class Time
	{
		internal static float lastFrame;

		public static float deltaTime { get; internal set; }
		public static float time { get; internal set; }
		public static float fixedTime { get { return time; } }
	}

	public struct Touch
	{
		public int fingerId { get; set; }
		public Vector2 position { get; set; }
	}

	public static class Input
	{
		/// <summary>The fingers on the screen, set by the host.</summary>
		public static List<Touch> currentTouches = new List<Touch>();

		public static Vector3 mousePosition { get; set; }

		public static int touchCount { get { return currentTouches.Count; } }

		public static Touch GetTouch(int index) { return currentTouches[index]; }
	}

	public static class Screen
	{
		public static int width { get; set; } = 1280;
		public static int height { get; set; } = 720;
	}

	public static class Debug
	{
		public static void Log(object message) { Console.WriteLine(message); }

		public static void LogWarning(object message) { Console.WriteLine("Warning: " + message); }

		public static void LogError(object message) { Console.WriteLine("Error: " + message); }
	}

	public static class PlayerPrefs
	{
		static string file = "playerprefs.txt";
		static Dictionary<string, string> values;

		/// <summary>The file the prefs load from and save to; setting it reloads them from there.</summary>
		public static string path
		{
			get { return file; }
			set { file = value; values = null; }
		}

		static Dictionary<string, string> Values
		{
			get
			{
				if (values == null)
					values = File.Exists(file)
						? File.ReadAllLines(file).Select(l => l.Split('\t', 2)).ToDictionary(p => p[0], p => p[1])
						: new Dictionary<string, string>();
				return values;
			}
		}

		public static int GetInt(string key, int defaultValue)
		{
			string v;
			return Values.TryGetValue(key, out v) ? int.Parse(v) : defaultValue;
		}

		public static void SetInt(string key, int value) { Values[key] = value.ToString(); }

		public static string GetString(string key, string defaultValue)
		{
			string v;
			return Values.TryGetValue(key, out v) ? v : defaultValue;
		}

		public static void SetString(string key, string value) { Values[key] = value; }

		public static void DeleteAll() { Values.Clear(); }

		public static void Save()
		{
			if (values != null)
				File.WriteAllLines(file, values.Select(p => p.Key + "\t" + p.Value));
		}
	}

	public enum RuntimePlatform { LinuxPlayer, Android, IPhonePlayer }

	public static class Application
	{
		/// <summary>The address of the page the game runs in: empty, as outside a browser, unless set.</summary>
		public static string absoluteURL { get; set; } = string.Empty;

		/// <summary>The example runs as a desktop player.</summary>
		public static RuntimePlatform platform { get { return RuntimePlatform.LinuxPlayer; } }

		public static void OpenURL(string url) { Debug.Log("Open URL: " + url); }
	}

	public static class Random
	{
		static System.Random random = new System.Random();

		public static int Range(int min, int max) { return random.Next(min, max); }
	}

	[AttributeUsage(AttributeTargets.Field)]
	public class SerializeField : Attribute { }

	[AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
	public class RequireComponent : Attribute
	{
		public Type type;

		public RequireComponent(Type type) { this.type = type; }
	}

	public class ExecuteInEditMode : Attribute { }
}
