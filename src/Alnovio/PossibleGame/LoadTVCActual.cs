/*
 * Runs a sponsor video screen that trades watched videos for lives. checkTVCUpdate fetches an
 * online version number, and compareVersion shows either the download canvas or the video list. A
 * download runs DownloadAndUnzip while ShowProgress polls the same WWW request, then
 * OnDownloadDone stores the version and reloads the MoreLives scene. Button taps go through
 * OnClick to StartVideo and PlayVideo, where a play whose measured length falls inside a time
 * window adds one life and marks that button watched. The watched flags, keyed by button object
 * names, and the TotalNumVideo count live in KMPrefs; when the count reaches sponsorCount, every
 * button is reopened and the count cleared.
 */
using Alnovio.PossibleGame;
using UnityEngine;
using UnityEngine.Analytics;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using SimpleJSON;

namespace Alnovio.PossibleGame
{
    /// <summary>
    /// Each button that carries this component holds its own click kind, and PlayVideo acts on that
    /// button's own gameObject; the static instance is overwritten by every Awake.
    /// </summary>
    public class LoadTVCActual : MonoBehaviour {

        /// <summary>
        /// Chooses which branch of OnClick this component runs.
        /// </summary>
        public TapVideo click;
        FileStream fileStream;
        private delegate void OnFinish();

        int videoMemorySpace = 30;
        /// <summary>
        /// Number of watched videos after which all sponsor buttons are reset, matching the five
        /// names checked in checkAllSponsorVideo.
        /// </summary>
        int sponsorCount = 5;
        /// <summary>
        /// Lives must be below this for a sponsor video to start; the text in warningLivesFull
        /// repeats the same 7.
        /// </summary>
        private int maxLife = 7;

        public WWW www;
        public WWW www1;
        public WWW www2;
        public WWW www3;

        bool videoAvailable = false;

        [HideInInspector]
        public int numVideo;
        int bytesDownloaded;
        int numWatched;
        int progressText;
        float dlcProgress;
        public static LoadTVCActual instance;
        void Awake()
        {
            instance = this;
        }
        /// <summary>
        /// Clearing isDownloading here makes the next ShowProgress run open with its zero-percent
        /// pause.
        /// </summary>
        void Start()
        {
            progressText = 0;
            dlcProgress = 0f;

            TVCGUI.instance.memoryAvailable.text = "Memory Available: " + SystemInfo.systemMemorySize.ToString() + " MB";
            isDownloading = false;

            L.debug("Download Application.persistentDataPath", Application.persistentDataPath);
        }

        /// <summary>
        /// With no network this returns at once. Otherwise it reads the first JSON element of the
        /// response as the online version, stores it, and lets compareVersion pick the screen; a
        /// failed request leaves prefs and screens untouched.
        /// </summary>
        public IEnumerator checkTVCUpdate()
        {
            if (Application.internetReachability == NetworkReachability.NotReachable)
            {
                L.debug("Error : No Internet ");
                yield break;
            }

            WWW www = new WWW(TVCGUI.instance.urlUpdate);
            yield return www;

            if (www.isDone && www.error == null)
            {
                L.debug(www.text);
                var N = JSONNode.Parse(www.text);
                KMPrefs.SetInt("TVC_VersionOnline", N[0].AsInt);

                compareVersion();
            }
        }

        private int getTVCVersion()
        {
            return KMPrefs.GetInt("TVC_VersionOnline");
        }
        /// <summary>
        /// A lower installed version clears the finished flag and shows the download canvas, while
        /// equal versions mark the download finished, show the list and refresh the buttons. A
        /// higher installed version matches neither branch and changes nothing.
        /// </summary>
        private void compareVersion()
        {
            L.debug("Compare current ver" + KMPrefs.GetInt("TVC_Version"));
            L.debug("Compare online ver" + KMPrefs.GetInt("TVC_VersionOnline"));

            int current = KMPrefs.GetInt("TVC_Version");
            if (current < getTVCVersion())
            {
                KMPrefs.SetInt("FinishedDLC_1", 0);
                TVCGUI.instance.videoListCanvas.SetActive(false);
                TVCGUI.instance.downloadTVCCanvas.SetActive(true);
            }
            if (current == getTVCVersion())
            {
                KMPrefs.SetInt("FinishedDLC_1", 1);
                TVCGUI.instance.videoListCanvas.SetActive(true);
                TVCGUI.instance.downloadTVCCanvas.SetActive(false);
                TVCGUI.instance.downloadingProgressScreen.SetActive(false);
                checkAllSponsorVideo();
            }
        }

