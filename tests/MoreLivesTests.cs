/*
 * Builds the MoreLives screen by hand: a TVCGUI with its canvases and labels, a download button,
 * and one LoadTVCActual button per sponsor. The tests click those buttons against the video pack
 * the server serves. Each test instance gets its own persistentDataPath under the temp folder,
 * deleted on Dispose, so an unzipped pack never carries over. ListScene stores the online pack
 * version as the installed one before the screen starts, which takes the screen straight to the
 * sponsor list. Watches are counted in KMPrefs, per sponsor and in TotalNumVideo, and the lock and
 * unlock checks read those counts.
 */
using System.IO;
using System.Linq;
using Alnovio.PossibleGame;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// The more-lives screen (TVCGUI, LoadTVCActual.OnClick by click) against the pack the server serves.
public class MoreLivesTests : SceneTest
{
	static readonly string[] SPONSORS = { "del", "zonrox", "aji", "sting", "mechanics" };
	TVCGUI gui;

	public MoreLivesTests()
	{
		Application.persistentDataPath = Path.Combine(Path.GetTempPath(), "morelives-" + Path.GetRandomFileName());
	}

	public override void Dispose()
	{
		// Deleting recursively removes the downloaded and unzipped pack together with the folder.
		Directory.Delete(Application.persistentDataPath, true);
		base.Dispose();
	}

	/// <summary>The MoreLives scene: the screen's canvases and texts, the download button and the five sponsor buttons.</summary>
	void Scene()
	{
		GameObject root = Inactive("MoreLives");
		gui = root.AddComponent<TVCGUI>();
		gui.videoListCanvas = Child(root, "VideoList");
		gui.downloadTVCCanvas = Child(root, "DownloadTVC");
		gui.downloadingProgressScreen = Child(root, "Downloading");
		gui.videoPlane = Child(root, "VideoPlane");
		gui.popUpWarning = Child(root, "Warning");
		gui.successWatch = Child(root, "Success");
		// The overlays start hidden so the tests can tell when the screen shows them.
		foreach (GameObject hidden in new[] { gui.downloadingProgressScreen, gui.videoPlane, gui.popUpWarning, gui.successWatch })
			hidden.SetActive(false);
		gui.downloadedVideo = Child(root, "Progress").AddComponent<Slider>();
		gui.downloadedVideo.maxValue = 100f;
		gui.downloadedBytes = Label(root); gui.memoryAvailable = Label(root); gui.debugText = Label(root);
		gui.errorText = Label(root); gui.warningTitle = Label(root); gui.warningContent = Label(root);
		gui.successLife = Label(root); gui.downloadLife = Label(root); gui.playLife = Label(root);
		Tap(gui.downloadTVCCanvas, "Download", TapVideo.DLC);
		// The i-th sponsor name gets the TapVideo value SPONSOR_0 plus i, and the tag marks the
		// button as a sponsor video.
		for (int i = 0; i < SPONSORS.Length; i++)
			Tap(gui.videoListCanvas, SPONSORS[i], TapVideo.SPONSOR_0 + i).tag = "SponsorVideo";
		root.SetActive(true);
	}

	static GameObject Child(GameObject parent, string name)
	{
		var go = new GameObject(name);
		go.transform.SetParent(parent.transform);
		return go;
	}

	static Text Label(GameObject parent) { return Child(parent, "Text").AddComponent<Text>(); }

	static GameObject Tap(GameObject parent, string name, TapVideo click)
	{
		GameObject go = Child(parent, name);
		go.AddComponent<Button>();
		go.AddComponent<LoadTVCActual>().click = click;
		return go;
	}

	static void Click(string name) { GameObject.Find(name).GetComponent<LoadTVCActual>().OnClick(); }

	static bool Interactable(string name) { return GameObject.Find(name).GetComponent<Button>().interactable; }

	/// <summary>An installed pack at the online version: the list, ready for a tap.</summary>
	void ListScene(string lives)
	{
		KMPrefs.SetInt("TVC_Version", Server.VideoPackVersion);
		KMPrefs.SetString("lives", lives);
		Scene();
		Run(() => gui.videoListCanvas.activeSelf && !gui.downloadTVCCanvas.activeSelf);
	}

	[Fact]
	public void StartChecksThePackVersionAndShowsDownloadOrList()
	{
		Scene();
		// With no version stored, the screen fetches the online version into TVC_VersionOnline and
		// offers the download.
		Run(() => !gui.videoListCanvas.activeSelf);
		Assert.True(gui.downloadTVCCanvas.activeSelf);
		Assert.Equal(Server.VideoPackVersion, KMPrefs.GetInt("TVC_VersionOnline"));

		KMPrefs.SetInt("TVC_Version", Server.VideoPackVersion);
		// The scene is reloaded before the second screen is built, now with the installed version
		// equal to the online one.
		UnityEngine.SceneManagement.SceneManager.LoadScene("MoreLives");
		EngineHost.RunFrames(1);
		Scene();
		Run(() => gui.videoListCanvas.activeSelf && !gui.downloadTVCCanvas.activeSelf);
		Assert.Equal(1, KMPrefs.GetInt("FinishedDLC_1"));
	}

