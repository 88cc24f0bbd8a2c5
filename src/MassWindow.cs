/*
 * An IMGUI window, created once and kept across scenes, that edits the config entries in place;
 * MassPatch reads those entries every frame, so changes reach the mass at once and reach disk only
 * when the window closes. Opening it pauses a live run, and while open it frees the cursor each
 * frame. A second part clones the main menu's Play button into a MASS button that opens the same
 * window, finding and relabelling button text through reflection.
 */
using System.Reflection;
using BepInEx.Configuration;
using UnityEngine;
using UnityEngine.UI;

namespace qMassControlls;

/// <summary>Settings on a pause-style window. The game pauses while it is open.</summary>
internal class MassWindow : MonoBehaviour
{
    private static MassWindow instance;
    private bool open;
    private Rect rect = new Rect(60, 60, 460, 640);
    private Vector2 scroll;

    public static void Create()
    {
        var go = new GameObject("qMassControllsWindow");
        // Surviving scene loads keeps one window and its key handling for menu and runs alike.
        DontDestroyOnLoad(go);
        go.hideFlags = HideFlags.HideAndDontSave;
        instance = go.AddComponent<MassWindow>();
    }

    /// <summary>
    /// Null-safe, so the key or button does nothing before Create has run.
    /// </summary>
    public static void Toggle() => instance?.SetOpen(!instance.open);

    private void SetOpen(bool value)
    {
        open = value;
        if (open)
        {
            var gm = CL_GameManager.gMan;
            // Pauses only during a live run that is not already paused; on the main menu there is
            // no player, so nothing is paused.
            if (gm != null && ENT_Player.playerObject != null && !gm.isPaused && !ENT_Player.playerObject.IsDead())
                gm.Pause();
        }
        else
        {
            // Config changes are not saved as they are made, so closing is the point where they
            // are written.
            Plugin.Cfg.Save();
        }
    }

    private void Update()
    {
        if (Input.GetKeyDown(Plugin.MenuKey.Value)) Toggle();
        // Escape only closes; it never opens the window.
        if (open && Input.GetKeyDown(KeyCode.Escape)) SetOpen(false);
    }

    private void LateUpdate()
    {
        // LateUpdate runs after every Update of the frame, so a cursor lock set by other scripts
        // is undone before drawing.
        if (!open) return;
        // Keep the cursor free for as long as the window is open.
        Cursor.lockState = CursorLockMode.None;
        Cursor.visible = true;
    }

    private void OnGUI()
    {
        if (!open) return;
        // A lower depth draws on top, placing the window above the game's own IMGUI.
        GUI.depth = -1000;
        // Assigning the result back keeps the position the user dragged it to.
        rect = GUILayout.Window(1835103091, rect, Draw, "qMassControlls — the mass");
    }

    private void Draw(int id)
    {
        scroll = GUILayout.BeginScrollView(scroll);
        Bool(Plugin.Enabled, "Mod enabled (off = vanilla mass)");
        GUILayout.Space(6);
        Bool(Plugin.Frozen, "Freeze the mass");
        Bool(Plugin.CanKill, "The mass can kill");

        Header("Speed");
        Float(Plugin.SpeedMult, "Speed multiplier", 0f, 20f);
        Override(Plugin.BaseSpeed, "Base speed (m/s)", 0f, 50f);
        Override(Plugin.MaxSpeed, "Max natural speed (m/s)", 0f, 100f);
        Float(Plugin.AccelMult, "Speed growth multiplier", 0f, 50f);

        Header("Catch-up");
        Bool(Plugin.Rubberband, "Rubber-band (faster when you're far above)");
        Float(Plugin.RubberbandMult, "Rubber-band strength", 0f, 10f);
        Float(Plugin.MinGap, "Keep at least N m below you (0 = off)", 0f, 200f);
        Float(Plugin.MaxGap, "Never further than N m below you (0 = off)", 0f, 500f);

        Header("Start");
        Override(Plugin.StartDistance, "Climb before it starts rising (m)", 0f, 500f);
        Override(Plugin.AccelStartDistance, "Climb before it speeds up (m)", 0f, 2000f);

        Header("Feel");
        Float(Plugin.VolumeMult, "Sound volume", 0f, 3f);
        Float(Plugin.ShakeMult, "Screen shake", 0f, 5f);

        Header("Live");
        var m = MassPatch.Current;
        var player = ENT_Player.playerObject;
        if (m != null && player != null)
        {
            GUILayout.Label($"Natural speed: {m.speed:0.00} m/s   (game default {MassPatch.Def.speed:0.00})");
            // Positive while the mass is below the player.
            GUILayout.Label($"Distance below you: {player.transform.position.y - m.transform.position.y:0.0} m");
            GUILayout.BeginHorizontal();
            if (GUILayout.Button("Put 10 m below")) MassPatch.PlaceBelow(10);
            if (GUILayout.Button("Put 50 m below")) MassPatch.PlaceBelow(50);
            if (GUILayout.Button("Put 200 m below")) MassPatch.PlaceBelow(200);
            GUILayout.EndHorizontal();
        }
        else
        {
            GUILayout.Label("No mass right now. Settings apply when a run starts.");
        }

        GUILayout.EndScrollView();
        GUILayout.Space(4);
        GUILayout.BeginHorizontal();
        if (GUILayout.Button("Reset all to game defaults")) ResetAll();
        if (GUILayout.Button("Close")) SetOpen(false);
        GUILayout.EndHorizontal();

        GUI.DragWindow();
    }

