using UnityEngine;
using System;
using System.IO;
using BepInEx;
using System.Linq;
using System.Collections.Generic;

public static class LevelPrefabManager
{
    // Prefab name inside the bundle
    const string PrefabName = "OmniWater";
    // Default AssetBundle base name
    const string AssetBundleBaseName = "omniwaterbundle";

    // runtime state
    static AssetBundle loadedBundle = null;
    static GameObject cachedPrefab = null;
    static GameObject spawnedInstance = null;

    // runtime-adjustable settings (defaults from PluginBootstrap)
    public static float CurrentWave = PluginBootstrap.DefaultWave;
    public static float CurrentHeightOffset = PluginBootstrap.DefaultHeightOffset;

    // mapping resolved per shader name so we only do lookups once per shader
    public static readonly Dictionary<string, ResolvedProps> resolvedPerShader = new Dictionary<string, ResolvedProps>();

    public class ResolvedProps
    {
        public string wave; // resolved property name for wave
    }

    // Spawn (called from Harmony patch)
    public static void SpawnForLevel(LevelGenerator levelGenerator)
    {
        if (levelGenerator == null)
        {
            Debug.LogWarning("[OmniWaterSpawner] LevelGenerator is null - cannot spawn OmniWater.");
            return;
        }

        // Ensure prefab is loaded from the bundle (cached after first successful load)
        if (cachedPrefab == null)
        {
            // A failed load leaves cachedPrefab null, so every later Generate retries the whole
            // bundle search.
            cachedPrefab = LoadPrefabFromBundle();
            if (cachedPrefab == null)
            {
                Debug.LogError("[OmniWaterSpawner] Failed to load OmniWater prefab from AssetBundle. Place bundle in plugin folder and ensure prefab name matches 'OmniWater'.");
                return;
            }
            // Apply configured settings to any loaded material(s)
            ApplyWaterSettings();
        }

        // Destroy previous spawned instance if exists
        if (spawnedInstance != null)
        {
            // Keeps at most one water object alive across levels; Destroy is deferred to frame
            // end, so the old and new copies coexist briefly.
            UnityEngine.Object.Destroy(spawnedInstance);
            spawnedInstance = null;
        }

        // Places the water at the generator's origin raised by the offset, e.g. generator at
        // (0,0,0) with 0.05 gives (0, 0.05, 0).
        Vector3 spawnPos = levelGenerator.transform.position + new Vector3(0f, CurrentHeightOffset, 0f);

        spawnedInstance = UnityEngine.Object.Instantiate(cachedPrefab, spawnPos, Quaternion.identity);

        // Ensure the OmniWater component is attached
        if (spawnedInstance.GetComponent<OmniWater>() == null)
        {
            spawnedInstance.AddComponent<OmniWater>();
        }

        Debug.Log($"[OmniWaterSpawner] Spawned OmniWater prefab at world pos {spawnPos} for new level.");
    }

    // Load AssetBundle from the plugin folder; return prefab GameObject or null
    static GameObject LoadPrefabFromBundle()
    {
        // plugin folder naming matches root Paths.PluginPath + plugin dir name
        var pluginDirName = "Belririx-OmniWaterSpawner";
        var pluginFolderPath = Path.Combine(BepInEx.Paths.PluginPath ?? "BepInEx/plugins", pluginDirName);

        // Candidates (try the likely filenames first)
        string[] candidates = {
            AssetBundleBaseName,             // "omniwaterbundle"
            "omniwaterbundle.unity3d",       // alternative
            "omniwaterbundle.assetbundle",   // alternative
            "omniwaterbundle.bundle"         // alternate
        };

        foreach (var candidate in candidates)
        {
            string bundlePath = Path.Combine(pluginFolderPath, candidate);
            // Missing files are skipped silently; only candidates that exist on disk are attempted
            // and logged.
            if (!File.Exists(bundlePath)) continue;

            Debug.Log("[OmniWaterSpawner] Trying AssetBundle at: " + bundlePath);

            try
            {
                // On success loadedBundle stays set and is later read by FindAllMaterials and
                // released by UnloadBundle.
                loadedBundle = AssetBundle.LoadFromFile(bundlePath);
                if (loadedBundle == null)
                {
                    Debug.LogWarning($"[OmniWaterSpawner] AssetBundle.LoadFromFile returned null for {bundlePath}");
                    continue;
                }

                // Load the prefab by name 'OmniWater' inside bundle
                GameObject prefab = loadedBundle.LoadAsset<GameObject>(PrefabName);
                if (prefab != null)
                {
                    Debug.Log($"[OmniWaterSpawner] Successfully loaded OmniWater prefab from bundle: {bundlePath}");
                    return prefab;
                }
                else
                {
                    Debug.LogWarning($"[OmniWaterSpawner] Prefab '{PrefabName}' not found in bundle: {bundlePath}");
                    // Unload(false) frees the bundle but leaves objects already loaded from it
                    // alive, then the next filename candidate is tried.
                    loadedBundle.Unload(false);
                    loadedBundle = null;
                }
            }
            catch (Exception ex)
            {
                Debug.LogWarning($"[OmniWaterSpawner] Exception while loading bundle '{bundlePath}': {ex}");
                if (loadedBundle != null)
                {
                    loadedBundle.Unload(false);
                    loadedBundle = null;
                }
            }
        }

        // Reached only when no candidate produced the prefab; loadedBundle is null here.
        Debug.LogError($"[OmniWaterSpawner] No valid AssetBundle containing '{PrefabName}' found in: {pluginFolderPath}");
        return null;
    }

