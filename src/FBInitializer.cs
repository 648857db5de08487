/*
 * Keeps one persistent object that starts the Facebook SDK and shares friend and request lists
 * through static fields. The first copy to wake survives scene loads and either initializes the
 * SDK or, if it is already up, signals an app activation; later copies destroy themselves. When
 * the app resumes with a logged-in user, FBGraph is asked to refresh friends, invitable friends
 * and requests.
 */
using Alnovio.PossibleGame;
using System.Collections.Generic;

using UnityEngine;

using Facebook.Unity;

	public class FBInitializer : MonoBehaviour
	{
	
		//Facebook User Info
		public static List<FriendData> appFriendsList = new List<FriendData>();
		public static List<FriendData> friendsList = new List<FriendData>();
		public static List<RequestData> requestsList = new List<RequestData>();

	public static FBInitializer instance = null;

		public static List<FriendData> dummyFriendsList;
		public static List<FriendData> dummyAppFriendsList;
    
    void Awake ()
    {
        L.debug("FBInitializer","Awake()");
		if (instance) {
				DestroyImmediate(gameObject);
		} else {
				DontDestroyOnLoad(gameObject);
				instance = this;

				if (!FB.IsInitialized) {
						// Initialize the Facebook SDK
					FB.Init(InitCallback, null);
				} else {
						// Already initialized, signal an app activation App Event
						FB.ActivateApp ();
				}
		}
    }

	/// <summary>
	/// Runs when FB.Init completes; the app activation is sent only when initialization actually
	/// succeeded.
	/// </summary>
	private void InitCallback ()
	{
		if (FB.IsInitialized) {
			FB.ActivateApp ();
			L.debug("FBInitializer","Success Facebook SDK initialization");
		} else {
			L.debug("FBInitializer","Failed to Initialize the Facebook SDK");
		}
	}

		private void Start ()
		{
			L.debug("FBInitializer","Start");
		}

	void OnApplicationPause (bool loseFocus)
	{
		L.debug("FBInitializer - OnApplicationPause()", loseFocus);

		if (!loseFocus) 
		{
			if (FB.IsInitialized && FB.IsLoggedIn) 
			{
				 L.debug("FBInitializer - OnApplicationPause()", "Get Lists");
				FBGraph.getFriends();
				FBGraph.getInvitableFriends();
				FBGraph.getRequests();
			}

		}
	}
}
