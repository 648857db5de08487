/*
 * Exercises the form helpers, the encrypted prefs, the weekly date range and the API list calls.
 * Field builds an inactive input with its CustomText filter and runs one frame before returning
 * it, so every text assignment afterwards passes through the filter. The server-backed test reads
 * the endpoint and token out of the oAuth reply before it asks for sponsors or objectives. It adds
 * an objective to the shared Server list only for its own run.
 */
using System;
using Alnovio.PossibleGame;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// The form helpers, the encrypted prefs, the weekly range and the two list calls.
public class FormsTests : SceneTest
{
	static InputField Field(string name)
	{
		// The object starts inactive, so the InputField and CustomText, with mainInputField
		// already linked, are both in place before activation wakes them.
		var field = Inactive(name).AddComponent<InputField>();
		field.gameObject.AddComponent<CustomText>().mainInputField = field;
		field.gameObject.SetActive(true);
		EngineHost.Frame();
		return field;
	}

	static GameObject Child(GameObject parent, string name)
	{
		var child = new GameObject(name);
		child.AddComponent<RectTransform>();
		child.transform.SetParent(parent.transform, false);
		return child;
	}

	[Fact]
	public void FormHelpersFilterOpenTheDropdownAndScrollToTheBottom()
	{
		var field = Field(CustomText.FIRSTNAME);
		// "Jo-Ann@2!" becomes "Jo-Ann2": the first-name filter keeps the letters, the digit and
		// the hyphen, and drops @ and !.
		field.text = "Jo-Ann@2!";
		Assert.Equal("Jo-Ann2", field.text);

		var dropdown = new GameObject("Dropdown");
		var container = Child(dropdown, "Container").transform;
		var image = Child(dropdown, "Image");
		var script = dropdown.AddComponent<DropdownScript>();
		// The container starts collapsed with its image hidden. Each OnPointerDown toggles it,
		// scaling y up to 1 and showing the image, then back again.
		Run(() => container.localScale.y < 0.01f);
		Assert.False(image.activeSelf);
		script.OnPointerDown(null);
		Run(() => container.localScale.y > 0.99f);
		Assert.True(image.activeSelf);
		script.OnPointerDown(null);
		Run(() => container.localScale.y < 0.01f);
		Assert.False(image.activeSelf);

		var scrollBar = new GameObject("Scrollbar").AddComponent<Scrollbar>();
		scrollBar.value = 1;
		var reg = new GameObject("Registration").AddComponent<RegScrollButton>();
		reg.scrollBar = scrollBar;
		reg.scrollBtn = new GameObject("Scroll Button");
		// The listener runs ScrollOnValueChanged whenever the bar moves. The first scrollDown
		// leaves the button shown, and the second brings the value to 0, after which the button is
		// expected hidden.
		scrollBar.onValueChanged.AddListener(v => reg.ScrollOnValueChanged());
		reg.scrollDown();
		Assert.True(reg.scrollBtn.activeSelf);
		reg.scrollDown();
		Assert.Equal(0f, scrollBar.value);
		Assert.False(reg.scrollBtn.activeSelf);
	}

	[Fact]
	public void PrefsKeepEncryptedValuesAndTheListsComeFromTheServer()
	{
		KMPrefs.SetString("email", "ana@example.com");
		KMPrefs.SetString("address", "Sto. Ni\u00f1o, Para\u00f1aque");
		Assert.Equal("Sto. Ni\u00f1o, Para\u00f1aque", KMPrefs.GetString("address"));
		CostumePrefs.CostumeOnePrice = "150";
		CostumePrefs.CostumeTwoActivated = 1;
		// The plain key is absent from PlayerPrefs, so KMPrefs does not store the value under its
		// own name. The ñ characters still come back unchanged.
		Assert.False(PlayerPrefs.HasKey("email"));
		Assert.Equal("ana@example.com", KMPrefs.GetString("email"));
		Assert.Equal("150", CostumePrefs.CostumeOnePrice);
		Assert.Equal(1, CostumePrefs.CostumeTwoActivated);
		Assert.Equal(0, CostumePrefs.CostumeOneCount);
		KMPrefs.DeleteKey("email");
		Assert.False(KMPrefs.HasKey("email"));
		Assert.False(KMPrefs.GetBool("fromCongrats"));

		// When the week crosses a month, both month names appear, followed by one year and a
		// trailing space.
		Assert.Equal("March 28 - April 03 2016 ", new DateTimeUtility(new DateTime(2016, 3, 28), new DateTime(2016, 4, 3)).getWeeklyRange());

		var api = new ApiCalls();
		var host = new GameObject("Host").AddComponent<CoroutinerInstance>();
		string token = null, sponsors = "", objectives = "", refused = "";
		host.StartCoroutine(api.oAuth(r => token = r));
		Run(() => token != null);
		string endpoint = Utils.parseJson(token, "endpoint");
		token = Utils.parseJson(token, "token");
		Server.Objectives.Add(new System.Collections.Generic.Dictionary<string, object> { { "code", "OB01" } });
		try
		{
			host.StartCoroutine(api.sponsors(token, endpoint, r => sponsors = r));
			host.StartCoroutine(api.objectives(token, endpoint, r => objectives = r));
			host.StartCoroutine(api.sponsors("expired", endpoint, r => refused = r));
			// A call with the expired token yields null rather than a body, which is why refused
			// starts as "" and the wait looks for null.
			Run(() => sponsors != "" && objectives != "" && refused == null);
		}
		finally { Server.Objectives.Clear(); }
		Assert.Equal("[{\"code\":701,\"name\":\"del\"},{\"code\":702,\"name\":\"zonrox\"},{\"code\":703,\"name\":\"aji\"},{\"code\":704,\"name\":\"sting\"}]", sponsors);
		Assert.Equal("[{\"code\":\"OB01\"}]", objectives);
	}

	[Fact]
	public void EachFieldKeepsItsCharactersAndTheRangeNamesOnlyWhatChanges()
	{
		// Each row pairs a field name with what survives of the same input. Apostrophe,
		// underscore, ñ, @ and ! are dropped by every filter. The middle name also keeps the
		// period, and address and email keep #, period and comma.
		string[,] fields = {
			{ CustomText.FIRSTNAME, "Ab1 -" }, { CustomText.LASTNAME, "Ab1 -" }, { CustomText.MIDDLENAME, "Ab1 -." },
			{ CustomText.ADDRESS, "Ab1 -.#," }, { "Email Field", "Ab1 -.#," } };
		for (int i = 0; i < fields.GetLength(0); i++)
		{
			var field = Field(fields[i, 0]);
			field.text = "Ab1 -.#,@!'_\u00f1";
			Assert.Equal(fields[i, 1], field.text);
		}

		// Within one month the second month name is left out, and across a year each date carries
		// its own year.
		Assert.Equal("April 04 - 10 2016 ", new DateTimeUtility(new DateTime(2016, 4, 4), new DateTime(2016, 4, 10)).getWeeklyRange());
		Assert.Equal("December 26 2016 - January 01 2017 ", new DateTimeUtility(new DateTime(2016, 12, 26), new DateTime(2017, 1, 1)).getWeeklyRange());
	}
}
