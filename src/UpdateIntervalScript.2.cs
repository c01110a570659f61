using UnityEngine;
using UnityEngine.UI;
using UniRx;

public class UpdateIntervalScript : MonoBehaviour {
    float RATIO = 5f;

    public Slider updateIntervalSlider;
    public Text updateIntervalText;

    protected ConfigScript configScript;

    void Start() {
        configScript = FindObjectOfType<ConfigScript>();
        configScript.updateIntervalMilliSeconds.Subscribe(SetInterval);
    }

    void SetInterval(int updateIntervalMillis) {
        updateIntervalText.text  = updateIntervalMillis + "ms";
        updateIntervalSlider.value = updateIntervalMillis;
        // FixedUpdate follows this interval: 16 ms gives a fixedDeltaTime of 0.016 s.
        Time.fixedDeltaTime = ((int) updateIntervalMillis) / 1000f;
    }

    public void OnChange() {
        // Slider values are truncated to whole milliseconds, so 16.7 becomes 16.
        configScript.updateIntervalMilliSeconds.Value = (int) updateIntervalSlider.value;
    }
}
