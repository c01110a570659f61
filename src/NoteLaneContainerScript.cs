/*
 * Builds the note lanes for the configured play side, lays them out, and scrolls the container
 * vertically with elapsed time. Awake maps each Lane to a width factor and its prefabs. Start
 * subscribes to greenNum, which drives noteShownSeconds and highSpeed, and to playSide, where each
 * value rebuilds the lanes with InitLanes and then positions them with ResetLanePosition.
 * FixedUpdate repeats the layout whenever the parent's world scale changes. ResetLanePosition
 * derives widthRatio from lanesWidthSum, and every scale helper uses it. UpdatePosition moves the
 * container down by elapsed time plus adjustSeconds, multiplied by highSpeed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UniRx;
using UnityEngine.UI;

public class NoteLaneContainerScript : MonoBehaviour
{
    /// <summary>
    /// Converts raw lane scale to container-local width. It holds 0.6 until ResetLanePosition sets
    /// it to 1 divided by the total width.
    /// </summary>
    public float widthRatio = 0.6f;
    protected float heightRatio = 0.01f;
    /// <summary>
    /// In raw lane units. The value is multiplied by widthRatio and then by the lane width, which
    /// leaves that much horizontal margin around a note.
    /// </summary>
    protected static readonly float NOTE_SCALE_OFFSET_X = 0.1f;
    protected static readonly float CHARGE_NOTE_SCALE_OFFSET_X = 0.2f;
    protected static readonly float NOTE_SIZE_Y = 5;
    /// <summary>
    /// greenNum is divided by this value. A greenNum of 600 gives noteShownSeconds 1 and highSpeed
    /// 1, and 300 gives 0.5 and 2.
    /// </summary>
    protected static readonly float BASE_GREEN_NUM = 600f;

    public GameObject whiteNote;
    public GameObject whiteChargeNote;
    public GameObject blackNote;
    public GameObject blackChargeNote;
    public GameObject scratch1Note;
    public GameObject scratch1ChargeNote;
    public GameObject scratch2Note;
    public GameObject scratch2ChargeNote;
    public GameObject noteLane;
    public GameObject laneSeparatorPanel;
    public GameObject laneSeparator;
    public GameObject noteOutline;
    public GameObject noteOutline2;

    /// <summary>
    /// Pause clears this flag and Play sets it. The training subclass advances the scroll in
    /// FixedUpdate only while the flag is true.
    /// </summary>
    public bool isAutoScroll { get; set; } = true;

    /// <summary>
    /// Holds one dictionary per lane group, in the same order as the inner lists of PLAYSIDE_LANES.
    /// A SCRATCH2 entry holds the same GameObjects as SCRATCH1.
    /// </summary>
    protected List<Dictionary<Lane, LaneAndSeparator>> laneAndSeparators = new List<Dictionary<Lane, LaneAndSeparator>>();
    /// <summary>
    /// Lists lane groups from left to right for each play side. Scratch is on the left for 1P and
    /// on the right for 2P, and DP has both groups. SCRATCH2 must directly follow SCRATCH1 because
    /// it copies the previous lane.
    /// </summary>
    private static readonly Dictionary<PlaySide, List<List<Lane>>> PLAYSIDE_LANES = new Dictionary<PlaySide, List<List<Lane>>>
    {
        {
            PlaySide._1P, new List<List<Lane>>
            {
                new List<Lane> {
                    Lane.SCRATCH1,
                    Lane.SCRATCH2,
                    Lane.KEY1,
                    Lane.KEY2,
                    Lane.KEY3,
                    Lane.KEY4,
                    Lane.KEY5,
                    Lane.KEY6,
                    Lane.KEY7
                }
            }
        },
        {
            PlaySide._2P, new List<List<Lane>>
            {
                new List<Lane> {
                    Lane.KEY1,
                    Lane.KEY2,
                    Lane.KEY3,
                    Lane.KEY4,
                    Lane.KEY5,
                    Lane.KEY6,
                    Lane.KEY7,
                    Lane.SCRATCH1,
                    Lane.SCRATCH2
                }
            }
        },
        {
            PlaySide.DP, new List<List<Lane>>
            {
                new List<Lane> {
                    Lane.SCRATCH1,
                    Lane.SCRATCH2,
                    Lane.KEY1,
                    Lane.KEY2,
                    Lane.KEY3,
                    Lane.KEY4,
                    Lane.KEY5,
                    Lane.KEY6,
                    Lane.KEY7
                },
                new List<Lane> {
                    Lane.KEY1,
                    Lane.KEY2,
                    Lane.KEY3,
                    Lane.KEY4,
                    Lane.KEY5,
                    Lane.KEY6,
                    Lane.KEY7,
                    Lane.SCRATCH1,
                    Lane.SCRATCH2
                }
            }
        }
    };

    /// <summary>
    /// Captured in Start and compared in FixedUpdate to detect a change in the parent's world
    /// scale.
    /// </summary>
    protected Vector3 prevParentScale;
    protected Dictionary<Lane, LaneNoteInfo> laneNoteDefs;

    protected TimeKeeperScript timeKeeperScript;
    protected ConfigScript configScript;

    protected GameObject firstSeparator;

    protected Camera mainCamera;
    /// <summary>
    /// Sums the raw x scale of each distinct lane. For 1P this is 1.68 + 4 × 1.0 + 3 × 0.773 ≈ 8.0,
    /// because SCRATCH2 adds nothing. ClearLanes resets it.
    /// </summary>
    protected float lanesWidthSum = 0;


    /// <summary>
    /// Widths relative to a white key. The lanes are scaled by these factors before widthRatio is
    /// applied.
    /// </summary>
    protected float SCRATCH_LANE_SCALE_X = 1.68f;
    protected float WHITE_KEY_LANE_SCALE_X = 1.0f;
    protected float BLACK_KEY_LANE_SCALE_X = 0.773f;

    public ReactiveProperty<float> noteShownSeconds { get; } = new ReactiveProperty<float>(1000f);
    public ReactiveProperty<float> adjustSeconds { get; } = new ReactiveProperty<float>(0f);
    public ReactiveProperty<float> highSpeed { get; } = new ReactiveProperty<float>(5f);
    /// <summary>
    /// Timekeeper seconds at which scrolling starts. UpdatePosition subtracts it from the current
    /// time.
    /// </summary>
    public float playStartTime = 0;

    protected void Awake()
    {
        // SCRATCH2 is flagged isSameAsPrevLane, so it gets no lane object of its own and shares
        // the one created for SCRATCH1.
        laneNoteDefs = new Dictionary<Lane, LaneNoteInfo>
        {
            { Lane.SCRATCH1, new LaneNoteInfo { laneScaleX = SCRATCH_LANE_SCALE_X, notePrefab = scratch1Note, chargeNotePrefab = scratch1ChargeNote, outlinePrefab = noteOutline } },
            { Lane.SCRATCH2, new LaneNoteInfo { laneScaleX = SCRATCH_LANE_SCALE_X, notePrefab = scratch2Note, chargeNotePrefab = scratch2ChargeNote, outlinePrefab = noteOutline2, isSameAsPrevLane = true } },
            { Lane.KEY1, new LaneNoteInfo { laneScaleX = WHITE_KEY_LANE_SCALE_X, notePrefab = whiteNote, chargeNotePrefab = whiteChargeNote, outlinePrefab = noteOutline2 } },
            { Lane.KEY2, new LaneNoteInfo { laneScaleX = BLACK_KEY_LANE_SCALE_X, notePrefab = blackNote, chargeNotePrefab = blackChargeNote, outlinePrefab = noteOutline } },
            { Lane.KEY3, new LaneNoteInfo { laneScaleX = WHITE_KEY_LANE_SCALE_X, notePrefab = whiteNote, chargeNotePrefab = whiteChargeNote, outlinePrefab = noteOutline2 } },
            { Lane.KEY4, new LaneNoteInfo { laneScaleX = BLACK_KEY_LANE_SCALE_X, notePrefab = blackNote, chargeNotePrefab = blackChargeNote, outlinePrefab = noteOutline } },
            { Lane.KEY5, new LaneNoteInfo { laneScaleX = WHITE_KEY_LANE_SCALE_X, notePrefab = whiteNote, chargeNotePrefab = whiteChargeNote, outlinePrefab = noteOutline2 } },
            { Lane.KEY6, new LaneNoteInfo { laneScaleX = BLACK_KEY_LANE_SCALE_X, notePrefab = blackNote, chargeNotePrefab = blackChargeNote, outlinePrefab = noteOutline } },
            { Lane.KEY7, new LaneNoteInfo { laneScaleX = WHITE_KEY_LANE_SCALE_X, notePrefab = whiteNote, chargeNotePrefab = whiteChargeNote, outlinePrefab = noteOutline2 } },
        };

        mainCamera = Camera.main;
    }


    protected virtual void Start()
    {
        timeKeeperScript = FindObjectOfType<TimeKeeperScript>();
        configScript = FindObjectOfType<ConfigScript>();
        // The parent scale is recorded before the first layout, so FixedUpdate does not lay out
        // again straight away.
        prevParentScale = this.gameObject.transform.parent.lossyScale;
        // The first separator is created once and survives lane rebuilds, and each layout
        // repositions it at the left edge.
        AddFirstSeparator();
        // A UniRx ReactiveProperty emits its current value on subscribe, so highSpeed is set here,
        // before the playSide subscription lays out the lanes.
        configScript.greenNum.Subscribe(OnChangeGreenNum);
        configScript.playSide.Subscribe(_ =>
        {
            InitLanes();
            ResetLanePosition();
        });
    }

    protected void InitLanes()
    {
        // Old lanes are destroyed first, so a change of play side does not leave duplicates
        // behind.
        ClearLanes();
        PLAYSIDE_LANES[configScript.playSide.Value].ForEach(noteLanes =>
        {
            LaneAndSeparator prevLaneAndSeparator = null;

            var laneAndSeps = new Dictionary<Lane, LaneAndSeparator>();
            laneAndSeparators.Add(laneAndSeps);

            noteLanes.ForEach(key =>
            {
                var laneNoteDef = laneNoteDefs[key];
                var laneAndSeparator = new LaneAndSeparator();
                laneAndSeps.Add(key, laneAndSeparator);
                // Copies the previous lane's references and skips lanesWidthSum. This requires a
                // preceding distinct lane in the same group, because prevLaneAndSeparator is null
                // for the first entry.
                if (laneNoteDef.isSameAsPrevLane)
                {
                    laneAndSeparator.lane = prevLaneAndSeparator.lane;
                    laneAndSeparator.separator = prevLaneAndSeparator.separator;
                    laneAndSeparator.initialScale = prevLaneAndSeparator.initialScale;
                    return;
                }

                var lane = AddLane(laneNoteDef.laneScaleX);
                // Stores the unscaled size so that ResetLanePosition can rescale from it after
                // widthRatio changes, instead of compounding earlier scaling.
                laneAndSeparator.initialScale = lane.transform.localScale;
                lanesWidthSum += laneAndSeparator.initialScale.x;
                lane.transform.localScale = CalcLaneScale(lane.transform.localScale);
                // The scale and position set here are provisional, because ResetLanePosition
                // overwrites both in container space.
                lane.transform.parent = this.gameObject.transform;
                laneAndSeparator.lane = lane;
                laneAndSeparator.separator = CreateLaneSeparator();
                prevLaneAndSeparator = laneAndSeparator;
            });
        });
    }

    private void ClearLanes()
    {
        // A shared SCRATCH2 entry reaches Dispose with the same objects as SCRATCH1.
        laneAndSeparators.ForEach(laneAndSeps =>
        {
            foreach (var laneAndSeparator in laneAndSeps.Values)
            {
                laneAndSeparator.Dispose();
            }
        });
        laneAndSeparators.Clear();
        lanesWidthSum = 0;
    }

    protected GameObject AddLane(float scaleX)
    {
        var lane = Instantiate(noteLane);
        // The two-argument Vector3 keeps the prefab's y scale and sets z to 0.
        lane.transform.localScale = new Vector3(scaleX, lane.transform.localScale.y);
        return lane;
    }

    protected void AddFirstSeparator()
    {
        firstSeparator = CreateLaneSeparator();
    }

    protected GameObject CreateLaneSeparator()
    {
        // Separators live on the UI panel and are placed in screen pixels, not in the container's
        // space.
        return Instantiate(laneSeparator, laneSeparatorPanel.transform);
    }

    /// <summary>
    /// Places each lane side by side from local x 0 and puts each separator at the screen x where
    /// the next lane starts. Between groups it inserts a pixel-sized gap.
    /// </summary>
    private void ResetLanePosition()
    {
        var laneDefs = PLAYSIDE_LANES[configScript.playSide.Value];

        // 間隔調整
        float spacerScaleX = 0;
        float spacerScaleSum = 0;
        // A gap is needed only when there are two or more groups, as in DP. For single-side play
        // spacerScaleX stays 0.
        if (laneDefs.Count >= 2)
        {
            // A screen point LANES_SPACER_SCALE_X pixels right of the screen centre. Its world x
            // is used as the width of the gap.
            var spacePos = new Vector2(LANES_SPACER_SCALE_X, 0) + new Vector2(Screen.width, Screen.height) / 2;
            var spaceWorldPos = mainCamera.ScreenToWorldPoint(spacePos);
            // Divided by the container's world x scale to express the gap in container-local
            // units.
            spacerScaleX = spaceWorldPos.x / this.gameObject.transform.lossyScale.x;
            spacerScaleSum = spaceWorldPos.x;
        }

        // レーンの横幅比
        widthRatio = 1 / (lanesWidthSum + spacerScaleSum);

        // レーンレイヤーを左に寄せて調整(-0.5は小数点誤差調整)
        var pos = this.gameObject.transform.localPosition;
        this.gameObject.transform.localPosition = new Vector3(-0.5f, pos.y, pos.z);

        // A running left edge in container-local units. Each lane advances it by its scaled width.
        float x = 0f;
        // Zip pairs each group definition with its built dictionary by index, and the index i
        // identifies the last group.
        laneDefs.Zip(laneAndSeparators, (noteLanes, laneAndSeps) => (noteLanes, laneAndSeps)).Select((pair, i) => (pair, i)).ToList().ForEach(indexedPair =>
        {
            indexedPair.pair.noteLanes.ForEach(lane =>
            {
                var laneNoteDef = laneNoteDefs[lane];
                var laneAndSeparator = indexedPair.pair.laneAndSeps[lane];
                // Shared lanes are skipped, so they neither move nor advance x a second time.
                if (laneNoteDef.isSameAsPrevLane) return;
                laneAndSeparator.lane.transform.localPosition = new Vector3(x, 0);
                // With 1P, widthRatio ≈ 1 / 8.0 = 0.125, so a white lane's width becomes 0.125 and
                // a scratch lane's becomes 0.21.
                laneAndSeparator.lane.transform.localScale = CalcLaneScale(laneAndSeparator.initialScale);
                x += laneAndSeparator.lane.transform.localScale.x;
                // The lane's local point (1,0,0) maps to container x plus the lane's width, which
                // is its right edge, so the separator sits where the next lane begins.
                laneAndSeparator.separator.GetComponent<RectTransform>().anchoredPosition = ToLanePosition(laneAndSeparator.lane.transform.TransformPoint(Vector3.right).x);
            });
            if (indexedPair.i < laneDefs.Count - 1)
            {
                // The separator after the group's last lane becomes the gap filler. It is widened
                // to the gap width and shifted by half the gap so that it covers the gap.
                var laneSeparatorRect = indexedPair.pair.laneAndSeps[indexedPair.pair.noteLanes.Last()].separator.GetComponent<RectTransform>();
                var size = new Vector2(LANES_SPACER_SCALE_X, laneSeparatorRect.sizeDelta.y);
                laneSeparatorRect.anchoredPosition += new Vector2(LANES_SPACER_SCALE_X / 2, 0);
                laneSeparatorRect.sizeDelta = size;
                x += spacerScaleX;
            }
        });
        var firstSepRect = firstSeparator.GetComponent<RectTransform>();
        // The container's origin is the left edge of the first lane.
        firstSepRect.anchoredPosition = ToLanePosition(this.gameObject.transform.TransformPoint(Vector3.zero).x);
    }

    /// <summary>
    /// Despite the parameter name, this takes a world x. It returns that point's screen x with y
    /// and z at 0, which is used as an anchoredPosition.
    /// </summary>
    protected Vector3 ToLanePosition(float localX)
    {
        return new Vector3(mainCamera.WorldToScreenPoint(new Vector3(localX, 0, 0)).x, 0, 0);
    }

    /// <summary>
    /// Layout depends on camera projection and world scale, so it is recomputed whenever the
    /// parent's world scale changes.
    /// </summary>
    protected virtual void FixedUpdate()
    {
        var parentScale = this.gameObject.transform.parent.lossyScale;
        if (parentScale != prevParentScale)
        {
            prevParentScale = parentScale;
            ResetLanePosition();
        }
    }

    /// <summary>
    /// X is a fraction of the lane width, because the note is a child of the lane. With a lane
    /// width of 0.125, the margin is 0.2 × 0.125 = 0.025 and scaleX = 0.8. Y is the duration times
    /// highSpeed, so a hold from 1.0 to 1.5 seconds at highSpeed 5 is 2.5 long.
    /// </summary>
    protected Vector3 CalcChargeNoteScale(Vector3 laneScale, float startSeconds, float time)
    {
        var chargeNoteScaleOffsetX = CHARGE_NOTE_SCALE_OFFSET_X * widthRatio;
        var scaleX = (laneScale.x - chargeNoteScaleOffsetX) / laneScale.x;
        var scaleY = (time - startSeconds) * this.highSpeed.Value;
        return new Vector3(scaleX, scaleY);
    }

    protected Vector3 CalcLaneScale(Vector3 scale)
    {
        return new Vector3(scale.x * widthRatio, scale.y);
    }

    /// <summary>
    /// A lane width of 0.125 gives a margin of 0.0125 and scaleX = 0.9. The height is NOTE_SIZE_Y
    /// multiplied by the container's y scale and divided by the height of the NoteLanePanel, which
    /// is looked up by name on every call.
    /// </summary>
    protected Vector3 CalcNoteScale(Vector3 laneScale)
    {
        var noteScaleOffsetX = NOTE_SCALE_OFFSET_X * widthRatio;
        var scaleX = (laneScale.x - noteScaleOffsetX) / laneScale.x;

        var noteLanePanelHeight = GameObject.Find("NoteLanePanel").GetComponent<RectTransform>().sizeDelta.y;
        var noteHeight = this.gameObject.transform.localScale.y / noteLanePanelHeight * NOTE_SIZE_Y;
        return new Vector3(scaleX, noteHeight);
    }

    public virtual void Pause()
    {
        if (!isAutoScroll) return;
        isAutoScroll = false;
    }

    public virtual void Play()
    {
        if (isAutoScroll) return;
        isAutoScroll = true;
    }

    /// <summary>
    /// Destroys the children of each lane, which are the notes placed under them. The lanes
    /// themselves, as direct children of the container, remain.
    /// </summary>
    public virtual void RemoveAllNotes()
    {
        foreach (Transform laneContainer in this.gameObject.transform)
        {
            foreach (Transform lane in laneContainer)
            {
                Destroy(lane.gameObject);
            }
        }
    }

    /// <summary>
    /// Both values are derived from the same greenNum, so noteShownSeconds × highSpeed always
    /// equals 1.
    /// </summary>
    public void OnChangeGreenNum(int greenNum)
    {
        CalcNoteShownSeconds(greenNum);
        CalcHighSpeed(greenNum);
    }

    private void CalcNoteShownSeconds(int greenNum)
    {
        this.noteShownSeconds.Value = greenNum / BASE_GREEN_NUM;
    }

    protected void CalcHighSpeed(int greenNum)
    {
        // Integer greenNum 0 makes this float division produce positive infinity.
        this.highSpeed.Value = BASE_GREEN_NUM / greenNum;
    }
    public virtual void UpdatePosition()
    {
        // Scrolls by the seconds elapsed since playStartTime.
        UpdatePosition(timeKeeperScript.secondsFromStart - playStartTime);
    }

    public virtual void RefreshPosition()
    {
        // Reapplies the last scroll time, so a change to highSpeed or adjustSeconds takes effect
        // without advancing time.
        UpdatePosition(currentEnd);
    }

    float currentEnd = 0;
    /// <summary>
    /// A note at time t sits at local y t × highSpeed. With end 2, adjust 0 and highSpeed 5, the
    /// container moves to y -10, which brings the note at t = 2 to the parent's origin.
    /// </summary>
    protected virtual void UpdatePosition(float end)
    {
        currentEnd = end;
        var posY = (end + this.adjustSeconds.Value) * this.highSpeed.Value;
        var v = this.gameObject.transform.localPosition;
        this.gameObject.transform.localPosition = new Vector3(v.x, -posY, v.z);
    }

    /// <summary>
    /// Pairs a lane object with its separator. A shared SCRATCH2 entry holds the same references as
    /// SCRATCH1.
    /// </summary>
    protected class LaneAndSeparator : IDisposable
    {
        public GameObject lane { get; set; }
        public GameObject separator { get; set; }
        /// <summary>
        /// The raw scale before widthRatio is applied. Layout always rescales from this value.
        /// </summary>
        public Vector3 initialScale;

        public void Dispose()
        {
            Destroy(lane);
            Destroy(separator);
        }
    }

    protected class LaneNoteInfo
    {
        public float laneScaleX { get; set; }
        public GameObject notePrefab { get; set; }
        public GameObject chargeNotePrefab { get; set; }
        public GameObject outlinePrefab { get; set; }

        /// <summary>
        /// When set, InitLanes reuses the previous lane in the group instead of creating one.
        /// </summary>
        public bool isSameAsPrevLane = false;
    }

    /// <summary>
    /// The gap width in screen pixels. It is used both as a screen offset and as the width of the
    /// separator's sizeDelta.
    /// </summary>
    private static readonly int LANES_SPACER_SCALE_X = 8; // ピクセル指定
}
