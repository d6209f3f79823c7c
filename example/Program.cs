/*
 * Runs one race from the command line: the options are parsed and saved to PlayerPrefs, the scene
 * is built from them, and it is played for the given seconds, printing one status line per second;
 * the result lines are printed only if the result panel opened.
 */
using System;
using UnityEngine;

public static class Program
{
    public static int Main(string[] args)
    {
        var options = RaceOptions.Parse(args);
        options.Save();
        var scene = RaceScene.Build();
        // The challenge and direction ids index their name tables at id - 1, so an id of 0 or past
        // the table's end throws here.
        Console.WriteLine("Race: vehicle {0}, {1}, {2}, environment {3}, weather {4}, control {5}; SDK cache in {6}",
            options.vehicle, GameData.CHALLENGES_NAMES[options.challenge - 1], GameData.DIRECTION_NAMES[options.direction - 1],
            options.envi, options.weather, options.control, Application.persistentDataPath);
        scene.Play(options.seconds, Console.WriteLine);
        Console.WriteLine(scene.IsOver ? "Result:" : "Time is up.");
        if (scene.IsOver)
            foreach (var line in scene.Results())
                Console.WriteLine("  " + line);
        if (Application.requestedLevel != null)
            Console.WriteLine("Scene asked for: " + Application.requestedLevel);
        return 0;
    }
}
