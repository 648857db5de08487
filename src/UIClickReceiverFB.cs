using Facebook.Unity;
using UnityEngine;

using Alnovio.PossibleGame;
using UnityEngine.Analytics;
using System.Collections.Generic;


public class UIClickReceiverFB : MonoBehaviour
{
    /// <summary>
    /// Scratch array shared by check and checkAsk; each call overwrites it with the rows found
    /// under its own panel.
    /// </summary>
    private Component[] tempComp;
	public UIClickReceiverFB ()
	{
	}

    /// <summary>
    /// When offline, it shows a warning popup and the message panel, then returns before any
    /// analytics event is sent. When online and logged in, it shares and sets the Android flag to
    /// true. Otherwise it only prompts for login: OnLoginComplete just logs, so the share does not
    /// happen after a successful login.
    /// </summary>
    public void share()
    {
        if (Application.internetReachability == NetworkReachability.NotReachable)
        {
            L.debug("Error : No Internet ");
            UIManagerGameScene.instance.showPopupWarningPanel("No internet connection. Please turn on your WIFI or data connection.");
            SettingsGUI.instance.messagePanel.SetActive(true);
            return;
        }
        else
        {
            L.debug("FB", "button on click share");
        }
        if (Facebook.Unity.FB.IsLoggedIn)
        {
            FBShare.shareGame ();
            CallAndroidMethod(true);
        }
        else
        {
            FBLogin.promptForLogin (this.OnLoginComplete);
        }

       // This event is recorded on every online call, whether the share ran or only the login
       // prompt appeared.
       string eventName = "FB Share";
       Dictionary<string, object> eventValues = new Dictionary<string, object>();
        eventValues.Add("User Device ID", UserPrefs.DeviceUuid);
        eventValues.Add("User Device", SystemInfo.operatingSystem);
        Analytics.CustomEvent(eventName, eventValues);
    }

    /// <summary>
    /// Same flow as share, except that offline it only opens the message panel, with no warning
    /// popup.
    /// </summary>
    public void shareFB()
    {
        if (Application.internetReachability == NetworkReachability.NotReachable)
        {
            L.debug("Error : No Internet ");
            SettingsGUI.instance.messagePanel.SetActive(true);
            return;
        }
        else
        {
            L.debug("FB", "button on click share");
        }
        if (Facebook.Unity.FB.IsLoggedIn)
        {
            FBShare.shareGame ();
            CallAndroidMethod(true);
        }
        else
        {
            FBLogin.promptForLogin (this.OnLoginComplete);
        }

        string eventName = "FB Share";
        Dictionary<string, object> eventValues = new Dictionary<string, object>();
        eventValues.Add("User Device ID", UserPrefs.DeviceUuid);
        eventValues.Add("User Device", SystemInfo.operatingSystem);
        Analytics.CustomEvent(eventName, eventValues);
    }


    /// <summary>
    /// Login callback passed to promptForLogin; it only logs the outcome and starts no share.
    /// </summary>
    void OnLoginComplete(){
		L.debug("OnLoginComplete");
		if(FB.IsLoggedIn){
			L.debug ("User logged in");
			L.debug ("User logged in", AccessToken.CurrentAccessToken.UserId);

		}else{
			L.debug ("User cancelled login");
		}
	}

	public void invite(){
		FBRequest.inviteFriends ();
	}

	public void request(){
		FBRequest.askABall ();
	}

	public void send(){
	}

	public void showPanel(GameObject obj){
		obj.SetActive (true);
	}
	public void exitPanel(GameObject obj){
		obj.SetActive (false);
	}

	/// <summary>
	/// Each object in the name path must exist and be active for GameObject.Find to reach it, or
	/// the chained calls throw. Every FriendObject row under Invite gets the same checked state,
	/// for select-all or clear-all.
	/// </summary>
	public void check(bool isChecked){
        L.debug("check()", isChecked);
        tempComp = GameObject
            .Find ("MC Panel")
            .transform.Find("Invite Panel")
            .transform.Find("ScrollView")
            .transform.Find("Invite")
            .GetComponentsInChildren (typeof(FriendObject));
		foreach (FriendObject friend in tempComp) {
			friend.check(isChecked);
		}
		
	}

	/// <summary>
	/// Same as check, but the path starts at the Ask Panel and ends at its Ask list.
	/// </summary>
	public void checkAsk(bool isChecked){
		L.debug ("check()", isChecked);
		tempComp = GameObject
			.Find ("Ask Panel")
			.transform.Find("ScrollView")
			.transform.Find("Ask")
			.GetComponentsInChildren (typeof(FriendObject));
		foreach (FriendObject friend in tempComp) {
			friend.check(isChecked);
		}
	}

    private void CallAndroidMethod(bool flag)
    {
        L.debug("ShareCallback: CallAndroidMethod()");
        // The using blocks release both Java references once the Java method setFbFlag has been
        // called on the current Android activity with the flag.
        using (AndroidJavaClass jc = new AndroidJavaClass("com.unity3d.player.UnityPlayer")) {
            using (AndroidJavaObject jo = jc.GetStatic<AndroidJavaObject>("currentActivity")) {
                jo.Call("setFbFlag", flag);
            }
        }
    }

}
