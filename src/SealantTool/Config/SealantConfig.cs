/*
 * Holds the plugin's config entries, which Bind fills from a BepInEx ConfigFile; until then the
 * static fields are null. The roof pieces are stored as one comma-separated string, and ParseList
 * turns that string into names.
 */
using System;
using System.Collections.Generic;
using BepInEx.Configuration;
using UnityEngine;

namespace SealantTool.Config;

/// <summary>
/// Plugin settings. Lists are comma-separated prefab names - a bad entry matches nothing rather
/// than breaking anything; rejecting the whole list over one typo is worse than ignoring it.
/// </summary>
internal static class SealantConfig
{
    internal const string DefaultWaterSealRoofPieces =
        "wood_floor,wood_floor_1x1,ashwood_floor_2x2,ashwood_floor_1x1,ashwood_deco_floor,"
        + "wood_stair,ashwood_stair,piece_dvergr_spiralstair,piece_dvergr_spiralstair_right,"
        + "wood_stepladder,wood_wall_log,wood_wall_log_4x0.5,wood_pole_log,wood_pole_log_4";

    internal static ConfigEntry<string> WaterSealRoofPieces = null!;

    internal static ConfigEntry<Color> WaterSealColor = null!;

    internal static ConfigEntry<Color> UnsealedColor = null!;

    internal static void Bind(ConfigFile config)
    {
        // Only the roof list carries this admin-only tag; the two colors are left unmarked.
        var admin = new ConfigurationManagerAttributes { IsAdminOnly = true };

        WaterSealRoofPieces = config.Bind("Water Seal", "RoofPieces", DefaultWaterSealRoofPieces,
            new ConfigDescription("Prefab names that act as roofs when water sealed, comma-separated. " +
                "Pieces not listed never do.", tags: new[] { admin }));

        WaterSealColor = config.Bind("Highlight", "WaterSealColor", new Color(0f, 1f, 1f),
            "Sealer highlight for water sealed pieces.");
        UnsealedColor = config.Bind("Highlight", "UnsealedColor", new Color(0.5f, 0.5f, 0.5f),
            "Sealer highlight for pieces that can be sealed but aren't.");
    }

    /// <summary>
    /// The entries are trimmed, and empty entries are dropped. For example, " wood_floor,
    /// ,wood_stair," gives ["wood_floor", "wood_stair"], and null gives an empty array. The names
    /// are neither checked nor deduplicated.
    /// </summary>
    internal static string[] ParseList(string? list)
    {
        var names = new List<string>();
        foreach (string part in (list ?? "").Split(','))
        {
            string trimmed = part.Trim();
            if (trimmed.Length > 0) names.Add(trimmed);
        }

        return names.ToArray();
    }
}
