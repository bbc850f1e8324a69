using HarmonyLib;
using UnityEngine;

// Create the UI holder from ChatManager.Update so we are inside Unity lifecycle
[HarmonyPatch(typeof(ChatManager), "Update")]
public static class Patch_CreateOmniWaterUI
{
    /// <summary>
    /// Static, so one holder exists per session; the null check recreates it if Unity destroys it.
    /// </summary>
    static GameObject uiHolder;
    static void Postfix()
    {
        if (uiHolder == null)
        {
            uiHolder = new GameObject("OmniWaterUIHolder", typeof(OmniWaterUI));
            // Survives scene loads so the window and its toggle state persist between levels.
            UnityEngine.Object.DontDestroyOnLoad(uiHolder);
            Debug.Log("[OmniWaterSpawner] OmniWater UI holder created via ChatManager.Update patch.");
        }
    }
}

// Patch that spawns the prefab on level generation
[HarmonyPatch(typeof(LevelGenerator), "Generate")]
public static class Patch_LevelGenerate_SpawnPrefab
{
    static void Postfix(LevelGenerator __instance)
    {
        // Runs after Generate, once per generated level.
        LevelPrefabManager.SpawnForLevel(__instance);
    }
}
