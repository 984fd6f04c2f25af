// Stand-in for the host game's HUDManager (Assembly-CSharp): the local player's HUD. It records the
// tips shown, the control tips in place and the health shown, for a run or a test to read.
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class HUDManager : MonoBehaviour
{
    public class Tip
    {
        public string header, body;
    }

    public static HUDManager Instance { get; private set; }

    public RawImage playerScreenTexture;
    public readonly List<Tip> tipsShown = new();
    public string[] controlTipLines = new string[0];
    public int healthShown = 100;
    private readonly HashSet<string> savedTips = new();

    private void Awake() => Instance = this;

    private void OnDestroy()
    {
        if (Instance == this) Instance = null;
    }

    public void DisplayTip(string headerText, string bodyText, bool isWarning = false, bool useSave = false, string prefsKey = "LC_Tip1")
    {
        // A saved tip is shown once per prefsKey.
        if (useSave && !savedTips.Add(prefsKey)) return;
        tipsShown.Add(new Tip { header = headerText, body = bodyText });
        Debug.Log($"[HUD tip] {headerText}: {bodyText}");
    }

    public void UpdateHealthUI(int health, bool hurtPlayer = true)
    {
        healthShown = health;
    }

    public void ChangeControlTipMultiple(string[] allLines, bool holdingItem = false, Item itemProperties = null)
    {
        controlTipLines = allLines == null ? new string[0] : (string[])allLines.Clone();
    }
}
