// Stand-in for the game's own classes (global namespace, as the plug-in names them): one player
// hosting a single-player world, so this peer is the server and owns what it spawns.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine;

public static class StringExtensionMethods
{
    /// <summary>The same number for the same text in every run.</summary>
    public static int GetStableHashCode(this string text)
    {
        unchecked
        {
            int hash = 5381;
            foreach (char c in text) hash = hash * 33 ^ c;
            return hash;
        }
    }
}

public static class Utils
{
    public static string GetPrefabName(GameObject gameObject)
    {
        int clone = gameObject.name.IndexOf("(Clone)", StringComparison.Ordinal);
        return clone < 0 ? gameObject.name : gameObject.name[..clone];
    }
}

public static class ZDOVars
{
    public static readonly int s_creator = "creator".GetStableHashCode();
}

public static class ShaderProps
{
    public static readonly int _Color = "_Color".GetStableHashCode();
    public static readonly int _EmissionColor = "_EmissionColor".GetStableHashCode();
}

public readonly record struct ZDOID(long UserID, uint ID);

public class ZDO
{
    private readonly Dictionary<int, object> m_values = new();
    private int m_prefab;
    private long m_owner;
    public ZDOID m_uid;

    public ZDO(ZDOID uid, int prefab, long owner) => (m_uid, m_prefab, m_owner) = (uid, prefab, owner);

    public int GetPrefab() => m_prefab;
    public long GetOwner() => m_owner;
    public void SetOwner(long owner) => m_owner = owner;
    public void Set(int key, object value) => m_values[key] = value;
    public bool GetBool(int key) => m_values.TryGetValue(key, out var value) && (bool)value;
    public long GetLong(int key) => m_values.TryGetValue(key, out var value) ? (long)value : 0L;
}

public class ZDOMan
{
    public static ZDOMan instance;
    private readonly Dictionary<ZDOID, ZDO> m_objects = new();

    public ZDO CreateNewZDO(int prefab)
    {
        long uid = ZNet.instance.GetUID();
        var zdo = new ZDO(new ZDOID(uid, (uint)m_objects.Count + 1), prefab, uid);
        return m_objects[zdo.m_uid] = zdo;
    }

    public ZDO GetZDO(ZDOID id) => m_objects.GetValueOrDefault(id);
}

public class ZNet : MonoBehaviour
{
    public static ZNet instance;
    public long m_uid = 1000;

    public void Awake()
    {
        instance = this;
        ZDOMan.instance = new ZDOMan();
        ZRoutedRpc.instance = new ZRoutedRpc();
    }

    public bool IsServer() => true;
    public long GetUID() => m_uid;
}

/// <summary>Routed calls are delivered at once: to a peer's registered method, or to the
/// handler that a ZDO's view registered.</summary>
public class ZRoutedRpc
{
    public static ZRoutedRpc instance;
    private readonly Dictionary<int, Delegate> m_functions = new();

    public long GetServerPeerID() => ZNet.instance.GetUID();

    public void Register<T1, T2>(string name, Action<long, T1, T2> function) => m_functions[name.GetStableHashCode()] = function;

    /// <summary>
    /// target is ignored and the call goes straight to the one local registration, unlike the game,
    /// which sends it to the named peer or to all peers.
    /// </summary>
    public void InvokeRoutedRPC(long target, string method, params object[] args) =>
        m_functions[method.GetStableHashCode()].DynamicInvoke(new object[] { ZNet.instance.GetUID() }.Concat(args).ToArray());

    public void InvokeRoutedRPC(long target, ZDOID targetZDO, string method, params object[] args) =>
        ZNetScene.instance.FindInstance(ZDOMan.instance.GetZDO(targetZDO))?.HandleRoutedRPC(ZNet.instance.GetUID(), method, args);
}

public class ZNetView : MonoBehaviour
{
    private ZDO m_zdo;
    private readonly Dictionary<int, Action<long, object[]>> m_functions = new();

    /// <summary>A spawned object gets a ZDO carrying its prefab's hash.</summary>
    public void Awake()
    {
        m_zdo = ZDOMan.instance.CreateNewZDO(Utils.GetPrefabName(gameObject).GetStableHashCode());
        ZNetScene.instance.m_instances[m_zdo] = this;
    }

    public ZDO GetZDO() => m_zdo;
    public bool IsValid() => m_zdo != null;
    public bool IsOwner() => m_zdo.GetOwner() == ZNet.instance.GetUID();
    public void ClaimOwnership() => m_zdo.SetOwner(ZNet.instance.GetUID());

    public void Register<T>(string name, Action<long, T> function) =>
        m_functions[name.GetStableHashCode()] = (sender, args) => function(sender, (T)args[0]);

