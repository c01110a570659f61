/*
 * Loads and saves lane key mappings as JSON in key-config.json under the config directory,
 * converting through KeyConfigConverter in both directions.
 */
using System.Collections.Generic;
using System.IO;

public class KeyConfigIO
{
    private static readonly string FILE_PATH = Path.Combine(Constants.CONFIG_DIR, "key-config.json");

    public static void Populate(KeyConfigScript config)
    {
        // Without a saved file the current mappings stay untouched; with one, only the play sides
        // present in the file are replaced.
        if (!File.Exists(FILE_PATH))
        {
            return;
        }
        using (StreamReader sr = new StreamReader(FILE_PATH))
        {
            Dictionary<PlaySide, List<LaneKeyMap>> laneKeyMaps = KeyConfigConverter.ToLaneKeyMaps(sr.ReadToEnd());
            foreach(PlaySide playSide in laneKeyMaps.Keys)
            {
                config.laneKeyMapDefs[playSide] = laneKeyMaps[playSide];
            }
        }
    }

    public static void Write(KeyConfigScript config)
    {
        string json = KeyConfigConverter.ToJson(config);
        // The directory is created first, and then the file is overwritten in full.
        Directory.CreateDirectory(Path.GetDirectoryName(FILE_PATH));
        using (StreamWriter sw = new StreamWriter(FILE_PATH))
        {
            sw.WriteLine(json);
        }
    }
}
