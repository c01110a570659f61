/*
 * Draws recorded inputs as notes on lanes. A newly pressed lane gets a note and a charge note,
 * each with an outline. A lane that stays pressed stretches its charge note once the hold exceeds
 * a minimum length taken from config milliseconds. Held state lives in InputHistoryScript: AddNote
 * registers the charge note, later samples find it through IsInputting and resize it, and
 * ApplyInputting at the end of DrawInputs drops lanes that are no longer pressed. ScrollToTime
 * moves the view and rebuilds every note from the history inside a padded window.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UniRx;

/// <summary>
/// InputNoteLaneContainerScript.
/// </summary>
public class InputNoteLaneContainerScript : NoteLaneContainerScript
{
    /// <summary>The note outline panel.</summary>
    public GameObject noteOutlinePanel;
    private InputHistoryScript inputHistoryScript;
    /// <summary>The min seconds.</summary>
    public float minKeyInputtingSeconds;
    /// <summary>
    /// Value is in seconds, converted from the configured milliseconds.
    /// </summary>
    public float minScratchInputtingSeconds;
    /// <summary>
    /// Applies only to notes created after it is set.
    /// </summary>
    private bool isTransparent = false;

    /// <summary>
    /// Start this instance.
    /// </summary>
    protected override void Start()
    {
        base.Start();
        inputHistoryScript = FindObjectOfType<InputHistoryScript>();
        // The config values are in milliseconds, and each change is converted to seconds for the
        // hold checks.
        configScript.keyChargeMilliSeconds.Subscribe(SetMinKeyInputtingSeconds);
        configScript.scratchChargeMilliSeconds.Subscribe(SetMinScratchInputtingSeconds);
    }

    /// <summary>
    /// Fixeds the update.
    /// </summary>
    protected override void FixedUpdate()
    {
        base.FixedUpdate();
        // When auto-scrolling is off, the position changes only through ScrollToTime.
        if (!isAutoScroll)
        {
            return;
        }

        UpdatePosition();
    }

    /// <summary>
    /// Scrolls to time.
    /// </summary>
    /// <returns>The to time.</returns>
    /// <param name="end">End.</param>
    /// <param name="pauseSeconds">Pause seconds.</param>
    public float ScrollToTime(float end, float pauseSeconds)
    {
        //begin是浏览窗口的下界
        var begin = end - noteShownSeconds.Value;
        // The window is padded by 10% on each side. For example, with 2 shown seconds and end 5,
        // begin is 3 and the redraw covers 2.8 to 5.2.
        var offset = noteShownSeconds.Value * 0.1f;

        if (end > pauseSeconds)
        {
            // The window shifts back while keeping its length. For example, with end 6, pause 5
            // and 2 shown seconds, begin becomes 3 and end becomes 5.
            begin -= (end - pauseSeconds);
            end = pauseSeconds;
        }

        if (end < 0)
        {
            // Only the end is clamped here; begin keeps its value.
            end = 0;
        }

        UpdatePosition(end);
        ReDrawInputs(begin - offset, end + offset);

        return end;
    }

    /// <summary>
    /// Res the draw inputs.
    /// </summary>
    /// <param name="start">Start.</param>
    /// <param name="end">End.</param>
    public void ReDrawInputs(float start, float end)
    {
        RemoveAllNotes();
        // Held-note info points at notes that were just destroyed, so it is cleared as well. A
        // hold that began before the window restarts as a new note at the first sample inside it.
        inputHistoryScript.ClearInputting();

        // The window is shifted by adjustSeconds to look up history times, while notes are placed
        // at the stored times.
        inputHistoryScript.GetHistoryList(start + adjustSeconds.Value, end + adjustSeconds.Value).ForEach(history =>
        {
            DrawInputs(history.time, history.lanes);
        });
    }

    /// <summary>
    /// Draws the inputs.
    /// </summary>
    /// <param name="time">Time.</param>
    /// <param name="keyLanes">Key lanes.</param>
    public void DrawInputs(float time, List<List<Lane>> keyLanes)
    {
        keyLanes.Select((keys, i) => (keys, i)).ToList().ForEach(pair =>
        {
            pair.keys.ForEach(lane =>{
                // A lane that is still held stretches its existing charge note instead of creating
                // a new one.
                if (inputHistoryScript.IsInputting(pair.i, lane))
                {
                    ApplyInputtingNote(pair.i, lane, time);
                }else
                {
                    AddNote(pair.i, lane, time);
                }
            });
        });

        //プレイ中とリプレイ中で処理が異なる
        // 入力を終了したものに押下終了のflagを立てるか
        // 押下終了したものが見えている範囲のみ考慮される
        inputHistoryScript.ApplyInputting(keyLanes);
    }

    private void ApplyInputtingNote(int lanesIndex, Lane lane, float time)
    {
        var info = inputHistoryScript.GetInputtingNoteInfo(lanesIndex, lane);
        var inputtingTime = inputHistoryScript.GetInputtingTime(time, lanesIndex, lane);

        //押され始めたばっか
        if ((!AvailableLane.IsScratch(lane) && inputtingTime < minKeyInputtingSeconds) || (AvailableLane.IsScratch(lane) && inputtingTime < minScratchInputtingSeconds))
        {
            return;
        }

        // Unity's equality also reports destroyed objects as null.
        if(info.note == null)
        {
            return;
        }

        // The charge note is resized for the span from its start seconds to the current time.
        var scale = CalcChargeNoteScale(laneAndSeparators[lanesIndex][lane].lane.transform.localScale, info.startSeconds, time);
        info.note.transform.localScale = scale;
    }

    /// <summary>
    /// Adds the note.
    /// </summary>
    /// <param name="lanesIndex">lanesIndex</param>
    /// <param name="key">Key.</param>
    /// <param name="time">Time.</param>
    public void AddNote(int lanesIndex, Lane key, float time)
    {
        var lane = laneAndSeparators[lanesIndex][key].lane;
        var note = AddNote(lanesIndex, key, laneNoteDefs[key].notePrefab, lane, time);
        // Each press creates two objects: a note and a charge note, which is the one later
        // stretched.
        var chargeNote = AddNote(lanesIndex, key, laneNoteDefs[key].chargeNotePrefab, lane, time);
        var outlinePrefab = laneNoteDefs[key].outlinePrefab;

        var scriptComponent = note.GetComponent<NoteScript>();
        scriptComponent.time = time;
        scriptComponent.key = key;
        scriptComponent.lanesIndex = lanesIndex;
        scriptComponent.outline = CreateOutline(note, outlinePrefab);
        scriptComponent.mainCamera = mainCamera;

        var chargeScriptComponent = chargeNote.GetComponent<ChargeNoteScript>();
        chargeScriptComponent.time = time;
        chargeScriptComponent.key = key;
        chargeScriptComponent.lanesIndex = lanesIndex;
        chargeScriptComponent.outline = CreateOutline(chargeNote, outlinePrefab);

        var origin = mainCamera.ScreenToWorldPoint(new Vector3(0, 0, 0));
        // Converting the note's world size, offset from the world point of the screen origin, back
        // to screen space gives the note's on-screen height in pixels.
        chargeScriptComponent.noteHeight = mainCamera.WorldToScreenPoint(note.transform.lossyScale + origin).y;
        chargeScriptComponent.mainCamera = mainCamera;

        {
            // The charge note is registered as held, so the next sample with this lane stretches
            // it instead of adding another note.
            var info = new InputtingNoteInfo
            {
                startSeconds = time,
                note = chargeNote,
                initialScale = chargeNote.transform.localScale,
                initialPosition = chargeNote.transform.localPosition,
            };

            inputHistoryScript.AddInputtingNoteInfo(lanesIndex, key, info);
        }
    }

    private GameObject AddNote(int lanesIndex, Lane key, GameObject prefab, GameObject lane, float time)
    {
        var note = Instantiate(prefab, lane.transform);
        note.transform.localScale = CalcNoteScale(laneAndSeparators[lanesIndex][key].lane.transform.localScale);
        // Vertical position is proportional to time. For example, time 2 with high speed 3 gives y
        // 6.
        note.transform.localPosition = new Vector3(0.5f, time * highSpeed.Value);
        if (isTransparent)
        {
            // A fully transparent color hides the note while the object stays in place.
            note.GetComponent<SpriteRenderer>().color = new Color(0, 0, 0, 0);
        }

        return note;
    }

    private GameObject CreateOutline(GameObject note, GameObject outlinePrefab)
    {
        // Outlines are parented to the outline panel rather than to the note, so RemoveAllNotes
        // clears them separately.
        return Instantiate(outlinePrefab, noteOutlinePanel.transform);
    }

    public override void RemoveAllNotes()
    {
        base.RemoveAllNotes();
        foreach (Transform child in noteOutlinePanel.transform)
        {
            // Unity defers Destroy until the end of the frame, so the children being iterated stay
            // in place during the loop.
            Destroy(child.gameObject);
        }
    }

    public void SetTransparent(bool isTransparent)
    {
        this.isTransparent = isTransparent;
    }

    public void SetMinKeyInputtingSeconds(int milliSeconds)
    {
        // For example, 250 ms becomes 0.25 s.
        minKeyInputtingSeconds = milliSeconds / 1000f;
    }

    public void SetMinScratchInputtingSeconds(int milliSeconds)
    {
        minScratchInputtingSeconds = milliSeconds / 1000f;
    }

    /// <summary>
    /// Play this instance.
    /// </summary>
    public override void Play()
    {
        // Notes already drawn are removed before playback starts.
        RemoveAllNotes();
        base.Play();
    }

    /// <summary>
    /// すでにHistoryから追加されたレーンを削除しない
    /// </summary>
    public void PlayWithoutRemove()
    {
        base.Play();
    }
}
