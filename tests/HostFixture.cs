using System.Collections.Generic;
using System.IO;
using System.Linq;
using BepInEx.Logging;
using SealantTool.Protection;
using UnityEngine;
using Xunit;

namespace Tests;

/// <summary>The host is global state: it starts once a run, in a folder of its own whose config
/// file already holds a roof list.</summary>
public sealed class HostFixture
{
    public const string RoofList = " wood_floor,, stone_wall_1x1 , no_such_piece";
    public static List<string> LoadLog = new();

    public HostFixture()
    {
        var folder = Directory.CreateTempSubdirectory("sealanttool");
        Directory.CreateDirectory(Path.Combine(folder.FullName, "BepInEx", "config"));
        File.WriteAllText(Path.Combine(folder.FullName, "BepInEx", "config", "SealantTool.cfg"), "[Water Seal]\nRoofPieces = " + RoofList + "\n");
        Directory.SetCurrentDirectory(folder.FullName);
        Host.Start();
        LoadLog = ManualLogSource.s_lines.ToList();
    }
}

[CollectionDefinition("host")]
public sealed class HostCollection : ICollectionFixture<HostFixture> { }

/// <summary>What a player does in the started host.</summary>
internal static class Play
{
    private static int s_spot;

    public static Player Player => Host.Player;
    public static string LastMessage => MessageHud.s_shown[^1];
    public static string LastLine => Console.instance.m_lines[^1];

    public static ItemDrop Item(string name) => ObjectDB.instance.GetItemPrefab(name).GetComponent<ItemDrop>();
    public static string Localize(string text) => Localization.instance.Localize(text);

    /// <summary>Equips the item, as the game does, and selects the named entry of its table.</summary>
    public static void Hold(string item, string entry)
    {
        Player.EquipItem(Item(item).m_itemData);
        Player.m_buildPieces.m_selected = Player.m_buildPieces.m_pieces.FindIndex(p => p.name == entry);
    }

    /// <summary>Places (as the player building it, when built) a piece in a spot of its own.</summary>
    public static WearNTear Spawn(string prefab, Vector3? at = null, bool built = true)
    {
        var piece = UnityEngine.Object.Instantiate(ZNetScene.instance.GetPrefab(prefab), at ?? new Vector3(10f * ++s_spot, 0f, 0f), Quaternion.identity);
        if (built) piece.GetComponent<ZNetView>().GetZDO().Set(ZDOVars.s_creator, ZNet.instance.GetUID());
        return piece.GetComponent<WearNTear>();
    }

    public static bool Sealed(WearNTear piece) => ProtectionStore.Has(piece, ProtectionFlag.Wet);
    public static void SetSeal(WearNTear piece, bool on) => piece.m_nview.GetZDO().Set(ProtectionStore.Key(ProtectionFlag.Wet), on);

    /// <summary>Places with the held tool at the hovered piece.</summary>
    public static bool Place(WearNTear hovered)
    {
        Player.m_hoveringPiece = hovered ? hovered.GetComponent<Piece>() : null;
        return Player.TryPlacePiece(Player.GetSelectedPiece());
    }

    public static int Count(string item) => Player.m_inventory.CountItems(Item(item).m_itemData.m_shared.m_name);
}
