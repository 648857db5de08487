/*
 * Builds a minimal level scene for each test, with GameManager, LevelManager, CollectedEntries and
 * a GUIManager, and drives it through trigger messages and InGameSelection buttons. Touch makes a
 * collider whose tag decides how a trigger reacts, Contact delivers it to a component, and Press
 * creates a button of one TapType and clicks it. LoggedIn puts an account on the server and puts
 * the matching session, lives and promo end date into the prefs that the submit paths read. The
 * assertions then check prefs, GUI screens and the server account.
 */
using System;
using Alnovio.PossibleGame;
using UnityEngine;
using Xunit;
using Tap = Alnovio.PossibleGame.InGameSelection.TapType;

// The level: hopping, pickups, finish, scrolling and the in-game buttons.
public class LevelTests : SceneTest
{
	GameManager game;
	LevelManager level;
	GUIManager gui;

	// What a level scene holds: the managers, the entries list and the GUI with its screens hidden.
	public LevelTests()
	{
		game = new GameObject("GameManager").AddComponent<GameManager>();
		level = new GameObject("LevelManager").AddComponent<LevelManager>();
		new GameObject("CollectedEntries").AddComponent<CollectedEntries>();
		// The GUI stays inactive while FillFields sets its references and the proceed button is
		// switched on, so both are set before the object wakes. The finish tests then check
		// whether that button gets hidden.
		gui = Inactive("GUI").AddComponent<GUIManager>();
		FillFields(gui);
		gui.levelProceedBtn.SetActive(true);
		gui.gameObject.SetActive(true);
	}

	static Collider2D Touch(string tag)
	{
		return new GameObject(tag) { tag = tag }.AddComponent<Collider2D>();
	}

	static void Contact(MonoBehaviour target, Collider2D collider)
	{
		// SendMessage calls the handler by name on the target's GameObject, so no physics step is
		// needed for a contact.
		target.SendMessage("OnTriggerEnter2D", collider);
	}

	static InGameSelection Press(Tap tap)
	{
		var button = new GameObject(tap.ToString()).AddComponent<InGameSelection>();
		button.tap = tap;
		button.OnClick();
		return button;
	}

	T Pickup<T>() where T : PickableObject
	{
		return new GameObject(typeof(T).Name).AddComponent<T>();
	}

	GameServer.Account LoggedIn(string session)
	{
		// Ten coupons and four entries are the starting totals that the submit assertions add to.
		var account = new GameServer.Account { Email = session + "@example.com", Mobile = "09171234567", Active = true, SessionKey = session, Coupons = 10, Entries = 4 };
		Server.Accounts[account.Email] = account;
		UserPrefs.SessionKey = session;
		KMPrefs.SetString("lives", "7");
		// The promo end lies 37 days ahead, later than any last-week date the tests set.
		KMPrefs.SetString("EndOfPromoDate", DateTime.Now.AddDays(37).ToString("yyyy-MM-dd HH:mm:ss"));
		return account;
	}

	[Fact]
	public void ATapStartsTheHopsAndTheTriggersSetTheNextHeight()
	{
		new GameObject("Ground") { layer = 8 }.AddComponent<Collider2D>();
		var tobz = Inactive("Tobz");
		tobz.tag = "Player";
		var sound = tobz.AddComponent<AudioSource>();
		var animator = tobz.AddComponent<Animator>();
		var hop = tobz.AddComponent<HopHop>();
		hop.groundCheckTransform = new GameObject("GroundCheck").transform;
		hop.groundCheckTransform.SetParent(tobz.transform);
		// The ground collider sits on layer 8, and the mask 1 << 8 selects only that layer, so the
		// ground check finds it.
		hop.groundCheckLayerMask = 1 << 8;
		hop.hopHeight = 0;
		tobz.SetActive(true);
		EngineHost.RunFrames(2);
		Assert.True(animator.GetBool("Grounded"));
		Assert.Equal(0f, tobz.transform.position.x);

		hop.MainActionStart();
		Assert.True(sound.isPlaying);
		Run(() => tobz.transform.position.y < -2.4f, 3);
		Assert.False(animator.GetBool("Grounded"));
		Assert.InRange(tobz.transform.position.x, 1.3f, 1.5f);

		// The trigger receives a collider added to the player here, and the jump-down contact
		// reuses it through GetComponent.
		Contact(new GameObject("Up").AddComponent<TriggerJumpUp>(), tobz.AddComponent<Collider2D>());
		Run(() => tobz.transform.position.y > -2.1f, 3);
		Contact(new GameObject("Down").AddComponent<TriggerJumpDown>(), tobz.GetComponent<Collider2D>());
		Assert.True(game.jumpDown && !game.jumpUp);
		Run(() => tobz.transform.position.y < -2.5f, 3);
		Assert.InRange(tobz.transform.position.x, 3.9f, 4.6f);
	}

