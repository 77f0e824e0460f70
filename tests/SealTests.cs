/*
 * Exercises the sealant tool against the shared host world: sealing and stripping built pieces
 * through Play.Place, the cost rules under the no-cost cheat and the free-build key, refused
 * targets and their messages, normal hammer placement, and the server's checks on routed requests.
 * Each test records counters such as sealant count, stamina, instance count or log lines before
 * acting and compares them afterwards. Tests that change global state put it back before their
 * assertions.
 */
using BepInEx.Logging;
using UnityEngine;
using Xunit;

namespace Tests;

/// <summary>
/// Shares the host collection with SealerViewTests, so xUnit does not run these tests in parallel
/// with them and any state changed here must be restored.
/// </summary>
[Collection("host")]
public class SealTests
{
    [Fact]
    public void SealingABuiltFloorTakesOneSealantAndSwingsTheTool()
    {
        var floor = Play.Spawn("wood_floor");
        // Two sealants are added so the cost of one shows without emptying the stack.
        Play.Player.m_inventory.AddItem(Play.Item("WaterSealant").m_itemData.m_shared.m_name, 2);
        Play.Hold("Sealer", "SealantTool_WaterSeal");
        int sealants = Play.Count("WaterSealant");
        // These are baselines for the costs the sealing swing should charge, compared after Place.
        float stamina = Play.Player.m_stamina, durability = Play.Player.GetRightItem().m_durability;
        // The instance count shows that sealing changes the existing piece instead of spawning a
        // new one.
        int objects = ZNetScene.instance.m_instances.Count;

        // Place returns false for a sealer action even though the seal is applied, as the
        // following assertions show.
        Assert.False(Play.Place(floor));
        Assert.True(Play.Sealed(floor));
        Assert.Equal(sealants - 1, Play.Count("WaterSealant"));
        Assert.True(Play.Player.m_stamina < stamina);
        Assert.True(Play.Player.GetRightItem().m_durability < durability);
        // The sealer reuses the hammer's swing animation trigger.
        Assert.Equal("swing_hammer", Play.Player.m_zanim.m_lastTrigger);
        Assert.Equal("Wood floor water sealed", Play.LastMessage);
        Assert.Equal(objects, ZNetScene.instance.m_instances.Count);
    }

    [Fact]
    public void NoCostCheatAndFreeBuildKeyTakeNoSealant()
    {
        Play.Hold("Sealer", "SealantTool_WaterSeal");
        int sealants = Play.Count("WaterSealant");

        // The cheat is switched off before the global key is tried, so each free path is tested on
        // its own.
        Play.Player.m_noPlacementCost = true;
        var cheated = Play.Spawn("wood_floor");
        Play.Place(cheated);
        Play.Player.m_noPlacementCost = false;
        ZoneSystem.instance.m_globalKeys.Add("NoBuildCost");
        var free = Play.Spawn("wood_floor");
        Play.Place(free);
        // Clearing every global key restores the shared default before any assertion can fail and
        // leave the key set.
        ZoneSystem.instance.m_globalKeys.Clear();

        Assert.True(Play.Sealed(cheated) && Play.Sealed(free));
        Assert.Equal(sealants, Play.Count("WaterSealant"));
    }

    [Fact]
    public void RefusedPiecesStayAsTheyAreAtNoCost()
    {
        var sealedFloor = Play.Spawn("wood_floor");
        Play.SetSeal(sealedFloor, true);
        Play.Hold("Sealer", "SealantTool_WaterSeal");
        int sealants = Play.Count("WaterSealant");
        float stamina = Play.Player.m_stamina;

        // With built set to false, the spawned piece has no player builder, and the tool refuses
        // it.
        var unbuilt = Play.Spawn("wood_floor", built: false);
        Play.Place(unbuilt);
        Assert.Equal("Wood floor wasn't built by a player", Play.LastMessage);
        Play.Place(sealedFloor);
        Assert.Equal("Wood floor is already sealed", Play.LastMessage);
        var stone = Play.Spawn("stone_wall_1x1");
        Play.Place(stone);
        Assert.Equal("Stone wall doesn't need water sealing", Play.LastMessage);
        // A null target is refused silently, and no message is added to the HUD queue.
        int shown = MessageHud.s_shown.Count;
        Assert.False(Play.Place(null));

        Assert.Equal(shown, MessageHud.s_shown.Count);
        Assert.False(Play.Sealed(unbuilt) || Play.Sealed(stone));
        Assert.Equal(sealants, Play.Count("WaterSealant"));
        // An unchanged stamina value shows that refused attempts do not swing the tool.
        Assert.Equal(stamina, Play.Player.m_stamina);
    }

