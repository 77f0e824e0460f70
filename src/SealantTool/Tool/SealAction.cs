using SealantTool.Network;
using SealantTool.Protection;
using HarmonyLib;
using Jotunn.Managers;
using UnityEngine;

namespace SealantTool.Tool
{
    /// <summary>
    /// Intercepts placement of the Sealer's entries and runs the seal/strip action on the
    /// aimed-at piece instead. Sealing consumes the entry's resources (unless building is
    /// free); stripping consumes nothing.
    /// </summary>
    [HarmonyPatch(typeof(Player), nameof(Player.TryPlacePiece))]
    internal static class SealAction
    {
        /// <summary>
        /// Returning false skips vanilla placement; __result false tells the caller nothing was
        /// placed.
        /// </summary>
        private static bool Prefix(Player __instance, Piece piece, ref bool __result)
        {
            // Gate on the selected entry's prefab name: anything else places as usual.
            if (!piece) return true;

            string prefab = Utils.GetPrefabName(piece.gameObject);

            if (prefab == SealantToolItem.StripPieceName)
            {
                Strip(__instance);
                __result = false;
                return false;
            }

            if (SealantToolItem.SealEntries.TryGetValue(prefab, out ProtectionFlag flag))
            {
                Seal(__instance, piece, flag);
                __result = false;
                return false;
            }

            return true;   // nothing of ours: let placement run
        }

        private static void Seal(Player player, Piece entry, ProtectionFlag flag)
        {
            if (!Target(player, out Piece target, out WearNTear wear)) return;

            // A piece without a WearNTear, or with an invalid view, is reported as not player
            // built.
            SealRefusal refusal = wear ? Eligibility.CheckSeal(wear.m_nview.GetZDO(), flag) : SealRefusal.NotPlayerBuilt;
            if (refusal != SealRefusal.None)
            {
                Say(player, RefusalMessage(refusal), target);
                return;
            }

            // Resources are only taken after every refusal check passed, and never with the
            // no-cost cheat or the free-build global key.
            if (!player.NoCostCheat() && !ZoneSystem.instance.GetGlobalKey(entry.FreeBuildKey()))
                player.ConsumeResources(entry.m_resources, qualityLevel: 0);

            // The seal is written through an RPC request rather than directly on the ZDO.
            ProtectionRpc.RequestSeal(wear, flag);
            UseTool(player, target);
            Say(player, "sealanttool_msg_watersealed", target);
        }

        private static void Strip(Player player)
        {
            if (!Target(player, out Piece target, out WearNTear wear)) return;

            // A missing wear component is treated the same as a piece with no seal.
            if (!wear || !ProtectionStore.SealantOf(wear.m_nview.GetZDO()).HasValue)
            {
                Say(player, "sealanttool_msg_nothingtostrip", target);
                return;
            }

            ProtectionRpc.RequestStrip(wear);
            UseTool(player, target);
            Say(player, "sealanttool_msg_stripped", target);
        }

        /// <summary>The aimed-at piece, provided the player may remove it and any ward allows it —
        /// the same gates a vanilla hammer remove respects. Pieces without a WearNTear (or with
        /// an invalid view) come back with no wear component.</summary>
        private static bool Target(Player player, out Piece target, out WearNTear wear)
        {
            target = player.m_hoveringPiece;
            wear = null;
            // Same gates as a hammer remove: removal rights and ward access at the piece's
            // position.
            if (!target || !player.CheckCanRemovePiece(target)
                || !PrivateArea.CheckAccess(target.transform.position, 0f, true, false))
                return false;

            wear = target.GetComponent<WearNTear>();
            // A piece whose view isn't valid has no ZDO to read.
            if (wear && !wear.m_nview.IsValid()) wear = null;

            return true;
        }

        /// <summary>The hammer-swing half of building: swing, effects, stamina, wear.</summary>
        private static void UseTool(Player player, Piece target)
        {
            // The right-hand item is the selected Sealer; its attack data drives the swing, eitr
            // and durability cost.
            var sealer = player.GetRightItem();

            player.FaceLookDirection();
            player.m_zanim.SetTrigger(sealer.m_shared.m_attack.m_attackAnimation);
            target.m_placeEffect.Create(target.transform.position, target.transform.rotation, null, 1f, -1, player.GetZDOID());

            player.UseStamina(player.GetBuildStamina());
            player.UseEitr(sealer.m_shared.m_attack.m_attackEitr);
            if (sealer.m_shared.m_useDurability)
                sealer.m_durability -= sealer.m_shared.m_useDurabilityDrain * Game.m_durabilityRate;
        }

        private static void Say(Player player, string token, Piece target) =>
            player.Message(MessageHud.MessageType.TopLeft, Localization.instance.Localize("$" + token, target.m_name));

        /// <summary>
        /// Any refusal other than the two named falls back to the "not needed" message.
        /// </summary>
        private static string RefusalMessage(SealRefusal refusal) => refusal switch
        {
            SealRefusal.NotPlayerBuilt => "sealanttool_msg_notplayerbuilt",
            SealRefusal.AlreadySealed => "sealanttool_msg_alreadysealed",
            _ => "sealanttool_msg_waternotneeded",
        };
    }
}
