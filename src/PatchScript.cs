/*
 * Runs a self-updating game launcher for macOS and Linux whose per-frame Update loop is a state
 * machine driven by process_phase, download_status and playButtonType. Start restores saved paths
 * and removes leftovers of an earlier self-update. The first Update then runs IdlePhase, which
 * checks the game folder and requests an XML update manifest. Update_Process reads the manifest
 * and picks one next job: a Wine bundle, the Windows launcher, or a new copy of this app. Each job
 * is started by a coroutine and then polled every frame by its matching completion method, which
 * returns to phase 0 so detection runs again. When nothing needs fetching the phase becomes 6 with
 * a ready button, and Update then starts the game through a generated shell script and quits.
 */
using UnityEngine;
using UnityEngine.Networking;
using System;
using System.IO;
using System.Text;
using System.Collections;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Xml;
using System.Diagnostics;
using Debug = UnityEngine.Debug;

public class PatchScript : MonoBehaviour {
	public GameObject MainCanvas = null;
	public GameObject MainBar = null;
	public GameObject SplitBar = null;
	public GameObject ProgressBarSingle = null;
	public GameObject ProgressBarDouble1 = null;
	public GameObject ProgressBarDouble2 = null;
	
	/// <summary>
	/// appName and betaAppName become currentAppName_Mac (with ".app" added) and currentAppName_Lin
	/// in Start, and SelfUpdateComplete moves the item with that name into the old folder before
	/// unpacking the new build.
	/// </summary>
	public string appName = "LaunchCat";
	public string betaAppName = "LaunchCat Beta";
	private string currentAppNameNew = "";
	/// <summary>
	/// Fetched by UpdateLoad; when it is empty, SelfUpdateManifest still runs the failure path but
	/// opens no error window.
	/// </summary>
	public string updateurl = "https://updates.example/update.xml";
	public string current_download_url = "https://updates.example/";
	private string forums_url = "";

	private string moveTo;
	private string moveDataTo;
	private string moveDataFrom;
	private string junkpath;
	private string thisMD5;

	private string bigText = "LaunchCat";
	private string smallText = "";
	private string extractPath;
	private string originalTemp;
	private string newOriginalPath;
	private string newCohPath;
	private string oldCohPath;
	private string temp;
	private string selfupdatetype = "";
	private string downloadName = "";
	private string infoPlistPath = "";
	private string saveFileName;
	/// <summary>
	/// Expected lowercase hash of the Windows launcher download; it stays empty when the manifest
	/// has no md5 attribute, and HCDownloadComplete then skips the hash check.
	/// </summary>
	private string currentMD5 = "";
	/// <summary>
	/// Stored as written in the manifest; SelfUpdateComplete lowercases it at the point of
	/// comparison.
	/// </summary>
	private string currentMD5_self = "";
	private string currentMD5_mac = "";
	private string currentMD5_opt = "";
	private string currentSaveName = "";
	private string newMacClientName = "";
	private string optionalStartupString = "";
	private FileStream stream;
	private string extractDir;
	private string zipFileName;
	private bool success;
	private string save_movie;
	private string save_music;
	/// <summary>
	/// Selects the beta app name, the beta-originalPath preference, the beta manifest ids, the beta
	/// build label and a _beta suffix on the User-Agent.
	/// </summary>
	public bool betaFlag = false;
	/// <summary>
	/// When true, Update_Process skips the self-update version check and sets phase 2.
	/// </summary>
	public bool NoPatch = false;
	
	/// <summary>
	/// Appended directly to originalPath to find the Wine binary on macOS; a saved winePath
	/// preference replaces it whenever that file exists.
	/// </summary>
	public string MainWinePath;
	
	public Texture2D backgroundTexture;
	
	private MD5CryptoServiceProvider md5 = new MD5CryptoServiceProvider();

	private Hashtable patch_name;
	private Hashtable patch_url;
	private Hashtable patch_md5;
	private Hashtable patchurls;
	private bool patch_download_mode;
	private int patch_download_number;
	private bool process_in_progress;
	private string downloadFilename;
	
	public string currentAppName_Mac = "";
	public string currentAppName_Lin = "";
	public string currentAppName = "";

	private UnityWebRequest update_load;

	//Alert Window
	public GameObject ErrorWindow = null;
	public GameObject ErrorWindowText = null;
	public GameObject ErrorWindowOK = null;
	public GameObject GameClientErrorWindow = null;
	public GameObject GameClientErrorText = null;
	public GameObject GameClientErrorDownload = null;
	public GameObject GameClientErrorCancel = null;

	//UI Assets
	public GameObject asset_PlayButton = null;	
	public GameObject asset_BuildBumber = null;
	public GameObject asset_MainStatus = null;
	public GameObject asset_SubStatus = null;

	private string originalPath;
	private string cohPath;
	
	/// <summary>
	/// Attributes of the manifest launcher node matching selfupdatetype: id, name, lowercased md5,
	/// version and the url table.
	/// </summary>
	private Hashtable selfupdate = null;
	private List<string> manifest_verification;
	private Hashtable update_files;
	
	private string backdrop_movie_url = "";
	private string backdrop_music_url = "";
	/// <summary>
	/// Wine bundle mirrors keyed by child node index; Mac_Download removes one random entry per
	/// attempt, so retries after errors move through the mirrors without repeating one.
	/// </summary>
	private Hashtable macurls;
	private string hclauncherurl;
	private string hclaunchername;
	/// <summary>
	/// Self-update URLs keyed 0, 1, 2 in manifest order; File_Download consumes one random entry
	/// per attempt.
	/// </summary>
	private Hashtable selfurls;
	private Hashtable fileurls;
	
	private Hashtable fileupdate = null;

	//Button Icons
	public Sprite playButtonTexture;
	public Sprite launchButtonTexture;
	public Sprite exitButtonTexture;
	public Sprite cancelButtonTexture;
	/// <summary>
	/// 0 is ready to play, 1 is working with the button acting as cancel, 2 is exit and 3 is
	/// launching; Update maps it to a sprite and PlayClicked branches on it.
	/// </summary>
	public int playButtonType = 0;
	private float button_alpha = 1.0f;
	public Sprite currentPlayButton;
	
	//Progress Bars
	public Texture progressBarEmpty;
	public Texture progressBarIdle;
	public Texture progressBarFull;
	
	//GUI Styles
	public GUIStyle bigButtonStyle;
	public GUIStyle patcherBigTextStyle;
	public GUIStyle patcherMediumTextStyle;
	public GUIStyle patcherSmallTextStyle;
	public GUIStyle patcherButtonTextStyle;
	public GUIStyle errorDialogStyle;
	public GUIStyle windowGUIStyle;
	private bool cached_manifest;
	private float progress;
	private float process_progress;
	private int showSmallText = 0;
	private int GUIcomplete = 0;
	
	//Update Tasks
	private UnityWebRequest manifest_load;
	private UnityWebRequest downloading_file;
	private int download_done;
	/// <summary>
	/// 1 while a download started by a coroutine is being polled; Update calls the completion
	/// handlers only while it is 1, so setting it to 0 stops polling.
	/// </summary>
	private int download_status;
	/// <summary>
	/// 0 restarts detection, 1 is the manifest or self-update stage, 2 means patching is turned
	/// off, 3 follows a failed manifest or a finished Wine install, 4 is the Wine download, 6 is
	/// finished or halted and 7 is the launcher download. Update acts only on 0, 1, 4, 6 and 7.
	/// </summary>
	private int process_phase;
	private bool mac_install;
	private bool new_install;
	private int drawDepth = -1000;
	/// <summary>
	/// Read when the error window closes: true makes ErrorWindowClose quit the application.
	/// </summary>
	private bool errorDialogFail = false;
	private Rect installDialogRect;
	private Rect messageRect;
	public GUIStyle message_style;
	private System.Threading.Thread MD5_thread;
	private string hashString;
	private int fadeDir = -1;
	private float fadeSpeed = 0.3f;
	private float old_alpha = 1.0f;
	private string displaySmallText;
	private BinaryWriter writer;
	private bool exceptionOccurred = false;
	private bool path_correction;
	private bool ManifestAddOn;
	private Process InstallProcess;

	/// <summary>
	/// True while Update_Process runs; SelfUpdateManifest does nothing while it is set.
	/// </summary>
	private bool update_in_progress = false;
	private bool InstallComplete;
	private int InstallAttempts;
	private Hashtable macupdate;
	private int total_downloaded = 0;
	/// <summary>
	/// Counts calls of WineInstallPassed; at 600 or more, with /tmp/wineinstallbegan absent, a
	/// failed install is reported.
	/// </summary>
	private int wineinstallcount = 0;
	private bool AutoLaunch = false;
	/// <summary>
	/// When set, ResetPlay quits the application after resetting the UI.
	/// </summary>
	private bool AutoLaunching = false;
	
	/// <summary>
	/// Raised by DetectGameClient when no Wine binary is found on macOS, or by Update_Process on a
	/// Wine version mismatch; Update_Process clears it after starting the Wine download.
	/// </summary>
	private bool PrepareMacDownload = false;

