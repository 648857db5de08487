/*
 * Runs a one-time startup chain from a single persistent object: it fetches a token and endpoint,
 * then configs, then either submits the player's entries and forces an update when the server
 * reports a newer Android version than buildNumber, or fetches notifications and hands them to the
 * Android activity. Each coroutine starts only after the previous reply arrives, and they pass
 * results through the shared responseString field, so a step reads whatever the last callback
 * stored. Submitted player data is hand-built JSON, encrypted with RijndaelCrypt and signed with a
 * SHA-1 hash.
 */
using System.Collections;
using System;
using System.Text;
using SimpleJSON;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using Alnovio.PossibleGame;

namespace Alnovio.PossibleGame{

	public class KM_LocalNotification : MonoBehaviour {

		public string buildNumber;
		public static KM_LocalNotification instance;

		string ENCRYPTION_KEY = "YOUR_32_CHARACTER_ENCRYPTION_KEY";
		string response = string.Empty;

		DateTime expiration= new DateTime(2016,1,9,0,1,0);

		string tempNotifications = "[" + 
			"{\"name\":\"Announcement of Winners (8:00 PM)\"," +
			"\"content\":\"Hello! You can now view this week&#039;s list of mobile app promo winners! Visit facebook.com\\/ExamplePromoPage\"," +
			"\"publish_on\":\"2016-06-23 20:00:00\",\"modified_on\":\"2016-06-01 13:48:41\"" +
			"}," +

			"{\"name\":\"Announcement of Winners (8:00 PM)\"," +
			"\"content\":\"Hello! You can now view this week&#039;s list of mobile app promo winners! Visit facebook.com\\/ExamplePromoPage\"," +
			"\"publish_on\":\"2016-06-30 20:00:00\",\"modified_on\":\"2016-06-01 13:48:34\"" +
			"}," +

			"{\"name\":\"Announcement of Winners (8:00 PM)\"," +
			"\"content\":\"Hello! You can now view this week&#039;s list of mobile app promo winners! Visit facebook.com\\/ExamplePromoPage\"," +
			"\"publish_on\":\"2016-07-07 20:00:00\",\"modified_on\":\"2016-06-01 13:48:27\"" +
			"}" +

			"]";


		ApiCalls apiCalls;
		string responseString;

		void Awake () {

			responseString = string.Empty;
			apiCalls = new ApiCalls ();
			// Keeps only the first instance across scene loads; a later copy destroys its own
			// GameObject.
			if (instance) {
				DestroyImmediate (gameObject);
			} else {
				DontDestroyOnLoad (gameObject);
				instance = this;
			}

			Alnovio.PossibleGame.L.debug("KM_LocalNotification","Awake");
		}

		void Start(){
			StartCoroutine (getToken());

		}

		void CallAndroidMethod (string methodName,string str)
		{
			
			L.debug("CallAndroidMethod()",str);
			// Calls a Java method on the current Unity activity with one string argument; this
			// works only in an Android player, and the activity must define the method.
			using (AndroidJavaClass jc = new AndroidJavaClass ("com.unity3d.player.UnityPlayer")) {
				using(AndroidJavaObject currentActivity = jc.GetStatic<AndroidJavaObject>("currentActivity")) {
					currentActivity.Call(methodName, str);
				}
			}
		}

		private IEnumerator getToken(){
			yield return StartCoroutine(apiCalls.oAuth(value => responseString = value));
			L.debug("LOADING TOKEN",responseString);
			// Only a null reply stops the chain here; the token and endpoint are both read from
			// the same JSON reply.
			if (responseString != null) {
				StartCoroutine(getConfigs(Utils.parseJson(responseString,"token"),Utils.parseJson(responseString,"endpoint")));
			}
		}

