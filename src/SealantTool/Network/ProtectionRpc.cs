using HarmonyLib;
using SealantTool.Protection;
using UnityEngine;

namespace SealantTool.Network;

/// <summary>
/// Gets a seal request from a client to the piece's owner.
/// <para>
/// ZDO fields replicate from the owner to its peers, so only the owner may write the sealant.
/// A client sends its request to the server over a routed RPC. The server checks it and passes it
/// on to the piece's owner, who writes the field. Replication then spreads the change.
/// </para>
/// </summary>
[HarmonyPatch]
internal static class ProtectionRpc
{
    private const string RequestRpc = "SealantTool_Request";
    private const string SetRpc = "SealantTool_Set";

    // Not a ProtectionFlag value: asks for every sealant to be removed.
    private const int StripFlag = -1;

    [HarmonyPatch(typeof(Game), nameof(Game.Start)), HarmonyPostfix]
    private static void RegisterRequest()
    {
        // Registered once per game start; the server needs it to receive client requests and route
        // them on.
        ZRoutedRpc.instance.Register<ZDOID, int>(RequestRpc, OnRequest);
    }

    [HarmonyPatch(typeof(WearNTear), nameof(WearNTear.Awake)), HarmonyPostfix]
    private static void RegisterSet(WearNTear __instance)
    {
        // Pieces without a ZDO have no network identity, so there is nothing to route a set to.
        if (__instance.m_nview && __instance.m_nview.GetZDO() != null)
            __instance.m_nview.Register<int>(SetRpc, (sender, flag) => OnSet(__instance, sender, flag));
    }

    internal static void RequestSeal(WearNTear piece, ProtectionFlag flag) => Send(piece, (int)flag);

    internal static void RequestStrip(WearNTear piece) => Send(piece, StripFlag);

    /// <summary>
    /// Always sent to the server, never straight to the owner, so every request passes the server's
    /// check.
    /// </summary>
    private static void Send(WearNTear piece, int flag) =>
        ZRoutedRpc.instance.InvokeRoutedRPC(
            ZRoutedRpc.instance.GetServerPeerID(), RequestRpc, piece.m_nview.GetZDO().m_uid, flag);

    private static void OnRequest(long sender, ZDOID target, int flag)
    {
        if (!ZNet.instance || !ZNet.instance.IsServer()) return;

        ZDO zdo = ZDOMan.instance.GetZDO(target);
        // An owner of zero means no peer holds the piece, so there is nobody to write the field.
        if (zdo == null || zdo.GetOwner() == 0) return;

        if (flag == StripFlag)
        {
            // Stripping a piece with no sealant is dropped without a log.
            if (ProtectionStore.SealantOf(zdo) == null) return;
        }
        else
        {
            // The client checked too, but its view can be a second behind.
            SealRefusal refusal = System.Enum.IsDefined(typeof(ProtectionFlag), flag)
                ? Eligibility.CheckSeal(zdo, (ProtectionFlag)flag)
                : SealRefusal.NotNeeded;
            // Unknown flag values count as NotNeeded, so a request with a bad int is refused and
            // logged.
            if (refusal != SealRefusal.None)
            {
                Plugin.Log.LogWarning(
                    $"Seal request from {sender} (sealant {flag}) refused by the server: {refusal}.");
                return;
            }
        }

        // Only the owner's writes replicate, so the set goes to whoever owns the ZDO now.
        ZRoutedRpc.instance.InvokeRoutedRPC(zdo.GetOwner(), target, SetRpc, flag);
    }

    private static void OnSet(WearNTear piece, long sender, int flag)
    {
        ZNetView view = piece.m_nview;
        // Ignores sets not relayed by the server, and sets that reach a peer who lost ownership in
        // transit.
        if (sender != ZRoutedRpc.instance.GetServerPeerID() || !view.IsValid() || !view.IsOwner()) return;

        ZDO zdo = view.GetZDO();
        if (flag == StripFlag)
        {
            // Strip clears every known sealant, not only the ones set, so new flags are covered
            // without change here.
            foreach (ProtectionFlag f in System.Enum.GetValues(typeof(ProtectionFlag)))
                zdo.Set(ProtectionStore.Key(f), false);
        }
        else if (System.Enum.IsDefined(typeof(ProtectionFlag), flag))
        {
            zdo.Set(ProtectionStore.Key((ProtectionFlag)flag), true);
        }
    }
}
