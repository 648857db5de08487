/*
 * Drives the GameScene store through KMStoreGUI and ButtonOnClick against a logged-in account on
 * the server. Wire fills the public GameObject, component and Sprite fields by reflection, so the
 * scripts find their objects and the children they look up. OpenStore sets
 * UIManagerGameScene.instance before activating the store, then waits until the costume names are
 * filled and the progress panel is hidden. Click waits for both progress panels to close. Each
 * exchange lowers the account's coupons on the server, and the new total is shown on screen.
 */
using System;
using System.Reflection;
using Alnovio.PossibleGame;
using GameServer;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// The store: KMStoreGUI opening, ButtonOnClick Exchange1-3 and CodeClaim, costumes.
public class StoreTests : SceneTest
{
	KMStoreGUI store;
	UIManagerGameScene ui;
	Account account;

	// A logged-in account on the server, stored on the device as a login stores it.
	void LogIn(int coupons)
	{
		account = new Account { Email = "store@example.com", Mobile = "09170000017", Active = true, SessionKey = "store-session", Coupons = coupons };
		Server.Accounts[account.Email] = account;
		UserPrefs.SessionKey = account.SessionKey;
		// The email and mobile are kept on the device, which a fresh login needs when the session
		// key is stale.
		UserPrefs.saveEmailAndMobile(new User { email = account.Email, mobile = account.Mobile });
		UserPrefs.Coupons = coupons.ToString();
	}

	// Each UI field the scene wires gets an object of its kind (panels hidden), with the children
	// the scripts look up: "Text" (counters), "Progress Text", "Scrollbar"; sprites are named after their field.
	static void Wire(object target)
	{
		foreach (FieldInfo f in target.GetType().GetFields(BindingFlags.Public | BindingFlags.Instance)) {
			// A Sprite is not a component, so once it gets its named Sprite the field is skipped
			// by the next check.
			if (f.FieldType == typeof(Sprite)) f.SetValue(target, new Sprite { name = f.Name });
			if (f.FieldType != typeof(GameObject) && !typeof(Component).IsAssignableFrom(f.FieldType)) continue;
			var go = new GameObject(f.Name);
			go.SetActive(f.FieldType != typeof(GameObject));
			go.AddComponent<Image>();
			new GameObject("Text").AddComponent<Text>().transform.SetParent(go.transform);
			new GameObject("Progress Text").AddComponent<Text>().transform.SetParent(go.transform);
			new GameObject("Scrollbar").AddComponent<Scrollbar>().transform.SetParent(go.transform);
			// GetComponent returns the Image already added when the field wants an Image; any
			// other component type is added.
			f.SetValue(target, f.FieldType == typeof(GameObject) ? (object)go : go.GetComponent(f.FieldType) ?? go.AddComponent(f.FieldType));
		}
	}

	// The store panel of GameScene, beside the scene's UIManagerGameScene, opened by KMStoreGUI.Start.
	void OpenStore()
	{
		ui = Inactive("UI").AddComponent<UIManagerGameScene>();
		Wire(ui);
		// Set before the store is activated, so the store's startup can reach the scene UI through
		// the static instance.
		UIManagerGameScene.instance = ui;
		var go = Inactive("KMStore");
		store = go.AddComponent<KMStoreGUI>();
		Wire(store);
		go.SetActive(true);
		// Text in costumeName2 together with a hidden progress panel marks the store's opening
		// calls as finished.
		Run(() => store.costumeName2.text != "" && !store.progressBarPanel.activeSelf);
	}

	void Click(ButtonType type)
	{
		var button = new GameObject(type.ToString()).AddComponent<ButtonOnClick>();
		button.buttonClicked = type;
		button.OnClick();
		Run(() => !store.progressBarPanel.activeSelf && !ui.progressBarPanel.activeSelf);
	}

	void AssertMessage(string body, Sprite image)
	{
		Assert.True(store.messagePanel.activeSelf);
		Assert.Equal(body, store.messageBody.text);
		Assert.Same(image, store.messageImage.sprite);
	}