        /// <summary>
        /// Each sponsor case clears movieStartTime first so StartVideo records a fresh start time.
        /// The last sponsor uses a shorter 13 to 20 second window and passes isPOP, so PlayVideo
        /// plays its title as given instead of under the TVC folder path.
        /// </summary>
        public void OnClick ()
        {
            switch (click)
            {
                case TapVideo.DLC:
                    TVCGUI.instance.debugText.text = "Click Download";
                    StartCoroutine(DownloadAndUnzip(TVCGUI.instance.url, OnDownloadDone ));
                    SendAnalytics("Download TVC");
                    break;
                case TapVideo.SPONSOR_0:
                    // The stored lives string is parsed as an integer; at 7 or more only the
                    // warning popup appears.
                    if (int.Parse(UserPrefs.Lives) < maxLife)
                    {
                        TVCGUI.instance.videoPlane.SetActive(true);
                        KMPrefs.SetString("movieStartTime", string.Empty);
                        StartCoroutine(StartVideo(TVCGUI.instance.videoTitle0, 29, 35, 30f, false));
                        SendAnalytics("Play Del TVC");
                    }
                    else
                    {
                        warningLivesFull();
                    }
                    break;
                case TapVideo.SPONSOR_1:
                    if (int.Parse(UserPrefs.Lives) < maxLife)
                    {
                        TVCGUI.instance.videoPlane.SetActive(true);
                        KMPrefs.SetString("movieStartTime", string.Empty );
                        StartCoroutine(StartVideo(TVCGUI.instance.videoTitle1, 29, 35, 30f, false));
                        SendAnalytics("Play Zonrox TVC");
                    }
                    else
                    {
                        warningLivesFull();
                    }
                    break;
                case TapVideo.SPONSOR_2:
                    if (int.Parse(UserPrefs.Lives) < maxLife)
                    {
                        TVCGUI.instance.videoPlane.SetActive(true);
                        KMPrefs.SetString("movieStartTime", string.Empty);
                        StartCoroutine(StartVideo(TVCGUI.instance.videoTitle2, 29, 35, 30f, false));
                        SendAnalytics("Play Aji TVC");
                    }
                    else
                    {
                        warningLivesFull();
                    }
                    break;
                case TapVideo.SPONSOR_3:
                    if (int.Parse(UserPrefs.Lives) < maxLife)
                    {
                        TVCGUI.instance.videoPlane.SetActive(true);
                        KMPrefs.SetString("movieStartTime", string.Empty);
                        StartCoroutine(StartVideo(TVCGUI.instance.videoTitle3, 29, 35, 30f, false));
                        SendAnalytics("Play Sting TVC");
                    }
                    else
                    {
                        warningLivesFull();
                    }
                    break;
                case TapVideo.SPONSOR_4:
                    if (int.Parse(UserPrefs.Lives) < maxLife)
                    {
                        TVCGUI.instance.videoPlane.SetActive(true);
                        KMPrefs.SetString("movieStartTime", string.Empty);
                        StartCoroutine(StartVideo(TVCGUI.instance.videoTitle4, 13, 20, 15f, true));
                        SendAnalytics("Play POP Mechanics");
                    }
                    else
                    {
                        warningLivesFull();
                    }
                    break;
                case TapVideo.LEVELSELECT:
                    SceneManager.LoadScene("SelectLevel");
                    break;
                case TapVideo.Close:
                    TVCGUI.instance.popUpWarning.SetActive(false);
                    TVCGUI.instance.successWatch.SetActive(false);
                    TVCGUI.instance.downloadingProgressScreen.SetActive(false);
                    break;
                case TapVideo.SuccessOK:
                    TVCGUI.instance.successWatch.SetActive(false);
                    break;
                case TapVideo.CancelDLC:
                    SceneManager.LoadScene("MoreLives");
                    break;
                default:
                    break;
            }


        }

