/*
 * Training variant of the lane container. It starts paused, scrolls in FixedUpdate only while
 * auto-scroll is on, and places notes and bar lines at time × highSpeed in local space. After
 * instantiating each prefab it destroys the note script component, leaving only the visual object.
 * A charge note is built from a head, a release note and a stretched body. currentStartTime
 * publishes the time that corresponds to the current scroll position.
 */
using UnityEngine;
using UniRx;

public class TrainingNoteLaneContainerScript : NoteLaneContainerScript
{
    public GameObject barLine;
    public GameObject lastBarLine;
    protected static readonly float BAR_LINE_SIZE_Y = 3f;
    public GameObject barLineContainer;
    /// <summary>
    /// UpdatePosition set y to -(end + adjustSeconds) × highSpeed, so this gives back end +
    /// adjustSeconds.
    /// </summary>
    public ReactiveProperty<float> currentStartTime { get; } = new ReactiveProperty<float>(0f);
    public float bpm { get; set; }
    TrainingConfig trainingConfig;

    protected override void Start()
    {
        trainingConfig = FindObjectOfType<TrainingConfig>();
        // The config is looked up before base.Start, whose subscriptions immediately lay out the
        // lanes.
        base.Start();
        // Pausing after setup keeps the view still until Play is called.
        Pause();
    }

    protected override void FixedUpdate()
    {
        base.FixedUpdate();
        if (!isAutoScroll) return;
        UpdatePosition();
    }

    public override void UpdatePosition()
    {
        base.UpdatePosition();
        currentStartTime.Value = -this.gameObject.transform.localPosition.y / highSpeed.Value;
    }

    /// <summary>
    /// lanesIndex selects the lane group, which for DP is 0 or 1. time and chargeTime are in
    /// seconds.
    /// </summary>
    public void AddNote(int lanesIndex, Lane key, float time, float chargeTime)
    {
        var lane = laneAndSeparators[lanesIndex][key].lane;
        var note = AddNote(lanesIndex, key, this.laneNoteDefs[key].notePrefab, lane, time).GetComponent<NoteScript>();
        // A chargeTime of 0 means a plain note. Only the script component is destroyed, so the
        // note's visual stays.
        if (chargeTime == 0)
        {
            Destroy(note);
            return;
        }
        else
        {
            // With time 2, chargeTime 0.5 and highSpeed 5, the head is at y 10, the release note
            // at y 12.5, and the body starts at y 10 with a height of 2.5.
            var releaseNote = AddNote(lanesIndex, key, this.laneNoteDefs[key].notePrefab, lane, time + chargeTime);
            var chargeNote = AddChargeNote(lanesIndex, key, this.laneNoteDefs[key].chargeNotePrefab, lane, time, chargeTime);
            var releaseNoteScript = releaseNote.GetComponent<NoteScript>();
            var chargeNoteScript = chargeNote.GetComponent<ChargeNoteScript>();
            Destroy(note);
            Destroy(releaseNoteScript);
            Destroy(chargeNoteScript);
        }
    }

    public void AddBarLine(float time)
    {
        Destroy(AddBarLine(barLine, time).GetComponent<NoteScript>());
    }

    public void AddLastBarLine(float time)
    {
        Destroy(AddBarLine(lastBarLine, time).GetComponent<NoteScript>());
    }

    private GameObject AddNote(int lanesIndex, Lane key, GameObject prefab, GameObject lane, float time)
    {
        var note = Instantiate(prefab, lane.transform);
        note.transform.localScale = CalcNoteScale(laneAndSeparators[lanesIndex][key].lane.transform.localScale);
        // The lane's local x runs from 0 to 1 across its width, so 0.5 centres the note.
        note.transform.localPosition = new Vector3(0.5f, time * highSpeed.Value);
        return note;
    }

    private GameObject AddChargeNote(int lanesIndex, Lane key, GameObject prefab, GameObject lane, float time, float chargeTime)
    {
        var note = Instantiate(prefab, lane.transform);
        note.transform.localScale = CalcChargeNoteScale(laneAndSeparators[lanesIndex][key].lane.transform.localScale, time, time + chargeTime);
        note.transform.localPosition = new Vector3(0.5f, time * highSpeed.Value);
        return note;
    }

    private GameObject AddBarLine(GameObject prefab, float time)
    {
        var note = Instantiate(prefab, barLineContainer.transform);
        // Bar lines are parented to their own container and span its full width, with x scale 1.
        note.transform.localScale = CalcBarLineScale();
        note.transform.localPosition = new Vector3(0.5f, time * highSpeed.Value);
        return note;
    }

    private Vector3 CalcBarLineScale()
    {
        var noteLanePanelHeight = GameObject.Find("NoteLanePanel").GetComponent<RectTransform>().sizeDelta.y;
        var noteHeight = this.gameObject.transform.localScale.y / noteLanePanelHeight * BAR_LINE_SIZE_Y;
        return new Vector3(1, noteHeight);
    }

    public override void Play()
    {
        base.Play();
        // Unlike the base guard, this sets playStartTime even when playback is already running, so
        // scrolling restarts from zero.
        playStartTime = timeKeeperScript.secondsFromStart;
    }

    public void ScrollToTime(float end)
    {
        // Pausing stops FixedUpdate from overwriting this position on the next physics step.
        Pause();
        // playStartTime is subtracted here and RefreshPosition reuses the same offset, so both
        // stay consistent with auto-scroll.
        UpdatePosition(end - playStartTime);
    }
}