	/// <summary>
	/// Returns the macOS major.minor version as a float with the minor part padded to two digits,
	/// and 0 on every other platform. The padding keeps ordering right: 10.9 becomes 10.09 and
	/// compares below 10.11.
	/// </summary>
	public float mac_version()
	{
		if (Application.platform == RuntimePlatform.OSXPlayer || Application.platform == RuntimePlatform.OSXEditor)
		{
			string mv = SystemInfo.operatingSystem;
		string out_f = "";
		char[] str_f = mv.ToCharArray();
		
		for (int j = 0; j < str_f.Length; j++) {
			// Only digits and dots survive, so "Mac OS X 10.15.7" becomes "10.15.7" and splits
			// into 10, 15 and 7; the string must give at least two parts.
			if (Char.IsDigit(str_f[j]) || str_f[j] == '.') out_f += str_f[j].ToString();
		}
		string[] mv2 = out_f.Split('.');
		float fv = 0.0f;
		// "10" + "." + "15" parses to 10.15; InvariantCulture keeps "." as the decimal separator
		// whatever the user's locale.
		float.TryParse(mv2[0] + "." + mv2[1].PadLeft(2, '0'), System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out fv);
		return fv;
		}
		return 0.0f;
	}

	/// <summary>
	/// Starts one Wine bundle download from a random remaining mirror. StartCoroutine runs this up
	/// to its yield, so process_phase 4, download_status 1 and downloading_file are all set before
	/// the caller returns, and WineInstallProcess polls the request from the next Update. A
	/// non-null but empty macurls changes nothing, leaving download_status as it was.
	/// </summary>
	IEnumerator Mac_Download()
	{
		Debug.Log("Downloading Mac Client");
		
		if (macurls != null)
		{
			if (macurls.Count > 0)
			{
				process_phase = 4;
				download_status = 1;
				// Copying the keys to an ArrayList makes them indexable; the int overload of
				// Random.Range excludes its upper bound, so any index from 0 to Count-1 can come
				// out.
				object url_index = new ArrayList(macurls.Keys)[UnityEngine.Random.Range(0, macurls.Count)];
				string url_String = macurls[url_index].ToString();
				downloadName = Path.GetFileName(url_String);
				// Removing the mirror here is what makes each retry after an error use a different
				// one.
				macurls.Remove(url_index);
				playButtonType = 1;
				smallText = "Downloading File " + downloadName;
				Debug.Log ("Downloading File " + url_String);
				downloading_file = UnityWebRequest.Get(url_String);
				
				downloading_file.SetRequestHeader("User-Agent", VersionHeader());
				yield return downloading_file.SendWebRequest();
			}
		}
		else
		{
			Debug.Log ("Mac URL's Are Empty");
			download_status = 0;
			yield return "";
		}
	}

	/// <summary>
	/// Starts the Windows launcher download and moves to phase 7 for HCDownloadComplete. The single
	/// URL is not consumed, so every retry after a transport error requests the same URL again; an
	/// empty string leaves all state unchanged.
	/// </summary>
	IEnumerator HC_Download()
	{
		Debug.Log("Downloading HC Launcher");
		
		if (hclauncherurl != null)
		{
			if (hclauncherurl != "")
			{
				process_phase = 7;
				download_status = 1;
				string url_String = hclauncherurl;
				downloadName = Path.GetFileName(url_String);
				playButtonType = 1;
				smallText = "Downloading File " + downloadName;
				Debug.Log ("Downloading File " + url_String);
				downloading_file = UnityWebRequest.Get(url_String);
				
				downloading_file.SetRequestHeader("User-Agent", VersionHeader());
				yield return downloading_file.SendWebRequest();
			}
		}
		else
		{
			Debug.Log ("HC Launcher URL Is Empty");
			download_status = 0;
			yield return "";
		}
	}

	/// <summary>
	/// Starts the self-update download from a random remaining entry of selfurls. It leaves
	/// process_phase at 1, so Update routes the polling to SelfUpdateComplete; once no URLs remain
	/// it sets download_status to 0 and polling stops.
	/// </summary>
	IEnumerator File_Download()
	{
		
		if (selfurls != null)
		{
			if (selfurls.Count > 0)
			{
				download_status = 1;
				object url_index = new ArrayList(selfurls.Keys)[UnityEngine.Random.Range(0, selfurls.Count)];
				string url_String = selfurls[url_index].ToString();
				downloadName = Path.GetFileName(url_String);
				selfurls.Remove(url_index);
				playButtonType = 1;
				smallText = "Downloading File " + downloadName;
				Debug.Log ("Downloading URL: " + url_String);
				downloading_file = UnityWebRequest.Get(url_String);
				
				downloading_file.SetRequestHeader("User-Agent", VersionHeader());
				yield return downloading_file.SendWebRequest();
			}
			else
			{
				download_status = 0;
				yield return "";
			}
		}
		else
		{
			Debug.Log ("Self Update URL's Are Empty");
			download_status = 0;
			yield return "";
		}
		
	}
	
	/// <summary>
	/// Builds the User-Agent sent with every request: "LaunchCat/", a platform tag, "_" and the app
	/// version, plus "_beta" for the beta channel. Linux version 2.1 in beta gives
	/// "LaunchCat/Linux_2.1_beta"; macOS gives "macOS" from 10.15, "LegacyMacOS" below 10.11 and
	/// "MacOS" between; other platforms get no tag, as in "LaunchCat/_2.1".
	/// </summary>
	private string VersionHeader()
	{
		string platform = "LaunchCat/";
		if (Application.platform == RuntimePlatform.OSXPlayer || Application.platform == RuntimePlatform.OSXEditor)
		{
			if (mac_version() >= 10.15f)
			{
				platform += "macOS";
			}
			else if (mac_version() < 10.11f)
			{
				platform += "LegacyMacOS";
			}
			else
			{
				platform += "MacOS";
			}	
		}
		else if (Application.platform == RuntimePlatform.LinuxPlayer)
		{
			platform += "Linux";
		}
		
		platform += "_" + Application.version;
		if (betaFlag)
		{
			platform += "_beta";
		}
		return platform;
	}

	/// <summary>
	/// Starts the manifest request and a 15 second timer; SelfUpdateManifest cancels the timer once
	/// the request finishes, otherwise UpdateLoadCancel takes the failure path. update_load is
	/// assigned before the first yield, so it is already set when Update first polls it.
	/// </summary>
	IEnumerator UpdateLoad()
	{
		playButtonType = 1;
		bigText = "Checking For Update";
		
		Invoke ("UpdateLoadCancel", 15.0f);

		update_load = UnityWebRequest.Get(updateurl);
		update_load.SetRequestHeader("User-Agent", VersionHeader());
		
		yield return update_load.SendWebRequest();
	}
	
	/// <summary>
	/// Nulling update_load and moving to phase 3 stops SelfUpdateManifest from polling the
	/// abandoned request.
	/// </summary>
	private void UpdateLoadCancel()
	{
		Update_Fail_Process();
		
		update_load = null;
		process_phase = 3;
	}

	/// <summary>
	/// Rebuilds manifest_verification from the verify_history preference, one entry per line; an
	/// unset preference gives a list with one empty entry, because splitting an empty string yields
	/// a single empty element.
	/// </summary>
	void Update_Fail_Process()
	{
		Debug.Log("UpdateFailProcess");
		bigText = "Update Check Failed";
		playButtonType = 0;
		string tmp_manifest = PlayerPrefs.GetString("verify_history");
		string[] manifest_split = tmp_manifest.Split('\n');
		manifest_verification = new List<string>();

		for (int j = 0; j < manifest_split.Length; j++)
		{
			manifest_verification.Add(manifest_split[j]);
		}
		manifest_split = null;
	}

