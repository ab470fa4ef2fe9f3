// Stand-in for the game that this plugin patches (global namespace, as in the game's assembly).
// It is not the game: it holds the classes and members that src/ calls or patches, each doing
// plain real work on its input (a key-value ZDO per network object, health and damage, attacks,
// the console, the enemy HUD), and no AI, physics, pathing or networking. Methods that src/
// patches keep the parameter names its patches bind to and are never inlined.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using TMPro;
using UnityEngine;
using Object = UnityEngine.Object;
using Random = UnityEngine.Random;

public static class Utils
{
    /// <summary>The prefab's name: an instance's name without the "(Clone)" that Instantiate adds.</summary>
    public static string GetPrefabName(GameObject gameObject)
    {
        string name = gameObject.name;
        int clone = name.IndexOf("(Clone)", StringComparison.Ordinal);
        return clone >= 0 ? name.Substring(0, clone) : name;
    }
}

public struct ZDOID : IEquatable<ZDOID>
{
    public long UserID;
    public uint ID;

    public ZDOID(long userID, uint id) { UserID = userID; ID = id; }

    public bool IsNone() => UserID == 0 && ID == 0;
    public bool Equals(ZDOID other) => UserID == other.UserID && ID == other.ID;
    public override bool Equals(object obj) => obj is ZDOID other && Equals(other);
    public override int GetHashCode() => UserID.GetHashCode() ^ (int)ID;
    public static bool operator ==(ZDOID a, ZDOID b) => a.Equals(b);
    public static bool operator !=(ZDOID a, ZDOID b) => !a.Equals(b);
    public override string ToString() => $"{UserID}:{ID}";
}

/// <summary>The saved and shared data of one network object: typed values by key, an owner, the prefab and a position.</summary>
public class ZDO
{
    private static uint s_nextId;
    private readonly Dictionary<string, object> m_values = new Dictionary<string, object>();
    private long m_owner;
    private readonly string m_prefab;
    private Vector3 m_position;

    public ZDOID m_uid;

    public ZDO(long owner, string prefab, Vector3 position)
    {
        m_uid = new ZDOID(owner, ++s_nextId);
        m_owner = owner;
        m_prefab = prefab;
        m_position = position;
    }

    public bool IsOwner() => ZNet.instance != null && m_owner == ZNet.instance.GetUID();
    public void SetOwner(long uid) => m_owner = uid;
    public string GetPrefab() => m_prefab;
    public Vector3 GetPosition() => m_position;
    public void SetPosition(Vector3 position) => m_position = position;

    public int GetInt(string name, int defaultValue = 0) => m_values.TryGetValue(name, out object v) && v is int i ? i : defaultValue;
    public float GetFloat(string name, float defaultValue = 0f) => m_values.TryGetValue(name, out object v) && v is float f ? f : defaultValue;
    public bool GetBool(string name, bool defaultValue = false) => m_values.TryGetValue(name, out object v) && v is bool b ? b : defaultValue;
    public void Set(string name, int value) => m_values[name] = value;
    public void Set(string name, float value) => m_values[name] = value;
    public void Set(string name, bool value) => m_values[name] = value;
}

public class ZNet : MonoBehaviour
{
    public static ZNet instance;
    private readonly long m_sessionID = 1000L + new System.Random().Next(1, int.MaxValue);

    private void Awake() => instance = this;

    /// <summary>The local peer's id: objects created here are owned by it.</summary>
    public long GetUID() => m_sessionID;

    public int GetNrOfPlayers() => Player.GetAllPlayers().Count;
}

public class ZNetView : MonoBehaviour
{
    /// <summary>Set by ZNetScene.CreateObject so the next view binds to an existing ZDO instead of a new one.</summary>
    public static ZDO m_initZDO;
    private ZDO m_zdo;

    private void Awake()
    {
        if (m_initZDO != null)
        {
            m_zdo = m_initZDO;
            m_initZDO = null;
        }
        else
        {
            m_zdo = new ZDO(ZNet.instance.GetUID(), Utils.GetPrefabName(gameObject), transform.position);
        }
    }

