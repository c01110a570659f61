/*
 * Keeps a toggle and the lane size inputs in step with the config's auto-calc flag. The toggle
 * writes the flag. Each flag value sets the toggle and enables either the white-key count field or
 * the explicit height and width fields.
 */
using UniRx;
using UnityEngine;
using UnityEngine.UI;

public class LaneSizeAutoCalcScript : MonoBehaviour
{
    public InputField whiteNumInput;
    public InputField heightInput;
    public InputField widthInput;
    protected ConfigScript configScript;
    Toggle toggle;

    private void Start()
    {
        configScript = FindObjectOfType<ConfigScript>();
        toggle = gameObject.GetComponent<Toggle>();
        configScript.isLaneSizeAutoCalc.Subscribe(SetInputInteractable);
    }

    public void OnChange()
    {
        configScript.isLaneSizeAutoCalc.Value = toggle.isOn;
    }

    // 白鍵の幅の指定方法を切り替える
    private void SetInputInteractable(bool isAutoCalc)
    {
        toggle.isOn = isAutoCalc;
        whiteNumInput.interactable = isAutoCalc;
        heightInput.interactable = !isAutoCalc;
        widthInput.interactable = !isAutoCalc;
    }
}
