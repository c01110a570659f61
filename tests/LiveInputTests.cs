/*
 * Checks live play input two ways: through host commands on a freshly started scene, and by
 * calling a DirectInput controller directly. The scene tests press, wait, drag and scroll, then
 * read UI text, image alpha and the note objects that Notes collects from the engine's active
 * objects. Controller puts one empty pad and an empty key list into the static DirectInput fields
 * and runs a frame. The axis, hat and key tests then change that shared pad between calls, so
 * every assertion depends on the commands and values set before it.
 */
using SharpDX.DirectInput;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class LiveInputTests
{
    /// <summary>
    /// Matches on the exact object name, so all notes of one kind share a name; callers take Last()
    /// of this list as the note to measure.
    /// </summary>
    static List<GameObject> Notes(string name) => Engine.ActiveObjects().Where(o => o.name == name).ToList();

    [Fact]
    public void PressesDrawNotesAHoldGrowsItsChargeNoteAndTheCounterCountsPresses()
    {
        var host = TestScene.Start();
        host.Run("button 1 1 down");
        host.Run("wait 0.05");
        host.Run("button 1 1 up");
        host.Run("wait 0.1");
        host.Run("button 1 1 down");
        host.Run("wait 0.4");
        // While the second press is held the key image is at alpha 0.9; after the release it drops
        // to 0.25.
        Assert.Equal(0.9f, TestScene.Get<Image>("1P/KEY1").color.a);
        host.Run("button 1 1 up");
        host.Run("wait 0.05");

        Assert.Equal("2", TestScene.Get<Text>("KEY1/Count").text);
        Assert.Equal(0.25f, TestScene.Get<Image>("1P/KEY1").color.a);
        // The first press lasted 0.05 s and draws a WhiteNote; the 0.4 s hold draws a
        // WhiteChargeNote that must be over ten times as tall.
        var press = Notes("WhiteNote").Last().transform.lossyScale.y;
        Assert.True(Notes("WhiteChargeNote").Last().transform.lossyScale.y > press * 10);
        // Every press note and hold note must share the parent of the note at address WhiteNote#1,
        // so both kinds go into one lane.
        var lane = TestScene.Get<NoteScript>("WhiteNote#1").transform.parent;
        Assert.All(Notes("WhiteNote").Concat(Notes("WhiteChargeNote")), n => Assert.Equal(lane, n.transform.parent));
    }

    [Fact]
    public void ScrollingAndDraggingWhilePausedRedrawFromTheHistory()
    {
        var host = TestScene.Start();
        host.Run("button 1 7 down");
        host.Run("button 1 7 up");
        host.Run("wait 2");
        Assert.Empty(Notes("WhiteNote"));
        host.Run("drag Knob 100"); // up from the live end, where the program starts
        // A 100-unit drag moves the view to 1.6 s of the 2.0 s recorded.
        Assert.Equal("00:00:01.6", TestScene.Get<Text>("CurrentTime").text);
        // Scrolling by -0.7 moves from 1.6 s to 0.2 s and pauses playback, shown by the button's
        // Play label. The one earlier note is drawn again from history, and LastTime stays at 2.0.
        host.Run("scroll NoteLanePanel -0.7");
        host.Run("wait 0.1");
        Assert.Equal("Play", TestScene.Get<Text>("PlayPauseButton/Text").text);
        Assert.Single(Notes("WhiteNote"));
        Assert.Equal("00:00:00.2", TestScene.Get<Text>("CurrentTime").text);
        Assert.Equal("00:00:02.0", TestScene.Get<Text>("LastTime").text);

        // A large drag back lands at 1.9 s, short of the 2.0 s end, and the note is out of view
        // again.
        host.Run("drag Knob -500");
        Assert.Empty(Notes("WhiteNote"));
        Assert.Equal("00:00:01.9", TestScene.Get<Text>("CurrentTime").text);
        // Resuming switches the label to Pause, and a new press draws exactly one note at once.
        host.Run("click PlayPauseButton");
        host.Run("wait 0.1");
        Assert.Equal("Pause", TestScene.Get<Text>("PlayPauseButton/Text").text);
        host.Run("button 1 7 down");
        Assert.Single(Notes("WhiteNote"));
    }

    static DirectInputControllerScript Controller()
    {
        // Clears objects left by earlier tests, because the pad and key lists below are static and
        // shared.
        Engine.Reset();
        DirectInput.pads = new List<JoystickState> { new JoystickState() };
        DirectInput.pressedKeys = new List<Key>();
        var controller = new GameObject("Input").AddComponent<DirectInputControllerScript>();
        // One frame passes before any query, so the controller has been through the engine once.
        Engine.Frame();
        return controller;
    }

    [Fact]
    public void AnAxisMoveCountsInItsDirectionWrapsPastHalfTheRangeAndHoldsBriefly()
    {
        var c = Controller();
        var pad = DirectInput.pads[0];
        // The axis starts at 0, so nothing has moved yet.
        Assert.False(c.IsInputAxis(JoyStickAxis.X, JoyStickAxisDirection.UP, 0, 0));
        // X goes from 0 to 2000 at time 1. The rise reads as UP and not DOWN, and it still reads
        // as UP at 1.09 but not at 1.11, so a move is held for about 0.1 s.
        pad.X = 2000;
        Assert.False(c.IsInputAxis(JoyStickAxis.X, JoyStickAxisDirection.DOWN, 1, 0));
        Assert.True(c.IsInputAxis(JoyStickAxis.X, JoyStickAxisDirection.UP, 1, 0));
        Assert.True(c.IsInputAxis(JoyStickAxis.X, JoyStickAxisDirection.UP, 1.09f, 0));
        Assert.False(c.IsInputAxis(JoyStickAxis.X, JoyStickAxisDirection.DOWN, 1.09f, 0));
        Assert.False(c.IsInputAxis(JoyStickAxis.X, JoyStickAxisDirection.UP, 1.11f, 0));
        // A jump from 2000 to -9000 is a change of -11000, which is taken as wrapping past half
        // the range, so it counts as UP. The next step to -9500 is a small fall and reads as DOWN.
        pad.X = -9000;
        Assert.True(c.IsInputAxis(JoyStickAxis.X, JoyStickAxisDirection.UP, 2, 0));
        pad.X = -9500;
        Assert.True(c.IsInputAxis(JoyStickAxis.X, JoyStickAxisDirection.DOWN, 3, 0));
        // With last argument 1 the same query is false.
        Assert.False(c.IsInputAxis(JoyStickAxis.X, JoyStickAxisDirection.UP, 0, 1));
    }

    [Fact]
    public void HatSectorsIncludeTheirEdgesAndCentredIsNoDirection()
    {
        var c = Controller();
        // hat is the pad's own POV array, so writing into it in At changes what the controller
        // reads.
        var hat = DirectInput.pads[0].PointOfViewControllers;
        JoyStickPOV[] At(int value)
        {
            hat[0] = value;
            return Enum.GetValues<JoyStickPOV>().Where(p => c.IsInputPOV(p, 0)).ToArray();
        }
        // POV values are hundredths of a degree, and -1 means centred. 4500 (45°) and 31500 (315°)
        // report both neighbouring directions, so each sector includes its edges.
        Assert.Empty(At(-1));
        Assert.Equal(new[] { JoyStickPOV.UP }, At(0));
        Assert.Equal(new[] { JoyStickPOV.UP, JoyStickPOV.RIGHT }, At(4500));
        Assert.Equal(new[] { JoyStickPOV.DOWN }, At(18000));
        Assert.Equal(new[] { JoyStickPOV.UP, JoyStickPOV.LEFT }, At(31500));
    }

    [Fact]
    public void GetInputtedKeyTakesAxesThenHatThenButtonsThenKeysSkippingLockKeys()
    {
        var c = Controller();
        var pad = DirectInput.pads[0];
        // One call is made with nothing pressed before any input is added. Each later call passes
        // a larger argument.
        c.GetInputtedKey(0);
        // Caps lock, Kana and Kanji are skipped, so only these three keys give null.
        DirectInput.pressedKeys.AddRange(new[] { Key.Capital, Key.Kana, Key.Kanji });
        Assert.Null(c.GetInputtedKey(1));
        DirectInput.pressedKeys.Add(Key.S);
        Assert.Equal("S", c.GetInputtedKey(2).ToString());
        // Buttons at indices 3 and 5 are both down. The lower one wins, named one-based as
        // BUTTON4, and it takes priority over key S.
        pad.Buttons[3] = pad.Buttons[5] = true;
        Assert.Equal("C1:BUTTON4", c.GetInputtedKey(3).ToString());
        // A hat direction beats the buttons, and a moved axis then beats the hat. Y moving to
        // -5000 is reported with a minus sign.
        pad.PointOfViewControllers[0] = 18000;
        Assert.Equal("C1:DOWN", c.GetInputtedKey(4).ToString());
        pad.Y = -5000;
        Assert.Equal("C1:Y-AXIS-", c.GetInputtedKey(5).ToString());
    }
}
