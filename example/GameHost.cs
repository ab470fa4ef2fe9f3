/*
 * Sets up a small game session for the example program and the tests. It points the config folder,
 * loads the plugin assembly and attaches its plugin class, creates the world singletons and a
 * fixed set of creature, item and projectile prefabs, spawns the local player and registers the
 * console commands. Start has to run once before anything else here, because Prefab, Creature and
 * Weapon hang their objects on the prefab root that it creates. Prefabs stay inactive under that
 * root, so their components wake only in the clones that Instantiate makes. RunCommand then drives
 * the console and returns just the lines each command printed.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using BepInEx;
using BepInEx.Bootstrap;
using UnityEngine;

namespace EliteLevels.Example
{
    /// <summary>
    /// Does the host's part, as BepInEx and the game do at start: loads the plugin, starts the
    /// world with a few creature prefabs and the local player, and opens the console. The example
    /// program and the tests both start through here.
    /// </summary>
    public static class GameHost
    {
        /// <summary>
        /// Inactive parent of every prefab, created in StartWorld. Until then it is null, so
        /// calling Prefab, Creature or Weapon before Start fails with a NullReferenceException.
        /// </summary>
        private static GameObject s_prefabRoot;

        public static BaseUnityPlugin Plugin { get; private set; }
        public static Terminal Terminal { get; private set; }
        /// <summary>
        /// Read from Player's static field, so it stays null until StartWorld has instantiated the
        /// player.
        /// </summary>
        public static Player LocalPlayer => Player.m_localPlayer;

        public static void Start(string configFolder)
        {
            // Set before the plugin is loaded, because the BaseUnityPlugin constructor reads
            // Paths.ConfigPath to place the plugin's .cfg file; changing it later would not move
            // that file.
            Paths.ConfigPath = configFolder;
            // The plugin is attached before the world exists, so its Awake runs before ZNetScene,
            // the creatures and the player wake.
            Plugin = LoadPlugin(Path.Combine(AppContext.BaseDirectory, "EliteLevels.dll"));
            StartWorld();
            // InitTerminal is guarded by a static flag, so repeated Starts in one process register
            // the built-in commands only once.
            Terminal.InitTerminal();
        }

        /// <summary>As BepInEx does: finds the plugin class, records it, and adds it as a component so its Awake runs.</summary>
        private static BaseUnityPlugin LoadPlugin(string path)
        {
            Assembly assembly = Assembly.LoadFrom(path);
            // Takes the first concrete BaseUnityPlugin subclass in the assembly; First throws
            // InvalidOperationException if there is none.
            Type type = assembly.GetTypes().First(t => typeof(BaseUnityPlugin).IsAssignableFrom(t) && !t.IsAbstract);
            var meta = type.GetCustomAttribute<BepInPlugin>();
            var info = new PluginInfo { Metadata = meta, Location = path };
            // Recorded under its GUID before AddComponent, so during the plugin's Awake its entry
            // already exists, though Instance is still null until the line below returns.
            Chainloader.PluginInfos[meta.GUID] = info;
            var manager = new GameObject("BepInEx_Manager");
            // AddComponent creates the plugin, whose base constructor opens its logger and config
            // file; Awake then runs at once because the manager object is active.
            info.Instance = (BaseUnityPlugin)manager.AddComponent(type);
            return info.Instance;
        }

        private static void StartWorld()
        {
            // ZNet comes first because every ZNetView that wakes later asks ZNet.instance for the
            // owner id of its new ZDO.
            new GameObject("_ZNet", typeof(ZNet));
            new GameObject("_Game", typeof(Game));
            new GameObject("_ZoneSystem", typeof(ZoneSystem));
            // The constructor stores itself as WorldGenerator.instance, so the new object needs no
            // local variable.
            new WorldGenerator(BiomeAt);

            s_prefabRoot = new GameObject("_Prefabs");
            // Inactive, so components put on its children do not wake until a clone is made.
            s_prefabRoot.SetActive(false);
            var sceneObject = new GameObject("_ZNetScene");
            // Kept inactive while m_prefabs is filled. ZNetScene.Awake indexes that list by name,
            // and on an active object Awake would run inside AddComponent while the list is still
            // empty.
            sceneObject.SetActive(false);
            var scene = sceneObject.AddComponent<ZNetScene>();
            scene.m_prefabs.AddRange(BuildPrefabs());
            sceneObject.SetActive(true);

            new GameObject("_EnemyHud", typeof(EnemyHud));
            Terminal = new GameObject("_Console", typeof(Terminal)).GetComponent<Terminal>();
            // A clone is made rather than using the prefab itself. The clone has no parent, so it
            // lies outside the inactive root, its ZNetView and Player wake, and the player joins
            // Player's list.
            Player.m_localPlayer = UnityEngine.Object.Instantiate(scene.GetPrefab("Player"), Vector3.zero, Quaternion.identity).GetComponent<Player>();
        }

        /// <summary>The world's biomes: rings of 1000 m around the centre, in the order of the bosses.</summary>
        public static Heightmap.Biome BiomeAt(Vector3 point)
        {
            Heightmap.Biome[] rings =
            {
                Heightmap.Biome.Meadows, Heightmap.Biome.BlackForest, Heightmap.Biome.Swamp, Heightmap.Biome.Mountain,
                Heightmap.Biome.Plains, Heightmap.Biome.Mistlands, Heightmap.Biome.AshLands, Heightmap.Biome.DeepNorth,
            };
            // Only the horizontal distance counts; height is ignored.
            float distance = new Vector3(point.x, 0f, point.z).magnitude;
            // The ring index is the whole number of kilometres, capped at the last ring. For
            // example, (1500, 0, 2000) is 2500 m out, which gives index 2, Swamp; anything from
            // 7000 m on is DeepNorth. Ocean is never returned.
            return rings[Math.Min(rings.Length - 1, (int)(distance / 1000f))];
        }

        private static IEnumerable<GameObject> BuildPrefabs()
        {
            // Projectile prefabs are made first so the throwing weapons below can point at them.
            // They are also returned, so ZNetScene knows them by name.
            GameObject stone = Prefab("GreydwarfStone", typeof(Projectile));
            GameObject rock = Prefab("TrollRock", typeof(Projectile));

            Humanoid greydwarf = Creature<Humanoid>("Greydwarf", "Greydwarf", 40f);
            greydwarf.m_defaultItems = new[]
            {
                Weapon("Greydwarf_attack", "attack", 2f, 1.5f, 0f),
                Weapon("Greydwarf_throw", "throw", 4f, 10f, 5f, stone),
            };

            Humanoid greyling = Creature<Humanoid>("Greyling", "Greyling", 20f);
            greyling.m_defaultItems = new[] { Weapon("Greyling_attack", "attack", 2f, 1.5f, 0f) };

            Humanoid troll = Creature<Humanoid>("Troll", "Troll", 600f);
            troll.m_defaultItems = new[]
            {
                Weapon("troll_groundslam", "attack", 3f, 4f, 0f),
                Weapon("troll_throw", "throw", 4f, 30f, 8f, rock),
            };
            // Humanoid.GetCurrentWeapon falls back to this only while no item is equipped.
            troll.m_unarmedWeapon = Weapon("troll_punch", "punch", 2f, 3f, 0f).GetComponent<ItemDrop>();

            // The boar is a plain Character with a Tameable and a drop list: the only prefab here
            // that can be tamed or that drops items.
            Character boar = Creature<Character>("Boar", "Boar", 10f);
            boar.gameObject.AddComponent<Tameable>();
            var drops = boar.gameObject.AddComponent<CharacterDrop>();
            drops.m_drops.Add(new CharacterDrop.Drop { m_prefab = Prefab("RawMeat"), m_amountMin = 1, m_amountMax = 2 });
            drops.m_drops.Add(new CharacterDrop.Drop { m_prefab = Prefab("LeatherScraps"), m_amountMin = 1, m_amountMax = 1, m_chance = 0.5f });
            // No amount is set, so the Drop defaults of 1 to 1 apply; only this drop has
            // m_levelMultiplier switched off.
            drops.m_drops.Add(new CharacterDrop.Drop { m_prefab = Prefab("TrophyBoar"), m_chance = 0.1f, m_levelMultiplier = false });

            Character eikthyr = Creature<Character>("Eikthyr", "Eikthyr", 500f);
            eikthyr.m_boss = true;

            // Unlike the creatures, the player gets no MonsterAI, Animator or Renderer.
            GameObject player = Prefab("Player", typeof(ZNetView), typeof(Player));
            player.GetComponent<Player>().m_name = "Player";

            return new[] { greydwarf.gameObject, greyling.gameObject, troll.gameObject, boar.gameObject, eikthyr.gameObject, player, stone, rock };
        }

        /// <summary>An inactive object kept under the prefab root, so its components wait for Instantiate to wake.</summary>
        public static GameObject Prefab(string name, params Type[] components)
        {
            var go = new GameObject(name);
            // Passing false for worldPositionStays keeps the new object's local transform, so the
            // prefab sits at the root's origin.
            go.transform.SetParent(s_prefabRoot.transform, false);
            foreach (Type t in components) go.AddComponent(t);
            return go;
        }

        /// <summary>A creature prefab: network view, the character, a monster AI, an animator and a white body material.</summary>
        public static T Creature<T>(string prefabName, string displayName, float health) where T : Character
        {
            GameObject go = Prefab(prefabName, typeof(ZNetView), typeof(T), typeof(MonsterAI), typeof(Animator), typeof(Renderer));
            // One new material per creature prefab, which every clone of it shares through
            // sharedMaterials.
            var body = new Material("body");
            body.SetColor("_Color", Color.white);
            go.GetComponent<Renderer>().sharedMaterials = new[] { body };
            var ai = go.GetComponent<MonsterAI>();
            ai.m_circleTargetDistance = 8f;
            ai.m_circleTargetDuration = 3f;
            ai.m_circleTargetInterval = 6f;
            ai.m_circulateWhileCharging = true;
            ai.m_minAttackInterval = 2f;
            var character = go.GetComponent<T>();
            character.m_name = displayName;
            character.m_health = health;
            return character;
        }

        /// <summary>A weapon item prefab; one with a projectile is thrown and keeps its targets beyond minRange.</summary>
        public static GameObject Weapon(string name, string animation, float interval, float range, float minRange, GameObject projectile = null)
        {
            GameObject go = Prefab(name, typeof(ItemDrop));
            // ItemData.Clone copies only the reference to SharedData, so every copy of this item
            // in a creature's inventory sees these values.
            ItemDrop.ItemData.SharedData shared = go.GetComponent<ItemDrop>().m_itemData.m_shared;
            shared.m_name = name;
            shared.m_aiAttackInterval = interval;
            shared.m_aiAttackRange = range;
            shared.m_aiAttackRangeMin = minRange;
            // The attack type comes from Unity's object truth test on projectile: null gives a
            // Horizontal melee attack.
            shared.m_attack = new Attack
            {
                m_attackAnimation = animation,
                m_attackType = projectile ? Attack.AttackType.Projectile : Attack.AttackType.Horizontal,
                m_attackProjectile = projectile,
            };
            return go;
        }

        /// <summary>Runs one console line and returns what the console showed for it.</summary>
        public static List<string> RunCommand(string line)
        {
            // Lines already in the buffer are skipped. With 5 lines before and 2 added by the
            // command, only those 2 are returned; an unknown command or a blocked cheat returns
            // its one message line.
            int before = Terminal.m_chatBuffer.Count;
            Terminal.TryRunCommand(line);
            return Terminal.m_chatBuffer.Skip(before).ToList();
        }
    }
}
