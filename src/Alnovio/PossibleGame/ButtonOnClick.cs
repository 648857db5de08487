/*
 * Routes a UI button click, chosen by the inspector-set buttonClicked value, either to plain panel
 * and scene navigation or to a networked flow: registration, login, verification, profile update,
 * power-up purchase, promo-code claim, entry submission or logout. Each networked flow first runs
 * getToken, which fetches an oAuth reply, keeps its token and endpoint in mToken and mEndpoint,
 * and then starts the API coroutine named by a string key. Every API callback writes the shared
 * responseToken field, and the calling coroutine reads it right after its yield. A null reply
 * means a server error and an empty reply means no connection. "session_invalid" logs in again
 * with stored credentials and then retries the same call. Entry submission encrypts a hand-built
 * JSON string, signs it and decrypts the reply before saving it to UserPrefs.
 */
using UnityEngine;
using System.Collections;
using System;
using System.Text;
using System.Security.Cryptography;
using UnityEngine.Analytics;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using System.Collections.Generic;

using SimpleJSON;

namespace Alnovio.PossibleGame
{
	public class ButtonOnClick : MonoBehaviour 
	{
		/// <summary>
		/// Its UTF-8 bytes are the key that encryptData and decryptData pass to RijndaelCrypt, and
		/// the same string also opens signature(), so any change alters both the payload and its
		/// signature.
		/// </summary>
		private String ENCRYPTION_KEY = "YOUR_32_CHARACTER_ENCRYPTION_KEY";
		/// <summary>
		/// Its UTF-8 bytes are passed as the IV with ENCRYPTION_KEY; the reply can only be
		/// decrypted with the same key and IV pair that the payload was encrypted with.
		/// </summary>
		private const String INITIALIZATION_VECTOR = "YOUR_32_CHARACTER_INIT_VECTOR_IV";
		public ButtonType buttonClicked;	// Indicates which button is clicked.
		/// <summary>
		/// Created in Awake. Each of its coroutines takes a callback that receives the raw reply
		/// string, which every caller here stores in responseToken.
		/// </summary>
		private ApiCalls apiCalls;
		/// <summary>
		/// Shared by every request: the oAuth reply lands here first and is then overwritten by the
		/// next API reply. Read it only right after the yield that fills it, because two flows
		/// running at once on this component overwrite each other's value.
		/// </summary>
		private String responseToken;
		/// <summary>
		/// Token parsed from the most recent oAuth reply in getToken and handed to the next API
		/// coroutine.
		/// </summary>
		private String mToken;
		private String mEndpoint;
		/// <summary>
		/// Written by the callback of login() and read right after that coroutine finishes, to
		/// decide between retrying, continuing or stopping.
		/// </summary>
		private Boolean boolResponseToken;

		/// <summary>
		/// Set by comparePromoDates from DateTime.TryParse and read only inside that method.
		/// </summary>
		private bool lastWeekDateParsed;
		private bool promoEndDateParsed;

		/// <summary>
		/// Runs before any click is handled, so apiCalls is ready when OnClick starts a coroutine.
		/// responseToken starts as an empty string rather than null.
		/// </summary>
		void Awake()
		{
			apiCalls = new ApiCalls();
			responseToken = string.Empty;
		}

		/// <summary>
		/// Called by the button; a buttonClicked value that no case matches does nothing.
		/// </summary>
		public void OnClick() 
		{
				switch (buttonClicked)
				{
				case ButtonType.Register: { registerAction(); break; }
				case ButtonType.GoToLogin: { goToLoginAction(); break; }
				case ButtonType.GoToRegistration: { goToRegistrationAction(); break; }
				case ButtonType.GoToUserProfile: { goToUserProfileAction(); break; }
				case ButtonType.Login: { loginAction(); break; }
				case ButtonType.GoToEditProfile: { goToEditProfileAction(); break; }
				case ButtonType.Verify: { verifyAction(); break; }
				case ButtonType.Update: { validateUpdate(); break; }
				case ButtonType.About: { aboutAction(); break; }
				case ButtonType.StartGame: { startGameAction(); break; }
				case ButtonType.Logout: { logoutAction(); break; }
				case ButtonType.Submit: { submitAction(); break; }
				case ButtonType.GetMoreLives: { getMoreLivesAction(); break; }
				case ButtonType.ResendCode: { resendCodeAction(); break; }
				case ButtonType.NotYetRegistered: { notYetRegisteredAction(); break; }
				case ButtonType.TAC: { tacAction(); break; }
				case ButtonType.Menu: { menuAction(); break; }
				case ButtonType.HowToPlay: { UIManagerGameScene.instance.goToHowToPlay(); break; }
				case ButtonType.ShowMechanics: { showMechanicsAction(); break; }
				case ButtonType.ShowPOP: { showPopAction(); break; }
				case ButtonType.GoToLevelSelection: { goToLevelSelectionAction(); break; }
				case ButtonType.ShowLevelSelection: { UIManagerGameScene.instance.showHowToPlayImage(HowToPlayButtons.LevelSelection); break; }
				case ButtonType.ShowGameplay: { UIManagerGameScene.instance.showHowToPlayImage(HowToPlayButtons.Gameplay); break; }
				case ButtonType.ShowControls: { UIManagerGameScene.instance.showHowToPlayImage(HowToPlayButtons.Controls); break; }
				case ButtonType.ShowWinMorePrizes: { showWinMorePrizesAction(); break; }
				case ButtonType.ViewAppPrizes: { viewAppPrizesAction(); break; }
				case ButtonType.LogoutPopup: { UIManagerGameScene.instance.showLogoutPopup(); break; }
				case ButtonType.SubmitCompareDate: { submitCompareDateAction(); break; }

				// Fetches the power-up list with no progress bar and no reachability check;
				// getPowerUpList ignores failure replies silently.
				case ButtonType.PowerUpList: {StartCoroutine(getToken("list")); break;}
				// The three Exchange cases differ only in the getToken key. The store progress bar
				// is shown first and hidden again right away when the device reports no network;
				// otherwise buyPU hides it on each of its outcomes.
				case ButtonType.Exchange1: {
					L.debug("ButtonType.Exchange1");
					KMStoreGUI.instance.showProgressBar(true);
					if(Application.internetReachability == NetworkReachability.NotReachable) {
						KMStoreGUI.instance.showProgressBar(false);
						KMStoreGUI.instance.showMessagePanel("OOOPS", "No internet connection. Please turn on your WIFI or data connection.");
					} else {
						StartCoroutine(getToken("buy1"));
					}
					break;}
				case ButtonType.Exchange2: {
					L.debug("ButtonType.Exchange2");
					KMStoreGUI.instance.showProgressBar(true);
					if(Application.internetReachability == NetworkReachability.NotReachable) {
						KMStoreGUI.instance.showProgressBar(false);
						KMStoreGUI.instance.showMessagePanel("OOOPS", "No internet connection. Please turn on your WIFI or data connection.");
					} else {
						StartCoroutine(getToken("buy2"));
					}
					break;}
				case ButtonType.Exchange3: {
					L.debug("ButtonType.Exchange3");
					KMStoreGUI.instance.showProgressBar(true);
					if(Application.internetReachability == NetworkReachability.NotReachable) {
						KMStoreGUI.instance.showProgressBar(false);
						KMStoreGUI.instance.showMessagePanel("OOOPS", "No internet connection. Please turn on your WIFI or data connection.");
					} else {
						StartCoroutine(getToken("buy3"));
					}
					break;}
				// The scene progress bar is shown here and hidden by kmCodeClaim as soon as the
				// claim reply arrives.
				case ButtonType.CodeClaim: {UIManagerGameScene.instance.showProgressBar(string.Empty, true); StartCoroutine(getToken("kmcode")); break;}
				case ButtonType.CloseBTN: {Debug.Log("Close"); break;}
				}
		}

		#region  coroutine for button
		private void registerAction()
		{
			L.debug("Button.Register clicked");
			// Validation starts the request; the analytics event on the next line is sent on every
			// click, whether or not the input passes.
			validateRegister();
			sendAnalytics("Register User");
		}
		
		private void goToLoginAction()
		{
			L.debug("Button.GoToLogin clicked");		
			UIManagerGameScene.instance.goToLogin();
			sendAnalytics("Login Page");
		}

		private void goToRegistrationAction()
		{
			L.debug ("Button.GoToRegistration clicked");
			UIManagerGameScene.instance.goToRegistration(UIManagerGameScene.instance.menuPanel);
			sendAnalytics("Registration Page");
		}

