using System.Collections.Generic;
using System.Linq;
using HarmonyLib;
using Jotunn.Configs;
using Jotunn.Entities;
using Jotunn.Managers;
using SealantTool.Config;
using SealantTool.Items;
using SealantTool.Protection;
using UnityEngine;

namespace SealantTool.Tool
{
    /// <summary>The hammer-shaped Sealer item and its piece table: selecting it swaps the build
    /// menu for the table below and relabels the place key.</summary>
    internal static class SealantToolItem
    {
        /// <summary>
        /// IsActive compares the player's current build table name with this, so it identifies the
        /// Sealer as held.
        /// </summary>
        internal const string PieceTableName = "_SealerPieceTable";

        /// <summary>The menu entry that strips a piece's seal.</summary>
        internal const string StripPieceName = "SealantTool_Strip";

        /// <summary>The sealant's menu entry, and which seal each entry applies.</summary>
        private const string WaterSealPieceName = "SealantTool_WaterSeal";

        /// <summary>
        /// Maps a menu entry prefab name to the seal it applies; SealAction and SealHighlight use
        /// it to recognise seal entries.
        /// </summary>
        internal static readonly Dictionary<string, ProtectionFlag> SealEntries = new Dictionary<string, ProtectionFlag>
        {
            { WaterSealPieceName, ProtectionFlag.Wet },
        };

        internal static bool IsActive(Player player) =>
            player && player.m_buildPieces && player.m_buildPieces.name == PieceTableName;

        internal static void Register()
        {
            // Removal from this table is disabled so the Sealer never deletes pieces.
            var pieceTable = new CustomPieceTable(PieceTableName, new PieceTableConfig { CanRemovePieces = false });
            pieceTable.PieceTable.m_hideAdvancedMenu = true;
            PieceManager.Instance.AddPieceTable(pieceTable);

            var item = new CustomItem("Sealer", "Hammer", new ItemConfig
            {
                Name = "$sealanttool_sealer",
                Description = "$sealanttool_sealer_desc",
                CraftingStation = CraftingStations.Forge,
                MinStationLevel = 2,
                Requirements = new[] { new RequirementConfig("Wood", 2), new RequirementConfig("Iron", 1) },
            });
            // Pointing the cloned hammer at this table makes selecting the Sealer open it instead
            // of the hammer's pieces.
            item.ItemDrop.m_itemData.m_shared.m_buildPieces = pieceTable.PieceTable;
            ItemManager.Instance.AddItem(item);
            ItemAssets.SetMesh(item.ItemPrefab, "sealer.obj");
            ItemAssets.SetIcon(item, "Sealer.png");

            // Entries are clones of the hammer's repair entry.
            var hammerPieces = PrefabManager.Instance.GetPrefab("Hammer")
                .GetComponent<ItemDrop>().m_itemData.m_shared.m_buildPieces;
            // First throws if the hammer table holds no repair entry.
            var repairEntry = hammerPieces.m_pieces.First(piece => piece
                && piece.GetComponent<Piece>() && piece.GetComponent<Piece>().m_repairPiece);

            AddEntry(repairEntry, WaterSealPieceName, new PieceConfig
            {
                Name = "$sealanttool_waterseal",
                Description = "$sealanttool_waterseal_desc",
                Icon = WaterSealantItem.Icon,
                Requirements = new[] { new RequirementConfig("WaterSealant", 1) },
            });
            AddEntry(repairEntry, StripPieceName, new PieceConfig
            {
                Name = "$sealanttool_strip",
                Description = "$sealanttool_strip_desc",
            });
        }

        private static void AddEntry(GameObject repairEntry, string name, PieceConfig config)
        {
            // Every entry is forced into the Sealer's table whatever the config passed in.
            config.PieceTable = PieceTableName;
            var entry = new CustomPiece(PrefabManager.Instance.CreateClonedPrefab(name, repairEntry), false, config);

            // Clear the repair flag inherited from the cloned entry.
            entry.Piece.m_repairPiece = false;
            PieceManager.Instance.AddPiece(entry);
        }
    }

    /// <summary>
    /// While the Sealer is selected the placement marker is hidden, so nothing follows
    /// the cursor.
    /// </summary>
    [HarmonyPatch(typeof(Player), nameof(Player.UpdatePlacementGhost))]
    internal static class SealerPlacementMarkerPatch
    {
        private static void Postfix(Player __instance)
        {
            // Runs after vanilla has positioned the marker, so hiding it here wins each frame.
            if (SealantToolItem.IsActive(__instance) && __instance.m_placementMarkerInstance)
                __instance.m_placementMarkerInstance.SetActive(false);
        }
    }

    /// <summary>While the Sealer is selected no hovering piece is reported.</summary>
    [HarmonyPatch(typeof(Player), nameof(Player.GetHoveringPiece))]
    internal static class SealerHoveringPiecePatch
    {
        private static bool Prefix(Player __instance, ref Piece __result)
        {
            // With no hovering piece reported, vanilla hover handling does nothing while the
            // Sealer is held.
            if (!SealantToolItem.IsActive(__instance)) return true;

            __result = null;
            return false;
        }
    }

    /// <summary>
    /// Relabels Place for the Sealer and hides the other build hints in the same rows, restoring
    /// them once the Sealer is put away.
    /// </summary>
    [HarmonyPatch(typeof(KeyHints), nameof(KeyHints.UpdateHints))]
    internal static class SealerKeyHintsPatch
    {
        private static TMPro.TMP_Text[] s_placeLabels;
        private static List<GameObject> s_otherEntries;
        private static readonly HashSet<GameObject> s_hidden = new HashSet<GameObject>();
        private static bool s_applied;

