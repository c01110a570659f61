/*
 * Binds two text fields to the config's key and scratch charge times in milliseconds. Changes in
 * the config are written into the fields, and edits are parsed, floored at MIN_NUM and stored
 * back. The subscriptions are made in Awake, so a ConfigScript must already be in the scene then.
 */
using System;
using UniRx;
using UnityEngine;
using UnityEngine.UI;

public class MinChargeTimeScript : MonoBehaviour
{
    private readonly int MIN_NUM = 0;
    public InputField keyChargeTimeInput;
    public InputField scratchChargeTimeInput;
    protected ConfigScript configScript;
    InputNoteLaneContainerScript noteLaneContainerScript;

    void Awake()
    {
        noteLaneContainerScript = FindObjectOfType<InputNoteLaneContainerScript>();
        configScript = FindObjectOfType<ConfigScript>();
        configScript.keyChargeMilliSeconds.Subscribe(ms => { keyChargeTimeInput.text = ms.ToString(); });
        configScript.scratchChargeMilliSeconds.Subscribe(ms => { scratchChargeTimeInput.text = ms.ToString(); });
    }

    public void OnKeyTimeChange()
    {
        int num;
        try
        {
            num = Calc(keyChargeTimeInput.text);
        }
        catch (Exception e) when (e is FormatException || e is OverflowException)
        {
            // Empty, non-numeric or out-of-range text stores MIN_NUM, that is 0.
            num = MIN_NUM;
        }

        configScript.keyChargeMilliSeconds.Value = num;
    }

    public void OnScratchTimeChange()
    {
        int num;
        try
        {
            num = Calc(scratchChargeTimeInput.text);
        }
        catch (Exception e) when (e is FormatException || e is OverflowException)
        {
            // Same fallback as the key handler: bad text stores 0.
            num = MIN_NUM;
        }

        configScript.scratchChargeMilliSeconds.Value = num;
    }

    int Calc(string numStr)
    {
        var num = int.Parse(numStr);
        // Negative values become 0, so "-50" stores 0 while "120" stores 120. Parse failures pass
        // to the caller.
        if (num < MIN_NUM) return MIN_NUM;
        return num;
    }
}
