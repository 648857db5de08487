/*
 * Checks the Facebook features against FBHost, which each test fills with friends and requests
 * before logging in. StartFacebook adds FBInitializer, and LogInAndResume accepts the login and
 * sends OnApplicationPause(false). The fetched lists then land in FBInitializer's static
 * friendsList, appFriendsList and requestsList. Scene builds the invite, ask and requests panels,
 * whose FBManager turns those lists into rows on the first frame. Each test therefore fetches
 * before calling Scene, then acts through UIClickReceiverFB or the rows and asserts on what FBHost
 * recorded as sent, shared or deleted.
 */
using System.Linq;
using Alnovio.PossibleGame;
using Facebook.Unity;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// The Facebook panels on the Facebook stand-in, with a graph each test seeds.
public class FacebookTests : SceneTest
{
	/// <summary>
	/// These request bodies decide a row's wording. Ask shows "&lt;name&gt; needs a Christmas
	/// ball!" with a Send button, and Gift shows "&lt;name&gt; gave you a Christmas ball!".
	/// </summary>
	const string Ask = "Please send me Christmas Ball";
	const string Gift = "You're truly a great partner! Take this Christmas Ball for your Christmas Tree.";

	UIClickReceiverFB receiver;
	Toggle selectAll;
	FriendObject[] invites, asks;
	RequestObject[] requests;

	static Transform Node(string name, Transform parent = null)
	{
		var go = new GameObject(name);
		if (parent != null) go.transform.SetParent(parent);
		return go.transform;
	}

	static T Add<T>(string name, Transform parent = null) where T : Component
	{
		return Node(name, parent).gameObject.AddComponent<T>();
	}

	// <panel>/ScrollView/<list> with its Scrollbar beside the list, as FBManager and FBRequest look them up.
	static void Panel(Transform panel, string list, Component row)
	{
		var view = Node("ScrollView", panel);
		Add<Scrollbar>("Scrollbar", view);
		// The row passed in is the template that FBManager copies for each entry of its list.
		Add<FBManager>(list, view).itemObject = row.gameObject;
	}

	static FriendObject FriendRow()
	{
		var row = Add<FriendObject>("Friend");
		row.name = Add<Text>("Name", row.transform);
		row.picture = Add<Image>("Picture", row.transform);
		row.toggle = Add<Toggle>("Toggle", row.transform);
		// Template rows start toggled on, so every friend is in the list to send until a test
		// turns one off.
		row.toggle.isOn = true;
		return row;
	}

	static RequestObject RequestRow()
	{
		var row = Add<RequestObject>("Request");
		row.picture = Add<Image>("Picture", row.transform);
		row.message = Add<Text>("Message", row.transform);
		row.buttonText = Add<Text>("Text", Node("Button", row.transform));
		return row;
	}

	// FBInitializer starts the SDK once; the app's resume after a login fetches the lists.
	static GameObject StartFacebook()
	{
		return Add<FBInitializer>("FBInitializer").gameObject;
	}

	static void LogInAndResume(GameObject fb)
	{
		FBHost.LoginAccepted = true;
		FBLogin.promptForLogin(() => { });
		fb.SendMessage("OnApplicationPause", false);
	}

	// The invite, ask and request panels and the click receiver; their Start builds the rows.
	void Scene()
	{
		var invitePanel = Node("Invite Panel", Node("MC Panel"));
		// The select-all toggle sits directly under Invite Panel, beside its ScrollView.
		selectAll = Add<Toggle>("Toggle", invitePanel);
		Panel(invitePanel, "Invite", FriendRow());
		Panel(Node("Ask Panel"), "Ask", FriendRow());
		Panel(Node("Requests Panel"), "Requests", RequestRow());
		receiver = Add<UIClickReceiverFB>("Settings");
		receiver.gameObject.AddComponent<SettingsGUI>().messagePanel = new GameObject("Message Panel");
		// The message panel starts hidden, so the offline share check can see it turn on.
		SettingsGUI.instance.messagePanel.SetActive(false);
		EngineHost.RunFrames(1);
		// The templates sit at the scene root, so only the rows built under each list are found
		// here.
		invites = GameObject.Find("Invite").GetComponentsInChildren<FriendObject>();
		asks = GameObject.Find("Ask").GetComponentsInChildren<FriendObject>();
		requests = GameObject.Find("Requests").GetComponentsInChildren<RequestObject>();
		// Each row's toggle keeps its friend in or out of the list to send, as the row wires it.
		foreach (var row in invites.Concat(asks)) row.toggle.onValueChanged.AddListener(row.removeFromList);
	}

