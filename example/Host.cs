/*
 * Builds a small single-player session around the plug-in, in the order the game would, and leaves
 * the local player holding the hammer with one placed piece. Make records every prefab it creates
 * in s_all under the inactive _Prefabs holder. The network scene then takes that whole list as its
 * prefab table before its Awake runs, so each piece and item can be found by name hash. The
 * prefab-ready event fires only once ObjectDB and ZNetScene exist. After Start returns, Player and
 * Floor hold the local player and the piece it placed.
 */
using System.Collections.Generic;
using System.Linq;
using Jotunn.Managers;
using SealantTool;
using SealantTool.Config;
using UnityEngine;

/// <summary>
/// The host's part, in the order the game runs it: BepInEx loads the plug-in, the game makes its
/// scene and prefabs, Jotunn says the prefabs are there, the game starts, and the local player
/// builds one wood_floor in front of it with the hammer.
/// </summary>
public static class Host
{
    /// <summary>The roof pieces the plug-in lists by default; all leak and wear in rain.</summary>
    private static readonly string[] RoofPieces = SealantConfig.ParseList(SealantConfig.DefaultWaterSealRoofPieces);

    private static GameObject s_prefabs;
    /// <summary>
    /// Every object Make creates, in creation order; the ZNetScene takes this whole list as its
    /// prefab table.
    /// </summary>
    private static readonly List<GameObject> s_all = new();

    public static Player Player { get; private set; }
    public static WearNTear Floor { get; private set; }

    public static void Start()
    {
        // BepInEx: the plug-in is a component, so its Awake runs.
        new GameObject("BepInEx").AddComponent<Plugin>();

        var main = new GameObject("_GameMain");
        main.AddComponent<ZNet>();
        main.AddComponent<Console>();
        main.AddComponent<KeyHints>();

        s_prefabs = new GameObject("_Prefabs");
        // Kept inactive so the children's components don't Awake, since a prefab's ZNetView would
        // otherwise create a ZDO and count as a spawned object.
        s_prefabs.SetActive(false);
        var hammerTable = Make("_HammerPieceTable").AddComponent<PieceTable>();
        hammerTable.m_pieces.Add(Make("piece_repair"));
        hammerTable.m_pieces[0].AddComponent<Piece>().m_repairPiece = true;
        foreach (string name in RoofPieces) hammerTable.m_pieces.Add(MakePiece(name, wearsInRain: true));
        // This piece is not tagged leaky, so RoofCheck and Cover.IsUnderRoof accept it as cover,
        // and with m_noRoofWear false UpdateWear never wears it.
        hammerTable.m_pieces.Add(MakePiece("stone_wall_1x1", wearsInRain: false));

        var items = new List<GameObject>();
        foreach (string name in new[] { "Hammer", "YmirRemains", "MeadBaseStrength", "Resin", "Guck", "Wood", "Iron" })
            items.Add(MakeItem(name));
        // items[0] is the Hammer, by the order of the names above; giving it the piece table is
        // what puts the player in place mode on EquipItem.
        var hammer = items[0].GetComponent<ItemDrop>().m_itemData.m_shared;
        hammer.m_buildPieces = hammerTable;
        hammer.m_attack.m_attackAnimation = "swing_hammer";
        hammer.m_useDurability = true;
        // items[2] is MeadBaseStrength.
        items[2].GetComponent<ItemDrop>().m_itemData.m_shared.m_consumeStatusEffect = new StatusEffect { name = "Mead" };
        Make("forge").AddComponent<CraftingStation>();
        Make("piece_MeadCauldron").AddComponent<CraftingStation>();
        Make("fermenter").AddComponent<Fermenter>();

        main.AddComponent<ObjectDB>().m_items.AddRange(items);
        var scene = new GameObject("_NetScene");
        // Inactive while the prefab list is filled, because ZNetScene.Awake builds its hash lookup
        // from m_prefabs and must run only on SetActive(true), after AddRange.
        scene.SetActive(false);
        scene.AddComponent<ZNetScene>().m_prefabs.AddRange(s_all);
        scene.SetActive(true);
        PrefabManager.RaiseVanillaPrefabsAvailable();
        main.AddComponent<Game>();

        var player = new GameObject("Player");
        player.AddComponent<ZNetView>();
        // ZNetView goes on first so Player.Awake finds it; its Awake gives the player a ZDO owned
        // by this peer.
        Player = Player.m_localPlayer = player.AddComponent<Player>();
        new GameObject("Camera").AddComponent<GameCamera>();
        Player.EquipItem(items[0].GetComponent<ItemDrop>().m_itemData);
        // Index 0 is the repair piece, so 1 selects the first name in RoofPieces.
        hammerTable.m_selected = 1;
        Player.TryPlacePiece(Player.GetSelectedPiece());
        // The clone made by TryPlacePiece registered itself in m_instances through ZNetView.Awake,
        // after the player's own view.
        Floor = ZNetScene.instance.m_instances.Values.Last().GetComponent<WearNTear>();
        // GetHoveringPiece returns this only while the player stays in place mode.
        Player.m_hoveringPiece = Floor.GetComponent<Piece>();
    }

    private static GameObject Make(string name)
    {
        var prefab = new GameObject(name);
        prefab.transform.parent = s_prefabs.transform;
        s_all.Add(prefab);
        return prefab;
    }

    private static GameObject MakePiece(string name, bool wearsInRain)
    {
        var prefab = Make(name);
        prefab.layer = WearNTear.PieceLayer;
        if (wearsInRain) prefab.tag = "leaky";
        prefab.AddComponent<ZNetView>();
        // Underscores are dropped, so wood_floor gives $piece_woodfloor and stone_wall_1x1 gives
        // $piece_stonewall1x1, keys the Localization stub already holds.
        prefab.AddComponent<Piece>().m_name = "$piece_" + name.Replace("_", "");
        prefab.AddComponent<WearNTear>().m_noRoofWear = wearsInRain;
        prefab.AddComponent<Collider>().size = new Vector3(2f, 0.2f, 2f);
        return prefab;
    }

    private static GameObject MakeItem(string name)
    {
        var prefab = Make(name);
        // Hammer gives $item_hammer.
        prefab.AddComponent<ItemDrop>().m_itemData.m_shared.m_name = "$item_" + name.ToLowerInvariant();
        var model = new GameObject("model");
        model.transform.parent = prefab.transform;
        model.AddComponent<MeshFilter>();
        model.AddComponent<MeshRenderer>().sharedMaterial = new Material { name = name };
        return prefab;
    }
}
