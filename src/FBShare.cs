/*
 * Opens the Facebook share dialog for a fixed page link with a title, description and image, and
 * the callback logs either the error or the raw response.
 */
using UnityEngine;
using Facebook.Unity;
using Alnovio.PossibleGame;

public static class FBShare
{
    #region Class Methods
    public static void shareGame()
    {
        FB.ShareLink(
                contentURL: new System.Uri("https://www.facebook.com/KapusoMilyonaryoPage"),
                contentTitle: "Kapuso Milyonaryo",
                contentDescription: "I have a chance to win P300,000 by playing the Kapuso Mobile App! For more details go to https://www.tvnetwork.example/kapusomilyonaryo/app",
                photoURL: new System.Uri("https://kmcontents.example/TVC/km9Icon.png"),
                callback: shareGameCallback
        );
    }
    private static void shareGameCallback(IShareResult result)
    {
        Debug.Log("ShareCallback");
        if (result.Error != null)
        {
            L.debug("ShareCallback", "Error");
            Debug.LogError(result.Error);
        }
        else
        {
            L.debug("ShareCallback", "RawResult");
            Debug.Log(result.RawResult);
        }
    }

    /// <summary>
    /// Calls setFbFlag on the current Unity Android activity through the Java bridge, so it works
    /// only on Android. The using blocks release both Java references after the call.
    /// </summary>
    private static void CallAndroidMethod(bool flag)
    {
        L.debug("ShareCallback: CallAndroidMethod()");
        using (AndroidJavaClass jcl = new AndroidJavaClass("com.unity3d.player.UnityPlayer"))
        using (AndroidJavaObject jo = jcl.GetStatic<AndroidJavaObject>("currentActivity"))
        {
            jo.Call("setFbFlag", flag);
        }
    }
    #endregion
}
