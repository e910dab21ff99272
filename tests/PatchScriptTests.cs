/*
 * Drives the real patcher from start to finish, one class per area, each test starting from the
 * Launcher fixture's temporary tree on the Linux path unless OnMac switches it. Tests publish a
 * manifest with Serve and Entry, call Launch, then step frames with Frame or RunUntil and check
 * the console log, the prefs, the files in the game and app folders and the requests the server
 * received. Skip moves the player clock forward to reach the ten-second error timer and the daily
 * rescan without waiting. Checks that something did not happen use a one-second RunUntil that must
 * return false.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class StartUp : Launcher
{
	[Fact]
	public void FirstRunSavesTheDefaultGamePathAndALeftoverFileIsDeleted()
	{
		// Without pathDefault, Start is expected to save the default path; the DeleteFile pref
		// names a file that must be removed and the pref then emptied.
		PlayerPrefs.DeleteKey("pathDefault");
		string leftover = Path.Combine(root, "leftover");
		File.WriteAllText(leftover, "");
		PlayerPrefs.SetString("DeleteFile", leftover);
		Launch();
		// One frame is enough, because Start runs on the first Frame.
		PlayerLoop.Frame();
		Assert.Equal("yes", PlayerPrefs.GetString("pathDefault"));
		Assert.Equal("/usr/local/games/coh/", PlayerPrefs.GetString("originalPath"));
		Assert.False(File.Exists(leftover));
		Assert.Equal("", PlayerPrefs.GetString("DeleteFile"));
	}
}

public class GameDetection : Launcher
{
	[Fact]
	public void OnLinuxTheGamePathGetsItsSlashAndATestFile()
	{
		Launch();
		PlayerLoop.Frame();
		// The saved path gains a trailing slash, and test.dat shows that a write into it
		// succeeded.
		Assert.Equal(game + "/", PlayerPrefs.GetString("originalPath"));
		Assert.True(File.Exists(Path.Combine(game, "test.dat")));
	}

	[Fact]
	public void AGamePathThatCantBeWrittenShowsTheError()
	{
		// A file at the folder's path makes the test write fail.
		File.WriteAllText(game, "a file where the folder should be");
		Launch();
		PlayerLoop.Frame();
		Assert.True(Showing("ErrorWindow"));
		Assert.Equal("Game Path Is Not Writeable!", Shown(script.ErrorWindowText));
		Assert.Contains("Test Write Exception", Log);
	}

	[Fact]
	public void OnMacAWineClientAtTheGamePathIsDetected()
	{
		OnMac();
		Launch();
		// Made after Launch because MainWinePath comes from the built script, but before the first
		// frame, where Start does the detection.
		Directory.CreateDirectory(Path.GetDirectoryName(game + script.MainWinePath));
		File.WriteAllText(game + script.MainWinePath, "");
		PlayerLoop.Frame();
		Assert.Contains("WINE Client Detected", Log);
	}

	[Fact]
	public void OnMacWithoutAWineClientTheWineDownloadFollows()
	{
		OnMac();
		Serve(Entry("macl", "macl", "wine", "wine-9.0", Bytes("wine"), "wine.zip"));
		Launch();
		// wine.zip is not served; the request alone shows that the download started.
		Assert.True(RunUntil(() => Requested("wine.zip")));
		Assert.Contains("Could Not Detect Game Client", Log);
	}
}

public class UpdateCheck : Launcher
{
	[Fact]
	public void TheManifestRequestCarriesTheVersionHeader()
	{
		foreach (bool beta in new[] { false, true })
		{
			// With no manifest served, each check fails, and the error window marks the end of
			// each run; Reset in Launch drops the first scene.
			Launch(beta);
			Assert.True(RunUntil(() => Showing("ErrorWindow")));
		}
		// Exactly two fetches, in order; the beta flag adds _beta to the user agent.
		Assert.Equal(new[] { "update.xml LaunchCat/Linux_" + Application.version, "update.xml LaunchCat/Linux_" + Application.version + "_beta" }, server.requests);
	}

	[Theory]
	[InlineData(true)]
	[InlineData(false)]
	public void AManifestThatCantBeHadShowsTheError(bool serverAnswers)
	{
		Launch();
		// A port with nothing listening gives a connection failure, while the server gives 404
		// because it has no manifest.
		if (!serverAnswers) script.updateurl = "http://127.0.0.1:" + Server.FreePort() + "/update.xml";
		Assert.True(RunUntil(() => Showing("ErrorWindow")));
		Assert.Equal("Error Downloading Update Manifest", Shown(script.ErrorWindowText));
		// Play still works after the manifest error: it writes launch.sh and quits.
		PlayerLoop.Click("asset_PlayButton"); // the game can still be started
		Assert.True(Quits());
		Assert.True(File.Exists(Path.Combine(game, "launch.sh")));
	}
}

public class GameLauncherInstall : Launcher
{
	[Fact]
	public void AMissingLauncherIsDownloadedFromTheStubServer()
	{
		// Goes up from the test build output to the repository's files, and points the manifest's
		// addresses at this server.
		string stubs = Path.Combine(AppContext.BaseDirectory, "../../../../stubs/");
		Serve("update.xml", Bytes(File.ReadAllText(stubs + "update.xml").Replace("http://127.0.0.1:8765/", server.Url)));
		Serve("launcher.exe", File.ReadAllBytes(stubs + "launcher.exe"));
		Launch();
		Assert.True(Quits());
		Assert.Contains("[asset_MainStatus] Finished HC Launcher Install", Log);
		Assert.True(File.Exists(Path.Combine(game, "bin/win64/launcher.exe")));
	}

	[Fact]
	public void AWrongMd5GivesAFatalErrorAndWritesNothing()
	{
		// The md5 is taken from other bytes, so the served file fails the check.
		Serve(Entry("launcher", "hclaunch", "bin/win64/launcher.exe", "1", Bytes("another launcher"), "launcher.exe"));
		Serve("launcher.exe", Bytes("launcher"));
		Launch();
		Assert.True(RunUntil(() => Showing("ErrorWindow")));
		Assert.Equal("MD5 Error Downloading launcher.exe", Shown(script.ErrorWindowText));
		Assert.False(File.Exists(Path.Combine(game, "bin/win64/launcher.exe")));
		// No second manifest fetch within a second shows that the check does not start over.
		Assert.False(RunUntil(() => Fetched("update.xml") > 1, 1));
		Assert.DoesNotContain("Finished HC Launcher Install", Log);
		// Ten seconds reach the error window's timer; this error is fatal, so closing quits.
		PlayerLoop.Skip(10); // the error window closes, and being fatal, quits the launcher
		Assert.True(Quits());
	}

	[Fact]
	public void ALauncherThatCantBeWrittenIsNotReportedAsInstalled()
	{
		// A directory where the launcher file goes makes the write throw
		// UnauthorizedAccessException.
		Directory.CreateDirectory(Path.Combine(game, "bin/win64/launcher.exe"));
		Serve(Entry("launcher", "hclaunch", "bin/win64/launcher.exe", "1", Bytes("launcher"), "launcher.exe"));
		Serve("launcher.exe", Bytes("launcher"));
		Launch();
		Assert.True(RunUntil(() => Showing("ErrorWindow")));
		Assert.StartsWith("Unauthorized Access Exception at ", Shown(script.ErrorWindowText));
		Assert.False(RunUntil(() => Fetched("update.xml") > 1, 1));
		Assert.DoesNotContain("Finished HC Launcher Install", Log);
	}
}

public class WineInstall : Launcher
{
	/// <summary>
	/// Shared with Play's Mac test, which builds an installed bundle from it; its CFBundleVersion
	/// is read back after unzipping.
	/// </summary>
	internal const string InfoPlist = "<plist><dict><key>CFBundleVersion</key><string>9.0</string></dict></plist>";
	/// <summary>
	/// Zip marks the entries 755, so the extracted wine64 can run.
	/// </summary>
	static readonly byte[] wineZip = Zip(("wine.app/Contents/Info.plist", InfoPlist),
		("wine.app/Contents/Resources/wine/bin/wine64", "#!/bin/sh\n"));

	[Fact]
	public void TheWineBundleIsUnzippedIntoTheGameFolder()
	{
		OnMac();
		Serve(Entry("macl", "macl", "wine", "wine-9.0", wineZip, "wine.zip"));
		Serve("wine.zip", wineZip);
		Launch();
		Assert.True(RunUntil(() => Log.Contains("[asset_MainStatus] Finished Wine Install")));
		Assert.True(File.Exists(game + script.MainWinePath));
		// The zip is removed after a successful extraction and kept when extraction fails.
		Assert.False(File.Exists(Path.Combine(game, "wine.zip")));
		Assert.False(RunUntil(() => Fetched("wine.zip") > 1, 1)); // the installed bundle's version is found
	}

	[Fact]
	public void AZipThatCantBeExtractedIsKeptAndNotReportedAsInstalled()
	{
		OnMac();
		byte[] notAZip = Bytes("not a zip");
		// The md5 matches the served bytes, so the download passes its check and only extraction
		// fails.
		Serve(Entry("macl", "macl", "wine", "wine-9.0", notAZip, "wine.zip"));
		Serve("wine.zip", notAZip);
		Launch();
		Assert.True(RunUntil(() => Log.Contains("Failed extracting")));
		Assert.Equal("Failed Writing wine.zip", Shown(script.ErrorWindowText));
		Assert.True(File.Exists(Path.Combine(game, "wine.zip")));
		Assert.DoesNotContain("Finished Wine Install", Log);
	}

	[Fact]
	public void AWrongMd5GivesTheError()
	{
		OnMac();
		Serve(Entry("macl", "macl", "wine", "wine-9.0", Bytes("another wine"), "wine.zip"));
		Serve("wine.zip", wineZip);
		Launch();
		Assert.True(RunUntil(() => Showing("ErrorWindow")));
		Assert.Equal("MD5 Error Downloading wine.zip", Shown(script.ErrorWindowText));
		Assert.False(Directory.Exists(Path.Combine(game, "wine.app")));
	}
}

public class SelfUpdate : Launcher
{
	[Fact]
	public void ANewVersionReplacesTheLauncherAndRelaunchesIt_AfterAMirrorWithAWrongMd5()
	{
		InstallLauncher();
		File.WriteAllText(Path.Combine(app, "LaunchCat"), "old launcher");
		string relaunched = Path.Combine(root, "relaunched");
		byte[] zip = Zip(("LaunchCat", "#!/bin/sh\ntouch " + relaunched + "\n"));
		int tries = 0;
		// Both mirrors share one counter: the first request, to a/, gets "broken" and fails MD5,
		// and the second, to b/, gets the real zip.
		server.routes["a/LaunchCat.zip"] = server.routes["b/LaunchCat.zip"] = () => tries++ == 0 ? Bytes("broken") : zip;
		Serve(Entry("launcher", "launchlinux", "LaunchCat", "9.9.9", zip, "a/LaunchCat.zip", "b/LaunchCat.zip"));
		Launch();
		Assert.True(Quits());
		// The failed mirror's error text is still in the window after the update succeeded.
		Assert.Equal("MD5 Error Downloading LaunchCat.zip", Shown(script.ErrorWindowText));
		Assert.True(Requested("a/LaunchCat.zip") && Requested("b/LaunchCat.zip"));
		// The old binary is moved to app/old/, and DeleteDir records that folder.
		Assert.Equal("old launcher", File.ReadAllText(Path.Combine(app, "old/LaunchCat")));
		Assert.Equal(app + "/old/", PlayerPrefs.GetString("DeleteDir"));
		// The new launcher touches this file when it runs, which shows the relaunch.
		Assert.True(RunUntil(() => File.Exists(relaunched)));
	}

	[Fact]
	public void AnUpdateThatCantBeSavedLeavesTheLauncherInPlace()
	{
		InstallLauncher();
		File.WriteAllText(Path.Combine(app, "LaunchCat"), "old launcher");
		// A directory at the zip's save path blocks the write.
		Directory.CreateDirectory(Path.Combine(app, "old/LaunchCat.zip"));
		byte[] zip = Zip(("LaunchCat", "new launcher"));
		Serve(Entry("launcher", "launchlinux", "LaunchCat", "9.9.9", zip, "LaunchCat.zip"));
		Serve("LaunchCat.zip", zip);
		Launch();
		Assert.True(RunUntil(() => Showing("ErrorWindow")));
		Assert.StartsWith("Unauthorized Access Exception at ", Shown(script.ErrorWindowText));
		Assert.False(RunUntil(() => Fetched("LaunchCat.zip") > 1, 1));
		Assert.Equal("old launcher", File.ReadAllText(Path.Combine(app, "LaunchCat")));
	}
}

public class Play : Launcher
{
	[Fact]
	public void WhenTheCheckCompletesTheGameLauncherIsStartedThroughWine()
	{
		InstallLauncher();
		// The entry's version is the running version and it has no urls, so no self-update
		// happens.
		Serve(Entry("launcher", "launchlinux", "LaunchCat", Application.version, new byte[0]));
		Launch();
		Assert.True(Quits());
		string launcher = game + "/bin/win64/launcher.exe";
		Assert.Contains(wine + " \"" + launcher + "\"", File.ReadAllText(Path.Combine(game, "launch.sh")));
		Assert.True(RunUntil(() => File.Exists(wine + ".log")));
		// launch.sh quotes the launcher path for the shell, so the script receives it whole even
		// with the space in "game folder".
		Assert.Equal(launcher + "\n", File.ReadAllText(wine + ".log"));
	}

	[Fact]
	public void OnMacTheGameLauncherIsStartedThroughTheInstalledWine()
	{
		OnMac();
		InstallLauncher();
		Directory.CreateDirectory(Path.Combine(game, "wine.app/Contents/Resources/wine/bin"));
		// A ready-made bundle: the plist plus the recording script as wine64, so the wine entry
		// needs no download.
		File.WriteAllText(Path.Combine(game, "wine.app/Contents/Info.plist"), WineInstall.InfoPlist);
		File.Copy(wine, Path.Combine(game, "wine.app/Contents/Resources/wine/bin/wine64"));
		Serve(Entry("launcher", "launch", "LaunchCat", Application.version, new byte[0]), Entry("macl", "macl", "wine", "wine-9.0", new byte[0]));
		Launch();
		Assert.True(Quits());
		Assert.True(RunUntil(() => File.Exists(wine + ".log")));
		Assert.Equal(game + "/bin/win64/launcher.exe\n", File.ReadAllText(wine + ".log"));
	}

	/// <summary>
	/// The sprite name is one of play, launch, exit or cancel, as Scene names them.
	/// </summary>
	string PlayButton() => script.asset_PlayButton.GetComponent<Button>().image.sprite.name;

	[Fact]
	public void DuringADownloadThePlayButtonHaltsItThenQuits()
	{
		Serve(Entry("launcher", "hclaunch", "bin/win64/launcher.exe", "1", new byte[1000], "launcher.exe"));
		Serve("launcher.exe", new byte[1000]);
		// The download stays half done until Dispose, so the button stays in its cancel state.
		server.held = "launcher.exe";
		Launch();
		Assert.True(RunUntil(() => Requested("launcher.exe") && PlayButton() == "cancel"));
		PlayerLoop.Click("asset_PlayButton");
		// The first click only halts the download and switches the button to exit; the second
		// click quits.
		Assert.True(RunUntil(() => Shown(script.asset_MainStatus) == "Processing Halted"));
		Assert.Equal("exit", PlayButton());
		Assert.DoesNotContain("Application.Quit", Log);
		PlayerLoop.Click("asset_PlayButton");
		Assert.True(Quits());
	}
}

public class Status : Launcher
{
	[Theory]
	[InlineData("Mac OS X 10.15.7", false, "Modern Version ")]
	[InlineData("Mac OS X 10.13.6", true, "Beta ")]
	[InlineData("Mac OS X 10.10.5", false, "Legacy Version ")]
	[InlineData("Mac OS X 10.9.5", false, "Legacy Version ")]
	public void TheBuildLabelNamesTheMacVersion(string operatingSystem, bool beta, string label)
	{
		CultureInfo culture = CultureInfo.CurrentCulture;
		// With a decimal comma, version numbers must be parsed independently of the current
		// culture to give these labels.
		CultureInfo.CurrentCulture = new CultureInfo("de-DE"); // a decimal comma
		try
		{
			OnMac(operatingSystem);
			Launch(beta);
			// One frame is enough, since the label is set in Start.
			PlayerLoop.Frame();
			Assert.Equal(label + Application.version, Shown(script.asset_BuildBumber));
		}
		finally
		{
			CultureInfo.CurrentCulture = culture;
		}
	}

	[Fact]
	public void WhileDownloadingTheSubStatusAndTheBarShowTheProgress()
	{
		InstallLauncher();
		// Version 9.9.9 differs from the running one, so the zip is downloaded.
		Serve(Entry("launcher", "launchlinux", "LaunchCat", "9.9.9", new byte[0], "LaunchCat.zip"));
		Serve("LaunchCat.zip", new byte[1000]);
		server.held = "LaunchCat.zip";
		Launch();
		Assert.True(RunUntil(() => Shown(script.asset_SubStatus) == "Downloading File LaunchCat.zip 50%"));
		// 500 of 1000 bytes is 0.5, shown as 50% and as the bar's fill.
		Assert.Equal(0.5f, script.ProgressBarSingle.GetComponent<Image>().fillAmount);
	}
}

public class ErrorWindow : Launcher
{
	[Fact]
	public void ItClosesByItselfAfterTenSeconds()
	{
		Launch();
		Assert.True(RunUntil(() => Showing("ErrorWindow")));
		// Ten seconds reach the close timer; this error is not fatal, so the launcher does not
		// quit.
		PlayerLoop.Skip(10);
		Assert.True(RunUntil(() => !Showing("ErrorWindow")));
		Assert.DoesNotContain("Application.Quit", Log);
	}
}

public class ZipErrors : Launcher
{
	[Fact]
	public void MyZipErrorSkipsAnEntryWhoseFileIsGone()
	{
		string kept = Path.Combine(root, "kept.txt"), gone = Path.Combine(root, "gone.txt"), saved = Path.Combine(root, "saved.zip");
		File.WriteAllText(kept, "kept");
		File.WriteAllText(gone, "gone");
		using (Ionic.Zip.ZipFile zip = new Ionic.Zip.ZipFile())
		{
			// The handler is expected to skip the entry whose file was deleted before Save, so the
			// archive is still written with only kept.txt at its root.
			zip.ZipError += PatchScript.MyZipError;
			zip.AddFile(kept, "");
			zip.AddFile(gone, "");
			File.Delete(gone);
			zip.Save(saved);
		}
		using (Ionic.Zip.ZipFile zip = Ionic.Zip.ZipFile.Read(saved))
		{
			Assert.Equal(new[] { "kept.txt" }, zip.EntryFileNames.ToArray());
		}
	}
}

public class DailyRescan : Launcher
{
	[Fact]
	public void TheTimerRunsTheDetectionAndUpdateCheckAgain()
	{
		InstallLauncher();
		Launch();
		Assert.True(RunUntil(() => Showing("ErrorWindow")));
		// The manifest appears only after the first check has failed, so only the rescan finds it
		// and starts the game.
		Serve(Entry("launcher", "launchlinux", "LaunchCat", Application.version, new byte[0]));
		// 86400 seconds reach the rescan timer, so detection and the manifest fetch each happen
		// exactly twice.
		PlayerLoop.Skip(86400);
		Assert.True(Quits());
		Assert.Equal(2, Regex.Matches(Log, "DetectGameClient").Count);
		Assert.Equal(2, server.requests.Count(r => r.StartsWith("update.xml ")));
	}
}
