/*
 * Toggles the config panel on each button click and hides the key config panel whenever the config
 * panel closes. At startup it also finds the scene object named Tooltip and hides it.
 */
using UnityEngine;

public class ConfigButtonScript : MonoBehaviour {

	public GameObject configPanel;

	public GameObject keyConfigPanel;

	public CanvasGroup buttonsPanel;

	private GameObject tooltip;

	void Start () {
		// Flips the panel's scene state once at startup, so a panel left active in the scene
		// begins hidden.
		this.OnButtonClick();
		this.tooltip = GameObject.Find("Tooltip");
		this.tooltip.SetActive(false);
	}

    public void OnButtonClick()
    {
        var nextState = ! this.configPanel.activeSelf;
        this.configPanel.SetActive(nextState);
        if(!nextState)
        {
            this.keyConfigPanel.SetActive(nextState);
        }
    }

	public GameObject GetTooltip()
	{
		return this.tooltip;
	}

	public bool IsActive()
	{
		return this.configPanel.activeSelf;
	}
}
