/*
 * Tests drive the launcher through patch scenarios against a local server set up by PatchWorld,
 * and assert on message-box text, log lines, requested paths and files left on disk. Each test
 * writes files under Data, Server or Streaming before calling Launch. It then moves the flow on by
 * pressing OK or Cancel on the message box and reads the next box with NextBox. Some tests call
 * Launch a second time to check that state written by the first run lets the next run skip work.
 */
using System.IO;
using System.Linq;
using FB.Engine;
using OutGame;
using UnityEngine;
using Xunit;

public class PatchTests : LaunchTest
{
    [Fact]
    public void UpToDateLaunchesTheStreamingPrefabWithoutDownloads()
    {
        // The cached version matches, so the launch makes only the version request and leaves the
        // GameCache file in place.
        PatchWorld(maxVersion: 1);
        Write(Path.Combine(Data, "GameCache/version.txt"), "1");
        Write(Path.Combine(Data, "GameCache/cached.bin"), "x");
        Launch();
        Assert.Null(NextBox());
        Assert.True(Logged("the game starts from Streaming(Clone)"));
        Assert.Equal(new[] { "get_version" }, Requests);
        Assert.True(File.Exists(Path.Combine(Data, "GameCache/cached.bin")));
    }

    [Fact]
    public void VersionCheckFallsBackToTheBackupThenAsksToRetry()
    {
        string url = PatchWorld(maxVersion: 1);
        // The primary URL points at port 1 on loopback, so reaching the game shows that the
        // launcher went on to the backup URL.
        Write(BuildConfig, "version_url=http://127.0.0.1:1/get_version\nversion_backup_url=" + url + "get_version\nOPEN_LOG=1\n");
        Launch();
        Assert.Null(NextBox());
        Assert.True(Launched);

        // With both URLs failing, the retry text depends on whether the host reports a network.
        // Pressing OK must close the box and then show the same prompt again.
        Write(BuildConfig, "version_url=http://127.0.0.1:1/get_version\nversion_backup_url=http://127.0.0.1:1/get_version\n");
        Launch();
        string retry = Text(NativeUtility.GetNetworkInfo() == NativeUtility.NETWORK_INFO.NETWORK ? "LaunchText11" : "LaunchText12");
        Assert.Equal(retry, NextBox());
        Scene.MessageBox.OnClickOk();
        Assert.Null(Box);
        Assert.Equal(retry, NextBox());
    }

    [Fact]
    public void OldClientOpensTheNewPackageAndQuits()
    {
        string url = PatchWorld(minVersion: 2);
        Write(Path.Combine(Server, "package"), "{\"package_url\": \"market://details?id=launcher\"}");
        // Both templates first point at a path the server lacks, so the first OK asks to retry.
        // Only after the backup is repointed does the second OK fetch the package URL and quit.
        CLaunchPatchWnd.PUBLIC_NEW_VERSION_URL_TEMPLATE = CLaunchPatchWnd.BACKUP_PUBLIC_NEW_VERSION_URL_TEMPLATE = url + "missing?channel={0}";
        Launch();
        Assert.Equal(Text("LaunchText10"), NextBox());
        Scene.MessageBox.OnClickOk();
        Assert.Equal(Text("LaunchText11"), NextBox());
        CLaunchPatchWnd.BACKUP_PUBLIC_NEW_VERSION_URL_TEMPLATE = url + "package?channel={0}";
        Scene.MessageBox.OnClickOk();
        RunUntil(() => Host.HasQuit);
        Assert.True(Requested("missing"));
        Assert.Equal("market://details?id=launcher", Host.OpenedURL);
    }

