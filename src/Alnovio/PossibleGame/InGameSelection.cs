/*
 * Handles taps on in-game buttons. Each instance is given a TapType, and OnClick branches on it to
 * load scenes, spend points or power-ups, show or hide GUIManager panels, or start an entry
 * submission. A submission first goes through comparePromoWithSubmitDate, which may show a
 * reminder popup instead. Otherwise, or when the reminder's own button is tapped, getTokenSubmit
 * fetches a token and endpoint, and submitDetails posts an encrypted JSON snapshot built by
 * getPlayerData. A successful reply is decrypted, stored in UserPrefs, and the local unsubmitted
 * entries are cleared.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.SceneManagement;
using Alnovio.PossibleGame;
using System.Text;
using System;

namespace Alnovio.PossibleGame {
	public class InGameSelection : MonoBehaviour {

		/// <summary>
		/// Set per button instance; it picks the branch OnClick runs.
		/// </summary>
		public TapType tap;
		ApiCalls apiCalls;
		/// <summary>
		/// Latest server reply. The oAuth callback and the submit callback both write here, so once
		/// submitDetails has run it holds the submit reply, not the token reply.
		/// </summary>
		string responseToken;
		string mToken;
		string mEndpoint;
		public enum TapType{
			MoreLives, PowerUp, Submit, NextLevel, LevelMap, GuestLogin, GuestRegister,
			Retry, Close, SubmitAtReminder, PU_Fly, PU_Double, PU_Revive,AfterFun

		}

		// Shared: the Close button reads what the Submit button's date check found.
		private static bool lastWeekDateParsed, promoEndDateParsed;

		/// <summary>
		/// Used as UTF-8 key bytes in encryptData and decryptData, and as the first part of the
		/// signature string.
		/// </summary>
		private string ENCRYPTION_KEY = "YOUR_32_CHARACTER_ENCRYPTION_KEY";
		/// <summary>
		/// Sponsor codes double as KMPrefs keys. The loops below run from min inclusive to max
		/// exclusive, which is codes 701 to 704.
		/// </summary>
		private int minSponsorCode =  701;
		private int maxSponsorCode = 705;

		/// <summary>
		/// Creates the API client before any click can start a submission coroutine.
		/// </summary>
		void Awake(){
			apiCalls = new ApiCalls ();
			responseToken = string.Empty;
		}

		public void OnClick()
		{

			switch (tap) {
			case TapType.MoreLives:
				SceneManager.LoadScene("MoreLives");
				break;
			case TapType.PowerUp:
				// Points is cast to int before the comparison. With 50 points and a cost of 40, 40
				// is deducted and 10 remain; with 30 points nothing changes.
				int points = (int)GameManager.Instance.Points;
				if (points >= GameManager.Instance.powerUpCost) {
					L.debug("Pressed PowerUp" + points);
						GameManager.Instance.AddPoints(-GameManager.Instance.powerUpCost);
					L.debug("Pressed PowerUp" + points);
				}
				break;
			case TapType.Submit:
				// Active users go through the promo date check. Guests get the GuestSubmit flag
				// and are sent to GameScene.
				if (UserPrefs.isUserActive ()) {
					L.debug("Pressed Submit button");
					comparePromoWithSubmitDate ();
				} else {
					KMPrefs.SetInt ("GuestSubmit", 1);
					SceneManager.LoadScene ( "GameScene");
				}
				break;
			case TapType.NextLevel:
				// The level is stored as a string, and int.Parse throws if it is missing or not
				// numeric. For example "3" becomes 4, written back both as the string and as the
				// int "json" key that getPlayerData reports as highest_level.
				string level = PlayerPrefs.GetString("LoadLevelJson");
				int levelNumber = int.Parse(level) + 1;
				PlayerPrefs.SetString("LoadLevelJson", levelNumber.ToString());
				PlayerPrefs.SetInt("json", levelNumber);
				PlayerPrefs.Save();

				SceneManager.LoadScene ("Level 1");
				break;
			case TapType.LevelMap:
				SceneManager.LoadScene("SelectLevel");
				break;
			case TapType.GuestLogin:
				KMPrefs.SetInt ("GuestSubmit", 1);
				SceneManager.LoadScene ( "GameScene");
				break;
			case TapType.GuestRegister:
				KMPrefs.SetInt ("GuestRegister", 1);
				SceneManager.LoadScene ( "GameScene");
				break;
			case TapType.Retry:
				// Lives are stored as a string. A count of zero or below routes to the more-lives
				// scene.
				int lives = int.Parse(KMPrefs.GetString("lives"));
				if(lives <= 0)
				{ 
					SceneManager.LoadScene ( GameManager.Instance.MORELIVES_SCENE);
				}else{
					SceneManager.LoadScene ( GameManager.Instance.GAME_SCENE);
				}

				break;
			case TapType.Close:
				// Restores the screen the popup covered. fromGG is cleared here, but fromCongrats
				// stays set.
				if(KMPrefs.GetBool("fromCongrats")){
					GUIManager.Instance.CongratsScreen.SetActive (true);
				}
				if (KMPrefs.GetBool ("fromGG")) {
					GUIManager.Instance.GameOverScreen.SetActive (true);
					KMPrefs.SetBool ("fromGG", false);
				}
				// These static flags come from the last Submit date check. If neither date parsed,
				// the reminder popup is left as it is.
				if (lastWeekDateParsed || promoEndDateParsed) {	
					GUIManager.Instance.reminderPopUp.SetActive (false);
				}
				GUIManager.Instance.errorPopUp.SetActive (false);
				break;
			case TapType.SubmitAtReminder:
				// The reminder's submit button skips the date check and submits directly.
				StartCoroutine(getTokenSubmit());
				break;
			case TapType.PU_Fly:
				// A charge is consumed only if one is left, but the button is disabled either way.
				if(PowerUp.ItemTwoCount >= 1)
				{
					PowerUp.FlyingPUActivated = 1;
					PowerUp.ItemTwoCount--;
					GUIManager.Instance.pu_Flying_Count.text = PowerUp.ItemTwoCount.ToString();
				}
					GUIManager.Instance.DisablePowerUpFly();
				break;
			case TapType.PU_Double:
				if(PowerUp.ItemOneCount >= 1)
				{
					PowerUp.Item1_Activated = 1;
					PowerUp.ItemOneCount--;
					GUIManager.Instance.pu_Multiplier_Count.text = PowerUp.ItemOneCount.ToString();
				}
				GUIManager.Instance.DisablePowerUpDouble();
				break;
			// Unpauses, consumes one revive, marks it active, and records hasRevived in KMPrefs.
			case TapType.PU_Revive:
				GameManager.Instance.UnPauseTobz ();
				PowerUp.ItemThreeCount--;
				GUIManager.Instance.pu_Revive_Count.text = PowerUp.ItemThreeCount.ToString();
				PowerUp.RevivePUActivated = 1;
				GUIManager.Instance.reviveScreen.SetActive (false);
				KMPrefs.SetInt ("hasRevived", 1);
				break;
			case TapType.AfterFun:
				// Shows whichever result screen was pending, clears its flag, then saves both
				// flags.
				if (PlayerPrefs.GetInt ("JustWon") == 1) {
					GUIManager.Instance.SetCongratsScreen (true);
					PlayerPrefs.SetInt ("JustWon", 0);
				}
				if(PlayerPrefs.GetInt ("JustLose") == 1) {
					GUIManager.Instance.SetGameOverScreen (true);
					PlayerPrefs.SetInt ("JustLose", 0);
				}

				PlayerPrefs.Save ();
				break;
			default:
				break;
			}
		}

		/// <summary>
		/// Shows 5, 4, 3, 2, 1 at one-second intervals. The loop always exits with countDown at 0,
		/// so the revive screen is then hidden.
		/// </summary>
		IEnumerator ReviveCountdown(){
			int countDown = 5;
			while (countDown > 0) {
				GUIManager.Instance.reviveCountDown.text = countDown.ToString ();
				countDown--;
				yield return new WaitForSeconds (1);
			}
			if (countDown == 0) {
				GUIManager.Instance.reviveScreen.SetActive (false);
			}
		}

		/// <summary>
		/// Fetches a token, then submits. The oAuth reply is parsed for its "token" and "endpoint"
		/// fields, and these are passed to submitDetails. A null reply is treated like being
		/// offline.
		/// </summary>
		IEnumerator getTokenSubmit(){
			if (Application.internetReachability == NetworkReachability.NotReachable) {
				internetConnectionWarning ();
			} else {

				GUIManager.Instance.loadingRadial.SetActive (true);
				yield return 	StartCoroutine(apiCalls.oAuth(
					(value)=>responseToken = value
				));
				if (responseToken != null) {
					L.debug ("Token Reg", Utils.parseJson(responseToken, "token")+ " " + Utils.parseJson(responseToken, "endpoint"));
					mToken = Utils.parseJson (responseToken, "token");
					mEndpoint = Utils.parseJson (responseToken, "endpoint");
					yield return StartCoroutine(submitDetails(mToken, mEndpoint, (value)=> responseToken = value));
					L.debug ("SUBMIT Response ; " + responseToken);
				} else {
					L.debug ("No Internet Connection");
					internetConnectionWarning ();
				}
			}
		}

		/// <summary>
		/// CompareTo is positive once now is past the parsed date. An unparsable date is replaced
		/// by DateTime.MaxValue, so its comparison stays negative and its reminder never fires. If
		/// the last-week date has passed but the end date has not, the last-week reminder shows. If
		/// the end date has passed, the end reminder shows. In every other case entries are
		/// submitted.
		/// </summary>
		private void comparePromoWithSubmitDate(){
			DateTime resultLastWeek;
			lastWeekDateParsed = DateTime.TryParse (GameConstant.DATE_BEFORE_END, out resultLastWeek);	
			int lastWeek;
			if (lastWeekDateParsed) {
				lastWeek = System.DateTime.Now.CompareTo (resultLastWeek);
			} else {
				// On a parse failure, the raw date string is copied into LastWeekPromo.
				GameConstant.LastWeekPromo = GameConstant.DATE_BEFORE_END;
				resultLastWeek = DateTime.MaxValue;
				lastWeek = System.DateTime.Now.CompareTo (resultLastWeek);
			}
			// An empty reminder message is filled with the default text.
			if (GameConstant.LastWeekMsg.Equals (string.Empty)) {
				GameConstant.LastWeekMsg = GameConstant.MSG_BEFORE_END;
			}
			L.debug ("last week : " + lastWeek);
			L.debug ("last week : " + System.DateTime.Now.ToString ());

			DateTime resultEnd;
			promoEndDateParsed = DateTime.TryParse (GameConstant.DATE_PROMO_END, out resultEnd);
			int endWeek;
			if (promoEndDateParsed) {
				endWeek = System.DateTime.Now.CompareTo (resultEnd);
			} else {
				GameConstant.EndWeekPromo = GameConstant.DATE_PROMO_END;
				resultEnd = DateTime.MaxValue;
				endWeek = System.DateTime.Now.CompareTo (resultEnd);
			}
			if (GameConstant.EndWeekMsg.Equals (string.Empty)) {
				GameConstant.EndWeekMsg = GameConstant.MSG_END_PROMO;
			}
			if (lastWeek > 0 && endWeek < 0) {
				L.debug("compare date resultLastWeek");
				GUIManager.Instance.reminderPopUp.SetActive (true);
				GUIManager.Instance.reminderMsg.text = GameConstant.LastWeekMsg;

				// Hides the result screen underneath the reminder: congrats when fromCongrats is
				// set, otherwise game over.
				if (KMPrefs.GetBool ("fromCongrats")) {
					GUIManager.Instance.CongratsScreen.SetActive (false);
				} else {
					GUIManager.Instance.GameOverScreen.SetActive (false);
				}

			} else if (endWeek > 0) {
				L.debug("compare date resultEnd");
				GUIManager.Instance.reminderPopUp.SetActive (true);
				GUIManager.Instance.reminderMsg.text = GameConstant.EndWeekMsg;
				if (KMPrefs.GetBool ("fromCongrats")) {
					GUIManager.Instance.CongratsScreen.SetActive (false);
				} else {
					GUIManager.Instance.GameOverScreen.SetActive (false);
				}
			}else {
				L.debug("compare date else");
				StartCoroutine (getTokenSubmit ());
			}
		}

		/// <summary>
		/// Posts the SHA-1 of signature() and the encrypted payload. A null reply means a server
		/// error and an empty reply means offline; in both cases the result callback gets an empty
		/// string. "session_invalid" shows the expired-session guest panel. Any other reply is
		/// treated as encrypted success data.
		/// </summary>
		IEnumerator submitDetails(string token, string endpoint, Action<string> result){
			if (Application.internetReachability == NetworkReachability.NotReachable) {
				internetConnectionWarning ();
			} else {
				apiCalls = new ApiCalls ();
				L.debug ("PLAYER DATA: " + getPlayerData ());
				yield return StartCoroutine (apiCalls.submitEntries(token, endpoint,
					Sha1Crypt.sha1Encrypt(signature()),
					encryptData(getPlayerData()),
					(value)=> responseToken = value
				));			
				// The loading indicator and both result screens are hidden before the reply is
				// handled.
				GUIManager.Instance.loadingRadial.SetActive (false);
				GUIManager.Instance.CongratsScreen.SetActive (false);
				GUIManager.Instance.GameOverScreen.SetActive (false);
				if (responseToken == null) {
					serverErrorMessage ();
					result(string.Empty);
				} else if (responseToken.Equals(string.Empty)) {
					internetConnectionWarning ();
					result(string.Empty);
				} else if (responseToken.Equals("session_invalid")) {
					GUIManager.Instance.expiredMessage.text = "Your session has expired or invalid.\nPlease login again.";
					GUIManager.Instance.registerBtn.SetActive(false);
					GUIManager.Instance.GuestPanelCongrats.SetActive(true);
				}
				else {
					L.debug("SUBMIT ENTRIES RESPONSE", responseToken);
					// Backslashes and quotes are removed before Base64 decoding.
					string decryptedMsg = decryptData(cleanStringData(responseToken));
					UserPrefs.Entries = Utils.parseJson(decryptedMsg, "total_entries");
					UserPrefs.Coupons = Utils.parseJson(decryptedMsg, "coupons");
					L.debug("SUBMIT ENTRIES RESPONSE", UserPrefs.Entries);
					result(decryptedMsg);
					// Local entries and coupons are cleared only after the server totals have been
					// stored.
					Data.clearEntries ();
					UserPrefs.UnsubmittedEntries = string.Empty;
					UserPrefs.UnsubmittedCoupons = "0";
					GUIManager.Instance.SuccessSubmitScreen.SetActive (true);
					GUIManager.Instance.submittedEntries.text = " x " + UserPrefs.Entries;
				}
			}
		}

		/// <summary>
		/// The payload is built and encrypted again here. The signature matches the sent payload
		/// only if getPlayerData returns the same text on each call.
		/// </summary>
		string signature(){
			L.debug("Encrypted Player Data: " + encryptData(getPlayerData()));
			return ENCRYPTION_KEY + UserPrefs.SessionKey + UserPrefs.DeviceUuid + encryptData (getPlayerData ());
		}

		/// <summary>
		/// Key and IV strings are used as UTF-8 bytes, and the cipher output is returned as Base64.
		/// decryptData reverses both steps.
		/// </summary>
		string encryptData(string data){
			UTF8Encoding encoding = new UTF8Encoding ();
			RijndaelCrypt rCrypt = new RijndaelCrypt ();
			return Convert.ToBase64String(rCrypt.EncryptStringToBytes(data, encoding.GetBytes (ENCRYPTION_KEY), encoding.GetBytes ("YOUR_32_CHARACTER_INIT_VECTOR_IV")));
		}

		string decryptData(string data){
			UTF8Encoding encoding = new UTF8Encoding ();
			RijndaelCrypt rCrypt = new RijndaelCrypt ();
			return rCrypt.DecryptStringFromBytes (Convert.FromBase64String (data), encoding.GetBytes (ENCRYPTION_KEY), encoding.GetBytes ("YOUR_32_CHARACTER_INIT_VECTOR_IV"));
		}

		/// <summary>
		/// For the characters "abc\/d" wrapped in quotes, removing backslashes and then double
		/// quotes leaves abc/d.
		/// </summary>
		string cleanStringData(string data){
			return data.Replace("\\", string.Empty).Replace ("\"", string.Empty);
		}

		void serverErrorMessage(){
			L.debug ("Server error.");
			// The game-over screen is hidden only when LoseLife is 1.
			if(KMPrefs.GetInt("LoseLife") == 1)
			{
				GUIManager.Instance.GameOverScreen.SetActive(false);
			}
			GUIManager.Instance.reminderPopUp.SetActive (false);
			GUIManager.Instance.errorPopUp.SetActive (true);
			GUIManager.Instance.errorTitle.text = "Server Error";
			GUIManager.Instance.errorMessage.text = "Unable to connect to the server.\nPlease try again later.";

		}

		void internetConnectionWarning(){
			L.debug ("No internet connection. Please turn on your WIFI or data connection.");
			// fromGG takes priority over fromCongrats when choosing which screen to hide.
			if (KMPrefs.GetBool ("fromGG")) {
				GUIManager.Instance.GameOverScreen.SetActive (false);
			}else if(KMPrefs.GetBool("fromCongrats")){
				GUIManager.Instance.CongratsScreen.SetActive (false);
			}
			GUIManager.Instance.reminderPopUp.SetActive (false);
			GUIManager.Instance.errorPopUp.SetActive (true);
			GUIManager.Instance.errorTitle.text = "You are offline. Try:";
			GUIManager.Instance.errorMessage.text = "*Checking the signal in your area." + "\n" + "*Turning on Mobile data or Wi-Fi." + "\n" + "*Turning off airplane mode.";
			GUIManager.Instance.loadingRadial.SetActive (false);
		}

		/// <summary>
		/// Builds the JSON by hand. watched_videos is a quoted string holding five KMPrefs counts
		/// in a fixed order, while the power-up counts are bare numbers. Coupons are sent as one
		/// row for today's date.
		/// </summary>
		string getPlayerData(){
			int highestLevel = PlayerPrefs.GetInt ("json");
			string currentDateTime = System.DateTime.Now.ToString ("yyyy-MM-dd");
			StringBuilder sb = new StringBuilder ();
			sb.Append(
				"{\"highest_level\":\"" + highestLevel.ToString() + 
				"\",\"current_lives\":\"" + KMPrefs.GetString("lives") +
				"\",\"watched_videos\":\""
			);
			sb.Append("[" +
				KMPrefs.GetInt("del") + "," +
				KMPrefs.GetInt("zonrox") + "," +
				KMPrefs.GetInt("aji") + "," +
				KMPrefs.GetInt("sting") + "," +
				KMPrefs.GetInt("mechanics") + "]"
			);
			sb.Append(
				"\",\"total_coupons\":\"" + UserPrefs.UnsubmittedCoupons + 
				"\",\"total_entries\":\"" + entriesTotalCount() +
				"\",\"powerups\":{\"PU01\":"+ PowerUp.ItemOneCount.ToString() +",\"PU02\":" + PowerUp.ItemTwoCount.ToString() + ",\"PU03\":"+ PowerUp.ItemThreeCount.ToString() + "}"
			);
			sb.Append(",\"coupons\":[[\"" + currentDateTime + 
				"\",\"" + UserPrefs.UnsubmittedCoupons + "\"]]"
			);
				sb.Append(",\"entries\":[");
				int count = 0;
				// A comma is added only while count is below the number of sponsor codes with
				// entries, so no trailing comma appears. With 701 set to 2 and 703 set to 1, this
				// writes [[date,701,2],[date,703,1]].
				for (int i = minSponsorCode; i < maxSponsorCode; i++) {
					if (KMPrefs.GetInt (i.ToString ()) > 0) {
						count++;
						sb.Append ("[\"");
						sb.Append (currentDateTime);
						sb.Append ("\",");
						sb.Append (i);
						sb.Append (",");
						sb.Append (KMPrefs.GetInt (i.ToString ()));
						sb.Append ("]");
						if (entriesCount () > 1 && count < entriesCount ()) {
							sb.Append (",");
						}
					}
				}
			sb.Append ("]}");
			L.debug (" Ingame SUBMIT: " + sb.ToString ());
				
			return sb.ToString ();
		}

		/// <summary>
		/// Counts sponsor codes whose stored value is positive.
		/// </summary>
		private int entriesCount(){
			int entriesCount = 0;
			for (int i = minSponsorCode; i < maxSponsorCode; i++) {
				if (KMPrefs.GetInt (i.ToString()) > 0) {
					entriesCount++;
				}
			}
			return entriesCount;
		}

		/// <summary>
		/// Sums the positive sponsor counts. With 2 and 1, it returns "3".
		/// </summary>
		private string entriesTotalCount(){
			int entriesCount = 0;
			for (int i = minSponsorCode; i < maxSponsorCode; i++) {
				if (KMPrefs.GetInt (i.ToString()) > 0) {
					entriesCount += KMPrefs.GetInt (i.ToString());
				}
			}
			return entriesCount.ToString();
		}
	}
}
