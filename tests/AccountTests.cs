/*
 * Drives the GameScene's account flows end to end by making a button of the needed ButtonType,
 * clicking it, then waiting on the UI before asserting on panels, popup text, UserPrefs and the
 * Account held in Server.Accounts. The constructor gives each test a fresh UIManagerGameScene with
 * the menu shown. Seed puts accounts straight into the server. LogIn reaches a logged-in state
 * through the verify flow rather than the login screen. Popup and WaitForProgress wait for the
 * progress bar panel to close, so a message or stored value is read only after the request that
 * set it has finished.
 */
using System;
using System.Collections.Generic;
using Alnovio.PossibleGame;
using GameServer;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// The GameScene's account screens, clicked through ButtonOnClick against the game server stand-in.
public class AccountTests : SceneTest
{
	/// <summary>
	/// xUnit builds a new AccountTests for every test, so each test gets its own scene objects
	/// through this field.
	/// </summary>
	readonly UIManagerGameScene ui;

	// The GameScene's UIManagerGameScene with every panel, field and sprite it holds; the menu shows.
	public AccountTests()
	{
		// The object is activated only after FillFields and the components, options and panels
		// below are in place, so whatever runs on activation finds them set.
		ui = Inactive("UIManagerGameScene").AddComponent<UIManagerGameScene>();
		FillFields(ui);
		// These Image components are where the how-to-play buttons put their sprites, which
		// MenuScreensOpenTheirPanels reads back.
		foreach (GameObject tab in new[] { ui.howToPlayImage, ui.levelSelectionBtn, ui.gameplayBtn, ui.controlsBtn }) tab.AddComponent<Image>();
		ui.progressBar.AddComponent<RectTransform>();
		// The order fixes the indices of the edit dropdown: Visayas is 2 and NCR is 0, the values
		// EditProfileUpdatesAndANewMobileIsConfirmed checks.
		ui.regionDropDownEdit.AddOptions(new List<string> { "NCR", "Luzon", "Visayas", "Mindanao" });
		ui.menuPanel.SetActive(true);
		ui.gameObject.SetActive(true);
		EngineHost.Frame();
	}

	// A scene button: ButtonOnClick with its buttonClicked, clicked.
	static ButtonOnClick Click(ButtonType type)
	{
		// Every call makes a new GameObject. The returned ButtonOnClick can also be reused for its
		// other handlers, as the menu test does with its About button.
		ButtonOnClick button = new GameObject(type.ToString()).AddComponent<ButtonOnClick>();
		button.buttonClicked = type;
		button.OnClick();
		return button;
	}

	static Account Seed(bool active)
	{
		// Eight hex characters of a new Guid make each seeded email unique, so accounts from
		// different tests never share a key in Server.Accounts.
		string id = Guid.NewGuid().ToString("N").Substring(0, 8);
		// The mobile is "09" plus nine digits from the id's hash. For example, a hash of -123
		// gives 123, padded to "000000123", so the mobile is "09000000123". Kmid is the code that
		// Verify accepts, and the 40 coupons and 3 entries are the base for the later submit sums.
		Account account = new Account { Firstname = "Ana", Lastname = "Cruz", Gender = "Female", Email = id + "@example.com",
			Mobile = "09" + (Math.Abs(id.GetHashCode()) % 1000000000).ToString("D9"), Birthday = "1990-03-07",
			Address = "1 Rizal St", Region = "Visayas", Kmid = "654321", Active = active, Coupons = 40, Entries = 3 };
		// The write is under lock (Server) because WWW requests run on thread-pool tasks and can
		// reach the server while a test is seeding.
		lock (Server) Server.Accounts[account.Email] = account;
		return account;
	}

	void WaitForProgress()
	{
		// The progress bar panel is hidden again once the request it covered has been answered.
		Run(() => !ui.progressBarPanel.activeSelf);
	}

	void Popup(string message)
	{
		WaitForProgress();
		// The wait comes first, because the popup text is only final after the request behind it
		// returns.
		Assert.Equal(message, ui.popupMessage.text);
	}