	/// <summary>
	/// Parses the manifest and picks one next action in priority order: Wine download, Windows
	/// launcher download when bin/win64/launcher.exe is missing, self-update when the manifest
	/// version differs from Application.version, or finishing at phase 6. Paths are built by plain
	/// concatenation, so it relies on DetectGameClient (run first by IdlePhase) having given
	/// originalPath a trailing slash.
	/// </summary>
	void Update_Process()
	{
		update_in_progress = true;
		
		Debug.Log ("Update Process");

		string launcherVersion = "";
		string currentLauncherVersion = "";
		string macVersion = "";
		
		// The manifest id depends on the macOS band and the beta flag, so macOS 10.13 on the
		// release channel gives "launchold"; platforms other than macOS and Linux leave it empty.
		if (Application.platform == RuntimePlatform.OSXPlayer || Application.platform == RuntimePlatform.OSXEditor)
		{
			if (mac_version() >= 10.15f)
			{
				if (betaFlag)
				{
					selfupdatetype = "launchbeta";
				}
				else
				{
					selfupdatetype = "launch";
				}
			}
			else if (mac_version() < 10.11f)
			{
				if (betaFlag)
				{
					selfupdatetype = "launchlowbeta";
				}
				else
				{
					selfupdatetype = "launchlow";
				}
			}
			else
			{
				if (betaFlag)
				{
					selfupdatetype = "launcholdbeta";
				}
				else
				{
					selfupdatetype = "launchold";
				}	
			}
		}
		else if (Application.platform == RuntimePlatform.LinuxPlayer)
		{
			if (betaFlag)
			{
				selfupdatetype = "launchbetalinux";
			}
			else
			{
				selfupdatetype = "launchlinux";
			}
		}

		smallText = "Checking For Self Update";

		XmlDocument xml = new XmlDocument();
		selfurls = new Hashtable();
		xml.LoadXml(update_load.downloadHandler.text);
		XmlNodeList nodes = xml.GetElementsByTagName("launcher");
		selfupdate = new Hashtable();
		for (int i=0; i<nodes.Count; i++)
		{
			// Matching nodes are stored with Hashtable.Add, which throws on a key it already
			// holds, so the manifest must carry one node per id; url children are numbered with j
			// so selfurls keys run 0, 1, 2 without gaps.
			if (nodes[i].Attributes["id"].Value == selfupdatetype)
			{
				selfupdate.Add("id", nodes[i].Attributes["id"].Value);
				selfupdate.Add ("name", nodes[i].Attributes["name"].Value);
				downloadFilename = nodes[i].Attributes["name"].Value;
				selfupdate.Add ("md5", nodes[i].Attributes["md5"].Value.ToLower());
				currentMD5_self = nodes[i].Attributes["md5"].Value;
				selfupdate.Add ("version", nodes[i].Attributes["version"].Value);
				launcherVersion = nodes[i].Attributes["version"].Value;
				int j = 0;
				for (int k=0; k<nodes[i].ChildNodes.Count; k++)
				{
					if (nodes[i].ChildNodes[k].Name == "url")
					{
						selfurls.Add(j, nodes[i].ChildNodes[k].InnerText);
						j++;
					}
				}
				selfupdate.Add ("urls", selfurls);
			}
			else if (nodes[i].Attributes["id"].Value == "hclaunch")
			{
				// Only the file name part of the name attribute is kept, so the launcher is always
				// written straight into bin/win64; with several url children the last one wins.
				hclaunchername = Path.GetFileName(nodes[i].Attributes["name"].Value);
				XmlAttribute hcMD5Attribute = nodes[i].Attributes["md5"];
				currentMD5 = (hcMD5Attribute != null) ? hcMD5Attribute.Value.ToLower() : "";
				for (int k=0; k<nodes[i].ChildNodes.Count; k++)
				{
					if (nodes[i].ChildNodes[k].Name == "url")
					{
						hclauncherurl = nodes[i].ChildNodes[k].InnerText;
					}
				}
			}
		}
		
		bool HCLauncherMissing = false;
		
		string HCPath = originalPath + "bin/win64/launcher.exe";
		
		Debug.Log("HC Launcher URL: " + hclauncherurl);
		Debug.Log("HC Launcher Check Path: " + HCPath);
		
		if(!File.Exists(HCPath))
		{
			Debug.Log ("HC Launcher Path Check Failed");
			HCLauncherMissing = true;
		}
		
		if (Application.platform == RuntimePlatform.OSXPlayer || Application.platform == RuntimePlatform.OSXEditor)
		{
			Debug.Log("------------ GETTING MAC URLS");
			// The macl node is read without a presence check, so on macOS the manifest must
			// contain it; its mirror keys use the child index k and may skip numbers when other
			// elements sit between url elements.
			string launchnodetype = "macl";
			macurls = new Hashtable();
			macupdate = new Hashtable();	
			XmlNodeList nodes2 = xml.GetElementsByTagName(launchnodetype);

			macupdate.Add("name", nodes2[0].Attributes["name"].Value);
			macupdate.Add ("md5", nodes2[0].Attributes["md5"].Value.ToLower());
			macupdate.Add ("version", nodes2[0].Attributes["version"].Value.ToLower());
			currentMD5_mac = nodes2[0].Attributes["md5"].Value.ToLower();
			macVersion = nodes2[0].Attributes["version"].Value;
	
			for (int k=0; k<nodes2[0].ChildNodes.Count; k++)
			{
				if (nodes2[0].ChildNodes[k].Name == "url")
				{
					Debug.Log ("Add Mac URL: " + nodes2[0].ChildNodes[k].InnerText);
					macurls.Add(k, nodes2[0].ChildNodes[k].InnerText);
				}
			}
			macupdate.Add ("urls", macurls);
		}

		string wineVersion = "";
		
		infoPlistPath = originalPath + "wine.app/Contents/Info.plist";
		Debug.Log("InfoPlistPath: " + infoPlistPath);
		// The installed Wine version is CFBundleVersion from wine.app's Info.plist with "wine-" in
		// front, so bundle version 7.0 yields "wine-7.0", which must equal the manifest macl
		// version exactly, including case.
		Hashtable hashTable = new Hashtable();
		if (PListManager.ParsePListFile(infoPlistPath, ref hashTable)) 
		{
			wineVersion = "wine-" + (hashTable["CFBundleVersion"] as string);
		}
		
		Debug.Log("This Wine Verison: " + wineVersion);
		Debug.Log("Current Wine Verison: " + macVersion);
		
		// A download is needed on a version mismatch, or on macOS when no plist version could be
		// read; on Linux macVersion stays empty and neither branch fires, while on macOS the flag
		// may already be raised by DetectGameClient.
		if (macVersion != "" && wineVersion != "" && macVersion != wineVersion)
		{
			PrepareMacDownload = true;
		}
		else if (wineVersion == "" && (Application.platform == RuntimePlatform.OSXPlayer || Application.platform == RuntimePlatform.OSXEditor))
		{
			PrepareMacDownload = true;
		}
		
		if (PrepareMacDownload == true)
		{
			bigText = "Updating Wine";
			smallText = "Downloading Wine Update";
			Debug.Log("Need Wine Update");
			// Mac_Download runs up to its yield inside this call, so phase 4 and download_status 1
			// are in place before the flag is cleared.
			GameClientStartDownload();
			PrepareMacDownload = false;
		}
		else if (HCLauncherMissing)
		{
			bigText = "Fetching HC Launcher";
			smallText = "Downloading HC Launcher";
			HCLauncherDownload();
		}
		else if (NoPatch == false)
		{
			// Beta and release reach the same decision; an empty launcherVersion means no launcher
			// node matched and is treated as up to date.
			if (betaFlag)
			{
				Debug.Log("This Beta Verison: " + Application.version);
				Debug.Log("Current Beta Verison: " + launcherVersion);
				
				if (launcherVersion != "" && launcherVersion != Application.version)
				{
					bigText = "Updating";
					smallText = "Downloading Update";
					StartCoroutine(File_Download());
				}
				else
				{
					bigText = "Update Check Completed";
					smallText = "";
					// Phase 6 with button type 0 and download_status 0 makes the end of this same
					// Update frame call PlayClicked, so the game starts as soon as the check
					// passes.
					process_phase = 6;
					playButtonType = 0;
					progress = 1.0f;
				}
			}
			else
			{
				Debug.Log("This Verison: " + Application.version);
				Debug.Log("Current Verison: " + launcherVersion);
				
				if (launcherVersion != "" && launcherVersion != Application.version)
				{
					bigText = "Updating";
					smallText = "Downloading Update";
					StartCoroutine(File_Download());
				}
				else
				{
					bigText = "Update Check Completed";
					smallText = "";
					process_phase = 6;
					playButtonType = 0;
					progress = 1.0f;
				}
			}
		}
		else 
		{
			// Phase 2 triggers nothing in Update, so with patching off the launcher waits with the
			// button state it already had.
			process_phase = 2;
		}
		
		update_in_progress = false;
	}

	//Helper method to creat md5 of a byte array   
    public string Md5Sum(byte[] bytes)   
    {   
        // Each of the 16 hash bytes becomes two lowercase hex digits, so byte 0x0A gives "0a" and
        // the result is always 32 characters; the final PadLeft therefore changes nothing. The
        // result is also left in hashString.
        byte[] hash = md5.ComputeHash(bytes);
        hashString = "";
        
        for (int i=0; i<hash.Length; i++)
        {
        	hashString += Convert.ToString (hash [i], 16).PadLeft (2, '0'); 
        }
        
		hash = null;
        return hashString.PadLeft (32, '0').ToLower();
    }
	
	//Helper method to creat md5 of a file
	private static string CalculateMD5(string filename) 
	{
		// Streams the file through MD5 instead of reading it whole; BitConverter writes
		// "AB-CD-..." which is stripped of dashes and lowercased to match the format of Md5Sum.
		using (MD5 md5 = MD5.Create())
		{
			using (FileStream stream = File.OpenRead(filename))
			{
				byte[] hash = md5.ComputeHash(stream);
				return BitConverter.ToString(hash).Replace ("-", "").ToLowerInvariant ();
			}
		}
	}
	
	//Close the error window
	public void ErrorWindowClose()
	{
		// Runs from the OK button or the timer set in ErrorWindowOpen; errorDialogFail is read
		// only now, so callers may set it after opening the window and it still decides whether
		// the application quits.
		ErrorWindow.SetActive (false);
		if (errorDialogFail)
		{
			Application.Quit();
		}
	}
	//If we get a fetal error launch this function
	private void ErrorWindowOpen (string text)
	{
		ErrorWindowText.GetComponent<UnityEngine.UI.Text> ().text = text;
		ErrorWindow.SetActive (true);
		// Every call schedules its own close, so after two errors within 10 seconds the first
		// timer closes the window showing the second message.
		Invoke ("ErrorWindowClose", 10.0f);
	}
	
	//Close the error window
	public void GameClientClose()
	{
		GameClientErrorWindow.SetActive (false);
	}
	
	/// <summary>
	/// Also called by Update_Process when a Wine update is required.
	/// </summary>
	public void GameClientStartDownload()
	{
		StartCoroutine(Mac_Download());
	}
	
	public void HCLauncherDownload()
	{
		StartCoroutine(HC_Download());
	}
	
	//If we detect that we have not yet set a path, use the default paths
	public void SetDefaultPath()
	{
		// Writing pathDefault marks first-run setup as done, so Start calls this only while that
		// key is missing. The default has no trailing slash; DetectGameClient adds one later.
		Debug.Log("Set Default Path");
		PlayerPrefs.SetString("pathDefault", "yes");
		PlayerPrefs.SetString("beta-originalPath", "");
		PlayerPrefs.SetString("originalPath", "");
		originalPath = "";
		
		if (Application.platform == RuntimePlatform.OSXPlayer || Application.platform == RuntimePlatform.OSXEditor)
		{
			originalPath = "/Applications/coh";
		}
		else
		{
			originalPath = "/usr/local/games/coh";
		}
		
		Directory.CreateDirectory(originalPath);
		
		PlayerPrefs.SetString("beta-originalPath", originalPath);
		PlayerPrefs.SetString("originalPath", originalPath);
	}

