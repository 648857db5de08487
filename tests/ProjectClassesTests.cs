/*
 * Checks the classes that need no scene: ValidateData on registration, login and update input,
 * Utils.parseJson on success, error and non-JSON replies, Data's entry totals and highest level,
 * and a coin pickup on a fresh install. ValidateData reports a failure by returning null and
 * writing the message to the UIManagerGameScene built at the start of the test. There is no scene
 * base class, so the constructor resets the engine host and the multiplier flag, which other tests
 * leave set.
 */
using System.Collections.Generic;
using Alnovio.PossibleGame;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// The rules of the form checks, the JSON reading, the entry totals and the user's prefs.
public class ProjectClassesTests
{
	public ProjectClassesTests()
	{
		EngineHost.Reset();
		// A multiplier still active from another test would double the coin checked at the end.
		PowerUp.Item1_Activated = 0;
	}

	[Fact]
	public void ValidateDataStopsAtTheFirstBadFieldAndMapsRegions()
	{
		var ui = new GameObject("UI").AddComponent<UIManagerGameScene>();
		ui.popupMessagePanel = new GameObject("Popup");
		ui.popupMessage = new GameObject("Message").AddComponent<Text>();
		ui.progressBarPanel = new GameObject("Progress");
		var form = new Dictionary<string, string> {
			{ "firstname", "Ana" }, { "middlename", "" }, { "lastname", "Cruz" }, { "gender", "Female" },
			{ "email", "ana@example.com" }, { "mobile", "09171234567" }, { "year", "1990" }, { "month", "3" }, { "day", "7" },
			{ "birthday", "1990-3-7" }, { "address", "1 Rizal St" }, { "region", "Visayas" }, { "terms_and_condition", "True" } };

		User user = new ValidateData(form).getValidUser(ValidationType.Registration);
		Assert.Equal("1990-3-7", user.birthday());
		Assert.Equal("Visayas", user.region);

		form["birthday"] = "1990-2-30";
		// February 30 is rejected as a date, so no user is returned, the message is shown and the
		// progress panel is hidden.
		Assert.Null(new ValidateData(form).getValidUser(ValidationType.Registration));
		Assert.Equal("Please enter a valid birthday.", ui.popupMessage.text);
		Assert.False(ui.progressBarPanel.activeSelf);
		form["birthday"] = "1990-2-28";
		form["terms_and_condition"] = "False";
		Assert.Null(new ValidateData(form).getValidUser(ValidationType.Registration));
		Assert.Equal("Please agree to the terms and conditions.", ui.popupMessage.text);

		// The mobile number here is valid and the email has no dot after the @, so the email
		// message is the one shown.
		Assert.Null(new ValidateData("09171234567", "ana@example").getValidUser(ValidationType.Login));
		Assert.Equal("Please enter a valid email address.", ui.popupMessage.text);
		// Ten digits fail the 11-digit mobile rule. With a valid mobile, "Select Area" then fails
		// the area check.
		Assert.Null(new ValidateData("1 Rizal St", "0917123456", "Luzon").getValidUser(ValidationType.Update));
		Assert.Equal("Please enter a valid 11-digit mobile number.", ui.popupMessage.text);
		Assert.Null(new ValidateData("1 Rizal St", "09171234567", "Select Area").getValidUser(ValidationType.Update));
		Assert.Equal("Please select your area.", ui.popupMessage.text);

		UserPrefs.Region = "Mindanao";
		// With no argument, the index comes from UserPrefs.Region; "Select Area" maps to 0.
		Assert.Equal(3, ValidateData.getRegionIndex());
		Assert.Equal(1, ValidateData.getRegionIndex("Luzon"));
		Assert.Equal(0, ValidateData.getRegionIndex("Select Area"));
	}

	[Fact]
	public void ParseJsonReadsSuccessAndErrorBodies()
	{
		string ok = "{\"success\":true,\"token\":\"abc\",\"level\":5,\"valid_on\":\"2016-07-01\",\"powerups\":{\"PU01\":2}}";
		Assert.Equal("true", Utils.parseJson(ok, "success"));
		Assert.Equal("abc", Utils.parseJson(ok, "token"));
		Assert.Equal("5", Utils.parseJson(ok, "level"));
		Assert.Equal("2016-07-01", Utils.parseJson(ok, "valid_on"));
		Assert.Equal("2", Utils.parseJson(Utils.parseJson(ok, "powerups"), "PU01"));

		string error = "{\"error\":\"login_failed\",\"error_description\":\"Wrong email or mobile.\"}";
		Assert.Equal("login_failed", Utils.parseJson(error, "error"));
		// A missing key and a body that is not JSON both give "" rather than null. Numbers and
		// booleans come back as text.
		Assert.Equal("", Utils.parseJson(error, "success"));
		Assert.Equal("", Utils.parseJson("<html>502 Bad Gateway</html>", "error"));
	}

	[Fact]
	public void DataTotalsTheSponsorEntriesAndKeepsTheHighestLevel()
	{
		KMPrefs.SetInt("701", 2);
		KMPrefs.SetInt("704", 3);
		KMPrefs.SetInt("705", 9);
		// Only "701" and "704" count toward the total, 2 + 3 = 5, while "705" at 9 is left out.
		Data.entriesTotal();
		Assert.Equal("5", UserPrefs.UnsubmittedEntries);

		Data.clearEntries();
		Data.entriesTotal();
		Assert.Equal("0", UserPrefs.UnsubmittedEntries);

		Data.SaveData(4, true, 3);
		// The lower level 2 does not overwrite the saved 4.
		Data.SaveData(2, true, 3);
		Assert.Equal(4, PlayerPrefs.GetInt("HighestLevel"));
	}

	[Fact]
	public void AFreshInstallLetsACoinBePickedUp()
	{
		// A fresh install has no active user, yet the coin still adds one coupon and one point.
		Assert.False(UserPrefs.isUserActive());
		var manager = new GameObject("GameManager").AddComponent<GameManager>();
		var coin = new GameObject("Coin").AddComponent<Coin>();
		var player = new GameObject("Player") { tag = "Player" };

		coin.gameObject.SendMessage("OnTriggerEnter2D", player.AddComponent<Collider2D>());

		Assert.Equal("1", UserPrefs.UnsubmittedCoupons);
		Assert.Equal(1f, manager.Points);
		Assert.False(coin.gameObject.activeSelf);
	}
}