	[Fact]
	public void RegisterSendsTheFormAndOpensVerification()
	{
		Click(ButtonType.GoToRegistration);
		Assert.True(ui.registrationPanel.activeSelf);
		ui.firstnameInput.text = "Ana";
		ui.lastnameInput.text = "Cruz";
		ui.femaleToggle.isOn = true;
		string email = Guid.NewGuid().ToString("N").Substring(0, 8) + "@example.com";
		ui.emailAddressInputReg.text = email;
		ui.mobileNumberInputReg.text = "0917" + new Random().Next(1000000, 9999999);
		ui.birthdayYearInput.text = "1990";
		// The month and day are entered without leading zeros and must be stored padded, as
		// "1990-03-07".
		ui.birthdayMonthInput.text = "3";
		ui.birthdayDayInput.text = "7";
		ui.addressInputReg.text = "1 Rizal St";
		// Index 3 of the registration dropdown is stored as "Visayas", as asserted below.
		ui.regionDropDownReg.value = 3;
		ui.tacToggle.isOn = true;
		Click(ButtonType.Register);
		WaitForProgress();
		Assert.True(ui.verificationPanel.activeSelf);
		Assert.False(ui.registrationPanel.activeSelf);
		Assert.Equal(email, UserPrefs.Email);
		Account account = Server.Accounts[email];
		Assert.Equal("Visayas", account.Region);
		Assert.Equal("1990-03-07", account.Birthday);

		// The same filled form is sent again. Its email is now in Server.Accounts, so the server
		// refuses it.
		ui.registrationPanel.SetActive(true);
		Click(ButtonType.Register);
		Popup("The email address is already registered.");
	}

	[Fact]
	public void VerifyActivatesLogsInAndGivesSevenLives()
	{
		Account account = Seed(false);
		UserPrefs.Email = account.Email;
		UserPrefs.Mobile = account.Mobile;
		// Lives start at 2, so the "7" after verification shows that lives are set, not kept.
		KMPrefs.SetString("lives", "2");
		ui.verificationPanel.SetActive(true);
		// A six-digit code that differs from the account's Kmid is refused by the server.
		ui.vericationCodeInput.text = "111111";
		Click(ButtonType.Verify);
		Popup("The KM ID you entered is invalid.");

		ui.vericationCodeInput.text = account.Kmid;
		Click(ButtonType.Verify);
		// The success panel shows first. The progress wait then makes sure the session values have
		// reached UserPrefs before they are read.
		Run(() => ui.successVerificationPanel.activeSelf);
		WaitForProgress();
		Assert.False(ui.verificationPanel.activeSelf);
		Assert.True(account.Active);
		Assert.Equal(account.SessionKey, UserPrefs.SessionKey);
		Assert.Equal("Ana Cruz", UserPrefs.Fullname);
		Assert.Equal("7", UserPrefs.Lives);
		Assert.Contains("pop_plug.mp4", EngineHost.PlayedMovies);
	}

	[Fact]
	public void ResendCodeTextsTheKmIdAgain()
	{
		Account account = Seed(false);
		UserPrefs.Email = account.Email;
		UserPrefs.Mobile = account.Mobile;
		Click(ButtonType.ResendCode);
		Popup(GameConstant.RESEND_CODE);
	}

	[Fact]
	public void LoginStoresTheAccountAndOpensTheLevelMap()
	{
		// The pending account is inactive and must be sent to verification. The active account
		// should load SelectLevel.
		Account pending = Seed(false), account = Seed(true);
		Click(ButtonType.GoToLogin);
		ui.emailAddressInputLogin.text = account.Email;
		// A real email paired with the wrong mobile is refused.
		ui.mobileNumberInputLogin.text = "09999999999";
		Click(ButtonType.Login);
		Popup("Invalid email address or mobile number.");

		ui.emailAddressInputLogin.text = pending.Email;
		ui.mobileNumberInputLogin.text = pending.Mobile;
		Click(ButtonType.Login);
		Run(() => ui.verificationPanel.activeSelf);
		Assert.False(ui.loginPanel.activeSelf);
		Assert.Equal(pending.Email, UserPrefs.Email);

		ui.emailAddressInputLogin.text = account.Email;
		ui.mobileNumberInputLogin.text = account.Mobile;
		Click(ButtonType.Login);
		Run(() => EngineHost.LoadedScene == "SelectLevel");
		Assert.Equal(account.SessionKey, UserPrefs.SessionKey);
		// The entries and coupons stored come from the seeded 3 and 40.
		Assert.Equal("3", UserPrefs.Entries);
		Assert.Equal("40", UserPrefs.Coupons);
	}

