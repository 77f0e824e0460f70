/*
 * Two cheat console commands built on the static helpers at the bottom. Both find their target by
 * raycasting from the game camera to the building piece under the crosshair, and print through
 * Print, which writes to the in-game console and the plugin log. checkseal reads the piece's ZDO
 * and reports its sealant, health, wetness, the roof above it, rain wear and whether each sealant
 * could be applied. setseal turns a sealant name into a flag through the shared Sealants table,
 * writes the ZDO bool directly, and then prints the checkseal report so the result shows at once.
 */
using System.Collections.Generic;
using System.Linq;
using Jotunn.Entities;
using SealantTool.Protection;
using UnityEngine;

namespace SealantTool.Commands;

/// <summary>
/// Reports the sealant state of the piece the local player is looking at.
/// </summary>
internal sealed class CheckSealCommand : ConsoleCommand
{
    public override string Name => "checkseal";
    public override string Help => "reports the sealant state of the piece you're looking at";
    public override bool IsCheat => true;

    public override void Run(string[] args)
    {
        WearNTear? piece = DebugCommands.LookedAtPiece();
        DebugCommands.Print(piece ? Report(piece) : "checkseal: look at a building piece");
    }

    internal static string Report(WearNTear piece)
    {
        ZDO zdo = piece.m_nview.GetZDO();
        ProtectionFlag? held = ProtectionStore.SealantOf(zdo);
        // The stored flag is turned back into its console name by searching Sealants, so every
        // flag needs an entry there.
        string? sealant = held == null
            ? "none"
            : DebugCommands.Sealants.First(s => s.Value == held.Value).Key;

        string eligibility = string.Join(" ", DebugCommands.Sealants.Select(
            s => $"canSeal({s.Key})={Eligibility.CheckSeal(zdo, s.Value)}"));

        // The same roof check the rain timer uses.
        Transform t = piece.transform;
        // RoofCheck hands back the object it hit, and the report names that object's root prefab.
        string roof = WearNTear.RoofCheck(t, t.position, out GameObject above, piece.m_roofCheckOffset)
            ? Utils.GetPrefabName(above.transform.root.gameObject)
            : "none";

        // "idle" means the rain timer is zero, and "held" means any sealant is stored. Otherwise
        // the report shows seconds left of 60 since the timer started, clamped at zero: a timer of
        // 100 at Time.time 130 prints "30s".
        string wear = piece.m_rainTimer == 0f
            ? "idle"
            : held.HasValue
                ? "held"
                : $"{Mathf.Max(0f, 60f - (Time.time - piece.m_rainTimer)):0}s";

        return $"checkseal: {Utils.GetPrefabName(piece.gameObject)} sealant={sealant} " +
            $"health={piece.GetHealthPercentage() * 100:0}% wet={piece.IsWet()} roof={roof} wear={wear} {eligibility}";
    }
}

internal sealed class SetSealCommand : ConsoleCommand
{
    public override string Name => "setseal";
    public override string Help => "<water> <on|off> sets or clears a sealant on the piece you're looking at";
    public override bool IsCheat => true;

    /// <summary>
    /// Offers the sealant names from Sealants as the command's options.
    /// </summary>
    public override List<string> CommandOptionList() => new(DebugCommands.Sealants.Keys);

    public override void Run(string[] args)
    {
        // Only the sealant name is lowercased. "setseal Water on" works, but "setseal water ON"
        // prints the usage line.
        if (args.Length != 2 || !DebugCommands.Sealants.TryGetValue(args[0].ToLowerInvariant(), out ProtectionFlag which)
            || (args[1] != "on" && args[1] != "off"))
        {
            DebugCommands.Print("setseal: use <sealant> on|off (sealants: " +
                string.Join(", ", DebugCommands.Sealants.Keys) + ")");
            return;
        }

        WearNTear? piece = DebugCommands.LookedAtPiece();
        if (!piece)
        {
            DebugCommands.Print("setseal: look at a building piece");
            return;
        }

        // The ZDO is claimed before the write so that this client becomes its owner. Unlike the
        // request path, no eligibility check runs here.
        if (!piece.m_nview.IsOwner()) piece.m_nview.ClaimOwnership();
        piece.m_nview.GetZDO().Set(ProtectionStore.Key(which), args[1] == "on");

        DebugCommands.Print(CheckSealCommand.Report(piece));
    }
}

internal static class DebugCommands
{
    /// <summary>
    /// The keys must be lowercase, because setseal lowercases its input before looking it up.
    /// </summary>
    internal static readonly Dictionary<string, ProtectionFlag> Sealants = new()
    {
        ["water"] = ProtectionFlag.Wet,
    };

    internal static WearNTear? LookedAtPiece()
    {
        Player player = Player.m_localPlayer;
        if (!player || !GameCamera.instance) return null;

        Transform cam = GameCamera.instance.transform;
        // Casts up to 50 units, using the player's remove ray mask as the layer filter.
        if (!Physics.Raycast(cam.position, cam.forward, out RaycastHit hit, 50f, player.m_removeRayMask))
            return null;

        // The hit collider may sit on a child object, so parents are searched. The method returns
        // null when there is no piece or its view is invalid.
        WearNTear? piece = hit.collider.GetComponentInParent<WearNTear>();
        return piece && piece.m_nview.IsValid() ? piece : null;
    }

    internal static void Print(string line)
    {
        // The console line is skipped when there is no console instance, but the log line is
        // written either way.
        Console.instance?.Print(line);
        Plugin.Log.LogInfo(line);
    }
}
