/*
 * Runs the first scene's pieces through the FirstScene helpers and checks the loading bar, the
 * force-update flag, the config and notification requests, and the Facebook initializer.
 * Notifications takes the installed version string and checks it against the server's
 * android_latest_version. When they are equal, the notifications go to Android. With a newer
 * server version and a logged-in player, it submits the entries, logs out and flags the update.
 * Tests that change the shared Server lists or configs restore them in finally blocks.
 */
using System.Linq;
using Alnovio.PossibleGame;
using Facebook.Unity;
using UnityEngine;
using Xunit;

/// <summary>The objects the start builds: the loading bar, configs and notifications, and the Facebook start.</summary>
public class StartTests : SceneTest
{
    [Fact]
    public void LoadingBarFillsAndLoadsTheGameScene()
    {
        var ui = FirstScene.LoadingScreen();
        Run(() => EngineHost.LoadedScene != null);
        Assert.Equal("GameScene", EngineHost.LoadedScene);
        // The bar stands at 300 when the scene load is requested.
        Assert.Equal(300, ui.slider.value);
    }

    [Fact]
    public void StoredForceUpdateStopsLoadingAndShowsThePopupOnce()
    {
        KMPrefs.SetString("force_update", "true");
        var ui = FirstScene.LoadingScreen();
        EngineHost.RunFrames(5);
        Assert.True(ui.popupMessagePanel.activeSelf);
        Assert.True(ui.stopLoading);
        // The flag is cleared once read, so the popup is not shown again on the next start.
        Assert.Equal(string.Empty, KMPrefs.GetString("force_update"));
        Assert.Equal(1, ui.slider.value); // the frame that finds the flag still moves it once
        Assert.Null(EngineHost.LoadedScene);
    }

    [Fact]
    public void ConfigsThenNotificationsStoreThePromosAndHandTheRestToAndroid()
    {
        Server.Configs["android_latest_version"] = "1";
        var lastWeek = Server.Notifications[0];
        Server.Notifications.RemoveAt(0);
        // With the promo notification last, the test checks that the promo dates and message still
        // reach GameConstant while the promo entries stay out of the Android call.
        Server.Notifications.Add(lastWeek); // a promo notification comes last
        try
        {
            FirstScene.Notifications("1");
            Run(() => EngineHost.AndroidCalls.Count > 0);
            string call = EngineHost.AndroidCalls.Single();
            Assert.StartsWith("setNotifications([{", call);
            Assert.EndsWith("}])", call);
            Assert.DoesNotContain("Call to Action 3:", call);
            Assert.DoesNotContain("End of Promo:", call);
            Assert.Equal(lastWeek["publish_on"], GameConstant.DATE_BEFORE_END);
            Assert.Equal(Server.Notifications[0]["publish_on"], GameConstant.DATE_PROMO_END);
            Assert.Equal(Server.Notifications[0]["content"], GameConstant.MSG_END_PROMO);
        }
        finally
        {
            Server.Notifications.Remove(lastWeek);
            // Restores the shared list's order for the tests that follow.
            Server.Notifications.Insert(0, lastWeek);
        }
    }

    [Fact]
    public void NewerVersionSubmitsALoggedInPlayersEntriesLogsOutAndForcesTheUpdate()
    {
        var account = new GameServer.Account { Email = "start@example.com", Mobile = "09170000001", SessionKey = "start-session", Active = true };
        Server.Accounts[account.Email] = account;
        UserPrefs.SessionKey = account.SessionKey;
        KMPrefs.SetInt("701", 3);
        Server.Configs["android_latest_version"] = "2";
        try
        {
            FirstScene.Notifications("1");
            Run(() => UserPrefs.SessionKey == string.Empty);
            Assert.Equal("FirstScene", EngineHost.LoadedScene);
            Assert.Equal("true", KMPrefs.GetString("force_update"));
            // The three entries under "701" reach the account before logout, and the local count
            // is cleared.
            Assert.Equal(3, account.Entries);
            Assert.Equal(0, KMPrefs.GetInt("701"));
            Assert.Empty(EngineHost.AndroidCalls);
        }
        finally { Server.Configs["android_latest_version"] = "1"; }
    }

    [Fact]
    public void FacebookInitializesOnceAndKeepsOneInstance()
    {
        var first = new GameObject("FBInitializer").AddComponent<FBInitializer>();
        var second = new GameObject("FBInitializer").AddComponent<FBInitializer>();
        Assert.True(FB.IsInitialized);
        Assert.Equal(1, FBHost.Activations);
        Assert.Same(first, FBInitializer.instance);
        // A destroyed Unity object compares as false, so this checks that the second initializer's
        // GameObject was destroyed.
        Assert.False(second.gameObject);
    }
}
