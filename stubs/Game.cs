// Stand-in for the game's two classes that Patches.cs patches; the game itself can't run here.
using System.Runtime.CompilerServices;
using UnityEngine;

public class ChatManager : MonoBehaviour
{
    // Called every frame by the engine stand-in.
    void Update()
    {
    }
}

public class LevelGenerator : MonoBehaviour
{
    // NoInlining keeps Harmony's postfix in force when a caller calls it directly.
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Generate()
    {
        Debug.Log("[Game] Level generated.");
    }
}
