// A plain stand-in for the game's classes that the plug-in touches; none of the game is simulated.
using UnityEngine;
using UnityEngine.UI;

/// <summary>The mass that rises under the player.</summary>
public class DEN_DeathFloor : MonoBehaviour
{
    public float speed = 1, maxSpeed = 2, speedIncreaseRate = 0.5f, rubberbandMult = 1, playerStartHeight = 16,
        playerEaseHeight = 150, globalVolume = 1, closeScreenShake = 1, roarShake = 1;
#pragma warning disable CS0414 // read and written by the plug-in through Harmony
    private bool canKill = true, rubberbandActive = true;
#pragma warning restore CS0414
    private float updateSpeedMultiplier = 1;

    public void SetUpdateSpeedMultiplier(float multiplier) => updateSpeedMultiplier = multiplier;

    private void Update() { }
}

public class ENT_Player : MonoBehaviour
{
    public static ENT_Player playerObject;
    public bool dead;

    private void Awake() => playerObject = this;
    public bool IsDead() => dead;
}

public class CL_GameManager : MonoBehaviour
{
    public static CL_GameManager gMan;
    public bool isPaused;

    private void Awake() => gMan = this;
    public void Pause() => isPaused = true;
}

public class UI_MenuButton : MonoBehaviour { }

public class MenuManager : MonoBehaviour
{
    /// <summary>Builds the main menu: a panel without a layout group holding Play and Quit.</summary>
    private void Start()
    {
        var panel = new GameObject("Panel", typeof(RectTransform));
        foreach (var label in new[] { "Play", "Quit" })
        {
            var button = new GameObject(label, typeof(RectTransform), typeof(Button), typeof(UI_MenuButton));
            button.transform.SetParent(panel.transform);
            var rect = (RectTransform)button.transform;
            rect.rect = new Rect(0, 0, 300, 40);
            rect.anchoredPosition = new Vector2(0, -100 * button.transform.GetSiblingIndex());
            var text = new GameObject("Text", typeof(RectTransform), typeof(Text));
            text.transform.SetParent(button.transform);
            text.GetComponent<Text>().text = label;
        }
    }
}
