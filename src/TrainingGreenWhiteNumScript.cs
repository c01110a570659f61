/*
 * Adapts the green/white number controls to the training scene, where the white number sizes a
 * sudden panel inside the lane area. Start looks up the input lane container, window size and
 * config components first, then applies the white and green numbers and sets the lane size.
 * OnChangeWhiteNum clamps the input and resizes the panel.
 */
using UnityEngine;
using UnityEngine.UI;

public class TrainingGreenWhiteNumScript : GreenWhiteNumScript
{
    public LayoutElement suddenPanelElement;

    protected override void Start()
    {
        noteLaneContainerScript = FindObjectOfType<InputNoteLaneContainerScript>();
        windowSizeScript = FindObjectOfType<WindowSizeScript>();
        configScript = FindObjectOfType<ConfigScript>();

        // 関連コンポーネント取得後での初期化
        OnChangeWhiteNum();
        OnChangeGreenNum();
        SetWindowSizeByWhiteNum(0, BASE_WIDTH);
    }

    /**
     * SUDDEN+の変更時にゲーム画面の高さを調整する
     */
    public override void OnChangeWhiteNum()
    {
        // Unparseable text becomes MIN_WHITE_NUM, and out-of-range values are clamped; the field
        // is rewritten only in those cases.
        if (!int.TryParse(whiteNumInput.text, out var whiteNum))
        {
            whiteNum = MIN_WHITE_NUM;
            whiteNumInput.text = whiteNum.ToString();
        }
        if (whiteNum < MIN_WHITE_NUM)
        {
            whiteNum = MIN_WHITE_NUM;
            whiteNumInput.text = whiteNum.ToString();
        }
        if (whiteNum > MAX_WHITE_NUM)
        {
            whiteNum = MAX_WHITE_NUM;
            whiteNumInput.text = whiteNum.ToString();
        }
        // This reduces to whiteNum / (1000 - whiteNum): for 250 the panel gets flexible height
        // 1/3, so it takes a quarter of the space shared with a flexible height of 1.
        suddenPanelElement.flexibleHeight = 1f / ((1000f - whiteNum) / whiteNum);
    }

    /**
     * SUDDEN+に対応したゲーム画面高さにする
     */
    protected override void SetWindowSizeByWhiteNum(int whiteNum, int width)
    {
        // ここでResizeLaneしては変更したPreferredHeightの値と合わないので、先に更新だけ実施
        Canvas.ForceUpdateCanvases();
        var whiteRatio = (1000 - whiteNum) / 1000f;
        // The height is scaled by 1000 / (1000 - whiteNum); with whiteNum 0, as Start passes it,
        // the height stays at BASE_HEIGHT.
        var height = (int)(BASE_HEIGHT * (1f / whiteRatio));
        // resizeLaneで合わせ直しているが、LaneContentPanelの変更に合わせて同じ比率で調整するため、ここで幅を考慮する必要がない
        windowSizeScript.SetLaneSize(1200, height);
    }
}
