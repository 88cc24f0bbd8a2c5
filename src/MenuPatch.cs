/*
 * Adds the MASS button after MenuManager.Start; an error there is logged instead of escaping.
 */
using System;
using HarmonyLib;

namespace qMassControlls;

[HarmonyPatch(typeof(MenuManager), "Start")]
internal static class MenuPatch
{
    private static void Postfix()
    {
        try { MassWindow.AddMenuButton(); }
        catch (Exception e) { Plugin.Log.LogError("Could not add the MASS button: " + e); }
    }
}
