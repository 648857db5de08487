/*
 * Shows one received game request: assigning RequestData loads the sender's picture through the
 * Graph API and sets the message and button label, and the button either accepts a gift or sends
 * one back.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using Facebook.Unity;
using Alnovio.PossibleGame;

public class RequestObject : MonoBehaviour {


	public Image picture;
	public Text message;
	public Text buttonText;


	private RequestData requestData;
	public RequestData RequestData{
		get{ return requestData;}
		set{ 
			requestData = value;
			setupRequest ();
		}
	}

	private void setupRequest(){
		loadImage (requestData.fromId);
		message.text = displayText(requestData.message);

	}

	private void loadImage(string id){

		FB.API(id + "/picture", HttpMethod.GET, APICallBack,new System.Collections.Generic.Dictionary<string, string> ());


	}

	private void APICallBack(IGraphResult result){
		// A failed or empty Graph reply leaves the picture unchanged.
		if (result.Texture == null) return;
		picture.sprite = Sprite.Create(result.Texture, new Rect(0f, 0f, result.Texture.width, result.Texture.height), new Vector2(0.5f, 0.5f));
		
	}

	private string displayText(string msg){
		if(msg.Equals("Please send me Christmas Ball")){
			buttonText.text = "Send";
			// The button label set here is the state requestAction branches on, so these two texts
			// must stay in step with it.
			return requestData.fromName +" needs a Christmas ball!";

		}
		else{
			buttonText.text = "Accept";
			return requestData.fromName + " gave you a Christmas ball!";
		}
	}

	public void requestAction(){



		L.debug("requestAction()-ID",requestData.id);
		L.debug("requestAction()-From Name",requestData.fromName);
		L.debug("requestAction()-To Name",requestData.toName);

		if (buttonText.text.Equals ("Accept")) {
			L.debug("requestAction()","ADD CHRISTMAS BALL");

			// Accepting deletes the request and removes this row; sending back leaves the row in
			// place.
			FBGraph.deleteRequest (requestData.id);


			Destroy (this.gameObject);

		} else {
			FBRequest.sendABall(requestData.fromId);
			L.debug("requestAction()","SEND CHRISTMAS BALL");
		}

	}
}
