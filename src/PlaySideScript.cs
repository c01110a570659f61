/*
 * Connects a toggle group to the config's play side by matching each toggle's child Text named
 * Label against the enum name without underscores, so _1P pairs with a toggle labelled 1P.
 */
using System;
using System.Linq;
using UniRx;
using UnityEngine;
using UnityEngine.UI;

public class PlaySideScript : MonoBehaviour
{
    public ToggleGroup toggleGroup;
    private ConfigScript configScript;

    private void Start()
    {
        configScript = FindObjectOfType<ConfigScript>();
        var playSideLabel = configScript.playSide.ToString().Replace("_", "");
        var firstToggle = toggleGroup.GetToggles().First(toggle =>
        {
            return toggle.GetComponentsInChildren<Text>().First(t => t.name == "Label").text.Equals(playSideLabel);
        });
        if (firstToggle) firstToggle.isOn = true;
    }

    public void onClick()
    {
        var labelText = toggleGroup.ActiveToggles().First().GetComponentsInChildren<Text>()
            .First(t => t.name == "Label").text;
        // Reverses the label mapping: DP is parsed as it is, and other labels get a leading
        // underscore, so 2P becomes _2P.
        configScript.playSide.Value =
            (PlaySide) Enum.Parse(typeof(PlaySide), (labelText == "DP" ? "" : "_") + labelText);
    }
}
