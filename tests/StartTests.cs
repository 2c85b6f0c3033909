/*
 * Runs a whole first launch against the bundled StreamingAssets and a server folder served on port
 * 8424. It steps through the expansion download, merge and resource patch prompts in order until
 * the patched prefab starts.
 */
using System;
using System.IO;
using UnityEngine;
using Xunit;

public class StartTests : LaunchTest
{
    [Fact]
    public void FirstRunInstallsTheExpansionFilePatchesAndLaunches()
    {
        // Streaming assets come from the test output folder, given as an absolute file URI.
        Application.streamingAssetsPath = new Uri(Path.Combine(AppContext.BaseDirectory, "StreamingAssets")).AbsoluteUri;
        Serve(Path.Combine(AppContext.BaseDirectory, "server"), 8424);
        Launch();
        Assert.False(Scene.SplashPicture.activeSelf);
        Assert.Equal(string.Format(Text("LaunchText26"), "2.0"), NextBox());
        Scene.MessageBox.OnClickOk();
        Assert.Equal(Text("LaunchText31"), NextBox());
        Scene.MessageBox.OnClickOk();
        Assert.Equal(string.Format(Text("LaunchText4"), "0.1"), NextBox());
        Scene.MessageBox.OnClickOk();
        Assert.Null(NextBox());
        Assert.Equal(Text("LaunchText21"), Scene.PatchMessage.text);
        Assert.True(Logged("the game starts from GameLauncher (patch 2)(Clone)"));
        Assert.True(File.Exists(Path.Combine(Data, "obb/main.obb")));
        Assert.True(File.Exists(Path.Combine(Data, "patch", PrefabPath)));
    }
}