    private static void Header(string text)
    {
        GUILayout.Space(8);
        GUILayout.Label("<b>" + text + "</b>");
    }

    /// <summary>
    /// The toggle's return value is written straight into the config entry on every GUI event.
    /// </summary>
    private static void Bool(ConfigEntry<bool> e, string label) => e.Value = GUILayout.Toggle(e.Value, " " + label);

    private static void Float(ConfigEntry<float> e, string label, float min, float max)
    {
        GUILayout.BeginHorizontal();
        GUILayout.Label(label, GUILayout.Width(250));
        GUILayout.Label(e.Value.ToString("0.###"), GUILayout.Width(50));
        // Resets to the value the entry was bound with, not the game's current value.
        if (GUILayout.Button("↺", GUILayout.Width(26))) e.Value = (float)e.DefaultValue;
        GUILayout.EndHorizontal();
        float next = GUILayout.HorizontalSlider(e.Value, min, max);
        // The entry is written only when the slider moved, rounded to hundredths: dragging to
        // 1.237 stores 1.24.
        if (next != e.Value) e.Value = Mathf.Round(next * 100f) / 100f;
    }

    private static void Override(Knob k, string label, float min, float max)
    {
        // Read before the toggle, so a click shows the slider from the next GUI event on.
        bool on = k.On.Value;
        Bool(k.On, "Custom " + label.ToLowerInvariant());
        if (on) Float(k.Value, label, min, max);
    }

    private static void ResetAll()
    {
        foreach (var key in Plugin.Cfg.Keys)
        {
            // Only the Mass section is reset, so Enabled and MenuKey stay; the Knob switches are
            // in Mass too and go back off. Nothing is saved until the window closes.
            if (key.Section != "Mass") continue;
            var entry = Plugin.Cfg[key];
            entry.BoxedValue = entry.DefaultValue;
        }
    }

    // ----- the MASS button on the main menu -----

    /// <summary>
    /// Clone the Play button so the new one is a button, has its sizing, and lands inside
    /// the menu's layout.
    /// </summary>
    internal static void AddMenuButton()
    {
        Button play = null;
        foreach (var button in UnityEngine.Object.FindObjectsByType<Button>(FindObjectsInactive.Exclude, FindObjectsSortMode.None))
        {
            // Matches the first active button whose text, trimmed and lowercased, is play.
            if (GetText(button.gameObject)?.Trim().ToLowerInvariant() != "play") continue;
            play = button;
            break;
        }
        if (play == null)
        {
            Plugin.Log.LogWarning("Play button not found; use " + Plugin.MenuKey.Value + " to open the mass settings.");
            return;
        }

        var go = UnityEngine.Object.Instantiate(play.gameObject, play.transform.parent);
        go.name = "qMassControllsButton";
        // Placed right after Play in the sibling order, which is what a layout group uses for
        // placement.
        go.transform.SetSiblingIndex(play.transform.GetSiblingIndex() + 1);

        // The clone carries the Play button's behaviour and its translation links.
        foreach (var behaviour in go.GetComponentsInChildren<MonoBehaviour>(true))
        {
            string type = behaviour.GetType().Name;
            // DestroyImmediate removes them within this call, so the later GetComponent and
            // SetText no longer see them.
            if (behaviour is UI_MenuButton || type.Contains("Locali") || type.Contains("Translat"))
                UnityEngine.Object.DestroyImmediate(behaviour);
        }

        var clone = go.GetComponent<Button>();
        // A fresh event drops the listeners copied from Play, leaving only the window toggle.
        clone.onClick = new Button.ButtonClickedEvent();
        clone.onClick.AddListener(Toggle);

        SetText(go, "MASS");

        // Inside a layout group the group places it; outside one it would sit exactly on
        // Play, so stack it below by its own height.
        if (play.transform.parent.GetComponent<LayoutGroup>() == null && go.transform is RectTransform rt)
            rt.anchoredPosition += new Vector2(0f, -rt.rect.height * 1.1f);
    }

    private static string GetText(GameObject go)
    {
        foreach (var component in go.GetComponentsInChildren<Component>(true))
        {
            var text = TextProp(component);
            // Returns the text of the first Graphic, searching children too, that has a writable
            // string text property.
            if (text != null) return text.GetValue(component) as string;
        }
        return null;
    }

    private static void SetText(GameObject go, string text)
    {
        // Every matching text component is relabelled, not only the first.
        foreach (var component in go.GetComponentsInChildren<Component>(true))
            TextProp(component)?.SetValue(component, text);
    }

    /// <summary>Reflection instead of referencing the TMP assembly.</summary>
    private static PropertyInfo TextProp(Component c)
    {
        // Limiting to Graphic covers UI Text and TextMeshPro components, which both derive from
        // it.
        if (c == null || c is not Graphic) return null;
        var prop = c.GetType().GetProperty("text", typeof(string));
        return prop is { CanWrite: true } ? prop : null;
    }
}
