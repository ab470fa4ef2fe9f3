using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using BepInEx;
using BepInEx.Bootstrap;
using BepInEx.Configuration;
using EliteLevels.Example;
using UnityEngine;
using Xunit;

// Harmony patches are process-wide and the plugin starts once per run, so tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace EliteLevels.Tests
{
    /// <summary>Starts the plugin once, through the example's host, and keeps what it logs.</summary>
    internal static class TestHost
    {
        /// <summary>A plugin from the conflict list, loaded before this one as BepInEx would.</summary>
        internal const string ConflictingGuid = "org.bepinex.plugins.creaturelevelcontrol";

        private static readonly LogCapture s_log = new LogCapture();
        private static bool s_started;

        internal static string ConfigFolder { get; } = Path.Combine(Path.GetTempPath(), "EliteLevels.Tests." + Guid.NewGuid().ToString("N"));
        internal static Terminal Console => GameHost.Terminal;
        internal static Player Player => GameHost.LocalPlayer;

        internal static void Start()
        {
            if (s_started) return;
            s_started = true;
            System.Console.SetOut(s_log);
            Chainloader.PluginInfos[ConflictingGuid] = new PluginInfo { Metadata = new BepInPlugin(ConflictingGuid, "CLLC", "1.0") };
            AppDomain.CurrentDomain.ProcessExit += (_, _) => Directory.Delete(ConfigFolder, true);
            GameHost.Start(ConfigFolder);
        }

        /// <summary>The log lines written so far; pass a mark from <see cref="LogMark"/> to get only the later ones.</summary>
        internal static List<string> Log(int since = 0) => s_log.Lines(since);
        internal static int LogMark() => s_log.Count;

        /// <summary>Creates a creature from its prefab and gives it its level, as the game's spawner does.</summary>
        internal static T Spawn<T>(string prefab, Vector3 position, int level = 1) where T : Character
        {
            Start();
            GameObject go = UnityEngine.Object.Instantiate(ZNetScene.instance.GetPrefab(prefab), position, Quaternion.identity);
            var c = go.GetComponent<T>();
            c.SetLevel(level);
            return c;
        }

        /// <summary>Destroys every creature but the local player, so each test starts in an empty world.</summary>
        internal static void ClearCreatures()
        {
            Start();
            foreach (Character c in Character.GetAllCharacters().Where(c => c != Player).ToList())
                UnityEngine.Object.Destroy(c.gameObject);
        }

        /// <summary>Creates a creature with these stars and mutation in its ZDO and its level to match, as elitelevels_spawn does.</summary>
        internal static T Elite<T>(string prefab, Vector3 position, int stars, EliteLevels.Mutations.MutationType mutation) where T : Character
        {
            Start();
            GameObject go = UnityEngine.Object.Instantiate(ZNetScene.instance.GetPrefab(prefab), position, Quaternion.identity);
            ZDO zdo = go.GetComponent<ZNetView>().GetZDO();
            EliteLevels.Shared.EliteZdo.SetStars(zdo, stars);
            EliteLevels.Shared.EliteZdo.SetMutation(zdo, (int)mutation);
            var c = go.GetComponent<T>();
            c.SetLevel(stars + 1);
            return c;
        }

        /// <summary>Turns the game's cheat commands on or off with its devcommands switch, and back afterwards.</summary>
        internal static IDisposable Cheats(bool on)
        {
            bool now = Run("devcommands").Single() == "Dev commands: True";
            bool original = !now;
            if (now != on) Assert.Equal("Dev commands: " + on, Run("devcommands").Single());
            return new Restore(() => { if (on != original) Run("devcommands"); });
        }

        /// <summary>Sets a setting for the length of a using block.</summary>
        internal static IDisposable Set<T>(ConfigEntry<T> entry, T value)
        {
            T old = entry.Value;
            entry.Value = value;
            return new Restore(() => entry.Value = old);
        }

        internal static List<string> Run(string line)
        {
            Start();
            return GameHost.RunCommand(line);
        }

        internal sealed class Restore : IDisposable
        {
            private readonly Action _undo;
            internal Restore(Action undo) => _undo = undo;
            public void Dispose() => _undo();
        }

        private sealed class LogCapture : TextWriter
        {
            private readonly List<string> _lines = new List<string>();
            private readonly StringBuilder _current = new StringBuilder();
            public override Encoding Encoding => Encoding.UTF8;
            internal int Count { get { lock (_lines) return _lines.Count; } }
            internal List<string> Lines(int since) { lock (_lines) return _lines.Skip(since).ToList(); }

            public override void Write(char value)
            {
                lock (_lines)
                {
                    if (value == '\n') { _lines.Add(_current.ToString().TrimEnd('\r')); _current.Clear(); }
                    else _current.Append(value);
                }
            }
        }
    }
}