        void warningLivesFull()
        {
            TVCGUI.instance.popUpWarning.SetActive(true);
            TVCGUI.instance.warningTitle.text = "OOPS!";
            TVCGUI.instance.warningContent.text = "You already have 7 lives.";
        }

        void warningDownloadError()
        {
            TVCGUI.instance.popUpWarning.SetActive(true);
            TVCGUI.instance.warningTitle.text = "OOPS!";
            TVCGUI.instance.warningContent.text = "Error downloading video.\n Tap the download button again";
        }

        void warningNoInternet()
        {
            TVCGUI.instance.popUpWarning.SetActive(true);
            TVCGUI.instance.warningTitle.text = "No Internet Connection";
            TVCGUI.instance.warningContent.text = "Please turn on you WIFI\n or data connection";
        }

        /// <summary>
        /// Sends a custom Unity Analytics event named by the argument, with the device id and
        /// operating system as parameters.
        /// </summary>
        void SendAnalytics(string moreLivesEvent)
        {
            Dictionary<string, object> parameters = new Dictionary<string, object>();
            parameters.Add("User Device ID", UserPrefs.DeviceUuid);
            parameters.Add("User Device", SystemInfo.operatingSystem);
            Analytics.CustomEvent(moreLivesEvent, parameters);
        }

        /// <summary>
        /// Callback after a successful unzip: refreshes the buttons, marks the download finished
        /// and records the installed version before reloading the MoreLives scene.
        /// </summary>
        private void OnDownloadDone()
        {
            checkAllSponsorVideo();
            KMPrefs.SetInt("FinishedDLC_1", 1);
            int version;

            // When the stored online version reads 0, version 2 is recorded instead. Otherwise the
            // installed version becomes the online one, so the next compareVersion takes its equal
            // branch.
            if (KMPrefs.GetInt("TVC_VersionOnline") == 0)
            {
                version = 2;
            }
            else
            {
                version = KMPrefs.GetInt("TVC_VersionOnline");
            }
            KMPrefs.SetInt("TVC_Version", version);
            SceneManager.LoadScene("MoreLives");
        }
        /// <summary>
        /// Set by ShowProgress after its opening pause and cleared only in Start.
        /// </summary>
        bool isDownloading;
        /// <summary>
        /// Runs beside DownloadAndUnzip on the same request and polls it until it is done. The
        /// first pass shows 0 percent and waits about 2.5 seconds; later passes write the text from
        /// the current progress and the slider from the value saved on the previous pass, so the
        /// slider trails by one pass.
        /// </summary>
        private IEnumerator ShowProgress(WWW www)
        {

            while (!www.isDone)
            {
                if (!isDownloading)
                {
                    TVCGUI.instance.downloadedVideo.value = 0f;
                    TVCGUI.instance.downloadedBytes.text = "Downloaded 0 %";
                    yield return new WaitForSeconds(1.5f);
                    if (TVCGUI.instance.downloadedVideo.value == 50f)
                    {
                        TVCGUI.instance.downloadedVideo.value = 0f;
                        TVCGUI.instance.downloadedBytes.text = "Downloaded 0 %";
                    }
                    yield return new WaitForSeconds(1f);
                    isDownloading = true;
                }
                else
                {
                    TVCGUI.instance.debugText.text = "Debug at ShowProgress: " + www.progress;
                    L.debug(string.Format("Downloaded {0:P1}", www.progress));
                    TVCGUI.instance.downloadedBytes.text = string.Format("Downloaded {0:P0}", www.progress);
                    TVCGUI.instance.downloadedVideo.value = dlcProgress;
                    TVCGUI.instance.downloadingProgressScreen.SetActive(true);

                    // Example: a progress of 0.42 gives 42 here, which the slider shows on the
                    // next pass, while the text above already shows 42 percent.
                    dlcProgress = www.progress * 100f;
                    // The tiny wait still yields, so the loop advances at most once per frame.
                    yield return new WaitForSeconds(0.000001f);
                }
            }
            L.debug("Done");
        }

