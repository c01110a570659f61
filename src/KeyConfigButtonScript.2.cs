using UnityEngine;

public class KeyConfigButtonScript : MonoBehaviour {
    public GameObject keyConfigPanel;

    /// <summary>
    /// Click handler; it only activates the panel and never hides it.
    /// </summary>
    public void OnClick() {
        keyConfigPanel.SetActive(true);
    }
}
