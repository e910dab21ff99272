// Stand-in for the Unity engine (the host, not rebuilt here): only the members that PatchScript calls,
// and a player loop that runs Start, Update, coroutines and Invoke timers as Unity does.
// There is no renderer: the console is the screen (see UnityEngine.UI).
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text.Json;
using System.Threading;
using UnityEngine.Networking;

namespace UnityEngine
{
	public enum RuntimePlatform { OSXEditor, OSXPlayer, LinuxPlayer }

	public class Object
	{
		public string name = "";
	}

	public class Texture : Object {}
	public class Texture2D : Texture {}
	public class Sprite : Object {}
	public class GUIStyle {}
	public struct Rect {}

	public class GameObject : Object
	{
		readonly List<Component> components = new List<Component>();
		bool active = true;

		public GameObject(string name)
		{
			this.name = name;
			PlayerLoop.objects.Add(this);
		}

		public void SetActive(bool value)
		{
			if (value == active) return;
			active = value;
			Console.WriteLine("[" + name + "] " + (value ? "shown" : "hidden"));
		}

		public T GetComponent<T>() where T : Component
		{
			return components.OfType<T>().FirstOrDefault();
		}

		public T AddComponent<T>() where T : Component, new()
		{
			T component = new T { gameObject = this };
			components.Add(component);
			return component;
		}

		internal IEnumerable<Component> Components => components;
	}

	public class Component : Object
	{
		public GameObject gameObject;

		public T GetComponent<T>() where T : Component => gameObject.GetComponent<T>();
	}

	public class MonoBehaviour : Component
	{
		class Timer { public string method; public double due; public double rate; }

		internal bool started;
		readonly List<IEnumerator> coroutines = new List<IEnumerator>();
		readonly List<Timer> timers = new List<Timer>();

		// As in Unity, the coroutine runs at once up to its first yield.
		public void StartCoroutine(IEnumerator routine)
		{
			if (routine.MoveNext()) coroutines.Add(routine);
		}

		public void StopAllCoroutines() => coroutines.Clear();

		public void Invoke(string methodName, float time) => InvokeRepeating(methodName, time, 0);

		public void InvokeRepeating(string methodName, float time, float repeatRate)
		{
			timers.Add(new Timer { method = methodName, due = PlayerLoop.time + time, rate = repeatRate });
		}

		public void CancelInvoke(string methodName) => timers.RemoveAll(t => t.method == methodName);

		internal void Call(string methodName)
		{
			MethodInfo method = GetType().GetMethod(methodName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
			PlayerLoop.Guard(() => method?.Invoke(this, null));
		}

		// A yielded request waits until it is done; anything else waits one frame.
		internal void StepCoroutines()
		{
			foreach (IEnumerator routine in coroutines.ToList())
			{
				if (!coroutines.Contains(routine)) continue;
				if (routine.Current is UnityWebRequestAsyncOperation operation && !operation.isDone) continue;
				bool more = false;
				PlayerLoop.Guard(() => more = routine.MoveNext());
				if (!more) coroutines.Remove(routine);
			}
		}

		internal void FireTimers()
		{
			foreach (Timer timer in timers.Where(t => t.due <= PlayerLoop.time).ToList())
			{
				if (!timers.Contains(timer)) continue;
				if (timer.rate > 0) timer.due += timer.rate;
				else timers.Remove(timer);
				Call(timer.method);
			}
		}
	}

	// The host's frame loop: Start once, then Update, coroutines and timers every frame until Application.Quit.
	public static class PlayerLoop
	{
		internal static readonly List<GameObject> objects = new List<GameObject>();
		static readonly ConcurrentQueue<string> clicks = new ConcurrentQueue<string>();
		static readonly System.Diagnostics.Stopwatch clock = System.Diagnostics.Stopwatch.StartNew();
		static double skipped;
		internal static bool quitting;

		public static double time => clock.Elapsed.TotalSeconds + skipped;

		// Moves the clock on, as if that much time had passed.
		public static void Skip(double seconds) => skipped += seconds;

		// Clicks the button of that name on the next frame, as a line typed on standard input does.
		public static void Click(string buttonName) => clicks.Enqueue(buttonName);