	[Fact]
	public void OpeningTheStoreShowsPricesNamesCostumesAndSubmitsCoupons()
	{
		LogIn(500);
		UserPrefs.UnsubmittedCoupons = "30";
		KMPrefs.SetInt("701", 2);
		KMPrefs.SetInt("CodeDiscount", 20);
		PowerUp.PromoValidity = DateTime.Today.AddDays(3).ToString("yyyy-MM-dd");

		OpenStore();

		Assert.Equal(new[] { "Multiplier", "Flying", "Revive" }, new[] { store.puName1.text, store.puName2.text, store.puName3.text });
		// A discount of 20 with a promo still valid gives 80, 120 and 160 in place of the full
		// 100, 150 and 200.
		Assert.Equal(new[] { "80 GMA Coupons", "120 GMA Coupons", "160 GMA Coupons" }, new[] { store.puCost1.text, store.puCost2.text, store.puCost3.text });
		Assert.Equal(new[] { "Tobz", "Free", "Super Tobz", "150 GMA Coupons" },
			new[] { store.costumeName1.text, store.costumePrice1.text, store.costumeName2.text, store.costumePrice2.text });
		Assert.True(store.powerUpsPanel.activeSelf);
		Assert.False(store.costumePanel.activeSelf);
		// Opening the store submits the stored coupons and entries: 500 + 30 = 530 coupons, and
		// the 2 under "701" become the account's entries.
		Assert.Equal(530, account.Coupons);
		Assert.Equal(2, account.Entries);
		Assert.Equal("0", UserPrefs.UnsubmittedCoupons);
		Assert.Equal("x 530", store.totalGMACoupons.text);
	}

	[Fact]
	public void BuyingAPowerUpPaysFromTheAccountAndCountsIt()
	{
		LogIn(500);
		account.Powerups["PU01"] = 2;
		PowerUp.ItemOneCount = 2;
		OpenStore();

		Click(ButtonType.Exchange1);

		// With no code discount the Multiplier costs 100, so 500 becomes 400, and the server and
		// local counts each go from 2 to 3.
		Assert.Equal(400, account.Coupons);
		Assert.Equal(3, account.Powerups["PU01"]);
		Assert.Equal(3, PowerUp.ItemOneCount);
		Assert.True(store.counter1.gameObject.activeSelf);
		Assert.Equal("3", store.counter1.transform.Find("Text").GetComponent<Text>().text);
		Assert.Equal("x 400", store.totalGMACoupons.text);
		AssertMessage("You now have a Multiplier.\n You have exchanged x 100 GMA coupons.", store.success);
	}

	[Fact]
	public void ExchangingACostumeAndActivatingOne()
	{
		LogIn(500);
		OpenStore();

		store.costume2();
		Run(() => !store.progressBarPanel.activeSelf);

		Assert.Equal(new[] { "AV02" }, account.Avatars);
		// The second costume costs 150, so 500 - 150 = 350, and the account gains AV02.
		Assert.Equal(350, account.Coupons);
		Assert.Equal("350", UserPrefs.Coupons);
		Assert.Equal(1, CostumePrefs.CostumeTwoCount);
		Assert.False(store.exchangeBtnCostume2.gameObject.activeSelf);
		AssertMessage("You now have a Super Tobz.\n You have exchanged x 150 GMA coupons.", store.success);

		// activateCostume(false) selects the second costume: its button shows inUse and is
		// disabled, while the first costume's exchange button becomes clickable.
		store.activateCostume(false);
		Assert.Equal(new[] { 0, 1 }, new[] { CostumePrefs.CostumeOneActivated, CostumePrefs.CostumeTwoActivated });
		Assert.Same(store.inUse, store.availableBtn.GetComponent<Image>().sprite);
		Assert.False(store.availableBtn.interactable);
		Assert.True(store.exchangeBtnCostume1.interactable);
	}