		private void goToUserProfileAction()
		{
			L.debug ("Button.GoToUserProfile clicked");
			UIManagerGameScene.instance.goToUserProfile();
			sendAnalytics("My Profile Page");
		}

		private void loginAction()
		{
			L.debug("Button.Login clicked");
			validateLogin();
			sendAnalytics("Login User");
		}

		private void goToEditProfileAction()
		{
			L.debug("Button.GoToEditProfile clicked");
			UIManagerGameScene.instance.goToEditProfilePanel();
			// Fills the edit panel fields from UserPrefs after the panel has been switched on.
			displayUserProfile(true);
			sendAnalytics("Edit Profile");
		}

		private void verifyAction()
		{
			L.debug("Button.Verify clicked");
			validateVerification();
			sendAnalytics("Verify Button");
		}

		private void aboutAction()
		{
			L.debug("Button.About clicked");
			UIManagerGameScene.instance.goToAboutPanel();
			sendAnalytics("About KM Page");
		}

		private void startGameAction()
		{
			// Clears the MapScrollDisable flag to 0 before the level map is shown.
			KMPrefs.SetInt("MapScrollDisable", 0);
			L.debug("Button.StartGame clicked");
			UIManagerGameScene.instance.play();
			sendAnalytics("Level Map Page");
		}

		private void logoutAction()
		{
			L.debug("Button.Logout clicked");
			sendAnalytics("Logout User");
			UIManagerGameScene.instance.showProgressBar(string.Empty, true);
			// Logout goes through entry submission first; getToken calls logout() only when
			// submitEntries hands back a non-empty reply.
			StartCoroutine(getToken("submit_entries_logout"));
		}

		private void submitAction()
		{
			L.debug("Button.Submit clicked");
			sendAnalytics("Submit entries at my Profile");
			UIManagerGameScene.instance.showProgressBar(string.Empty, true);
			// Hides the warning popup so it does not stay over the progress bar during the
			// request.
			UIManagerGameScene.instance.popupWarningPanel.SetActive(false);
			StartCoroutine(getToken("submit_entries"));
		}

		private void getMoreLivesAction()
		{
			sendAnalytics("Video Page at my Profile");
			L.debug("Button.GetMoreLives clicked");
			SceneManager.LoadScene("MoreLives");
		}

		private void resendCodeAction()
		{
			sendAnalytics("Resend Code");
			L.debug("Button.ResendCode clicked");
			UIManagerGameScene.instance.showProgressBar(string.Empty, true);
			StartCoroutine(getToken("resend_code"));
		}

		private void notYetRegisteredAction()
		{
			L.debug("Button.NotYetRegistered clicked");
			sendAnalytics("Not Yet Registered");
			// fromLogin makes back() return to the login panel instead of the menu when the
			// registration panel is closed.
			UIManagerGameScene.instance.fromLogin = true;
			UIManagerGameScene.instance.goToRegistration(UIManagerGameScene.instance.loginPanel);
		}

		private void tacAction()
		{
			sendAnalytics("Terms and condition");
			L.debug("Button.TAC clicked");
			UIManagerGameScene.instance.showTac();
		}

		private void menuAction()
		{
			sendAnalytics("How to Play Page");
			// With the toHow flag at 1, the flag is cleared and GameScene is unloaded; otherwise
			// the menu panel is shown and the profile and how-to-play panels are hidden.
			if(KMPrefs.GetInt("toHow") == 1) {
				KMPrefs.SetInt("toHow", 0);
				SceneManager.UnloadScene("GameScene");
				L.debug("Close How TO");
			} else {
				UIManagerGameScene.instance.menuPanel.SetActive(true);
				UIManagerGameScene.instance.userProfilePanel.SetActive(false);
				UIManagerGameScene.instance.howToPlay.SetActive(false);
			}
		}

		private void showMechanicsAction()
		{
			sendAnalytics("Mechanics Page");
			L.debug("Button.ShowMechanics clicked");
			UIManagerGameScene.instance.showMechanicsContainerPanel();
		}

		private void showPopAction()
		{
			sendAnalytics("App Proof of Purchase Page");
			L.debug("Button.ShowPOP clicked");
			UIManagerGameScene.instance.showPopContainerPanel();
		}

		private void goToLevelSelectionAction()
		{
			sendAnalytics("Level Map Page");
			L.debug("Button.GoToLevelSelection clicked");
			SceneManager.LoadScene("SelectLevel");
		}

		private void showWinMorePrizesAction()
		{
			sendAnalytics("Win More Prizes Page");
			L.debug("Button.ShowWinMorePrizes clicked");
			UIManagerGameScene.instance.showWinMorePrizesPanel();
		}

		private void viewAppPrizesAction()
		{
			sendAnalytics("View App Prizes Page");
			L.debug("Button.ViewAppPrizes clicked");
			UIManagerGameScene.instance.viewAppPrizes();
		}

		private void submitCompareDateAction() {
			L.debug("Button.SubmitCompare clicked");
			sendAnalytics("Submit entries at my Profile");
			// The promo dates are checked first; submission starts only when neither reminder
			// applies.
			comparePromoDates();
		}
		#endregion

		#region General functions
		/// <summary>
		/// Sends a custom analytics event with the given name, carrying the device id and the
		/// operating system string.
		/// </summary>
		private void sendAnalytics(string mainMenuEvent) 
		{
			Dictionary<string,object> parameters = new Dictionary<string,object>();
			parameters.Add("User Device ID", UserPrefs.DeviceUuid);
			parameters.Add("User Device", SystemInfo.operatingSystem);
			Analytics.CustomEvent(mainMenuEvent, parameters);
		}
		#endregion

		#region COROUTINE FUNCTIONS
		/// <summary>
		/// The progress bar is shown before validation. A null user from getValidUser ends the flow
		/// here without starting a request.
		/// </summary>
		private void validateRegister()
		{
			UIManagerGameScene.instance.showProgressBar(string.Empty, true);
			User user = new ValidateData(regData()).getValidUser(ValidationType.Registration);

			if(user != null)
				StartCoroutine(getToken("register", user));
		}
		/// <summary>
		/// A reply of "true" stores email and mobile and opens the verification panel. An empty
		/// reply stops with no message, since the progress bar was already hidden above. Any other
		/// string is parsed as JSON for error_description.
		/// </summary>
		private IEnumerator register(String token, String endpoint, User user)
		{
			yield return StartCoroutine(apiCalls.register(token, endpoint, user, 
				(string value) => { responseToken = value; }
			));
			
			UIManagerGameScene.instance.showProgressBar(string.Empty, false);

			if(responseToken == null) {
				UIManagerGameScene.instance.displayPopupMessage("Server error.");
			}else if(responseToken.Equals(string.Empty)) {
				yield break;
					
			}else if(responseToken.Equals("true")){
				UserPrefs.saveEmailAndMobile(user);
				UIManagerGameScene.instance.showVerificationPanel();
				sendRegAnalytics();
			}else{
				UIManagerGameScene.instance.displayPopupMessage(Utils.parseJson(responseToken, "error_description"));
			}
		}
		/// <summary>
		/// Any gender value other than "Female" is reported as Male. The birth year field goes
		/// through int.Parse, so it must hold digits by this point or a FormatException is thrown.
		/// </summary>
		private void sendRegAnalytics() 
		{
			//Demographic
			if(getGender().Equals("Female")) {
				Analytics.SetUserGender (Gender.Female);
			} else {
				Analytics.SetUserGender (Gender.Male);
			}
			
			Analytics.SetUserBirthYear (int.Parse (UIManagerGameScene.instance.birthdayYearInput.text));
			Analytics.SetUserId(UserPrefs.Email);

			string eventName = "App Register";
			Dictionary<string,object> parameters = new Dictionary<string,object>();
			// Reports the text of the region dropdown option that is currently selected.
			parameters.Add("Region", UIManagerGameScene.instance.regionDropDownReg.options[ UIManagerGameScene.instance.regionDropDownReg.value].text);
			parameters.Add("User Device ID", UserPrefs.DeviceUuid);
			parameters.Add("User Device", SystemInfo.operatingSystem);
			
			Analytics.CustomEvent(eventName, parameters);
		}

		private string mobileNumberLogin() { return UIManagerGameScene.instance.mobileNumberInputLogin.text;}
		private string emailAddressLogin() { return UIManagerGameScene.instance.emailAddressInputLogin.text;}