        /// <summary>
        /// Checks the network, shows the progress screen, starts ShowProgress on the same request
        /// and waits for it. An error shows the retry popup and ends without calling onFinish; on
        /// success the bytes go to ZipFile.UnZip at persistentDataPath/TVC/TVC.zip, the download
        /// screens are hidden and onFinish runs.
        /// </summary>
        private IEnumerator DownloadAndUnzip(string url, OnFinish onFinish, bool remove = false)
        {
            if (Application.internetReachability == NetworkReachability.NotReachable)
            {
                TVCGUI.instance.errorText.text = "Error : No Internet ";
                warningNoInternet();
                yield break;
            }
            checkAllSponsorVideo();
            TVCGUI.instance.downloadingProgressScreen.SetActive(true);
            WWW www = new WWW(url);
            StartCoroutine(ShowProgress(www));
            yield return www;
            if (www.error != null)
            {
                warningDownloadError();
                TVCGUI.instance.errorText.text = "Error : " + www.error;
                yield break;
            }
            if (www.isDone)
            {
                checkAllSponsorVideo();
                TVCGUI.instance.debugText.text = "DONE";
                var bytes = www.bytes;
                string fileName = UriHelper.GetFileName(url);
                L.debug("Downloading of " + fileName + " is completed.");
                // PlayVideo builds its movie paths from this same string, so the two must change
                // together.
                string pathToSave = Application.persistentDataPath + "/TVC/TVC.zip";
                L.debug("Downloaded file path: " + pathToSave);
                TVCGUI.instance.downloadingProgressScreen.SetActive(true);
                ZipFile.UnZip(pathToSave, bytes);
                if (onFinish != null)
                {
                    TVCGUI.instance.downloadingProgressScreen.SetActive(false);
                    TVCGUI.instance.downloadTVCCanvas.SetActive(false);
                    TVCGUI.instance.debugText.text = "Finished";
                    onFinish();
                    L.debug("Downloaded", "Finished ");
                }
            }
        }


        /// <summary>
        /// Stores the start time only when movieStartTime is empty, then waits for PlayVideo;
        /// OnClick empties it first, so each tap starts a new measurement.
        /// </summary>
        IEnumerator StartVideo(string vidTitle, int minSec, int maxSec, float endFrame, bool isPOP)
        {
            System.DateTime startTime = DateTime.Now;

            if (KMPrefs.GetString("movieStartTime").Equals(string.Empty))
            {
                // Saved as text in the current culture's format, which PlayVideo parses back with
                // Convert.ToDateTime.
                KMPrefs.SetString("movieStartTime", startTime.ToString());
            }

            yield return StartCoroutine(PlayVideo(vidTitle, minSec, maxSec, endFrame, isPOP));

        }

