// The start: plays the host's part, BepInEx loading the plug-in and the game running frames,
// generating levels and taking key presses. Each command-line argument is one frame of play.
using System;
using System.Globalization;
using UnityEngine;

public static class Program
{
    public static void Main(string[] args)
    {
        // BepInEx's part: Awake binds the config and applies the Harmony patches.
        new GameObject("BepInEx_Manager").AddComponent<PluginBootstrap>();
        // The game's part.
        new GameObject("ChatManager").AddComponent<ChatManager>();
        var levelGenerator = new GameObject("LevelGenerator").AddComponent<LevelGenerator>();

        foreach (var arg in args)
        {
            Console.WriteLine($"-- frame: {arg}");
            string value = arg.Substring(arg.IndexOf('=') + 1);
            if (arg == "generate") levelGenerator.Generate();
            else if (arg.StartsWith("key=") && Enum.TryParse(value, out KeyCode key)) Engine.KeysDown.Add(key);
            else if (arg.StartsWith("slider=") && float.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out float slider)) Engine.Slider = slider;
            else if (arg.StartsWith("click=")) Engine.Click = value;
            else Console.WriteLine($"Unknown argument '{arg}': this frame runs with no input.");
            Engine.RunFrame();
        }

        // Quitting the game destroys every object, so PluginBootstrap.OnDestroy runs.
        Engine.Quit();
    }
}
