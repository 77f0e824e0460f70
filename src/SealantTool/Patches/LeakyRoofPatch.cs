using System.Collections.Generic;
using System.Reflection.Emit;
using HarmonyLib;
using SealantTool.Config;
using SealantTool.Protection;
using UnityEngine;

namespace SealantTool.Patches
{
    /// <summary>
    /// "Leaky" roof pieces honor seals: the "leaky" tag comparison inside WearNTear.RoofCheck
    /// and Cover.IsUnderRoof is replaced by IsLeaky, which no longer reports sealed roof pieces
    /// listed in the config as leaky.
    /// </summary>
    [HarmonyPatch]
    internal static class LeakyRoofPatch
    {
        [HarmonyTargetMethods]
        private static IEnumerable<System.Reflection.MethodBase> TargetMethods()
        {
            yield return AccessTools.Method(typeof(WearNTear), nameof(WearNTear.RoofCheck));
            yield return AccessTools.Method(typeof(Cover), nameof(Cover.IsUnderRoof));
        }

        /// <summary>
        /// Replaces the CompareTag call that directly follows a "leaky" ldstr, in place, with
        /// IsLeaky(hit, tag). If there isn't exactly one such call, an error is logged and the
        /// method stays unpatched.
        /// </summary>
        private static IEnumerable<CodeInstruction> Transpiler(IEnumerable<CodeInstruction> instructions, System.Reflection.MethodBase original)
        {
            var compareTag = AccessTools.Method(
                typeof(GameObject), nameof(GameObject.CompareTag), new[] { typeof(string) });

            var il = new List<CodeInstruction>(instructions);
            int compareAt = -1;
            int leakyChecks = 0;
            // Counts only CompareTag calls directly after a "leaky" literal; a tag loaded any
            // other way is not found.
            for (int i = 1; i < il.Count; i++)
            {
                if (il[i - 1].opcode == OpCodes.Ldstr && (string)il[i - 1].operand == "leaky")
                    if (il[i].Calls(compareTag))
                    {
                        compareAt = i;
                        leakyChecks++;
                    }
            }

            // Zero or several matches leave the method untouched, since replacing the wrong call
            // would change unrelated checks.
            if (leakyChecks != 1)
            {
                Plugin.Log.LogError($"{original.DeclaringType?.Name}.{original.Name}: expected 1 leaky check, found {leakyChecks}; sealed pieces won't act as roofs there.");
                return il;
            }

            // The GameObject and tag string are already on the stack, so a static call with the
            // same two arguments fits in place; jump labels are moved to keep branches valid.
            il[compareAt] = new CodeInstruction(OpCodes.Call,
                    AccessTools.Method(typeof(LeakyRoofPatch), nameof(IsLeaky)))
                .MoveLabelsFrom(il[compareAt]);

            return il;
        }

        /// <summary>
        /// hit.CompareTag(tag), unless the hit piece is a sealed roof piece from the config list.
        /// </summary>
        internal static bool IsLeaky(GameObject hit, string tag)
        {
            // Non-matching tags return false exactly as CompareTag would.
            if (!hit.CompareTag(tag)) return false;

            // Only the configured roof prefabs, and only when sealed, stop leaking.
            var piece = hit.GetComponentInParent<WearNTear>();
            // Looks up WearNTear in parents as well, since the hit collider may sit on a child
            // object.
            return !(piece
                && ProtectionStore.Has(piece, ProtectionFlag.Wet)
                && RoofPrefabs.Contains(piece.m_nview.GetZDO().GetPrefab()));
        }

        // The setting holds prefab names; resolved to stable prefab hashes at startup and on every edit.
        private static readonly HashSet<int> RoofPrefabs = new HashSet<int>();

        internal static void Init()
        {
            RebuildRoofPrefabs();
            // Edits to the roof list take effect without restarting.
            SealantConfig.WaterSealRoofPieces.SettingChanged += (sender, args) => RebuildRoofPrefabs();
        }

        internal static void RebuildRoofPrefabs()
        {
            RoofPrefabs.Clear();
            foreach (var name in SealantConfig.ParseList(SealantConfig.WaterSealRoofPieces.Value))
            {
                // The hash is added even when the prefab is missing, so a piece loaded later still
                // matches.
                RoofPrefabs.Add(name.GetStableHashCode());

                // A prefab missing at resolve time is a typo (or a piece not loaded yet); keep going.
                if (ZNetScene.instance && !ZNetScene.instance.GetPrefab(name))
                    Plugin.Log.LogWarning($"RoofPieces: no prefab named '{name}'; it will never act as a roof.");
            }
        }
    }

    /// <summary>
    /// WearNTear.HaveRoof: a cached roof that is still leaky is dropped before the check runs.
    /// </summary>
    [HarmonyPatch(typeof(WearNTear), nameof(WearNTear.HaveRoof))]
    internal static class HaveRoofPatch
    {
        private static void Prefix(WearNTear __instance)
        {
            // Without this, a roof cached earlier would keep counting even after it became leaky.
            if (__instance.m_roof && LeakyRoofPatch.IsLeaky(__instance.m_roof, "leaky"))
                __instance.m_roof = null;
        }
    }

    /// <summary>Prefabs only exist after ZNetScene.Awake; rebuild then, so the missing-prefab
    /// warning means what it says.</summary>
    [HarmonyPatch(typeof(ZNetScene), nameof(ZNetScene.Awake))]
    internal static class RoofListValidationPatch
    {
        /// <summary>
        /// Rebuilding here repeats startup resolution now that prefabs exist, so missing-prefab
        /// warnings are accurate.
        /// </summary>
        private static void Postfix() => LeakyRoofPatch.RebuildRoofPrefabs();
    }

    /// <summary>
    /// Sealed pieces bank no rain wear: a running rain timer is reset to the current time.
    /// </summary>
    [HarmonyPatch(typeof(WearNTear), nameof(WearNTear.UpdateWear))]
    internal static class WetWearPatch
    {
        private static void Prefix(WearNTear __instance, float time)
        {
            // Zero means no rain timer is running; resetting it to the current time each update
            // keeps elapsed rain time from building into wear.
            if (__instance.m_rainTimer != 0f
                && ProtectionStore.Has(__instance, ProtectionFlag.Wet))
                __instance.m_rainTimer = time;
        }
    }
}
