/*
 * Wraps the game's HTTP API in Unity coroutines that POST url-encoded WWWForm bodies and report
 * the outcome through an Action<string> callback rather than a return value. oAuth requests a
 * client-credentials token from a fixed token URL. The other public methods take a token and a
 * base endpoint, build their body with a matching private form helper and send it with headers
 * from header(). Each request that is sent resets the shared elapsedTime field and yields every
 * frame until the WWW finishes or 30 seconds of game time pass. It then maps the response to a
 * string: null on timeout or an unrecognised error, and otherwise the body, a parsed field,
 * string.Empty or a known error code. Several forms read the session key, email or mobile from
 * UserPrefs, so those values must be saved before the calls that send them.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;
using ICSharpCode.SharpZipLib.Zip;
using System.Text;

namespace Alnovio.PossibleGame{
	/// <summary>
	/// The public methods return IEnumerator, so their bodies only run when the iterator is
	/// stepped, for example by a MonoBehaviour's StartCoroutine; calling one directly sends
	/// nothing.
	/// </summary>
	public class ApiCalls{

	/// <summary>
	/// Seconds the current request has waited. Every request method sets it to 0 before polling, so
	/// all methods on one instance use this same counter.
	/// </summary>
	private float elapsedTime;
	/// <summary>
	/// Timeout limit compared against elapsedTime. Because elapsedTime sums Time.deltaTime, this is
	/// scaled game time: at Time.timeScale 0.5 it spans about 60 real seconds.
	/// </summary>
	private float THIRTY_SECONDS = 30.0F;
	public ApiCalls(){}

		public IEnumerator oAuth(Action<string> result){
		if(!hasInternetConnection()){
		L.debug("REGISTER","No internet connection. Please turn on your WIFI or data connection.");
		UIManagerGameScene.instance.showPopupWarningPanel("No internet connection. Please turn on your WIFI or data connection.");
		UIManagerGameScene.instance.showProgressBar(string.Empty,false);
		// Nothing follows inside this branch, so the coroutine ends right after the callback.
		result(string.Empty);}
		else
		{
		L.debug("REGISTER","HAS INTERNET CONNECTION");
		L.debug("OAUTH: OAUTH method access.");
		// The headers are built from this same form so that they describe the body being posted.
		WWWForm postData = oAuthForm ();
		// The token URL is fixed here and does not use any endpoint argument.
		WWW www = new WWW ("https://oauth2.gameapi.example/v2/oauth/token/request", postData.data, oAuthHeader(postData));
        elapsedTime = 0f;
			// Polls once per frame. At 60 fps each step adds about 0.0167 s, so the 30-second
			// limit is reached after roughly 1800 frames.
			while (!www.isDone) {
				elapsedTime += Time.deltaTime;
				if(elapsedTime >= THIRTY_SECONDS) break;
				yield return null;
			}
			if(!www.isDone)
			{
			L.debug("Connection Failed");
			www.Dispose();
			result(null);
			yield break;
			}

			// The request has already finished at this point; this yield hands control back once
			// more before the response is read.
			yield return www;

		    if(hasReturnedData(www)){
		    L.debug("OAUTH Ok!: "+www.data);
		    result(www.data);
		    }else{
		    L.debug("WWW Error: "+www.error);
		    L.debug("OAUTH Ok!: "+www.text);
		    result(null);
		    }
		}
		}

		/// <summary>
		/// Returns false only when Unity reports NotReachable. Any carrier or local network counts
		/// as reachable, so a true result does not show that the server answers.
		/// </summary>
		private bool hasInternetConnection(){
		if(Application.internetReachability==NetworkReachability.NotReachable){
		return false;
		}else{
		return true;
		}
		}

		/// <summary>
		/// Starts from the form's own headers, forces the url-encoded Content-Type, then adds the
		/// X-API-KEY header. It also adds a Basic Authorization header: "Basic " plus the Base64 of
		/// the client id and client secret joined by a colon.
		/// </summary>
		private Dictionary<string,string> oAuthHeader(WWWForm form){
		Dictionary<string,string> headers = form.headers;
		headers["Content-Type"] = "application/x-www-form-urlencoded";

		L.debug("oAuthHeader()", "Default");

		headers["X-API-KEY"] = "YOUR_API_KEY";
		headers["Authorization"] = "Basic " + Base64Encode("YOUR_CLIENT_ID:YOUR_CLIENT_SECRET");

		L.debug("oAuthHeader()", "Authorization header set");

		return headers;
		}

		/// <summary>
		/// UTF-8 bytes, then standard Base64. For example, "ab:cd" becomes the bytes 61 62 3A 63 64
		/// and then "YWI6Y2Q=".
		/// </summary>
		private String Base64Encode(String plainText) {
		    var plainTextBytes = System.Text.Encoding.UTF8.GetBytes(plainText);
		    return Convert.ToBase64String(plainTextBytes);
		}

		/// <summary>
		/// The token request body carries only grant_type=client_credentials; the credentials
		/// travel in the headers.
		/// </summary>
		private WWWForm oAuthForm(){
		WWWForm form = new WWWForm();
		form.AddField("grant_type","client_credentials");
		return form;
		}

		//register
		public IEnumerator register(string token, string endpoint, User data, Action<string> result){
		// Registers an account. On success the callback gets the value Utils.parseJson reads under
		// "success", not the whole body. On failure, an empty body gives string.Empty,
		// validation_error and account_exists pass the raw error body so the caller can read its
		// details, and any other error gives null.
		WWWForm postData = registerForm(token,data);
		// The path is appended with no separator, so the endpoint must end with "/", as in a base
		// ending in "/" followed by "api/v1/account/register".
		WWW www = new WWW (endpoint+"api/v1/account/register", postData.data, header(postData));
		// The counter must be reset here because the previous request on this instance leaves it
		// at its last value.
		elapsedTime = 0f;
			while (!www.isDone) {
				elapsedTime += Time.deltaTime;
				if(elapsedTime >= THIRTY_SECONDS) {
					break;
				}
				yield return null;
			}
			if(!www.isDone)
			{
			L.debug("Connection Failed");
			www.Dispose();
			result(null);
			yield break;
			}

			yield return www;

	    if(hasReturnedData(www)){
	    L.debug("REGISTER Ok!: "+www.data);
	    result(Utils.parseJson(www.text,"success"));
	    }else{
	    L.debug("WWW Error: "+www.text);
	    L.debug("WWW Error: "+Utils.parseJson(www.text,"description"));

	    if(www.text.Equals(string.Empty)){
		    result(string.Empty);
		    }else if(Utils.parseJson(www.text,"error").Equals("validation_error")){
	        result(www.text);
		    }else if(Utils.parseJson(www.text,"error").Equals("account_exists")){
		    result(www.text);
		    }else{
		    result(null);
		    }
	    }
		}

		/// <summary>
		/// Headers for every endpoint call: the form's own headers with Content-Type forced to
		/// url-encoded. Unlike oAuthHeader, this adds no API key or Authorization header; these
		/// calls send the token as a form field instead.
		/// </summary>
		private Dictionary<string,string> header(WWWForm form){
		Dictionary<string,string> headers = form.headers;
		headers["Content-Type"] = "application/x-www-form-urlencoded";
		return headers;
		}

		/// <summary>
		/// Sends the full profile. The birthday comes from the user.birthday() method, while every
		/// other field is read directly from the User.
		/// </summary>
		private WWWForm registerForm(string token, User user){
		WWWForm form = new WWWForm();
		form.AddField("token",token);
		form.AddField("firstname", user.firstname);
		form.AddField("middlename", user.middlename);
		form.AddField("lastname", user.lastname);
		form.AddField("gender", user.gender);
		form.AddField("email", user.email);
		form.AddField("mobile", user.mobile);
		form.AddField("birthday", user.birthday());
		form.AddField("address", user.address);
		form.AddField("region", user.region);
		return form;
		}

		//activate
		public IEnumerator activate(string token, string endpoint, User user, string pinCode, Action<string> result){
		// Activates an account with the PIN. Success reports the parsed "success" value. An empty
		// body gives string.Empty, kmid_invalid passes the raw error body, and any other error or
		// a timeout gives null.
		WWWForm postData = activateForm(token,user,pinCode);
		WWW www = new WWW (endpoint+"api/v1/account/activate", postData.data, header(postData));
		elapsedTime = 0f;
			while (!www.isDone) {
				elapsedTime += Time.deltaTime;
				if(elapsedTime >= THIRTY_SECONDS) {
					break;
				}
				yield return null;
			}
			if(!www.isDone)
			{
			L.debug("Connection Failed");
			www.Dispose();
			result(null);
			yield break;
			}

			yield return www;

	    if(hasReturnedData(www)){
	    L.debug("ACTIVATE Ok!: "+www.data);

	    result(Utils.parseJson(www.text,"success"));
	    }else{
	    L.debug("WWW Error: "+www.error);
	    L.debug("WWW Error: "+www.text);
	    if(www.text.Equals(string.Empty)){
		    result(string.Empty);
		    }else if(Utils.parseJson(www.text,"error").Equals("kmid_invalid")){
	        result(www.text);
		    }else{
		    result(null);
		    }
	    }
		}

		/// <summary>
		/// The PIN is sent under the "kmid" key. Email and mobile identify which account it belongs
		/// to.
		/// </summary>
		private WWWForm activateForm(string token, User user, string pinCode){
		WWWForm form = new WWWForm();
		form.AddField("token",token);
		form.AddField("email", user.email);
		form.AddField("mobile", user.mobile);
		form.AddField("kmid", pinCode);

		return form;
		}

		//login
		public IEnumerator login(string token, string endpoint, User user, Action<string> result){
		// Logs in. Unlike register, success passes the whole response body. login_failed and
		// account_pending update the UI here and then report "error". An empty body gives
		// string.Empty, and other errors or a timeout give null.
		WWWForm postData = loginForm(token,user);
		WWW www = new WWW (endpoint+"api/v1/account/login", postData.data, header(postData));
		elapsedTime = 0f;
			while (!www.isDone) {
				elapsedTime += Time.deltaTime;
				if(elapsedTime >= THIRTY_SECONDS) {
					break;
				}
				yield return null;
			}
			if(!www.isDone)
			{
			L.debug("Connection Failed");
			www.Dispose();
			result(null);
			yield break;
			}

			yield return www;

	    if(hasReturnedData(www)){
	    L.debug("LOGIN Ok!: "+www.data);

	    result(www.text);
	    }else{
	    L.debug("WWW Error: "+www.text);
	      if(www.text.Equals(string.Empty)){
		    result(string.Empty);
		    }else if(Utils.parseJson(www.text,"error").Equals("login_failed") || 
		    Utils.parseJson(www.text,"error").Equals("account_pending")){
		    	// account_pending saves the user's contact details and swaps the menu for the
		    	// verification panel. login_failed shows the server's error_description in a popup
		    	// instead.
		    	if(Utils.parseJson(www.text,"error").Equals("account_pending")){ //open verification panel
		    	// resendCodeForm and confirmMobileForm take the email, and resendCodeForm also the
		    	// mobile, from UserPrefs rather than from arguments.
		    	UserPrefs.saveEmailAndMobile(user);
		        UIManagerGameScene.instance.showVerificationPanel();
		        UIManagerGameScene.instance.hideMenuPanel();
		        }else{//show error message
		        UIManagerGameScene.instance.displayPopupMessage(Utils.parseJson(www.text,"error_description"));
		        }
		        // Both handled cases report the same "error" string, so the caller cannot tell
		        // which panel the user now sees.
		        result("error");
	        
		    }else{
		    result(null);
		    }
	    }
		}

		/// <summary>
		/// Identifies the user by email and mobile, and the device by Unity's
		/// SystemInfo.deviceUniqueIdentifier.
		/// </summary>
		private WWWForm loginForm(string token, User user){
		WWWForm form = new WWWForm();
		form.AddField("token",token);
		form.AddField("uuid",SystemInfo.deviceUniqueIdentifier);
		form.AddField("email",user.email);
		form.AddField("mobile",user.mobile);

		return form;
		}

		//account/update
		public IEnumerator update(string token, string endpoint, User user, Action<string> result){
		// Updates the profile. Success reports the parsed "success" value. session_invalid is
		// reported as that literal, account_exists passes the raw error body, an empty body gives
		// string.Empty, and anything else gives null.
		WWWForm postData = updateForm(token,user);
		WWW www = new WWW (endpoint+"api/v1/account/update", postData.data, header(postData));
		elapsedTime = 0f;
			while (!www.isDone) {
				elapsedTime += Time.deltaTime;
				if(elapsedTime >= THIRTY_SECONDS) {
					break;
				}
				yield return null;
			}
			if(!www.isDone)
			{
			L.debug("Connection Failed");
			www.Dispose();
			result(null);
			yield break;
			}

			yield return www;

	    if(hasReturnedData(www)){
	    L.debug("UPDATE Ok!: "+www.data);

	    result(Utils.parseJson(www.text,"success"));
	    }else{
	    L.debug("WWW Error: "+www.text);
	    if(www.text.Equals(string.Empty)){
		    result(string.Empty);
		    }else if(Utils.parseJson(www.text,"error").Equals("session_invalid")){
	        result("session_invalid");
		    }else if(Utils.parseJson(www.text,"error").Equals("account_exists")){
		    result(www.text);
		    }else{
		    result(null);
		    }
	    }
		}

		/// <summary>
		/// The session key, gender and birthday come from UserPrefs, not from the User argument;
		/// only mobile, address and region come from user. Those UserPrefs values must therefore be
		/// stored before calling update.
		/// </summary>
		private WWWForm updateForm(string token, User user){
		WWWForm form = new WWWForm();
		form.AddField("session_key",UserPrefs.SessionKey);
		form.AddField("token",token);
		form.AddField("gender", UserPrefs.Gender); 
		form.AddField("mobile", user.mobile);
		form.AddField("birthday", UserPrefs.Birthday);
		form.AddField("address", user.address);
		form.AddField("region", user.region);
		return form;
		}

		//sponsors
		public IEnumerator sponsors(string token, string endpoint, Action<string> result){
		// Success passes the body unchanged. No error codes are recognised here: an empty body
		// gives string.Empty, and any error with a body, or a timeout, gives null.
		WWWForm postData = formWithToken(token);
		WWW www = new WWW (endpoint+"api/v1/sponsors/list", postData.data, header(postData));
		elapsedTime = 0f;
			while (!www.isDone) {
				elapsedTime += Time.deltaTime;
				if(elapsedTime >= THIRTY_SECONDS) break;
				yield return null;
			}
			if(!www.isDone)
			{
			L.debug("Connection Failed");
			www.Dispose();
			result(null);
			yield break;
			}

			yield return www;

	    if(hasReturnedData(www)){
	    L.debug("SPONSORS Ok!: "+www.data);

	    result(www.text);
	    }else{
	    L.debug("WWW Error: "+www.error);
	    if(www.text.Equals(string.Empty)){
		    result(string.Empty);
		    }else{
		    result(null);
		    }
	    }
		}

		/// <summary>
		/// The token-only body shared by sponsors, notifications, objectives, powerUpList, costumes
		/// and configs.
		/// </summary>
		private WWWForm formWithToken(string token){
		WWWForm form = new WWWForm();
		form.AddField("token",token);
		return form;
		}

		//notifications
		public IEnumerator notifications(string token, string endpoint, Action<string> result){
		// Result handling is the same as sponsors: the body on success, string.Empty on an empty
		// body, null otherwise.
		WWWForm postData = formWithToken(token);
		WWW www = new WWW (endpoint+"api/v1/notifications/list", postData.data, header(postData));
		elapsedTime = 0f;
			while (!www.isDone) {
				elapsedTime += Time.deltaTime;
				if(elapsedTime >= THIRTY_SECONDS) break;
				yield return null;
			}
			if(!www.isDone)
			{
			L.debug("Connection Failed");
			www.Dispose();
			result(null);
			yield break;
			}

			yield return www;

	    if(hasReturnedData(www)){
	    L.debug("NOTIFICATIONS Ok!: "+www.data);

	    result(www.text);
	    }else{
	    L.debug("WWW Error: "+www.error);
	    if(www.text.Equals(string.Empty)){
		    result(string.Empty);
		    }else{
		    result(null);
		    }
	    }
		}

		//objectives
		public IEnumerator objectives(string token, string endpoint, Action<string> result){
		// Same result mapping as sponsors, posted to the objectives list.
		WWWForm postData = formWithToken(token);
		WWW www = new WWW (endpoint+"api/v1/objectives/list", postData.data, header(postData));
		elapsedTime = 0f;
			while (!www.isDone) {
				elapsedTime += Time.deltaTime;
				if(elapsedTime >= THIRTY_SECONDS) break;
				yield return null;
			}
			if(!www.isDone)
			{
			L.debug("Connection Failed");
			www.Dispose();
			result(null);
			yield break;
			}

			yield return www;

	    if(hasReturnedData(www)){
	    L.debug("OBJECTIVES Ok!: "+www.text);

	    result(www.text);
	    }else{
	    L.debug("WWW Error: "+www.text);
	    if(www.text.Equals(string.Empty)){
		    result(string.Empty);
		    }else{
		    result(null);
		    }
	    }
		}

		//objective/submit
		public IEnumerator submitEntries(string token, string endpoint, string signature, string data, Action<string> result){
		// Submits entries. Success passes the body. session_invalid is reported as that literal,
		// an empty body gives string.Empty, and other errors or a timeout give null.
		WWWForm postData = submitEntriesForm(token,signature,data);
		WWW www = new WWW (endpoint+"api/v1/entries/submit", postData.data, header(postData));
		elapsedTime = 0f;

			while (!www.isDone) {
				elapsedTime += Time.deltaTime;
				if(elapsedTime >= THIRTY_SECONDS) break;
				yield return null;
			}
			if(!www.isDone)
			{
			L.debug("Connection Failed");
			www.Dispose();
			result(null);
			yield break;
			}

			yield return www;

	    if(hasReturnedData(www)){
	    L.debug("SUBMIT ENTRIES Ok!: "+www.text);

	    result(www.text);
	    }else{
	    L.debug("WWW Error: "+www.text);
	    if(www.text.Equals(string.Empty)){
		    result(string.Empty);
		    }else if(Utils.parseJson(www.text,"error").Equals("session_invalid")){
	        result("session_invalid");
		    }else{
		    result(null);
		    }
	    }
		}

		/// <summary>
		/// The signature and data strings are sent exactly as the caller passes them. The session
		/// key comes from UserPrefs and the device id from SystemInfo.
		/// </summary>
		private WWWForm submitEntriesForm(string token, string signature, string data){
		WWWForm form = new WWWForm();
		form.AddField("session_key",UserPrefs.SessionKey);
		form.AddField("token",token);
		form.AddField("uuid",SystemInfo.deviceUniqueIdentifier);
		form.AddField("signature",signature);
		form.AddField("data", data);
		return form;
		}

		//account info/get
		public IEnumerator accountDetails(string token, string endpoint, Action<string> result){
		// Fetches account details. It uses the same mapping as submitEntries: the body on success,
		// the literal session_invalid, string.Empty on an empty body, and null otherwise.
		WWWForm postData = accountDetailsForm(token);
		WWW www = new WWW (endpoint+"api/v1/account/get", postData.data, header(postData));
		elapsedTime = 0f;
			while (!www.isDone) {
				elapsedTime += Time.deltaTime;
				if(elapsedTime >= THIRTY_SECONDS) break;
				yield return null;
			}
			if(!www.isDone)
			{
			L.debug("Connection Failed");
			www.Dispose();
			result(null);
			yield break;
			}

			yield return www;

	    if(hasReturnedData(www)){
	    L.debug("ACCOUNT DETAILS Ok!: "+www.text);

	    result(www.text);
	    }else{
	    L.debug("WWW Error: "+www.text);
	    if(www.text.Equals(string.Empty)){
		    result(string.Empty);
		    }else if(Utils.parseJson(www.text,"error").Equals("session_invalid")){
	        result("session_invalid");
		    }else{
		    result(null);
		    }
	    }
		}

		/// <summary>
		/// Adds the stored session key, so the account lookup needs a saved session.
		/// </summary>
		private WWWForm accountDetailsForm(string token){
		WWWForm form = new WWWForm();
		form.AddField("session_key",UserPrefs.SessionKey);
		form.AddField("token",token);
		return form;
		}

		//powerups/list
		public IEnumerator powerUpList(string token, string endpoint, Action<string> result){
		// Lists power-ups. Success passes the body, session_invalid is reported as that literal,
		// an empty body gives string.Empty, and anything else gives null.
		WWWForm postData = formWithToken(token);
		WWW www = new WWW (endpoint+"api/v1/powerups/list", postData.data, header(postData));
		elapsedTime = 0f;
			while (!www.isDone) {
				elapsedTime += Time.deltaTime;
				if(elapsedTime >= THIRTY_SECONDS) break;
				yield return null;
			}
			if(!www.isDone)
			{
			L.debug("Connection Failed");
			www.Dispose();
			result(null);
			yield break;
			}

			yield return www;

	    if(hasReturnedData(www)){
	    L.debug("POWER UP!: "+www.text);

	    result(www.text);
	    }else{
	    L.debug("WWW Error: "+www.text);
	    if(www.text.Equals(string.Empty)){
		    result(string.Empty);
		    }else if(Utils.parseJson(www.text,"error").Equals("session_invalid")){
	        result("session_invalid");
		    }else{
		    result(null);
		    }
	    }
		}

		//avatars/list
		public IEnumerator costumes(string token, string endpoint, Action<string> result){
		// Posts to the avatars list and maps results the same way as powerUpList.
		WWWForm postData = formWithToken(token);
		WWW www = new WWW (endpoint+"api/v1/avatars/list", postData.data, header(postData));
		elapsedTime = 0f;
			while (!www.isDone) {
				elapsedTime += Time.deltaTime;
				if(elapsedTime >= THIRTY_SECONDS) break;
				yield return null;
			}
			if(!www.isDone)
			{
			L.debug("Connection Failed");
			www.Dispose();
			result(null);
			yield break;
			}

			yield return www;

	    if(hasReturnedData(www)){
	    L.debug("COSTUMES!: "+www.text);

	    result(www.text);
	    }else{
	    L.debug("WWW Error: "+www.text);
	    if(www.text.Equals(string.Empty)){
		    result(string.Empty);
		    }else if(Utils.parseJson(www.text,"error").Equals("session_invalid")){
	        result("session_invalid");
		    }else{
		    result(null);
		    }
	    }
		}

		//kmcodes/claim
		public IEnumerator claimKMCode(string token, string endpoint, string kmCode, Action<string> result){
		// Claims a code. Success passes the body. kmcode_invalid, validation_error and
		// session_invalid are each reported as their literal strings, an empty body gives
		// string.Empty, and anything else gives null.
		WWWForm postData = claimKMCodeForm(token,kmCode);
		WWW www = new WWW (endpoint+"api/v1/kmcodes/claim", postData.data, header(postData));
		elapsedTime = 0f;
			while (!www.isDone) {
				elapsedTime += Time.deltaTime;
				if(elapsedTime >= THIRTY_SECONDS) {
					break;
				}
				yield return null;
			}
			if(!www.isDone)
			{
			L.debug("Connection Failed");
			www.Dispose();
			result(null);
			yield break;
			}

			yield return www;

	    if(hasReturnedData(www)){
	    L.debug("KM Code Response!: "+www.text);
	    result(www.text);
	    }else{
	    L.debug("WWW Error: "+www.text);
	    if(www.text.Equals(string.Empty)){
		    result(string.Empty);
		    }else if(Utils.parseJson(www.text,"error").Equals("kmcode_invalid")) {
			    result("kmcode_invalid");
		    }else if(Utils.parseJson(www.text,"error").Equals("validation_error")) {
			    result("validation_error");
		    }else if(Utils.parseJson(www.text,"error").Equals("session_invalid")){
	        result("session_invalid");
		    }else{
		    result(null);
		    }
	    }
		}

		/// <summary>
		/// The session key comes from UserPrefs; the claimed code is sent under "kmcode".
		/// </summary>
		private WWWForm claimKMCodeForm(string token, string kmCode){
		WWWForm form = new WWWForm();
		form.AddField("session_key",UserPrefs.SessionKey);
		form.AddField("token",token);
		form.AddField("kmcode",kmCode);
		return form;
		}

		//powerups/buy
		public IEnumerator buyPU(string token, string endpoint, string puCode, int numCoupon, string kmCode, Action<string> result){
		// Buys a power-up. Success passes the body. coupons_insufficient and session_invalid are
		// reported as literals, an empty body gives string.Empty, and anything else gives null.
		WWWForm postData = buyPUForm(token,puCode,numCoupon,kmCode);
		WWW www = new WWW (endpoint+"api/v1/powerups/buy", postData.data, header(postData));
		elapsedTime = 0f;
			while (!www.isDone) {
				elapsedTime += Time.deltaTime;
				if(elapsedTime >= THIRTY_SECONDS) {
					break;
				}
				yield return null;
			}
			if(!www.isDone)
			{
			L.debug("Connection Failed");
			www.Dispose();
			result(null);
			yield break;
			}

			yield return www;

	    if(hasReturnedData(www)){
	    L.debug("BUY POWER UP!: "+www.text);
	    result(www.text);
	    }else{
	    L.debug("WWW Error: "+www.text);
	    if(www.text.Equals(string.Empty)){
		    result(string.Empty);
		    }else if(Utils.parseJson(www.text,"error").Equals("coupons_insufficient")) {
			    L.debug("insufficient brightcast coupons");
			    result("coupons_insufficient");
		    }else if(Utils.parseJson(www.text,"error").Equals("session_invalid")){
	        result("session_invalid");
		    }else{
		    result(null);
		    }
	    }
		}

		/// <summary>
		/// The coupon count is added through the int overload of AddField and is sent as its
		/// decimal text.
		/// </summary>
		private WWWForm buyPUForm(string token, string puCode, int numCoupon, string kmCode){
		WWWForm form = new WWWForm();
		form.AddField("session_key",UserPrefs.SessionKey);
		form.AddField("token",token);
		form.AddField("powerup", puCode);
		form.AddField("coupons", numCoupon);
		form.AddField("kmcode", kmCode);
		return form;
		}

		//avatars/buy
		public IEnumerator exchange(string token, string endpoint, string code, string price, string kmCode, Action<string> result){
		// Posts to avatars/buy and maps results the same way as buyPU, including
		// coupons_insufficient.
		WWWForm postData = exchangeForm(token,code,price,kmCode);
		WWW www = new WWW (endpoint+"api/v1/avatars/buy", postData.data, header(postData));
		elapsedTime = 0f;
			while (!www.isDone) {
				elapsedTime += Time.deltaTime;
				if(elapsedTime >= THIRTY_SECONDS) {
					break;
				}
				yield return null;
			}
			if(!www.isDone)
			{
			L.debug("Connection Failed");
			www.Dispose();
			result(null);
			yield break;
			}

			yield return www;

	    if(hasReturnedData(www)){
	    L.debug("EXCHANGE!: "+www.text);
	    result(www.text);
	    }else{
	    L.debug("WWW Error: "+www.text);
	    if(www.text.Equals(string.Empty)){
		    result(string.Empty);
		    }else if(Utils.parseJson(www.text,"error").Equals("coupons_insufficient")) {
			    L.debug("insufficient brightcast coupons");
			    result("coupons_insufficient");
		    }else if(Utils.parseJson(www.text,"error").Equals("session_invalid")){
	        result("session_invalid");
		    }else{
		    result(null);
		    }
	    }
		}

		private WWWForm exchangeForm(string token, string code, string price, string kmCode){
		WWWForm form = new WWWForm();
		form.AddField("session_key",UserPrefs.SessionKey);
		form.AddField("token",token);
		form.AddField("avatar", code);
		// price must parse as an int, for example "150" becomes 150. Non-numeric or out-of-range
		// text throws before the request is created.
		form.AddField("coupons", int.Parse(price));
		form.AddField("kmcode", kmCode);
		return form;
		}

		//configs/get
		public IEnumerator configs(string token, string endpoint, Action<string> result){
		// Fetches configs with the sponsors mapping: the body, string.Empty, or null.
		WWWForm postData = formWithToken(token);
		WWW www = new WWW (endpoint+"api/v1/configs/get", postData.data, header(postData));
		elapsedTime = 0f;
			while (!www.isDone) {
				elapsedTime += Time.deltaTime;
				if(elapsedTime >= THIRTY_SECONDS) break;
				yield return null;
			}
			if(!www.isDone)
			{
			L.debug("Connection Failed");
			www.Dispose();
			result(null);
			yield break;
			}

			yield return www;

	    if(hasReturnedData(www)){
	    L.debug("CONFIGS Ok!: "+www.data);

	    result(www.text);
	    }else{
	    L.debug("WWW Error: "+www.error);
	    if(www.text.Equals(string.Empty)){
		    result(string.Empty);
		    }else{
		    result(null);
		    }
	    }
		}

		//account/kmid/resend
		public IEnumerator resendCode(string token, string endpoint, Action<string> result){
		// Resends the code. Success passes the body, an empty body gives string.Empty, and any
		// other error or a timeout gives null.
		WWWForm postData = resendCodeForm(token);
		WWW www = new WWW (endpoint+"api/v1/account/kmid/resend", postData.data, header(postData));
		elapsedTime = 0f;
			while (!www.isDone) {
				elapsedTime += Time.deltaTime;
				if(elapsedTime >= THIRTY_SECONDS) {
					break;
				}
				yield return null;
			}
			if(!www.isDone)
			{
			L.debug("Connection Failed");
			www.Dispose();
			result(null);
			yield break;
			}

			yield return www;

	    if(hasReturnedData(www)){
	    L.debug("RESEND CODE Ok!: "+www.text);

	    result(www.text);
	    }else{
	    L.debug("WWW Error: "+www.text);
	    L.debug("WWW Error: "+www.error);
	    if(www.text.Equals(string.Empty)){
		    result(string.Empty);
		    }else{
		    result(null);
		    }
	    }
		}

		/// <summary>
		/// Email and mobile come from UserPrefs rather than the caller, so they must already be
		/// stored.
		/// </summary>
		private WWWForm resendCodeForm(string token){
		WWWForm form = new WWWForm();
		form.AddField("token",token);
		form.AddField("email", UserPrefs.Email);
		form.AddField("mobile", UserPrefs.Mobile);
		return form;
		}

		/// <summary>
		/// Confirms a new mobile number. Success reports the parsed "success" value.
		/// pincode_invalid passes the raw error body, an empty body gives string.Empty, and
		/// anything else gives null.
		/// </summary>
		public IEnumerator confirmMobile(string token, string endpoint, string newMobile, string pinCode, Action<string> result){
		WWWForm postData = confirmMobileForm(token,newMobile,pinCode);
		WWW www = new WWW (endpoint+"api/v1/account/mobile/confirm", postData.data, header(postData));
		elapsedTime = 0f;
			while (!www.isDone) {
				elapsedTime += Time.deltaTime;
				if(elapsedTime >= THIRTY_SECONDS) {
					break;
				}
				yield return null;
			}
			if(!www.isDone)
			{
			L.debug("Connection Failed");
			www.Dispose();
			result(null);
			yield break;
			}

			yield return www;

	    if(hasReturnedData(www)){
	    L.debug("CONFIRM MOBILE Ok!: "+www.data);

	    result(Utils.parseJson(www.text,"success"));
	    }else{
	    L.debug("WWW Error: "+www.text);
	    if(www.text.Equals(string.Empty)){
		    result(string.Empty);
		    }else if(Utils.parseJson(www.text,"error").Equals("pincode_invalid")){
	        result(www.text);
		    }else{
		    result(null);
		    }
	    }
		}

		/// <summary>
		/// The account is identified by the stored UserPrefs.Email. The new number is sent under
		/// "new_mobile" and the PIN under "kmid".
		/// </summary>
		private WWWForm confirmMobileForm(string token, string newMobile, string pinCode){
		WWWForm form = new WWWForm();
		form.AddField("token",token);
		form.AddField("email", UserPrefs.Email);
		L.debug("USER EMAIL CONFIRM MOBILE",UserPrefs.Email);
		form.AddField("new_mobile", newMobile);
		form.AddField("kmid", pinCode);

		return form;
		}

		private bool hasReturnedData(WWW www){
		if(www.error==null && !www.text.Equals(string.Empty)){
		return true;
		}else{
		return false;
		}
		}
	}
}
