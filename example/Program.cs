using System;
using System.IO;
using EliteLevels.Example;

// The host: starts the plugin and the world, then hands each line typed on standard input to the
// game's console and prints what the console shows.
// The first argument, if given, is the game's language ("Korean", "English"), stored as the game's
// settings store it before the plugin is loaded.
if (args.Length > 0) UnityEngine.PlayerPrefs.SetString("language", args[0]);
GameHost.Start(Path.Combine(Directory.GetCurrentDirectory(), "BepInEx", "config"));
string line;
while ((line = Console.ReadLine()) != null)
{
    foreach (string shown in GameHost.RunCommand(line)) Console.WriteLine(shown);
}