		/// <summary>
		/// Login input is the mobile and email fields; validation returns null to stop the flow
		/// before any request.
		/// </summary>
		private void validateLogin()
		{
			UIManagerGameScene.instance.showProgressBar(string.Empty, true);
			User user = new ValidateData(mobileNumberLogin(), emailAddressLogin()).getValidUser(ValidationType.Login);

			if(user != null)
				StartCoroutine(getToken("login", user));
		}
		/// <summary>
		/// This overload carries a User for login, register and update. Only login is awaited here;
		/// register and update are started as separate coroutines, so this one ends right after
		/// launching them.
		/// </summary>
		private IEnumerator getToken(String nextApi, User user)
		{
			yield return StartCoroutine(apiCalls.oAuth( 
				(string value) => { responseToken = value; }
			));

			if(responseToken != null) {
				L.debug("Token Reg", Utils.parseJson(responseToken, "endpoint"));
				mToken = Utils.parseJson(responseToken, "token");
				mEndpoint = Utils.parseJson(responseToken, "endpoint");

				// A null key fetches and stores the token only.
				if(nextApi != null) {
					switch(nextApi) {
					case "login": {
						// Login with stored credentials. On success, the account details are
						// fetched with RedirectToGamePlay.Yes and fromVerification false, which
						// ends in loading the SelectLevel scene.
						yield return StartCoroutine(login(mToken, mEndpoint, user, true, 
							(bool value) => { boolResponseToken = value; }
						));
						if(boolResponseToken) {
							yield return StartCoroutine(getAccountDetails(mToken, mEndpoint, RedirectToGamePlay.Yes, false));
						} else {
							UIManagerGameScene.instance.showProgressBar(string.Empty, false);
						}
						break; }
					case "register": { StartCoroutine(register(mToken, mEndpoint, user)); break; }
					case "update": { StartCoroutine(update(mToken, mEndpoint, user)); break; }
					}
				}
			} else {
				// A null oAuth reply is treated as offline: the progress bar is hidden and the
				// connection tips are shown.
				UIManagerGameScene.instance.showProgressBar(string.Empty, false);
				UIManagerGameScene.instance.showPopupWarningPanel("You are offline. Try:\n*Checking the signal in your area.\n*Turning on Mobile data or Wi-Fi.\n*Turning off airplane mode.");
			}
		}

		/// <summary>
		/// This overload handles the keys that need no User. An unknown key falls to default and
		/// only refreshes mToken and mEndpoint.
		/// </summary>
		private IEnumerator getToken(String nextApi) 
		{
			yield return StartCoroutine(apiCalls.oAuth( 
				(string value) => { responseToken = value; }
			));
			
			if(responseToken != null) {
				L.debug("Token Reg", Utils.parseJson(responseToken, "endpoint"));
				mToken = Utils.parseJson(responseToken, "token");
				mEndpoint = Utils.parseJson(responseToken, "endpoint");
				
				if(nextApi != null) {
					switch(nextApi) {
					case "verify": { StartCoroutine(verify(mToken, mEndpoint)); break; }
					case "resend_code": { StartCoroutine(resendCode(mToken, mEndpoint)); break; }
					// submitEntries returns through its callback, which writes back into
					// responseToken. An empty value means it failed and has already shown its own
					// message.
					case "submit_entries_logout": { yield return StartCoroutine(submitEntries(mToken, mEndpoint, 
							(string value) => { responseToken = value; }
						));
						if(!responseToken.Equals(string.Empty))
							logout();
						else
							UIManagerGameScene.instance.showProgressBar(string.Empty, false); 
						break; }
					case "submit_entries": { yield return StartCoroutine(submitEntries(mToken, mEndpoint, 
							(string value) => { responseToken = value; }
						));
						if(!responseToken.Equals(string.Empty)) {
							// The reply is stripped of backslashes and quotes, Base64-decoded and
							// decrypted, then saved. Example: a reply of "QUJD\/RA==" with its
							// surrounding quotes becomes QUJD/RA== before decoding.
							saveSubmitResponse(decryptData(cleanStringData(responseToken)));
						}
						else
							UIManagerGameScene.instance.showProgressBar(string.Empty, false); 
						break; }
					case "list": { StartCoroutine(getPowerUpList(mToken, mEndpoint)); break; }
					// The first PowerUp constant fills buyPU's puCode parameter, the ItemXPrice
					// value fills numCoupons and the discount code is empty. The analytics event
					// fires when the purchase starts, not when it succeeds.
					case "buy1": { StartCoroutine(buyPU(mToken, mEndpoint, 
							PowerUp.POWERUP1_PRICE, PowerUp.ItemOnePrice, string.Empty)); sendAnalytics("Buy PU01 Multiplier");  break; }
					case "buy2": { StartCoroutine(buyPU(mToken, mEndpoint, 
							PowerUp.POWERUP2_PRICE, PowerUp.ItemTwoPrice, string.Empty)); sendAnalytics("Buy PU02 Flying"); break; }
					case "buy3": { StartCoroutine(buyPU(mToken, mEndpoint, 
							PowerUp.POWERUP3_PRICE, PowerUp.ItemThreePrice, string.Empty)); sendAnalytics("Buy PU03 Revive"); break; }
					// The promo code is read from the input field when the token arrives, not when
					// the button was clicked.
					case "kmcode": { string promoCode = KMStoreGUI.instance.kmCodeInput.text;
							StartCoroutine(kmCodeClaim(mToken, mEndpoint, promoCode)); break; }
					default: { break;}
					}
				}
			} else {
				UIManagerGameScene.instance.showProgressBar(string.Empty, false);
				// Guarded so the store progress bar is hidden only when a KMStoreGUI instance is
				// present.
				if(KMStoreGUI.instance) KMStoreGUI.instance.showProgressBar(false);
				UIManagerGameScene.instance.showPopupWarningPanel("You are offline. Try:\n*Checking the signal in your area.\n*Turning on Mobile data or Wi-Fi.\n*Turning off airplane mode.");
			}
		}

		/// <summary>
		/// "session_invalid" logs in with stored credentials and calls this method again with the
		/// same arguments. A normal reply saves the user data, unlocks levels and redirects. The
		/// last line hides the progress bar on every path.
		/// </summary>
		private IEnumerator getAccountDetails(String token, String endpoint, RedirectToGamePlay redirectToGame, bool fromVerification)
		{
			yield return StartCoroutine(apiCalls.accountDetails(token, endpoint, 
				(string value) => { responseToken = value; }
			));

			if(responseToken == null) {
				UIManagerGameScene.instance.displayPopupMessage("Server error.");
			}else if(responseToken.Equals(string.Empty)) {
				UIManagerGameScene.instance.showPopupWarningPanel("No internet connection. Please turn on your WIFI or data connection.");
			}else if(responseToken.Equals("session_invalid")) {
				yield return StartCoroutine(login(token, endpoint, loginData(false), false, 
					(bool value) => { boolResponseToken = value; }
				));
				if(boolResponseToken) {
					yield return StartCoroutine(getAccountDetails(token, endpoint, redirectToGame, fromVerification));
				} else {
					UIManagerGameScene.instance.showProgressBar(string.Empty, false);
				}
			}else{
				L.debug("Get account: " + responseToken);
				UserPrefs.saveUserData(responseToken);
				// UserPrefs.Level has to be an integer string; for example, "4" calls
				// Data.SaveData for indexes 0 through 3.
				setUnlockedLevels(int.Parse(UserPrefs.Level));

				// setWatchedVideoCMS runs after saveUserData, so it sees the newly stored account
				// data.
				Sponsor.instance.setWatchedVideoCMS();
				redirectTo(redirectToGame, fromVerification);
			}
			UIManagerGameScene.instance.showProgressBar(string.Empty, false);
		}

		/// <summary>
		/// Yes with fromVerification shows the success panel and sets lives to "7", and Yes without
		/// it loads SelectLevel. No shows the profile-updated popup and closes the verification and
		/// edit panels, and any other value only closes the edit panel.
		/// </summary>
		private void redirectTo(RedirectToGamePlay redirectToGame, bool fromVerification)
		{
			if(redirectToGame == RedirectToGamePlay.Yes) {
				if(fromVerification) {
					UIManagerGameScene.instance.showProgressBar(string.Empty, false);
					UIManagerGameScene.instance.showSuccessVerification();
					UserPrefs.Lives = "7";

				} else {
					SceneManager.LoadScene("SelectLevel");
				}
			} else if(redirectToGame == RedirectToGamePlay.No) {
				UIManagerGameScene.instance.displayPopupMessage("You have successfully updated your profile!");
				UIManagerGameScene.instance.verificationPanel.SetActive(false);
				UIManagerGameScene.instance.editProfilePanel.SetActive(false);
			}else{
				UIManagerGameScene.instance.editProfilePanel.SetActive(false);
			}
		}

