/*
 * Keeps the more-lives screen's references, the pack's version and archive addresses, and the five
 * video file names, behind a static instance set in Awake. Start runs LoadTVCActual's update check
 * as a coroutine owned by this component. Unity stops that check if this component is destroyed or
 * its object is deactivated.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Alnovio.PossibleGame
{
	/// <summary>
	/// The more-lives screen's canvases, texts and video pack addresses; on Start it checks the
	/// pack's version through LoadTVCActual.
	/// </summary>
	public class TVCGUI : MonoBehaviour
	{
		public static TVCGUI instance;

		public string urlUpdate = "https://kmcontents.example/TVC/version.json";
		public string url = "https://kmcontents.example/TVC/TVC.zip";
		public string videoTitle0 = "del.mp4";
		public string videoTitle1 = "zonrox.mp4";
		public string videoTitle2 = "aji.mp4";
		public string videoTitle3 = "sting.mp4";
		public string videoTitle4 = "pop_plug.mp4";

		public GameObject videoListCanvas;
		public GameObject downloadTVCCanvas;
		public GameObject downloadingProgressScreen;
		public GameObject videoPlane;
		public GameObject popUpWarning;
		public GameObject successWatch;
		public Slider downloadedVideo;
		public Text downloadedBytes;
		public Text memoryAvailable;
		public Text debugText;
		public Text errorText;
		public Text warningTitle;
		public Text warningContent;
		public Text successLife;
		public Text downloadLife;
		public Text playLife;

		void Awake()
		{
			instance = this;
		}

		void Start()
		{
			StartCoroutine(LoadTVCActual.instance.checkTVCUpdate());
		}
	}
}
