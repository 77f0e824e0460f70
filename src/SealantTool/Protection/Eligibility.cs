using System.Collections.Generic;
using System.Linq;
using SealantTool.Config;
using Jotunn.Managers;
using UnityEngine;

namespace SealantTool.Protection
{
    /// <summary>Decides whether a piece may take a seal, and says why a seal is refused.</summary>
    public static class Eligibility
    {
        private static HashSet<int> s_hammerPieces;

        public static SealRefusal CheckSeal(ZDO zdo, ProtectionFlag flag)
        {
            // Without ZNetScene no prefab resolves, and the piece is refused as not needed.
            var prefab = ZNetScene.instance ? ZNetScene.instance.GetPrefab(zdo.GetPrefab()) : null;
            var wear = prefab ? prefab.GetComponent<WearNTear>() : null;
            // Eligibility is the prefab's own flag: pieces the seal doesn't apply to
            // cannot be sealed.
            if (!wear || !Applies(wear, flag)) return SealRefusal.NotNeeded;

            // Hammer entries only — never a prefab nobody can build with the Hammer.
            if (!IsHammerPiece(zdo.GetPrefab())) return SealRefusal.NotNeeded;

            // Pieces without a creator weren't built by a player.
            if (zdo.GetLong(ZDOVars.s_creator) == 0L) return SealRefusal.NotPlayerBuilt;

            // Any existing seal refuses another one.
            if (ProtectionStore.SealantOf(zdo) != null) return SealRefusal.AlreadySealed;

            return SealRefusal.None;
        }

        /// <summary>A water seal applies only to pieces that wear when not under a roof.</summary>
        private static bool Applies(WearNTear wear, ProtectionFlag flag)
        {
            return flag switch
            {
                ProtectionFlag.Wet => wear.m_noRoofWear,
                _ => false,
            };
        }

        private static bool IsHammerPiece(int prefabHash) => HammerPieces().Contains(prefabHash);

        private static HashSet<int> HammerPieces()
        {
            if (s_hammerPieces != null) return s_hammerPieces;

            var hammer = ObjectDB.instance?.GetItemPrefab("Hammer");
            var table = hammer ? hammer.GetComponent<ItemDrop>()?.m_itemData.m_shared.m_buildPieces : null;
            // An empty set is returned uncached, so a later call retries once the hammer's table
            // exists.
            if (!table) return new HashSet<int>(); // not cached: pieces are still loading

            s_hammerPieces = new HashSet<int>();
            foreach (var piece in table.m_pieces)
                if (piece) s_hammerPieces.Add(piece.name.GetStableHashCode());

            return s_hammerPieces;
        }
    }
}
