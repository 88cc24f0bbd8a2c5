/*
 * Tests the plug-in against the stub engine, one engine frame at a time. The static constructor
 * loads the plug-in once in a fresh temporary working directory and keeps its log and the config
 * file it wrote. The instance constructor, which xUnit runs before each test, closes the window,
 * returns every bound setting to its default and empties the scene. Tests then change settings or
 * press keys and clicks, step frames, and read the mass's private fields through Harmony's
 * Traverse. Settings, Input, GUILayout and the scene are static and shared, so every test depends
 * on that reset.
 */
using System;
using System.IO;
using System.Linq;
using HarmonyLib;
using qMassControlls;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>The plug-in as the loader starts it, one engine frame at a time.</summary>
public class PluginTests
{
    private const string CfgPath = "BepInEx/config/q.whiteknuckle.masscontrolls.cfg";
    private static readonly string loadLog, fileAtLoad;

    static PluginTests()
    {
        // A new empty folder, so no earlier config file is read and the file holds only what the
        // load wrote.
        Directory.SetCurrentDirectory(Directory.CreateTempSubdirectory().FullName);
        var loader = new GameObject("BepInEx_Manager");
        UnityEngine.Object.DontDestroyOnLoad(loader);
        loadLog = Logged(() => loader.AddComponent<Plugin>());
        fileAtLoad = File.ReadAllText(CfgPath);
    }

    /// <summary>Each test starts with the window closed, every setting at its default and an empty scene.</summary>
    public PluginTests()
    {
        Engine.Frame();
        // Any line drawn in that frame means the window is still open from an earlier test; Escape
        // closes it.
        if (GUILayout.Lines.Count > 0) Frame(KeyCode.Escape);
        // Each assignment goes through the entry's Value setter, so Enabled and MenuKey also
        // return to their defaults.
        foreach (var key in Plugin.Cfg.Keys) Plugin.Cfg[key].BoxedValue = Plugin.Cfg[key].DefaultValue;
        Engine.LoadScene();
    }

    private static string Logged(Action action)
    {
        var stdout = Console.Out;
        var log = new StringWriter();
        Console.SetOut(log);
        try { action(); }
        finally { Console.SetOut(stdout); }
        return log.ToString();
    }

    private static void Frame(KeyCode key)
    {
        Input.Press(key);
        Engine.Frame();
    }

    private static DEN_DeathFloor Run(float massY = -20)
    {
        // The player stays at y 0, so the default massY of −20 leaves a 20 m gap; the new objects'
        // Start and Update run only at the next Engine.Frame.
        Engine.LoadScene();
        new GameObject("GameManager", typeof(CL_GameManager));
        new GameObject("Player", typeof(ENT_Player));
        var mass = new GameObject("Mass").AddComponent<DEN_DeathFloor>();
        mass.transform.position = new Vector3(0, massY, 0);
        return mass;
    }

    private static T Field<T>(DEN_DeathFloor mass, string name) => Traverse.Create(mass).Field<T>(name).Value;

    [Fact]
    public void Load_WritesEveryDefault_PatchesTheGame_AndLogs()
    {
        Assert.Contains("qMassControlls 1.0.0 loaded.", loadLog);
        foreach (var line in new[] { "[General]", "Enabled = True", "MenuKey = F8", "[Mass]", "Frozen = False", "CanKill = True",
                     "SpeedMult = 1", "AccelMult = 1", "Rubberband = True", "RubberbandMult = 1", "MinGap = 0", "MaxGap = 0",
                     "VolumeMult = 1", "ShakeMult = 1", "OverrideBaseSpeed = False", "BaseSpeed = 1", "OverrideMaxSpeed = False",
                     "MaxSpeed = 2", "OverrideStartDistance = False", "StartDistance = 16", "OverrideAccelStartDistance = False",
                     "AccelStartDistance = 150" })
            Assert.Contains(line, fileAtLoad.Split(Environment.NewLine));
        Assert.Single(Harmony.GetPatchInfo(AccessTools.Method(typeof(DEN_DeathFloor), "Update")).Prefixes);
        Assert.Single(Harmony.GetPatchInfo(AccessTools.Method(typeof(MenuManager), "Start")).Postfixes);
        Frame(KeyCode.F8);
        // Window draws its title as "== text ==", so this must be the first line of the settings
        // window.
        Assert.Equal("== qMassControlls — the mass ==", GUILayout.Lines[0]);
    }

