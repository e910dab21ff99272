/*
 * Sets up a separate fixture for each test: a local HTTP server that answers from a table of byte
 * producers and records every request with its user agent, and a base class that puts each test in
 * a fresh temporary tree. The base constructor points the working directory, the prefs folder and
 * the saved game and wine paths into that tree and captures console output, which is where the UI
 * prints. Tests call Serve to publish a manifest and files, Launch to build the scene, then
 * RunUntil to step frames and check Log, Fetched or Showing; Dispose undoes the process-wide
 * changes. Tests run one at a time because the console, the current directory, the environment and
 * the player loop are shared by the whole process.
 */
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

// Files served on 127.0.0.1, by path; anything else answers 404.
public sealed class Server : IDisposable
{
	readonly HttpListener listener = new HttpListener();
	/// <summary>
	/// Set only by Dispose; until then a held response blocks on it for at most 30 seconds.
	/// </summary>
	readonly ManualResetEventSlim release = new ManualResetEventSlim();
	/// <summary>
	/// Keyed by the path without its leading slash; the producer runs once per request, so a route
	/// can answer differently from one request to the next.
	/// </summary>
	public readonly ConcurrentDictionary<string, Func<byte[]>> routes = new ConcurrentDictionary<string, Func<byte[]>>();
	/// <summary>
	/// Each entry is the path, a space, then the user agent, which Fetched matches by prefix.
	/// </summary>
	public readonly ConcurrentQueue<string> requests = new ConcurrentQueue<string>();
	/// <summary>
	/// HttpListener prefixes must end in a slash; the port is picked once per server.
	/// </summary>
	public readonly string Url = "http://127.0.0.1:" + FreePort() + "/";
	public string held; // this path sends half of its body, then waits until the server stops

	public Server()
	{
		listener.Prefixes.Add(Url);
		listener.Start();
		// Each request is answered on its own task, so a held response does not block the others.
		Task.Run(async () =>
		{
			while (true)
			{
				HttpListenerContext context = await listener.GetContextAsync();
				_ = Task.Run(() => Answer(context));
			}
		});
	}

	/// <summary>
	/// Binding to port 0 lets the OS choose an unused port, which is read back before the probe is
	/// released.
	/// </summary>
	public static int FreePort()
	{
		TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
		probe.Start();
		int port = ((IPEndPoint)probe.LocalEndpoint).Port;
		probe.Stop();
		return port;
	}

	void Answer(HttpListenerContext context)
	{
		// "/update.xml" becomes "update.xml", the form used by routes and held.
		string path = context.Request.Url.AbsolutePath.TrimStart('/');
		// Recorded before the lookup, so a request that gets 404 still counts.
		requests.Enqueue(path + " " + context.Request.UserAgent);
		byte[] body = routes.TryGetValue(path, out Func<byte[]> route) ? route() : null;
		try
		{
			if (body == null)
			{
				context.Response.StatusCode = 404;
				context.Response.Close();
				return;
			}
			// With held set to a 1000-byte path, 500 bytes go out first, so the client's progress
			// reads 0.5 while it waits.
			int sent = path == held ? body.Length / 2 : body.Length;
			// The full length is declared up front, so the client computes progress against the
			// whole body.
			context.Response.ContentLength64 = body.Length;
			context.Response.OutputStream.Write(body, 0, sent);
			context.Response.OutputStream.Flush();
			// If the client has gone by the time the rest is written, the write throws and the
			// empty catch ends the answer.
			if (sent < body.Length) release.Wait(TimeSpan.FromSeconds(30));
			context.Response.OutputStream.Write(body, sent, body.Length - sent);
			context.Response.Close();
		}
		catch (Exception) {}
	}

	public void Dispose()
	{
		// Released before closing, so held answers stop waiting.
		release.Set();
		listener.Close();
	}
}

// Runs the real PatchScript in the stand-in's player loop, in the scene that the start example builds,
// with its prefs, game folder and current folder in a temporary place, against files served on 127.0.0.1.
public abstract class Launcher : IDisposable
{
	/// <summary>
	/// xUnit makes a new instance for each test, so each test gets its own tree, deleted in
	/// Dispose.
	/// </summary>
	protected readonly string root = Directory.CreateTempSubdirectory("launchcat").FullName;
	protected readonly string app;
	protected readonly string game;
	protected readonly string wine;
	protected readonly Server server = new Server();
	protected PatchScript script;
	readonly StringWriter log = new StringWriter();
	readonly TextWriter console = Console.Out;
	readonly string directory = Directory.GetCurrentDirectory();

