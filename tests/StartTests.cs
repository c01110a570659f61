using TMPro;
using UnityEngine;
using Xunit;

public class StartTests
{
    [Fact]
    public void SceneStartsAndShowsTheTitleWithTheVersion()
    {
        var host = TestScene.Start();
        host.Run("wait 1");
        var title = TestScene.Get<TextMeshProUGUI>("Title").text;
        Assert.EndsWith(" v" + Application.version, title);
        Assert.Contains($"text Title: \"{title}\"", Host.Show());
    }

    [Fact]
    public void MistakesAndScriptExceptionsArePrintedAndTheProgramGoesOn()
    {
        var output = new StringWriter();
        var host = TestScene.Start(output);
        host.Run("jump");
        host.Run("click NoSuchButton");
        host.Run("click Count");
        host.Run("toggle TrainingToggle on");
        host.Run("type Bpm x");
        host.Run("click PlayPauseButton");
        Assert.Equal("unknown command: jump\nno object NoSuchButton\nCount names 9 objects; say which, as in Count#1\n"
            + "FormatException: The input string 'x' was not in a correct format.\n", output.ToString());
        Assert.Equal("Play", TestScene.Get<UnityEngine.UI.Text>("PlayPauseButton/Text").text);
    }
}