		private IEnumerator getConfigs(string token,string endpoint){
			yield return StartCoroutine(apiCalls.configs(token, endpoint, value => responseString = value));		
			if (hasValidReturn (responseString)) {
				L.debug("LOADING CONFIGS",responseString);
				if(hasUpdatedVersion(Utils.parseJson(responseString,"android_latest_version"))){
					L.debug("HAS UPDATED VERSION",hasUpdatedVersion(Utils.parseJson(responseString,"android_latest_version")));
					// submit runs as its own coroutine; because this object survives scene loads,
					// it keeps running after forceUpdate loads a new scene.
					StartCoroutine(submit(token,endpoint));
					forceUpdate();
				}else{
					StartCoroutine(getNotifications(token,endpoint));
				}
			}
		}

		private bool hasValidReturn(string response){
			return response != null && !response.Equals(string.Empty);
		}

		private bool hasUpdatedVersion(string version){
			L.debug("CURRENT APP VERSION",buildNumber);
			L.debug("API APP VERSION",version);

			// Compares the server version as a double against the build number as an int, e.g.
			// "12.0" against "11" is newer and "11" against "11" is not; non-numeric text in
			// either makes Parse throw.
			return double.Parse(version) > int.Parse(buildNumber);
		}

		private bool atLoadingScreen(){
			// Relies on the implicit bool conversion of the instance, so this is true only while
			// UIManagerRegScene.instance is set.
			return UIManagerRegScene.instance;
		}

		private void forceUpdate(){
			if (atLoadingScreen ()) {
				L.debug("UIManagerRegScene.instance","TRUE");
				UIManagerRegScene.instance.stopLoading = true;
				UIManagerRegScene.instance.showPopupMessage("Force Update.");
			} else {
				L.debug("UIManagerRegScene.instance","FALSE");
				// Outside that scene the flag is stored encrypted before FirstScene loads, so it
				// is already saved when the new scene starts.
				KMPrefs.SetString("force_update", "true");
				L.debug("HAS FORCE UPDATE",KMPrefs.GetString("force_update"));
				SceneManager.LoadScene("FirstScene");
			}
		}

		private IEnumerator getNotifications(string token,string endpoint){
			yield return StartCoroutine(apiCalls.notifications(token, endpoint, value => responseString = value));		
			L.debug("NOTIFICATIONS",responseString);
			if (hasValidReturn (responseString)) {
				setNotifications(responseString);
			}
		}

		private void setNotifications(string json){
			
			JSONNode parsedNotifications =  JSONNode.Parse(json);
			StringBuilder notifications = new StringBuilder();
			notifications.Append("[");

			for (int i = 0; i < parsedNotifications.Count; i++) {
				L.debug("NOTI",parsedNotifications[i].ToString());
				// Two entry names are pulled out: their content goes to plain PlayerPrefs and
				// their publish date to encrypted KMPrefs, while all other entries are passed on.
				// E.g. three entries with the second named "End of Promo:" send "[first,third]".
				if(string.Equals(parsedNotifications [i] ["name"], "Call to Action 3:"))
				{
					PlayerPrefs.SetString("LstWeekPromoMsg", parsedNotifications [i] ["content"]);
					KMPrefs.SetString("LstWeekPromoDate", parsedNotifications [i] ["publish_on"]);
					L.debug ("Last Week Promo Date " + PlayerPrefs.GetString ("LstWeekPromoMsg"));
				} 
				else if(string.Equals(parsedNotifications [i] ["name"], "End of Promo:"))
				{
					PlayerPrefs.SetString("EndOfPromoMsg", parsedNotifications [i] ["content"]);
					KMPrefs.SetString("EndOfPromoDate", parsedNotifications [i] ["publish_on"]);
					L.debug ("End Promo Date" + KMPrefs.GetString("EndOfPromoDate"));
				}else{
					// A length above 1 means an entry already follows the opening bracket, so
					// commas go only between entries; if every entry is pulled out, "[]" is still
					// sent.
					if(notifications.Length > 1){
						notifications.Append(",");
					}
					notifications.Append(parsedNotifications[i].ToString());
				}
			}

			notifications.Append("]");
			CallAndroidMethod("setNotifications",notifications.ToString());
		}

