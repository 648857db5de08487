/*
 * Keeps the scene's references to the level screens, popups and power-up controls behind a static
 * Instance set in Awake. Showing or hiding congrats or game over writes that screen's KMPrefs flag
 * and clears the other one. After either call, at most one of "fromCongrats" and "fromGG" is true.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Alnovio.PossibleGame
{
	/// <summary>
	/// The level's screens and popups. The congrats and game-over screens record which of them was
	/// shown last ("fromCongrats", "fromGG"), which InGameSelection reads to reopen it.
	/// </summary>
	public class GUIManager : MonoBehaviour
	{
		public static GUIManager Instance;

		public GameObject CongratsScreen;
		public GameObject GameOverScreen;
		public GameObject TriviaScreen;
		public GameObject SuccessSubmitScreen;
		public GameObject reviveScreen;
		public GameObject reminderPopUp;
		public GameObject errorPopUp;
		public GameObject loadingRadial;
		public GameObject GuestPanelCongrats;
		public GameObject registerBtn;
		public GameObject levelProceedBtn;
		public Button submitAtCongrats;
		public Button pu_Flying;
		public Button pu_Multiplier;
		public Text pu_Flying_Count;
		public Text pu_Multiplier_Count;
		public Text pu_Revive_Count;
		public Text reviveCountDown;
		public Text reminderMsg;
		public Text errorTitle;
		public Text errorMessage;
		public Text expiredMessage;
		public Text submittedEntries;

		void Awake()
		{
			// The last GUIManager to wake becomes Instance, so a second one in a scene replaces
			// the first.
			Instance = this;
		}

		public void ShowTrivia(bool show)
		{
			TriviaScreen.SetActive(show);
		}

		public void SetCongratsScreen(bool show)
		{
			CongratsScreen.SetActive(show);
			// Hiding the screen also clears its flag, since show is written as it is.
			KMPrefs.SetBool("fromCongrats", show);
			KMPrefs.SetBool("fromGG", false);
		}

		public void SetGameOverScreen(bool show)
		{
			GameOverScreen.SetActive(show);
			KMPrefs.SetBool("fromGG", show);
			KMPrefs.SetBool("fromCongrats", false);
		}

		public void DisablePowerUpFly()
		{
			pu_Flying.interactable = false;
		}

		public void DisablePowerUpDouble()
		{
			pu_Multiplier.interactable = false;
		}
	}
}