    [Fact]
    public void Switches_ActEachFrame_RestoreOnce_AndANewMassKeepsItsOwnDefaults()
    {
        var mass = Run();
        Plugin.CanKill.Value = Plugin.Rubberband.Value = false;
        Engine.Frame();
        // The game turning canKill back on is undone in the next frame while the switch is off.
        Traverse.Create(mass).Field("canKill").SetValue(true);
        Engine.Frame();
        Assert.False(Field<bool>(mass, "canKill"));
        Assert.False(Field<bool>(mass, "rubberbandActive"));

        Plugin.CanKill.Value = Plugin.Rubberband.Value = true;
        Engine.Frame();
        Assert.True(Field<bool>(mass, "canKill"));
        Assert.True(Field<bool>(mass, "rubberbandActive"));
        // After the switch goes back on, the plug-in restores the field once and then leaves it to
        // the game.
        Traverse.Create(mass).Field("canKill").SetValue(false);
        Engine.Frame();
        Assert.False(Field<bool>(mass, "canKill"));

        Plugin.CanKill.Value = false;
        Plugin.MaxSpeed.On.Value = Plugin.StartDistance.On.Value = true;
        Plugin.MaxSpeed.Value.Value = Plugin.StartDistance.Value.Value = 40;
        Plugin.VolumeMult.Value = 2;
        Plugin.Frozen.Value = true;
        Engine.Frame();
        Plugin.Enabled.Value = false;
        Engine.Frame();
        // With Enabled off, every captured default comes back at once: canKill true, maxSpeed 2,
        // start height 16, volume 1 and speed multiplier 1.
        Assert.True(Field<bool>(mass, "canKill"));
        Assert.Equal((2f, 16f, 1f, 1f), (mass.maxSpeed, mass.playerStartHeight, mass.globalVolume, Field<float>(mass, "updateSpeedMultiplier")));

        Plugin.Enabled.Value = true;
        mass = Run();
        // Set before the first frame, so 5 is the default captured for this mass, and turning the
        // override off gives 5, not the field's initial 2.
        mass.maxSpeed = 5;
        Engine.Frame();
        Plugin.MaxSpeed.On.Value = false;
        Engine.Frame();
        Assert.Equal(5f, mass.maxSpeed);
    }

    [Fact]
    public void Tuning_ClampsTheSpeed_LeavesOneAlone_AndScalesTheCapturedDefaults()
    {
        var mass = Run();
        Plugin.Frozen.Value = true;
        Engine.Frame();
        Assert.Equal(0f, Field<float>(mass, "updateSpeedMultiplier"));
        Plugin.Frozen.Value = false;
        Plugin.SpeedMult.Value = 3;
        Engine.Frame();
        Assert.Equal(3f, Field<float>(mass, "updateSpeedMultiplier"));
        Plugin.SpeedMult.Value = -2;
        Engine.Frame();
        Assert.Equal(0f, Field<float>(mass, "updateSpeedMultiplier"));
        Plugin.SpeedMult.Value = 1;
        Engine.Frame();
        Assert.Equal(1f, Field<float>(mass, "updateSpeedMultiplier"));
        // With SpeedMult at 1 and Frozen off, a value the game sets itself is left alone.
        mass.SetUpdateSpeedMultiplier(0.7f);
        Engine.Frame();
        Assert.Equal(0.7f, Field<float>(mass, "updateSpeedMultiplier"));

        Plugin.MaxSpeed.On.Value = true;
        Plugin.MaxSpeed.Value.Value = 9;
        Engine.Frame();
        Assert.Equal(9f, mass.maxSpeed);
        Plugin.MaxSpeed.On.Value = false;
        Engine.Frame();
        Assert.Equal(2f, mass.maxSpeed);

        Plugin.AccelMult.Value = 2;
        Plugin.ShakeMult.Value = 3;
        for (int frame = 0; frame < 3; frame++)
        {
            Engine.Frame();
            Assert.Equal((1f, 3f, 3f), (mass.speedIncreaseRate, mass.closeScreenShake, mass.roarShake));
        }
    }