		/// <summary>
		/// A highest level above 1 sets TutorialActivate to 1. A value of 0 or less runs no loop
		/// iterations, so nothing is saved.
		/// </summary>
		private void setUnlockedLevels(int highestLevel) {
			Debug.Log("Tutorial: " + KMPrefs.GetInt("TutorialON"));

			if(highestLevel > 1) {
				GameConstant.TutorialActivate = 1;
			}

			for (int i = 0; i < highestLevel; i++) 
				Data.SaveData(i, true, 3);
		}

		/// <summary>
		/// The result is true only when the reply is neither null, empty nor "error". In that case
		/// session_key from the JSON becomes the stored session key used by signature(). Every
		/// false path hides the progress bar.
		/// </summary>
		private IEnumerator login(String token, String endpoint, User user, Boolean redirectToGame, System.Action<bool> result)
		{
			yield return StartCoroutine(apiCalls.login(token, endpoint, user, 
				(string value) => { responseToken = value; }
			));
			
			if(responseToken == null) {
				UIManagerGameScene.instance.displayPopupMessage("Server error.");
				UIManagerGameScene.instance.showProgressBar(string.Empty, false);
				result(false);
			}else if(responseToken.Equals(string.Empty)) {
				UIManagerGameScene.instance.showPopupWarningPanel("No internet connection. Please turn on your WIFI or data connection.");
				UIManagerGameScene.instance.showProgressBar(string.Empty, false);
				result(false);
			}else if(!responseToken.Equals("error")) {
				UserPrefs.SessionKey = Utils.parseJson(responseToken, "session_key");
				result(true);
				sendLoginAnalytics();
			} else {
				UIManagerGameScene.instance.showProgressBar(string.Empty, false);
				result(false);
			}
		}

		private void sendLoginAnalytics() {
			string eventName = "App Log In";
			Dictionary<string,object> parameters = new Dictionary<string,object>();
			parameters.Add("User Device ID", UserPrefs.DeviceUuid);
			Analytics.CustomEvent(eventName, parameters);
		}

		#endregion

		#region LOGIN AND REGISTRATION
		private void getUserDataFromPrefs()
		{
			UIManagerGameScene.instance.nameInput.text = UserPrefs.Fullname;
		}

		/// <summary>
		/// Values are copied from the inputs as typed, so the birthday joins them unpadded; for
		/// example, 1990, 5 and 7 become "1990-5-7". The terms flag is bool.ToString, so it is
		/// "True" or "False".
		/// </summary>
		private Dictionary<string, string> regData() {
			Dictionary<string, string> regData = new Dictionary<string, string>();
			regData.Add ("firstname", UIManagerGameScene.instance.firstnameInput.text);
			regData.Add ("middlename", UIManagerGameScene.instance.middlenameInput.text);
			regData.Add ("lastname", UIManagerGameScene.instance.lastnameInput.text);
			regData.Add ("gender", getGender());
			regData.Add ("email", UIManagerGameScene.instance.emailAddressInputReg.text);
			regData.Add ("mobile", UIManagerGameScene.instance.mobileNumberInputReg.text);
			regData.Add ("year", UIManagerGameScene.instance.birthdayYearInput.text);
			regData.Add ("month", UIManagerGameScene.instance.birthdayMonthInput.text);
			regData.Add ("day", UIManagerGameScene.instance.birthdayDayInput.text);
			regData.Add ("birthday", 
			             UIManagerGameScene.instance.birthdayYearInput.text + "-" +
			             UIManagerGameScene.instance.birthdayMonthInput.text + "-" +
			             UIManagerGameScene.instance.birthdayDayInput.text);
			regData.Add ("address", UIManagerGameScene.instance.addressInputReg.text);
			regData.Add ("region", UIManagerGameScene.instance.regionDropDownReg.options[UIManagerGameScene.instance.regionDropDownReg.value].text);
			regData.Add ("terms_and_condition", UIManagerGameScene.instance.tacToggle.isOn.ToString());
			L.debug("TAC TOGGLE", UIManagerGameScene.instance.tacToggle.isOn.ToString());
			return regData;
		}

		/// <summary>
		/// Male wins if both toggles are on. With neither on, the literal "Select gender" is
		/// returned and passed on to validation.
		/// </summary>
		private string getGender()
		{
			if(UIManagerGameScene.instance.maleToggle.isOn) {
				return "Male";
			} else if(UIManagerGameScene.instance.femaleToggle.isOn) {
				return "Female";
			} else {
				return "Select gender";
			}
		}

		/// <summary>
		/// True reads the login input fields and false reads the stored Email and Mobile; every
		/// call in this class passes false.
		/// </summary>
		private User loginData(bool loginFromVerification)
		{
			User loginData = new User();
			L.debug("UUID ",SystemInfo.deviceUniqueIdentifier);
			if(loginFromVerification) {
				loginData.email = emailAddressLogin();
				loginData.mobile = mobileNumberLogin();
			} else {
				L.debug("EMAIL", UserPrefs.Email);
				L.debug("MOBILE", UserPrefs.Mobile);
				loginData.email = UserPrefs.Email;
				loginData.mobile = UserPrefs.Mobile;
			}
			return loginData;
		}
		#endregion

		#region VERIFICATION
		/// <summary>
		/// An empty code shows ENTER_VERIF and a code shorter than 6 characters shows
		/// INCOMPLETE_VERIF; for example, "12345" is rejected. Six or more characters go on to the
		/// request.
		/// </summary>
		private void validateVerification()
		{
			UIManagerGameScene.instance.showProgressBar(string.Empty, true);
			if(verificationCode().Equals(string.Empty)) {
				UIManagerGameScene.instance.displayPopupMessage(GameConstant.ENTER_VERIF);
				UIManagerGameScene.instance.showProgressBar(string.Empty, false);
			} else if(verificationCode().Length <6) {
				UIManagerGameScene.instance.displayPopupMessage(GameConstant.INCOMPLETE_VERIF);
				UIManagerGameScene.instance.showProgressBar(string.Empty, false);
			} else {
				StartCoroutine(getToken("verify"));
			}
		}

		/// <summary>
		/// isNewMobile chooses the request: a mobile number that differs in the edit field is
		/// confirmed through confirmMobile, and otherwise the account is activated through activate
		/// with the stored email and mobile.
		/// </summary>
		private IEnumerator verify(String token, String endpoint)
		{
			RedirectToGamePlay redirectToGame;
			bool fromVerification;

			if(isNewMobile()) {
				yield return StartCoroutine(apiCalls.confirmMobile(token, endpoint, mobileUpdate(), verificationCode(), 
					(string value) => { responseToken = value; }
				));
				L.debug("VERIFY", "NEW MOBILE");
				redirectToGame = RedirectToGamePlay.No;
				fromVerification = false;
			} else {
				yield return StartCoroutine(apiCalls.activate(token, endpoint, loginData(false), verificationCode(), 
					(string value) => { responseToken = value; }
				));
				L.debug("VERIFY", "MOBILE");
				redirectToGame = RedirectToGamePlay.Yes;
				fromVerification = true;
			}
			
			if(responseToken == null) {
				UIManagerGameScene.instance.displayPopupMessage("Server error.");
				UIManagerGameScene.instance.showProgressBar(string.Empty, false);
			}else if(responseToken.Equals(string.Empty)) {
				UIManagerGameScene.instance.showPopupWarningPanel("No internet connection. Please turn on your WIFI or data connection.");
				UIManagerGameScene.instance.showProgressBar(string.Empty, false);
			}else if(responseToken.Equals("true")){ 
				UserPrefs.NeedToVerify = "false";
				// isNewMobile is checked again after the request and reads the live edit field, so
				// changing that field during the request changes the branch taken.
				if(isNewMobile()) {
					updateDataInPrefs();
					UIManagerGameScene.instance.displayPopupMessage(GameConstant.UPDATE_PROFILE);
					UIManagerGameScene.instance.verificationPanel.SetActive(false);
					UIManagerGameScene.instance.editProfilePanel.SetActive(false);
					UIManagerGameScene.instance.showProgressBar(string.Empty, false);
					L.debug("VERIFICATION PROCESS", "NEW");
					yield break;
				}
				else {
					// After activation the movie plays, then login runs and, on success,
					// getAccountDetails ends in the verification success panel with lives set to
					// "7".
					yield return StartCoroutine(playPop());
					yield return StartCoroutine(login(token, endpoint, loginData(false), true, 
						(bool value) => { boolResponseToken = value; }
					));
					if(boolResponseToken) {
						yield return StartCoroutine(getAccountDetails(token, endpoint, redirectToGame, fromVerification));
					}
					// Sent whenever activation returned "true", even when the following login
					// failed.
					sendVerifyAnalytics();
				}
			}else{
				UIManagerGameScene.instance.displayPopupMessage(Utils.parseJson(responseToken, "error_description"));
				UIManagerGameScene.instance.showProgressBar(string.Empty, false);
			} 
		}

