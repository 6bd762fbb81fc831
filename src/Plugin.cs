/*
 * Registers the mod with BepInEx, binds its settings into static config entries and applies its
 * Harmony patches on load. OnDestroy removes those patches again.
 */
using BepInEx;
using BepInEx.Configuration;
using HarmonyLib;

namespace Active_Fishing
{
    [BepInPlugin(PluginGuid, PluginName, PluginVersion)]
    public class Plugin : BaseUnityPlugin
    {
        public const string PluginGuid = "solmeLix.Active_Fishing";
        public const string PluginName = "Active Fishing";
        public const string PluginVersion = "0.1.18";

        internal static BepInEx.Logging.ManualLogSource Log;
        internal static ConfigEntry<float> DifficultyScale;
        internal static ConfigEntry<int> MissPenalty;
        internal static ConfigEntry<int> MaxMisses;
        internal static ConfigEntry<string> FishTierOverride;
        internal static ConfigEntry<float> SfxVolume;

        private Harmony _harmony;

        private void Awake()
        {
            // Log is assigned first, so code that writes through Plugin.Log, such as
            // FightSession.Begin, has a logger once the patches are active.
            Log = Logger;
            // The AcceptableValueRange makes BepInEx keep each bound value inside the given
            // bounds, for example 0.25 to 2 here.
            DifficultyScale = Config.Bind("General", "DifficultyScale", 1F,
                new ConfigDescription("Minigame difficulty multiplier, lower is easier\n" +
                    "미니게임 난이도 배율, 낮을수록 쉬움",
                    new AcceptableValueRange<float>(0.25F, 2F)));
            MissPenalty = Config.Bind("General", "MissPenalty", 10,
                new ConfigDescription("Gauge percent lost on a missed click\n클릭에 실패했을 때 깎이는 게이지(%)",
                    new AcceptableValueRange<int>(0, 50)));
            MaxMisses = Config.Bind("General", "MaxMisses", 3,
                new ConfigDescription("Missed clicks until the fish gets away\n물고기를 놓치는 실패 클릭 횟수",
                    new AcceptableValueRange<int>(1, 10)));
            FishTierOverride = Config.Bind("General", "FishTierOverride", "",
                "Region tier override per fish prefab (1-7), e.g. Fish1:1,Fish10:7\n" +
                "물고기 프리팹별 지역 단계(1-7) 지정, 예: Fish1:1,Fish10:7");
            SfxVolume = Config.Bind("Audio", "SfxVolume", 0.8F,
                new ConfigDescription("Volume of this mod's sound effects, 0 disables them\n" +
                    "이 모드 효과음 볼륨, 0이면 끔",
                    new AcceptableValueRange<float>(0F, 1F)));

            // The Harmony id is the plugin GUID. PatchAll applies the patch classes in this
            // assembly, and UnpatchSelf later removes only the patches registered under that id.
            _harmony = new Harmony(PluginGuid);
            _harmony.PatchAll();
        }

        private void OnDestroy()
        {
            // The null-conditional covers the case where Awake threw before the Harmony instance
            // was created.
            _harmony?.UnpatchSelf();
        }
    }
}
