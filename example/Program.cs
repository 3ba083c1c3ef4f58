using System;
using System.Globalization;
using UnityEngine;

namespace RiverStrike.Example {
/// <summary>
/// The start: builds the scene, then runs the stand-in's player loop at 60 frames a second from
/// commands read one a line from standard input (see README). The game reads its own arguments.
/// </summary>
public static class Program
{
    public static int Main()
    {
        var game = RiverScene.Build();
        string line;
        while ((line = Console.ReadLine()) != null)
        {
            var words = line.Trim().Split(' ', StringSplitOptions.RemoveEmptyEntries);
            if (words.Length == 0 || words[0].StartsWith("#")) continue;
            try
            {
                if (words[0] == "quit") break;
                Run(game, words);
            }
            catch (Exception e) when (e is FormatException || e is ArgumentException || e is IndexOutOfRangeException)
            {
                Console.WriteLine("? " + line + " (" + e.Message + ")");
            }
        }
        StandIn.Quit();
        return 0;
    }

    static float Number(string word) => float.Parse(word, CultureInfo.InvariantCulture);

    static void Run(RiverGame game, string[] words)
    {
        switch (words[0])
        {
            case "frames": for (int i = (int)Number(words[1]); i > 0; i--) StandIn.Frame(); break;
            case "press": StandIn.Press(Enum.Parse<KeyCode>(words[1])); break;
            case "hold": StandIn.Hold(Enum.Parse<KeyCode>(words[1])); break;
            case "release": StandIn.Release(Enum.Parse<KeyCode>(words[1])); break;
            case "click": StandIn.Click(Number(words[1]), Number(words[2])); break;
            case "mouse":
                StandIn.Mouse(Number(words[1]), Number(words[2]), words[3] == "down" ? true : words[3] == "up" ? false : words[3] == "move" ? null : throw new ArgumentException("down, move or up"));
                break;
            case "focus": StandIn.Focus(words[1] == "on"); break;
            case "screen":
                foreach (var (rect, text) in StandIn.Labels)
                    if (!string.IsNullOrEmpty(text)) Console.WriteLine("[" + rect + "] " + text.Replace("\n", " "));
                break;
            case "state": Console.WriteLine(State(game)); break;
            default: throw new ArgumentException("unknown command");
        }
    }

    public static string State(RiverGame game) => string.Format(CultureInfo.InvariantCulture,
        "State {0} CampaignLevel {1} Lap {2} Score {3} Lives {4} Bombs {5} Fuel {6:F1} Speed {7:F1} Distance {8:F1} X {9:F2} BridgeHealth {10} Notice {11}",
        game.State, game.CampaignLevel, game.Lap, game.Score, game.Lives, game.Bombs, game.Fuel, game.Speed, game.Distance,
        game.Player ? game.Player.position.x : 0f, game.BridgeHealth, game.Notice);
}
}