    public void HandleRoutedRPC(long sender, string method, params object[] args)
    {
        if (m_functions.TryGetValue(method.GetStableHashCode(), out var function)) function(sender, args);
    }
}

public class ZNetScene : MonoBehaviour
{
    public static ZNetScene instance;
    public List<GameObject> m_prefabs = new();
    public readonly Dictionary<int, GameObject> m_namedPrefabs = new();
    public readonly Dictionary<ZDO, ZNetView> m_instances = new();

    public void Awake()
    {
        instance = this;
        foreach (var prefab in m_prefabs) m_namedPrefabs[prefab.name.GetStableHashCode()] = prefab;
    }

    public GameObject GetPrefab(string name) => GetPrefab(name.GetStableHashCode());
    public GameObject GetPrefab(int hash) => m_namedPrefabs.GetValueOrDefault(hash);
    public ZNetView FindInstance(ZDO zdo) => zdo == null ? null : m_instances.GetValueOrDefault(zdo);
}

public class ZoneSystem
{
    public static ZoneSystem instance = new();
    public readonly HashSet<string> m_globalKeys = new();
    public bool GetGlobalKey(string name) => m_globalKeys.Contains(name);
}

/// <summary>No wards stand in this world, so every place is open.</summary>
public static class PrivateArea
{
    public static bool CheckAccess(Vector3 point, float radius, bool flash, bool wardCheck) => true;
}

public static class EnvMan
{
    public static bool s_raining;
}

public class Game : MonoBehaviour
{
    public static float m_durabilityRate = 1f;

    public void Start() { }
}

public class GameCamera : MonoBehaviour
{
    public static GameCamera instance;
    public void Awake() => instance = this;
}

public class Localization
{
    private static Localization s_instance;
    public static Localization instance => s_instance ??= new Localization();

    private readonly Dictionary<string, string> m_words = new()
    {
        ["hud_place"] = "Place",
        ["hud_remove"] = "Remove",
        ["hud_buildmenu"] = "Build menu",
        ["piece_woodfloor"] = "Wood floor",
        ["piece_stonewall1x1"] = "Stone wall",
    };

    public void AddWord(string key, string text) => m_words[key] = text;

    /// <summary>Translates each $key, then puts each word (itself translated) for $1, $2...</summary>
    public string Localize(string text, params string[] words)
    {
        string result = Regex.Replace(text, @"\$(\w+)", m => m_words.GetValueOrDefault(m.Groups[1].Value, m.Value));
        for (int i = 0; i < words.Length; i++) result = result.Replace("$" + (i + 1), Localize(words[i]));
        return result;
    }
}

/// <summary>Runs a typed line by its first word.</summary>
public class Console : MonoBehaviour
{
    public record Command(string Help, bool IsCheat, Action<string[]> Run, Func<List<string>> Options);

    public static Console instance;
    public static readonly Dictionary<string, Command> s_commands = new();
    public bool m_cheat;
    public readonly List<string> m_lines = new();

    public void Awake() => instance = this;

    public void Print(string text)
    {
        m_lines.Add(text);
        System.Console.WriteLine(text);
    }

    public void TryRunCommand(string line)
    {
        string[] words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        if (words.Length == 0) return;
        if (words[0] == "devcommands")
            Print("Dev commands: " + (m_cheat = !m_cheat));
        else if (!s_commands.TryGetValue(words[0], out var command))
            Print($"Unknown command '{words[0]}'");
        else if (command.IsCheat && !m_cheat)
            Print($"'{words[0]}' is a cheat: type devcommands first");
        else
            command.Run(words[1..]);
    }
}

public static class MessageHud
{
    public enum MessageType { TopLeft }

    public static readonly List<string> s_shown = new();
}

public class MaterialMan
{
    public static MaterialMan instance { get; } = new();
    public readonly Dictionary<(GameObject, int), Color> m_values = new();
    /// <summary>
    /// Only records the colour per object and property, without touching any renderer, unlike the
    /// game's MaterialMan.
    /// </summary>
    public void SetValue(GameObject gameObject, int property, Color value) => m_values[(gameObject, property)] = value;
    public void ResetValue(GameObject gameObject, int property) => m_values.Remove((gameObject, property));
}

public class StatusEffect : UnityEngine.Object { }

[Serializable]
public class EffectList
{
    /// <summary>
    /// Spawns nothing and returns an empty array, unlike the game's EffectList, which instantiates
    /// its effect prefabs.
    /// </summary>
    public GameObject[] Create(Vector3 position, Quaternion rotation, Transform parent, float scale, int variant, ZDOID owner) => new GameObject[0];
}

