/*
 * Acts as the BepInEx entry point. Awake binds the persisted wave setting, copies it and the
 * height default into LevelPrefabManager, then installs the Harmony patches. OnDestroy removes the
 * patches and frees the bundle.
 */
using BepInEx;
using BepInEx.Configuration;
using HarmonyLib;
using UnityEngine;
using System;

[BepInPlugin("com.yourname.omniwaterspawner", "OmniWater Spawner", "1.0.0")]
public class PluginBootstrap : BaseUnityPlugin
{
    private Harmony harmony;
    public static PluginBootstrap Instance;

    public const string WaterMaterialName = "WaterProDaytime";

    // candidate property names used by common water shaders
    public static readonly string[] WaveCandidates = new[] { "_WaveScale", "_Wave_Size", "_WaveScale_1", "_Wave", "_WaveAmplitude" };

    // Config bound to BepInEx config file for persistence (field is accessible)
    public static ConfigEntry<float> CFG_WaveScale;

    /// <summary>
    /// This is the default for the config entry; at runtime the config value overrides it.
    /// </summary>
    public static float DefaultWave = 0.0407f;
    public static float DefaultHeightOffset = 0.05f;

    void Awake()
    {
        Instance = this;

        // Bind config value named OmniWater_WaveScale
        CFG_WaveScale = Config.Bind(
            "OmniWater",
            "OmniWater_WaveScale",
            DefaultWave,
            new ConfigDescription("Wave scale for OmniWater (applied to shader). Changing and saving in-game will persist.")
        );

        // initialize manager values from config
        LevelPrefabManager.CurrentWave = CFG_WaveScale.Value;
        // Height is not bound to config, so it always starts at the default.
        LevelPrefabManager.CurrentHeightOffset = DefaultHeightOffset;

        harmony = new Harmony("com.yourname.omniwaterspawner");
        harmony.PatchAll();
        Logger.LogInfo($"[OmniWaterSpawner] Plugin loaded. Wave={LevelPrefabManager.CurrentWave} Height={LevelPrefabManager.CurrentHeightOffset}");
    }

    void OnDestroy()
    {
        try { harmony.UnpatchSelf(); } catch (Exception ex) { Logger.LogWarning("[OmniWaterSpawner] Exception while unpatching: " + ex); }
        // Passing true also unloads assets taken from the bundle, including the cached prefab and
        // its materials.
        LevelPrefabManager.UnloadBundle(true);
        Logger.LogInfo("[OmniWaterSpawner] Plugin unloaded.");
    }
}