    public bool IsValid() => m_zdo != null;
    public ZDO GetZDO() => m_zdo;
    public bool IsOwner() => IsValid() && m_zdo.IsOwner();
}

public class ZNetScene : MonoBehaviour
{
    public static ZNetScene instance;
    public List<GameObject> m_prefabs = new List<GameObject>();
    private readonly Dictionary<string, GameObject> m_namedPrefabs = new Dictionary<string, GameObject>();

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void Awake()
    {
        instance = this;
        foreach (GameObject prefab in m_prefabs) m_namedPrefabs[prefab.name] = prefab;
    }

    public GameObject GetPrefab(string name) => m_namedPrefabs.TryGetValue(name, out GameObject prefab) ? prefab : null;

    /// <summary>Brings a saved object back: a new instance of its prefab bound to the existing ZDO.</summary>
    public GameObject CreateObject(ZDO zdo)
    {
        GameObject prefab = GetPrefab(zdo.GetPrefab());
        if (!prefab) return null;
        ZNetView.m_initZDO = zdo;
        try { return Object.Instantiate(prefab, zdo.GetPosition(), Quaternion.identity); }
        finally { ZNetView.m_initZDO = null; }
    }
}

public class ZoneSystem : MonoBehaviour
{
    public static ZoneSystem instance;
    private readonly HashSet<string> m_globalKeys = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

    private void Awake() => instance = this;

    public void SetGlobalKey(string name) => m_globalKeys.Add(name);
    public void RemoveGlobalKey(string name) => m_globalKeys.Remove(name);
    public bool GetGlobalKey(string name) => m_globalKeys.Contains(name);
    public List<string> GetGlobalKeys() => m_globalKeys.ToList();
}

public class Heightmap : MonoBehaviour
{
    public enum Biome { Meadows, BlackForest, Swamp, Mountain, Plains, Ocean, Mistlands, AshLands, DeepNorth }
}

/// <summary>Answers which biome a point lies in, from the rule the host gives it.</summary>
public class WorldGenerator
{
    public static WorldGenerator instance { get; private set; }
    private readonly Func<Vector3, Heightmap.Biome> m_biomeRule;

    public WorldGenerator(Func<Vector3, Heightmap.Biome> biomeRule)
    {
        m_biomeRule = biomeRule;
        instance = this;
    }

    public Heightmap.Biome GetBiome(Vector3 point) => m_biomeRule(point);
}

public class Game : MonoBehaviour
{
    public static Game instance;
    /// <summary>A player count forced by the game's settings; 0 counts the players near the point.</summary>
    private int m_forcePlayers;
    public float m_difficultyScaleRange = 200f;
    public int m_difficultyScaleMaxPlayers = 5;
    public float m_damageScalePerPlayer = 0.04f;
    public float m_healthScalePerPlayer = 0.3f;

    private void Awake() => instance = this;

    private int GetPlayerDifficulty(Vector3 pos) =>
        m_forcePlayers > 0 ? m_forcePlayers : Mathf.Clamp(Player.GetPlayersInRangeXZ(pos, m_difficultyScaleRange), 1, m_difficultyScaleMaxPlayers);

    [MethodImpl(MethodImplOptions.NoInlining)]
    public float GetDifficultyDamageScalePlayer(Vector3 pos) => 1f + (GetPlayerDifficulty(pos) - 1) * m_damageScalePerPlayer;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public float GetDifficultyDamageScaleEnemy(Vector3 pos) => 1f / (1f + (GetPlayerDifficulty(pos) - 1) * m_healthScalePerPlayer);

    /// <summary>A drop amount between min and max, both included.</summary>
    public int ScaleDrops(GameObject drop, int amountMin, int amountMax) => Random.Range(amountMin, amountMax + 1);
}

public class HitData
{
    public struct DamageTypes
    {
        public float m_blunt;
        public float m_slash;
        public float m_pierce;
        public float m_fire;

