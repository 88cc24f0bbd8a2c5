// The start: does the host's part. It loads the plug-in as the loader does, then reads one line a frame
// from standard input (the scene, the player's moves, keys and clicks) and prints what the player sees.
using System;
using System.Globalization;
using System.Linq;
using System.Reflection;
using qMassControlls;
using UnityEngine;
using UnityEngine.UI;

// Drives the plug-in by hand from the console: it loads the plug-in the way the stub loader would,
// then takes one command per line of standard input, applies it to the stub scene, runs exactly
// one engine frame and prints the result. The printout lists the uGUI menu buttons in sibling
// order and the IMGUI lines drawn that frame. While a run is loaded, it also lists the player and
// mass heights and every field of the mass.
var loader = new GameObject("BepInEx_Manager");
// Marked as kept, so the menu and run commands can clear the scene without removing the plug-in.
UnityEngine.Object.DontDestroyOnLoad(loader);
loader.AddComponent<Plugin>();

string line;
while ((line = Console.ReadLine()) != null)
{
    Console.WriteLine("> " + line);
    var words = line.Trim().Split(' ', 2);
    string arg = words.Length > 1 ? words[1] : "";
    switch (words[0])
    {
        case "menu":
            Engine.LoadScene();
            // Its Start runs in the frame at the end of this command, so the new menu buttons
            // already show in this command's output.
            new GameObject("MenuManager", typeof(MenuManager));
            break;
        case "run":
            Engine.LoadScene();
            new GameObject("GameManager", typeof(CL_GameManager));
            new GameObject("Player", typeof(ENT_Player));
            new GameObject("Mass", typeof(DEN_DeathFloor)).transform.position = new Vector3(0, -20, 0);
            break;
        case "climb":
            ENT_Player.playerObject.transform.position = new Vector3(0, float.Parse(arg, CultureInfo.InvariantCulture), 0);
            break;
        case "die":
            ENT_Player.playerObject.dead = true;
            break;
        case "key":
            Input.Press(Enum.Parse<KeyCode>(arg));
            break;
        case "click":
            // A uGUI menu button with this label is clicked at once; otherwise the text waits for
            // the matching IMGUI control in the coming frame.
            var button = MenuButtons().FirstOrDefault(b => Label(b) == arg);
            if (button != null) button.onClick.Invoke();
            else GUILayout.Click(arg);
            break;
        case "drag":
            // The last space splits the label from the value, so labels may hold spaces: "Speed
            // multiplier 3" gives the label "Speed multiplier" and the value 3.
            int space = arg.LastIndexOf(' ');
            GUILayout.Drag(arg[..space], float.Parse(arg[(space + 1)..], CultureInfo.InvariantCulture));
            break;
        default:
            Console.WriteLine("lines: menu, run, climb H, die, key K, click TEXT, drag LABEL VALUE");
            break;
    }
    Engine.Frame();

    var buttons = MenuButtons();
    if (buttons.Length > 0)
        Console.WriteLine("menu: " + string.Join(" | ", buttons.Select(b => $"{Label(b)} (y {((RectTransform)b.transform).anchoredPosition.y})")));
    foreach (var text in GUILayout.Lines) Console.WriteLine("  " + text);
    var mass = UnityEngine.Object.FindObjectsByType<DEN_DeathFloor>(FindObjectsInactive.Exclude, FindObjectsSortMode.None).FirstOrDefault();
    // A mass exists only after a run command, which also made the game manager read below; the
    // fields are listed by reflection, private ones included.
    if (mass != null && ENT_Player.playerObject != null)
        Console.WriteLine($"player {ENT_Player.playerObject.transform.position.y} | mass {mass.transform.position.y} | "
            + string.Join(" ", typeof(DEN_DeathFloor).GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                .Select(f => f.Name + " " + Convert.ToString(f.GetValue(mass), CultureInfo.InvariantCulture)))
            + (ENT_Player.playerObject.IsDead() ? " | dead" : "") + (CL_GameManager.gMan.isPaused ? " | paused" : " | not paused"));
}

// Sorted by place under the parent; OrderBy keeps creation order for ties, such as root objects.
static Button[] MenuButtons() => UnityEngine.Object.FindObjectsByType<Button>(FindObjectsInactive.Exclude, FindObjectsSortMode.None)
    .OrderBy(b => b.transform.GetSiblingIndex()).ToArray();

// The first Text on the button or, depth first, anywhere under it.
static string Label(Button button) => button.gameObject.GetComponentsInChildren<Text>(true)[0].text;
