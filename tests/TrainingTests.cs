/*
 * Checks training mode. Open starts a scene with a chosen replacement-sites folder and turns
 * TrainingToggle on. The main test follows a link to a chart, repeats it and reads notes, bar
 * lines and counters back from TrainingNoteLaneContainerScript and BrowserScript. Note times and
 * lengths are recovered by dividing local y positions and scales by highSpeed. Other tests cover
 * stop, seek and replay, the status message, staying on the chart site, and field clamping.
 * Buttons returns the interactable flags of Start, Stop and Replay as one tuple.
 */
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;
using ZenFulcrum.EmbeddedBrowser;
using Xunit;

public class TrainingTests
{
    const string SCORE = "https://textage.cc/score/9/train.html?1A00";

    static Host Open(string sites = "pages")
    {
        // The sites folder decides which canned pages the embedded browser gets. The default
        // folder has no status answer.
        var host = TestScene.Start(sites: sites);
        host.Run("toggle TrainingToggle on");
        host.Run("wait 0.1");
        return host;
    }

    static string Text(string name) => TestScene.Get<Text>(name).text;
    static (bool, bool, bool) Buttons() => (TestScene.Get<Button>("Start").interactable, TestScene.Get<Button>("Stop").interactable, TestScene.Get<Button>("Replay").interactable);

