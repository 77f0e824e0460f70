using Jotunn.Configs;
using Jotunn.Entities;
using Jotunn.Managers;
using UnityEngine;

namespace SealantTool.Items;

/// <summary>
/// The sealant is its own item with its own material, so recoloring it leaves the cloned vanilla
/// item alone. Its base is brewed from resin and guck at the mead ketill and ferments into a batch
/// of sealant.
/// </summary>
internal static class WaterSealantItem
{
    internal const string PrefabName = "WaterSealant";
    private const string BasePrefabName = "WaterSealantBase";

    /// <summary>Sealants a fermented base yields.</summary>
    private const int FermentYield = 6;

    /// <summary>
    /// Dark grey: each channel is 0.23.
    /// </summary>
    private static readonly Color SealantColor = new(0.23f, 0.23f, 0.23f);

    private static CustomItem? s_sealant;
    private static CustomItem? s_base;

    internal static Sprite? Icon => s_sealant?.ItemDrop.m_itemData.m_shared.m_icons[0];

    internal static void Register()
    {
        // Cloned from YmirRemains and given its own material below, so the recolor stays off the
        // original.
        s_sealant = new CustomItem(PrefabName, "YmirRemains",
            new ItemConfig { Name = "$sealanttool_watersealant", Description = "$sealanttool_watersealant_desc" });
        ItemManager.Instance.AddItem(s_sealant);
        // Recolor after AddItem, on the prefab the manager now holds.
        ItemAssets.OwnMaterial(s_sealant.ItemPrefab).color = SealantColor;
        ItemAssets.SetIcon(s_sealant, "WaterSealant.png");

        s_base = new CustomItem(BasePrefabName, "MeadBaseStrength", new ItemConfig
        {
            Name = "$sealanttool_watersealantbase",
            Description = "$sealanttool_watersealantbase_desc",
            CraftingStation = CraftingStations.MeadKetill,
            Requirements = new[]
            {
                new RequirementConfig("Resin", 4),
                new RequirementConfig("Guck", 2),
            },
        });
        // Cleared so the base can't be drunk as the mead it is cloned from.
        s_base.ItemDrop.m_itemData.m_shared.m_consumeStatusEffect = null;
        ItemManager.Instance.AddItem(s_base);
        ItemAssets.OwnMaterial(s_base.ItemPrefab).mainTexture =
            ItemAssets.LoadTexture("WaterSealantBase_d.png");
        ItemAssets.SetIcon(s_base, "WaterSealantBase.png");

        // One base in the fermenter yields FermentYield (6) sealants.
        ItemManager.Instance.AddItemConversion(new CustomItemConversion(new FermenterConversionConfig
        {
            Station = Fermenters.Fermenter,
            FromItem = BasePrefabName,
            ToItem = PrefabName,
            ProducedItems = FermentYield,
        }));
    }
}