[Serializable]
public class Attack
{
    public string m_attackAnimation = "";
    public float m_attackEitr;
}

public class ItemDrop : MonoBehaviour
{
    public ItemData m_itemData = new();

    [Serializable]
    public class ItemData
    {
        public SharedData m_shared = new();
        public float m_durability = 100f;
    }

    [Serializable]
    public class SharedData
    {
        public string m_name = "";
        public string m_description = "";
        public Sprite[] m_icons = new Sprite[0];
        public PieceTable m_buildPieces;
        public StatusEffect m_consumeStatusEffect;
        public Attack m_attack = new();
        public bool m_useDurability;
        public float m_useDurabilityDrain = 1f;
    }
}

public class ObjectDB : MonoBehaviour
{
    public static ObjectDB instance;
    public List<GameObject> m_items = new();
    public List<Recipe> m_recipes = new();
    public void Awake() => instance = this;
    public GameObject GetItemPrefab(string name) => m_items.Find(item => item.name == name);
}

public class Recipe : UnityEngine.Object
{
    public ItemDrop m_item;
    public CraftingStation m_craftingStation;
    public int m_minStationLevel = 1;
    public Piece.Requirement[] m_resources = new Piece.Requirement[0];
}

public class CraftingStation : MonoBehaviour { }

public class Fermenter : MonoBehaviour
{
    public List<ItemConversion> m_conversion = new();

    [Serializable]
    public class ItemConversion
    {
        public ItemDrop m_from;
        public ItemDrop m_to;
        public int m_producedItems = 4;
    }
}

public class Piece : MonoBehaviour
{
    public string m_name = "";
    public string m_description = "";
    public Sprite m_icon;
    public bool m_repairPiece;
    public bool m_canBeRemoved = true;
    public Requirement[] m_resources = new Requirement[0];
    public EffectList m_placeEffect = new();

    public string FreeBuildKey() => "NoBuildCost";

    [Serializable]
    public class Requirement
    {
        public ItemDrop m_resItem;
        public int m_amount = 1;
    }
}

public class PieceTable : MonoBehaviour
{
    public List<GameObject> m_pieces = new();
    public bool m_canRemovePieces = true;
    public bool m_hideAdvancedMenu;
    public int m_selected;
    public Piece GetSelectedPiece() => m_pieces[m_selected].GetComponent<Piece>();
}

public class Inventory
{
    private readonly Dictionary<string, int> m_items = new();
    public int CountItems(string name) => m_items.GetValueOrDefault(name);
    public void AddItem(string name, int amount) => m_items[name] = CountItems(name) + amount;
    /// <summary>
    /// Counts can fall below zero, since removal just adds a negative amount; the game's Inventory
    /// never removes more than it holds.
    /// </summary>
    public void RemoveItem(string name, int amount) => AddItem(name, -amount);
}

public class ZSyncAnimation
{
    public string m_lastTrigger;
    public void SetTrigger(string name) => m_lastTrigger = name;
}

public class Player : MonoBehaviour
{
    public static Player m_localPlayer;
    public int m_removeRayMask = 1 << WearNTear.PieceLayer;
    public ZNetView m_nview;
    public ZSyncAnimation m_zanim = new();
    public Inventory m_inventory = new();
    public ItemDrop.ItemData m_rightItem;
    public PieceTable m_buildPieces;
    public Piece m_hoveringPiece;
    public GameObject m_placementMarkerInstance;
    public bool m_noPlacementCost;
    public float m_stamina = 100f;
    public float m_eitr = 100f;

    public void Awake() => m_nview = GetComponent<ZNetView>();

    /// <summary>Holding a tool with a build table opens that table.</summary>
    public void EquipItem(ItemDrop.ItemData item)
    {
        m_rightItem = item;
        m_buildPieces = item?.m_shared.m_buildPieces;
    }

    public bool InPlaceMode() => m_buildPieces;
    public ItemDrop.ItemData GetRightItem() => m_rightItem;
    public Piece GetSelectedPiece() => m_buildPieces ? m_buildPieces.GetSelectedPiece() : null;
    public Piece GetHoveringPiece() => InPlaceMode() ? m_hoveringPiece : null;
    public bool NoCostCheat() => m_noPlacementCost;
    public bool CheckCanRemovePiece(Piece piece) => piece.m_canBeRemoved;
    public ZDOID GetZDOID() => m_nview.GetZDO().m_uid;
    public void FaceLookDirection() { }
    public float GetBuildStamina() => 10f;
    public void UseStamina(float amount) => m_stamina -= amount;
    public void UseEitr(float amount) => m_eitr -= amount;
    public void Message(MessageHud.MessageType type, string text) => MessageHud.s_shown.Add(text);

