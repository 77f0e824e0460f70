/*
 * Drives the checkseal and setseal console commands in the shared host and reads each reply from
 * the console's last line. Type runs one line. TypeFacingAway turns the camera's forward to up for
 * one command, so no piece is in view, then turns it back. Each test first clears m_cheat and
 * types devcommands, because the host is shared and the cheat gate's state is otherwise unknown.
 */
using BepInEx.Logging;
using UnityEngine;
using Xunit;

namespace Tests;

[Collection("host")]
public class CommandTests
{
    private static string Type(string line)
    {
        Console.instance.TryRunCommand(line);
        return Play.LastLine;
    }

    private static string TypeFacingAway(string line)
    {
        GameCamera.instance.transform.forward = Vector3.up;
        Console.instance.TryRunCommand(line);
        GameCamera.instance.transform.forward = Vector3.forward;
        return Play.LastLine;
    }

    [Fact]
    public void CheckSealReportsThePieceInView()
    {
        Console.instance.m_cheat = false;
        Assert.Equal("'checkseal' is a cheat: type devcommands first", Type("checkseal"));
        Type("devcommands");

        string report = Type("checkseal");
        Assert.Equal("checkseal: wood_floor sealant=none health=100% wet=False roof=none wear=idle canSeal(water)=None", report);
        Assert.Equal("[Info:Sealant Tool] " + report, ManualLogSource.s_lines[^1]);
        Host.Floor.m_rainTimer = 5f;
        Time.time = 50f;
        Assert.Contains(" wear=15s ", Type("checkseal"));
        // The seal and rain timer are reset before asserting, so a failed check does not leave the
        // shared floor sealed or with a rain timer for later tests.
        Play.SetSeal(Host.Floor, true);
        report = Type("checkseal");
        Play.SetSeal(Host.Floor, false);
        Host.Floor.m_rainTimer = 0f;
        Assert.Equal("checkseal: wood_floor sealant=water health=100% wet=False roof=none wear=held canSeal(water)=AlreadySealed", report);
        Assert.Equal("checkseal: look at a building piece", TypeFacingAway("checkseal"));
    }

    [Fact]
    public void SetSealSetsAndClearsThePieceInView()
    {
        Console.instance.m_cheat = false;
        Type("devcommands");

        Assert.StartsWith("checkseal: wood_floor sealant=water ", Type("setseal water on"));
        Assert.True(Play.Sealed(Host.Floor));
        // The sealant name is matched regardless of case.
        Assert.StartsWith("checkseal: wood_floor sealant=none ", Type("setseal WATER off"));
        Assert.False(Play.Sealed(Host.Floor));
        // A bad state word, an unknown sealant and no arguments at all give the same usage reply.
        foreach (string wrong in new[] { "setseal water maybe", "setseal fire on", "setseal" })
            Assert.Equal("setseal: use <sealant> on|off (sealants: water)", Type(wrong));
        Assert.Equal("setseal: look at a building piece", TypeFacingAway("setseal water on"));
        Assert.Equal(new[] { "water" }, Console.s_commands["setseal"].Options());
    }
}
