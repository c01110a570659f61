/*
 * Controls the training scene's time bar knob and the readouts beside it. The knob moves three
 * ways: as the training lane container's currentStartTime changes, as the mouse wheel turns over
 * the lane panel, and as the knob is dragged. Wheel and drag both go through SetLaneScroll. It
 * clamps a target time, scrolls both lane containers there, and places the knob. UpdateMeasures
 * then refreshes the elapsed time, remaining time, measure and repeat texts. The seekable range
 * starts at BrowserScript's playStartTime plus the note shown seconds, so the lane can fill before
 * seeking starts.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using System;
using UniRx;
using System.Collections.Generic;

public class TrainingTimeBarKnobScript : TimeBarKnobScript
{
    private string TRAINING_TIME_FORMAT = @"mm\:ss";

    public CanvasGroup noteOutlinePanel;
    public Text currentRepeatText;
    public Text repeatText;
    public Text currentMeasureText;
    public Text measureText;
    protected TrainingNoteLaneContainerScript trainingNoteLaneContainerScript;
    protected BrowserScript browserScript;

    protected override void Start()
    {
        base.Start();
        SetPosition(0);
        this.trainingNoteLaneContainerScript = FindObjectOfType<TrainingNoteLaneContainerScript>();
        this.browserScript = FindObjectOfType<BrowserScript>();

        trainingNoteLaneContainerScript.currentStartTime.Subscribe(currentStartTime =>
        {
            // This is skipped while playEndTime is not yet positive, before a play range has been
            // set.
            if (browserScript.playEndTime > 0)
            {
                // The knob position is currentStartTime as a fraction of the play range: 30s into
                // a 120s range places it at 0.25.
                SetPosition(currentStartTime / (browserScript.playEndTime - browserScript.playStartTime));
                this.currentShowSeconds = currentStartTime + browserScript.playStartTime + noteLaneContainerScript.noteShownSeconds.Value;
                UpdateMeasures(currentShowSeconds);
            }
        });
    }

    protected override void Update()
    {
        float scrollValue = Input.GetAxis("Mouse ScrollWheel");
        if (scrollValue == 0f)
        {
            return;
        }
        // The wheel is ignored while playing or while the config panel is active.
        if (browserScript.isPlaying.Value)
        {
            return;
        }
        if (configButtonScript.IsActive())
        {
            return;
        }
        PointerEventData pointer = new PointerEventData(EventSystem.current);
        pointer.position = Input.mousePosition;
        List<RaycastResult> results = new List<RaycastResult>();
        EventSystem.current.RaycastAll(pointer, results);
        // When the pointer is not over laneContentPanel, Find returns a default result whose
        // gameObject is null, and the check below returns.
        RaycastResult result = results.Find(r => r.gameObject == laneContentPanel);
        if (!laneContentPanel.Equals(result.gameObject))
        {
            return;
        }
        Pause();
        // One wheel unit moves the view by one second; for example, 0.1 moves it 0.1s forward.
        float scrollSeconds = this.currentShowSeconds + scrollValue * 1f;
        SetLaneScroll(scrollSeconds);
    }

    protected override void SetLaneScroll(float end)
    {
        // 最低でもレーンが流れきるのを待つ
        float start = browserScript.playStartTime + noteLaneContainerScript.noteShownSeconds.Value;
        float playEndTime = browserScript.playEndTime;
        // The target is clamped to [start, playEndTime], so the lane has at least filled before it
        // can be seeked.
        if (end < start)
        {
            end = start;
        }
        else if (end > playEndTime)
        {
            end = playEndTime;
        }
        // ひとまずゲームは停ませる
        noteLaneContainerScript.Pause();

        // 表示範囲を駒送りにする
        var endTime = noteLaneContainerScript.ScrollToTime(end, playEndTime);
        float playSeconds = playEndTime - start;
        // シークバー位置・表示範囲を更新
        SetPosition((endTime - start) / playSeconds);
        this.currentShowSeconds = endTime;

        // training用レーンも更新
        noteOutlinePanel.alpha = 0.5f;
        trainingNoteLaneContainerScript.Pause();
        // The training lane is given an absolute time: the main container's playStartTime plus the
        // displayed end time.
        trainingNoteLaneContainerScript.ScrollToTime(noteLaneContainerScript.playStartTime + endTime);
        UpdateMeasures(endTime);
    }

    /**
     * シークバーに対応する現在小節とみうち時間を計算
     */
    private void UpdateMeasures(float end)
    {
        float start = browserScript.playStartTime + noteLaneContainerScript.noteShownSeconds.Value;
        float playEndTime = browserScript.playEndTime;
        var last = playEndTime - start;
        // Elapsed time is counted from start, not from zero, so the knob at the top shows 00:00.
        currentTimeText.text = TimeSpan.FromSeconds(end - start).ToString(TRAINING_TIME_FORMAT);
        lastTimeText.text = TimeSpan.FromSeconds(last).ToString(TRAINING_TIME_FORMAT);

        currentMeasureText.text = browserScript.GetMeasures(end).ToString();
        measureText.text = browserScript.barCount.ToString();
        currentRepeatText.text = browserScript.GetRepeats(end).ToString();
        repeatText.text = browserScript.repeatCount.ToString();
    }

    public override void OnDrag(PointerEventData e)
    {
        // プレイ中は動かさない
        if (browserScript.isPlaying.Value)
        {
            return;
        }

        // 基準値以上は動かない
        var height = parentRectTransform.rect.height;
        // The knob's local y runs downward as negative values, so negating it gives the distance
        // from the top; moves that would leave 0..height are dropped.
        var newKnobScrollbarY = -(rectTransform.localPosition.y + e.delta.y);
        if (newKnobScrollbarY > height || newKnobScrollbarY < 0)
        {
            return;
        }

        // つまみ動作を止める
        Pause();

        // シークバーを動かす
        rectTransform.position += new Vector3(0f, e.delta.y, 0f);

        // 表示レーンを更新する
        float start = browserScript.playStartTime + noteLaneContainerScript.noteShownSeconds.Value;
        float playEndTime = browserScript.playEndTime;
        float playSeconds = playEndTime - start;
        // The knob's fraction of the bar maps onto the seekable range: at 100 of 400 pixels over a
        // 120s range, the target is start + 30s.
        float endSeconds = start + newKnobScrollbarY / height * playSeconds;
        SetLaneScroll(endSeconds);
    }
}