	protected Launcher()
	{
		app = Path.Combine(root, "app");
		game = Path.Combine(root, "game folder");
		wine = Path.Combine(root, "wine");
		Directory.CreateDirectory(app);
		// Relative paths then land in the tree, such as the old folder that the self-update test
		// reads under app.
		Directory.SetCurrentDirectory(app);
		// Must come before the first PlayerPrefs call, since persistentDataPath reads this
		// variable on every call.
		Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Path.Combine(root, "config"));
		Application.platform = RuntimePlatform.LinuxPlayer;
		// The script writes its arguments to wine.log next to itself, which tests read to see how
		// the game was started.
		File.WriteAllText(wine, "#!/bin/sh\necho \"$@\" > " + wine + ".log\n");
		// "755" read in base 8 is rwxr-xr-x, so the script can be run.
		File.SetUnixFileMode(wine, (UnixFileMode)Convert.ToInt32("755", 8));
		// With pathDefault set, the first-run default is skipped and originalPath below is used;
		// StartUp deletes it to test the first run.
		PlayerPrefs.SetString("pathDefault", "yes");
		PlayerPrefs.SetString("originalPath", game);
		PlayerPrefs.SetString("beta-originalPath", game);
		PlayerPrefs.SetString("winePath", wine);
		// From here every UI change, SetActive, Debug.Log and Application.Quit line lands in Log.
		Console.SetOut(log);
	}

	public void Dispose()
	{
		Console.SetOut(console);
		Directory.SetCurrentDirectory(directory);
		server.Dispose();
		// Clears the object list, so the next test's frames never reach this test's script.
		PlayerLoop.Reset();
		try { Directory.Delete(root, true); } catch (Exception) {}
	}

	protected string Log => log.ToString();

	protected void OnMac(string operatingSystem = "Mac OS X 10.15.7")
	{
		Application.platform = RuntimePlatform.OSXPlayer;
		SystemInfo.operatingSystem = operatingSystem;
		PlayerPrefs.DeleteKey("winePath");
	}

	/// <summary>
	/// Reset drops any scene from an earlier Launch in the same test; betaFlag is set before any
	/// frame, so Start sees it.
	/// </summary>
	protected void Launch(bool beta = false)
	{
		PlayerLoop.Reset();
		script = Scene.Build(server.Url + "update.xml");
		script.betaFlag = beta;
	}

	// Runs frames until the condition holds (after Quit, only waits for it).
	protected bool RunUntil(Func<bool> condition, double seconds = 10)
	{
		// The deadline is in real seconds, not PlayerLoop.time, so Skip does not shorten it.
		Stopwatch watch = Stopwatch.StartNew();
		bool running = true;
		while (!condition() && watch.Elapsed.TotalSeconds < seconds)
		{
			// Once Frame returns false the && stops calling it, and the loop only waits.
			running = running && PlayerLoop.Frame();
			Thread.Sleep(5);
		}
		// Checked again, so false means the condition never held in time; tests pass 1 second to
		// prove that something did not happen.
		return condition();
	}

	protected bool Quits() => RunUntil(() => Log.Contains("Application.Quit"));

	/// <summary>
	/// An ErrorWindowText line does not match, because the bracket follows the name; with no
	/// "shown" line the result is false.
	/// </summary>
	protected bool Showing(string name) => Log.LastIndexOf("[" + name + "] shown") > Log.LastIndexOf("[" + name + "] hidden");

	protected static string Shown(GameObject gameObject) => gameObject.GetComponent<Text>().text;

	/// <summary>
	/// The space stops a path from matching a longer one that starts with it.
	/// </summary>
	protected int Fetched(string path) => server.requests.Count(r => r.StartsWith(path + " "));

	protected bool Requested(string path) => Fetched(path) > 0;

	protected void InstallLauncher()
	{
		Directory.CreateDirectory(Path.Combine(game, "bin/win64"));
		File.WriteAllText(Path.Combine(game, "bin/win64/launcher.exe"), "");
	}

	protected static byte[] Bytes(string text) => Encoding.UTF8.GetBytes(text);

	protected static string Md5(byte[] data) => Convert.ToHexStringLower(MD5.HashData(data));

	// A manifest entry whose urls are on the test's server.
	protected string Entry(string tag, string id, string name, string version, byte[] file, params string[] urls) =>
		"<" + tag + " id=\"" + id + "\" name=\"" + name + "\" version=\"" + version + "\" md5=\"" + Md5(file) + "\">"
		+ string.Concat(urls.Select(url => "<url>" + server.Url + url + "</url>")) + "</" + tag + ">";

	/// <summary>
	/// Each call replaces the whole manifest.
	/// </summary>
	protected void Serve(params string[] entries)
	{
		byte[] manifest = Bytes("<?xml version=\"1.0\"?><manifest>" + string.Concat(entries) + "</manifest>");
		server.routes["update.xml"] = () => manifest;
	}

	protected void Serve(string path, byte[] data) => server.routes[path] = () => data;

	// A zip of executable files, as unzip restores them.
	protected static byte[] Zip(params (string name, string text)[] files)
	{
		MemoryStream memory = new MemoryStream();
		// The stream is left open, so ToArray can read it after disposing the archive has written
		// the zip's central directory.
		using (ZipArchive archive = new ZipArchive(memory, ZipArchiveMode.Create, true))
		{
			foreach ((string name, string text) in files)
			{
				ZipArchiveEntry entry = archive.CreateEntry(name);
				// Octal 100755 is a regular file with mode 755, shifted into the high 16 bits,
				// where unzip reads Unix permissions.
				entry.ExternalAttributes = Convert.ToInt32("100755", 8) << 16;
				using (StreamWriter writer = new StreamWriter(entry.Open())) writer.Write(text);
			}
		}
		return memory.ToArray();
	}
}
