/*
 * Hooks the local player's spawn so RestedBuffManager can set up its state. It also hooks every
 * player save so that state is written into custom data first, because the prefix runs before the
 * game writes.
 */
using HarmonyLib;
using RestedRites.Configuration;
using RestedRites.Services;
using UnityEngine;

namespace RestedRites.Patches
{
    [HarmonyPatch(typeof(Player))]
    public static class PlayerLifecyclePatch
    {
        [HarmonyPostfix]
        [HarmonyPatch("OnSpawned")]
        public static void OnSpawned_Postfix(Player __instance)
        {
            if (!ModConfig.ModEnabled.Value || __instance == null || __instance != Player.m_localPlayer)
            {
                return;
            }

            RestedBuffManager.OnPlayerSpawned(__instance);
        }

        [HarmonyPrefix]
        [HarmonyPatch("Save")]
        public static void Save_Prefix(Player __instance)
        {
            if (!ModConfig.ModEnabled.Value || __instance == null)
            {
                return;
            }

            RestedBuffManager.SaveToCustomData(__instance);
        }
    }
}
