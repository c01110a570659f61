/*
 * Converts between JSON text and the per-play-side lists of lane key maps that
 * KeyConfigScript.laneKeyMapDefs holds.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

public static class KeyConfigConverter
{
    public static Dictionary<PlaySide, List<LaneKeyMap>> ToLaneKeyMaps(string mapJson)
    {
        return JsonConvert.DeserializeObject<Dictionary<PlaySide, List<LaneKeyMap>>>(mapJson);
    }

    public static string ToJson(KeyConfigScript config)
    {
        return JsonConvert.SerializeObject(config.laneKeyMapDefs, Formatting.Indented);
    }
}