	/// <summary>
	/// Restores state before the first Update: removes leftovers named by the DeleteDir and
	/// DeleteFile preferences, picks the app names and saved game path for the channel, and
	/// schedules the daily rescan. Detection itself waits for Update, which sees process_phase 0.
	/// </summary>
	void Start () {
		
		Application.targetFrameRate = 60;
		
		if (PlayerPrefs.GetString("pathDefault") == "")
		{
			SetDefaultPath();
		}
		
		Debug.Log("OS Version: " + SystemInfo.operatingSystem);
		Debug.Log("Data Path: " + Application.persistentDataPath);
		Debug.Log("Basic Original Path: " + PlayerPrefs.GetString("originalPath"));
		Debug.Log("Beta Original Path: " + PlayerPrefs.GetString("beta-originalPath"));
		
		Screen.SetResolution(700, 400, false);
		// Only the second size remains in effect.
		Screen.SetResolution(750, 475, false);
		
		// DeleteDir is written by SelfUpdateComplete with the old folder; only macOS deletes it
		// and clears the key, so on Linux both stay. Any exception keeps the key, and the next
		// start tries again.
		if (PlayerPrefs.GetString("DeleteDir") != "")
		{
			try
			{
				string selfdir = PlayerPrefs.GetString("DeleteDir");
				if (Application.platform == RuntimePlatform.OSXPlayer || Application.platform == RuntimePlatform.OSXEditor)
				{
					if (Directory.Exists(selfdir))
					{
						Directory.Delete(selfdir, true);
					}
					PlayerPrefs.DeleteKey("DeleteDir");
				}
			}
			catch {}
		}
		
		// The key is cleared only after the delete call returns; a failure keeps it for the next
		// start.
		if (PlayerPrefs.GetString("DeleteFile") != "")
		{
			try
			{
				File.Delete(PlayerPrefs.GetString("DeleteFile"));
				PlayerPrefs.DeleteKey("DeleteFile");
			}
			catch {}
		}
		
		if (betaFlag)
		{
			currentAppName_Mac = betaAppName + ".app";
			currentAppName_Lin = betaAppName;
		}
		else
		{
			currentAppName_Mac = appName + ".app";
			currentAppName_Lin = appName;
		}

		originalPath = "";
		
		if (betaFlag)
		{
			originalPath = PlayerPrefs.GetString("beta-originalPath");
		}
		else
		{
			originalPath = PlayerPrefs.GetString("originalPath");
		}
		
		//Start a 24 hour timer to run the rescan detection function
		CancelInvoke("RescanTimer");
		// 86400 seconds is 24 hours, used both as the first delay and as the repeat interval.
		InvokeRepeating("RescanTimer", 86400, 86400);

	}
	
	//Run a full rescan detection
	private void RescanTimer()
	{
		
		// Returning to phase 0 makes the next Update run IdlePhase, repeating detection and the
		// manifest check. Coroutines are stopped, but a request already sent keeps running and is
		// simply no longer polled once download_status is 0.
		if (process_in_progress == false)
		{
			download_status = 0;
			
			process_in_progress = false;
			StopAllCoroutines();
			process_phase = 0;
			showSmallText = 1;
		}
	}
	
	//Detect if the game client is where it should be or not
	private bool DetectGameClient() {
		// Normalises originalPath on macOS and Linux, saves it back to the channel's preference
		// and sets cohPath to the same folder with a trailing slash; on macOS it also decides
		// whether Wine must be fetched. It then proves the folder is writable by appending to
		// test.dat. With an empty originalPath the platform steps are skipped and the write test
		// fails, because CreateDirectory rejects an empty path.
		Debug.Log ("DetectGameClient");
		bool client_detected = true;
		bool WineClientDetected = false;
		
		PrepareMacDownload = false;

		if (originalPath != "")
		{
			if (Application.platform == RuntimePlatform.OSXPlayer || Application.platform == RuntimePlatform.OSXEditor)
			{
				// A path on another volume loses its volume prefix: "/Volumes/Disk/Games/coh"
				// splits into "", "Volumes", "Disk", "Games", "coh", and joining from index 3
				// gives "/Games/coh".
				string[] path_arr = originalPath.Split ('/');
				if (path_arr[1] == "Volumes" && path_arr.Length > 3)
				{
					string tPath = "";
					for (int i = 3; i < path_arr.Length; i++)
					{
						tPath = tPath + "/" + path_arr[i];
					}
					
					originalPath = tPath;
					tPath = null;
				}
				path_arr = null;

				// Both "/Applications" and "/Applications/" reduce to "Applications" once slashes
				// are removed, and are replaced by the coh folder inside it.
				if (originalPath.Replace("/", "") == "Applications")
				{
					originalPath = "/Applications/coh";
					if (betaFlag)
					{
						PlayerPrefs.SetString("beta-originalPath", originalPath);
					}
					else
					{
						PlayerPrefs.SetString("originalPath", originalPath);
					}
				}

				// A saved winePath is used only if that file exists; otherwise the binary is
				// looked for at originalPath plus MainWinePath.
				string wineclientpath = originalPath + MainWinePath;
				if (File.Exists(PlayerPrefs.GetString("winePath")))
				{
					wineclientpath = PlayerPrefs.GetString("winePath");
				}
				
				Debug.Log ("Default Winepath: " + wineclientpath);
				
				if (System.IO.File.Exists(wineclientpath))
				{
					Debug.Log ("Wine Client Found");
					
					// If the older bundle folder exists, the game folder is forced to
					// /Applications/coh, and when cityofheroes.exe is not there yet the old
					// folder's contents are copied with cp -R. The trailing "/" on the source
					// copies the contents rather than the folder itself, and WaitForExit blocks
					// the main thread until cp ends.
					cohPath = "/Applications/CoH.app/Contents/Resources/drive_c/Program Files/coh";
					Debug.Log ("Migration Checking For " + cohPath);
					if (Directory.Exists(cohPath))
					{
						Debug.Log ("Migration Checking");
						originalPath = "/Applications/coh";
						if (!File.Exists(originalPath + "/cityofheroes.exe"))
						{
							Debug.Log("Migration Commencing");
							if (!(Directory.Exists(originalPath)))
							{
								Debug.Log ("Creating Directory (1)");
								Directory.CreateDirectory(originalPath);
							}
							Debug.Log ("Moving Files");
							
							Process core_copy = new Process();
							core_copy.StartInfo.FileName = "cp";
							core_copy.StartInfo.Arguments = "-R \"" + cohPath + "/\" \"" + originalPath + "\"";
							core_copy.StartInfo.WindowStyle = ProcessWindowStyle.Normal;
							core_copy.StartInfo.CreateNoWindow = false;
							core_copy.StartInfo.UseShellExecute = true;
							core_copy.EnableRaisingEvents = false;
							core_copy.StartInfo.WorkingDirectory = originalPath;
							Debug.Log ("Running cp -R \"" + cohPath + "/\" \"" + originalPath + "\"");

							core_copy.Start ();
							core_copy.WaitForExit();
							if (core_copy.ExitCode != 0)
							{
								ErrorWindowOpen ("Unable To Move CoH Files - Please Do So Manually.");
							}
						}
					}
					
					cohPath = "";
					cohPath = originalPath;
					bigText = "Wine Client Detected";
					Debug.Log ("WINE Client Detected");
					client_detected = true;
					WineClientDetected = true;
				}
				
				// Without a Wine binary the button becomes Exit and PrepareMacDownload is raised;
				// IdlePhase still starts the manifest request, and Update_Process then starts the
				// Wine download first. A wine64 binary in the older layout only changes the
				// message.
				if (WineClientDetected == false)
				{
					
					if (!System.IO.File.Exists(originalPath + "/wine/Contents/Resources/wine/bin/wine64"))
					{
						bigText = "Could Not Detect Game Client";
						Debug.Log ("Could Not Detect Game Client");
					}
					else
					{
						bigText = "Game Client Needs Upgrading";
						Debug.Log ("Game Client Needs Upgrading");
					}
					
					cohPath = originalPath.Replace("//", "/");
					client_detected = false;
					StopAllCoroutines();
					process_in_progress = false;
					smallText = "";
					showSmallText = 0;
					process_phase = 6;
					playButtonType = 2;
					progress = 0.0f;
					Debug.Log ("Prepare Mac Client Update");
					PrepareMacDownload = true;
				}
				else
				{
					cohPath = cohPath.Replace("//", "/");
					if (!Directory.Exists(originalPath))
					{
						Directory.CreateDirectory(originalPath);
					}
				}

				if (originalPath == "") {
					originalPath = "/Applications/coh";
					Directory.CreateDirectory(originalPath);
					if (betaFlag)
					{
						PlayerPrefs.SetString("beta-originalPath", originalPath);
					}
					else
					{
						PlayerPrefs.SetString("originalPath", originalPath);
					}
				}
				
				// The trailing slash is saved too, so every later concatenation such as
				// originalPath + "bin/win64/" forms a valid path.
				if (!originalPath.EndsWith ("/")) {
					originalPath += "/";
					if (betaFlag)
					{
						PlayerPrefs.SetString("beta-originalPath", originalPath);
					}
					else
					{
						PlayerPrefs.SetString("originalPath", originalPath);
					}
				}
				cohPath = originalPath;
				Debug.Log ("Final originalPath: " + originalPath);
				

				
			}
			else if (Application.platform == RuntimePlatform.LinuxPlayer)
			{
				//if Game was NOT specified by user choice at startup, check for default install locations
				if (originalPath == "" || originalPath == null)
				{
					// A null saved path reaches this branch because null differs from the empty
					// string, and is replaced by the default location.
					originalPath = "/usr/local/games/coh";
	
					Directory.CreateDirectory(originalPath);
					if (betaFlag)
					{
						PlayerPrefs.SetString("beta-originalPath", originalPath);
					}
					else
					{
						PlayerPrefs.SetString("originalPath", originalPath);
					}
				}
	
				if (!originalPath.EndsWith ("/")) {
					originalPath += "/";
					
					if (betaFlag)
					{
						PlayerPrefs.SetString("beta-originalPath", originalPath);
					}
					else
					{
						PlayerPrefs.SetString("originalPath", originalPath);
					}
				}
				cohPath = originalPath;
				
				client_detected = true;
			}
		}
		else
		{
			client_detected = false;
		}

		// The file is opened in append mode, so each detection adds another copy of the text to
		// test.dat.
		try
		{
			if (!Directory.Exists(originalPath))
			{
				Directory.CreateDirectory(originalPath);
			}

			string writepath = originalPath.TrimEnd(Path.DirectorySeparatorChar);
			string writefile = writepath + Path.DirectorySeparatorChar + "test.dat";
			StreamWriter file = new StreamWriter(writefile, true, Encoding.UTF8);
			file.Write("Island Rum Test File");
			file.Close ();
		}
		catch (Exception e)
		{
			Debug.Log("Test Write Exception: " + e.Message);
			ErrorWindowOpen("Game Path Is Not Writeable!");
			client_detected = false;
			// The game client window is hidden so only the write error is on screen.
			GameClientErrorWindow.SetActive (false);
			bigText = "Game Path Not Writeable";
			smallText = "";
		}
		
		return client_detected;
	}
	
