/*
 * Keeps a BPM value read from a text field, clamped to 1..1000; Start reads the field once so bpm
 * is set before any edit.
 */
using UnityEngine;
using UnityEngine.UI;

public class BpmScript : MonoBehaviour
{
    private int MIN_NUM = 1;
    private int MAX_NUM = 1000;

    public InputField input;
    public int bpm { get; set; }

    void Start()
    {
        OnChangeBpm();
    }

    public void SetBpm(int bpm)
    {
        if (bpm < MIN_NUM)
        {
            bpm = MIN_NUM;
        }
        if (bpm > MAX_NUM)
        {
            bpm = MAX_NUM;
        }
        // The field is rewritten on every call, so typing 2000 shows 1000 and bpm becomes 1000.
        input.text = bpm.ToString();
        this.bpm = bpm;
    }

    /// <summary>
    /// Empty, non-numeric or out-of-range text falls back to MIN_NUM.
    /// </summary>
    public void OnChangeBpm()
    {
        SetBpm(int.TryParse(input.text, out var num) ? num : MIN_NUM);
    }
}
