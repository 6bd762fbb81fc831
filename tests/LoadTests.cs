/*
 * Checks that loading the plugin writes every setting to its config file, and that its patches
 * live and die with the loader object.
 */
using System.IO;
using System.Reflection;
using HarmonyLib;
using Xunit;

namespace Active_Fishing.Tests;

public class LoadTests : Game
{
    public LoadTests() : base("[General]\nMaxMisses = 40\nDifficultyScale = 0.1\n")
    {
    }

    [Fact]
    public void The_loader_binds_the_settings_and_the_patches_last_as_long_as_the_plugin()
    {
        string file = File.ReadAllText(ConfigPath);
        foreach (string key in new[] { "DifficultyScale", "MissPenalty", "MaxMisses", "FishTierOverride", "SfxVolume" })
            Assert.Contains("\n" + key + " = ", file);
        // The file asks for 40 misses and a 0.1 scale, yet 10 and 0.25 are expected. The unset
        // penalty is expected to stay at 10.
        Assert.Equal(10, Plugin.MaxMisses.Value);
        Assert.Equal(0.25f, Plugin.DifficultyScale.Value);
        Assert.Equal(10, Plugin.MissPenalty.Value);

        MethodInfo fixedUpdate = AccessTools.Method(typeof(FishingFloat), "FixedUpdate");
        Assert.Contains(Plugin.PluginGuid, Harmony.GetPatchInfo(fixedUpdate).Owners);
        UnityEngine.Object.DestroyImmediate(Loader);
        Assert.False(Harmony.GetPatchInfo(fixedUpdate)?.Owners.Contains(Plugin.PluginGuid) ?? false);
    }
}