    [Fact]
    public void ResourcePatchDownloadsChangedFilesDeletesDroppedOnesAndIsThenUpToDate()
    {
        PatchWorld();
        Write(Path.Combine(Data, "patch/assets/old.bd"), "old");
        Write(Path.Combine(Server, "2/android/assets/a b.bd"), "ab");
        // The checksum bundle lists the prefab with its length and "a b.bd" with size 2, so the
        // prompt shows (prefab length + 2) / 1024 to one decimal; a 1022-character prefab would
        // show "1.0".
        Write(Path.Combine(Server, "2/android/assets/checksum.asset.bd"), ChecksumBundle(PrefabPath, Prefab("Patched").Length.ToString(), "s2", "assets/a b.bd", "2", "ab"));
        Launch();
        Assert.Equal(string.Format(Text("LaunchText4"), ((Prefab("Patched").Length + 2) / 1024.0f).ToString("0.0")), NextBox());
        Assert.True(Logged("MainActivity.LMRecourseAgree"));
        // old.bd is not in the checksum list and is already gone while the download prompt is
        // still open, before OK is pressed.
        Assert.False(File.Exists(Path.Combine(Data, "patch/assets/old.bd")));
        Scene.MessageBox.OnClickOk();
        Assert.Null(NextBox());
        Assert.True(Logged("the game starts from Patched(Clone)"));
        Assert.Equal(Prefab("Patched"), File.ReadAllText(Path.Combine(Data, "patch", PrefabPath)));
        Assert.Equal("ab", File.ReadAllText(Path.Combine(Data, "patch/assets/a b.bd")));
        Assert.Equal("2", File.ReadAllText(Path.Combine(Data, "patch/version.txt")));

        // Clearing logs and requests lets the second launch show that version 2 is stored and that
        // only the version check is requested.
        Logs.Clear();
        Requests.Clear();
        Launch();
        Assert.Null(NextBox());
        Assert.True(Logged("the game starts from Patched(Clone)"));
        Assert.Equal(new[] { "get_version" }, Requests);
    }

    [Fact]
    public void FailedDownloadsAskToCheckAgain()
    {
        PatchWorld();
        // A trailing space makes the served prefab differ from its expected content, so the
        // download ends in LaunchText15 and writes no patched prefab.
        Write(Path.Combine(Server, "2/android", PrefabPath), Prefab("Patched") + " ");
        Launch();
        NextBox();
        Scene.MessageBox.OnClickOk();
        Assert.Equal(Text("LaunchText15"), NextBox());
        Assert.False(File.Exists(Path.Combine(Data, "patch", PrefabPath)));

        // Without the checksum bundle the next attempt shows LaunchText13, and pressing OK on it
        // checks the version again, as the get_version request shows.
        File.Delete(Path.Combine(Server, "2/android/assets/checksum.asset.bd"));
        Scene.MessageBox.OnClickOk();
        Assert.Equal(Text("LaunchText13"), NextBox());
        Requests.Clear();
        Scene.MessageBox.OnClickOk();
        Assert.Equal(Text("LaunchText13"), NextBox());
        Assert.True(Requested("get_version"));
    }

    [Fact]
    public void MissingExpansionFileIsDownloadedMergedAndRestarts()
    {
        PatchWorld(maxVersion: 1);
        string obb = Path.Combine(Data, "obb");
        // Deleting main.obb makes the first launch report LaunchText15 because the pack files are
        // not yet on the server; they are written afterwards so the retry can succeed.
        File.Delete(Path.Combine(obb, "main.obb"));
        Launch();
        Assert.Equal(Text("LaunchText15"), NextBox());
        // Each files.txt line is name|size. The sizes 2 and 1 give the 3.0 shown in LaunchText26,
        // and the merge follows list order, b.pack then a.pack, giving "BBA".
        Write(Path.Combine(Server, "1/obb/files.txt"), "b.pack|2\na.pack|1\n");
        Write(Path.Combine(Server, "1/obb/b.pack"), "BB");
        Write(Path.Combine(Server, "1/obb/a.pack"), "A");
        Scene.MessageBox.OnClickOk();
        Assert.Equal(string.Format(Text("LaunchText26"), "3.0"), NextBox());
        // A pause and resume while the prompt is open must log the return to the foreground and
        // keep the box open.
        Host.Pause(true);
        Host.Pause(false);
        Assert.True(Logged("[OBB] Enter Foreground"));
        Scene.MessageBox.OnClickOk();
        Assert.Equal(Text("LaunchText31"), NextBox());
        Assert.Equal("BBA", File.ReadAllText(Path.Combine(obb, "main.obb")));
        // Only the merged main.obb may remain, so the downloaded parts must have been removed.
        Assert.Equal(new[] { "main.obb" }, Directory.GetFiles(obb).Select(Path.GetFileName));
        Scene.MessageBox.OnClickOk();
        Assert.True(Logged("MainActivity.doRestart 200"));
        Assert.Null(NextBox());
        Assert.True(Launched);

        // The relaunch must not fetch files.txt again now that main.obb exists.
        Requests.Clear();
        Launch();
        Assert.Null(NextBox());
        Assert.False(Requested("1/obb/files.txt"));
    }

