/*
 * BepInEx entry point that binds every setting, patches the game with Harmony and creates the
 * settings window. The static entries are shared state that MassPatch reads every frame and
 * MassWindow writes, so they must be bound before PatchAll lets the patches run. Knob pairs an
 * override switch with a value, stored as two keys in the same section.
 */
using BepInEx;
using BepInEx.Configuration;
using BepInEx.Logging;
using HarmonyLib;
using UnityEngine;

namespace qMassControlls;

[BepInPlugin(GUID, Name, Version)]
public class Plugin : BaseUnityPlugin
{
    public const string GUID = "q.whiteknuckle.masscontrolls";
    public const string Name = "qMassControlls";
    public const string Version = "1.0.0";

    internal static ManualLogSource Log;
    internal static ConfigFile Cfg;

    internal static ConfigEntry<bool> Enabled;
    internal static ConfigEntry<KeyCode> MenuKey;
    internal static ConfigEntry<bool> Frozen, CanKill, Rubberband;
    internal static ConfigEntry<float> SpeedMult, AccelMult, RubberbandMult, VolumeMult, ShakeMult, MinGap, MaxGap;
    internal static Knob BaseSpeed, MaxSpeed, StartDistance, AccelStartDistance;

    private void Awake()
    {
        Log = Logger;
        Cfg = Config;
        // With automatic saving off, dragging a slider does not rewrite the file on every change;
        // the window saves when it closes.
        Config.SaveOnConfigSet = false;

        Enabled = Config.Bind("General", "Enabled", true,
            "When off, the mod leaves the mass completely alone.");
        MenuKey = Config.Bind("General", "MenuKey", KeyCode.F8,
            "Opens the mass settings window anywhere (main menu, pause menu, in a run).");

        // Everything bound under Mass is what the window's reset restores, so a new gameplay
        // setting belongs here and General holds what reset must keep.
        Frozen = Config.Bind("Mass", "Frozen", false, "The mass stops rising (it can still kill you if you go below it).");
        CanKill = Config.Bind("Mass", "CanKill", true, "When off, touching the mass does not kill you.");
        SpeedMult = Config.Bind("Mass", "SpeedMult", 1f, "Multiplies the mass's current rising speed.");
        AccelMult = Config.Bind("Mass", "AccelMult", 1f, "Multiplies how fast the mass's speed grows over the run.");
        Rubberband = Config.Bind("Mass", "Rubberband", true, "The mass speeds up when you are far above it.");
        RubberbandMult = Config.Bind("Mass", "RubberbandMult", 1f, "Strength of the rubber-band catch-up.");
        MinGap = Config.Bind("Mass", "MinGap", 0f,
            "Keep the mass at least this many meters below you (0 = off).");
        MaxGap = Config.Bind("Mass", "MaxGap", 0f,
            "The mass is never further than this many meters below you (0 = off). Makes it hunt you.");
        VolumeMult = Config.Bind("Mass", "VolumeMult", 1f, "Volume of the mass's sounds.");
        ShakeMult = Config.Bind("Mass", "ShakeMult", 1f, "Screen shake from the mass (roar and when it's close).");

        BaseSpeed = new Knob(Config, "Mass", "BaseSpeed", 1f, "The mass's natural speed (m/s). It grows over time up to MaxSpeed.");
        MaxSpeed = new Knob(Config, "Mass", "MaxSpeed", 2f, "The highest natural speed the mass grows to.");
        StartDistance = new Knob(Config, "Mass", "StartDistance", 16f, "How far you must climb before the mass starts rising.");
        AccelStartDistance = new Knob(Config, "Mass", "AccelStartDistance", 150f, "How far you must climb before the mass starts speeding up.");

        // One explicit save writes any newly bound keys with their defaults, since automatic
        // saving is off.
        Config.Save();

        // Comes after every Bind because the patches read these entries as soon as the game calls
        // the patched methods.
        new Harmony(GUID).PatchAll();
        MassWindow.Create();
        Log.LogInfo(Name + " " + Version + " loaded.");
    }
}

/// <summary>A real value plus an "override it" switch; off means the game's value.</summary>
internal class Knob
{
    public readonly ConfigEntry<bool> On;
    public readonly ConfigEntry<float> Value;
    public readonly string Label;

    public Knob(ConfigFile cfg, string section, string key, float def, string desc)
    {
        Label = key;
        // Each Knob makes two keys, OverrideBaseSpeed and BaseSpeed for example, and the value is
        // only applied while the switch is on.
        On = cfg.Bind(section, "Override" + key, false, "Use your own " + key + " instead of the game's.");
        Value = cfg.Bind(section, key, def, desc + " Only used when Override" + key + " is on.");
    }
}