	[Fact]
	public void ClaimingAKmCodeStoresItsDiscountAndShowsDiscountedCosts()
	{
		LogIn(500);
		string validOn = DateTime.Today.AddDays(5).ToString("yyyy-MM-dd");
		Server.KmCodes["KM20"] = new KmCode(20, validOn);
		UserPrefs.UnsubmittedCoupons = "10"; // with no entries, the lives still reach the server
		UserPrefs.Lives = "3";
		OpenStore();
		Assert.Equal(3, account.Lives);
		// No code discount is stored yet, so the Multiplier shows its full 100.
		Assert.Equal("100 GMA Coupons", store.puCost1.text);

		store.kmCodeInput.text = "KM20";
		UserPrefs.SessionKey = "stale"; // an expired session logs in again and claims
		Click(ButtonType.CodeClaim);
		Run(() => store.successStatsPanel.activeSelf);

		Assert.Equal(20, KMPrefs.GetInt("CodeDiscount"));
		// The claim stores the code's 20 and its valid date, which brings the costs down to 80,
		// 120 and 160 and clears the input.
		Assert.Equal(validOn, PowerUp.PromoValidity);
		Assert.True(store.successStatsPanel.activeSelf);
		Assert.Equal(new[] { "80 GMA Coupons", "120 GMA Coupons", "160 GMA Coupons" }, new[] { store.puCost1.text, store.puCost2.text, store.puCost3.text });
		Assert.Equal("", store.kmCodeInput.text);
	}

	[Fact]
	public void TooFewCouponsAndABadKmCodeShowTheirMessages()
	{
		LogIn(150);
		OpenStore();

		Click(ButtonType.Exchange3);
		// Revive costs 200 with no discount, more than the 150 held, so nothing is spent or added.
		AssertMessage("You do not have enough GMA coupons to exchange. \n Please collect more GMA coupons.", store.error);
		Assert.Equal(150, account.Coupons);
		Assert.Equal(0, account.Powerups["PU03"]);

		// A token request that fails (nothing listens at the address) lets go of the store.
		var nothing = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, 0);
		nothing.Start();
		string redirect = Environment.GetEnvironmentVariable("WWW_REDIRECT");
		// Port 0 asks the system for a free port. Stopping the listener leaves that port with
		// nothing listening, so the request sent to it fails. The previous value is restored in
		// finally.
		Environment.SetEnvironmentVariable("WWW_REDIRECT", "http://127.0.0.1:" + ((System.Net.IPEndPoint)nothing.LocalEndpoint).Port);
		nothing.Stop();
		try { Click(ButtonType.Exchange1); }
		finally { Environment.SetEnvironmentVariable("WWW_REDIRECT", redirect); }
		Assert.True(ui.popupWarningPanel.activeSelf);
		Assert.Equal(150, account.Coupons);

		store.kmCodeInput.text = "NOPE";
		Click(ButtonType.CodeClaim);
		AssertMessage("Input a valid KM Code to be able to claim it.", store.error);
		// An unknown code clears the input and stores no discount.
		Assert.Equal("", store.kmCodeInput.text);
		Assert.Equal(0, KMPrefs.GetInt("CodeDiscount"));
	}

	[Fact]
	public void APastPromoShowsFullPricesAndAStaleSessionLogsInAgainToBuy()
	{
		LogIn(500);
		KMPrefs.SetInt("CodeDiscount", 20);
		PowerUp.PromoValidity = DateTime.Today.AddDays(-1).ToString("yyyy-MM-dd");
		OpenStore();
		// A promo date in the past means the stored discount of 20 is not applied.
		Assert.Equal(new[] { "100 GMA Coupons", "150 GMA Coupons", "200 GMA Coupons" }, new[] { store.puCost1.text, store.puCost2.text, store.puCost3.text });

		UserPrefs.SessionKey = "stale";
		Click(ButtonType.Exchange2);

		// The stale session is replaced by the account's key through a new login, after which
		// Flying costs 150, so 500 - 150 = 350.
		Assert.Equal(account.SessionKey, UserPrefs.SessionKey);
		Assert.Equal(350, account.Coupons);
		Assert.Equal(1, PowerUp.ItemTwoCount);
		AssertMessage("You now have a Flying.\n You have exchanged x 150 GMA coupons.", store.success);
	}
}