	[Fact]
	public void ListsAreFetchedCachedAndShownAsRowsWithPictures()
	{
		FBHost.AddFriend("11", "Ana", false);
		FBHost.AddFriend("12", "Ben", false);
		FBHost.AddFriend("21", "Cy", true);
		FBHost.AddRequest("r1", Ask, "21", "Cy");
		LogInAndResume(StartFacebook());
		Assert.Equal(1, FBHost.Activations);
		// Index 1 is Ben, with id 12, whose picture URL asks Graph for width 25.
		Assert.Equal("https://graph.facebook.com/12/picture?width=25", FBInitializer.friendsList[1].imageUrl);
		// Only the friend added with the app flag set appears among the app friends.
		Assert.Equal("Cy", FBInitializer.appFriendsList.Single().name);
		Assert.Equal("Cy", FBInitializer.requestsList.Single().fromName);

		Scene();
		Assert.Equal(new[] { "Ana", "Ben" }, invites.Select(r => r.name.text));
		Assert.Equal("Cy", asks.Single().name.text);
		Assert.Equal("Cy needs a Christmas ball!", requests.Single().message.text);
		Assert.Equal("Send", requests[0].buttonText.text);
		Assert.Equal(50, requests[0].picture.sprite.texture.width);
		Assert.Equal(1f, GameObject.Find("Scrollbar").GetComponent<Scrollbar>().value);
		// Friend pictures come through WWW from the server (a blank 1x1 placeholder), each on a Coroutiner host.
		Run(() => invites.Concat(asks).All(r => r.picture.sprite != null));
		// A width of 1 shows that the picture came from the downloaded placeholder.
		Assert.Equal(1, invites[0].picture.sprite.texture.width);
		EngineHost.RunFrames(2);
		Assert.Null(GameObject.Find("Coroutiner"));

		// A Graph request that a stalled server never answers gives up after 30 s of frame time.
		var stalled = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, 0);
		stalled.Start();
		string redirect = System.Environment.GetEnvironmentVariable("WWW_REDIRECT"), answer = "none";
		System.Environment.SetEnvironmentVariable("WWW_REDIRECT", "http://127.0.0.1:" + ((System.Net.IPEndPoint)stalled.LocalEndpoint).Port);
		try
		{
			// A time scale of 1000 lets the 30 s of frame time pass within the 10 s wait, and a
			// null answer marks the give-up.
			Time.timeScale = 1000f;
			Coroutiner.StartCoroutine(FBGraph.requestApi(r => answer = r));
			Run(() => answer != "none", 10f);
			Assert.Null(answer);
		}
		finally { System.Environment.SetEnvironmentVariable("WWW_REDIRECT", redirect); stalled.Stop(); }
	}

	[Fact]
	public void InvitesAndAsksGoToTheToggledFriends()
	{
		FBHost.AddFriend("11", "Ana", false);
		FBHost.AddFriend("12", "Ben", false);
		FBHost.AddFriend("13", "Cy", false);
		FBHost.AddFriend("21", "Dee", true);
		FBHost.AddFriend("22", "Eve", true);
		LogInAndResume(StartFacebook());
		Scene();

		// Ben is switched off, so the invite goes to ids 11 and 13 only, while the ask goes to
		// both app friends, 21 and 22.
		invites[1].toggle.isOn = false;
		receiver.invite();
		receiver.request();
		Assert.Equal(new[] { "INVITE|KM is better if played together! Download the app now!|11,13",
			"ASKFOR|" + Ask + "|21,22" }, FBHost.SentRequests);
		// Once the list is sent, the toggled friends are put back for the next tap.
		Assert.Equal(new[] { "11", "13" }, FBInitializer.dummyFriendsList.Select(f => f.id));
		Assert.Equal(2, FBInitializer.dummyAppFriendsList.Count);
	}

	[Fact]
	public void RequestsAreAcceptedOrAnsweredWithABall()
	{
		FBHost.AddRequest("r1", Ask, "21", "Cy");
		FBHost.AddRequest("r2", Gift, "22", "Dee");
		LogInAndResume(StartFacebook());
		Scene();

		var gift = requests[1];
		Assert.Equal("Dee gave you a Christmas ball!", gift.message.text);
		gift.requestAction();
		// Accepting the gift deletes r2, which leaves r1 as the only request held.
		Assert.Equal("r1", FBHost.Requests.Single()[0]);
		EngineHost.RunFrames(1);
		// A destroyed Unity object compares false, and the row's removal takes effect after the
		// frame.
		Assert.False(gift);

		requests[0].requestAction();
		// Answering the ask sends the Gift message to Cy's id, 21.
		Assert.Equal("SEND|" + Gift + "|21", FBHost.SentRequests.Single());
	}

	[Fact]
	public void ShareNeedsALoginAndSelectAllTogglesTheRows()
	{
		FBHost.AddFriend("11", "Ana", false);
		FBHost.AddFriend("12", "Ben", false);
		var fb = StartFacebook();
		var button = Add<UIClickReceiverFB>("Share");

		// The first tap prompts a login that is refused. The second logs in but shares nothing.
		// The third shares, and every tap logs one "FB Share" event.
		button.share();
		Assert.Equal(1, FBHost.LoginPrompts);
		Assert.False(FB.IsLoggedIn);
		FBHost.LoginAccepted = true;
		button.share();
		Assert.True(FB.IsLoggedIn);
		Assert.Empty(FBHost.SharedLinks);
		button.share();
		Assert.Equal("https://www.facebook.com/KapusoMilyonaryoPage", FBHost.SharedLinks.Single().ToString());
		Assert.Equal("setFbFlag(True)", EngineHost.AndroidCalls.Single());
		Assert.Equal(3, EngineHost.AnalyticsEvents.Count(e => e == "FB Share"));

		fb.SendMessage("OnApplicationPause", false);
		Scene();
		selectAll.isOn = true;
		// Unticking one row clears the select-all toggle.
		invites[0].deselectToggle(false);
		Assert.False(selectAll.isOn);
		// check(false) empties the list to send, and check(true) refills it with both friends.
		receiver.check(false);
		Assert.Empty(FBInitializer.dummyFriendsList);
		receiver.check(true);
		Assert.Equal(2, FBInitializer.dummyFriendsList.Count);
	}

	[Fact]
	public void HundredTwentyFriendsGoInFiftiesWhileCancelAndOfflineSendNothing()
	{
		for (int i = 0; i < 120; i++) FBHost.AddFriend((100 + i).ToString(), "F" + i, false);
		LogInAndResume(StartFacebook());
		Scene();

		receiver.invite();
		// Each sent request reads TYPE|message|ids, so field 2 split on commas is one batch.
		var batches = FBHost.SentRequests.Select(r => r.Split('|')[2].Split(',')).ToList();
		// The 120 ids, 100 to 219, go out as batches of 50, 50 and 20, starting at 100, 150 and
		// 200.
		Assert.Equal(new[] { 50, 50, 20 }, batches.Select(b => b.Length));
		Assert.Equal(new[] { "100", "150", "200" }, batches.Select(b => b[0]));
		Assert.Equal(120, FBInitializer.dummyFriendsList.Count);

		// A cancelled dialog sends nothing and reloads the toggled friends, once each.
		invites[0].toggle.isOn = false;
		FBHost.CancelRequests = true;
		receiver.invite();
		Assert.Equal(3, FBHost.SentRequests.Count);
		// Only one row is off, so the reload puts back 119 of the 120 friends.
		Assert.Equal(119, FBInitializer.dummyFriendsList.Count);

		// Offline, share only warns, even when logged in.
		var ui = Inactive("UI").AddComponent<UIManagerGameScene>();
		// A minimal UIManagerGameScene is set as the instance, so that share has a warning panel
		// and text to fill.
		UIManagerGameScene.instance = ui;
		ui.popupWarningPanel = Inactive("Warning");
		ui.warningText = Add<Text>("Warning Text");
		Application.internetReachability = NetworkReachability.NotReachable;
		receiver.share();
		Assert.True(ui.popupWarningPanel.activeSelf);
		Assert.StartsWith("No internet connection.", ui.warningText.text);
		// The settings message panel is shown as well, and no share is made and no event is
		// logged.
		Assert.True(SettingsGUI.instance.messagePanel.activeSelf);
		Assert.Empty(FBHost.SharedLinks);
		Assert.Empty(EngineHost.AnalyticsEvents);
	}
}