    [Fact]
    public void AScorePageIsDrawnAsManyTimesAsRepeatedWithItsBarsMeasuresAndRepeats()
    {
        var host = Open();
        host.Run("click Ok");
        host.Run("link Browser Test chart [A]");
        host.Run("wait 0.1");
        // Following the chart link sets Bpm to 120, and only Start is enabled.
        Assert.Equal("120", TestScene.Get<InputField>("Bpm").text);
        Assert.Equal((true, false, false), Buttons());
        host.Run("type RepeatCount 2");
        host.Run("click Start");
        host.Run("wait 0.1");

        var lanes = UnityEngine.Object.FindObjectOfType<TrainingNoteLaneContainerScript>();
        var hs = lanes.highSpeed.Value;
        // Each note becomes its name, its lane's x, its time, and its length (charge notes only).
        // The list is sorted by time, then name.
        var notes = lanes.GetComponentsInChildren<SpriteRenderer>().Where(r => r.name.EndsWith("Note")).Select(r => r.transform)
            .Select(n => (n.name, n.parent.localPosition.x, time: MathF.Round(n.localPosition.y / hs, 2), length: n.name.Contains("Charge") ? MathF.Round(n.localScale.y / hs, 2) : 0))
            .OrderBy(n => n.time).ThenBy(n => n.name).ToList();
        float Lane(string noteName, float time) => notes.Single(n => n.name == noteName && n.time == time).x;
        // The second repeat is the first shifted by 4 s, for example 1.5 → 5.5. The entries at
        // 1.72 and 2.84 are charge ends: 1.5 + 0.22 and 2.5 + 0.34.
        Assert.Equal(new[] { 0, 1, 1.5f, 1.5f, 1.72f, 2.5f, 2.5f, 2.84f, 3.5f, 4, 5, 5.5f, 5.5f, 5.72f, 6.5f, 6.5f, 6.84f, 7.5f }, notes.Select(n => n.time));
        Assert.Equal(new[] { 0.22f, 0.34f, 0.22f, 0.34f }, notes.Where(n => n.length > 0).Select(n => n.length));
        Assert.Equal("Scratch1Note", notes[1].name);
        Assert.Equal(new[] { "BlackNote", "BlackNote" }, new[] { notes[0].name, notes[8].name });
        Assert.True(Lane("BlackNote", 0) < Lane("BlackNote", 3.5f) && Lane("BlackNote", 3.5f) < Lane("WhiteNote", 2.5f));
        // The end of the hold at 2.5 is a WhiteNote in the same lane as its start.
        Assert.Equal(Lane("WhiteNote", 2.5f), Lane("WhiteNote", 2.84f));
        var bars = lanes.barLineContainer.transform.Cast<Transform>().Select(b => (b.name, MathF.Round(b.localPosition.y / hs, 2))).OrderBy(b => b.Item2).ToList();
        // At 120 BPM bars come every 2 s. Each repeat closes with a LastBarLine, so at 4 a
        // LastBarLine ends the first repeat and a BarLine starts the second.
        Assert.Equal(new[] { ("BarLine", 0f), ("BarLine", 2f), ("BarLine", 4f), ("LastBarLine", 4f), ("BarLine", 6f), ("LastBarLine", 8f) }, bars.OrderBy(b => b.Item2).ThenBy(b => b.name != "BarLine"));

        var browser = UnityEngine.Object.FindObjectOfType<BrowserScript>();
        // The countdown reads 3, 2 and Start! over the first three seconds and is empty after the
        // fourth.
        Assert.Equal("3", Text("CountDown"));
        host.Run("wait 1");
        Assert.Equal("2", Text("CountDown"));
        host.Run("wait 2");
        Assert.Equal("Start!", Text("CountDown"));
        host.Run("wait 1");
        Assert.Equal("", Text("CountDown"));
        // Chart time t maps to the clock as playStartTime plus noteShownSeconds plus t.
        float Chart(float t) => browser.playStartTime + lanes.noteShownSeconds.Value + t;
        // With 2 s measures and 4 s repeats, t=3 is measure 2 of repeat 1 and t=5 is measure 1 of
        // repeat 2.
        Assert.Equal((1, 1), (browser.GetMeasures(Chart(1)), browser.GetRepeats(Chart(1))));
        Assert.Equal((2, 1), (browser.GetMeasures(Chart(3)), browser.GetRepeats(Chart(3))));
        Assert.Equal((1, 2), (browser.GetMeasures(Chart(5)), browser.GetRepeats(Chart(5))));
        Assert.Equal((2, 2), (browser.GetMeasures(Chart(7.9f)), browser.GetRepeats(Chart(7.9f))));
        host.Run("wait 2.5");
        Assert.Equal(("00:02", "00:08", "2", "2", "1", "2"), (Text("TrainingCurrentTime"), Text("TrainingLastTime"), Text("CurrentMeasure"), Text("Measure"), Text("CurrentRepeat"), Text("Repeat")));
        Assert.True(TestScene.Get<Button>("Stop").interactable);
        // After the chart ends, Start and Replay are enabled again, Stop is not, and the time is
        // back at 00:00.
        host.Run("wait 7");
        Assert.Equal((true, false, true), Buttons());
        Assert.Equal("00:00", Text("TrainingCurrentTime"));
    }

    [Fact]
    public void StopRewindsTheWheelSeeksAndReplayPlaysAgain()
    {
        var host = Open();
        host.Run("click Ok");
        host.Run("link Browser Test chart [A]");
        host.Run("click Start");
        host.Run("wait 5");
        host.Run("click Stop");
        Assert.Equal(((true, false, true), "00:00"), (Buttons(), Text("TrainingCurrentTime")));
        // While stopped, scrolling by 3 seeks to 3 s, which is measure 2.
        host.Run("scroll NoteLanePanel 3");
        Assert.Equal(("00:03", "2"), (Text("TrainingCurrentTime"), Text("CurrentMeasure")));
        host.Run("click Replay");
        // Replay disables Start and Replay and enables only Stop.
        Assert.Equal((false, true, false), Buttons());
        host.Run("click Stop");
        Assert.Equal("00:00", Text("TrainingCurrentTime"));
    }

