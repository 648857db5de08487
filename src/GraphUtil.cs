/*
 * Downloads an image in a coroutine and reads a picture URL out of a deserialized user dictionary.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;

public class GraphUtil : ScriptableObject {

	public static void loadImgFromURL(string imgURL, Action<Texture2D> callback){
		// A ScriptableObject cannot run coroutines itself, so the enumerator is handed to
		// Coroutiner.
		Coroutiner.StartCoroutine(loadImgEnumerator(imgURL,callback));

	}
	public static IEnumerator loadImgEnumerator(string imgURL, Action<Texture2D> callback){

		WWW www = new WWW(imgURL);
		yield return www;

		// On error the callback is never invoked.
		if(www.error!=null){
			Debug.LogError(www.error);
			www.Dispose();
			yield break;
		}

		callback(www.texture);
		www.Dispose();
	}

	public static string deserializePictureURL(object userObject){
		var profilePicture = userObject as Dictionary<string, object>;
		object imgDataObj;
		// Expects picture.data.url; returns null without a picture key, and throws if userObject
		// is not a dictionary or the nested shape differs.
		if(profilePicture.TryGetValue("picture", out imgDataObj)){
			var imgDataDict = (Dictionary<string, object>) imgDataObj;
			var imgDict = (Dictionary<string, object>) imgDataDict["data"];
			return (string) imgDict["url"];
		}

		return null;
	}

}
