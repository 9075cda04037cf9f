// Stand-in for the Unity player: boots the plain scenes of Content, feeds typed input to the input
// actions, runs frames and prints the log. Each stdin line is `FRAMES [action[=value]]...`, held for
// FRAMES frames; `dump` prints every active object; `#` starts a comment; end of input quits.
using System;
using System.Globalization;
using System.IO;
using UnityEngine;
using UnityEngine.InputSystem;

public static class Player
{
    static readonly string[] actions = { "run", "look", "jump", "dig", "throw", "do", "menu" };

    /// <summary>Starts afresh with the scenes and prefabs of Content; the first frame loads _preload.</summary>
    public static void Boot(int seed = 1)
    {
        Engine.Reset(seed);
        Content.Register();
        UnityEngine.SceneManagement.SceneManager.LoadScene(0);
    }

    /// <summary>Runs one input line; false once the game has quit.</summary>
    public static bool Step(string line, TextWriter output = null)
    {
        output ??= Console.Out;
        line = line.Split('#')[0].Trim();
        if (line == "") return !Engine.Quit;
        if (line == "dump") { foreach (var r in Engine.Roots) Dump(r.transform, 0, output); return !Engine.Quit; }
        var words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        if (!int.TryParse(words[0], out int frames) || frames < 0) { output.WriteLine("Not a frame count: " + words[0]); return !Engine.Quit; }
        InputAction.ReleaseAll();
        for (int i = 1; i < words.Length; i++)
        {
            var kv = words[i].Split('=');
            float value = 1;
            if (Array.IndexOf(actions, kv[0]) < 0 || (kv.Length > 1 && !float.TryParse(kv[1], NumberStyles.Float, CultureInfo.InvariantCulture, out value)))
            {
                output.WriteLine($"Unknown input '{words[i]}': actions are {string.Join(", ", actions)}, as action or action=value");
                return !Engine.Quit;
            }
            InputAction.Hold(kv[0], value);
        }
        for (int f = 0; f < frames && !Engine.Quit; f++) Engine.Frame();
        return !Engine.Quit;
    }

    static void Dump(Transform t, int depth, TextWriter output)
    {
        if (!t.gameObject.activeSelf) return;
        output.WriteLine($"{new string(' ', depth * 2)}{t.name} {t.position}");
        foreach (Transform c in t) Dump(c, depth + 1, output);
    }

    static void Main()
    {
        Boot();
        string line;
        while ((line = Console.ReadLine()) != null && Step(line)) { }
        if (!Engine.Quit) Engine.Shutdown();
    }
}