	/// <summary>
	/// Logs in through verification. Active is cleared first, so even an active seeded account goes
	/// through Verify, which activates it and stores its session in UserPrefs.
	/// </summary>
	void LogIn(Account account)
	{
		UserPrefs.Email = account.Email;
		UserPrefs.Mobile = account.Mobile;
		ui.vericationCodeInput.text = account.Kmid;
		account.Active = false;
		Click(ButtonType.Verify);
		Run(() => ui.successVerificationPanel.activeSelf);
		WaitForProgress();
	}

	[Fact]
	public void EditProfileUpdatesAndANewMobileIsConfirmed()
	{
		Account account = Seed(true);
		LogIn(account);
		Click(ButtonType.GoToUserProfile);
		Assert.Equal("Welcome, Ana!", ui.nameText.text);
		Click(ButtonType.GoToEditProfile);
		// The stored birthday 1990-03-07 is shown as "March 07, 1990".
		Assert.Equal("March 07, 1990", ui.birthdateText.text);
		Assert.Equal(account.Mobile, ui.mobileNumberInputProfile.text);
		// The stored region Visayas selects index 2 of the options added in the constructor.
		Assert.Equal(2, ui.regionDropDownEdit.value);
		ui.addressInputProfile.text = "2 Mabini St";
		ui.regionDropDownEdit.value = 0;
		Click(ButtonType.Update);
		Popup(GameConstant.UPDATE_PROFILE);
		Assert.Equal("NCR", account.Region);
		Assert.Equal("2 Mabini St", UserPrefs.Address);

		// Only the prefix changes, from 09xx to 0918, so the number is new but keeps its length.
		string mobile = "0918" + account.Mobile.Substring(4);
		ui.editProfilePanel.SetActive(true);
		ui.mobileNumberInputProfile.text = mobile;
		Click(ButtonType.Update);
		// A changed mobile is not saved at once. NeedToVerify is set and verification opens, and
		// the change lands only after the Kmid is verified.
		Run(() => ui.verificationPanel.activeSelf);
		Assert.Equal("true", UserPrefs.NeedToVerify);
		ui.vericationCodeInput.text = account.Kmid;
		Click(ButtonType.Verify);
		Popup(GameConstant.UPDATE_PROFILE);
		Assert.Equal(mobile, account.Mobile);
		Assert.Equal(mobile, UserPrefs.Mobile);
		Assert.Equal("false", UserPrefs.NeedToVerify);
	}

	[Fact]
	public void SubmitAtTheProfileSendsTheEntriesAndShowsTheTotals()
	{
		Account account = Seed(true);
		LogIn(account);
		// The last promo week began yesterday and ends in six days, so the current time falls
		// inside it and SubmitCompareDate shows the reminder instead of submitting.
		KMPrefs.SetString("LstWeekPromoDate", DateTime.Now.AddDays(-1).ToString("yyyy-MM-dd HH:mm:ss"));
		KMPrefs.SetString("EndOfPromoDate", DateTime.Now.AddDays(6).ToString("yyyy-MM-dd HH:mm:ss"));
		PlayerPrefs.SetString("LstWeekPromoMsg", "Last week of the promo!");
		// LastWeekMsg is emptied, so the reminder text asserted below must be the one stored under
		// LstWeekPromoMsg.
		GameConstant.LastWeekMsg = string.Empty;
		// The counts 2 and 3 under keys 701 and 703 add 5 entries to the seeded 3, giving 8. The 6
		// unsubmitted coupons raise the seeded 40 to 46.
		KMPrefs.SetInt("701", 2);
		KMPrefs.SetInt("703", 3);
		UserPrefs.UnsubmittedCoupons = "6";
		Click(ButtonType.SubmitCompareDate);
		Assert.True(ui.reminderPopUp.activeSelf);
		Assert.Equal("Last week of the promo!", ui.reminderMsg.text);
		Assert.Equal(3, account.Entries);

		// A bad session key makes the first submit fail. The totals asserted below show that the
		// code logs in again with the stored email and mobile and submits once more.
		UserPrefs.SessionKey = "expired";
		Click(ButtonType.Submit);
		Run(() => ui.submitEntriesPanel.activeSelf);
		WaitForProgress();
		Assert.Equal(8, account.Entries);
		Assert.Equal(46, account.Coupons);
		Assert.Equal("8", ui.profileSubmittedEntriesText.text);
		Assert.Equal("46", UserPrefs.Coupons);
		Assert.Equal("0", ui.unsubmittedCoupons.text);
		Assert.Equal(0, KMPrefs.GetInt("701"));
		Assert.False(ui.submitBtn.interactable);
	}

