// The host's part, as the Unity editor's scene would do it: the objects that PatchScript's public fields name,
// with the components that it looks up on them, the buttons wired to it; then the player loop until Quit.
using System;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Builds the scene by hand and runs it: every object made here is registered with PlayerLoop by
/// the GameObject constructor, so the frames drive the patcher's Start, Update, coroutines and
/// timers, and console lines click its buttons.
/// </summary>
public static class Scene
{
	/// <summary>
	/// The new object carries one T, so a later GetComponent&lt;T&gt; on it, such as the Text or
	/// Image that the patcher writes to, finds it.
	/// </summary>
	static GameObject Add<T>(string name) where T : Component, new()
	{
		GameObject gameObject = new GameObject(name);
		gameObject.AddComponent<T>();
		return gameObject;
	}

	/// <summary>
	/// The Image is added before the Button because Button.image looks up the Image on the same
	/// object; the listener runs when Frame takes a click with this object's name.
	/// </summary>
	static GameObject AddButton(string name, Action onClick)
	{
		GameObject gameObject = Add<Image>(name);
		gameObject.AddComponent<Button>().onClick.AddListener(onClick);
		return gameObject;
	}

	public static PatchScript Build(string updateurl)
	{
		// PlayerLoop.Frame finds this MonoBehaviour and calls Start on the first frame, so every
		// field set below is in place before Start runs.
		PatchScript script = new GameObject("Patcher").AddComponent<PatchScript>();
		script.updateurl = updateurl;
		script.MainWinePath = "/wine.app/Contents/Resources/wine/bin/wine64";
		script.playButtonTexture = new Sprite { name = "play" };
		script.launchButtonTexture = new Sprite { name = "launch" };
		script.exitButtonTexture = new Sprite { name = "exit" };
		script.cancelButtonTexture = new Sprite { name = "cancel" };

		script.MainCanvas = new GameObject("MainCanvas");
		script.MainBar = new GameObject("MainBar");
		script.SplitBar = new GameObject("SplitBar");
		script.ProgressBarSingle = Add<Image>("ProgressBarSingle");
		script.ProgressBarDouble1 = Add<Image>("ProgressBarDouble1");
		script.ProgressBarDouble2 = Add<Image>("ProgressBarDouble2");
		script.ErrorWindow = new GameObject("ErrorWindow");
		script.ErrorWindowText = Add<Text>("ErrorWindowText");
		// The listeners are bound to this script instance, so a click named ErrorWindowOK calls
		// ErrorWindowClose on it.
		script.ErrorWindowOK = AddButton("ErrorWindowOK", script.ErrorWindowClose);
		script.GameClientErrorWindow = new GameObject("GameClientErrorWindow");
		script.GameClientErrorText = Add<Text>("GameClientErrorText");
		script.GameClientErrorDownload = AddButton("GameClientErrorDownload", script.GameClientStartDownload);
		script.GameClientErrorCancel = AddButton("GameClientErrorCancel", script.GameClientClose);
		script.asset_PlayButton = AddButton("asset_PlayButton", script.PlayClicked);
		script.asset_BuildBumber = Add<Text>("asset_BuildBumber");
		script.asset_MainStatus = Add<Text>("asset_MainStatus");
		script.asset_SubStatus = Add<Text>("asset_SubStatus");

		// SetActive prints only on a change, so each window logs "hidden" once here, which the
		// tests' Showing check weighs against later "shown" lines.
		script.ErrorWindow.SetActive(false);
		script.GameClientErrorWindow.SetActive(false);
		return script;
	}

	public static void Main(string[] args)
	{
		// A first argument replaces the manifest address; Run returns only after Application.Quit.
		Build(args.Length > 0 ? args[0] : "http://127.0.0.1:8765/update.xml");
		PlayerLoop.Run();
	}
}
