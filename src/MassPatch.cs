/*
 * Harmony prefix and postfix around DEN_DeathFloor.Update that rewrite the mass's own fields from
 * the config entries every frame and put them back when a setting is switched off. The first call
 * for a new mass instance snapshots its game values into Def and clears the touched flags. Each
 * setting then goes through Toggle, whose flag records that the mod wrote a field, so a restore
 * happens once and only for fields it changed. The postfix clamps the moved mass against the
 * player's height, and PlaceBelow and the window read Current and Def between frames.
 */
using System;
using HarmonyLib;
using UnityEngine;

namespace qMassControlls;

/// <summary>
/// DEN_DeathFloor is the mass. Everything here only touches values the mass owns,
/// each frame, and restores them when the player turns the mod off.
/// </summary>
[HarmonyPatch(typeof(DEN_DeathFloor), "Update")]
internal static class MassPatch
{
    private static readonly AccessTools.FieldRef<DEN_DeathFloor, bool> canKill = AccessTools.FieldRefAccess<DEN_DeathFloor, bool>("canKill");
    private static readonly AccessTools.FieldRef<DEN_DeathFloor, bool> rubberbandActive = AccessTools.FieldRefAccess<DEN_DeathFloor, bool>("rubberbandActive");

    /// <summary>
    /// Last mass seen by Prefix; a different instance triggers a fresh Capture. Unity's equality
    /// makes it compare equal to null once that object is destroyed.
    /// </summary>
    internal static DEN_DeathFloor Current;
    internal static Defaults Def;

    private static bool touchedKill, touchedRubber, touchedSpeed, touchedMax, touchedStart, touchedEase, touchedMults, touchedMultiplier;

    /// <summary>
    /// Must run before anything is written to m, otherwise a modded value would be stored as the
    /// game default. The flags are cleared without restoring because they described the previous
    /// instance.
    /// </summary>
    private static void Capture(DEN_DeathFloor m)
    {
        Current = m;
        Def = new Defaults
        {
            speed = m.speed, maxSpeed = m.maxSpeed, speedIncreaseRate = m.speedIncreaseRate,
            rubberbandMult = m.rubberbandMult, startHeight = m.playerStartHeight, easeHeight = m.playerEaseHeight,
            volume = m.globalVolume, closeShake = m.closeScreenShake, roarShake = m.roarShake,
        };
        touchedKill = touchedRubber = touchedSpeed = touchedMax = touchedStart = touchedEase = touchedMults = touchedMultiplier = false;
    }

    /// <summary>
    /// Low priority makes Harmony run this prefix after prefixes of default priority on the same
    /// Update.
    /// </summary>
    [HarmonyPriority(Priority.Low)]
    private static void Prefix(DEN_DeathFloor __instance)
    {
        if (__instance != Current) Capture(__instance);

        // Turning the mod off restores each touched field once and skips every override, so
        // vanilla values are back from this frame on.
        if (!Plugin.Enabled.Value) { RestoreAll(__instance); return; }

        // CanKill and Rubberband store what is allowed, so the override is their negation; while
        // off, the field is forced false each frame, and switching back on sets it true once.
        Toggle(ref touchedKill, !Plugin.CanKill.Value,
            () => canKill(__instance) = false, () => canKill(__instance) = true);
        Toggle(ref touchedRubber, !Plugin.Rubberband.Value,
            () => rubberbandActive(__instance) = false, () => rubberbandActive(__instance) = true);

        Toggle(ref touchedSpeed, Plugin.BaseSpeed.On.Value,
            () => __instance.speed = Plugin.BaseSpeed.Value.Value, () => { });
        Toggle(ref touchedMax, Plugin.MaxSpeed.On.Value,
            () => __instance.maxSpeed = Plugin.MaxSpeed.Value.Value, () => __instance.maxSpeed = Def.maxSpeed);
        Toggle(ref touchedStart, Plugin.StartDistance.On.Value,
            () => __instance.playerStartHeight = Plugin.StartDistance.Value.Value, () => __instance.playerStartHeight = Def.startHeight);
        Toggle(ref touchedEase, Plugin.AccelStartDistance.On.Value,
            () => __instance.playerEaseHeight = Plugin.AccelStartDistance.Value.Value, () => __instance.playerEaseHeight = Def.easeHeight);

        // The group applies when any one of the four multipliers differs from 1, and then all five
        // fields are written together.
        bool mults = Plugin.AccelMult.Value != 1 || Plugin.RubberbandMult.Value != 1 || Plugin.VolumeMult.Value != 1 || Plugin.ShakeMult.Value != 1;
        Toggle(ref touchedMults, mults, () =>
        {
            // Each product starts from the captured default, so repeating it every frame does not
            // compound: a captured rate of 0.5 with AccelMult 2 gives 1 on every frame, not 2,
            // then 4.
            __instance.speedIncreaseRate = Def.speedIncreaseRate * Plugin.AccelMult.Value;
            __instance.rubberbandMult = Def.rubberbandMult * Plugin.RubberbandMult.Value;
            __instance.globalVolume = Def.volume * Plugin.VolumeMult.Value;
            __instance.closeScreenShake = Def.closeShake * Plugin.ShakeMult.Value;
            __instance.roarShake = Def.roarShake * Plugin.ShakeMult.Value;
        }, () =>
        {
            __instance.speedIncreaseRate = Def.speedIncreaseRate;
            __instance.rubberbandMult = Def.rubberbandMult;
            __instance.globalVolume = Def.volume;
            __instance.closeScreenShake = Def.closeShake;
            __instance.roarShake = Def.roarShake;
        });

        // At exactly 1 the call is skipped, so the game's own multiplier stays as it is; once
        // after the mod has set another value, it is set back to 1. A negative value from the
        // config file is clamped to 0.
        float multiplier = Plugin.Frozen.Value ? 0f : Plugin.SpeedMult.Value;
        Toggle(ref touchedMultiplier, multiplier != 1f,
            () => __instance.SetUpdateSpeedMultiplier(Mathf.Max(0f, multiplier)), () => __instance.SetUpdateSpeedMultiplier(1f));
    }

