// Stand-in for HarmonyX's Harmony.UnpatchSelf(): BepInEx ships HarmonyX, which has it, while
// Lib.Harmony, the real package used here, does not. It hands on to Lib.Harmony's UnpatchAll.
namespace HarmonyLib
{
    public static class HarmonyXExtensions
    {
        public static void UnpatchSelf(this Harmony harmony) => harmony.UnpatchAll(harmony.Id);
    }
}
