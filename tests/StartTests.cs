/*
 * Starts the scene, waits one second, and checks that the title ends with " v" plus
 * Application.version and that the host's text dump lists it.
 */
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
}