	[Fact]
	public void PickupsAddTheSponsorsEntriesAndPodsCountJumps()
	{
		var entries = Pickup<Entries>();
		// The sponsor ID is also the prefs key of its entry count, so 703 is stored and read back
		// under "703".
		entries.DBSPonsorID = 703;
		Contact(entries, Touch("Player"));
		Assert.False(entries.gameObject.activeSelf);
		Assert.Equal(1, KMPrefs.GetInt("703"));
		var row = Assert.Single(UnityEngine.Object.FindObjectOfType<CollectedEntries>().PlayerEntriesList);
		Assert.Equal(703, row.sponsorID);
		Assert.Equal(DateTime.Now.ToString("yyyy-MM-dd"), row.playDate);

		var pod = new GameObject("Pod").AddComponent<PodTrigger>();
		pod.podGreen = Inactive("PodGreen");
		Contact(pod, Touch("Player"));
		Assert.True(pod.podGreen.activeSelf);
		Assert.Equal(1, level.jumpedTime);
		// Only the Recycle contact deactivates the pod; the earlier Player contact left it active
		// and counted a jump.
		Contact(pod, Touch("Recycle"));
		Assert.False(pod.gameObject.activeSelf);
	}

	[Fact]
	public void TheFinishSavesTheLevelTotalsTheEntriesAndShowsTheTrivia()
	{
		// The level number comes from "json" and is saved as HighestLevel. The unsubmitted total
		// comes from the sponsor counts, so "701" at 2 gives "2".
		PlayerPrefs.SetInt("json", 3);
		PlayerPrefs.SetString("LoadLevelJson", "3");
		KMPrefs.SetInt("701", 2);
		game.tapToStart = true;
		var finish = new GameObject("Finish").AddComponent<FinishLevelTrigger>();

		Contact(finish, Touch("Player"));
		Assert.False(game.tapToStart);
		Assert.True(gui.TriviaScreen.activeSelf);
		Assert.Equal(1, PlayerPrefs.GetInt("JustWon"));
		Assert.Equal(3, PlayerPrefs.GetInt("HighestLevel"));
		Assert.Equal("2", UserPrefs.UnsubmittedEntries);
		// With entries only from earlier play, submit stays disabled. After an entry is picked up
		// in this level, a second finish, reached under the SuperTobz tag, enables it.
		Assert.False(gui.submitAtCongrats.interactable);
		Assert.True(gui.levelProceedBtn.activeSelf);

		var entries = Pickup<Entries>();
		entries.DBSPonsorID = 701;
		Contact(entries, Touch("Player"));
		Contact(finish, Touch("SuperTobz"));
		Assert.True(gui.submitAtCongrats.interactable);
	}

	[Fact]
	public void TheSkyScrollsWhileTheLevelRunsAndABackgroundLeftBehindMovesOn()
	{
		var sky = Inactive("Sky");
		var renderer = sky.AddComponent<Renderer>();
		sky.AddComponent<ParallaxOffset>().Speed = 300;
		sky.SetActive(true);
		new GameObject("Camera") { tag = "MainCamera" }.AddComponent<Camera>();
		var behind = new GameObject("Background");
		behind.transform.position = new Vector3(-20, 0, 0);
		behind.AddComponent<ParallaxBG>();
		var ahead = new GameObject("Background2");
		ahead.transform.position = new Vector3(5, 0, 0);
		ahead.AddComponent<ParallaxBG>();

		EngineHost.RunFrames(2);
		Assert.Equal(0f, renderer.material.mainTextureOffset.x);
		Assert.Equal(5f, ahead.transform.position.x);
		Assert.Equal(39f, behind.transform.position.y);
		Assert.InRange(behind.transform.position.x, 767.4f, 767.5f);

		game.tapToStart = true;
		EngineHost.RunFrames(3);
		Assert.Equal(0.06f, renderer.material.mainTextureOffset.x, 3);
	}

