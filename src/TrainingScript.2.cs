using UnityEngine;
using UnityEngine.UI;

public class TrainingScript : MonoBehaviour {
    public GameObject trainingCanvas;

    public void OnChange() {
        // Shows trainingCanvas exactly while this toggle is on.
        var isOn = gameObject.GetComponent<Toggle>().isOn;
        trainingCanvas.SetActive(isOn);
    }
}