    // Unload bundle & destroy runtime instance (call in plugin OnDestroy)
    public static void UnloadBundle(bool unloadAllLoadedObjects = false)
    {
        if (loadedBundle != null)
        {
            try
            {
                loadedBundle.Unload(unloadAllLoadedObjects);
                Debug.Log("[OmniWaterSpawner] AssetBundle unloaded.");
            }
            catch (Exception ex)
            {
                Debug.LogWarning("[OmniWaterSpawner] Exception while unloading AssetBundle: " + ex);
            }
            loadedBundle = null;
            cachedPrefab = null;
        }

        if (spawnedInstance != null)
        {
            UnityEngine.Object.Destroy(spawnedInstance);
            spawnedInstance = null;
        }
    }

    // ---------------------------
    // Material discovery & apply
    // ---------------------------
    // Find any Material instances in (in this order):
    // 1) the instantiated prefab (spawnedInstance)
    // 2) the loaded prefab (cachedPrefab)
    // 3) loaded bundle assets if available
    public static Material[] FindAllMaterials(string nameSubstring)
    {
        var found = new List<Material>();

        // 1) instantiated prefab renderers
        if (spawnedInstance != null)
        {
            var rendInstance = spawnedInstance.GetComponentsInChildren<Renderer>(true);
            // sharedMaterials, not materials, so no per-renderer copies are created and SetFloat
            // edits the asset every renderer shares.
            var candidates = rendInstance
                .SelectMany(r => r.sharedMaterials)
                .Where(m => m != null && m.name.Contains(nameSubstring));
            found.AddRange(candidates);
        }

        // 2) cached prefab (not instantiated into scene)
        if (cachedPrefab != null)
        {
            var rendPrefab = cachedPrefab.GetComponentsInChildren<Renderer>(true);
            var candidates = rendPrefab
                .SelectMany(r => r.sharedMaterials)
                .Where(m => m != null && m.name.Contains(nameSubstring));
            // Contains keeps each material once even when it is reachable from both the instance
            // and the prefab.
            foreach (var m in candidates)
                if (!found.Contains(m)) found.Add(m);
        }

        // 3) loaded bundle assets (if bundle has Material assets)
        if (loadedBundle != null)
        {
            // LoadAllAssets runs on each call, including every slider change while the window is
            // open.
            var mats = loadedBundle.LoadAllAssets<Material>();
            foreach (var m in mats)
                if (m != null && m.name.Contains(nameSubstring) && !found.Contains(m))
                    found.Add(m);
        }

        return found.ToArray();
    }

    // Apply configured water settings to the materials
    public static void ApplyWaterSettings()
    {
        var mats = FindAllMaterials(PluginBootstrap.WaterMaterialName);
        if (mats.Length == 0)
        {
            Debug.LogWarning("[OmniWaterSpawner] No water material found to apply settings to yet.");
            return;
        }

        foreach (var mat in mats)
        {
            EnsureResolvedProps(mat);               // resolve property name for wave
            ApplyWaterSettingsToMaterial(mat);
        }

        // Save to BepInEx config for persistence
        try
        {
            // Null checks cover calls made before Awake has bound the config.
            if (PluginBootstrap.Instance != null && PluginBootstrap.CFG_WaveScale != null)
            {
                // Every apply writes and saves the config, so dragging the slider saves on each
                // changed frame.
                PluginBootstrap.CFG_WaveScale.Value = CurrentWave;
                PluginBootstrap.Instance.Config.Save();
                Debug.Log($"[OmniWaterSpawner] Saved wave value to config: {CurrentWave}");
            }
        }
        catch (Exception ex)
        {
            Debug.LogWarning("[OmniWaterSpawner] Exception saving config: " + ex);
        }
    }

    // Resolve shader property names (wave only)
    public static void EnsureResolvedProps(Material mat)
    {
        if (mat == null) return;

        string shaderName = (mat.shader != null) ? mat.shader.name : "unknown";
        // Resolution is cached per shader name; materials whose shader is null all share the
        // "unknown" entry.
        if (resolvedPerShader.ContainsKey(shaderName)) return;

        var res = new ResolvedProps();

        // find wave-like property
        res.wave = PluginBootstrap.WaveCandidates.FirstOrDefault(k => mat.HasProperty(k));

        // A failed lookup is cached too (wave stays null), so that shader is never probed again in
        // this session.
        resolvedPerShader[shaderName] = res;

        Debug.Log($"[OmniWaterSpawner] Resolved props for shader='{shaderName}': wave={res.wave ?? "NONE"}");
        if (res.wave == null)
            Debug.LogWarning($"[OmniWaterSpawner] Wave property not found on shader '{shaderName}'. Tried: {string.Join(", ", PluginBootstrap.WaveCandidates)}");
    }

    // Apply CurrentWave to a material iff it has the resolved property
    public static void ApplyWaterSettingsToMaterial(Material mat)
    {
        if (mat == null) return;

        string shaderName = (mat.shader != null) ? mat.shader.name : "unknown";
        // Normally already filled by EnsureResolvedProps; the fallback covers direct callers.
        ResolvedProps rp = resolvedPerShader.ContainsKey(shaderName) ? resolvedPerShader[shaderName] : null;
        if (rp == null)
        {
            EnsureResolvedProps(mat);
            rp = resolvedPerShader.ContainsKey(shaderName) ? resolvedPerShader[shaderName] : null;
        }

        // SetFloat uses the first candidate name the shader has, in WaveCandidates order.
        if (rp != null && rp.wave != null) mat.SetFloat(rp.wave, CurrentWave);
        else Debug.LogWarning($"[OmniWaterSpawner] Material '{mat.name}' missing resolved wave property for shader '{shaderName}'");

        // Logged even when no property was set.
        Debug.Log($"[OmniWaterSpawner] Applied wave={CurrentWave} to mat '{mat.name}' (shader='{shaderName}')");
    }
}
