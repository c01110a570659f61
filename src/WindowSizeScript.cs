/*
 * Turns a lane width and height into a window size and keeps the config's lane size and the two
 * input fields in step. CalcWidth and CalcHeight clamp the text from the fields or the config.
 * SetLaneSize adds the footer and button bar heights, resizes the window through
 * UniWindowController and then stores the lane size. In Awake the saved size is applied only when
 * auto-calc is off, and this happens before the field subscriptions are made.
 */
using System;
using Kirurobo;
using UniRx;
using UnityEngine;
using UnityEngine.UI;

public class WindowSizeScript : MonoBehaviour
{
    /// <summary>
    /// Width and height are both clamped to 300..1920; unparsable text, or a number past the int
    /// range, gives 400 for width and 300 for height.
    /// </summary>
    private static readonly int MIN_NUM = 300;
    private static readonly int BASE_WIDTH = 400;
    private static readonly int MAX_NUM = 1920;
    public InputField widthInputField;
    public InputField heightInputField;
    public RectTransform footerRect;
    public RectTransform buttonsRect;
    public UniWindowController controller;
    protected ConfigScript configScript;

    private void Awake()
    {
        controller = FindObjectOfType<UniWindowController>();
        configScript = FindObjectOfType<ConfigScript>();

        if (!configScript.isLaneSizeAutoCalc.Value)
            SetLaneSize(CalcWidth(configScript.laneWidth.Value.ToString()),
                CalcHeight(configScript.laneHeight.Value.ToString()));

        configScript.laneWidth.Subscribe(width => { widthInputField.text = width.ToString(); });
        configScript.laneHeight.Subscribe(height => { heightInputField.text = height.ToString(); });
    }

    public void OnChange()
    {
        SetLaneSize(CalcWidth(widthInputField.text), CalcHeight(heightInputField.text));
    }

    int CalcWidth(string numStr)
    {
        try
        {
            var num = int.Parse(numStr);
            if (num < MIN_NUM) return MIN_NUM;
            if (num > MAX_NUM) return MAX_NUM;
            return num;
        }
        catch (Exception e) when (e is FormatException || e is OverflowException)
        {
            return BASE_WIDTH;
        }
    }

    int CalcHeight(string numStr)
    {
        try
        {
            var num = int.Parse(numStr);
            if (num < MIN_NUM) return MIN_NUM;
            if (num > MAX_NUM) return MAX_NUM;
            return num;
        }
        catch (Exception e) when (e is FormatException || e is OverflowException)
        {
            return MIN_NUM;
        }
    }

    public void SetLaneSize(int width, int height)
    {
        // With a 400 by 500 lane and bars of 40 and 60 pixels, the window becomes 400 by 600,
        // while the config still gets 500.
        var frameSize = footerRect.sizeDelta.y + buttonsRect.sizeDelta.y;
        controller.windowSize = new Vector2(width, height + frameSize);

        SetWindowSizeText(width, height);
    }

    /// <summary>
    /// Reverses SetLaneSize: given a window height, it stores the lane height without the bars, so
    /// 600 with the same bars stores 500. The window itself is not resized.
    /// </summary>
    public void SetWindowSizeWithFixedHeightText(int width, int height)
    {
        var frameSize = footerRect.sizeDelta.y + buttonsRect.sizeDelta.y;
        SetWindowSizeText(width, (int) (height - frameSize));
    }

    private void SetWindowSizeText(int width, int height)
    {
        // When these values change, the subscriptions made in Awake put the new numbers back into
        // the input fields.
        configScript.laneWidth.Value = width;
        configScript.laneHeight.Value = height;
    }
}