	/// <summary>
	/// Scheduled 10 seconds after a launch; both branches return the UI to the ready state, and the
	/// first also quits when the closeAfter preference is "yes" or AutoLaunching is set.
	/// </summary>
	private void ResetPlay()
	{
		if (PlayerPrefs.GetString("closeAfter") == "yes" || AutoLaunching == true)
		{
			AutoLaunching = false;
			
			process_in_progress = false;
			patch_download_mode = false;
			progress = 1.0f;
			bigText = "Ready To Play";
			smallText = "";
			showSmallText = 0;
			playButtonType = 0;
			process_phase = 6;

			Application.Quit();
		}
		else
		{
			process_in_progress = false;
			patch_download_mode = false;
			
			progress = 1.0f;
			bigText = "Ready To Play";
			smallText = "";
			showSmallText = 0;
			playButtonType = 0;
			process_phase = 6;
		}
	}
	
	/// <summary>
	/// Set on the first launch and not cleared by any method here, so at most one launch happens
	/// per run even while Update keeps meeting the auto-play condition.
	/// </summary>
	private bool PlayInProgress = false;

	//Launch the game client
	public void PlayClicked()
	{
		// Type 0 writes and runs a launch script, then quits; type 1 halts work; type 2 quits.
		// Update also calls this automatically when a check finishes ready.
		if (playButtonType == 0 && PlayInProgress == false)
		{
			PlayInProgress = true;
			Debug.Log ("PlayClicked");

			string clientExe = "HC Launcher";
			string cohExeFile = "bin/win64/launcher.exe";
			string character = "";

			bigText = "Launching " + clientExe;
			playButtonType = 3;

			// Queued before launching, so the UI resets after 10 seconds if the process keeps
			// running.
			Invoke ("ResetPlay", 10.0f);

			string game_arguments;
			Process p = new Process ();
			string optional_startup_string = "";
			
			if (Application.platform == RuntimePlatform.OSXPlayer || Application.platform == RuntimePlatform.OSXEditor)
			{
				string clientPath = "";
				string user = System.Environment.GetEnvironmentVariable("USER");
				// The Wine prefix is a hidden .privatewine folder on the Desktop, exported as
				// WINEPREFIX in the script.
				string file = System.Environment.GetFolderPath (System.Environment.SpecialFolder.Desktop) + "/.privatewine";
				DirectoryInfo dir = new DirectoryInfo(cohPath);
				string game_path = originalPath.TrimEnd ('/');
				
				// With character and optional_startup_string empty, the argument is just the
				// quoted launcher path: originalPath "/Applications/coh/" gives
				// "/Applications/coh/bin/win64/launcher.exe" in quotes, followed by a space.
				game_arguments = "\"" + game_path + "/" + cohExeFile + "\" " + character;
				if (optional_startup_string != "")
				{
					game_arguments = game_arguments + " " + optional_startup_string;
				}

				// /usr/local/bin is added so tools installed there are found even when the
				// inherited PATH lacks it.
				string extraPaths = Environment.GetEnvironmentVariable("PATH") + ":/usr/local/bin";
				
				clientPath = originalPath + MainWinePath;
				if (File.Exists(PlayerPrefs.GetString("winePath")))
				{
					clientPath = PlayerPrefs.GetString("winePath");
				}

				// Semicolons are backslash-escaped so the shell reading the script does not take
				// them as command separators.
				string arguments = game_arguments.Replace(";", "\\;");
								
				string strCmdText = "";
				strCmdText += "#/bin/sh\n";
				strCmdText += "export PATH=" + extraPaths + "\n";
				strCmdText += "export WINEARCH=win64\n";
				strCmdText += "export WINEPREFIX=" + file + "\n";
				strCmdText += "USE=\"-cups\"\n";
				strCmdText += "cd \"" + game_path + "\"\n";
				strCmdText += "\"" + clientPath + "\" " + arguments + "\n";
				
				// cohPath ends in "/" after DetectGameClient, so this is launch.sh inside the game
				// folder; FileMode.Create rewrites the script on every launch.
				stream = new FileStream(cohPath + "launch.sh", FileMode.Create);
								
				var sw = new StreamWriter(stream, System.Text.Encoding.ASCII);
				sw.Write(strCmdText);
                sw.Close();
                stream = null;
                
                // chmod is awaited so the permission change is complete before the script is
                // started.
                Process.Start("chmod", "+x \"" + cohPath + "launch.sh\"").WaitForExit();

				p.StartInfo.FileName = "/bin/sh";
				p.StartInfo.Arguments = "\"" + cohPath + "launch.sh\"";
				Debug.Log ("Commandline: " + p.StartInfo.FileName + " " + p.StartInfo.Arguments);
				p.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
				p.StartInfo.UserName = user;
				p.StartInfo.CreateNoWindow = false;
                p.StartInfo.UseShellExecute = false;
				p.EnableRaisingEvents = true;
				p.StartInfo.WorkingDirectory = game_path;
				p.Start();
				
				clientPath = null;
				user = null;
				file = null;
			}
			else if (Application.platform == RuntimePlatform.LinuxPlayer)
			{
				string clientPath = "";
				string user = System.Environment.GetEnvironmentVariable("USER");
				string file = System.Environment.GetFolderPath (System.Environment.SpecialFolder.Desktop) + "/.privatewine";
				DirectoryInfo dir = new DirectoryInfo(cohPath);
				string rootDir = dir.Name;


				string game_path = originalPath.TrimEnd ('/');
				game_arguments = "\"" + game_path + "/" + cohExeFile + "\" " + character;
				if (optional_startup_string != "")
				{
					game_arguments = game_arguments + " " + optional_startup_string;
				}

				string extraPaths = Environment.GetEnvironmentVariable("PATH") + ":/usr/local/bin";
				
				string winepath = PlayerPrefs.GetString("winePath");
				// Linux always runs the Wine binary from the winePath preference, wrapped as -c
				// '<wine> "<exe>" ', so the script line runs /bin/sh -c with the whole command in
				// single quotes.
				string startinfo = "-c '" + winepath + " " + game_arguments + "'";
				clientPath = "/bin/sh";
				
				string arguments = startinfo.Replace(";", "\\;");
				
				string strCmdText = "";
				strCmdText += "#/bin/sh\n";
				strCmdText += "export PATH=" + extraPaths + "\n";
				strCmdText += "export WINEARCH=win64\n";
				strCmdText += "export WINEPREFIX=" + file + "\n";
				strCmdText += "USE=\"-cups\"\n";
				strCmdText += "cd \"" + game_path + "\"\n";
				strCmdText += clientPath + " " + arguments + "\n";
				
				// cohPath plus "/launch.sh" gives a doubled slash, which POSIX resolves to the
				// same file that chmod and sh use below.
				stream = new FileStream(cohPath + "/launch.sh", FileMode.Create);
								
				var sw = new StreamWriter(stream, System.Text.Encoding.ASCII);
				sw.Write(strCmdText);
                sw.Close();
                stream = null;
				
				Process.Start("chmod", "+x \"" + cohPath + "launch.sh\"").WaitForExit();

				p.StartInfo.FileName = "/bin/sh";
				p.StartInfo.Arguments = "\"" + cohPath + "launch.sh\"";
				Debug.Log ("Commandline: " + p.StartInfo.FileName + " " + p.StartInfo.Arguments);
				p.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
				p.StartInfo.UserName = user;
				p.StartInfo.CreateNoWindow = false;
                p.StartInfo.UseShellExecute = false;
				p.EnableRaisingEvents = true;
				p.StartInfo.WorkingDirectory = game_path;
				p.Start();
				clientPath = null;
				user = null;
				file = null;
				dir = null;
				rootDir = null;
			}
				


			// In the Unity editor Quit is ignored, and PlayInProgress together with playButtonType
			// 3 then blocks a second launch.
			Application.Quit();

		}
		else if (playButtonType == 1)
		{
			//StopAll
			StopAllCoroutines();
			// Stopping coroutines does not abort a web request, but phase 6 matches no polling
			// branch in Update, so its result is ignored; the button then turns into Exit.
			process_in_progress = false;
			bigText = "Processing Halted";
			smallText = "";
			showSmallText = 0;
			process_phase = 6;
			playButtonType = 2;
			progress = 0.0f;
		}
		else if (playButtonType == 2)
		{
			Application.Quit();
		}
	}

