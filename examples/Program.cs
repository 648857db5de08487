using System;
using Alnovio.PossibleGame;
using UnityEngine;
using UnityEngine.UI;

// The start: does the engine's part for the first scene (FirstScene) against the game server stand-in.
static class Program
{
    static int Main()
    {
        using (var server = new GameServer.Server())
        {
            server.Start();
            Environment.SetEnvironmentVariable("WWW_REDIRECT", server.BaseUrl.TrimEnd('/'));
            Console.WriteLine("Game server stand-in on " + server.BaseUrl);

            var loading = new GameObject("UIManager");
            loading.SetActive(false);
            var ui = loading.AddComponent<UIManagerRegScene>();
            ui.slider = new GameObject("Slider").AddComponent<Slider>();
            ui.slider.maxValue = 300;
            ui.slider.onValueChanged.AddListener(value => ui.SliderOnValueChanged());
            ui.popupMessagePanel = new GameObject("Popup");
            ui.popupMessagePanel.SetActive(false);
            ui.popupMessage = new GameObject("Message").AddComponent<Text>();
            ui.sponsors = new GameObject("Sponsors");
            ui.background = new GameObject("Background");
            ui.background.AddComponent<Image>();
            loading.SetActive(true);

            var notification = new GameObject("KM_LocalNotification");
            notification.SetActive(false);
            notification.AddComponent<KM_LocalNotification>().buildNumber = "1";
            notification.SetActive(true);

            new GameObject("FBInitializer").AddComponent<FBInitializer>();

            EngineHost.RunUntil(() => EngineHost.LoadedScene != null || ui.popupMessagePanel.activeSelf, 60f);

            Console.WriteLine("Facebook SDK initialized: " + Facebook.Unity.FB.IsInitialized);
            foreach (string call in EngineHost.AndroidCalls)
                Console.WriteLine("Handed to the Android side: " + call);
            if (ui.popupMessagePanel.activeSelf)
                Console.WriteLine("Popup: " + ui.popupMessage.text);
            Console.WriteLine(EngineHost.LoadedScene != null ? "Loading finished: the scene asks for " + EngineHost.LoadedScene : "Loading stopped at " + ui.slider.value);
            return 0;
        }
    }
}
