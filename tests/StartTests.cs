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
    public void UnknownCommandsAndObjectsAreReportedAndTheProgramGoesOn()
    {
        var output = new StringWriter();
        var host = TestScene.Start(output);
        host.Run("jump");
        host.Run("click NoSuchButton");
        host.Run("click Count");
        host.Run("click PlayPauseButton");
        Assert.Equal("unknown command: jump\nno object NoSuchButton\nCount names 9 objects; say which, as in Count#1\n", output.ToString());
        Assert.Equal("Play", TestScene.Get<UnityEngine.UI.Text>("PlayPauseButton/Text").text);
    }
}
