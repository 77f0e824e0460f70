// Stand-in for Jotunn: copies the game's prefabs into new items and pieces, registers them with
// the game, and hands commands and translations to the game.
using System;
using System.Collections.Generic;
using System.Linq;
using Jotunn.Configs;
using Jotunn.Entities;
using UnityEngine;

namespace Jotunn
{
    public static class Main
    {
        public const string ModGuid = "Jotunn";
    }
}

namespace Jotunn.Utils
{
    public enum CompatibilityLevel { EveryoneMustHaveMod }

    public enum VersionStrictness { Minor }

    /// <summary>
    /// Nothing reads this here; Jotunn compares it on connection to turn away peers without a
    /// matching mod version.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class NetworkCompatibility(CompatibilityLevel level, VersionStrictness strictness) : Attribute { }

    public static class AssetUtils
    {
        /// <summary>A texture of the PNG's size, read from its header.</summary>
        public static Texture2D LoadImage(byte[] png) =>
            new(Number(png, 16), Number(png, 20));

        private static int Number(byte[] data, int at) => data[at] << 24 | data[at + 1] << 16 | data[at + 2] << 8 | data[at + 3];
    }
}

namespace Jotunn.Configs
{
    public static class CraftingStations
    {
        public const string Forge = "forge";
        public const string MeadKetill = "piece_MeadCauldron";
    }

    public static class Fermenters
    {
        public const string Fermenter = "fermenter";
    }

    public class RequirementConfig(string item, int amount)
    {
        public string Item = item;
        public int Amount = amount;

        internal static Piece.Requirement[] Resolve(RequirementConfig[] configs) => configs.Select(c => new Piece.Requirement
        {
            m_resItem = Managers.PrefabManager.Instance.GetPrefab(c.Item).GetComponent<ItemDrop>(),
            m_amount = c.Amount,
        }).ToArray();
    }

    public class ItemConfig
    {
        public string Name;
        public string Description;
        public string CraftingStation;
        public int MinStationLevel = 1;
        public RequirementConfig[] Requirements = new RequirementConfig[0];
    }

    public class PieceConfig
    {
        public string Name;
        public string Description;
        public Sprite Icon;
        public string PieceTable;
        public RequirementConfig[] Requirements = new RequirementConfig[0];
    }

    public class PieceTableConfig
    {
        public bool CanRemovePieces = true;
    }

    public class FermenterConversionConfig
    {
        public string Station;
        public string FromItem;
        public string ToItem;
        public int ProducedItems = 4;
    }
}

namespace Jotunn.Entities
{
    public abstract class ConsoleCommand
    {
        public abstract string Name { get; }
        public abstract string Help { get; }
        public virtual bool IsCheat => false;
        public abstract void Run(string[] args);
        public virtual List<string> CommandOptionList() => new();
    }

    /// <summary>A copy of a game item under a new name, with the config's texts.</summary>
    public class CustomItem
    {
        public GameObject ItemPrefab;
        public ItemDrop ItemDrop;
        public ItemConfig ItemConfig;

        public CustomItem(string name, string basePrefabName, ItemConfig config)
        {
            ItemPrefab = Managers.PrefabManager.Instance.CreateClonedPrefab(name, Managers.PrefabManager.Instance.GetPrefab(basePrefabName));
            ItemDrop = ItemPrefab.GetComponent<ItemDrop>();
            ItemConfig = config;
            ItemDrop.m_itemData.m_shared.m_name = config.Name ?? ItemDrop.m_itemData.m_shared.m_name;
            ItemDrop.m_itemData.m_shared.m_description = config.Description ?? ItemDrop.m_itemData.m_shared.m_description;
        }
    }

    public class CustomItemConversion(FermenterConversionConfig config)
    {
        public FermenterConversionConfig Config = config;
    }

    /// <summary>A GameObject of the table's name holding a PieceTable with the config applied.</summary>
    public class CustomPieceTable
    {
        public GameObject PieceTablePrefab;
        public PieceTable PieceTable;

        public CustomPieceTable(string name, PieceTableConfig config)
        {
            PieceTablePrefab = new GameObject(name);
            PieceTablePrefab.transform.parent = Managers.PrefabManager.Instance.m_container.transform;
            PieceTable = PieceTablePrefab.AddComponent<PieceTable>();
            PieceTable.m_canRemovePieces = config.CanRemovePieces;
        }
    }

    /// <summary>
    /// fixReference is ignored, whereas in Jotunn it asks for mock references inside the prefab to
    /// be replaced with the game's real assets.
    /// </summary>
    public class CustomPiece(GameObject piecePrefab, bool fixReference, PieceConfig config)
    {
        public GameObject PiecePrefab = piecePrefab;
        public Piece Piece = piecePrefab.GetComponent<Piece>();
        public PieceConfig PieceConfig = config;
    }