	[Fact]
	public void DownloadUnzipsThePackAndRecordsItsVersion()
	{
		Scene();
		Run(() => gui.downloadTVCCanvas.activeSelf && !gui.videoListCanvas.activeSelf);
		string pack = gui.url;
		// A URL naming a pack the server lacks makes the download fail: the warning shows, no
		// version is stored and no scene loads.
		gui.url = pack.Replace("TVC.zip", "gone.zip");
		Click("Download");
		Run(() => gui.popUpWarning.activeSelf);
		EngineHost.RunFrames(2);
		Assert.Equal(0, KMPrefs.GetInt("TVC_Version"));
		Assert.Null(EngineHost.LoadedScene);

		gui.url = pack;
		Click("Download");
		// A good download ends by reloading MoreLives, with every title in the pack present under
		// TVC/TVC.zip/TVC.
		Run(() => EngineHost.LoadedScene == "MoreLives");

		string videos = Application.persistentDataPath + "/TVC/TVC.zip/TVC/";
		Assert.All(new[] { gui.videoTitle0, gui.videoTitle1, gui.videoTitle2, gui.videoTitle3 }, title => Assert.True(File.Exists(videos + title)));
		Assert.Equal(Server.VideoPackVersion, KMPrefs.GetInt("TVC_Version"));
		Assert.Equal(1, KMPrefs.GetInt("FinishedDLC_1"));
	}

	[Fact]
	public void WatchingASponsorAddsALifeAndLocksIt()
	{
		ListScene("5");
		// A video that returns at once (missing or not played) grants nothing.
		Click("del");
		EngineHost.RunFrames(2);
		Assert.Equal("5", UserPrefs.Lives);
		Assert.True(Interactable("del"));

		// A 30-second play counts as a finished watch: lives go from 5 to 6 and the second
		// sponsor's button is locked.
		EngineHost.MovieSeconds = 30f; // the device holds the game while the video plays
		Click("zonrox");
		Run(() => gui.successWatch.activeSelf);

		Assert.Equal("file:///" + Application.persistentDataPath + "/TVC/TVC.zip/TVC/zonrox.mp4", EngineHost.PlayedMovies.Last());
		Assert.Equal("6", UserPrefs.Lives);
		Assert.Equal("x 6", gui.playLife.text);
		Assert.False(Interactable("zonrox"));
		Assert.True(Interactable("del"));
		Assert.Equal(1, KMPrefs.GetInt("TotalNumVideo"));

		UnityEngine.SceneManagement.SceneManager.LoadScene("MoreLives");
		EngineHost.RunFrames(1);
		// After a reload the watched sponsor is still locked, so the lock is kept in prefs and not
		// only on the button.
		ListScene("6");
		Assert.False(Interactable("zonrox"));
	}

	[Fact]
	public void FullLivesNoConnectionAndTheFifthVideoUnlockingAll()
	{
		ListScene("7");
		Click("del");
		Assert.True(gui.popUpWarning.activeSelf);
		// Seven lives counts as full, so the click warns instead of playing.
		Assert.Equal("You already have 7 lives.", gui.warningContent.text);
		Assert.Empty(EngineHost.PlayedMovies);

		Application.internetReachability = NetworkReachability.NotReachable;
		gui.downloadTVCCanvas.SetActive(true);
		Click("Download");
		Assert.Equal("No Internet Connection", gui.warningTitle.text);
		Assert.False(gui.downloadingProgressScreen.activeSelf);

		Application.internetReachability = NetworkReachability.ReachableViaLocalAreaNetwork;
		KMPrefs.SetString("lives", "6");
		// The first four sponsors are marked watched in both prefs and buttons, with TotalNumVideo
		// at 4, so the fifth watch completes the round.
		foreach (string sponsor in SPONSORS.Take(4))
		{
			KMPrefs.SetInt(sponsor, 1);
			GameObject.Find(sponsor).GetComponent<Button>().interactable = false;
		}
		KMPrefs.SetInt("TotalNumVideo", 4);
		EngineHost.MovieSeconds = 15f;
		Click("mechanics");
		Run(() => gui.successWatch.activeSelf);

		Assert.Equal(gui.videoTitle4, EngineHost.PlayedMovies.Single());
		Assert.Equal("7", UserPrefs.Lives);
		// Completing the round unlocks every button and resets each sponsor's count and the total
		// to 0.
		Assert.All(SPONSORS, sponsor => Assert.True(Interactable(sponsor)));
		Assert.All(SPONSORS, sponsor => Assert.Equal(0, KMPrefs.GetInt(sponsor)));
		Assert.Equal(0, KMPrefs.GetInt("TotalNumVideo"));
	}
}
