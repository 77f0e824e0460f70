/*
 * Maps translation keys to English text and adds them to Jotunn's localization under "English".
 * The constants hold the keys without the leading $ that item configs elsewhere write before the
 * same keys. English() gives every constant below an entry.
 */
using System.Collections.Generic;
using Jotunn.Managers;

namespace SealantTool.Locale;

/// <summary>
/// Translation keys and their English text. $1 stands for the piece's name.
/// </summary>
internal static class Tokens
{
    internal const string ToolName = "sealanttool_sealer";
    internal const string ToolDescription = "sealanttool_sealer_desc";
    internal const string WaterSealantName = "sealanttool_watersealant";
    internal const string WaterSealantDescription = "sealanttool_watersealant_desc";
    internal const string WaterSealantBaseName = "sealanttool_watersealantbase";
    internal const string WaterSealantBaseDescription = "sealanttool_watersealantbase_desc";
    internal const string WaterSealPiece = "sealanttool_waterseal";
    internal const string WaterSealDescription = "sealanttool_waterseal_desc";
    internal const string StripPiece = "sealanttool_strip";
    internal const string StripDescription = "sealanttool_strip_desc";

    /// <summary>
    /// These are message keys; most of their texts take the piece's name in place of $1.
    /// </summary>
    internal const string HintSeal = "sealanttool_hint_seal";
    internal const string MsgWaterSealed = "sealanttool_msg_watersealed";
    internal const string MsgStripped = "sealanttool_msg_stripped";
    internal const string MsgWaterNotNeeded = "sealanttool_msg_waternotneeded";
    internal const string MsgAlreadySealed = "sealanttool_msg_alreadysealed";
    internal const string MsgNothingToStrip = "sealanttool_msg_nothingtostrip";
    internal const string MsgNotPlayerBuilt = "sealanttool_msg_notplayerbuilt";

    /// <summary>
    /// A new dictionary is built on each call, so changing a returned copy never affects later
    /// callers.
    /// </summary>
    internal static Dictionary<string, string> English() => new()
    {
        [ToolName] = "Sealer",
        [ToolDescription] = "Applies sealant to building pieces, one piece at a time.",
        [WaterSealantName] = "Water Sealant",
        [WaterSealantDescription] = "Keeps the rain from wearing down whatever it's applied to.",
        [WaterSealantBaseName] = "Water Sealant Base",
        [WaterSealantBaseDescription] = "Keeps the rain from wearing down whatever it's applied to.",
        [WaterSealPiece] = "Water Seal",
        [WaterSealDescription] = "Can be applied to prevent water damage and seal roofs",
        [StripPiece] = "Strip",
        [StripDescription] = "Removes a piece's sealant",

        [HintSeal] = "Seal",
        [MsgWaterSealed] = "$1 water sealed",
        [MsgStripped] = "$1 stripped",
        [MsgWaterNotNeeded] = "$1 doesn't need water sealing",
        [MsgAlreadySealed] = "$1 is already sealed",
        [MsgNothingToStrip] = "$1 has no sealant",
        [MsgNotPlayerBuilt] = "$1 wasn't built by a player",
    };

    /// <summary>
    /// Adds all English pairs in a single AddTranslation call.
    /// </summary>
    internal static void Register()
    {
        LocalizationManager.Instance.GetLocalization().AddTranslation("English", English());
    }
}