		private bool hasEntries(){
			if(UserPrefs.Entries.Equals("0") || UserPrefs.Entries.Equals(string.Empty)){
				L.debug("hasEntries()","false");
				return false;
			}

			L.debug("hasEntries()","true");
			return true;
		}

		private IEnumerator submit(string token, string endpoint){
			if (UserPrefs.isUserActive()) {
				L.debug("submit()");
				yield return StartCoroutine (submitEntries (token, endpoint, value => response = value));
				// submitEntries turns null, empty and session_invalid replies into an empty string
				// through its callback, which also writes response, so only a real reply leads to
				// logout.
				if (!response.Equals (string.Empty))
					logout ();
			}
		}

		private IEnumerator submitEntries(string token, string endpoint, System.Action<string> result) {
			// encryptData gives the same output for the same input, so the ciphertext inside the
			// signature matches the submitted data as long as getPlayerData returns the same
			// string both times.
			yield return StartCoroutine(apiCalls.submitEntries(token, endpoint, Sha1Crypt.sha1Encrypt(signature()), encryptData(getPlayerData()), value => response = value));
			L.debug("ENCRYPTED SIGNATURE",Sha1Crypt.sha1Encrypt(signature()));
			L.debug("PLAYER DATA",getPlayerData());
			L.debug("ENCRYPTED PLAYER DATA",encryptData(getPlayerData()));
			if (response == null)
				result(string.Empty);

			else if (response.Equals(string.Empty))
				result(string.Empty);

			else if (response.Equals("session_invalid"))
				result(string.Empty);

			else {
				L.debug("SUBMIT ENTRIES RESPONSE", response);
				// cleanStringData strips backslashes and quotes, so a JSON-quoted Base64 reply
				// such as "ab\/cd" becomes ab/cd before decoding.
				L.debug("DECRYPT SUBMIT ENTRIES RESPONSE", decryptData(cleanStringData(response)));
				result(response);
			}
		}

		private string signature(){
			L.debug("SIGNATURE",UserPrefs.DeviceUuid + encryptData(getPlayerData()));
			// Joins the encryption key, session key, device id and encrypted player data in that
			// order; submitEntries hashes the result with SHA-1.
			return ENCRYPTION_KEY + UserPrefs.SessionKey + UserPrefs.DeviceUuid + encryptData(getPlayerData());
		}