        private static void Postfix(KeyHints __instance)
        {
            // Build hints may not exist yet; nothing is changed until they do.
            if (!__instance.m_buildHints) return;

            if (__instance.m_buildHints.activeSelf && SealantToolItem.IsActive(Player.m_localPlayer))
            {
                // Discovery runs once, on first use; the found labels and entries are cached for
                // the session.
                if (s_placeLabels == null) Discover(__instance);

                // The label follows the selected entry: strip or seal.
                SetPlaceLabel(Localization.instance.Localize("$" + ActionToken(Player.m_localPlayer.GetSelectedPiece())));
                foreach (var entry in s_otherEntries)
                    if (entry && entry.activeSelf)
                    {
                        // The game turns hint GameObjects off and on from time to time
                        // without clearing its active-hints record of them — so restoring
                        // must re-activate only what we switched off.
                        s_hidden.Add(entry);
                        entry.SetActive(false);
                    }
                // Marks that hints were changed so the restore branch runs exactly once
                // afterwards.
                s_applied = true;
            }
            else if (s_applied)
            {
                SetPlaceLabel(Localization.instance.Localize("$hud_place"));
                // Only entries this patch switched off are reactivated; entries the game hid
                // itself stay as they are.
                foreach (var entry in s_hidden) if (entry) entry.SetActive(true);
                s_hidden.Clear();
                s_applied = false;
            }
        }

        // Strip is labelled with its menu name.
        private static string ActionToken(Piece selected) =>
            selected && Utils.GetPrefabName(selected.gameObject) == SealantToolItem.StripPieceName
                ? "sealanttool_strip"
                : "sealanttool_hint_seal";

        /// <summary>
        /// Writing only on change avoids rebuilding the text mesh every frame.
        /// </summary>
        private static void SetPlaceLabel(string label)
        {
            foreach (var placeLabel in s_placeLabels)
                if (placeLabel && placeLabel.text != label) placeLabel.text = label;
        }

        // The place labels are found by their token or its localized text; the other entries in
        // their rows are hidden, except the build menu hints and the rows holding kept labels.
        private static void Discover(KeyHints hints)
        {
            // Inactive children are included so hints hidden at discovery time are still found.
            var labels = hints.m_buildHints.GetComponentsInChildren<TMPro.TMP_Text>(true);
            s_placeLabels = labels.Where(label => Matches(label, "$hud_place")).ToArray();
            var kept = s_placeLabels.Concat(labels.Where(label => Matches(label, "$hud_buildmenu"))).ToArray();

            // Either hint array may be null; both are treated as empty then.
            var menuHints = (hints.m_buildMenuHintsKB ?? new GameObject[0])
                .Concat(hints.m_buildMenuHintsGP ?? new GameObject[0])
                .Where(g => g).Select(g => g.transform).ToArray();
            // A label's parent's parent is taken as its row; each row's direct children are
            // candidates, minus build-menu hints and any child holding a kept label.
            s_otherEntries = s_placeLabels
                .Select(label => label.transform.parent ? label.transform.parent.parent : null)
                .Where(row => row)
                .Distinct()
                .SelectMany(row => row.Cast<Transform>())
                .Where(entry => !menuHints.Any(menu => entry.IsChildOf(menu))
                    && !kept.Any(k => k.transform.IsChildOf(entry)))
                .Select(entry => entry.gameObject)
                .ToList();

            // A place location this patch doesn't know would silently keep the
            // hammer's "Place" — flag it so the mismatch shows up in the log.
            if (s_placeLabels.Length == 0)
                Plugin.Log.LogWarning("Key hints: no Place hint found; the Sealer keeps the hammer's hints.");
        }

        /// <summary>
        /// Matches either the raw token or its localized text, since hints may be localized before
        /// discovery.
        /// </summary>
        internal static bool Matches(TMPro.TMP_Text label, string token) =>
            label.text == token || label.text == Localization.instance.Localize(token);
    }

    /// <summary>While the Sealer is active, sealed pieces show the seal color and pieces the
    /// selected seal could be applied to show the unsealed color; everything else is reset.</summary>
    [HarmonyPatch(typeof(WearNTear), nameof(WearNTear.Highlight))]
    internal static class SealHighlight
    {
        /// <summary>
        /// Runs after vanilla Highlight so these colours override its own.
        /// </summary>
        private static void Postfix(WearNTear __instance)
        {
            Player player = Player.m_localPlayer;
            if (!SealantToolItem.IsActive(player) || !__instance.m_nview.IsValid()) return;

            var zdo = __instance.m_nview.GetZDO();

            Color? color = null;
            if (ProtectionStore.SealantOf(zdo) != null)
                color = SealantConfig.WaterSealColor.Value;
            else if (player.GetSelectedPiece() is Piece selected && selected
                     && SealantToolItem.SealEntries.TryGetValue(Utils.GetPrefabName(selected.gameObject), out ProtectionFlag flag)
                     && Eligibility.CheckSeal(zdo, flag) == SealRefusal.None)
                color = SealantConfig.UnsealedColor.Value;

            var gameObject = __instance.gameObject;
            if (color is Color c)
            {
                // Emission is the colour at 40%; for example pure red (1,0,0) glows at (0.4,0,0).
                MaterialMan.instance.SetValue(gameObject, ShaderProps._EmissionColor, c * 0.4f);
                MaterialMan.instance.SetValue(gameObject, ShaderProps._Color, c);
            }
            else
            {
                // Snap back to the base piece look.
                MaterialMan.instance.ResetValue(gameObject, ShaderProps._Color);
                MaterialMan.instance.ResetValue(gameObject, ShaderProps._EmissionColor);
            }
        }
    }
}
