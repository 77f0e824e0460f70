/*
 * Checks what starting the host leaves behind: the config file's sections and defaults, localized
 * text, the two console commands, the plug-in's Harmony patches and its items. It also checks that
 * the roof list read from the fixture's pre-written file is trimmed, with unknown names warned
 * about.
 */
using System.IO;
using System.Linq;
using HarmonyLib;
using Jotunn.Managers;
using SealantTool.Config;
using SealantTool.Patches;
using Xunit;

namespace Tests;

[Collection("host")]
public class LoadTests
{
    [Fact]
    public void LoadBindsConfigTextsCommandsAndPatchesAndRegistersItemsOnce()
    {
        string file = File.ReadAllText("BepInEx/config/SealantTool.cfg");
        Assert.Contains("[Water Seal]", file);
        Assert.Contains("# Default value: " + SealantConfig.DefaultWaterSealRoofPieces + "\nRoofPieces = ", file);
        Assert.Contains("[Highlight]", file);
        Assert.Contains("\nWaterSealColor = 00FFFFFF\n", file);
        Assert.Contains("\nUnsealedColor = 808080FF\n", file);
        Assert.Equal("Sealer", Play.Localize("$sealanttool_sealer"));
        Assert.Contains("checkseal", Console.s_commands.Keys);
        Assert.Contains("setseal", Console.s_commands.Keys);

        var patched = new Harmony("SealantTool").GetPatchedMethods().Select(m => m.DeclaringType.Name + "." + m.Name);
        // strict: true fails on any extra or missing method, so exactly these twelve are patched
        // under the plug-in's id.
        Assert.Equivalent(new[]
        {
            "Game.Start", "ZNetScene.Awake", "WearNTear.Awake", "WearNTear.RoofCheck", "Cover.IsUnderRoof",
            "WearNTear.HaveRoof", "WearNTear.UpdateWear", "WearNTear.Highlight", "Player.TryPlacePiece",
            "Player.UpdatePlacementGhost", "Player.GetHoveringPiece", "KeyHints.UpdateHints",
        }, patched, strict: true);
        // LoadLog is the log as it stood right after start-up, so errors that other tests log on
        // purpose don't count here.
        Assert.DoesNotContain(HostFixture.LoadLog, line => line.StartsWith("[Error"));

        // Raising the event again must not add a second Sealer or a second recipe.
        PrefabManager.RaiseVanillaPrefabsAvailable();
        Assert.Single(ObjectDB.instance.m_items, item => item.name == "Sealer");
        Assert.Single(ObjectDB.instance.m_recipes, recipe => recipe.m_item.name == "Sealer");
    }

    [Fact]
    public void RoofListFromTheFileIsTrimmedAndUnknownNamesAreLogged()
    {
        // Only the ends are trimmed: the empty entry and inner spaces stay, giving 'wood_floor,,
        // stone_wall_1x1 , no_such_piece'.
        Assert.Equal(HostFixture.RoofList.Trim(), SealantConfig.WaterSealRoofPieces.Value);
        var floor = Play.Spawn("wood_floor");
        Play.SetSeal(floor, true);
        Assert.False(LeakyRoofPatch.IsLeaky(floor.gameObject, "leaky"));

        Assert.Contains("[Warning:Sealant Tool] RoofPieces: no prefab named 'no_such_piece'; it will never act as a roof.", HostFixture.LoadLog);
        Assert.DoesNotContain(HostFixture.LoadLog, line => line.Contains("'wood_floor'") || line.Contains("'stone_wall_1x1'"));
    }
}