		// Forgets the scene, for a new one to be built.
		public static void Reset()
		{
			objects.Clear();
			clicks.Clear();
			quitting = false;
		}

		internal static void Guard(Action action)
		{
			try { action(); }
			catch (Exception e) { Console.WriteLine("Exception: " + (e is TargetInvocationException ? e.InnerException : e)); }
		}

		// Runs one frame; false once the application has quit.
		public static bool Frame()
		{
			List<MonoBehaviour> behaviours = objects.SelectMany(o => o.Components).OfType<MonoBehaviour>().ToList();
			while (clicks.TryDequeue(out string buttonName))
			{
				foreach (GameObject button in objects.Where(o => o.name == buttonName))
				{
					UI.Button component = button.GetComponent<UI.Button>();
					if (component != null) Guard(component.onClick.Invoke);
				}
			}
			foreach (MonoBehaviour behaviour in behaviours.Where(b => !b.started))
			{
				behaviour.started = true;
				behaviour.Call("Start");
			}
			foreach (MonoBehaviour behaviour in behaviours)
			{
				behaviour.Call("Update");
				behaviour.StepCoroutines();
				behaviour.FireTimers();
			}
			return !quitting;
		}

		// Runs frames at Application.targetFrameRate until Application.Quit; lines on standard input click buttons.
		public static void Run()
		{
			Thread input = new Thread(() => { string line; while ((line = Console.ReadLine()) != null) Click(line.Trim()); });
			input.IsBackground = true;
			input.Start();
			while (Frame())
			{
				Thread.Sleep(1000 / (Application.targetFrameRate > 0 ? Application.targetFrameRate : 60));
			}
		}
	}

	public static class Application
	{
		public static RuntimePlatform platform { get; set; } =
			RuntimeInformation.IsOSPlatform(OSPlatform.OSX) ? RuntimePlatform.OSXPlayer : RuntimePlatform.LinuxPlayer;

		public static string version =>
			typeof(Application).Assembly.GetCustomAttribute<AssemblyInformationalVersionAttribute>().InformationalVersion;

		// As Unity's on Linux: $XDG_CONFIG_HOME/unity3d/<product>.
		public static string persistentDataPath
		{
			get
			{
				string config = Environment.GetEnvironmentVariable("XDG_CONFIG_HOME");
				if (String.IsNullOrEmpty(config)) config = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".config");
				return Path.Combine(config, "unity3d", "LaunchCat");
			}
		}

		public static int targetFrameRate = -1;

		public static void Quit()
		{
			Console.WriteLine("Application.Quit");
			PlayerLoop.quitting = true;
		}
	}

	public static class SystemInfo
	{
		public static string operatingSystem { get; set; } = RuntimeInformation.OSDescription;
	}

	public static class Debug
	{
		public static void Log(object message) => Console.WriteLine(message);
	}

	// Kept as JSON in persistentDataPath/prefs, read and written on each call, so that they last from run to run.
	public static class PlayerPrefs
	{
		static string FilePath => Path.Combine(Application.persistentDataPath, "prefs");

		static Dictionary<string, string> Load() => File.Exists(FilePath)
			? JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(FilePath))
			: new Dictionary<string, string>();

		static void Save(Dictionary<string, string> prefs)
		{
			Directory.CreateDirectory(Application.persistentDataPath);
			File.WriteAllText(FilePath, JsonSerializer.Serialize(prefs));
		}

		public static string GetString(string key) => Load().TryGetValue(key, out string value) ? value : "";

		public static void SetString(string key, string value)
		{
			Dictionary<string, string> prefs = Load();
			prefs[key] = value;
			Save(prefs);
		}

		public static void DeleteKey(string key)
		{
			Dictionary<string, string> prefs = Load();
			prefs.Remove(key);
			Save(prefs);
		}
	}

	public static class Screen
	{
		public static void SetResolution(int width, int height, bool fullscreen) {}
	}

	public static class Mathf
	{
		public static float Clamp01(float value) => Math.Clamp(value, 0f, 1f);
	}

	public static class Random
	{
		static readonly System.Random random = new System.Random();

		// As Unity's: max excluded, min when max <= min.
		public static int Range(int min, int max) => max <= min ? min : random.Next(min, max);
	}
}