    private static void Postfix(DEN_DeathFloor __instance)
    {
        if (!Plugin.Enabled.Value) return;
        var player = ENT_Player.playerObject;
        if (player == null || player.IsDead()) return;

        Vector3 position = __instance.transform.position;
        float playerY = player.transform.position.y;
        // MinGap is tested first and wins when both apply. With the player at y 100, MinGap 20
        // moves a mass at 90 down to 80, and MaxGap 50 lifts a mass at 30 to 50. A bound of 0 is
        // off.
        if (Plugin.MinGap.Value > 0 && position.y > playerY - Plugin.MinGap.Value)
            position.y = playerY - Plugin.MinGap.Value;
        else if (Plugin.MaxGap.Value > 0 && position.y < playerY - Plugin.MaxGap.Value)
            position.y = playerY - Plugin.MaxGap.Value;
        else
            return;
        __instance.transform.position = position;
    }

    /// <summary>
    /// Apply runs on every call while want is true; restore runs only on the first false call after
    /// an apply. Want true, true, false, false calls apply twice and restore once.
    /// </summary>
    private static void Toggle(ref bool touched, bool want, Action apply, Action restore)
    {
        if (want) { apply(); touched = true; }
        else if (touched) { restore(); touched = false; }
    }

    /// <summary>
    /// Every call passes want false, so the null apply is never invoked and only touched groups are
    /// restored.
    /// </summary>
    private static void RestoreAll(DEN_DeathFloor m)
    {
        Toggle(ref touchedKill, false, null, () => canKill(m) = true);
        Toggle(ref touchedRubber, false, null, () => rubberbandActive(m) = true);
        Toggle(ref touchedSpeed, false, null, () => { });
        Toggle(ref touchedMax, false, null, () => m.maxSpeed = Def.maxSpeed);
        Toggle(ref touchedStart, false, null, () => m.playerStartHeight = Def.startHeight);
        Toggle(ref touchedEase, false, null, () => m.playerEaseHeight = Def.easeHeight);
        Toggle(ref touchedMultiplier, false, null, () => m.SetUpdateSpeedMultiplier(1f));
        Toggle(ref touchedMults, false, null, () =>
        {
            m.speedIncreaseRate = Def.speedIncreaseRate;
            m.rubberbandMult = Def.rubberbandMult;
            m.globalVolume = Def.volume;
            m.closeScreenShake = Def.closeShake;
            m.roarShake = Def.roarShake;
        });
    }

    /// <summary>
    /// Moves Current straight below the player by meters; does nothing before any mass has been
    /// seen or without a player.
    /// </summary>
    internal static void PlaceBelow(float meters)
    {
        var player = ENT_Player.playerObject;
        if (Current == null || player == null) return;
        Current.transform.position = player.transform.position - Vector3.up * meters;
    }

    /// <summary>
    /// Snapshot filled by Capture; speed is only read by the window's live display.
    /// </summary>
    internal class Defaults
    {
        public float speed, maxSpeed, speedIncreaseRate, rubberbandMult, startHeight, easeHeight, volume, closeShake, roarShake;
    }
}