    [Fact]
    public void TheStatusServerUnreachableShowsTheErrorAndAnAnswerItsMessage()
    {
        Open();
        // With the default folder the status server cannot be reached, so its URL is shown in the
        // error.
        Assert.StartsWith("Cannot resolve destination host\nURL: https://status.example/files/", Text("ErrorMessage"));

        var sites = Path.Combine(Path.GetTempPath(), "status-test-" + Environment.ProcessId);
        // The private STATUS_JSON address is read by reflection. The answer file is placed under
        // host name plus path, so the replacement folder serves it.
        var status = new Uri((string)typeof(BrowserScript).GetField("STATUS_JSON", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null));
        var file = Path.Combine(sites, status.Host + status.AbsolutePath);
        Directory.CreateDirectory(Path.GetDirectoryName(file));
        File.WriteAllText(file, "{\"status\": true, \"message\": \"Closed for repairs\"}");
        Open(sites);
        Assert.Contains("text ErrorMessage: \"Closed for repairs\"", Host.Show());
    }

    [Fact]
    public void ThePageStaysOnTheChartSiteAndGoesBackAndForward()
    {
        var host = Open();
        // The URL box is locked until Ok is clicked.
        Assert.False(TestScene.Get<InputField>("UrlInput").interactable);
        host.Run("click Ok");
        var browser = TestScene.Get<Browser>("Browser");
        Assert.Equal(("https://textage.cc", false), (browser.Url, browser.CanGoBack));
        // A link to another site leaves the browser on the chart site, though a back step is
        // recorded. A typed outside address is ignored too.
        host.Run("link Browser Elsewhere");
        host.Run("wait 0.1");
        Assert.Equal(("https://textage.cc", true), (browser.Url, browser.CanGoBack));
        host.Run("type UrlInput https://elsewhere.example/");
        host.Run("wait 0.1");
        Assert.Equal("https://textage.cc", browser.Url);
        host.Run($"type UrlInput {SCORE}");
        host.Run("wait 0.1");
        host.Run("click Back");
        host.Run("wait 0.1");
        // Start is enabled only on a score page: off after Back, on again after Forward.
        Assert.Equal(("https://textage.cc", false), (browser.Url, TestScene.Get<Button>("Start").interactable));
        host.Run("click Forward");
        host.Run("wait 0.1");
        Assert.Equal((SCORE, true), (browser.Url, TestScene.Get<Button>("Start").interactable));
    }

    [Fact]
    public void TrainingFieldsClampAndSetTheirViews()
    {
        var host = Open();
        (string field, string typed, string shown)[] cases =
            { ("RepeatCount", "0", "1"), ("RepeatCount", "101", "100"), ("Bpm", "0", "1"), ("Bpm", "1001", "1000"), ("Bpm", "", "1"), ("JudgeAdjust", "", "0") };
        foreach (var (field, typed, shown) in cases)
        {
            host.Run($"type {field} {typed}");
            Assert.Equal(shown, TestScene.Get<InputField>(field).text);
        }
        var input = UnityEngine.Object.FindObjectOfType<InputNoteLaneContainerScript>();
        host.Run("type JudgeAdjust 250");
        // JudgeAdjust is in milliseconds, so 250 becomes 0.25 s.
        Assert.Equal(0.25f, input.adjustSeconds.Value);
        var seconds = UnityEngine.Object.FindObjectOfType<TimeKeeperScript>().secondsFromStart - input.playStartTime;
        // The lane container sits at -(elapsed + adjust) × highSpeed, so the adjustment moves
        // every note as if 0.25 s had passed.
        Assert.Equal(-(seconds + 0.25f) * input.highSpeed.Value, input.transform.localPosition.y, 3);
        host.Run("type Sudden 250");
        var (sudden, lanes) = (TestScene.Get<RectTransform>("SuddenPanel"), TestScene.Get<RectTransform>("NoteLanePanel"));
        // Sudden 250 covers the top quarter of the note lane panel: a quarter of its height, with
        // the top edges aligned.
        Assert.Equal(lanes.sizeDelta.y / 4, sudden.sizeDelta.y, 2);
        Assert.Equal(lanes.position.y + lanes.sizeDelta.y / 2, sudden.position.y + sudden.sizeDelta.y / 2, 2);
    }
}