	/// <summary>
	/// Polled every frame in phase 1 while download_status is 0; nothing happens until the request
	/// is done. A finished request with an error takes the failure path and phase 3, while a
	/// successful one goes to Update_Process, which runs in full within this call.
	/// </summary>
	void SelfUpdateManifest() 
	{
		//Update Core Manifest List
		if (update_in_progress == false) {
			if (update_load != null)
			{
				if (update_load.isDone)
				{
					CancelInvoke ("UpdateLoadCancel");
					if (!String.IsNullOrEmpty (update_load.error))
					{
						Update_Fail_Process();
						if (updateurl != "")
						{
							Debug.Log ("Error Occurred Loading Update List");
							ErrorWindowOpen("Error Downloading Update Manifest");
						}
						
						process_phase = 3;
					}
					else
					{
						Update_Process();
					}
				}
			}
			else if (!String.IsNullOrEmpty (update_load.error))
			{
				CancelInvoke ("UpdateLoadCancel");
				Update_Fail_Process();
				
				if (updateurl != "")
				{
					Debug.Log ("Error Occurred Loading Update List");
					ErrorWindowOpen("Error Downloading Update Manifest");
				}
			}
			else
			{
				CancelInvoke ("UpdateLoadCancel");
				Update_Fail_Process();
				
				if (updateurl != "")
				{
					Debug.Log ("Error With Update List URL");
					ErrorWindowOpen("Error Downloading Update Manifest");
				}
		
				process_phase = 3;
			}
		}
	}

	/// <summary>
	/// Detection runs before the manifest request so originalPath already has its trailing slash
	/// when Update_Process builds paths from it; phase 1 then sends later frames to
	/// SelfUpdateManifest.
	/// </summary>
	private void IdlePhase()
	{
		Debug.Log ("IdlePhase");
		DetectGameClient();
		showSmallText = 1;
		process_phase = 1;
		StartCoroutine (UpdateLoad());
	}

	/// <summary>
	/// Checks marker files in /tmp once per call and cancels its own repeating invoke once a result
	/// is seen. The completion marker is deleted, detection repeated and the phase set to 3; with
	/// 600 or more calls and no start marker, a failed install is reported without quitting. The
	/// counter rises after every call.
	/// </summary>
	private void WineInstallPassed()
	{
		if (wineinstallcount >= 600 && !File.Exists("/tmp/wineinstallbegan"))
		{
			try
			{
				File.Delete("/tmp/wineinstallbegan");
			}
			catch {}
			
			CancelInvoke("WineInstallPassed");
			
			Debug.Log ("Failed Installing Wine Client");
			
			ErrorWindowOpen ("Failed Installing Wine Client");
			
			errorDialogFail = false;
		}
		else if (File.Exists("/tmp/wineinstallcomplete"))
		{
			try
			{
				File.Delete("/tmp/wineinstallcomplete");
			}
			catch {}
			
			CancelInvoke("WineInstallPassed");
			
			DetectGameClient();

			process_in_progress = false;
			patch_download_mode = false;
			progress = 1.0f;
			bigText = "Finished Wine Install";
			cohPath = originalPath;
			smallText = "";
			showSmallText = 0;
			playButtonType = 0;
			download_status = 0;
			
			process_in_progress = false;
			StopAllCoroutines();
			process_phase = 3;
			showSmallText = 1;
		}
	
		wineinstallcount += 1;

	}
	
	/// <summary>
	/// Handler for InstallProcess ending: exit code 0 resets the UI to a finished Wine install in
	/// phase 3, any other code shows an error and leaves errorDialogFail false so closing it does
	/// not quit.
	/// </summary>
	private void WineInstallCompleted(object sender, System.EventArgs e)
	{
		Debug.Log ("WineInstallCompleted");

		if (InstallProcess.ExitCode == 0)
		{
			process_in_progress = false;
			patch_download_mode = false;
			progress = 1.0f;
			bigText = "Finished Wine Install";
			cohPath = originalPath;
			smallText = "";
			showSmallText = 0;
			playButtonType = 0;
			download_status = 0;
			
			process_in_progress = false;
			StopAllCoroutines();
			process_phase = 3;
			showSmallText = 1;
		}
		else
		{
			Debug.Log ("Failed Installing Wine Client");
			
			ErrorWindowOpen ("Failed Installing Wine Client");
			
			errorDialogFail = false;
		}
	}

	/// <summary>
	/// Polled every frame in phase 4. While the request runs it copies downloadProgress into
	/// progress; when done it checks the hash, saves the zip into the game folder, unzips it there
	/// and looks for the expected .app folder. Success returns to phase 0 so detection sees the new
	/// Wine; download, hash or extraction failures show an error set to quit on close and start the
	/// next mirror.
	/// </summary>
	private void WineInstallProcess()
	{
		if (downloading_file != null)
		{
			bigText = "Downloading Wine Install";
			showSmallText = 1;
			if (downloading_file.isDone)
			{
				if (!String.IsNullOrEmpty (downloading_file.error))
				{
					zipFileName = Directory.GetCurrentDirectory() + "/" + downloadName;
					ErrorWindowOpen("Error Downloading " + Path.GetFileName(zipFileName));
					errorDialogFail = true;
					Debug.Log ("File Error: [" + downloading_file.error + "]");
					
					smallText = "Download Error";
	
					download_status = 0;
					StartCoroutine(Mac_Download());
				}
				else
				{
					// The whole payload is held in memory and hashed; both hashes must be
					// non-empty, so a manifest without an md5 never counts as a match.
					string downloadMD5 = Md5Sum(downloading_file.downloadHandler.data);
					Debug.Log("This MD5 " + downloadMD5);
					Debug.Log("Current MD5 " + currentMD5_mac.ToLower());
					if (downloadMD5 != "" && currentMD5_mac.ToLower() != "" && downloadMD5 == currentMD5_mac.ToLower())
					{
						bigText = "Beginning Wine Install";
	
						if (!(Directory.Exists(originalPath)))
						{
							Directory.CreateDirectory(originalPath);
						}
	
						download_status = 0;
	
						extractDir = originalPath;
						zipFileName = extractDir + "/" + downloadName;
						smallText = "Saving " + Path.GetFileName(zipFileName);
						try
						{
							stream = new FileStream(zipFileName, FileMode.Create);
							writer = new BinaryWriter(stream);
							writer.Write(downloading_file.downloadHandler.data);
							writer.Close();
							stream = null;
						}
						catch(UnauthorizedAccessException)
						{
							Debug.Log("Unauthorized Access Exception at " + zipFileName);
							
							ErrorWindowOpen("Unauthorized Access Exception at " + zipFileName);
							
							errorDialogFail = false;
						}
						catch(Exception)
						{
							
							Debug.Log ("Exception writing " + zipFileName);
							ErrorWindowOpen("Exception writing " + zipFileName);
							errorDialogFail = false;
							
						}
						
						success = false;
						
						if (File.Exists (zipFileName))
						{
							Debug.Log ("Succeeded writing " + zipFileName);
							success = true;
						}
						else
						{
							Debug.Log ("Failed writing " + zipFileName);
							ErrorWindowOpen ("Failed writing " + zipFileName);
							
							errorDialogFail = false;
						}
						
						writer = null;
						smallText = "Extracting " + Path.GetFileName(zipFileName);
						
						Process unzip_file_move = new Process ();
						unzip_file_move.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
						unzip_file_move.StartInfo.CreateNoWindow = true;
						unzip_file_move.StartInfo.UseShellExecute = true;
						unzip_file_move.StartInfo.FileName = "unzip";
						unzip_file_move.StartInfo.Arguments = "-o \"" + zipFileName + "\" -d \"" + extractDir + "\"";
						Debug.Log (unzip_file_move.StartInfo.FileName + " " + unzip_file_move.StartInfo.Arguments);
						unzip_file_move.EnableRaisingEvents = true;
						unzip_file_move.Start ();
						// unzip gets at most 300000 ms, five minutes; success is judged by the
						// folder check below, not by the exit code.
						unzip_file_move.WaitForExit (300000);
						// The expected folder is the zip name up to its first dot plus ".app", so
						// "wine.app.zip" becomes "wine.app", then "wine", and "wine.app" is
						// checked for.
						string[] appPath = Path.GetFileNameWithoutExtension (zipFileName).Split ('.');
						if (Directory.Exists(extractDir + "/" + appPath[0] + ".app"))
						{
							Debug.Log ("Succeeded Extracting " + zipFileName + " to " + extractDir + "/" + appPath[0] + ".app");
							success = true;
						}
						else
						{
							Debug.Log ("Failed extracting " + zipFileName + " to " + extractDir + "/" + appPath[0] + ".app");
							ErrorWindowOpen("Failed extracting " + zipFileName);
							errorDialogFail = false;
							success = false;
						}
						
						unzip_file_move = null;

						if (success)
						{
							try
							{
								smallText = "Deleting Zip " + Path.GetFileName(zipFileName);
								File.Delete (zipFileName);
							}
							catch {}
							
							process_in_progress = false;
							patch_download_mode = false;
							progress = 1.0f;
							bigText = "Finished Wine Install";
							cohPath = originalPath;
							smallText = "";
							showSmallText = 0;
							playButtonType = 0;
							download_status = 0;
	
							process_in_progress = false;
							StopAllCoroutines();
							// Phase 0 reruns detection and the manifest check against the freshly
							// unpacked Wine.
							process_phase = 0;
							showSmallText = 1;
						}
						else
						{
							ErrorWindowOpen("Failed Writing " + Path.GetFileName(zipFileName));
							errorDialogFail = true;
							Debug.Log ("Failed Writing " + zipFileName);
							bigText = "Update Error";
							smallText = "Failed Writing";
	
							download_status = 0;
							StartCoroutine(Mac_Download());
						}
					}
					else
					{
						zipFileName = Directory.GetCurrentDirectory() + "/" + downloadName;
						ErrorWindowOpen("MD5 Error Downloading " + Path.GetFileName(zipFileName));
						errorDialogFail = true;
						Debug.Log ("MD5 Error");
						bigText = "Update Error";
						smallText = "MD5 Error";
						
						download_status = 0;
						StartCoroutine(Mac_Download());
					}				
				}
			}
			else
			{
				if (!String.IsNullOrEmpty (downloading_file.error))
				{
					zipFileName = Directory.GetCurrentDirectory() + "/" + downloadName;
					ErrorWindowOpen("Error Downloading " + Path.GetFileName(zipFileName));
					errorDialogFail = true;
					Debug.Log ("File Error: [" + downloading_file.error + "]");
					
					smallText = "Download Error";
	
					download_status = 0;
					StartCoroutine(Mac_Download());
				}
				else
				{
					progress = downloading_file.downloadProgress;
				}
			}
		}
	}
	
