using UnityEngine;
using UnityEngine.UI;

public class RepeatCountScript : MonoBehaviour
{
    private int MIN_NUM = 1;
    private int MAX_NUM = 100;

    public InputField input;
    public int repeatCount { get; set; }

    void Start()
    {
        OnChangeRepeatCount();
    }

    /// <summary>
    /// Clamps to 1..100 and rewrites the field only when the value was out of range or unreadable.
    /// </summary>
    public void OnChangeRepeatCount()
    {
        if (!int.TryParse(input.text, out var repeatCount))
        {
            repeatCount = MIN_NUM;
            input.text = repeatCount.ToString();
        }
        if (repeatCount < MIN_NUM)
        {
            repeatCount = MIN_NUM;
            input.text = repeatCount.ToString();
        }
        if (repeatCount > MAX_NUM)
        {
            repeatCount = MAX_NUM;
            input.text = repeatCount.ToString();
        }
        this.repeatCount = repeatCount;
    }
}
