using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>Drives the player in process, as its stdin lines would.</summary>
static class Play
{
    public static void Run(params string[] lines)
    {
        foreach (var line in lines) Player.Step(line, TextWriter.Null);
    }

    /// <summary>Boots and picks single player in the lobby; the character selector is up.</summary>
    public static void ToSelector(int seed = 1)
    {
        Player.Boot(seed);
        Run("5", "1 dig", "20");
    }

    /// <summary>Single player with the given pick (dig: digger, do: ghost), level 0 running.</summary>
    public static void StartAs(string pick, int seed = 1)
    {
        ToSelector(seed);
        Run("1 " + pick, "260");
    }

    public static GameObject Find(string name) => GameObject.Find(name);
    public static bool Logged(string text) => Engine.Log.Any(l => l.Contains(text));
}
