using HarmonyLib;
using SealantTool.Commands;
using SealantTool.Config;
using SealantTool.Items;
using SealantTool.Locale;
using SealantTool.Patches;
using SealantTool.Tool;
using BepInEx;
using Jotunn.Entities;
using Jotunn.Managers;
using Jotunn.Utils;

namespace SealantTool
{
    /// <summary>
    /// SealantTool — craft a "Sealer" at the forge and use it to apply a water sealant to
    /// player-built pieces. Sealed pieces take no rain wear, and sealed roof pieces listed in
    /// the config stop counting as leaky. A strip entry removes a seal again; while the Sealer
    /// is active, sealed pieces are highlighted.
    ///
    /// A seal is recorded in the piece's ZDO, so it survives relogs and server restarts, and is
    /// refused on pieces nobody built with a hammer.
    /// </summary>
    [BepInPlugin(PluginId, PluginName, PluginVersion)]
    [BepInDependency(Jotunn.Main.ModGuid)]
    [NetworkCompatibility(CompatibilityLevel.EveryoneMustHaveMod, VersionStrictness.Minor)]
    public class Plugin : BaseUnityPlugin
    {
        public const string PluginId = "SealantTool";
        public const string PluginName = "Sealant Tool";
        public const string PluginVersion = ModVersion.Value;

        internal static BepInEx.Logging.ManualLogSource Log;

        private Harmony _harmony;

        private void Awake()
        {
            Log = Logger;

            // Config is bound before LeakyRoofPatch.Init, which reads the roof list and subscribes
            // to its change event.
            SealantConfig.Bind(Config);

            LeakyRoofPatch.Init();
            Tokens.Register();

            // Item registration is deferred until vanilla prefabs exist; RegisterItems
            // unsubscribes itself so it runs once.
            PrefabManager.OnVanillaPrefabsAvailable += RegisterItems;
            CommandManager.Instance.AddConsoleCommand(new CheckSealCommand());
            CommandManager.Instance.AddConsoleCommand(new SetSealCommand());

            // All Harmony patch classes in this assembly are applied under the plugin id, so
            // UnpatchAll(PluginId) in OnDestroy removes exactly these.
            _harmony = new Harmony(PluginId);
            _harmony.PatchAll(typeof(Plugin).Assembly);
        }

        /// <summary>
        /// Vanilla prefabs (and so recipe requirements) are only resolvable once they're
        /// available, so the sealant and the tool are registered together then.
        /// </summary>
        private static void RegisterItems()
        {
            // Unsubscribing first keeps a later raise of the event from registering the items a
            // second time.
            PrefabManager.OnVanillaPrefabsAvailable -= RegisterItems;

            WaterSealantItem.Register();
            // Order matters: the Sealer's seal entry takes its icon from WaterSealantItem, so the
            // sealant must be registered first.
            SealantToolItem.Register();  // requires the sealant (its recipe)
        }

        private void OnDestroy()
        {
            _harmony?.UnpatchAll(PluginId);
        }
    }
}