	[Fact]
	public void SubmitWithoutPromoDatesSendsAndAFailedLoginAgainStopsQuietly()
	{
		Account account = Seed(true);
		LogIn(account);
		// The 2 under 701 gives 3 + 2 = 5 entries. With no promo dates stored, the submit goes out
		// with no reminder.
		KMPrefs.SetInt("701", 2);
		Click(ButtonType.SubmitCompareDate);
		Run(() => account.Entries == 5);
		WaitForProgress();
		Assert.False(ui.reminderPopUp.activeSelf);

		// An expired session together with a wrong mobile makes the second login fail as well, so
		// the 1 under 702 stays unsent.
		UserPrefs.SessionKey = "expired";
		UserPrefs.Mobile = "09170000000";
		KMPrefs.SetInt("702", 1);
		Click(ButtonType.Submit);
		WaitForProgress();
		// Two extra frames give any late retry time to show before the test checks that nothing
		// changed.
		EngineHost.RunFrames(2);
		Assert.Equal(5, account.Entries);
		Assert.Equal(1, KMPrefs.GetInt("702"));
	}

	[Fact]
	public void LogoutSubmitsAndClearsTheUser()
	{
		Account account = Seed(true);
		LogIn(account);
		// The 4 under 702 gives 3 + 4 = 7, so logout must submit pending entries before it clears
		// the user.
		KMPrefs.SetInt("702", 4);
		ui.userProfilePanel.SetActive(true);
		Click(ButtonType.LogoutPopup);
		Assert.True(ui.popupLogoutPanel.activeSelf);
		Click(ButtonType.Logout);
		Run(() => !ui.popupLogoutPanel.activeSelf);
		WaitForProgress();
		Assert.Equal(7, account.Entries);
		Assert.Equal("", UserPrefs.SessionKey);
		Assert.Equal("", UserPrefs.Email);
		Assert.False(ui.userProfilePanel.activeSelf);
		Assert.True(ui.menuPanel.activeSelf);
		Assert.True(ui.goToLoginBtn.gameObject.activeSelf);
		Assert.False(ui.goToUserProfileBtn.gameObject.activeSelf);
	}