        /// <summary>Armour takes its value off each damage type, down to 0.</summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void ApplyArmor(float ac)
        {
            // The armour is subtracted in full here. In the game, a hit loses the full armour
            // value only while the armour is below half the damage; beyond that the damage is
            // scaled down instead and never reaches 0.
            m_blunt = Mathf.Max(0f, m_blunt - ac);
            m_slash = Mathf.Max(0f, m_slash - ac);
            m_pierce = Mathf.Max(0f, m_pierce - ac);
            m_fire = Mathf.Max(0f, m_fire - ac);
        }

        public float GetTotalDamage() => m_blunt + m_slash + m_pierce + m_fire;
    }

    public DamageTypes m_damage;
    public float m_pushForce;
    public float m_staggerMultiplier = 1f;
    public ZDOID m_attacker;

    public void SetAttacker(Character attacker) => m_attacker = attacker ? attacker.GetZDOID() : default;

    public Character GetAttacker() =>
        m_attacker.IsNone() ? null : Character.GetAllCharacters().FirstOrDefault(c => c.GetZDOID() == m_attacker);

    public float GetTotalDamage() => m_damage.GetTotalDamage();
}

public class Character : MonoBehaviour
{
    private static readonly List<Character> s_characters = new List<Character>();

    public string m_name = "";
    public bool m_boss;
    public float m_health = 10f;
    public float m_walkSpeed = 1f;
    public float m_runSpeed = 2f;
    public float m_swimSpeed = 1f;
    public float m_staggerDamageFactor = 0.3f;
    /// <summary>Stand-in armour: what every hit this creature takes is reduced by.</summary>
    public float m_bodyArmor;

    protected ZNetView m_nview;
    private Animator m_animator;
    private float m_staggerDamage;
    private int m_level = 1;