    [Fact]
    public void Gaps_HoldTheMassBelowALivePlayer_AndTheWindowPlacesIt()
    {
        var mass = Run(90);
        ENT_Player.playerObject.transform.position = new Vector3(0, 100, 0);
        Plugin.MinGap.Value = 20;
        // MinGap 20 with the player at 100 pushes the mass down from 90 to 80.
        Engine.Frame();
        Assert.Equal(80f, mass.transform.position.y);

        Plugin.MinGap.Value = 0;
        Plugin.MaxGap.Value = 50;
        mass.transform.position = new Vector3(0, 30, 0);
        // MaxGap 50: the 70 m gap is closed by raising the mass to 100 − 50 = 50.
        Engine.Frame();
        Assert.Equal(50f, mass.transform.position.y);

        ENT_Player.playerObject.dead = true;
        mass.transform.position = new Vector3(0, 30, 0);
        // The gaps are not held for a dead player, so the mass stays at 30.
        Engine.Frame();
        Assert.Equal(30f, mass.transform.position.y);

        Frame(KeyCode.F8);
        GUILayout.Click("Put 10 m below");
        // The window's button still places the mass with a dead player: 100 − 10 = 90.
        Engine.Frame();
        Assert.Equal(90f, mass.transform.position.y);
    }

    [Fact]
    public void Window_PausesALiveRun_FreesTheCursor_AndSavesOnClose()
    {
        Run();
        Cursor.lockState = CursorLockMode.Locked;
        Frame(KeyCode.F8);
        Assert.True(CL_GameManager.gMan.isPaused);
        Assert.Equal((CursorLockMode.None, true), (Cursor.lockState, Cursor.visible));
        // Player at 0 and mass at −20 give a 20 m gap, shown to one decimal.
        Assert.Contains("Distance below you: 20.0 m", GUILayout.Lines);

        GUILayout.Click("Freeze the mass");
        Engine.Frame();
        GUILayout.Drag("Speed multiplier", 3.456f);
        Engine.Frame();
        // A click text names a control's text, or a row's first label followed by a button's text;
        // the reset in this frame overrides the 4 set just before it.
        GUILayout.Click("Screen shake ↺");
        Plugin.ShakeMult.Value = 4;
        Engine.Frame();
        Assert.Equal((true, 3.46f, 1f), (Plugin.Frozen.Value, Plugin.SpeedMult.Value, Plugin.ShakeMult.Value));
        // Changes are not written to the file while the window is open; closing it saves them.
        Assert.DoesNotContain("SpeedMult = 3.46", File.ReadAllText(CfgPath));
        Frame(KeyCode.Escape);
        Assert.Empty(GUILayout.Lines);
        Assert.Contains("SpeedMult = 3.46", File.ReadAllText(CfgPath));

        Run();
        ENT_Player.playerObject.dead = true;
        Plugin.Enabled.Value = false;
        Plugin.MenuKey.Value = KeyCode.F9;
        Frame(KeyCode.F9);
        Assert.False(CL_GameManager.gMan.isPaused);
        GUILayout.Click("Reset all to game defaults");
        Engine.Frame();
        Assert.Equal((false, 1f), (Plugin.Frozen.Value, Plugin.SpeedMult.Value));
        // Reset restores the mass settings but keeps Enabled and the menu key.
        Assert.Equal((false, KeyCode.F9), (Plugin.Enabled.Value, Plugin.MenuKey.Value));

        Engine.LoadScene();
        Engine.Frame();
        Assert.Contains("No mass right now. Settings apply when a run starts.", GUILayout.Lines);
        Frame(KeyCode.F9);
        Assert.Empty(GUILayout.Lines);
    }

    [Fact]
    public void MenuButton_FollowsPlay_AndOpensTheWindow()
    {
        new GameObject("MenuManager", typeof(MenuManager));
        Engine.Frame();
        var buttons = UnityEngine.Object.FindObjectsByType<Button>(FindObjectsInactive.Exclude, FindObjectsSortMode.None);
        var labels = buttons[0].transform.parent.gameObject.GetComponentsInChildren<Text>(true).Select(t => t.text);
        Assert.Equal(new[] { "Play", "MASS", "Quit" }, labels);
        var mass = buttons.Single(b => b.gameObject.name == "qMassControllsButton");
        Assert.Null(mass.GetComponent<UI_MenuButton>());
        // Play was placed at y 0 by MenuManager; the new button is asserted 44 below it, to three
        // decimals.
        Assert.Equal(-44f, ((RectTransform)mass.transform).anchoredPosition.y, 3);

        mass.onClick.Invoke();
        Engine.Frame();
        Assert.NotEmpty(GUILayout.Lines);

        Engine.LoadScene();
        // With no Play button in an empty scene, adding the menu button only logs a hint.
        Assert.Contains("Play button not found; use F8 to open the mass settings.", Logged(MassWindow.AddMenuButton));
    }
}