	[Fact]
	public void MenuScreensOpenTheirPanels()
	{
		// The About button is kept as close. Each closeAbout call steps back one level: first the
		// mechanics or POP container, then the about container, then the menu.
		ButtonOnClick close = Click(ButtonType.About);
		Assert.True(ui.aboutPanel.activeSelf);
		Assert.False(ui.menuPanel.activeSelf);
		Click(ButtonType.ShowMechanics);
		Assert.True(ui.mechanicsContainerPanel.activeSelf);
		close.closeAbout();
		Assert.False(ui.mechanicsContainerPanel.activeSelf);
		Click(ButtonType.ShowPOP);
		Assert.True(ui.popContainerPanel.activeSelf);
		close.closeAbout();
		Assert.False(ui.popContainerPanel.activeSelf);
		Assert.True(ui.aboutContainerPanel.activeSelf);
		close.closeAbout();
		Assert.False(ui.aboutPanel.activeSelf);
		Assert.True(ui.menuPanel.activeSelf);

		Click(ButtonType.HowToPlay);
		Assert.True(ui.howToPlay.activeSelf);
		Click(ButtonType.ShowGameplay);
		Assert.Same(ui.gameplaySprite, ui.howToPlayImage.GetComponent<Image>().sprite);
		Assert.Same(ui.gameplaySpriteBtnEnable, ui.gameplayBtn.GetComponent<Image>().sprite);
		Click(ButtonType.ShowControls);
		Assert.True(ui.scrollContainer.activeSelf);
		Assert.Same(ui.controlsSpriteBtnEnable, ui.controlsBtn.GetComponent<Image>().sprite);
		Click(ButtonType.ShowLevelSelection);
		Assert.False(ui.scrollContainer.activeSelf);
		Assert.Same(ui.levelSelectionSprite, ui.howToPlayImage.GetComponent<Image>().sprite);
		Click(ButtonType.Menu);
		Assert.False(ui.howToPlay.activeSelf);
		Assert.True(ui.menuPanel.activeSelf);

		Click(ButtonType.ShowWinMorePrizes);
		Assert.True(ui.mechanicsPanel.activeSelf);
		Click(ButtonType.ViewAppPrizes);
		Assert.Single(EngineHost.OpenedUrls);
		Click(ButtonType.TAC);
		Assert.True(ui.tacPanel.activeSelf && ui.androidContentText.activeSelf);

		Click(ButtonType.GoToLogin);
		Click(ButtonType.NotYetRegistered);
		Assert.True(ui.registrationPanel.activeSelf);
		Assert.False(ui.loginPanel.activeSelf);
		// The toggles are connected to these handlers here. After femaleBtnClick and then
		// maleBtnClick, only the male toggle stays on.
		ui.maleToggle.onValueChanged.AddListener(close.enableMale);
		ui.femaleToggle.onValueChanged.AddListener(close.enableFemale);
		close.femaleBtnClick();
		close.maleBtnClick();
		Assert.True(ui.maleToggle.isOn);
		Assert.False(ui.femaleToggle.isOn);
		close.tacBtnClick();
		Assert.True(ui.tacToggle.isOn);
		// Index 2 of the registration dropdown shows "Luzon" in the caption, and resetDropdownList
		// keeps all four options.
		ui.regionDropDownReg.value = 2;
		close.showDropdownLabel();
		close.resetDropdownList();
		Assert.True(ui.dropdownLabel.activeSelf);
		Assert.Equal(4, ui.regionDropDownReg.options.Count);
		Assert.Equal("Luzon", ui.regionDropDownReg.captionText.text);
		close.back(ui.registrationPanel);
		Assert.True(ui.loginPanel.activeSelf);
		Assert.False(ui.registrationPanel.activeSelf);

		// With no lives key stored, StartGame sets 7 lives before loading SelectLevel.
		KMPrefs.DeleteKey("lives");
		Click(ButtonType.StartGame);
		Assert.Equal("7", UserPrefs.Lives);
		Assert.Equal("SelectLevel", EngineHost.LoadedScene);
		Click(ButtonType.GetMoreLives);
		Assert.Equal("MoreLives", EngineHost.LoadedScene);
		Click(ButtonType.GoToLevelSelection);
		Assert.Equal("SelectLevel", EngineHost.LoadedScene);
	}

	[Fact]
	public void ErrorPathsShowTheirMessages()
	{
		// An empty code stops at ENTER_VERIF and a five-digit code at INCOMPLETE_VERIF. Both stop
		// before any request, so no progress bar shows.
		Click(ButtonType.Verify);
		Assert.Equal(GameConstant.ENTER_VERIF, ui.popupMessage.text);
		ui.vericationCodeInput.text = "12345";
		Click(ButtonType.Verify);
		Assert.Equal(GameConstant.INCOMPLETE_VERIF, ui.popupMessage.text);
		Assert.False(ui.progressBarPanel.activeSelf);

		Click(ButtonType.GoToRegistration);
		ui.firstnameInput.text = "Ana";
		Click(ButtonType.Register);
		Assert.Equal("Please enter your last name.", ui.popupMessage.text);
		Assert.False(ui.progressBarPanel.activeSelf);

		// The server has no such email, so the resend fails and shows "Server error.".
		UserPrefs.Email = "nobody@example.com";
		UserPrefs.Mobile = "09170000000";
		Click(ButtonType.ResendCode);
		Popup("Server error.");

		// With reachability set to NotReachable, Verify only shows the warning, even with a full
		// six-digit code.
		Application.internetReachability = NetworkReachability.NotReachable;
		ui.vericationCodeInput.text = "123456";
		Click(ButtonType.Verify);
		Assert.Equal("No internet connection. Please turn on your WIFI or data connection.", ui.warningText.text);
		Assert.False(ui.progressBarPanel.activeSelf);
	}
}
