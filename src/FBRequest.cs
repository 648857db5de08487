/*
 * Opens Facebook app request dialogs: invitations to friends, and "ask for" and "send" requests
 * tied to an Open Graph object. Invites and asks work through FBInitializer's dummyFriendsList and
 * dummyAppFriendsList in batches of at most 50 ids. Each dialog takes the first 50, and once the
 * callback reports a sent request that batch is removed and the next dialog opens, until the list
 * is empty. On cancel, or when the list runs out, reloadList adds back every toggled FriendObject
 * row from the matching scene panel. The lists are shared between the UI and these callbacks and
 * must be filled before inviteFriends or askABall is called.
 */
using System.Collections.Generic;
using UnityEngine;
using Facebook.Unity;
using Alnovio.PossibleGame;

public static class FBRequest
{
    #region Class Methods
    private const string OBJECT_ID = "YOUR_FB_OBJECT_ID";

    public static void inviteFriends()
    {
        List<string> invitableFriends = null;
        string message;

        // Append the to whom data
        invitableFriends = getFirstFiftyFriends(FBInitializer.dummyFriendsList);

        // Append the message 
        message = "KM is better if played together! Download the app now!";

        FB.AppRequest(
            message: message,
            to: invitableFriends,
            filters: null,
            excludeIds: null,
            maxRecipients: null,
            data: "data_text",
            title: "App Request",
            callback: inviteFriendsCallback
        );
    }

    /// <summary>
    /// Copies the ids of at most the first 50 entries without changing the list: 120 friends give
    /// ids 0–49, 30 give all 30, and none give an empty list. The same range is removed later by
    /// hasFriendsInList or hasAppFriendsList.
    /// </summary>
    private static List<string> getFirstFiftyFriends(List<FriendData> list)
    {
        List<string> raw = new List<string>();

        int max = list.Count;

        if(list.Count > 50)
        {
            max = 50;
        }
        List<FriendData> result = list.GetRange(0, max);

        foreach (FriendData data in result)
        {
            raw.Add(data.id);
        }
        return raw;
    } 

    private static void inviteFriendsCallback(IAppRequestResult result)
    {
        L.debug("AppRequestCallback()");
        if (result.Error != null)
        {
            L.debug("AppRequestCallback()", result.Error);
        }
        else
        {
            L.debug("AppRequestCallback()", result.RawResult);

            // "cancelled" is checked before "request". A result with neither key does nothing, so
            // the list and the panel stay as they are.
            if (result.ResultDictionary.TryGetValue("cancelled", out object requestID))
            {
                L.debug("AppRequestCallback()", "Request cancelled");
                reloadList("Invite");
            }
            else if (result.ResultDictionary.TryGetValue("request", out requestID))
            {
                L.debug("AppRequestCallback()", "Request sent");

                // The next batch is sent only after the previous one succeeded, so the ids sent
                // and the range removed are always the same first entries.
                if (hasFriendsInList())
                {
                    inviteFriends();
                }
                else
                {
                    reloadList("Invite");
                }
            }
        }
    }

    /// <summary>
    /// Removes the batch that was just sent and returns true while entries remain: 120 becomes 70
    /// (true), then 20 (true), then 0 (false).
    /// </summary>
    private static bool hasFriendsInList()
    {
        int max = FBInitializer.dummyFriendsList.Count;

        if (FBInitializer.dummyFriendsList.Count > 50)
        {
            max = 50;
        }
        FBInitializer.dummyFriendsList.RemoveRange(0, max);

        return FBInitializer.dummyFriendsList.Count != 0;
    }

    /// <summary>
    /// Same 50-id batching as inviteFriends, but it draws from dummyAppFriendsList and sends an
    /// ASKFOR request for OBJECT_ID.
    /// </summary>
    public static void askABall()
    {
        List<string> invitableFriends = null;
        string message;
        
        invitableFriends = getFirstFiftyFriends(FBInitializer.dummyAppFriendsList);

        // Append the message 
        message = "Please send me Christmas Ball";

        FB.AppRequest(
            message: message,
            actionType: OGActionType.ASKFOR,
            objectId: OBJECT_ID,
            to: invitableFriends,
            data: string.Empty,
            title: "Ask a Christmas ball", 
            callback: askABallCallback          
        );
    }
    
