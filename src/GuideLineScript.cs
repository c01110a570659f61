/*
 * Binds the Toggle on this object to ConfigScript.isTransparentModeGuideLineShow. The setting
 * drives both the toggle state and the guide line's alpha, and toggle changes write back into the
 * setting.
 */
using UnityEngine;
using UnityEngine.UI;
using UniRx;

public class GuideLineScript : MonoBehaviour {

	public CanvasGroup guideLine;

    protected ConfigScript configScript;

    private Toggle toggle;

    // Use this for initialization
    void Start()
    {
        this.configScript = FindObjectOfType<ConfigScript>();

        // Fetched before subscribing, because the subscription calls SetGuideLine at once with the
        // current value.
        this.toggle = this.gameObject.GetComponent<Toggle>();

        this.configScript.isTransparentModeGuideLineShow
            .Subscribe(this.SetGuideLine);
    }

    private void SetGuideLine(bool isGuideLineShow)
    {
        this.toggle.isOn = isGuideLineShow;
		// Hides the line only through alpha, so its object stays active.
		this.guideLine.alpha = isGuideLineShow ? 1.0f : 0.0f;
    }

    public void OnChange()
    {
        this.configScript.isTransparentModeGuideLineShow.Value = this.toggle.isOn;
    }
}
