/*
 * Checks how sealing changes roofs and rain wear in the shared host. Sealed floors take no rain
 * wear, and a sealed floor on the roof list covers what lies below it only while it is listed. The
 * leaky-check transpiler skips methods that have other than one check. LeakChecks supplies such
 * methods, one with no check and one with two.
 */
using HarmonyLib;
using BepInEx.Logging;
using SealantTool.Config;
using SealantTool.Patches;
using UnityEngine;
using Xunit;

namespace Tests;

public static class LeakChecks
{
    public static bool None(GameObject hit) => hit.CompareTag("roof");
    public static bool Two(GameObject hit) => hit.CompareTag("leaky") || hit.transform.root.gameObject.CompareTag("leaky");
}

[Collection("host")]
public class RoofTests
{
    [Fact]
    public void RainWearsUnsealedFloorsButNotSealedOnes()
    {
        var bare = Play.Spawn("wood_floor");
        var sealedFloor = Play.Spawn("wood_floor");
        Play.SetSeal(sealedFloor, true);

        // Rain is switched off again straight after, so later tests in the shared host see dry
        // weather.
        EnvMan.s_raining = true;
        foreach (float time in new[] { 10f, 71f, 200f })
        {
            bare.UpdateWear(time);
            sealedFloor.UpdateWear(time);
        }
        EnvMan.s_raining = false;

        Assert.True(bare.GetHealthPercentage() < 1f);
        Assert.Equal(1f, sealedFloor.GetHealthPercentage());
    }

    [Fact]
    public void SealedListedFloorsAreRoofsUntilTakenOffTheList()
    {
        var below = Play.Spawn("wood_floor");
        // The sealed floor sits 3 units above the lower one, and the probe point 1 unit above it,
        // between the two.
        var floor = Play.Spawn("wood_floor", below.transform.position + Vector3.up * 3f);
        var under = below.transform.position + Vector3.up;
        Assert.False(below.HaveRoof());
        Assert.False(Cover.IsUnderRoof(under));

        Play.SetSeal(floor, true);
        Assert.True(below.HaveRoof());
        Assert.Same(floor.gameObject, below.m_roof);
        Assert.True(Cover.IsUnderRoof(under));

        // Both answers are read and the list put back before asserting, so a failure leaves the
        // shared config unchanged. The changed list takes effect without reloading.
        string list = SealantConfig.WaterSealRoofPieces.Value;
        SealantConfig.WaterSealRoofPieces.Value = "stone_wall_1x1";
        bool underRoof = Cover.IsUnderRoof(under), haveRoof = below.HaveRoof();
        SealantConfig.WaterSealRoofPieces.Value = list;
        Assert.False(underRoof);
        Assert.False(haveRoof);
    }

    [Fact]
    public void TranspilerLeavesMethodsWithoutExactlyOneLeakyCheck()
    {
        var floor = Play.Spawn("wood_floor");
        Play.SetSeal(floor, true);
        // A separate Harmony id, unpatched right away, keeps these patches off the plug-in's own
        // id.
        var harmony = new Harmony("tests.leaky");
        var transpiler = new HarmonyMethod(AccessTools.Method(typeof(LeakyRoofPatch), "Transpiler"));

        harmony.Patch(AccessTools.Method(typeof(LeakChecks), nameof(LeakChecks.None)), transpiler: transpiler);
        harmony.Patch(AccessTools.Method(typeof(LeakChecks), nameof(LeakChecks.Two)), transpiler: transpiler);
        bool two = LeakChecks.Two(floor.gameObject);
        harmony.UnpatchAll("tests.leaky");

        Assert.True(two);
        Assert.Contains("[Error:Sealant Tool] LeakChecks.None: expected 1 leaky check, found 0; sealed pieces won't act as roofs there.", ManualLogSource.s_lines);
        Assert.Contains("[Error:Sealant Tool] LeakChecks.Two: expected 1 leaky check, found 2; sealed pieces won't act as roofs there.", ManualLogSource.s_lines);
    }
}
