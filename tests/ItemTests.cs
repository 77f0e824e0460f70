/*
 * Checks the items the plug-in adds to the host's ObjectDB: the water sealant, the base it
 * ferments from, and the Sealer tool with its own piece table. It also checks the OBJ mesh loader.
 * Helpers look up an item's first renderer material, its one recipe, and its requirements as name
 * and amount pairs, so whole lists compare in one assertion.
 */
using System.IO;
using System.Linq;
using System.Text;
using SealantTool.Items;
using SealantTool.Tool;
using UnityEngine;
using Xunit;

namespace Tests;

[Collection("host")]
public class ItemTests
{
    private static Material MaterialOf(string item) =>
        Play.Item(item).gameObject.GetComponentInChildren<MeshRenderer>(true).sharedMaterial;

    /// <summary>
    /// Single fails the test if the item has no recipe or more than one.
    /// </summary>
    private static Recipe RecipeOf(string item) => ObjectDB.instance.m_recipes.Single(r => r.m_item == Play.Item(item));

    private static (string, int)[] Needs(Piece.Requirement[] requirements) =>
        requirements.Select(r => (r.m_resItem.name, r.m_amount)).ToArray();

    [Fact]
    public void WaterSealantAndItsBaseAreItemsOfTheirOwn()
    {
        var sealant = Play.Item("WaterSealant").m_itemData.m_shared;
        Assert.Equal("Water Sealant", Play.Localize(sealant.m_name));
        Assert.Equal("Keeps the rain from wearing down whatever it's applied to.", Play.Localize(sealant.m_description));
        Assert.Equal(new Color(0.23f, 0.23f, 0.23f), MaterialOf("WaterSealant").color);
        // The sealant must tint a material of its own: the one on YmirRemains stays a different
        // object and stays white.
        Assert.NotSame(MaterialOf("YmirRemains"), MaterialOf("WaterSealant"));
        Assert.Equal(new Color(1f, 1f, 1f), MaterialOf("YmirRemains").color);
        Assert.NotNull(sealant.m_icons[0].texture);

        var brew = Play.Item("WaterSealantBase").m_itemData.m_shared;
        Assert.Equal("Water Sealant Base", Play.Localize(brew.m_name));
        var recipe = RecipeOf("WaterSealantBase");
        Assert.Same(ZNetScene.instance.GetPrefab("piece_MeadCauldron").GetComponent<CraftingStation>(), recipe.m_craftingStation);
        Assert.Equal(new[] { ("Resin", 4), ("Guck", 2) }, Needs(recipe.m_resources));
        // The base must carry no consume effect, while MeadBaseStrength keeps its own, and the two
        // items do not share a material.
        Assert.Null(brew.m_consumeStatusEffect);
        Assert.NotNull(Play.Item("MeadBaseStrength").m_itemData.m_shared.m_consumeStatusEffect);
        Assert.NotSame(MaterialOf("MeadBaseStrength"), MaterialOf("WaterSealantBase"));
        Assert.Equal(32, MaterialOf("WaterSealantBase").mainTexture.width);
        Assert.NotNull(brew.m_icons[0]);

        // Single also requires the fermenter to hold exactly this one conversion.
        var conversion = ZNetScene.instance.GetPrefab("fermenter").GetComponent<Fermenter>().m_conversion.Single();
        Assert.Same(Play.Item("WaterSealantBase"), conversion.m_from);
        Assert.Same(Play.Item("WaterSealant"), conversion.m_to);
        Assert.Equal(6, conversion.m_producedItems);
    }

    [Fact]
    public void SealerIsAHammerCopyWithATableOfItsOwn()
    {
        var sealer = Play.Item("Sealer").m_itemData.m_shared;
        Assert.Equal("Sealer", Play.Localize(sealer.m_name));
        var recipe = RecipeOf("Sealer");
        Assert.Same(ZNetScene.instance.GetPrefab("forge").GetComponent<CraftingStation>(), recipe.m_craftingStation);
        Assert.Equal(2, recipe.m_minStationLevel);
        Assert.Equal(new[] { ("Wood", 2), ("Iron", 1) }, Needs(recipe.m_resources));
        Assert.Equal("sealer", Play.Item("Sealer").gameObject.GetComponentInChildren<MeshFilter>(true).sharedMesh.name);
        Assert.NotNull(sealer.m_icons[0]);

        var table = sealer.m_buildPieces;
        Assert.Equal("_SealerPieceTable", table.name);
        Assert.False(table.m_canRemovePieces);
        Assert.True(table.m_hideAdvancedMenu);
        var entries = table.m_pieces.Select(p => p.GetComponent<Piece>()).ToArray();
        Assert.Equal(new[] { "SealantTool_WaterSeal", "SealantTool_Strip" }, entries.Select(e => e.name));
        Assert.Equal(new[] { "Water Seal", "Strip" }, entries.Select(e => Play.Localize(e.m_name)));
        // No Sealer entry repairs, while the hammer table's first entry still does.
        Assert.All(entries, e => Assert.False(e.m_repairPiece));
        Assert.Equal(new[] { ("WaterSealant", 1) }, Needs(entries[0].m_resources));
        Assert.Same(WaterSealantItem.Icon, entries[0].m_icon);

        var hammerTable = Play.Item("Hammer").m_itemData.m_shared.m_buildPieces;
        Assert.Equal("_HammerPieceTable", hammerTable.name);
        Assert.True(hammerTable.m_pieces[0].GetComponent<Piece>().m_repairPiece);
    }

    [Fact]
    public void ObjMeshSharesCornersMirrorsXAndFansFacesInReverse()
    {
        // Faces 1 2 3 4 and 1 3 2 fan into (1,2,3), (1,3,4) and (1,3,2), which are written
        // reversed as (3,2,1), (4,3,1) and (2,3,1). Corners are numbered in the order first met,
        // and a corner met again is reused, so v3→0, v2→1, v1→2 and v4→3. The triangles then read
        // 0 1 2, 3 0 2, 1 0 2. X is negated on positions and normals, and the leading and doubled
        // spaces check that blanks are skipped.
        const string obj = "v 1 2 3\nv 4 5 6\nv 7 8 9\nv 1 1 1\nvt 0 0\nvt 1 0\nvn 1 0 0\n"
            + " f 1/1/1  2/2/1 3/1/1 4/2/1\nf 1/1/1 3/1/1 2/2/1\n";
        var mesh = ObjMesh.Load(new MemoryStream(Encoding.UTF8.GetBytes(obj)), "test");

        Assert.Equal(new[] { new Vector3(-7f, 8f, 9f), new Vector3(-4f, 5f, 6f), new Vector3(-1f, 2f, 3f), new Vector3(-1f, 1f, 1f) }, mesh.vertices);
        Assert.Equal(new[] { new Vector2(0f, 0f), new Vector2(1f, 0f), new Vector2(0f, 0f), new Vector2(1f, 0f) }, mesh.uv);
        Assert.All(mesh.normals, n => Assert.Equal(new Vector3(-1f, 0f, 0f), n));
        Assert.Equal(new[] { 0, 1, 2, 3, 0, 2, 1, 0, 2 }, mesh.triangles);
    }
}