		private void sendVerifyAnalytics() 
		{
			string eventName = "Verify User";
			Dictionary<string,object> parameters = new Dictionary<string,object>();
			parameters.Add("User Device ID", UserPrefs.DeviceUuid);
			Analytics.CustomEvent(eventName, parameters);
		}

		private string verificationCode() { return UIManagerGameScene.instance.vericationCodeInput.text;}
		#endregion

		#region USER PROFILE
		/// <summary>
		/// Validates the edited address, mobile and region. A null user stops the flow before any
		/// request.
		/// </summary>
		private void validateUpdate()
		{
			L.debug("UPDATE REGION", regionUpdate());
			UIManagerGameScene.instance.showProgressBar(string.Empty, true);
			User user = new ValidateData(addressUpdate(), mobileUpdate(), regionUpdate()).getValidUser(ValidationType.Update);
			if(user != null)
				StartCoroutine(getToken("update", user));
		}

		/// <summary>
		/// "true" moves on to redirectToAfterUpdate. "session_invalid" logs in again and repeats
		/// this call with the same user. Any other string is parsed as JSON for error_description.
		/// </summary>
		private IEnumerator update(String token, String endpoint, User user)
		{
			yield return StartCoroutine(apiCalls.update(token, endpoint, user, 
				(string value) => { responseToken = value; }
			));
			
			if(responseToken == null) {
				UIManagerGameScene.instance.displayPopupMessage("Server error.");
				UIManagerGameScene.instance.showProgressBar(string.Empty, false);
			}else if(responseToken.Equals(string.Empty)) {
				UIManagerGameScene.instance.showPopupWarningPanel("No internet connection. Please turn on your WIFI or data connection.");
				UIManagerGameScene.instance.showProgressBar(string.Empty, false);
			}else if(responseToken.Equals("true")) {
				redirectToAfterUpdate();
			}else if(responseToken.Equals("session_invalid")) {
				yield return StartCoroutine(login(token, endpoint, loginData(false), false, 
					(bool value) => { boolResponseToken = value; }
				));
				if(boolResponseToken) {
					yield return StartCoroutine(update(token, endpoint, user));
				} else {
					UIManagerGameScene.instance.showProgressBar(string.Empty, false);
				}
			}else{
				UIManagerGameScene.instance.showProgressBar(string.Empty, false);
				UIManagerGameScene.instance.displayPopupMessage(Utils.parseJson(responseToken, "error_description"));
			}
		}

		/// <summary>
		/// A changed mobile number is not saved yet: NeedToVerify becomes "true" and the
		/// verification panel opens, and verify saves the fields only after confirmMobile succeeds.
		/// Without a mobile change, the fields are saved at once.
		/// </summary>
		private void redirectToAfterUpdate()
		{
			if(isNewMobile()) {
				UIManagerGameScene.instance.showProgressBar(string.Empty, false);
				UIManagerGameScene.instance.editProfilePanel.SetActive(false);
				UserPrefs.NeedToVerify = "true";
				UIManagerGameScene.instance.showVerificationPanel();
			} else {
				updateDataInPrefs();
				UIManagerGameScene.instance.displayPopupMessage(GameConstant.UPDATE_PROFILE);
				UIManagerGameScene.instance.showProgressBar(string.Empty, false);
				UIManagerGameScene.instance.editProfilePanel.SetActive(false);
				L.debug("UPDATE PROCESS", "NEW");
			}
		}

		/// <summary>
		/// Copies the current edit-panel values into UserPrefs; the region is the text of the
		/// selected dropdown option.
		/// </summary>
		private void updateDataInPrefs()
		{
			UserPrefs.Address = addressUpdate();
			UserPrefs.Mobile = mobileUpdate();
			UserPrefs.Region = regionUpdate();
		}

		public void close(GameObject obj) { obj.SetActive(false); }
		/// <summary>
		/// A WinMoreC flag of 1 unloads GameScene and clears the flag. Otherwise, when the panel
		/// was opened from the about screen, the about sub-panels are restored and fromAbout is
		/// cleared; in any other case back() hides the about panel.
		/// </summary>
		public void closeAbout()
		{
			if(KMPrefs.GetInt("WinMoreC") == 1) {
				SceneManager.UnloadScene("GameScene");
				KMPrefs.SetInt("WinMoreC", 0);
			}else if(UIManagerGameScene.instance.fromAbout ) {		
				UIManagerGameScene.instance.showAboutContainerPanel(UIManagerGameScene.instance.mechanicsContainerPanel);
				UIManagerGameScene.instance.showAboutContainerPanel(UIManagerGameScene.instance.popContainerPanel);
				UIManagerGameScene.instance.fromAbout = false;
			} else {
				back(UIManagerGameScene.instance.aboutPanel);
			}
		}

		
		/// <summary>
		/// True fills the edit panel, including the formatted birthday and the dropdown index from
		/// ValidateData.getRegionIndex. False fills the summary with name, coupons and entries.
		/// </summary>
		private void displayUserProfile(Boolean isEdit)
		{
			L.debug(UserPrefs.Fullname);
			if(isEdit) {
				UIManagerGameScene.instance.nameTextEdit.text = UserPrefs.Fullname;
				UIManagerGameScene.instance.emailAddressText.text = UserPrefs.Email;
				UIManagerGameScene.instance.genderText.text = UserPrefs.Gender;
				UIManagerGameScene.instance.birthdateText.text = Utils.formatDateTime(UserPrefs.Birthday);
				UIManagerGameScene.instance.addressInputProfile.text = UserPrefs.Address;
				// The limit is raised to 12 while the stored number, with its spaces removed, is
				// assigned, then set back to 11 for later typing.
				UIManagerGameScene.instance.mobileNumberInputProfile.characterLimit = 12;
				UIManagerGameScene.instance.mobileNumberInputProfile.text = UserPrefs.Mobile.Replace(" ", string.Empty);
				UIManagerGameScene.instance.mobileNumberInputProfile.characterLimit = 11;
				L.debug(UserPrefs.Region);
				UIManagerGameScene.instance.regionDropDownEdit.value = ValidateData.getRegionIndex();
				UIManagerGameScene.instance.kmIdEdit.text = "Your KM ID is " + UserPrefs.KMID;
				
			} else {
				UIManagerGameScene.instance.nameText.text = UserPrefs.Fullname;
				UIManagerGameScene.instance.gmaCouponsText.text = UserPrefs.Coupons;
				UIManagerGameScene.instance.digitalEntriesText.text = UserPrefs.Entries;

			}
		}
		private string addressUpdate() { return UIManagerGameScene.instance.addressInputProfile.text;}
		private string mobileUpdate() { return UIManagerGameScene.instance.mobileNumberInputProfile.text;}
		private string regionUpdate() { return UIManagerGameScene.instance.regionDropDownEdit.options[UIManagerGameScene.instance.regionDropDownEdit.value].text;}

		/// <summary>
		/// Combines the stored gender and birthday with the edited mobile, address and region.
		/// </summary>
		private Dictionary<string, string> updateData() {
			Dictionary<string, string> updateData = new Dictionary<string, string>();
			updateData.Add("gender", UserPrefs.Gender);
			updateData.Add("mobile", mobileUpdate());
			updateData.Add("birthday", UserPrefs.Birthday);
			updateData.Add("address", addressUpdate());
			updateData.Add("region", regionUpdate());
			return updateData;
		}
		#endregion

