/*
 * Checks the config panel: opening and closing, play-side layout, field clamping, values derived
 * from fields, window size, transparency and guide line, resizing, the update interval, and
 * delayed saving and loading of config.json. Each typed value is clamped or replaced and written
 * back into its field, so the tests read the field text after each entry. Shown relies on
 * GameObject.Find, which finds only active objects, so a hidden panel counts as not shown. The
 * save test relies on timing: a save happens only after a quiet second with the panel open.
 */
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class SettingsTests
{
    static string Text(string address) => TestScene.Get<InputField>(address).text;
    static bool Shown(string name) => GameObject.Find(name) != null;

    [Fact]
    public void TheConfigButtonOpensAndClosesThePanelAndClosingShutsTheKeyConfig()
    {
        var host = TestScene.Start();
        Assert.False(Shown("ConfigPanel"));
        host.Run("click ConfigButton");
        host.Run("click KeyConfigButton");
        Assert.True(Shown("ConfigPanel") && Shown("KeyConfigPanel"));
        host.Run("click ConfigButton");
        // Closing the config panel also closes the key config panel, and reopening config does not
        // bring key config back.
        Assert.False(Shown("ConfigPanel") || Shown("KeyConfigPanel"));
        host.Run("click ConfigButton");
        Assert.False(Shown("KeyConfigPanel"));
    }

    [Fact]
    public void ThePlaySideLaysOutTheLanesCountPanelsAndBindings()
    {
        var host = TestScene.Start();
        // Reads the world x of the first active object with that note name.
        float X(string note) => Host.Find(note).transform.position.x;
        host.Run("click ConfigButton");
        host.Run("toggle PlaySide2P on");
        host.Run("button 1 1 down");
        host.Run("axis 1 X 3000");
        host.Run("wait 0.1");
        // With 2P, the scratch lane lies right of the key lanes and only the 2P panel is shown.
        // The axis move counts once on SCRATCH2.
        Assert.True(X("Scratch2Note") > X("WhiteNote"));
        Assert.True(Shown("2P") && !Shown("1P"));
        Assert.Equal("1", TestScene.Get<Text>("SCRATCH2/Count").text);

        host.Run("button 1 1 up");
        // DP shows both panels and a 800-pixel-wide window. A press of the second side's key
        // counts on 2P/KEY1 and not on 1P/KEY1.
        host.Run("toggle PlaySideDP on");
        host.Run("button 2 1 down");
        host.Run("wait 0.1");
        Assert.True(Shown("2P") && Shown("1P"));
        Assert.Equal("1", TestScene.Get<Text>("2P/KEY1/Count").text);
        Assert.Equal("0", TestScene.Get<Text>("1P/KEY1/Count").text);
        Assert.Equal(800, Screen.width);
        Assert.True(X("WhiteNote") > 0);
    }

    [Fact]
    public void EachFieldClampsAndFallsBack()
    {
        var host = TestScene.Start();
        host.Run("click ConfigButton");
        (string field, string typed, string shown)[] cases =
        {
            ("GreenNum", "x", "100"), ("GreenNum", "50", "100"),
            ("WhiteNum", "-1", "0"), ("WhiteNum", "900", "800"), ("WhiteNum", "x", "0"),
            ("KeyChargeTime", "-5", "0"), ("KeyChargeTime", "350", "350"), ("ScratchChargeTime", "x", "0"),
        };
        // Clamping per case: GreenNum has a floor of 100, and text that is not a number becomes
        // 100. WhiteNum runs from 0 to 800, and bad text becomes 0. Charge times have a floor of 0
        // and keep 350, and bad text becomes 0.
        foreach (var (field, typed, shown) in cases)
        {
            host.Run($"type {field} {typed}");
            Assert.Equal(shown, Text(field));
        }
        var config = UnityEngine.Object.FindObjectOfType<ConfigScript>();
        Assert.Equal(100, config.greenNum.Value);
        // The 350 typed into KeyChargeTime is read as milliseconds, so it becomes 0.35 s.
        Assert.Equal(0.35f, UnityEngine.Object.FindObjectOfType<InputNoteLaneContainerScript>().minKeyInputtingSeconds);

        // Auto lane size is turned off so the lane size fields accept input.
        host.Run("toggle LaneSizeAutoToggle off");
        // Width and height both run from 300 to 1920. Bad text falls back to 400 for width and 300
        // for height, not to the last value.
        foreach (var (typed, width, height) in new[] { ("200", "300", "300"), ("2500", "1920", "1920"), ("x", "400", "300") })
        {
            host.Run($"type LaneWidth {typed}");
            host.Run($"type LaneHeight {typed}");
            Assert.Equal((width, height), (Text("LaneWidth"), Text("LaneHeight")));
        }
    }

    [Fact]
    public void GreenAndWhiteNumbersSetTheViewAndTheWindow()
    {
        var host = TestScene.Start();
        var lanes = UnityEngine.Object.FindObjectOfType<InputNoteLaneContainerScript>();
        host.Run("click ConfigButton");
        host.Run("type GreenNum 1200");
        // GreenNum 1200 gives 2 s of shown notes at high speed 0.5.
        Assert.Equal((2f, 0.5f), (lanes.noteShownSeconds.Value, lanes.highSpeed.Value));
        host.Run("type WhiteNum 500");
        // WhiteNum 500 gives a 400-pixel-wide window. Its height is 336 plus the button and footer
        // bars.
        Assert.Equal((400, 336 + SceneBuilder.BUTTONS_HEIGHT + SceneBuilder.FOOTER_HEIGHT), (Screen.width, Screen.height));
        host.Run("toggle PlaySideDP on");
        // DP doubles the width to 800.
        Assert.Equal(800, Screen.width);
        host.Run("toggle LaneSizeAutoToggle off");
        host.Run("type WhiteNum 100");
        // With auto size off, WhiteNum is locked and keeps 500, and LaneHeight becomes editable.
        Assert.Equal("500", Text("WhiteNum"));
        Assert.False(TestScene.Get<InputField>("WhiteNum").interactable);
        Assert.True(TestScene.Get<InputField>("LaneHeight").interactable);
    }

    [Fact]
    public void TransparentModeAndTheGuideLine()
    {
        var host = TestScene.Start();
        float Alpha(string name) => TestScene.Get<CanvasGroup>(name).alpha;
        host.Run("click ConfigButton");
        host.Run("toggle TransparentToggle on");
        host.Run("toggle GuideLineToggle on");
        // Transparent mode hides the lane separators and the container sprite and shows the note
        // outlines. The guide line shows when its toggle is on.
        Assert.Equal((0f, 1f, 1f), (Alpha("LaneSeparatorPanel"), Alpha("NoteOutlinePanel"), Alpha("GuideLine")));
        Assert.Equal(0, TestScene.Get<SpriteRenderer>("InputNoteLaneContainerParent").color.a);
        // Losing app focus hides the footer and buttons only in transparent mode. With it off they
        // stay at alpha 1.
        host.Run("focusapp off");
        Assert.Equal((0f, 0f), (Alpha("Footer"), Alpha("Buttons")));
        host.Run("focusapp on");
        Assert.Equal((1f, 1f), (Alpha("Footer"), Alpha("Buttons")));

        host.Run("toggle TransparentToggle off");
        host.Run("toggle GuideLineToggle off");
        host.Run("focusapp off");
        Assert.Equal((1f, 0f, 0f), (Alpha("LaneSeparatorPanel"), Alpha("NoteOutlinePanel"), Alpha("GuideLine")));
        Assert.Equal((1f, 1f), (Alpha("Footer"), Alpha("Buttons")));
    }

    [Fact]
    public void ResizingTheWindowMovesTheLaneSizeFieldsAndTheSliderSetsTheStep()
    {
        var host = TestScene.Start();
        host.Run("click ConfigButton");
        host.Run("resize 640 500");
        // A 640x500 window sets lane width 640 and lane height 400.
        Assert.Equal(("640", "400"), (Text("LaneWidth"), Text("LaneHeight")));
        host.Run("slide UpdateInterval 16.7");
        // 16.7 ms is cut to whole milliseconds, so the label shows 16ms and fixedDeltaTime is
        // 0.016.
        Assert.Equal("16ms", TestScene.Get<Text>("UpdateIntervalText").text);
        Assert.Equal(0.016f, Time.fixedDeltaTime);
    }

    [Fact]
    public void ChangesAreSavedASecondAfterTheLastWhileThePanelIsOpenAndLoadedAtStart()
    {
        var host = TestScene.Start();
        // Without any change, no file is written.
        host.Run("wait 1.5");
        Assert.False(File.Exists("config/config.json"));
        host.Run("click ConfigButton");
        host.Run("type GreenNum 400");
        // Changes at 0 s and 0.8 s push the save back. 0.8 s after the last change there is still
        // no file; by 1.1 s the file holds the last value, 500.
        host.Run("wait 0.8");
        host.Run("toggle LaneSizeAutoToggle off");
        host.Run("type LaneHeight 450");
        host.Run("type GreenNum 500");
        host.Run("toggle PlaySideDP on");
        host.Run("wait 0.8");
        Assert.False(File.Exists("config/config.json"));
        host.Run("wait 0.3");
        Assert.Contains("\"greenNum\": \"500\"", File.ReadAllText("config/config.json"));
        host.Run("click ConfigButton");
        // A change made after the panel is closed is not saved, even 2 s later.
        UnityEngine.Object.FindObjectOfType<ConfigScript>().greenNum.Value = 700;
        host.Run("wait 2");
        Assert.Contains("\"greenNum\": \"500\"", File.ReadAllText("config/config.json"));

        // keepDirectory reuses the saved file. The restarted scene loads greenNum 500, DP, and a
        // height of 450 plus the two bars.
        TestScene.Start(keepDirectory: true);
        var config = UnityEngine.Object.FindObjectOfType<ConfigScript>();
        Assert.Equal((500, PlaySide.DP), (config.greenNum.Value, config.playSide.Value));
        Assert.Equal(450 + SceneBuilder.BUTTONS_HEIGHT + SceneBuilder.FOOTER_HEIGHT, Screen.height);
    }
}