        /// <summary>
        /// Plays the movie full screen with hidden controls. After the next end of frame it
        /// measures the seconds since the stored start time and saves that span in the timespan
        /// pref.
        /// </summary>
        IEnumerator PlayVideo(string videoTitle, int minTime, int maxTime, float endF, bool isPOP)
        {
            if (isPOP == false)
            {
                Handheld.PlayFullScreenMovie("file:///" + Application.persistentDataPath + "/TVC/TVC.zip" + "/TVC/" + videoTitle, Color.black, FullScreenMovieControlMode.Hidden, FullScreenMovieScalingMode.AspectFill);
                L.debug("Watched: file:///" + Application.persistentDataPath + "/TVC/TVC.zip" + "/TVC/" + videoTitle);
            }
            else
            {

                Handheld.PlayFullScreenMovie(videoTitle, Color.black, FullScreenMovieControlMode.Hidden, FullScreenMovieScalingMode.AspectFill);
            }

            yield return new WaitForEndOfFrame();

            System.DateTime endTime = System.DateTime.Now;
            System.DateTime startTime = System.Convert.ToDateTime(KMPrefs.GetString("movieStartTime"));
            System.TimeSpan span = endTime.Subtract(startTime);
            KMPrefs.SetString("timespan", span.TotalSeconds.ToString());
            L.debug("TIme Pref1: " + span.TotalSeconds);

            // Only a play between minTime and maxTime counts. Example: with 29 to 35, 31.4 s grants
            // a life, while 40 s or a video that returns at once grants nothing.
            if (span.TotalSeconds >= minTime && span.TotalSeconds <= maxTime)
            {
                KMPrefs.SetString("movieStartTime", string.Empty);
                // Grants one life, so 3 stored lives become 4, and writes the new count to every
                // life label.
                int currentLife = int.Parse(UserPrefs.Lives);
                int life = currentLife + 1;
                KMPrefs.SetString("lives", life.ToString());
                TVCGUI.instance.successWatch.SetActive(true);
                TVCGUI.instance.successLife.text = "x " + KMPrefs.GetString("lives");
                TVCGUI.instance.downloadLife.text = "x " + KMPrefs.GetString("lives");
                TVCGUI.instance.videoListCanvas.SetActive(true);
                TVCGUI.instance.playLife.text = "x " + KMPrefs.GetString("lives");
                // The button's object name doubles as its watched flag key, the same key
                // checkButtonStatus reads when it finds that button by name.
                gameObject.GetComponent<Button>().interactable = false;
                KMPrefs.SetInt(gameObject.name, 1);
                // Adds this button's flag, now 1, to the stored total.
                countTVCWatched(gameObject.name);
                checkAllSponsorVideo();
            }

            L.debug("TIme Pref2: " + span.TotalSeconds);

        }
        /// <summary>
        /// Refreshes the five sponsor buttons by name. If the stored count already equals
        /// sponsorCount, it reopens all of them and clears the count.
        /// </summary>
        public void checkAllSponsorVideo()
        {
            checkButtonStatus("del");
            checkButtonStatus("zonrox");
            checkButtonStatus("aji");
            checkButtonStatus("sting");
            checkButtonStatus("mechanics");

            if (KMPrefs.GetInt("TotalNumVideo") == sponsorCount)
            {
                enableAllVideo();
            }
        }

        /// <summary>
        /// Acts only while the video list canvas is active: a flag of 1 locks the button, and any
        /// other value unlocks it.
        /// </summary>
        void checkButtonStatus(string sponsorName)
        {
            GameObject button = GameObject.Find(sponsorName);
            if (TVCGUI.instance.videoListCanvas.activeSelf == true)
            {
                if (KMPrefs.GetInt(sponsorName) == 1)
                {
                    button.GetComponent<Button>().interactable = false;
                    L.debug("Sponsor name: " + sponsorName + " is not interactable.");
                }
                else
                {
                    button.GetComponent<Button>().interactable = true;
                    L.debug("Sponsor name: " + sponsorName + " is interactable.");
                }
            }
        }


        /// <summary>
        /// Adds the sponsor's flag to the stored total. Example: with 4 watched and this flag at 1,
        /// the total becomes 5, equal to sponsorCount, so enableAllVideo runs and the total returns
        /// to 0.
        /// </summary>
        public void countTVCWatched(string sponsorName)
        {
            numWatched = KMPrefs.GetInt("TotalNumVideo");
            numWatched += KMPrefs.GetInt(sponsorName);
            KMPrefs.SetInt("TotalNumVideo", numWatched);

            L.debug("Video Watched : " + KMPrefs.GetInt("TotalNumVideo"));
            if (KMPrefs.GetInt("TotalNumVideo") == sponsorCount)
            {
                enableAllVideo();
            }
        }

        /// <summary>
        /// Reopens every active object tagged SponsorVideo, clears each one's flag under its object
        /// name and sets the total to 0, which starts a new round.
        /// </summary>
        public void enableAllVideo()
        {
            GameObject[] videos = GameObject.FindGameObjectsWithTag("SponsorVideo");

            foreach (GameObject video in videos)
            {
                video.GetComponent<Button>().interactable = true;
                KMPrefs.SetInt(video.name, 0);
            }
            
            KMPrefs.SetInt("TotalNumVideo", 0);
        }
    }
}