		#region RESEND CODE AND ACCOUNT COUPONS
		/// <summary>
		/// Any reply that is neither null nor empty counts as success and shows RESEND_CODE; the
		/// progress bar is hidden after every outcome.
		/// </summary>
		private IEnumerator resendCode(String token, String endpoint)
		{
			yield return StartCoroutine(apiCalls.resendCode(token, endpoint, 
				(string value) => { responseToken = value; }
			));
			
			if(responseToken == null) {
				UIManagerGameScene.instance.displayPopupMessage("Server error.");
			}else if(responseToken.Equals(string.Empty)) {
				UIManagerGameScene.instance.showPopupWarningPanel("No internet connection. Please turn on your WIFI or data connection.");
			}else{ 
				UIManagerGameScene.instance.displayPopupMessage(GameConstant.RESEND_CODE);
			}
			UIManagerGameScene.instance.showProgressBar(string.Empty, false);
		}
		#endregion

		#region POWER UPS AND EXCHANGING
		/// <summary>
		/// Null, empty and "session_invalid" replies are dropped without a message or retry. Only
		/// other replies are saved and pushed to the store GUI.
		/// </summary>
		private IEnumerator getPowerUpList(String token, String endpoint)
		{
			yield return StartCoroutine(apiCalls.powerUpList(token, endpoint, 
				(string value) => { responseToken = value; }
			));
			
			if(responseToken == null) {
			}else if(responseToken.Equals(string.Empty)) {
			}else if(responseToken.Equals("session_invalid")) {
			}else{
				L.debug("RESPONSE VALUE: " + responseToken);
				savePowerUpsPrefs(responseToken);
				updateKMStoreGUI();
			}
		}

		/// <summary>
		/// Expects a JSON array of objects with code, value and name. For example,
		/// {"code":"PU01","value":5,"name":"X"} stores the int PU01 = 5 and the string PU01_name =
		/// "X" in KMPrefs.
		/// </summary>
		private void savePowerUpsPrefs(string response) {
			JSONNode node = JSONNode.Parse(response);
			for(int i = 0; i < node.Count; i++) {
				L.debug("PU: " + i + node[i]["code"].ToString());
				L.debug("PU: " + i + node[i]["value"].ToString());
				KMPrefs.SetInt(node[i]["code"], node[i]["value"].AsInt);
				KMPrefs.SetString(node[i]["code"] + "_name", node[i]["name"]);
			}
		}

		/// <summary>
		/// The progress bar is hidden as soon as the reply arrives, before branching. A
		/// "kmcode_invalid" reply shows the same text as a server error. "session_invalid" logs in
		/// and repeats the claim, and any other reply is parsed for code, discount and valid_on.
		/// </summary>
		private IEnumerator kmCodeClaim(String token, String endpoint, String kmCode)
		{
			yield return StartCoroutine(apiCalls.claimKMCode(token, endpoint, kmCode, 
				(string value) => { responseToken = value; }
			));
			UIManagerGameScene.instance.showProgressBar(string.Empty, false);
			
			if(responseToken == null) {
				KMStoreGUI.instance.showMessagePanel("OOOPS", "Server error.");
			}else if(responseToken.Equals(string.Empty)) {
				KMStoreGUI.instance.showMessagePanel("OOOPS", "No internet connection. Please turn on your WIFI or data connection.");
				KMStoreGUI.instance.kmCodeInput.text = string.Empty;
			}else if(responseToken.Equals("kmcode_invalid")) {
				L.debug("RESPONSE VALUE: " + responseToken);
				KMStoreGUI.instance.kmCodeInput.text = string.Empty;
				KMStoreGUI.instance.showMessagePanel("OOOPS", "Server error.");
			}else if(responseToken.Equals("validation_error")) {
				KMStoreGUI.instance.showMessagePanel("OOOPS", "Input a valid KM Code to be able to claim it.");
				KMStoreGUI.instance.kmCodeInput.text = string.Empty;
			}else{
				if(responseToken.Equals("session_invalid")) {
					yield return StartCoroutine(login(token, endpoint, loginData(false), false, 
						(bool value) => { boolResponseToken = value; }
					));
					if(boolResponseToken)
						yield return StartCoroutine(kmCodeClaim(token, endpoint, kmCode));
				} else {
					L.debug("RESPONSE VALUE: " + responseToken);
					JSONNode kmCodeNumbers = JSONNode.Parse(responseToken);
					KMPrefs.SetString ("PromoCode", kmCodeNumbers["code"]);
					KMPrefs.SetInt("CodeDiscount", kmCodeNumbers["discount"].AsInt);
					PowerUp.PromoValidity = kmCodeNumbers["valid_on"];
					KMStoreGUI.instance.successStatsPopUp();
					KMStoreGUI.instance.kmCodeInput.text = string.Empty;
				}
			}
		}

		/// <summary>
		/// Public so other scripts can refresh the displayed prices and the power-up names and
		/// descriptions.
		/// </summary>
		public void updateKMStoreGUI() {
			KMStoreGUI.instance.showPowerUpCost(PowerUp.ItemOnePrice, PowerUp.ItemTwoPrice, PowerUp.ItemThreePrice);
			KMStoreGUI.instance.showPowerUpNameAndDes();
		}

		/// <summary>
		/// Each outcome hides the store progress bar, except a retry after a successful re-login,
		/// where the nested call hides it. A successful reply holds the new coupon balance and the
		/// owned counts under powerups for PU01, PU02 and PU03.
		/// </summary>
		private IEnumerator buyPU(String token, 
		                          			String endpoint, 
		                          			String puCode,
		                          			int numCoupons,
		                          			String discountCode)
		{
			yield return StartCoroutine(apiCalls.buyPU(token, endpoint, 
			                                           puCode, 
			                                           numCoupons, 
			                                           discountCode,
				(string value) => { responseToken = value; }
			));

			L.debug( "Buy API response: " + responseToken);

			if(responseToken == null) {
				KMStoreGUI.instance.showMessagePanel("OOOPS", "Server error.");
				KMStoreGUI.instance.showProgressBar(false);
			}else if(responseToken.Equals(string.Empty)) {
				KMStoreGUI.instance.showMessagePanel("OOOPS", "No internet connection. Please turn on your WIFI or data connection.");
				KMStoreGUI.instance.showProgressBar(false);
			}else if(responseToken.Equals("session_invalid")) {
				yield return StartCoroutine(login(token, endpoint, loginData(false), false, 
					(bool value) => { boolResponseToken = value; }
				));
				if(boolResponseToken) {
					yield return StartCoroutine(buyPU(token, endpoint, puCode, numCoupons, discountCode));
				} else {
					KMStoreGUI.instance.showProgressBar(false);
				}
			}else if(responseToken.Equals("coupons_insufficient")) {
				KMStoreGUI.instance.showMessagePanel("OOOPS", "You do not have enough GMA coupons to exchange. \n Please collect more GMA coupons.");
				KMStoreGUI.instance.showProgressBar(false);
			}else{
				KMStoreGUI.instance.showProgressBar(false);
				JSONNode buyPU = JSONNode.Parse(responseToken);
				UserPrefs.Coupons = buyPU["coupons"];
				// numCoupons is shown as the cost of the purchase.
				KMStoreGUI.instance.successBuy(getItemName(puCode), numCoupons.ToString());
				PowerUp.ItemOneCount = buyPU["powerups"]["PU01"].AsInt;
				PowerUp.ItemTwoCount = buyPU["powerups"]["PU02"].AsInt;
				PowerUp.ItemThreeCount = buyPU["powerups"]["PU03"].AsInt;
				KMStoreGUI.instance.displayPowerupCount();
			}
		}