    /// <summary>Shows the placement marker while a build tool is held.</summary>
    public void UpdatePlacementGhost()
    {
        if (!m_placementMarkerInstance) m_placementMarkerInstance = new GameObject("PlaceMarker");
        m_placementMarkerInstance.SetActive(InPlaceMode());
    }

    public void ConsumeResources(Piece.Requirement[] requirements, int qualityLevel)
    {
        foreach (var requirement in requirements)
            m_inventory.RemoveItem(requirement.m_resItem.m_itemData.m_shared.m_name, requirement.m_amount);
    }

    /// <summary>Builds the piece two units in front of the player, as this player's.</summary>
    public bool TryPlacePiece(Piece piece)
    {
        var placed = UnityEngine.Object.Instantiate(piece.gameObject, transform.position + transform.forward * 2f, transform.rotation);
        placed.GetComponent<ZNetView>().GetZDO().Set(ZDOVars.s_creator, ZNet.instance.GetUID());
        return true;
    }
}

public class WearNTear : MonoBehaviour
{
    public const int PieceLayer = 10;
    public ZNetView m_nview;
    public bool m_noRoofWear = true;
    public float m_health = 100f;
    public float m_healthLeft = 100f;
    public float m_rainTimer;
    public GameObject m_roof;
    public Vector3 m_roofCheckOffset;

    public void Awake() => m_nview = GetComponent<ZNetView>();

    public float GetHealthPercentage() => m_healthLeft / m_health;
    public bool IsWet() => EnvMan.s_raining && !HaveRoof();

    /// <summary>The roof found last stays until it is gone.</summary>
    public bool HaveRoof()
    {
        if (!m_roof) RoofCheck(transform, transform.position, out m_roof, m_roofCheckOffset);
        return m_roof;
    }

    /// <summary>Casts up and takes the first hit that doesn't leak as the roof.</summary>
    public static bool RoofCheck(Transform t, Vector3 position, out GameObject roof, Vector3 offset)
    {
        foreach (var hit in Physics.RaycastAll(position + offset, Vector3.up, 100f, -1))
        {
            if (hit.collider.transform.IsChildOf(t) || hit.collider.gameObject.CompareTag("leaky")) continue;
            roof = hit.collider.gameObject;
            return true;
        }
        roof = null;
        return false;
    }

    /// <summary>Rain wears a piece that needs a roof: each 60 s it stays wet costs health.</summary>
    public void UpdateWear(float time)
    {
        if (!m_noRoofWear || !IsWet())
            m_rainTimer = 0f;
        else if (m_rainTimer == 0f)
            m_rainTimer = time;
        else if (time - m_rainTimer > 60f)
        {
            m_rainTimer = time;
            m_healthLeft -= m_health * 0.05f;
        }
    }

    public void Highlight() => MaterialMan.instance.SetValue(gameObject, ShaderProps._Color, new Color(0.6f, 0.8f, 1f));
}

public static class Cover
{
    /// <summary>
    /// One ray straight up stands in for the game's cover test, which samples rays in many
    /// directions.
    /// </summary>
    public static bool IsUnderRoof(Vector3 position)
    {
        foreach (var hit in Physics.RaycastAll(position, Vector3.up, 100f, -1))
            if (!hit.collider.gameObject.CompareTag("leaky")) return true;
        return false;
    }
}

/// <summary>Build hints in rows (row, entry, label), shown while the local player holds a build tool.</summary>
public class KeyHints : MonoBehaviour
{
    public static KeyHints instance;
    public GameObject m_buildHints;
    public GameObject[] m_buildMenuHintsKB;
    public GameObject[] m_buildMenuHintsGP;

    public void Awake()
    {
        instance = this;
        m_buildHints = Child(gameObject, "BuildHints");
        var row = Child(m_buildHints, "Keyboard");
        Hint(row, "$hud_place");
        Hint(row, "$hud_remove");
        m_buildMenuHintsKB = new[] { Hint(row, "$hud_buildmenu") };
        m_buildHints.SetActive(false);
    }

    public void UpdateHints() => m_buildHints.SetActive(Player.m_localPlayer && Player.m_localPlayer.InPlaceMode());

    private static GameObject Hint(GameObject row, string key)
    {
        var entry = Child(row, key);
        Child(entry, "Text").AddComponent<TMPro.TMP_Text>().text = Localization.instance.Localize(key);
        return entry;
    }

    private static GameObject Child(GameObject parent, string name)
    {
        var child = new GameObject(name);
        child.transform.parent = parent.transform;
        return child;
    }
}
