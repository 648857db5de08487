using System;
using Alnovio.PossibleGame;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The start: does the engine's part for the first scene (FirstScene) against the game server
/// stand-in. The tests build the scene's objects with the same methods.
/// </summary>
public static class FirstScene
{
    static int Main()
    {
        using (var server = new GameServer.Server())
        {
            server.Start();
            // A base address that ends in '/' is stored without that slash.
            Environment.SetEnvironmentVariable("WWW_REDIRECT", server.BaseUrl.TrimEnd('/'));
            Console.WriteLine("Game server stand-in on " + server.BaseUrl);

            UIManagerRegScene ui = LoadingScreen();
            Notifications("1");
            new GameObject("FBInitializer").AddComponent<FBInitializer>();

            EngineHost.RunUntil(() => EngineHost.LoadedScene != null || ui.popupMessagePanel.activeSelf, 60f);

            Console.WriteLine("Facebook SDK initialized: " + Facebook.Unity.FB.IsInitialized);
            foreach (string call in EngineHost.AndroidCalls)
                Console.WriteLine("Handed to the Android side: " + call);
            Console.WriteLine("Promo reminders stored for " + GameConstant.DATE_BEFORE_END + " and " + GameConstant.DATE_PROMO_END);
            if (ui.popupMessagePanel.activeSelf)
                Console.WriteLine("Popup: " + ui.popupMessage.text);
            // With no scene requested, the slider's value shows how far loading got, out of the
            // maxValue of 300 set in LoadingScreen.
            Console.WriteLine(EngineHost.LoadedScene != null ? "Loading finished: the scene asks for " + EngineHost.LoadedScene : "Loading stopped at " + ui.slider.value);
            return 0;
        }
    }

    /// <summary>The loading screen, its slider wired to SliderOnValueChanged as the scene wires it.</summary>
    public static UIManagerRegScene LoadingScreen()
    {
        var go = new GameObject("UIManager");
        // The object stays inactive while its fields are wired, because Unity runs a component's
        // Awake on an inactive object only when the object is activated. Activating it at the end
        // therefore runs UIManagerRegScene with every reference already set.
        go.SetActive(false);
        var ui = go.AddComponent<UIManagerRegScene>();
        ui.slider = new GameObject("Slider").AddComponent<Slider>();
        ui.slider.maxValue = 300;
        // The new value is dropped, so every change of the slider calls SliderOnValueChanged with
        // no arguments.
        ui.slider.onValueChanged.AddListener(value => ui.SliderOnValueChanged());
        ui.popupMessagePanel = new GameObject("Popup");
        ui.popupMessagePanel.SetActive(false);
        ui.popupMessage = new GameObject("Message").AddComponent<Text>();
        ui.sponsors = new GameObject("Sponsors");
        ui.background = new GameObject("Background");
        ui.background.AddComponent<Image>();
        go.SetActive(true);
        return ui;
    }

    public static void Notifications(string buildNumber)
    {
        var go = new GameObject("KM_LocalNotification");
        // The same inactive-then-activate order as LoadingScreen, so buildNumber is set before the
        // component's Awake runs.
        go.SetActive(false);
        go.AddComponent<KM_LocalNotification>().buildNumber = buildNumber;
        go.SetActive(true);
    }
}