	[Fact]
	public void SubmitSendsTheEntriesAndShowsTheTotals()
	{
		var account = LoggedIn("level-submit");
		// A last-week date 30 days ahead keeps this submit from stopping at the reminder popup.
		KMPrefs.SetString("LstWeekPromoDate", DateTime.Now.AddDays(30).ToString("yyyy-MM-dd HH:mm:ss"));
		PlayerPrefs.SetInt("json", 5);
		UserPrefs.UnsubmittedCoupons = "6";
		KMPrefs.SetInt("701", 2);
		KMPrefs.SetInt("704", 1);
		PlayerPrefs.SetInt("JustWon", 1);
		Press(Tap.AfterFun);
		Assert.True(gui.CongratsScreen.activeSelf);

		Press(Tap.Submit);
		Assert.True(gui.loadingRadial.activeSelf);
		Run(() => gui.SuccessSubmitScreen.activeSelf);
		Assert.False(gui.CongratsScreen.activeSelf || gui.loadingRadial.activeSelf || gui.errorPopUp.activeSelf);
		// Seven is the account's four entries plus 2 from "701" and 1 from "704". Sixteen is its
		// ten coupons plus the six unsubmitted ones. Level 5 comes from "json".
		Assert.Equal(" x 7", gui.submittedEntries.text);
		Assert.Equal("16", UserPrefs.Coupons);
		Assert.Equal(5, account.Level);
		Assert.Equal(0, KMPrefs.GetInt("701"));
		Assert.Equal("0", UserPrefs.UnsubmittedCoupons);
	}

	[Fact]
	public void TheButtonsLoadTheirScenesAndUseThePowerUps()
	{
		PlayerPrefs.SetString("LoadLevelJson", "4");
		KMPrefs.SetString("lives", "3");
		// The level number travels in LoadLevelJson and "json", raised here from 4 to 5, while the
		// scene loaded is "Level 1".
		Press(Tap.NextLevel);
		Assert.Equal("Level 1", EngineHost.LoadedScene);
		Assert.Equal("5", PlayerPrefs.GetString("LoadLevelJson"));
		Assert.Equal(5, PlayerPrefs.GetInt("json"));
		Press(Tap.MoreLives);
		Assert.Equal("MoreLives", EngineHost.LoadedScene);
		Press(Tap.Retry);
		Assert.Equal("Level 1", EngineHost.LoadedScene);
		Press(Tap.LevelMap);
		Assert.Equal("SelectLevel", EngineHost.LoadedScene);
		// GuestRegister and GuestLogin each leave a flag in KMPrefs for the scene they lead to,
		// and the latter loads GameScene.
		Press(Tap.GuestRegister);
		Assert.Equal(1, KMPrefs.GetInt("GuestRegister"));
		Press(Tap.GuestLogin);
		Assert.Equal(1, KMPrefs.GetInt("GuestSubmit"));
		Assert.Equal("GameScene", EngineHost.LoadedScene);

		game.AddPoints(30);
		game.powerUpCost = 20;
		Press(Tap.PowerUp);
		// With 30 points and a cost of 20, only the first press buys, leaving 10; the second press
		// finds too few points.
		Press(Tap.PowerUp);
		Assert.Equal(10f, game.Points);

		PowerUp.ItemTwoCount = 1;
		Press(Tap.PU_Fly);
		Assert.Equal(1, PowerUp.FlyingPUActivated);
		Assert.Equal("0", gui.pu_Flying_Count.text);
		Assert.False(gui.pu_Flying.interactable);

		PowerUp.ItemThreeCount = 2;
		// The revive screen is shown over a paused game. Using the power-up resumes time, spends
		// one of the two revives and records hasRevived.
		Time.timeScale = 0;
		gui.reviveScreen.SetActive(true);
		Press(Tap.PU_Revive);
		Assert.Equal(1f, Time.timeScale);
		Assert.Equal("1", gui.pu_Revive_Count.text);
		Assert.False(gui.reviveScreen.activeSelf);
		Assert.Equal(1, PowerUp.RevivePUActivated);
		Assert.Equal(1, KMPrefs.GetInt("hasRevived"));

		PlayerPrefs.SetInt("JustLose", 1);
		Press(Tap.AfterFun);
		Assert.True(gui.GameOverScreen.activeSelf);
		gui.GameOverScreen.SetActive(false);
		gui.errorPopUp.SetActive(true);
		Press(Tap.Close);
		Assert.True(gui.GameOverScreen.activeSelf);
		Assert.False(gui.errorPopUp.activeSelf);
	}

