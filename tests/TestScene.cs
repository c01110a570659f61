using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>Starts the program's scene as a user would, in a working directory of the test's own.</summary>
public static class TestScene
{
    // KeyConfigScript keeps its bindings in one static map; each test starts from the defaults.
    static readonly string defaultBindings = KeyConfigConverter.ToJson(new KeyConfigScript());

    static readonly string dir = Path.Combine(Path.GetTempPath(), "scene-test-" + Environment.ProcessId);

    public static void NewWorkingDirectory()
    {
        if (Directory.Exists(dir)) Directory.Delete(dir, true);
        Directory.CreateDirectory(dir);
        Directory.SetCurrentDirectory(dir);
        var defs = new KeyConfigScript().laneKeyMapDefs;
        foreach (var pair in KeyConfigConverter.ToLaneKeyMaps(defaultBindings)) defs[pair.Key] = pair.Value;
    }

    /// <summary>
    /// A host on a freshly loaded scene that has run its first frame; keepDirectory restarts on the
    /// saved files, sites names the replacement sites' folder.
    /// </summary>
    public static Host Start(bool keepDirectory = false, string sites = "sites")
    {
        if (!keepDirectory) NewWorkingDirectory();
        ZenFulcrum.EmbeddedBrowser.ReplacementSites.folder = Path.Combine(AppContext.BaseDirectory, sites);
        var host = new Host(new StringWriter());
        SceneBuilder.Load();
        Engine.Frame();
        return host;
    }

    public static T Get<T>(string address) where T : Component => Host.Find(address).GetComponent<T>();
}
