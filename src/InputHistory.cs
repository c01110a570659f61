/*
 * Holds a float time value paired with nested lists of Lane objects.
 */
using System.Collections.Generic;

public class InputHistory
{
    public float time {
        get;
        set;
    }

    public List<List<Lane>> lanes {
        get;
        set;
    }

    /// <summary>
    /// Sets nothing, so lanes stays null and time stays 0 until assigned.
    /// </summary>
    public InputHistory()
    {
    }
}
