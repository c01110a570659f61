/*
 * Switches the window view between transparent and opaque from the config's transparent-mode flag.
 * Awake subscribes, so each flag value updates the toggle, the panel alphas, the lane background
 * colour and the note lane container. Start then writes the toggle's state back to the flag. In
 * transparent mode the footer and button panels get ShowOnlyWindowFocusScript components, and
 * these are destroyed when the mode is turned off.
 */
using System.Linq;
using Kirurobo;
using UnityEngine;
using UnityEngine.UI;
using UniRx;

public class TransparentScript : MonoBehaviour
{
    public UniWindowController controller;
    public CanvasGroup noteOutlinePanel;
    public CanvasGroup laneSeparatorPanel;
    public CanvasGroup footerPanel;
    public CanvasGroup buttonGroupPanel;
    public GameObject eventObject;
    public GameObject noteLaneContainerParent;
    protected ConfigScript configScript;
    InputNoteLaneContainerScript noteLaneContainerScript;
    Toggle toggle;

    private void Awake()
    {
        controller = FindObjectOfType<UniWindowController>();
        noteLaneContainerScript = FindObjectOfType<InputNoteLaneContainerScript>();
        configScript = FindObjectOfType<ConfigScript>();
        toggle = gameObject.GetComponent<Toggle>();
        configScript.isTransparentMode.Subscribe(SetTransparentMode);
    }

    private void Start()
    {
        OnChange();
    }

    private void SetTransparentMode(bool transparent)
    {
        toggle.isOn = transparent;
        if (transparent)
        {
            laneSeparatorPanel.alpha = 0;
            noteOutlinePanel.alpha = 1;
            noteLaneContainerParent.GetComponent<SpriteRenderer>().color = new Color(0, 0, 0, 0);
            // Two components are added, one per panel, and each gets its own CanvasGroup through
            // timeBarCanvas.
            eventObject.AddComponent<ShowOnlyWindowFocusScript>().timeBarCanvas = footerPanel;
            eventObject.AddComponent<ShowOnlyWindowFocusScript>().timeBarCanvas = buttonGroupPanel;
        }
        else
        {
            laneSeparatorPanel.alpha = 1;
            noteOutlinePanel.alpha = 0;
            noteLaneContainerParent.GetComponent<SpriteRenderer>().color = new Color(0, 0, 0, 1);
            // Removes every such component on the event object, including both added in
            // transparent mode.
            eventObject.GetComponents<ShowOnlyWindowFocusScript>().ToList().ForEach(s => Destroy(s));
        }
        noteLaneContainerScript.SetTransparent(transparent);
    }

    public void OnChange()
    {
        configScript.isTransparentMode.Value = toggle.isOn;
    }
}