    /// <summary>
    /// Mirrors inviteFriendsCallback, but it uses hasAppFriendsList and reloads the "Ask" panel.
    /// </summary>
    private static void askABallCallback(IAppRequestResult result)
    {
        L.debug("AppRequestCallback()");
        if (result.Error != null)
        {
            L.debug("AppRequestCallback()", result.Error);
        }
        else
        {
            L.debug("AppRequestCallback()", result.RawResult);

            if (result.ResultDictionary.TryGetValue("cancelled", out object requestID))
            {
                L.debug("AppRequestCallback()", "Request cancelled");
                reloadList("Ask");
            }
            else if (result.ResultDictionary.TryGetValue("request", out requestID))
            {
                L.debug("AppRequestCallback()", "Request sent");

                if (hasAppFriendsList())
                {
                    askABall();
                }
                else
                {
                    reloadList("Ask");
                }
            }
        }
    }

    private static bool hasAppFriendsList()
    {
        int max = FBInitializer.dummyAppFriendsList.Count;

        if (FBInitializer.dummyAppFriendsList.Count > 50)
        {
            max = 50;
        }
        FBInitializer.dummyAppFriendsList.RemoveRange(0, max);

        return FBInitializer.dummyAppFriendsList.Count != 0;
    }

    /// <summary>
    /// Goes to a single recipient with no batching, and its callback only logs, so no list or panel
    /// is touched.
    /// </summary>
    public static void sendABall(string id)
    {
        List<string> toWhomList = new List<string>();
        toWhomList.Add(id);

        string message;

        // Append the message 
        message = "You're truly a great partner! Take this Christmas Ball for your Christmas Tree.";

        FB.AppRequest(
            message: message,
            actionType: OGActionType.SEND,
            objectId: OBJECT_ID,
            to: toWhomList,
            data: string.Empty,
            title: "Send Christmas ball",
            callback: sendABallCallback
        );
    }

    private static void sendABallCallback(IAppRequestResult result)
    {
        L.debug("AppRequestCallback()");
        if (result.Error != null)
        {
            L.debug("AppRequestCallback()", result.Error);
        }
        else
        {
            L.debug("AppRequestCallback()", result.RawResult);

            if (result.ResultDictionary.TryGetValue("cancelled", out object requestID))
            {
                L.debug("AppRequestCallback()", "Request cancelled");
            }
            else if (result.ResultDictionary.TryGetValue("request", out requestID))
            {
                L.debug("AppRequestCallback()", "Request sent");
            }
        }
    }

    /// <summary>
    /// "Invite" searches MC Panel/Invite Panel/ScrollView/Invite, and any other value searches Ask
    /// Panel/ScrollView/Ask. These objects must exist and be active, because GameObject.Find only
    /// returns active objects.
    /// </summary>
    private static void reloadList(string panel)
    {
        Component[] friends;

        if (panel.Equals("Invite"))
        {
            friends = GameObject.Find("MC Panel").transform
                      .Find("Invite Panel").transform
                      .Find("ScrollView").transform
                      .Find("Invite").GetComponentsInChildren(typeof(FriendObject));
        }
        else
        {
            friends = GameObject.Find("Ask Panel").transform
                      .Find("ScrollView").transform
                      .Find("Ask").GetComponentsInChildren(typeof(FriendObject));
        }

        
        foreach (FriendObject component in friends)
        {
            // Only rows whose toggle is on are added back, so on a cancel the list is refilled
            // from the current UI selection.
            if (component.toggle.isOn)
            {
                if (panel.Equals("Invite"))
                {
                    addFriendInList(component, false);
                }
                else
                {
                    addFriendInList(component, true);
                }
            }
        }
    }

    /// <summary>
    /// Contains checks with FriendData's equality, so re-adding a row already in the list after a
    /// cancel doesn't duplicate it.
    /// </summary>
    private static void addFriendInList(FriendObject data, bool isAppFriend)
    {
        if (isAppFriend)
        {
            if (!FBInitializer.dummyAppFriendsList.Contains(data.FriendData))
                FBInitializer.dummyAppFriendsList.Add(data.FriendData);
        }
        else
        {
            if (!FBInitializer.dummyFriendsList.Contains(data.FriendData))
                FBInitializer.dummyFriendsList.Add(data.FriendData);
        }
    }
    #endregion
}
