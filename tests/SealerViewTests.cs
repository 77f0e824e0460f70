/*
 * Checks what the player sees while holding the sealer: the placement marker and hovered piece are
 * hidden, the place hint reads Seal or Strip, the remove hint is hidden, and pieces are tinted by
 * seal state. Switching back to the hammer must restore the normal view, while leaving hidden a
 * hint that was already hidden before the sealer was held.
 */
using System.Linq;
using SealantTool.Config;
using TMPro;
using UnityEngine;
using Xunit;

namespace Tests;

[Collection("host")]
public class SealerViewTests
{
    /// <summary>
    /// Finds the one hint label whose parent is named after the key, searching inactive children
    /// too; Single throws unless exactly one matches.
    /// </summary>
    private static TMP_Text Label(string key) =>
        KeyHints.instance.m_buildHints.GetComponentsInChildren<TMP_Text>(true).Single(t => t.transform.parent.name == key);

    private static GameObject Entry(string key) => Label(key).transform.parent.gameObject;

    private static void Hold(string item, string entry)
    {
        Play.Hold(item, entry);
        // The ghost and hints are refreshed right after switching, so the assertions see the view
        // for the new selection.
        Play.Player.UpdatePlacementGhost();
        KeyHints.instance.UpdateHints();
    }

    [Fact]
    public void SealerHidesTheMarkerAndHoverAndRelabelsPlace()
    {
        var player = Play.Player;
        // A hovered piece is set so the test can see the sealer hide it and the hammer expose the
        // same piece again.
        player.m_hoveringPiece = Host.Floor.GetComponent<Piece>();

        Hold("Sealer", "SealantTool_WaterSeal");
        Assert.False(player.m_placementMarkerInstance.activeSelf);
        Assert.Null(player.GetHoveringPiece());
        Assert.Equal("Seal", Label("$hud_place").text);
        Assert.False(Entry("$hud_remove").activeSelf);
        Assert.True(Entry("$hud_buildmenu").activeSelf);
        Hold("Sealer", "SealantTool_Strip");
        Assert.Equal("Strip", Label("$hud_place").text);

        Hold("Hammer", "wood_floor");
        Assert.True(player.m_placementMarkerInstance.activeSelf);
        Assert.Same(player.m_hoveringPiece, player.GetHoveringPiece());
        Assert.Equal("Place", Label("$hud_place").text);
        Assert.True(Entry("$hud_remove").activeSelf);

        // Hidden before the sealer is held, the entry must stay off after the round trip, and it
        // is re-enabled for later tests only after its state is read.
        Entry("$hud_remove").SetActive(false);
        Hold("Sealer", "SealantTool_WaterSeal");
        Hold("Hammer", "wood_floor");
        bool shown = Entry("$hud_remove").activeSelf;
        Entry("$hud_remove").SetActive(true);
        Assert.False(shown);
    }

    [Fact]
    public void HighlightShowsSealedAndSealablePieces()
    {
        var values = MaterialMan.instance.m_values;
        var sealedFloor = Play.Spawn("wood_floor");
        Play.SetSeal(sealedFloor, true);
        var open = Play.Spawn("wood_floor");
        var stone = Play.Spawn("stone_wall_1x1");
        Play.Hold("Sealer", "SealantTool_WaterSeal");
        // Highlight writes colors into MaterialMan values, keyed by object and shader property,
        // which the assertions read back.
        foreach (var piece in new[] { sealedFloor, open, stone }) piece.Highlight();

        Color seal = SealantConfig.WaterSealColor.Value;
        Assert.Equal(seal, values[(sealedFloor.gameObject, ShaderProps._Color)]);
        Assert.Equal(seal * 0.4f, values[(sealedFloor.gameObject, ShaderProps._EmissionColor)]);
        Assert.Equal(SealantConfig.UnsealedColor.Value, values[(open.gameObject, ShaderProps._Color)]);
        // Stone needs no sealing, so no color is set for it.
        Assert.False(values.ContainsKey((stone.gameObject, ShaderProps._Color)));
        Play.Hold("Sealer", "SealantTool_Strip");
        // With strip selected, an unsealed floor has nothing to remove and gets no tint.
        open.Highlight();
        Assert.False(values.ContainsKey((open.gameObject, ShaderProps._Color)));

        // Emission is the seal color times 0.4, alpha included, so red (1,0,0,1) gives
        // (0.4,0,0,0.4); the config is restored before asserting.
        SealantConfig.WaterSealColor.Value = new Color(1f, 0f, 0f);
        sealedFloor.Highlight();
        SealantConfig.WaterSealColor.Value = seal;
        Assert.Equal(new Color(0.4f, 0f, 0f, 0.4f), values[(sealedFloor.gameObject, ShaderProps._EmissionColor)]);
    }
}