		/// <summary>
		/// Maps a power-up code to its display name; any unknown code gets the generic "Power Up".
		/// </summary>
		private string getItemName(string puCode) {
			if(puCode.Equals("PU01")) {
				return PowerUp.ItemOneName;
			} else if(puCode.Equals("PU02")) {
				return PowerUp.ItemTwoName;
			} else if(puCode.Equals("PU03")) {
				return PowerUp.ItemThreeName;
			}else{
				return "Power Up";
			}
		}
		#endregion
		#region SUBMIT ENTRIES AND LOGOUT
		/// <summary>
		/// Each date string is parsed with DateTime.TryParse. If parsing fails, the raw string and
		/// its message are copied into GameConstant and DateTime.MaxValue is used instead, so Now
		/// compares as earlier (-1) and that reminder can never trigger.
		/// </summary>
		private void comparePromoDates() {
			DateTime lastWeek;
			lastWeekDateParsed = DateTime.TryParse(GameConstant.DATE_BEFORE_END, out lastWeek);
			
			int resultLastWeek;
			if(lastWeekDateParsed) {
				resultLastWeek = DateTime.Now.CompareTo(lastWeek);
			}
			else {
				GameConstant.LastWeekPromo = GameConstant.DATE_BEFORE_END;
				lastWeek = DateTime.MaxValue;
				resultLastWeek = DateTime.Now.CompareTo(lastWeek);
				GameConstant.LastWeekMsg = GameConstant.MSG_BEFORE_END;
			}

			L.debug("last week : "+ resultLastWeek);

			L.debug("last week : " + DateTime.Now.ToString());

			DateTime endWeek;
			promoEndDateParsed = DateTime.TryParse(GameConstant.DATE_PROMO_END, out endWeek);
			
			int resultEnd;
			if(promoEndDateParsed) {
				resultEnd = DateTime.Now.CompareTo(endWeek);
			}
			else {
				GameConstant.EndWeekPromo = GameConstant.DATE_PROMO_END;
				endWeek = DateTime.MaxValue;
				resultEnd = DateTime.Now.CompareTo(endWeek);
				GameConstant.EndWeekMsg = GameConstant.MSG_END_PROMO;
			}


			// Past the last-week date but before the end date shows the last-week reminder, and
			// past the end date shows the end reminder; neither one submits. When Now equals the
			// end date exactly, resultEnd is 0, so neither branch matches and submission starts.
			if(resultLastWeek > 0 && resultEnd < 0) {
				L.debug("compare date resultLastWeek");
				UIManagerGameScene.instance.showReminderPanel(GameConstant.LastWeekMsg);
			}else if(resultEnd > 0) {
				L.debug("compare date resultEnd");
				UIManagerGameScene.instance.showReminderPanel(GameConstant.EndWeekMsg);
			}else {
				L.debug("compare date else");
				UIManagerGameScene.instance.showProgressBar(string.Empty, true);
				StartCoroutine(getToken("submit_entries"));
			}
		}

		/// <summary>
		/// Sends the SHA-1 of signature() with the encrypted player data. On success the
		/// unsubmitted counters are cleared and the raw reply is returned through result. Each
		/// failure returns an empty string after showing its message, and "session_invalid" logs in
		/// again and repeats the call.
		/// </summary>
		private IEnumerator submitEntries(String token, string endpoint, System.Action<string> result)
		{
			yield return StartCoroutine(apiCalls.submitEntries(
				token, 
				endpoint, 
				Sha1Crypt.sha1Encrypt(signature()),
				encryptData(getPlayerData()),
				(string value) => { responseToken = value; }
			));
			
			L.debug("ENCRYPTED SIGNATURE", Sha1Crypt.sha1Encrypt(signature()));
			L.debug("PLAYER DATA", getPlayerData());
			L.debug("ENCRYPTED PLAYER DATA", encryptData(getPlayerData()));
			if(responseToken == null) {
				UIManagerGameScene.instance.displayPopupMessage("Server error.");
				UIManagerGameScene.instance.showProgressBar(string.Empty, false);
				result(string.Empty);
			}else if(responseToken.Equals(string.Empty)) {
				UIManagerGameScene.instance.showPopupWarningPanel("No internet connection. Please turn on your WIFI or data connection.");
				UIManagerGameScene.instance.showProgressBar(string.Empty, false);
				result(string.Empty);
			}else if(responseToken.Equals("session_invalid")) {
				yield return StartCoroutine(login(token, endpoint, loginData(false), false, 
					(bool value) => { boolResponseToken = value; }
				));
				if(boolResponseToken) {
					yield return StartCoroutine(submitEntries(token, endpoint, result));
				} else {
					UIManagerGameScene.instance.showProgressBar(string.Empty, false);
					result(string.Empty);
				}
			}else{
				L.debug("SUBMIT ENTRIES RESPONSE", responseToken);
				clearUnsubmitted();
				L.debug("DECRYPT SUBMIT ENTRIES RESPONSE", decryptData(cleanStringData(responseToken)));
				result(responseToken);
			}
		}

		/// <summary>
		/// Removes every backslash and double quote, so a JSON-quoted, slash-escaped Base64 reply
		/// becomes plain Base64 for decryptData.
		/// </summary>
		private String cleanStringData(String data) {
			return data.Replace("\\", string.Empty).Replace("\"", string.Empty);
		}

		/// <summary>
		/// Concatenates the key, the session key from login, the device id and the encrypted player
		/// data. The data is encrypted again here, so the signature matches the sent payload only
		/// if encryptData yields the same text for the same input.
		/// </summary>
		private string signature() {
			return ENCRYPTION_KEY + UserPrefs.SessionKey + UserPrefs.DeviceUuid + encryptData(getPlayerData());
		}
		
		/// <summary>
		/// Most fields are sent as quoted strings, and watched_videos is a quoted string that holds
		/// a bracketed list. With no positive entries, coupons and entries go as zeros and entries
		/// is [0]. Otherwise, today's date pairs with the unsubmitted coupons, and each positive
		/// key from 701 to 704 adds a [date,key,count] item.
		/// </summary>
		private string getPlayerData() {
			StringBuilder jsonString = new StringBuilder ();

			if(int.Parse(entriesTotalCount()) == 0) {
				jsonString.Append("{\"highest_level\":\"" + PlayerPrefs.GetInt("HighestLevel").ToString());
				jsonString.Append("\",\"current_lives\":\"" + KMPrefs.GetString("lives"));
				jsonString.Append("\",\"account_lives\":\"" + KMPrefs.GetString("lives"));
				jsonString.Append("\",\"watched_videos\":\"");
				jsonString.Append("[");
				jsonString.Append(KMPrefs.GetInt("del") + ",");
				jsonString.Append(KMPrefs.GetInt("zonrox")+ ",");
				jsonString.Append(KMPrefs.GetInt("aji") + ",");
				jsonString.Append(KMPrefs.GetInt("sting") + ",");
				jsonString.Append(KMPrefs.GetInt("mechanics") + "]");
				jsonString.Append("\",\"total_coupons\":\"0");
				jsonString.Append("\",\"total_entries\":\"0");
				jsonString.Append("\",\"powerups\":{\"PU01\":" + PowerUp.ItemOneCount.ToString() + ",\"PU02\":" + PowerUp.ItemTwoCount.ToString() + ",\"PU03\":" + PowerUp.ItemThreeCount.ToString() + "}");
				jsonString.Append(",\"entries\":[0]}");
				L.debug("SUBMIT: " + jsonString.ToString());
				return jsonString.ToString();
			} else {
				jsonString.Append("{\"highest_level\":\"" + PlayerPrefs.GetInt("HighestLevel").ToString());
				jsonString.Append("\",\"current_lives\":\"" + KMPrefs.GetString("lives"));
				jsonString.Append("\",\"account_lives\":\"" + KMPrefs.GetString("lives"));
				jsonString.Append("\",\"watched_videos\":\"");
				jsonString.Append("[");
				jsonString.Append(KMPrefs.GetInt("del") + ",");
				jsonString.Append(KMPrefs.GetInt("zonrox")+ ",");
				jsonString.Append(KMPrefs.GetInt("aji")+ ",");
				jsonString.Append(KMPrefs.GetInt("sting") + ",");
				jsonString.Append(KMPrefs.GetInt("mechanics") + "]");
				jsonString.Append("\",\"total_coupons\":\"" + UserPrefs.UnsubmittedCoupons);
				jsonString.Append("\",\"total_entries\":\"" + entriesTotalCount());
				jsonString.Append("\",\"powerups\":{\"PU01\":" + PowerUp.ItemOneCount.ToString() + ",\"PU02\":" + PowerUp.ItemTwoCount.ToString() + ",\"PU03\":" + PowerUp.ItemThreeCount.ToString() + "}");
				jsonString.Append(",\"coupons\":[[\"" + System.DateTime.Now.ToString("yyyy-MM-dd") + "\",\"" + UserPrefs.UnsubmittedCoupons + "\"]]");
				jsonString.Append(",\"entries\":[");
				int count = 0;
				for(int i = 701; i < 705; i++) {
					if(KMPrefs.GetInt(i.ToString()) > 0) {
						count++;
						jsonString.Append("[\"");
						jsonString.Append(System.DateTime.Now.ToString("yyyy-MM-dd"));
						jsonString.Append("\",");
						jsonString.Append(i);
						jsonString.Append(",");
						jsonString.Append(KMPrefs.GetInt(i.ToString()));
						jsonString.Append("]");
						// Commas go between items only: with 701 = 2 and 703 = 1, entriesCount()
						// is 2, so a comma follows the first item (count 1) and not the second,
						// giving [[d,701,2],[d,703,1]].
						if(entriesCount() > 1 && count < entriesCount()) {
							jsonString.Append(",");
						}
					}
				}
				jsonString.Append("]}");
				L.debug("SUBMIT: " + jsonString.ToString());
				return jsonString.ToString();
			}
		}