    [Fact]
    public void RelaunchAfterUpdateRestartsTheGame()
    {
        PatchWorld();
        // With this flag set, a finished update shows LaunchText1 and restarts instead of
        // launching.
        PatchMgr.Inst.NeedRelaunchAfterUpdated = true;
        Launch();
        NextBox();
        Scene.MessageBox.OnClickOk();
        Assert.Equal(Text("LaunchText1"), NextBox());
        Scene.MessageBox.OnClickOk();
        Assert.True(Logged("MainActivity.doRestart 200"));
    }

    [Fact]
    public void DevelopmentBuildLaunchesWithoutTheServer()
    {
        PatchWorld();
        // This version string makes the launcher start the streaming prefab without making any
        // request.
        CClientVersion.g_VersionInfo = "DevelopmentBuild";
        Launch();
        Assert.Null(NextBox());
        Assert.True(Logged("the game starts from Streaming(Clone)"));
        Assert.Empty(Requests);
    }

    [Fact]
    public void LaunchFailureQuitsAndSuccessClearsTheLaunchScreen()
    {
        PatchWorld(maxVersion: 1);
        // Without the streaming prefab the launch shows LaunchText20, and both Cancel and OK on it
        // quit.
        File.Delete(Path.Combine(Streaming, PrefabPath));
        Launch();
        Assert.Equal(Text("LaunchText20"), NextBox());
        Scene.MessageBox.OnClickCancel();
        Assert.True(Host.HasQuit);
        Launch();
        NextBox();
        Scene.MessageBox.OnClickOk();
        Assert.True(Host.HasQuit);

        Write(Path.Combine(Streaming, PrefabPath), Prefab("Streaming"));
        // A cached version of 0 differs from the server's 1, so the GameCache contents are cleared
        // and version.txt is rewritten to 1.
        Write(Path.Combine(Data, "GameCache/version.txt"), "0");
        Write(Path.Combine(Data, "GameCache/cached.bin"), "x");
        Launch();
        Assert.Null(NextBox());
        Assert.Equal(Text("LaunchText21"), Scene.PatchMessage.text);
        Assert.True(Logged("the game starts from Streaming(Clone)"));
        // Once launch succeeds, the status reads LaunchText21 and the started instance can no
        // longer be found by name.
        Assert.Null(GameObject.Find("Streaming(Clone)"));
        Assert.False(File.Exists(Path.Combine(Data, "GameCache/cached.bin")));
        Assert.Equal("1", File.ReadAllText(Path.Combine(Data, "GameCache/version.txt")));
    }

    [Fact]
    public void EmptyDataPathQuits()
    {
        // An empty persistent data path shows LaunchText1, and pressing OK quits.
        Application.persistentDataPath = string.Empty;
        Launch();
        Assert.Equal(Text("LaunchText1"), NextBox());
        Scene.MessageBox.OnClickOk();
        Assert.True(Host.HasQuit);
    }
}