	// Branches: the double power-up, a guest's submit, a retry with no lives, the last level,
	// a submit in the promo's last week and an expired session.
	[Fact]
	public void TheDoublePowerUpDoublesCouponsAndEntries()
	{
		PowerUp.ItemOneCount = 1;
		Press(Tap.PU_Double);
		// The second press changes nothing: Item1_Activated stays 1 and only one item is spent.
		Press(Tap.PU_Double);
		Assert.Equal(1, PowerUp.Item1_Activated);
		Assert.Equal(0, PowerUp.ItemOneCount);
		Assert.Equal("0", gui.pu_Multiplier_Count.text);
		Assert.False(gui.pu_Multiplier.interactable);

		// While the multiplier is on, a coin gives 2 coupons and 2 points, and a sponsor entry
		// counts 2.
		Contact(Pickup<Coin>(), Touch("Player"));
		var entries = Pickup<Entries>();
		entries.DBSPonsorID = 702;
		Contact(entries, Touch("Player"));
		Assert.Equal("2", UserPrefs.UnsubmittedCoupons);
		Assert.Equal(2f, game.Points);
		Assert.Equal(2, KMPrefs.GetInt("702"));

		// After another LevelManager starts, the next coin adds one coupon, so the total becomes 3
		// instead of 4.
		new GameObject("Next level").AddComponent<LevelManager>();
		Contact(Pickup<Coin>(), Touch("Player"));
		Assert.Equal("3", UserPrefs.UnsubmittedCoupons);
	}

	[Fact]
	public void AGuestSubmitsThroughLoginAndNoLivesLeadToMoreLives()
	{
		// With no session key set, submit sends the player to GameScene with GuestSubmit set.
		Press(Tap.Submit);
		Assert.Equal("GameScene", EngineHost.LoadedScene);
		Assert.Equal(1, KMPrefs.GetInt("GuestSubmit"));

		KMPrefs.SetString("lives", "0");
		Press(Tap.Retry);
		// With "0" lives, Retry leads to MoreLives instead of "Level 1".
		Assert.Equal("MoreLives", EngineHost.LoadedScene);

		PlayerPrefs.SetString("LoadLevelJson", "42");
		Contact(new GameObject("Finish").AddComponent<FinishLevelTrigger>(), Touch("Player"));
		Assert.False(gui.levelProceedBtn.activeSelf);
	}

	[Fact]
	public void ALastWeekSubmitRemindsFirstAndAnExpiredSessionAsksForLogin()
	{
		LoggedIn("level-reminder");
		// A last-week date in the past makes submit show the reminder with
		// GameConstant.LastWeekMsg first and hide the congrats screen.
		KMPrefs.SetString("LstWeekPromoDate", DateTime.Now.AddDays(-1).ToString("yyyy-MM-dd HH:mm:ss"));
		GameConstant.LastWeekMsg = "Last week of the promo!";
		KMPrefs.SetInt("702", 1);
		gui.SetCongratsScreen(true);
		Press(Tap.Submit);
		Assert.True(gui.reminderPopUp.activeSelf);
		Assert.Equal("Last week of the promo!", gui.reminderMsg.text);
		Assert.False(gui.CongratsScreen.activeSelf);

		UserPrefs.SessionKey = "expired";
		// The server refuses "expired", and the test expects the guest panel with the
		// expired-session text and no register button.
		Press(Tap.SubmitAtReminder);
		Run(() => gui.GuestPanelCongrats.activeSelf);
		Assert.StartsWith("Your session has expired", gui.expiredMessage.text);
		Assert.False(gui.registerBtn.activeSelf);

		UserPrefs.SessionKey = "level-reminder";
		// With the valid session back, the same reminder button submits, and Close then returns to
		// the congrats screen.
		Press(Tap.SubmitAtReminder);
		Run(() => gui.SuccessSubmitScreen.activeSelf);
		Press(Tap.Close);
		Assert.False(gui.reminderPopUp.activeSelf);
		Assert.True(gui.CongratsScreen.activeSelf);
	}
}