	/// <summary>
	/// Polled in phase 7, acting only once the request is done. A transport error retries the same
	/// URL; an empty, "." or ".." file name, or a hash differing from a non-empty manifest hash,
	/// shows an error and stops polling through download_status 0. On success the file is written
	/// to bin/win64 in the game folder and phase 0 reruns detection.
	/// </summary>
	private void HCDownloadComplete()
	{
		if (downloading_file != null)
		{
			if (downloading_file.isDone)
			{
				if (!String.IsNullOrEmpty (downloading_file.error))
				{
					download_status = 0;
					ErrorWindowOpen("Error Downloading " + downloadName);
					errorDialogFail = true;
					Debug.Log ("File Error: [" + downloading_file.error + "]");
					
					smallText = "Download Error";
	
					download_status = 0;
					StartCoroutine(HC_Download());
					return;
				}
				else if (String.IsNullOrEmpty(hclaunchername) || hclaunchername == "." || hclaunchername == ".." || (currentMD5 != "" && Md5Sum(downloading_file.downloadHandler.data) != currentMD5))
				{
					// Path.GetFileName already removed directory parts, so "." and ".." are the
					// remaining names that would not name a file inside bin/win64.
					download_status = 0;
					ErrorWindowOpen("MD5 Error Downloading " + downloadName);
					errorDialogFail = true;
					Debug.Log ("MD5 Error");
					smallText = "MD5 Error";
					return;
				}
				else
				{
					download_status = 0;
					zipFileName = originalPath + "bin/win64/" + hclaunchername;
					Debug.Log("Writing Launcher: " + zipFileName);
					bigText = "Beginning Install";
					smallText = "Saving " + Path.GetFileName(zipFileName);
					
					if (!(Directory.Exists(originalPath + "bin/win64/")))
					{
						Directory.CreateDirectory(originalPath + "bin/win64/");
					}
					
					try
					{
						stream = new FileStream(zipFileName, FileMode.Create);
						writer = new BinaryWriter(stream);
						writer.Write(downloading_file.downloadHandler.data);
						writer.Close();
						stream = null;
					}
					catch(UnauthorizedAccessException)
					{
						Debug.Log("Unauthorized Access Exception at " + zipFileName);
						
						ErrorWindowOpen("Unauthorized Access Exception at " + zipFileName);
						
						errorDialogFail = false;
						return;
					}
					catch(Exception)
					{
						Debug.Log ("Exception writing " + zipFileName);
						ErrorWindowOpen("Exception writing " + zipFileName);
						errorDialogFail = false;
						return;
					}
					writer = null;
				}
				
				process_in_progress = false;
				patch_download_mode = false;
				progress = 1.0f;
				bigText = "Finished HC Launcher Install";
				cohPath = originalPath;
				smallText = "";
				showSmallText = 0;
				playButtonType = 0;
				download_status = 0;
	
				process_in_progress = false;
				StopAllCoroutines();
				process_phase = 0;
				showSmallText = 1;
			}
		}
	}

	/// <summary>
	/// Polled in phase 1 after File_Download starts. Once the hash matches it saves the zip in
	/// ./old, moves the current app there, unzips the new build into the working directory and
	/// opens it, then quits; on macOS the next Start deletes ./old through DeleteDir. Download and
	/// hash failures retry with the next URL, and a null request shows an error and sets phase 6.
	/// </summary>
	private void SelfUpdateComplete()
	{
		if (downloading_file != null)
		{
			currentAppNameNew = "";
			if (downloading_file.isDone)
			{
				if (!String.IsNullOrEmpty (downloading_file.error))
				{
					zipFileName = Directory.GetCurrentDirectory() + "/" + downloadName;
					ErrorWindowOpen("Error Downloading " + Path.GetFileName(zipFileName));
					errorDialogFail = true;
					Debug.Log ("File Error: [" + downloading_file.error + "]");
					
					smallText = "Download Error";
	
					download_status = 0;
					StartCoroutine (File_Download());
				}
				else
				{
					string downloadMD5 = Md5Sum(downloading_file.downloadHandler.data);
					if (downloadMD5 != "" && currentMD5_self.ToLower() != "" && downloadMD5 == currentMD5_self.ToLower())
					{
						bigText = "Beginning Update";
						
						//Create holding directory
						smallText = "Creating Holding Area";
						// ./old receives both the downloaded zip and the current app, keeping them
						// out of the way of the extraction.
						Directory.CreateDirectory(Directory.GetCurrentDirectory() + "/old");
						
						if (Application.platform == RuntimePlatform.OSXPlayer || Application.platform == RuntimePlatform.OSXEditor)
						{
							currentAppName = Directory.GetCurrentDirectory() + "/" + currentAppName_Mac;
							// downloadFilename comes from the manifest name attribute; on macOS
							// ".app" is added to it when the new copy is opened.
							currentAppNameNew = Directory.GetCurrentDirectory() + "/" + downloadFilename;
						}
						else if (Application.platform == RuntimePlatform.LinuxPlayer)
						{
							currentAppName = Directory.GetCurrentDirectory() + "/" + currentAppName_Lin;
							currentAppNameNew = Directory.GetCurrentDirectory() + "/" + downloadFilename;
						}
						
						download_status = 0;

						extractDir = Directory.GetCurrentDirectory();
						zipFileName = Directory.GetCurrentDirectory() + "/old/" + downloadName;
						smallText = "Saving " + Path.GetFileName(zipFileName);
						try
						{
							stream = new FileStream(zipFileName, FileMode.Create);
							writer = new BinaryWriter(stream);
							writer.Write(downloading_file.downloadHandler.data);
							writer.Close();
							stream = null;
						}
						catch(UnauthorizedAccessException)
						{
							Debug.Log("Unauthorized Access Exception at " + zipFileName);
							
							ErrorWindowOpen("Unauthorized Access Exception at " + zipFileName);
							
							errorDialogFail = false;
							process_phase = 6;
							return;
						}
						catch(Exception)
						{
							
							Debug.Log ("Exception writing " + zipFileName);
							ErrorWindowOpen("Exception writing " + zipFileName);
							errorDialogFail = false;
							process_phase = 6;
							return;
						}
						writer = null;

						// Phase 6 stops further polling, and playButtonType is still 1 from
						// File_Download, so Update does not auto-launch the game in the middle of
						// the swap.
						process_phase = 6;
						smallText = "Moving Original App";
						
						// The editor's own app is never moved. A failed move is only logged, and
						// unzip -o then overwrites files in place.
						if (Application.platform != RuntimePlatform.OSXEditor)
						{
							//Move existing app to holding area and extract the new app
							try
							{
								moveTo = Directory.GetCurrentDirectory() + "/old/" + Path.GetFileName(currentAppName);
								bigText = "From " + currentAppName + " to " + moveTo;
								Directory.Move(currentAppName, moveTo);
							}
							catch 
							{
								Debug.Log ("Moving Old Files Failed (not important)");
							}
						}
						
						smallText = "Extracting " + Path.GetFileName(zipFileName);
						success = false;
						
						Process unzip_file_move = new Process ();
						unzip_file_move.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
						unzip_file_move.StartInfo.CreateNoWindow = true;
						unzip_file_move.StartInfo.UseShellExecute = true;
						unzip_file_move.StartInfo.FileName = "unzip";
						unzip_file_move.StartInfo.Arguments = "-o \"" + zipFileName + "\" -d \"" + extractDir + "\"";
						Debug.Log (unzip_file_move.StartInfo.FileName + " " + unzip_file_move.StartInfo.Arguments);
						unzip_file_move.EnableRaisingEvents = true;
						unzip_file_move.Start ();
						unzip_file_move.WaitForExit ();
		
						// Unlike the Wine install, success here is decided by unzip's exit code.
						if (unzip_file_move.ExitCode == 0)
						{
							success = true;
						}
						
						unzip_file_move = null;
						
						bigText = "Cleaning Up";
						
						if (success)
						{
							try
							{
								smallText = "Deleting Zip " + Path.GetFileName(zipFileName);
								File.Delete (zipFileName);
							}
							catch {}
						
							// __MACOSX holds the metadata entries that zips created on macOS often
							// carry; it is removed on macOS only.
							junkpath = Directory.GetCurrentDirectory() + "/__MACOSX";
							if (Application.platform == RuntimePlatform.OSXPlayer || Application.platform == RuntimePlatform.OSXEditor)
							{
								try
								{
									if (Directory.Exists(junkpath))
									{
										Directory.Delete(junkpath, true);
									}
								}
								catch {}
							}
						
							smallText = "Completed Move";
							// The relaunch script is used on Linux through sh -c; macOS uses open
							// -n, which starts a new instance even while this one is still
							// running.
							File.WriteAllText("/tmp/relaunch.sh", "#!/bin/sh\n\"" + currentAppNameNew + "\"\n");
							Process.Start("chmod", "+x /tmp/relaunch.sh").WaitForExit();
						
							Process launch_file = new Process();
							launch_file.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
							launch_file.StartInfo.CreateNoWindow = true;
							launch_file.StartInfo.UseShellExecute = true;
							launch_file.EnableRaisingEvents = true;
							if (Application.platform == RuntimePlatform.OSXPlayer || Application.platform == RuntimePlatform.OSXEditor)
							{
								// Recorded before quitting so the next Start on macOS deletes the
								// holding folder.
								PlayerPrefs.SetString("DeleteDir", Directory.GetCurrentDirectory() + "/old/");
								bigText = "Re-Launching...";
								launch_file.StartInfo.FileName = "open";
								launch_file.StartInfo.Arguments = "-n \"" + currentAppNameNew + ".app\"";
							}
							else if (Application.platform == RuntimePlatform.LinuxPlayer)
							{
								PlayerPrefs.SetString("DeleteDir", Directory.GetCurrentDirectory() + "/old/");
								bigText = "Re-Launching...";
								launch_file.StartInfo.FileName = "/bin/sh";
								launch_file.StartInfo.Arguments = "-c /tmp/relaunch.sh";
							}
							process_phase = 6;
							Debug.Log (launch_file.StartInfo.FileName + " " + launch_file.StartInfo.Arguments);
							launch_file.Start();
						
							smallText = "Quitting";
							Debug.Log ("Restarting...");
						
							Application.Quit();
						}
						else
						{
							ErrorWindowOpen("Error Unzipping " + Path.GetFileName(zipFileName));
							errorDialogFail = true;
							Debug.Log("Unzip Error: " + zipFileName + ":" + currentAppNameNew + " " + success);

							process_phase = 6;
							download_status = 0;
							bigText = "Update Error";
							smallText = "Unzip Error: " + zipFileName + ":" + currentAppNameNew + " " + success;
						}

					}
					else
					{
						zipFileName = Directory.GetCurrentDirectory() + "/" + downloadName;
						ErrorWindowOpen("MD5 Error Downloading " + Path.GetFileName(zipFileName));
						errorDialogFail = true;
						Debug.Log("MD5 Error: [" + downloading_file.error + "]");
						bigText = "Update Error";
						smallText = "MD5 Error";
						download_status = 0;
						StartCoroutine(File_Download());
					}					
				}
			}
			else
			{
				if (!String.IsNullOrEmpty (downloading_file.error))
				{
					zipFileName = Directory.GetCurrentDirectory() + "/" + downloadName;
					ErrorWindowOpen("Error Downloading " + Path.GetFileName(zipFileName));
					errorDialogFail = true;
					Debug.Log("File Error: [" + downloading_file.error + "]");

					smallText = "Download Error";
					download_status = 0;
					StartCoroutine(File_Download());
				}
				else
				{
					progress = downloading_file.downloadProgress;
				}
			}
		}
		else
		{
			// Reached when no download request exists; phase 6 ends polling so the error shows
			// only once.
			download_status = 0;

			Debug.Log ("Error With Update File Download URL");
			ErrorWindowOpen("Error With Update File Download URL");
			process_phase = 6;
		}
	}
	