		/// <summary>
		/// Counts how many of the keys 701 to 704 hold a positive value.
		/// </summary>
		private int entriesCount() {
			int entriesCount = 0;
			for(int i = 701; i < 705; i++) {
				if(KMPrefs.GetInt(i.ToString()) > 0) {
					entriesCount++;
				}
			}
			return entriesCount;
		}

		/// <summary>
		/// Sums only the positive values of keys 701 to 704 and returns the sum as a string; for
		/// example, 2 and 1 give "3". getPlayerData parses this back to test for zero.
		/// </summary>
		private string entriesTotalCount() {
			int entriesCount = 0;
			for(int i = 701; i < 705; i++) {
				if(KMPrefs.GetInt(i.ToString()) > 0) {
					entriesCount+= KMPrefs.GetInt(i.ToString());
				}
			}
			return entriesCount.ToString();
		}

		#endregion

		/// <summary>
		/// Hides the given panel and returns to the login panel when fromLogin is set, clearing
		/// that flag, or to the menu panel otherwise.
		/// </summary>
		public void back(GameObject obj) {
			if(UIManagerGameScene.instance.fromLogin) {
				obj.SetActive(false);
				UIManagerGameScene.instance.loginPanel.SetActive(true);
				UIManagerGameScene.instance.fromLogin = false;
			}else
			{
				obj.SetActive(false);
				UIManagerGameScene.instance.menuPanel.SetActive(true);
			}
		}

		/// <summary>
		/// An empty edit field counts as not new. Otherwise the test is an exact string match
		/// against the stored UserPrefs.Mobile.
		/// </summary>
		private bool isNewMobile() 
		{
			L.debug("COMPARE MOBILE", mobileUpdate() + " " + UserPrefs.Mobile);
			if(mobileUpdate ().Equals (string.Empty)) {
				return false;
			} else if(mobileUpdate().Equals(UserPrefs.Mobile)){//is not new mobile
				return false;
			}
			return true;
		}

		/// <summary>
		/// Toggle handler: switching male on turns female off. Switching it off changes nothing, so
		/// both toggles can be off and getGender then returns "Select gender".
		/// </summary>
		public void enableMale(bool enable)
		{
			if(enable) {
				UIManagerGameScene.instance.femaleToggle.isOn = false;
			}
		}
		public void enableFemale(bool enable)
		{
			if(enable) {
				UIManagerGameScene.instance.maleToggle.isOn = false;
			}
		}

		#region LOGOUT
		/// <summary>
		/// Analytics go first, while UserPrefs still hold the device id it reads. Then the stored
		/// user and entries are cleared, the profile panel is closed, and the profile and login
		/// buttons are swapped.
		/// </summary>
		private void logout() {
			sendLogoutAnalytics();
			UserPrefs.deleteUserPrefs();
			Data.clearEntries();
			back(UIManagerGameScene.instance.userProfilePanel);
			UIManagerGameScene.instance.showProgressBar(string.Empty, false);
			UIManagerGameScene.instance.enableButton(UIManagerGameScene.instance.goToUserProfileBtn, false);
			UIManagerGameScene.instance.enableButton(UIManagerGameScene.instance.goToLoginBtn, true);
			UIManagerGameScene.instance.removeLogoutPopup();
		}

		private void sendLogoutAnalytics() 
		{
			string eventName = "App Log out ";
			Dictionary<string,object> parameters = new Dictionary<string,object>();
			parameters.Add("User Device ID", UserPrefs.DeviceUuid);
			Analytics.CustomEvent(eventName, parameters);
		}
		#endregion

		#region General Functions
		/// <summary>
		/// Expects the decrypted JSON to hold level, coupons, total_entries and lives. The
		/// unsubmitted coupons shown here were already reset to "0" by clearUnsubmitted inside
		/// submitEntries.
		/// </summary>
		private void saveSubmitResponse(String response) {
			L.debug("SAVING DECRYPTED SUBMIT ENTRIES", response);
			UserPrefs.Level = Utils.parseJson(response, "level");
			UserPrefs.Coupons= Utils.parseJson(response, "coupons");
			UserPrefs.Entries= Utils.parseJson(response, "total_entries");
			
			UIManagerGameScene.instance.profileSubmittedEntriesText.text = UserPrefs.Entries;
			UIManagerGameScene.instance.unsubmittedCoupons.text = UserPrefs.UnsubmittedCoupons;
			
			saveLives(response);
			Data.clearEntries();
			UIManagerGameScene.instance.showProgressBar(string.Empty, false);
			UIManagerGameScene.instance.showSubmittedEntries();
		}
		
		private void saveLives(String response) {
			UserPrefs.Lives = Utils.parseJson(response, "lives");
		}

		/// <summary>
		/// Encrypts with the UTF-8 bytes of the fixed key and IV and returns the ciphertext as
		/// Base64.
		/// </summary>
		private string encryptData(String data) {
			UTF8Encoding encoding = new System.Text.UTF8Encoding();
			RijndaelCrypt rijCrypt = new RijndaelCrypt();
			string base64Data = System.Convert.ToBase64String(
				rijCrypt.EncryptStringToBytes(data, encoding.GetBytes(ENCRYPTION_KEY), encoding.GetBytes(INITIALIZATION_VECTOR)));
			
			return base64Data;
		}
		
		/// <summary>
		/// Reverses encryptData. Convert.FromBase64String throws a FormatException if the cleaned
		/// reply is not valid Base64.
		/// </summary>
		private string decryptData(string data) {
			UTF8Encoding encoding = new System.Text.UTF8Encoding();
			RijndaelCrypt rijCrypt = new RijndaelCrypt();
			string decryptedString = rijCrypt.DecryptStringFromBytes(
				System.Convert.FromBase64String(data), encoding.GetBytes(ENCRYPTION_KEY), encoding.GetBytes(INITIALIZATION_VECTOR));
			
			return decryptedString;
		}

		/// <summary>
		/// Runs only after the server accepted the submission, and resets both unsubmitted counters
		/// and the earned-entries text before the submit button is re-checked.
		/// </summary>
		private void clearUnsubmitted() {
			UserPrefs.UnsubmittedCoupons = "0";
			UserPrefs.UnsubmittedEntries = "0";
			
			UIManagerGameScene.instance.profileEarnedEntriesText.text = "0";
			UIManagerGameScene.instance.checkSubmitButton();
		}
		#endregion

		public void showDropdownLabel() {
			UIManagerGameScene.instance.dropdownTitle.text = string.Empty;
			UIManagerGameScene.instance.dropdownLabel.SetActive(true);
		}

		public void resetDropdownList() {
			UIManagerGameScene.instance.resetDropdown(true);
		}

		public void redirectForForceUpdate() {
			Application.OpenURL("https://market.android.com/details?id=com.example.promogame");
		}
		
		/// <summary>
		/// Flips the male toggle from a separate button; the mutual exclusion lives in enableMale.
		/// </summary>
		public void maleBtnClick() {
			if(UIManagerGameScene.instance.maleToggle.isOn) {
				UIManagerGameScene.instance.maleToggle.isOn = false;
			} else {			
				UIManagerGameScene.instance.maleToggle.isOn = true;
			}
		}

		public void femaleBtnClick() {
			if(UIManagerGameScene.instance.femaleToggle.isOn) {
				UIManagerGameScene.instance.femaleToggle.isOn = false;
			} else {			
				UIManagerGameScene.instance.femaleToggle.isOn = true;
			}
		}

		public void tacBtnClick() {
			if(UIManagerGameScene.instance.tacToggle.isOn) {
				UIManagerGameScene.instance.tacToggle.isOn = false;
			} else {			
				UIManagerGameScene.instance.tacToggle.isOn = true;
			}
		}

		/// <summary>
		/// Starts the full-screen movie with hidden controls, then yields a 0.01-second wait before
		/// verify goes on to login.
		/// </summary>
		private IEnumerator playPop() {
			Handheld.PlayFullScreenMovie("pop_plug.mp4", Color.black, FullScreenMovieControlMode.Hidden, FullScreenMovieScalingMode.AspectFill);
			yield return new WaitForSeconds(0.01f);
		}
	}
}
