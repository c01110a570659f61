/*
 * Drives the key-config panel through the host's command lines. A field is focused, and the next
 * input pressed binds it. The test then reads the bound text from the fields, the lane counters
 * after the panel closes, and the fields of a scene restarted in the same directory. The second
 * test covers double play, where the second controller's bindings sit in the panel's Right part.
 */
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class KeyConfigTests
{
    static string Slot(string lane, int slot) => TestScene.Get<InputField>($"KeyDefinition#{lane}/KeyConfigInput#{slot}").text;

    static void Press(Host host, string input)
    {
        host.Run(input + " down");
        host.Run(input + " up");
    }

    [Fact]
    public void BindingClearingAndReloadingThroughThePanel()
    {
        var host = TestScene.Start();
        host.Run("click ConfigButton");
        host.Run("click KeyConfigButton");
        Press(host, "key A");
        // With no field focused, the key press binds nothing and no config file is written.
        Assert.False(File.Exists("config/key-config.json"));
        host.Run("focus KeyDefinition#1/KeyConfigInput#3");
        Press(host, "key A");
        host.Run("focus KeyDefinition#1/KeyConfigInput#3");
        // A pressed into the same slot a second time leaves that slot empty, as the first
        // assertion below expects.
        Press(host, "key A");
        host.Run("focus KeyDefinition#2/KeyConfigInput#1");
        Press(host, "button 1 1");
        host.Run("focus KeyDefinition#3/KeyConfigInput#1");
        // Back empties lane 3 slot 1, which reads "" below.
        Press(host, "key Back");
        host.Run("focus KeyDefinition#4/KeyConfigInput#2");
        host.Run("pov 1 27000");
        // The hat is set and then released, and the slot shows C1:LEFT.
        host.Run("pov 1 -1");
        host.Run("focusapp off");
        host.Run("focus KeyDefinition#5/KeyConfigInput#1");
        // B, pressed while the application has no focus, does not bind, so the slot still reads
        // C1:BUTTON5.
        Press(host, "key B");
        host.Run("focusapp on");
        Assert.Equal(new[] { "C1:BUTTON1", "A", "" }, new[] { Slot("1", 1), Slot("1", 2), Slot("1", 3) });
        Assert.Equal(new[] { "C1:BUTTON1", "", "C1:BUTTON4", "C1:LEFT", "C1:BUTTON5" }, new[] { Slot("2", 1), Slot("3", 1), Slot("4", 1), Slot("4", 2), Slot("5", 1) });
        // The same binding may show in two fields, lane 1 slot 1 and lane 2 slot 1, and in no
        // third.
        Assert.Equal(2, Engine.ActiveObjects().Count(o => o.name == "KeyConfigInput" && o.GetComponent<InputField>().text == "C1:BUTTON1"));

        host.Run("key A down");
        Assert.Equal("0", TestScene.Get<Text>("KEY1/Count").text);
        host.Run("click KeyConfigClose");
        host.Run("wait 0.1");
        // A, held while the panel is open, is counted for KEY1 only once the panel has closed and
        // time has passed.
        Assert.Equal("1", TestScene.Get<Text>("KEY1/Count").text);

        // A restart that keeps the working directory shows the bindings made above, so they
        // reached the config file.
        host = TestScene.Start(keepDirectory: true);
        host.Run("click ConfigButton");
        host.Run("click KeyConfigButton");
        Assert.Equal(new[] { "A", "C1:BUTTON1", "", "C1:LEFT" }, new[] { Slot("1", 2), Slot("2", 1), Slot("3", 1), Slot("4", 2) });
    }

    [Fact]
    public void DpBindsTheSecondControllerOnTheRightPart()
    {
        var host = TestScene.Start();
        host.Run("click ConfigButton");
        host.Run("toggle PlaySideDP on");
        host.Run("click KeyConfigButton");
        Assert.Equal("C2:BUTTON1", TestScene.Get<InputField>("Right/KeyDefinitions/KeyDefinition#1/KeyConfigInput#1").text);
        host.Run("focus Right/KeyDefinitions/KeyDefinition#2/KeyConfigInput#2");
        Press(host, "button 2 1");
        Assert.Equal("C2:BUTTON1", TestScene.Get<InputField>("Right/KeyDefinitions/KeyDefinition#2/KeyConfigInput#2").text);
        host.Run("click KeyConfigClose");
        host.Run("button 2 1 down");
        host.Run("wait 0.1");
        // The one button counts on 2P's KEY1 and KEY2, the binding shown before and the one just
        // made, and not on 1P's KEY2.
        Assert.Equal(("1", "1", "0"), (TestScene.Get<Text>("2P/KEY1/Count").text, TestScene.Get<Text>("2P/KEY2/Count").text, TestScene.Get<Text>("1P/KEY2/Count").text));
        host.Run("toggle PlaySide1P on");
        host.Run("click KeyConfigButton");
        Assert.DoesNotContain(Host.Find("KeyConfigPanel").GetComponentsInChildren<Transform>(), t => t.name == "Right");
    }
}
