/*
 * Covers the remaining scene features: note tooltips, the close and link buttons, the time bar's
 * pointer fade, ActionTimer and a demo page that spawns a ball. Each test starts its own scene
 * with TestScene.Start and drives it by host commands. Application.openURL is replaced with a list
 * collector, so link clicks are checked without opening anything. The ActionTimer test builds its
 * own timer object and records each action's name with the clock's secondsFromStart, so both order
 * and timing can be checked.
 */
using UnityEngine;
using UnityEngine.Events;
using ZenFulcrum.EmbeddedBrowser;
using Xunit;

public class RestTests
{
    [Fact]
    public void HoveringANoteShowsItsPressTimeAndHoldInTheTooltip()
    {
        var host = TestScene.Start();
        host.Run("button 1 1 down");
        host.Run("hover WhiteNote"); // in the frame the note appears, after its Start
        Assert.NotNull(GameObject.Find("Tooltip"));
        host.Run("wait 0.28");
        Assert.Null(GameObject.Find("Tooltip")); // the note scrolled away from the still pointer
        host.Run("button 1 1 up");
        host.Run("hover WhiteChargeNote");
        var tooltip = GameObject.Find("Tooltip");
        var note = Host.Find("WhiteChargeNote").GetComponent<NoteScript>();
        // The tooltip's first line is the note's press time, and its second line is the hold
        // length with three decimals.
        Assert.Equal("00:00:00.02\n0.300s", TestScene.Get<UnityEngine.UI.Text>("TooltipText").text);
        Assert.Equal(0.03f, note.time, 3);
        // A note left of the centre gets its tooltip on its right.
        var expected = Camera.main.WorldToScreenPoint(note.transform.position + new Vector3(1.6f, note.transform.lossyScale.y / 2, 0));
        // The expected point is 1.6 world units right of the note's centre, at its top edge (half
        // its height above the centre).
        Assert.Equal(expected.x, tooltip.transform.position.x, 1);
        Assert.InRange(tooltip.transform.position.y - expected.y, 0, 25); // the note has scrolled one frame since
        host.Run("hover none");
        Assert.Null(GameObject.Find("Tooltip"));

        // After switching to DP, a 0.3 s hold on the second side's binding also reports 0.300s.
        host.Run("click ConfigButton");
        host.Run("toggle PlaySideDP on");
        host.Run("click ConfigButton");
        host.Run("button 2 1 down");
        host.Run("wait 0.3");
        host.Run("button 2 1 up");
        host.Run("hover WhiteChargeNote");
        Assert.EndsWith("\n0.300s", TestScene.Get<UnityEngine.UI.Text>("TooltipText").text);
    }

    [Fact]
    public void CloseEndsTheProgramAndTheLinkOpensItsUrl()
    {
        var host = TestScene.Start();
        var opened = new List<string>();
        // Link clicks are collected here instead of opening a browser.
        Application.openURL = opened.Add;
        host.Run("click LinkButton");
        Assert.Equal(new[] { "https://example.com/" }, opened);
        // host.quit becomes true only after the close button, not after the link.
        Assert.False(host.quit);
        host.Run("click CloseButton");
        Assert.True(host.quit);
    }

    [Fact]
    public void TheTimeBarShowsOnlyWhileThePointerIsOverTheUi()
    {
        var host = TestScene.Start();
        var timeBar = TestScene.Get<CanvasGroup>("TimeBar");
        host.Run("pointer ui");
        // blocksRaycasts follows alpha, so the hidden bar does not catch clicks.
        Assert.Equal((1f, true), (timeBar.alpha, timeBar.blocksRaycasts));
        host.Run("pointer none");
        Assert.Equal((0f, false), (timeBar.alpha, timeBar.blocksRaycasts));
    }

    [Fact]
    public void AnActionTimerRunsItsActionsOnceInOrderForAPlayer()
    {
        var host = TestScene.Start();
        var clock = UnityEngine.Object.FindObjectOfType<TimeKeeperScript>();
        var done = new List<(string, float)>();
        // Each recorded entry pairs the action's name with the clock time when it ran.
        UnityEvent Record(string name)
        {
            var e = new UnityEvent();
            e.AddListener(() => done.Add((name, clock.secondsFromStart)));
            return e;
        }
        // A Collider is added because the timer is started by trigger commands. A non-player
        // collider (Crate) starts nothing even after 2 s.
        var timer = new GameObject("Timer", typeof(Collider), typeof(ActionTimer)).GetComponent<ActionTimer>();
        timer.thingsToDo = new[] { new ActionTimer.TimedAction { delay = 0.5f, action = Record("first") }, new ActionTimer.TimedAction { delay = 1, action = Record("second") } };
        host.Run("trigger Timer Crate");
        host.Run("wait 2");
        Assert.Empty(done);
        var start = clock.secondsFromStart;
        // Two player triggers in a row still run each action only once. The delays add up: the
        // first runs at 0.5 s and the second at 0.5 + 1 = 1.5 s.
        host.Run("trigger Timer Player");
        host.Run("trigger Timer Player");
        host.Run("wait 2");
        Assert.Equal(new[] { "first", "second" }, done.Select(d => d.Item1));
        Assert.Equal(0.5f, done[0].Item2 - start, 1);
        Assert.Equal(1.5f, done[1].Item2 - start, 1);
    }

    [Fact]
    public void AWindowOpenedByTheDemoPageSpawnsABallWithItsOwnBrowser()
    {
        var host = TestScene.Start();
        // About 1.6 s after the player trigger, a Sphere exists with its own Browser on the
        // window's page, a Rigidbody, scale 0.5 and height about 2.
        host.Run("trigger DemoTimer Player");
        host.Run("wait 1.6");
        var ball = GameObject.Find("Sphere");
        Assert.Equal("https://demo.example/window.html", ball.GetComponent<Browser>().Url);
        Assert.True(ball.GetComponent<Rigidbody>());
        Assert.Equal(new Vector3(0.5f, 0.5f, 0.5f), ball.transform.localScale);
        Assert.Equal(2, ball.transform.position.y, 1);
    }
}