    public class CustomLocalization
    {
        /// <summary>The game runs in English here: English texts go to its Localization.</summary>
        public void AddTranslation(string language, Dictionary<string, string> words)
        {
            if (language != "English") return;
            foreach (var word in words) Localization.instance.AddWord(word.Key, word.Value);
        }
    }
}

namespace Jotunn.Managers
{
    public class PrefabManager
    {
        public static PrefabManager Instance { get; } = new();

        /// <summary>Raised once the game's prefabs exist; the host calls
        /// <see cref="RaiseVanillaPrefabsAvailable"/> then.</summary>
        public static event Action OnVanillaPrefabsAvailable;

        public static void RaiseVanillaPrefabsAvailable() => OnVanillaPrefabsAvailable?.Invoke();

        internal readonly GameObject m_container = new("_JotunnPrefabs");
        private readonly Dictionary<string, GameObject> m_prefabs = new();

        private PrefabManager() => m_container.SetActive(false);

        public GameObject GetPrefab(string name) =>
            m_prefabs.GetValueOrDefault(name) ?? ZNetScene.instance.GetPrefab(name);

        public GameObject CreateClonedPrefab(string name, GameObject original)
        {
            var copy = UnityEngine.Object.Instantiate(original, Vector3.zero, Quaternion.identity, m_container.transform);
            copy.name = name;
            return m_prefabs[name] = copy;
        }

        /// <summary>Known by name from now on; a networked prefab goes into the game's scene too.</summary>
        internal void Add(GameObject prefab, bool networked = true)
        {
            m_prefabs[prefab.name] = prefab;
            if (!networked) return;
            ZNetScene.instance.m_prefabs.Add(prefab);
            ZNetScene.instance.m_namedPrefabs[prefab.name.GetStableHashCode()] = prefab;
        }
    }

    public class ItemManager
    {
        public static ItemManager Instance { get; } = new();

        /// <summary>Puts the item into ObjectDB and ZNetScene, with its recipe when it has one.</summary>
        public void AddItem(CustomItem item)
        {
            PrefabManager.Instance.Add(item.ItemPrefab);
            ObjectDB.instance.m_items.Add(item.ItemPrefab);
            var config = item.ItemConfig;
            if (config.CraftingStation == null && config.Requirements.Length == 0) return;
            ObjectDB.instance.m_recipes.Add(new Recipe
            {
                name = "Recipe_" + item.ItemPrefab.name,
                m_item = item.ItemDrop,
                m_craftingStation = config.CraftingStation == null ? null
                    : PrefabManager.Instance.GetPrefab(config.CraftingStation).GetComponent<CraftingStation>(),
                m_minStationLevel = config.MinStationLevel,
                m_resources = RequirementConfig.Resolve(config.Requirements),
            });
        }

        public void AddItemConversion(CustomItemConversion conversion)
        {
            var config = conversion.Config;
            PrefabManager.Instance.GetPrefab(config.Station).GetComponent<Fermenter>().m_conversion.Add(new Fermenter.ItemConversion
            {
                m_from = PrefabManager.Instance.GetPrefab(config.FromItem).GetComponent<ItemDrop>(),
                m_to = PrefabManager.Instance.GetPrefab(config.ToItem).GetComponent<ItemDrop>(),
                m_producedItems = config.ProducedItems,
            });
        }
    }

    public class PieceManager
    {
        public static PieceManager Instance { get; } = new();

        public void AddPieceTable(CustomPieceTable table) =>
            PrefabManager.Instance.Add(table.PieceTablePrefab, networked: false);

        /// <summary>Applies the config to the piece and puts it into the table the config names.</summary>
        public void AddPiece(CustomPiece piece)
        {
            var config = piece.PieceConfig;
            piece.Piece.m_name = config.Name ?? piece.Piece.m_name;
            piece.Piece.m_description = config.Description ?? piece.Piece.m_description;
            if (config.Icon) piece.Piece.m_icon = config.Icon;
            piece.Piece.m_resources = RequirementConfig.Resolve(config.Requirements);
            PrefabManager.Instance.GetPrefab(config.PieceTable).GetComponent<PieceTable>().m_pieces.Add(piece.PiecePrefab);
            PrefabManager.Instance.Add(piece.PiecePrefab);
        }
    }

    public class CommandManager
    {
        public static CommandManager Instance { get; } = new();

        public void AddConsoleCommand(ConsoleCommand command) =>
            Console.s_commands[command.Name] = new Console.Command(command.Help, command.IsCheat, command.Run, command.CommandOptionList);
    }

    public class LocalizationManager
    {
        public static LocalizationManager Instance { get; } = new();
        private readonly CustomLocalization m_english = new();
        public CustomLocalization GetLocalization() => m_english;
    }
}
