/*
 * A draggable knob on a vertical time bar that scrubs through recorded inputs. While playing,
 * Update tracks the current time. A wheel scroll over the lane panel, or a drag, pauses and
 * scrolls the input lane, with the bar's full height standing for the clock time at which the
 * pause began. Play resumes the lane and puts the knob back at the bottom.
 */
using System;
using System.Collections.Generic;
using Kirurobo;
using UniRx;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class TimeBarKnobScript : MonoBehaviour, IDragHandler
{
    protected RectTransform rectTransform;
    protected RectTransform parentRectTransform;
    protected InputNoteLaneContainerScript noteLaneContainerScript;
    protected TimeKeeperScript timeKeeperScript;
    protected ConfigButtonScript configButtonScript;
    /// <summary>
    /// Hours, minutes, seconds and tenths.
    /// </summary>
    protected readonly string TIME_FORMAT = "hh\\:mm\\:ss\\.f";

    /// <summary>
    /// Seconds into the input lane currently shown; the base for each wheel step.
    /// </summary>
    protected float currentShowSeconds;
    protected float viewportTop;
    /// <summary>
    /// Clock time when Pause ran, and null while playing. OnDrag and SetLaneScroll use it as the
    /// bar's full length; both run only after Pause has set it.
    /// </summary>
    protected float? pauseSeconds;
    protected bool isPaused = false;
    public Text currentTimeText;
    public Text lastTimeText;
    public GameObject laneContentPanel;

    // Start is called before the first frame update
    protected virtual void Start()
    {
        rectTransform = GetComponent<RectTransform>();
        noteLaneContainerScript = FindObjectOfType<InputNoteLaneContainerScript>();
        timeKeeperScript = FindObjectOfType<TimeKeeperScript>();
        configButtonScript = FindObjectOfType<ConfigButtonScript>();
        parentRectTransform = gameObject.transform.parent.GetComponent<RectTransform>();
        Vector3 topPoint = Camera.main.ScreenToWorldPoint(new Vector3(0, 1f, 0));
        viewportTop = -topPoint.y;
    }

    protected virtual void Update()
    {
        // Without scrolling, only the displayed times are updated, and only while playing.
        var scroll = Input.GetAxis("Mouse ScrollWheel");
        if (scroll == 0)
        {
            if (!isPaused)
            {
                currentShowSeconds = timeKeeperScript.secondsFromStart - noteLaneContainerScript.playStartTime;
                lastTimeText.text = TimeSpan.FromSeconds(timeKeeperScript.secondsFromStart).ToString(TIME_FORMAT);
                currentTimeText.text = default(TimeSpan).ToString(TIME_FORMAT);
            }
            return;
        }

        if (configButtonScript.IsActive())
        {
            return;
        }

        var eventDataCurrentPosition = new PointerEventData(EventSystem.current);
        eventDataCurrentPosition.position = new Vector2(Input.mousePosition.x, Input.mousePosition.y);
        List<RaycastResult> results = new List<RaycastResult>();
        EventSystem.current.RaycastAll(eventDataCurrentPosition, results);

        // When the panel isn't hit, Find returns a default result with a null gameObject, so the
        // check fails and the scroll is ignored.
        var collider = results.Find(r => r.gameObject == laneContentPanel);
        if (!laneContentPanel.Equals(collider.gameObject))
        {
            return;
        }

        Pause();

        // Each wheel unit moves the view 2 seconds.
        float targetTime = currentShowSeconds + scroll * 2;
        SetLaneScroll(targetTime);
    }

    public bool IsPaused()
    {
        return isPaused;
    }

    /// <summary>
    /// Repeated calls are ignored, so pauseSeconds keeps its first value.
    /// </summary>
    public void Pause()
    {
        if (isPaused)
        {
            return;
        }
        isPaused = true;
        pauseSeconds = timeKeeperScript.secondsFromStart;

        noteLaneContainerScript.Pause();
    }

    public void Play()
    {
        if (!isPaused)
        {
            return;
        }
        isPaused = false;
        pauseSeconds = null;

        noteLaneContainerScript.Play();
        // Ratio 1 puts the knob at the bottom of the bar.
        SetPosition(1);
    }

    public virtual void OnDrag(PointerEventData e)
    {
        var parentHeight = parentRectTransform.rect.height;
        // Knob height is measured downward from the parent's top, and a drag that would leave the
        // parent is ignored.
        float knobY = -(rectTransform.localPosition.y + e.delta.y);
        if (knobY > parentHeight || knobY < 0)
        {
            return;
        }

        Pause();
        rectTransform.position += new Vector3(0, e.delta.y);

        // Example: parent height 200, knobY 50 and pauseSeconds 80 give 20 s.
        var targetEnd = (knobY / parentHeight) * (float)pauseSeconds;
        SetLaneScroll(targetEnd);
    }

    protected virtual void SetLaneScroll(float end)
    {
        // Seconds actually reached are used for both the knob and the label, so the knob reflects
        // where the lane stopped.
        var currentSeconds = noteLaneContainerScript.ScrollToTime(end, (float)pauseSeconds);
        SetPosition(currentSeconds / (float)pauseSeconds);

        this.currentShowSeconds = currentSeconds;
        currentTimeText.text = TimeSpan.FromSeconds(currentSeconds).ToString(TIME_FORMAT);
    }

    public virtual void SetPosition(float ratio)
    {
        var parentHeight = parentRectTransform.rect.height;
        // Ratio is clamped to 0–1, then mapped to y = −height × ratio.
        if (ratio > 1)
        {
            ratio = 1;
        }

        if (ratio < 0)
        {
            ratio = 0;
        }

        rectTransform.localPosition = new Vector3(rectTransform.localPosition.x, -parentHeight * ratio, rectTransform.localPosition.z);
    }
}