		private string getPlayerData(){

			StringBuilder data = new StringBuilder();

			// With no positive counts under keys 701 to 704, the payload carries zero totals, the
			// five video counters as a quoted list and entries [0]; otherwise it carries today's
			// coupons and one entry per positive key.
			if(int.Parse(entriesTotalCount()) == 0){
				data.Append("{\"highest_level\":\"" + PlayerPrefs.GetInt("json").ToString());
				data.Append("\",\"current_lives\":\"" + KMPrefs.GetString("lives"));
				data.Append("\",\"account_lives\":\"" + KMPrefs.GetString("lives"));
				data.Append("\",\"watched_videos\":\"");
				data.Append("[");
				data.Append(KMPrefs.GetInt("del") + ",");		
				data.Append(KMPrefs.GetInt("zonrox") + ",");	
				data.Append(KMPrefs.GetInt("aji") + ",");	
				data.Append(KMPrefs.GetInt("sting")+ ",");	
				data.Append(KMPrefs.GetInt("mechanics") + "]");	
				data.Append("\",\"total_coupons\":\"0");
				data.Append("\",\"total_entries\":\"0");
				data.Append("\",\"powerups\":{\"PU01\":" + PowerUp.ItemOneCount.ToString() + ",\"PU02\":" + PowerUp.ItemTwoCount.ToString() + ",\"PU03\":" + PowerUp.ItemThreeCount.ToString() + "}"); 
				data.Append(",\"entries\":[0]}");

				L.debug("SUBMIT: " + data.ToString());
				return data.ToString();
			}else{

				data.Append("{\"highest_level\":\"" + PlayerPrefs.GetInt("json").ToString());
				data.Append("\",\"current_lives\":\"" + KMPrefs.GetString("lives"));
				data.Append("\",\"account_lives\":\"" + KMPrefs.GetString("lives"));
				data.Append("\",\"watched_videos\":\"" + Sponsor.instance.submitWatchedTVC());
				data.Append("\",\"total_coupons\":\"" + UserPrefs.UnsubmittedCoupons);
				data.Append("\",\"total_entries\":\"" + entriesTotalCount());
				data.Append("\",\"powerups\":{\"PU01\":" + PowerUp.ItemOneCount.ToString() + ",\"PU02\":" + PowerUp.ItemTwoCount.ToString() + ",\"PU03\":" + PowerUp.ItemThreeCount.ToString() + "}"); 
				data.Append(",\"coupons\":[[\"");
				data.Append(DateTime.Now.ToString("yyyy-MM-dd"));
				data.Append("\",");
				data.Append(UserPrefs.UnsubmittedCoupons);
				data.Append("]]");
				data.Append(",\"entries\":[");

				int count = 0;
				// Covers keys 701 to 704; a comma follows an item while fewer items than
				// entriesCount() have been written. E.g. 701=2 and 703=5 give two items with a
				// comma after the first only: [["date",701,2],["date",703,5]].
				for(int i=701;i<705;i++){
					if(KMPrefs.GetInt(i.ToString()) > 0){
						count += 1;
						data.Append("[\"");
						data.Append(DateTime.Now.ToString("yyyy-MM-dd"));
						data.Append("\",");
						data.Append(i);
						data.Append(",");
						data.Append(KMPrefs.GetInt(i.ToString()));
						data.Append("]");

						if(entriesCount()>1 && count < entriesCount())
							data.Append(",");
					}
				}

				data.Append("]}");


				L.debug("SUBMIT: " + data.ToString());
				return data.ToString();
			}

		}

		private string cleanStringData(string data){
			return data.Replace("\\",string.Empty).Replace("\"",string.Empty);
		}

		private string decryptData(string data){
			UTF8Encoding encoding = new UTF8Encoding ();
			RijndaelCrypt crypt = new RijndaelCrypt ();
			// With the 256-bit block that RijndaelCrypt sets, the IV must be 32 bytes and the key
			// 16, 24 or 32 bytes once UTF-8 encoded; the decryptor trims trailing zero bytes left
			// by zero padding.
			return crypt.DecryptStringFromBytes (Convert.FromBase64String (data), encoding.GetBytes (ENCRYPTION_KEY), encoding.GetBytes ("YOUR_32_CHARACTER_INIT_VECTOR_IV"));
		}

		private string encryptData(string data){
			UTF8Encoding encoding = new UTF8Encoding ();
			RijndaelCrypt crypt = new RijndaelCrypt ();
			// RijndaelCrypt throws ArgumentNullException for empty input, so data must not be
			// empty.
			return Convert.ToBase64String (crypt.EncryptStringToBytes (data, encoding.GetBytes (ENCRYPTION_KEY), encoding.GetBytes ("YOUR_32_CHARACTER_INIT_VECTOR_IV")));
		}

		private string entriesTotalCount(){
			int totalentries = 0;
			// Sums only positive counts, e.g. 701=2 and 703=5 give "7"; getPlayerData parses this
			// text back to an int.
			for (int i = 701; i < 705; i++) {
				if (KMPrefs.GetInt (i.ToString ()) > 0) {
					totalentries += KMPrefs.GetInt (i.ToString ());
				}
			}
			return totalentries.ToString();
		}

		private int entriesCount(){
			int count = 0;
			for (int i = 701; i < 705; i++) {
				if (KMPrefs.GetInt (i.ToString ()) > 0) {
					count += 1;
				}
			}
			return count;
		}

		private void logout(){
			// Clears stored user data and entries after a submission gets a real reply.
			UserPrefs.deleteUserPrefs();
			Data.clearEntries ();
		}
	}
}
