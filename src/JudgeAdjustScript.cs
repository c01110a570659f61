/*
 * Edits the judgement offset from a text field holding whole milliseconds and keeps the input lane
 * in step. Start subscribes to TrainingConfig's judgeAdjustSeconds, so every later change is
 * copied into the lane container's adjustSeconds and the lanes are repositioned. OnChange and
 * OnEndEdit only write the config value; the subscription does the rest.
 */
using System;
using UniRx;
using UnityEngine;
using UnityEngine.UI;

public class JudgeAdjustScript : MonoBehaviour
{
    public InputField input;

    private TrainingConfig trainingConfig;
    private InputNoteLaneContainerScript inputNoteLaneContainerScript;

    // Start is called before the first frame update
    void Start()
    {
        trainingConfig = FindObjectOfType<TrainingConfig>();
        inputNoteLaneContainerScript = FindObjectOfType<InputNoteLaneContainerScript>();
        
        // 判定オフセットが更新されたらラインも見た目反映する
        trainingConfig.judgeAdjustSeconds.SkipLatestValueOnSubscribe().Subscribe(adjustSeconds => {
            inputNoteLaneContainerScript.adjustSeconds.Value = adjustSeconds;
            inputNoteLaneContainerScript.RefreshPosition();
        });
    }

    /**
     * 判定オフセット更新
     * 入力途中は空、マイナス記号の場合は何もしない。
     */
    public void OnChange()
    {
        try
        {
            var adjust = int.Parse(input.text);
            // Milliseconds become seconds: 25 gives 0.025, -40 gives -0.04.
            trainingConfig.judgeAdjustSeconds.Value = adjust / 1000f;
        }
        catch (Exception e)
        {
            // Unparseable text, including overflow, leaves the previous offset in place.
            return;
        }
    }

    /**
     * 判定オフセット更新
     * 未入力の場合は0にする
     */
    public void OnEndEdit()
    {
        try
        {
            var adjust = int.Parse(input.text);
            trainingConfig.judgeAdjustSeconds.Value = adjust / 1000f;
        }
        catch (Exception e)
        {
            // On leaving the field, text that still cannot be parsed is replaced by 0 and the
            // offset is reset to match.
            input.text = "0";
            trainingConfig.judgeAdjustSeconds.Value = 0;
        }
    }
}
