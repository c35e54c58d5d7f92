/*
 * Stand-in for the one member of HarmonyX (the Harmony build that BepInEx ships) that the plug-in
 * calls and Lib.Harmony lacks: UnpatchSelf, which removes the patches this Harmony instance made.
 */
namespace HarmonyLib
{
    public static class HarmonyXExtensions
    {
        public static void UnpatchSelf(this Harmony harmony) => harmony.UnpatchAll(harmony.Id);
    }
}
