using UnityEngine;

// Minimal OmniWater component attached to the spawned prefab.
public class OmniWater : MonoBehaviour
{
    /// <summary>
    /// Kept empty; its presence only marks the spawned object as the water instance.
    /// </summary>
    void Awake()
    {
    }

    void Update()
    {
    }
}
