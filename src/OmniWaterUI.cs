/*
 * Shows a draggable IMGUI window, toggled by Insert, Home or F10, whose slider edits the shared
 * wave value in LevelPrefabManager. Start runs once and seeds the slider from the first water
 * material found, if any. Each slider change writes CurrentWave and calls ApplyWaterSettings,
 * which pushes the value to every matching material and saves it to the config.
 */
using UnityEngine;

// Simple IMGUI-based runtime UI to control the wave.
// Added to the holder object created by the ChatManager.Update patch.
public class OmniWaterUI : MonoBehaviour
{
    float wave;
    bool show = false;
    Rect windowRect = new Rect(20, 20, 320, 120);

    void Start()
    {
        wave = LevelPrefabManager.CurrentWave;

        // try to initialize sliders from an existing material (if any)
        var mats = LevelPrefabManager.FindAllMaterials(PluginBootstrap.WaterMaterialName);
        if (mats != null && mats.Length > 0)
        {
            var m = mats[0];
            string shaderName = (m.shader != null) ? m.shader.name : "unknown";
            LevelPrefabManager.EnsureResolvedProps(m);
            var rp = LevelPrefabManager.resolvedPerShader.ContainsKey(shaderName) ? LevelPrefabManager.resolvedPerShader[shaderName] : null;

            // If no material is loaded yet or its shader lacks a wave property, wave keeps the
            // configured value; otherwise the material's own value replaces CurrentWave on the
            // next line.
            if (rp != null && rp.wave != null) wave = m.GetFloat(rp.wave);
            LevelPrefabManager.CurrentWave = wave;
        }
    }

    void Update()
    {
        // Toggle on Insert, Home or F10
        if (Input.GetKeyDown(KeyCode.Insert) || Input.GetKeyDown(KeyCode.Home) || Input.GetKeyDown(KeyCode.F10))
        {
            show = !show;
            Debug.Log($"[OmniWaterSpawner] OmniWater UI toggled -> show={show}");
        }
    }

    void OnGUI()
    {
        if (!show) return;

        // Simple black background behind window to make controls clearer
        GUI.color = new Color(0f, 0f, 0f, 0.6f); // translucent black
        GUI.Box(new Rect(windowRect.x - 6, windowRect.y - 6, windowRect.width + 12, windowRect.height + 12), GUIContent.none);
        GUI.color = Color.white;

        // GUI.Window returns the rect after any drag, so storing it back keeps the window where
        // the user moved it.
        windowRect = GUI.Window(54321, windowRect, DrawWindow, "OmniWater Controls");
    }

    void DrawWindow(int id)
    {
        GUILayout.BeginVertical();

        GUILayout.Label($"Wave Scale: {wave:F6}");
        float newWave = GUILayout.HorizontalSlider(wave, 0f, 1f);
        // The check stops the material update and config save from running on every repaint. While
        // dragging, though, each changed frame still triggers both.
        if (!Mathf.Approximately(newWave, wave))
        {
            wave = newWave;
            LevelPrefabManager.CurrentWave = wave;
            LevelPrefabManager.ApplyWaterSettings();
        }

        GUILayout.Space(8);
        if (GUILayout.Button("Apply Wave Now"))
        {
            LevelPrefabManager.ApplyWaterSettings();
        }

        if (GUILayout.Button("Log Material Info"))
        {
            var mats = LevelPrefabManager.FindAllMaterials(PluginBootstrap.WaterMaterialName);
            if (mats != null && mats.Length > 0)
            {
                foreach (var m in mats)
                {
                    Debug.Log($"[OmniWaterSpawner] Found material '{m.name}' shader='{(m.shader!=null? m.shader.name : "null")}'");
                }
            }
            else Debug.Log("[OmniWaterSpawner] Material not found (bundle/prefab not loaded yet).");
        }

        if (GUILayout.Button("Close")) show = false;

        GUILayout.EndVertical();
        // Only the top 20-pixel strip acts as a drag handle, so the slider and buttons below it
        // still get their clicks.
        GUI.DragWindow(new Rect(0, 0, windowRect.width, 20));
    }
}