    [Fact]
    public void HammerPiecesStillPlace()
    {
        Play.Hold("Hammer", "wood_floor");
        // The player is moved off the origin for this placement and returned to Vector3.zero
        // before the count check.
        Play.Player.transform.position = new Vector3(0f, 0f, -100f);
        int objects = ZNetScene.instance.m_instances.Count;

        Assert.True(Play.Player.TryPlacePiece(Play.Player.GetSelectedPiece()));

        Play.Player.transform.position = Vector3.zero;
        // Exactly one new instance confirms that the hammer path still spawns a piece.
        Assert.Equal(objects + 1, ZNetScene.instance.m_instances.Count);
    }

    [Fact]
    public void StripTakesTheSealOffForFree()
    {
        var floor = Play.Spawn("wood_floor");
        Play.SetSeal(floor, true);
        Play.Hold("Sealer", "SealantTool_Strip");
        int sealants = Play.Count("WaterSealant");

        // Strip also returns false, removes the seal and takes no sealant.
        Assert.False(Play.Place(floor));
        Assert.False(Play.Sealed(floor));
        Assert.Equal("Wood floor stripped", Play.LastMessage);
        Assert.Equal(sealants, Play.Count("WaterSealant"));

        // A second strip on the now bare floor is refused with its own message.
        Play.Place(floor);
        Assert.Equal("Wood floor has no sealant", Play.LastMessage);
    }

    [Fact]
    public void ServerRechecksRequestsAndTakesSetsOnlyFromItself()
    {
        var floor = Play.Spawn("wood_floor");
        var stone = Play.Spawn("stone_wall_1x1");
        // Requests go to the server peer, which checks the target itself.
        long server = ZRoutedRpc.instance.GetServerPeerID();

        // Sealant 7 on an unsealed floor is refused as NotNeeded, and the index appears in the
        // logged line.
        ZRoutedRpc.instance.InvokeRoutedRPC(server, "SealantTool_Request", floor.m_nview.GetZDO().m_uid, 7);
        Assert.EndsWith("(sealant 7) refused by the server: NotNeeded.", ManualLogSource.s_lines[^1]);
        ZRoutedRpc.instance.InvokeRoutedRPC(server, "SealantTool_Request", stone.m_nview.GetZDO().m_uid, 0);
        Assert.EndsWith("(sealant 0) refused by the server: NotNeeded.", ManualLogSource.s_lines[^1]);
        int logged = ManualLogSource.s_lines.Count;
        // Sealant -1 is dropped without any log line, so the line count stays equal.
        ZRoutedRpc.instance.InvokeRoutedRPC(server, "SealantTool_Request", floor.m_nview.GetZDO().m_uid, -1);
        Assert.Equal(logged, ManualLogSource.s_lines.Count);
        Assert.False(Play.Sealed(floor) || Play.Sealed(stone));

        // A Set from a peer other than the server is ignored, and only the server's own peer ID
        // applies the seal.
        floor.m_nview.HandleRoutedRPC(server + 1, "SealantTool_Set", 0);
        Assert.False(Play.Sealed(floor));
        floor.m_nview.HandleRoutedRPC(server, "SealantTool_Set", 0);
        Assert.True(Play.Sealed(floor));
    }
}
