/*
 * Keeps, for each play side, a log of which lanes were pressed at each input sample, plus press
 * counts per lane, and tracks which lanes in each of two lane groups currently have a held note.
 * AddInputHistory counts a lane only when it is not already held, so a continuous hold counts
 * once. Callers register held notes with AddInputtingNoteInfo and release them with
 * ApplyInputting. Start and end lookups walk the log outward from one entry while the lane stays
 * pressed, giving the span of a hold. The configured play side selects which log and counts are
 * used.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UniRx;

public class InputHistoryScript : MonoBehaviour
{
    private Dictionary<PlaySide, List<InputHistory>> inputHisotries = new Dictionary<PlaySide, List<InputHistory>>();
    private Dictionary<PlaySide, List<Dictionary<Lane, int>>> inputCounts = new Dictionary<PlaySide, List<Dictionary<Lane, int>>>();
    /// <summary>
    /// Exactly two groups exist, so any lanesIndex other than 0 or 1 throws.
    /// </summary>
    private List<Dictionary<Lane, InputtingNoteInfo>> inputtingNotes = new List<Dictionary<Lane, InputtingNoteInfo>>
    {
        new Dictionary<Lane, InputtingNoteInfo>(),
        new Dictionary<Lane, InputtingNoteInfo>(),
    };

    protected ConfigScript configScript;
    protected KeyConfigScript keyConfigScript;

    private void Start()
    {
        configScript = FindObjectOfType<ConfigScript>();
        keyConfigScript = FindObjectOfType<KeyConfigScript>();

        // Each side gets one count map per lane key map definition, so the list position of a map
        // matches the lanesIndex used elsewhere.
        Enum.GetValues(typeof(PlaySide)).Cast<PlaySide>().ToList().ForEach(playSide =>
        {
            inputHisotries.Add(playSide, new List<InputHistory>());
            inputCounts[playSide] = new List<Dictionary<Lane, int>>();
            keyConfigScript.laneKeyMapDefs[playSide].ForEach(laneKeyMap =>
            {
                var countMap = new Dictionary<Lane, int>();
                foreach (var lane in laneKeyMap.Keys)
                {
                    countMap[lane] = 0;
                }
                inputCounts[playSide].Add(countMap);
            });
        });

        // Held-note state belongs to the inputs of one side, so it is dropped whenever the play
        // side changes.
        configScript.playSide.Subscribe(_ =>
        {
            ClearInputting();
        });
    }

    public void AddInputHistory(float time, List<List<Lane>> inputKeys)
    {
        inputKeys.Select((keys, i) => (keys, i)).ToList().ForEach(pair =>
        {
            pair.keys.ForEach(lane =>
            {
                // A hold spanning several samples adds one count, provided the held state was
                // registered after its first sample.
                if (!IsInputting(pair.i, lane))
                {
                    // Throws KeyNotFoundException if the lane is not in that group's count map.
                    inputCounts[configScript.playSide.Value][pair.i][lane]++;
                }
            });
        });

        // The caller's list is stored by reference, so changing it later changes the stored
        // history.
        inputHisotries[configScript.playSide.Value].Add(new InputHistory { time = time, lanes = inputKeys });
    }

    public void ApplyInputting(List<List<Lane>> inputKeyLanes)
    {
        //押し直されているもの以外は押下終了として扱う
        inputKeyLanes.Select((inputKeys, i) => (inputKeys, i)).ToList().ForEach(pair =>
        {
            // Keys are copied first because removing from a dictionary while enumerating it
            // throws. Groups beyond the length of inputKeyLanes are left untouched.
            foreach (var laneName in inputtingNotes[pair.i].Keys.ToList().Where(laneName => !pair.inputKeys.Contains(laneName)))
            {
                inputtingNotes[pair.i].Remove(laneName);
            }
        });
    }

    public bool IsInputting(int lanesIndex, Lane lane)
    {
        return inputtingNotes[lanesIndex].ContainsKey(lane);
    }

    public void ClearInputting()
    {
        inputtingNotes.ForEach(inputtingMap => inputtingMap.Clear());
    }

    public InputtingNoteInfo GetInputtingNoteInfo(int lanesIndex, Lane lane)
    {
        // Throws if the lane is not held, so check IsInputting first.
        return inputtingNotes[lanesIndex][lane];
    }

    public void AddInputtingNoteInfo(int lanesIndex, Lane lane, InputtingNoteInfo info)
    {
        // Dictionary.Add throws on a duplicate lane, so a lane must be released before it is
        // registered again.
        inputtingNotes[lanesIndex].Add(lane, info);
    }

    public int GetInputCount(int lanesIndex, Lane lane)
    {
        var count = 0;
        // Lanes missing from the map return 0.
        inputCounts[configScript.playSide.Value][lanesIndex].TryGetValue(lane, out count);
        return count;
    }

    public float GetInputtingTime(float target, int lanesIndex, Lane lane)
    {
        // For example, with the lane pressed in entries at 1.0, 1.1 and 1.2 and target 1.1, the
        // start is 1.0, the end is 1.2 and the result is 0.2.
        return GetInputEndTime(target, lanesIndex, lane) - GetInputStartTime(target, lanesIndex, lane);
    }

    public float GetInputStartTime(float target, int lanesIndex, Lane lane)
    {
        // Matching uses exact float equality, so target should be a time read from a stored entry.
        // If nothing matches, the loop does not run and positive infinity is returned.
        var targetIndex = inputHisotries[configScript.playSide.Value].FindIndex(h => h.time == target);

        var time = float.PositiveInfinity;
        for (var i = targetIndex; i >= 0; i--)
        {
            var hist = inputHisotries[configScript.playSide.Value][i];

            if (!hist.lanes[lanesIndex].Contains(lane))
            {
                break;
            }
            time = hist.time;
        }

        return time;
    }

    public float GetInputEndTime(float target, int lanesIndex, Lane lane)
    {
        var hist = inputHisotries[configScript.playSide.Value];
        var targetIndex = hist.FindIndex(h => h.time == target);

        var time = 0f;
        for (var i = targetIndex; i < hist.Count(); i++)
        {
            var h = hist[i];

            if (!h.lanes[lanesIndex].Contains(lane))
            {
                break;
            }
            time = h.time;
        }

        return time;
    }

    public List<InputHistory> GetHistoryList(float start, float end)
    {
        // Both bounds are inclusive, and a new list is returned.
        return inputHisotries[configScript.playSide.Value].Where(history => history.time >= start && history.time <= end).ToList();
    }
}
