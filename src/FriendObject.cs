/*
 * Shows one friend row in a list: assigning FriendData fills the name and starts loading the
 * picture, and the toggle handlers add or remove that friend from one of two static lists in
 * FBInitializer, chosen by the parent object's name.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using Facebook.Unity;
using Alnovio.PossibleGame;

public class FriendObject : MonoBehaviour {


	public Text name;
	public Image picture;
	public Toggle toggle;
	public Toggle selectAllToggle;
	FriendData friendData;
	public FriendData FriendData{
		get{ return friendData;}
		set{ 
			friendData = value;
			setupFriend ();
		}
	}


	private void setupFriend(){
		
		L.debug("FriendObject","setupFriend()");

		name.text = friendData.name;

		loadImage (friendData.imageUrl);
	}
	void loadImage(string friendImgUrl){
		

		GraphUtil.loadImgFromURL(friendImgUrl,(pictureTexture) => {
			
			// GraphUtil does not call back on a download error, so the picture then keeps its
			// current sprite.
			if(pictureTexture != null)
				picture.sprite = Sprite.Create(pictureTexture, new Rect(0f, 0f, pictureTexture.width, pictureTexture.height), new Vector2(0.5f, 0.5f));
		});
	}

	public void check(bool isChecked){
		
		toggle.isOn = isChecked;
		
	}

	public void selectAll(bool isChecked){
		if (isChecked) {
			
		}
		else {
			
			L.debug("selectAll()");
		}
	}

	public void removeFromList(bool isChecked){
		
		// Rows under a parent named "Invite" update dummyFriendsList; rows anywhere else update
		// dummyAppFriendsList.
		if(transform.parent.name.Equals("Invite")){
			L.debug("removeFromList() Invite",FBInitializer.dummyFriendsList.Count);
			if(isChecked)
				FBInitializer.dummyFriendsList.Add(friendData);
			else
				FBInitializer.dummyFriendsList.Remove(friendData);
		
			L.debug("removeFromList() Invite",FBInitializer.dummyFriendsList.Count);
		}else{
			L.debug("removeFromList() Ask",FBInitializer.dummyAppFriendsList.Count);
			if(isChecked)
				FBInitializer.dummyAppFriendsList.Add(friendData);
			else
				FBInitializer.dummyAppFriendsList.Remove(friendData);
		
			L.debug("removeFromList() Ask",FBInitializer.dummyAppFriendsList.Count);
		}

		L.debug("removeFromList()",transform.parent.name);
	}

	public void deselectToggle(bool isChecked){
		if(isChecked){
			
		}else{
			// Unticking any row clears the select-all toggle; GameObject.Find only finds active
			// objects, so this throws if MC Panel is inactive or missing.
			GameObject.Find("MC Panel").transform.Find("Invite Panel").transform.Find("Toggle").GetComponent<Toggle>().isOn = false;
		}
	}
}
