using System.IO;
using Newtonsoft.Json;

public class ConfigIO {
    private static readonly string FILE_PATH = Path.Combine(Constants.CONFIG_DIR, "config.json");
    
    public static void Populate(ConfigScript config) {
        // Without a file, the config keeps its current values.
        if (!File.Exists(FILE_PATH)) return;
        using (var sr = new StreamReader(FILE_PATH)) {
            var json = sr.ReadToEnd();
            // Only members present in the JSON are overwritten.
            JsonConvert.PopulateObject(json, config);
        }
    }
    public static void Write(string configJson) {
        Directory.CreateDirectory(Path.GetDirectoryName(FILE_PATH));
        // Creates the directory first; any existing file is replaced.
        using (var sw = new StreamWriter(FILE_PATH)) {
            sw.WriteLine(configJson);
        }
    }
}
