using Newtonsoft.Json;

public static class ConfigConverter {
    public static string ToJson(ConfigScript config) {
        // Indented JSON; ConfigScript's own Json attributes decide which members appear.
        return JsonConvert.SerializeObject(config, Formatting.Indented);
    }
}
