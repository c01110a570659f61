/*
 * Drives one note on a lane: it waits until its renderer is first visible, then destroys itself
 * and its outline once it leaves view. Each frame it places an optional UI outline under the note
 * in screen space. On hover it shows the shared tooltip from ConfigButtonScript with the note's
 * start time and the input time InputHistoryScript reports for that time, lane index and key. key,
 * lanesIndex, time, outline and mainCamera are set from outside before use.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class NoteScript : MonoBehaviour
{
    private string START_TIME_FORMAT = @"hh\:mm\:ss\.ff";
    private string CHARGE_TIME_FORMAT = "{0:0.000}s";

    // 画面内外判定
    private bool isEnabled = false;
    private Renderer noteRenderer;
    private RectTransform rectTransform;
    // レーン判定
    public Lane key { get; set; }
    public int lanesIndex { get; set; }
    // 表示時間判定
    public float time { get; set; }
    // Hover時アウトライン表示
    public GameObject outline { get; set; }
    public Camera mainCamera { get; set; }
    private ConfigButtonScript configButtonScript;
    protected InputHistoryScript inputHistoryScript;

    void Start()
    {
        // 画面内外判定
        noteRenderer = GetComponent<Renderer>();
        rectTransform = GetComponent<RectTransform>();

        configButtonScript = FindObjectOfType<ConfigButtonScript>();
        inputHistoryScript = FindObjectOfType<InputHistoryScript>();

        UpdateOutline();
    }

    void Update()
    {
        // 画面内外判定
        if (!isEnabled && noteRenderer.isVisible)
        {
            // Visibleになったら動作を開始
            isEnabled = true;
        }

        UpdateOutline();

        // 動作開始中にVisibleじゃなくなったら削除
        if (isEnabled && !noteRenderer.isVisible)
        {
            DestroyNote();
        }
    }

    protected virtual void DestroyNote()
    {
        Destroy(gameObject);
        if (outline == null)
        {
            return;
        }
        // The outline is a separate UI object, so it is destroyed along with the note.
        Destroy(outline.GetComponent<RectTransform>().gameObject);
    }

    protected virtual void UpdateOutline()
    {
        if (outline == null)
        {
            return;
        }

        // レーン位置に合わせたアウトライン更新
        var newPosition = mainCamera.WorldToScreenPoint(gameObject.transform.position) - new Vector3(0, 120, 0);
        outline.GetComponent<RectTransform>().anchoredPosition = newPosition;

        var screenOrigin = mainCamera.ScreenToWorldPoint(new Vector3(0, 0, 0));
        // Adding the world position of the screen origin to the note's scale and projecting it
        // gives the note's size in pixels; one pixel is added on each axis.
        Vector2 sizeDelta = mainCamera.WorldToScreenPoint(gameObject.transform.lossyScale + screenOrigin);
        outline.GetComponent<RectTransform>().sizeDelta = sizeDelta + new Vector2(1, 1);
    }

    void OnMouseEnter()
    {
        var height = gameObject.transform.lossyScale.y / 2;
        var centerPosition = gameObject.transform.position + new Vector3(0, height, 0);
        // The tooltip is shifted 1.6 world units toward the centre: right for notes at negative x,
        // left otherwise.
        var horizonOffset = new Vector3(gameObject.transform.position.x < 0 ? 1.6f : -1.6f, 0, 0);
        var screenPosition = RectTransformUtility.WorldToScreenPoint(mainCamera, centerPosition + horizonOffset);
        var tooltip = configButtonScript.GetTooltip();
        tooltip.SetActive(true);
        tooltip.transform.position = screenPosition;
        // For time 75.5 and an input time of 0.25, the tooltip reads "00:01:15.50" then "0.250s".
        tooltip.GetComponentInChildren<Text>().text = TimeSpan.FromSeconds(time).ToString(START_TIME_FORMAT) + "\n"
            + string.Format(CHARGE_TIME_FORMAT, inputHistoryScript.GetInputtingTime(time, lanesIndex, key));
    }

    void OnMouseExit()
    {
        configButtonScript.GetTooltip().SetActive(false);
    }

}