	/// <summary>
	/// Runs once per frame: refreshes the bars, button sprite and status texts, then dispatches on
	/// process_phase and download_status. Phase 0 is tested apart from the later chain, so
	/// IdlePhase and a first SelfUpdateManifest poll can run in the same frame.
	/// </summary>
	void Update()
	{
		// Snapping near-complete values to 1 shows a full bar and 100% instead of a bar a hair
		// short.
		if (progress > 0.99f)
		{
			progress = 1.0f;
		}

		if (patch_download_mode == true) //If true displayed both bars, else use only first.  Bars are created from UnityUI
		{
			SplitBar.SetActive (true);
			MainBar.SetActive (false);
			ProgressBarDouble1.GetComponent <UnityEngine.UI.Image> ().fillAmount = Mathf.Clamp01(progress);
			ProgressBarDouble2.GetComponent <UnityEngine.UI.Image> ().fillAmount = Mathf.Clamp01(process_progress);
		}
		else
		{
			SplitBar.SetActive (false);
			MainBar.SetActive (true);
			ProgressBarSingle.GetComponent <UnityEngine.UI.Image> ().fillAmount = Mathf.Clamp01(progress);

		}
		
		//PlayButton
		if (playButtonType == 0) //Ready to Play
		{
			currentPlayButton = playButtonTexture;
		}
		else if (playButtonType == 1) //Needs an Update
		{
			currentPlayButton = cancelButtonTexture;
		}
		else if (playButtonType == 2) //Could Not Get the Game Client
		{
			currentPlayButton = exitButtonTexture;
		}
		else if (playButtonType == 3) //Launching
		{
			currentPlayButton = launchButtonTexture;
		}
		
		asset_PlayButton.GetComponent<UnityEngine.UI.Button>().image.sprite = currentPlayButton;
		
		asset_MainStatus.GetComponent<UnityEngine.UI.Text> ().text = bigText;
		
		if (showSmallText == 1)
		{
			if (download_status == 1)
			{
				// Progress 0.456 gives 45.6, which "F0" rounds, so the line reads for example
				// "Downloading File x.zip 46%".
				displaySmallText = smallText + " " + (progress * 100.0f).ToString("F0") + "%";
			}
			else
			{
				displaySmallText = smallText;
			}
			asset_SubStatus.GetComponent<UnityEngine.UI.Text> ().text = displaySmallText;
		}
		else
		{
			asset_SubStatus.GetComponent<UnityEngine.UI.Text> ().text = "";
		}
		
		// mac_version is 0 off macOS, so Linux always gets the plain label; 10.15 and later reads
		// Modern and anything below 10.11 reads Legacy.
		float macVersion = mac_version();
		if (betaFlag)
		{
			if (macVersion >= 10.15f)
			{
				asset_BuildBumber.GetComponent<UnityEngine.UI.Text> ().text = "Modern Beta " + Application.version;
			}
			else if (macVersion > 0.0f && macVersion < 10.11f)
			{
				asset_BuildBumber.GetComponent<UnityEngine.UI.Text> ().text = "Legacy Beta " + Application.version;
			}
			else
			{
				asset_BuildBumber.GetComponent<UnityEngine.UI.Text> ().text = "Beta " + Application.version;
			}
		}
		else
		{
			if (macVersion >= 10.15f)
			{
				asset_BuildBumber.GetComponent<UnityEngine.UI.Text> ().text = "Modern Version " + Application.version;
			}
			else if (macVersion > 0.0f && macVersion < 10.11f)
			{
				asset_BuildBumber.GetComponent<UnityEngine.UI.Text> ().text = "Legacy Version " + Application.version;
			}
			else
			{
				asset_BuildBumber.GetComponent<UnityEngine.UI.Text> ().text = "Version " + Application.version;
			}
		}
		
		//Main Control Function
		
		if (process_phase == 0)
		{
			IdlePhase();
		}
		//Check for the manifest      
	    if (process_phase == 1 && download_status == 0)
		{
			// At most one of these four handlers runs per frame: phase 1 polls the manifest while
			// nothing downloads and the self-update once a download is active, while phases 4 and
			// 7 poll the Wine and launcher downloads.
			SelfUpdateManifest();
		}
		else if (download_status == 1 && process_phase == 4)
		{
			WineInstallProcess();
		}		
		else if (download_status == 1 && process_phase == 1)
		{
			SelfUpdateComplete();
		}
		else if (download_status == 1 && process_phase == 7)
		{
			HCDownloadComplete();
		}
		// Auto-launch: a finished check with a ready button starts the game without a click.
		if (playButtonType == 0 && process_phase == 6 && download_status == 0)
		{
			PlayClicked();
		}
		
		// Moves a value of 1 on to 2, so anything keyed to 1 lasts for a single frame.
		if (GUIcomplete == 1)
		{
			GUIcomplete = 2;
		}
		
	}
    /// <summary>
    /// Handler for DotNetZip's ZipError event: setting Skip makes extraction pass over the failing
    /// entry and go on with the rest.
    /// </summary>
    public static void MyZipError(System.Object sender, Ionic.Zip.ZipErrorEventArgs e)
	{
		Debug.Log("MyZipError");
		e.CurrentEntry.ZipErrorAction = Ionic.Zip.ZipErrorAction.Skip;
	}
}
