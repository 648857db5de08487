/*
 * Queries the Facebook Graph API for the player's friends, invitable friends and pending app
 * requests, and parses each JSON "data" array into FriendData or RequestData objects held in
 * shared static lists on FBInitializer. Each public get method sends an asynchronous FB.API call,
 * and its callback does the parsing, so callers must wait for the callback before reading the
 * lists. The lists are cleared and refilled only when a response has no error and contains "data".
 * requestApi is a coroutine that fetches app requests with WWW and hands the raw text back through
 * a delegate, and deleteRequest removes one request by id and only logs the outcome.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Facebook.Unity;
using Alnovio.PossibleGame;

public static class FBGraph 
{
    #region Class Methods
    public static void getFriends()
    {
        // Asks for up to 5000 friends in one page, with only the id, first name and a 50x50
        // picture, which are the fields cacheFriends reads.
        string route = "/me/friends?fields=id,first_name,picture.width(50).height(50)&limit=5000";
        FB.API(route, HttpMethod.GET, getFriendsCallback);
    }
    private static void getFriendsCallback(IGraphResult result)
    {
        Debug.Log("GetFriendsCallback");
        // On error, or when "data" is missing, the cached list is left untouched and keeps its
        // previous contents.
        if (result.Error != null)
        {
            Debug.LogError(result.Error);
        }
        else
        {
            Debug.Log(result.RawResult);

            if (result.ResultDictionary.TryGetValue("data", out object friends))
            {
                // The hard cast expects the SDK's JSON parser to return arrays as List<object>.
                List<object> newFriends = (List<object>)friends;
                cacheFriends(newFriends, true);
            }
        }
    }

    /// <summary>
    /// Replaces one of two shared lists: isAppFriends true writes appFriendsList, false writes
    /// friendsList. Clearing first means an empty array leaves the list empty. Each entry must be a
    /// dictionary with "id" and "first_name", and a missing key throws partway through, which
    /// leaves the list partly filled.
    /// </summary>
    private static void cacheFriends(List<object> newFriends, bool isAppFriends)
    {
        if (isAppFriends)
            FBInitializer.appFriendsList.Clear();
        else
            FBInitializer.friendsList.Clear();

        foreach (object o in newFriends)
        {
            FriendData data = new FriendData();
            Dictionary<string, object> entry = o as Dictionary<string, object>;
            data.id = entry["id"] as string;
            data.name = entry["first_name"] as string;

            // The picture URL is pulled from the whole entry object by GraphUtil, not from the
            // dictionary read above.
            data.imageUrl = GraphUtil.deserializePictureURL(o);

            L.debug("CacheFriends()", entry["first_name"] as string);

            if (isAppFriends)
                FBInitializer.appFriendsList.Add(data);
            else
                FBInitializer.friendsList.Add(data);
        }
    }


    public static void getInvitableFriends()
    {
        // Uses 25x25 pictures, and the parsed entries go to friendsList (isAppFriends false), not
        // appFriendsList.
        string route = "/me/invitable_friends?fields=id,first_name,picture.width(25).height(25)&limit=5000";
        FB.API(route, HttpMethod.GET, getInvitableFriendsCallback);
    }
    private static void getInvitableFriendsCallback(IGraphResult result)
    {
        L.debug("GetInvitableFriendsCallback()");
        if (result.Error != null)
        {
            L.debug("GetInvitableFriendsCallback()", result.Error);
        }
        else
        {
            L.debug("GetInvitableFriendsCallback()", result.RawResult);

            if (result.ResultDictionary.TryGetValue("data", out object friends))
            {
                List<object> newFriends = (List<object>)friends;

                L.debug("GetInvitableFriendsCallback()", newFriends.Count);
                cacheFriends(newFriends, false);
            }
        }
    }

    /// <summary>
    /// Must be run with StartCoroutine. The delegate receives the body on success, string.Empty
    /// when the body is empty, and null on timeout or when an error comes with a non-empty body.
    /// </summary>
    public static IEnumerator requestApi(System.Action<string> result)
    {
        WWW req = new WWW("https://graph.facebook.com/me/apprequests?access_token=" + AccessToken.CurrentAccessToken.TokenString);

        // set timeout 30 secs then leave on error
        float elapsedTime = 0.0f;
        // The elapsed time sums Time.deltaTime once per frame, so it is scaled game time, and with
        // Time.timeScale at 0 it never reaches the 30 seconds.
        while (!req.isDone)
        {
            elapsedTime += Time.deltaTime;

            if (elapsedTime >= 30.0f)
                break;

            yield return null;
        }

        // Still not done means the loop broke on the timeout, so the request is disposed before
        // null is reported.
        if (!req.isDone)
        {
            L.debug("Connection Failed");
            req.Dispose();
            result(null);
        }
        else
        {       
            if(req.error == null && !req.text.Equals(string.Empty))
            {
                L.debug("CacheRequests Ok!: " + req.text);
                result(req.text);
            }
            else
            {
                L.debug("CacheRequests Error: " + req.text);

                // An empty body is reported as string.Empty even when req.error is set, so it can
                // be told apart from other failures, which give null.
                if(req.text.Equals(string.Empty))
                    result(string.Empty);
                else
                    result(null);
            }
        }
    }


    public static void getRequests()
    {
        // The route is an absolute URL with the token appended, and it needs a logged-in user,
        // because CurrentAccessToken is null otherwise.
        string route = "https://graph.facebook.com/me/apprequests?access_token=" 
                        + AccessToken.CurrentAccessToken.TokenString;
        FB.API(route, HttpMethod.GET, getRequestsCallback);
    }
    private static void getRequestsCallback(IGraphResult result)
    {
        L.debug("GetRequestsCallback()");
        if (result.Error != null)
        {
            L.debug("GetRequestsCallback()", result.Error);
        }
        else
        {
            L.debug("GetRequestsCallback()", result.RawResult);

            if (result.ResultDictionary.TryGetValue("data", out object requests))
            {
                List<object> newRequests = (List<object>)requests;
                L.debug("GetRequestsCallback()", newRequests.Count);
                cacheRequests(newRequests);
            }
        }
    }
    /// <summary>
    /// Each entry needs "id", "message" and nested "from" and "to" objects, each with "id" and
    /// "name". The hard casts throw if a nested object is missing.
    /// </summary>
    private static void cacheRequests(List<object> requests)
    {
        FBInitializer.requestsList.Clear();

        foreach (object o in requests)
        {
            RequestData data = new RequestData();

            Dictionary<string, object> entry = o as Dictionary<string, object>;
            data.id = entry["id"] as string;
            data.message = entry["message"] as string;

            Dictionary<string, object> fromRequest = (Dictionary<string, object>)entry["from"];
            data.fromId = fromRequest["id"] as string;
            data.fromName = fromRequest["name"] as string;

            Dictionary<string, object> toRequest = (Dictionary<string, object>)entry["to"];
            data.toId = toRequest["id"] as string;
            data.toName = toRequest["name"] as string;

            FBInitializer.requestsList.Add(data);
        }

        L.debug("CacheRequests()", FBInitializer.requestsList.Count);
    }

    public static void deleteRequest(string id)
    {
        string route = "https://graph.facebook.com/" + id
                        + "?access_token=" + AccessToken.CurrentAccessToken.TokenString;
        FB.API(route, HttpMethod.DELETE, getDeleteRequestCallback);
    }
    /// <summary>
    /// Only logs the outcome, so requestsList still holds the deleted request until getRequests
    /// runs again.
    /// </summary>
    private static void getDeleteRequestCallback(IGraphResult result)
    {
        L.debug("GetRequestsCallback()");
        if (result.Error != null)
        {
            L.debug("GetRequestsCallback()", result.Error);
        }
        else
        {
            L.debug("GetRequestsCallback()", result.RawResult);
        }
    }
    #endregion
}
