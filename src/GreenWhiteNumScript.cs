/*
 * Keeps the white and green number input fields in sync with ConfigScript. While lane size auto
 * calculation is on, it also resizes the lane through WindowSizeScript from the white number.
 * Start looks up the scripts, sizes the lane once and then subscribes. The input handlers parse
 * and clamp the typed text and store it in the config. The subscriptions then echo values back
 * into the fields and resize the lane.
 */
using UnityEngine;
using UnityEngine.UI;
using UniRx;

public class GreenWhiteNumScript : MonoBehaviour
{

	/// <summary>
	/// Has no initializer, so it is 0 unless a subclass assigns it.
	/// </summary>
	protected int MIN_WHITE_NUM;

	protected int MIN_GREEN_NUM = 100;
	protected int MAX_WHITE_NUM = 800;
	protected int BASE_WIDTH = 400;
	protected int BASE_HEIGHT = 673;

    /// white num input field
    public InputField whiteNumInput;

    /// green num input field
    public InputField greenNumInput;


    protected InputNoteLaneContainerScript noteLaneContainerScript;
    protected WindowSizeScript windowSizeScript;
    protected ConfigScript configScript;

    protected virtual void Start()
	{
        this.noteLaneContainerScript = FindObjectOfType<InputNoteLaneContainerScript>();
        this.windowSizeScript = FindObjectOfType<WindowSizeScript>();
		this.configScript = FindObjectOfType<ConfigScript>();

		if(this.configScript.isLaneSizeAutoCalc.Value)
		{
			this.SetWindowSizeByWhiteNum(this.configScript.whiteNum.Value, BASE_WIDTH);
		}

		this.configScript.playMode.Subscribe(
			playMode =>
			{
				if(this.configScript.isLaneSizeAutoCalc.Value)
				{
					// In DP the width doubles, 400 becoming 800.
					this.SetWindowSizeByWhiteNum(this.configScript.whiteNum.Value, playMode == PlayMode.DP ? BASE_WIDTH * 2 : BASE_WIDTH);
				}
			}
		);

		this.configScript.whiteNum
			.Subscribe(
				whiteNum =>
				{
					this.whiteNumInput.text = whiteNum.ToString();

					if(this.configScript.isLaneSizeAutoCalc.Value)
					{
						// Uses the configured laneWidth rather than the base width chosen from
						// playMode.
						this.SetWindowSizeByWhiteNum(whiteNum, this.configScript.laneWidth.Value);
					}
				}
			);

		this.configScript.greenNum
			.Subscribe(
				greenNum =>
				{
					this.greenNumInput.text = greenNum.ToString();
				}
			);
	}

	public void OnChangeGreenNum()
	{
		int intGreenNum;
		try
		{
			intGreenNum = int.Parse(this.greenNumInput.text);
			// Green has only a lower bound. For example, 50 becomes 100 and the field is
			// rewritten.
			if(intGreenNum < MIN_GREEN_NUM)
			{
				intGreenNum = MIN_GREEN_NUM;
				this.greenNumInput.text = intGreenNum.ToString();
			}
		}
		catch (System.Exception e) when (e is System.FormatException || e is System.OverflowException)
		{
			intGreenNum = MIN_GREEN_NUM;
		}
		this.configScript.greenNum.Value = intGreenNum;
	}

	public virtual void OnChangeWhiteNum()
	{
		int intWhiteNum;
		try
		{
			intWhiteNum = int.Parse(this.whiteNumInput.text);
			if(intWhiteNum < MIN_WHITE_NUM)
			{
				intWhiteNum = MIN_WHITE_NUM;
				this.whiteNumInput.text = intWhiteNum.ToString();
			}

			// Upper clamp. For example, 900 becomes 800 and the field shows 800.
			if(intWhiteNum > MAX_WHITE_NUM)
			{
				intWhiteNum = MAX_WHITE_NUM;
				this.whiteNumInput.text = intWhiteNum.ToString();
			}

		}
		catch (System.Exception e) when (e is System.FormatException || e is System.OverflowException)
		{
			intWhiteNum = MIN_WHITE_NUM;
		}
		this.configScript.whiteNum.Value = intWhiteNum;
	}

	protected virtual void SetWindowSizeByWhiteNum(int whiteNum, int width)
	{
		Canvas.ForceUpdateCanvases();

		// Larger white numbers leave less lane height. For example, whiteNum 100 gives 0.9,
		// rateToBase is 400/400 = 1, and height = (int)(673 × 1 × 0.9) = 605.
		float whiteRate = (1000 - (float)whiteNum) / 1000;

		float rateToBase = 400f/BASE_WIDTH;
		int height = (int) (BASE_HEIGHT * rateToBase * whiteRate);

		this.windowSizeScript.SetLaneSize(width, height);
	}
}
