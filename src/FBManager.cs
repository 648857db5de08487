/*
 * Fills this GameObject with one item per entry from a static FBInitializer list, chosen by this
 * object's name. Invite shows all friends, Ask shows app friends, and any other name shows
 * requests. Before friends are shown, the list is first copied into the matching dummy list. Each
 * item is instantiated from itemObject, receives its data through a FriendObject or RequestObject
 * component, is parented here and is reset to unit scale. Afterwards the sibling Scrollbar is set
 * back to 1.
 */
using UnityEngine;
using Alnovio.PossibleGame;
using System.Collections.Generic;
using UnityEngine.UI;

public class FBManager : MonoBehaviour {

	const string INVITE = "Invite";
	const string ASK 	= "Ask";

	public 	GameObject 				itemObject;
	
	// Use this for initialization
	void Start () 
	{
		L.debug( "FBManager: Start()" );

		if(transform.name.Equals(INVITE))
		{	
			L.debug( "FBManager: Start()", INVITE );
			// The new List copies the entries, so later changes to friendsList leave this snapshot
			// alone, although the FriendData objects themselves are shared.
			FBInitializer.dummyFriendsList = new List<FriendData>(FBInitializer.friendsList);
			displayFriends(FBInitializer.friendsList);
		} 
		else if(transform.name.Equals(ASK))
		{	
			L.debug( "FBManager: Start()", ASK );
			L.debug( "FBManager: Start()", ASK+" "+FBInitializer.appFriendsList.Count );

			FBInitializer.dummyAppFriendsList = new List<FriendData>(FBInitializer.appFriendsList);
			displayFriends(FBInitializer.appFriendsList);
		} else
		{
			L.debug( "FBManager: Start()", "Ask or Send");
			displayRequests(FBInitializer.requestsList);
		}
	}

	private void displayFriends(List<FriendData> list)
	{
		L.debug( "displayFriends() FRIENDS LIST", list.Count);
		
		foreach (FriendData data in list)
		{
			L.debug("displayFriends()",data.id+"-"+data.name);

			// itemObject must carry a FriendObject component on this path, and a RequestObject on
			// the request path.
			GameObject obj = Instantiate(itemObject);
			FriendObject friendObj = obj.GetComponent<FriendObject>(); //	GET A REFERENCE
			friendObj.FriendData = data;
			
			obj.transform.SetParent(this.transform);
			// SetParent keeps world scale by default, so local scale is reset to one to undo the
			// parent's scaling.
			obj.transform.localScale = Vector3.one;
		}

		scrollUp();
	}
	//	BACK TO BEGINNING SPOT,
	private void scrollUp()
	{
		// Expects a child named Scrollbar under this object's parent, and sets its value to the
		// maximum of 1.
		GameObject scroller 		= gameObject.transform.parent.transform.Find("Scrollbar").gameObject;
		Scrollbar scrollbar 		= scroller.GetComponent<Scrollbar>();
		scrollbar.value = 1;
	}
	
	private void displayRequests(List<RequestData> list)
	{
		foreach (RequestData data in list)
		{	
			GameObject obj = Instantiate(itemObject);
			RequestObject requestObject = obj.GetComponent<RequestObject>(); //	GET A REFERENCE
			
			requestObject.RequestData = data;
			
			obj.transform.SetParent(this.transform);
			obj.transform.localScale = Vector3.one;
		}

		scrollUp();
	}
}