    [MethodImpl(MethodImplOptions.NoInlining)]
    protected virtual void Awake()
    {
        s_characters.Add(this);
        m_nview = GetComponent<ZNetView>();
        m_animator = GetComponentInChildren<Animator>();
        m_level = m_nview.GetZDO().GetInt("level", 1);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    protected virtual void OnDestroy() => s_characters.Remove(this);

    public static List<Character> GetAllCharacters() => s_characters;

    public virtual bool IsPlayer() => false;
    public bool IsOwner() => m_nview.IsOwner();
    public ZDOID GetZDOID() => m_nview.GetZDO().m_uid;
    public bool IsTamed() => m_nview.GetZDO().GetBool("tamed");
    public void SetTamed(bool tamed) => m_nview.GetZDO().Set("tamed", tamed);
    public Vector3 GetCenterPoint() => transform.position + Vector3.up;

    public int GetLevel() => m_level;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void SetLevel(int level)
    {
        m_level = level;
        m_nview.GetZDO().Set("level", level);
        SetupMaxHealth();
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void SetupMaxHealth() => SetMaxHealth(GetMaxHealthBase() * m_level);

    public float GetMaxHealthBase() => m_health;
    public float GetMaxHealth() => m_nview.GetZDO().GetFloat("max_health", m_health);
    public float GetHealth() => m_nview.GetZDO().GetFloat("health", GetMaxHealth());
    public float GetHealthPercentage() => GetHealth() / GetMaxHealth();
    public bool IsDead() => GetHealth() <= 0f;

    /// <summary>A creature at full health stays at full health when its maximum changes.</summary>
    public void SetMaxHealth(float health)
    {
        bool full = GetHealth() >= GetMaxHealth();
        m_nview.GetZDO().Set("max_health", health);
        if (full || GetHealth() > health) SetHealth(health);
    }

    public void SetHealth(float health) => m_nview.GetZDO().Set("health", Mathf.Clamp(health, 0f, GetMaxHealth()));

    public void Heal(float hp, bool showText = true)
    {
        // showText is ignored here, whereas the game shows the healed amount as floating text.
        if (!IsDead()) SetHealth(GetHealth() + hp);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Damage(HitData hit)
    {
        if (m_nview.IsValid()) RPC_Damage(ZNet.instance.GetUID(), hit);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void RPC_Damage(long sender, HitData hit)
    {
        if (IsDead()) return;
        hit.m_damage.ApplyArmor(m_bodyArmor);
        m_staggerDamage += hit.GetTotalDamage() * hit.m_staggerMultiplier;
        ApplyDamage(hit, true, true);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void ApplyDamage(HitData hit, bool showDamageText, bool triggerEffects)
    {
        // Only lowers health here: showDamageText and triggerEffects are ignored, and nothing
        // happens at 0. The game shows the damage, plays hit effects and runs the creature's death
        // when health reaches 0.
        SetHealth(GetHealth() - hit.GetTotalDamage());
    }

    /// <summary>Called by the host each frame: built-up stagger drains by a fifth of the stagger limit per second.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void UpdateStagger(float dt)
    {
        float limit = GetMaxHealth() * m_staggerDamageFactor;
        m_staggerDamage = Mathf.Max(0f, m_staggerDamage - limit / 5f * dt);
    }

    /// <summary>A creature without weapons attacks with its body: it starts whenever it is alive.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public virtual bool StartAttack(Character target, bool secondaryAttack) => !IsDead();
}

public class Humanoid : Character
{
    [Serializable]
    public class ItemSet
    {
        public string m_name = "";
        public GameObject[] m_items = new GameObject[0];
    }

    public GameObject[] m_defaultItems = new GameObject[0];
    public GameObject[] m_randomWeapon = new GameObject[0];
    public ItemSet[] m_randomSets = new ItemSet[0];
    public ItemDrop m_unarmedWeapon;

    protected Inventory m_inventory = new Inventory();
    private ItemDrop.ItemData m_rightItem;
    private Attack m_currentAttack;

    [MethodImpl(MethodImplOptions.NoInlining)]
    protected override void Awake()
    {
        base.Awake();
        m_inventory = new Inventory();
        foreach (GameObject prefab in m_defaultItems)
        {
            ItemDrop drop = prefab ? prefab.GetComponent<ItemDrop>() : null;
            if (drop != null) m_inventory.AddItem(drop.m_itemData.Clone());
        }
    }

    public Inventory GetInventory() => m_inventory;
    public void EquipItem(ItemDrop.ItemData item) => m_rightItem = item;
    public ItemDrop.ItemData GetCurrentWeapon() => m_rightItem ?? m_unarmedWeapon?.m_itemData;
    public Attack GetCurrentAttack() => m_currentAttack;

    /// <summary>Starts a copy of the current weapon's attack.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public override bool StartAttack(Character target, bool secondaryAttack)
    {
        ItemDrop.ItemData weapon = GetCurrentWeapon();
        // secondaryAttack is ignored, so the primary attack always starts; the game uses the
        // weapon's secondary attack when it is true.
        if (IsDead() || weapon?.m_shared?.m_attack == null) return false;
        Attack attack = weapon.m_shared.m_attack.Clone();
        if (!attack.Start(this, weapon)) return false;
        m_currentAttack = attack;
        return true;
    }
}

public class Player : Humanoid
{
    public static Player m_localPlayer;
    private static readonly List<Player> s_players = new List<Player>();

    protected override void Awake()
    {
        base.Awake();
        s_players.Add(this);
    }

    protected override void OnDestroy()
    {
        s_players.Remove(this);
        base.OnDestroy();
    }

    public override bool IsPlayer() => true;

    public static List<Player> GetAllPlayers() => s_players;

    public static Player GetClosestPlayer(Vector3 point, float maxRange)
    {
        Player closest = null;
        float best = maxRange;
        foreach (Player p in s_players)
        {
            float d = Vector3.Distance(p.transform.position, point);
            if (d <= best) { best = d; closest = p; }
        }
        return closest;
    }

    public static int GetPlayersInRangeXZ(Vector3 point, float range)
    {
        int count = 0;
        foreach (Player p in s_players)
        {
            Vector3 d = p.transform.position - point;
            if (d.x * d.x + d.z * d.z < range * range) count++;
        }
        return count;
    }
}

public class Inventory
{
    private readonly List<ItemDrop.ItemData> m_inventory = new List<ItemDrop.ItemData>();
    public void AddItem(ItemDrop.ItemData item) => m_inventory.Add(item);
    public List<ItemDrop.ItemData> GetAllItems() => m_inventory;
}

public class ItemDrop : MonoBehaviour
{
    [Serializable]
    public class ItemData
    {
        [Serializable]
        public class SharedData
        {
            public string m_name = "";
            public Attack m_attack;
            public float m_aiAttackInterval = 2f;
            public float m_aiAttackRange = 2f;
            public float m_aiAttackRangeMin;
        }

        public SharedData m_shared = new SharedData();
        public float m_lastAttackTime;

        /// <summary>An item of its own that shares the prefab's shared data.</summary>
        public ItemData Clone() => (ItemData)MemberwiseClone();
    }

    public ItemData m_itemData = new ItemData();
}

public class Attack
{
    public enum AttackType { Horizontal, Vertical, Projectile, None, Area }

    public AttackType m_attackType;
    public string m_attackAnimation = "";
    public float m_attackRayWidth;
    public GameObject m_attackProjectile;
    public float m_projectileVel = 20f;
    /// <summary>Stand-in launch: degrees above the attacker's facing.</summary>
    public float m_launchAngle = 15f;

    private Humanoid m_character;
    private ItemDrop.ItemData m_weapon;

    public Attack Clone() => (Attack)MemberwiseClone();

    [MethodImpl(MethodImplOptions.NoInlining)]
    public bool Start(Humanoid character, ItemDrop.ItemData weapon)
    {
        if (!character || character.IsDead()) return false;
        m_character = character;
        m_weapon = weapon;
        weapon.m_lastAttackTime = Time.time;
        return true;
    }

    /// <summary>
    /// Empty here, whereas in the game it advances the attack through its animation and triggers
    /// the hit.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Update(float dt) { }

    /// <summary>
    /// Empty here, whereas in the game it ends the running attack.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Stop() { }

    /// <summary>How much the attacker's level raises the damage of its hits: half again per level above 1.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public float GetLevelDamageFactor() => 1f + (m_character.GetLevel() - 1) * 0.5f;

    /// <summary>The moment the attack lands (an animation event): a projectile attack launches its projectile.</summary>
    public Projectile OnAttackTrigger()
    {
        if (m_attackType != AttackType.Projectile || !m_attackProjectile) return null;
        GameObject go = Object.Instantiate(m_attackProjectile, m_character.GetCenterPoint(), Quaternion.identity);
        Projectile projectile = go.GetComponent<Projectile>();
        double angle = m_launchAngle * Math.PI / 180.0;
        Vector3 velocity = m_character.transform.forward * (float)(Math.Cos(angle) * m_projectileVel) + Vector3.up * (float)(Math.Sin(angle) * m_projectileVel);
        projectile.Setup(m_character, velocity, -1f, null, m_weapon, null);
        return projectile;
    }
}

/// <summary>Takes its launch velocity and keeps it; it flies from its transform's position under m_gravity (downward). No flight is simulated.</summary>
public class Projectile : MonoBehaviour
{
    public float m_gravity = 9.81f;
    public float m_aoe;
    private Character m_owner;
    private Vector3 m_vel;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Setup(Character owner, Vector3 velocity, float hitNoise, HitData hitData, ItemDrop.ItemData item, ItemDrop.ItemData ammo)
    {
        // Only the owner and velocity are kept. The game also stores the hit data, item and ammo
        // that give the projectile its damage.
        m_owner = owner;
        m_vel = velocity;
    }

    public Vector3 GetVelocity() => m_vel;
}

public class BaseAI : MonoBehaviour
{
    private Character m_character;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public virtual void Awake() => m_character = GetComponent<Character>();

    /// <summary>Called by the host each frame; the stand-in has no AI of its own.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public virtual bool UpdateAI(float dt) => m_character && !m_character.IsDead();

    public virtual Character GetTargetCreature() => null;
}

public class MonsterAI : BaseAI
{
    public float m_minAttackInterval;
    public float m_circleTargetInterval;
    public float m_circleTargetDuration = 5f;
    public float m_circleTargetDistance = 10f;
    public bool m_circulateWhileCharging;
    public bool m_circulateWhileChargingFlying;
    public float m_fleeIfLowHealth;
    public float m_fleeTimeSinceHurt = 20f;

    private Character m_targetCreature;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public override void Awake() => base.Awake();

    public void SetTarget(Character target) => m_targetCreature = target;
    public override Character GetTargetCreature() => m_targetCreature;
}

public class AnimalAI : BaseAI { }

public class Tameable : MonoBehaviour
{
    public bool m_startsTamed;
    private Character m_character;

    private void Awake() => m_character = GetComponent<Character>();

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Tame() => m_character.SetTamed(true);
}

public class CharacterDrop : MonoBehaviour
{
    [Serializable]
    public class Drop
    {
        public GameObject m_prefab;
        public int m_amountMin = 1;
        public int m_amountMax = 1;
        public float m_chance = 1f;
        public bool m_onePerPlayer;
        public bool m_levelMultiplier = true;
        public bool m_levelMultiplierNotAmount;
        public bool m_dontScale;
    }

    public List<Drop> m_drops = new List<Drop>();
    private Character m_character;

    private void Awake() => m_character = GetComponent<Character>();

    /// <summary>Each drop at its chance, with a rolled amount (one each per player where so marked).</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public List<KeyValuePair<GameObject, int>> GenerateDropList()
    {
        var result = new List<KeyValuePair<GameObject, int>>();
        foreach (Drop drop in m_drops)
        {
            if (drop.m_prefab == null || Random.value > drop.m_chance) continue;
            int amount = drop.m_dontScale
                ? Random.Range(drop.m_amountMin, drop.m_amountMax)
                : Game.instance.ScaleDrops(drop.m_prefab, drop.m_amountMin, drop.m_amountMax);
            // m_levelMultiplier and m_levelMultiplierNotAmount are never read here, whereas in the
            // game a drop marked with m_levelMultiplier yields more for each level of the
            // creature.
            if (drop.m_onePerPlayer) amount = ZNet.instance.GetNrOfPlayers();
            if (amount > 0) result.Add(new KeyValuePair<GameObject, int>(drop.m_prefab, amount));
        }
        return result;
    }
}

/// <summary>A summoning ability: creates its creatures where it stands, at level 1.</summary>
public class SpawnAbility : MonoBehaviour
{
    public GameObject[] m_spawnPrefab = new GameObject[0];

    [MethodImpl(MethodImplOptions.NoInlining)]
    public List<GameObject> Spawn()
    {
        var spawned = new List<GameObject>();
        foreach (GameObject prefab in m_spawnPrefab)
        {
            GameObject go = Object.Instantiate(prefab, transform.position, Quaternion.identity);
            go.GetComponent<Character>()?.SetLevel(1);
            spawned.Add(go);
        }
        return spawned;
    }
}

/// <summary>
/// The health bars over creatures: a bar per living creature once it has come near the player,
/// with its name and level markers; the bar is switched off while the creature is out of range.
/// </summary>
public class EnemyHud : MonoBehaviour
{
    private class HudData
    {
        public Character m_character;
        public GameObject m_gui;
        public TextMeshProUGUI m_name;
        public RectTransform m_level2;
        public RectTransform m_level3;
    }

    public static EnemyHud instance;
    public float m_maxShowDistance = 30f;
    private readonly Dictionary<Character, HudData> m_huds = new Dictionary<Character, HudData>();

    private void Awake() => instance = this;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void UpdateHuds(Player player, float dt)
    {
        foreach (Character c in Character.GetAllCharacters())
        {
            if (!c.IsPlayer() && !m_huds.ContainsKey(c) && InRange(player, c)) m_huds[c] = CreateHud(c);
        }
        foreach (HudData hud in m_huds.Values.ToList())
        {
            Character c = hud.m_character;
            if (!c || c.IsDead())
            {
                Object.Destroy(hud.m_gui);
                m_huds.Remove(c);
                continue;
            }
            hud.m_gui.SetActive(InRange(player, c));
            hud.m_gui.transform.position = c.transform.position + Vector3.up * 2f;
            hud.m_name.text = c.m_name;
            hud.m_level2.gameObject.SetActive(c.GetLevel() == 2);
            hud.m_level3.gameObject.SetActive(c.GetLevel() == 3);
        }
    }

    private bool InRange(Player player, Character c) =>
        player && !c.IsDead() && Vector3.Distance(player.transform.position, c.transform.position) <= m_maxShowDistance;

    private HudData CreateHud(Character c)
    {
        var gui = new GameObject("EnemyHud", typeof(RectTransform));
        gui.transform.SetParent(transform, false);
        return new HudData
        {
            m_character = c,
            m_gui = gui,
            m_name = Child(gui, "Name", typeof(TextMeshProUGUI)).GetComponent<TextMeshProUGUI>(),
            m_level2 = (RectTransform)Child(gui, "level_2").transform,
            m_level3 = (RectTransform)Child(gui, "level_3").transform,
        };
    }

    private static GameObject Child(GameObject parent, string name, params Type[] components)
    {
        var go = new GameObject(name, new[] { typeof(RectTransform) }.Concat(components).ToArray());
        go.transform.SetParent(parent.transform, false);
        return go;
    }
}

/// <summary>The in-game console: registered commands run from a typed line; cheats need "devcommands" first.</summary>
public class Terminal : MonoBehaviour
{
    public delegate void ConsoleEvent(ConsoleEventArgs args);

    public class ConsoleEventArgs
    {
        public string[] Args;
        public Terminal Context;
    }

    public class ConsoleCommand
    {
        public bool IsCheat;
        private readonly ConsoleEvent m_action;

        public ConsoleCommand(string command, string description, ConsoleEvent action, bool isCheat = false)
        {
            IsCheat = isCheat;
            m_action = action;
            commands[command.ToLowerInvariant()] = this;
        }

        public void RunAction(ConsoleEventArgs args) => m_action(args);
    }

    public static readonly Dictionary<string, ConsoleCommand> commands = new Dictionary<string, ConsoleCommand>();
    private static bool m_terminalInitialized;
    private static bool m_cheat;

    /// <summary>Console lines shown so far.</summary>
    public List<string> m_chatBuffer = new List<string>();

    [MethodImpl(MethodImplOptions.NoInlining)]
    public static void InitTerminal()
    {
        if (m_terminalInitialized) return;
        m_terminalInitialized = true;
        new ConsoleCommand("devcommands", "devcommands - toggles cheat commands", args =>
        {
            m_cheat = !m_cheat;
            args.Context.AddString("Dev commands: " + m_cheat);
        });
        new ConsoleCommand("spawn", "spawn <prefab> [level] - creates a prefab in front of the player", Spawn, isCheat: true);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void TryRunCommand(string text, bool silentFail = false, bool skipAllowedCheck = false)
    {
        string[] args = text.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
        if (args.Length == 0) return;
        if (!commands.TryGetValue(args[0].ToLowerInvariant(), out ConsoleCommand command))
        {
            if (!silentFail) AddString("Unknown command: " + args[0]);
            return;
        }
        if (command.IsCheat && !m_cheat && !skipAllowedCheck)
        {
            AddString($"'{args[0]}' is a cheat command: type 'devcommands' first.");
            return;
        }
        command.RunAction(new ConsoleEventArgs { Args = args, Context = this });
    }

    public void AddString(string text) => m_chatBuffer.Add(text);

    private static void Spawn(ConsoleEventArgs args)
    {
        if (args.Args.Length < 2)
        {
            args.Context.AddString("Usage: spawn <prefab> [level]");
            return;
        }
        GameObject prefab = ZNetScene.instance ? ZNetScene.instance.GetPrefab(args.Args[1]) : null;
        Player player = Player.m_localPlayer;
        if (!prefab || !player)
        {
            args.Context.AddString("Missing object " + args.Args[1]);
            return;
        }
        // Here the token after the prefab name is the level, whereas the game's spawn command
        // reads an amount there and takes the level from the token after it.
        int level = args.Args.Length > 2 && int.TryParse(args.Args[2], out int parsed) ? parsed : 1;
        Vector3 pos = player.transform.position + player.transform.forward * 2f + Vector3.up;
        GameObject go = Object.Instantiate(prefab, pos, Quaternion.identity);
        go.GetComponent<Character>()?.SetLevel(level);
        args.Context.AddString($"Spawning object {prefab.name} at level {level}");
    }
}
