/*
 * Tests the launcher's calls into the game side: SDK callbacks and their retry boxes, SDK events
 * written to the log, and the patch status after a patched launch. It also covers the game-file
 * helpers, build-config loading, the patch window's widgets, the code cipher and checksum lists.
 * Each test starts from the fresh world LaunchTest builds. The tests that launch drive the scene
 * by running frames until a message box shows, then answer it as a tap would.
 */
using System.IO;
using System.Text;
using FB.Engine;
using UnityEngine;
using Xunit;

public class GameCallsTests : LaunchTest
{
    /// <summary>
    /// Builds the JSON an SDK callback carries: Answer("OnLemonInitDone", 1) gives {"callbackType":
    /// "OnLemonInitDone", "code": 1, "data": ""}. The tests use code 1 as a failure.
    /// </summary>
    static string Answer(string callbackType, int code)
    {
        return "{\"callbackType\": \"" + callbackType + "\", \"code\": " + code + ", \"data\": \"\"}";
    }

    [Fact]
    public void FailedSdkInitAndLoginAskToTryAgainThenLoginStartsThePatchWindow()
    {
        // The version URL points at port 1 on loopback, which no test serves, so the version check
        // cannot succeed. The box it leaves is the one each retry must come back to.
        Write(BuildConfig, "version_url=http://127.0.0.1:1/get_version\nOPEN_LOG=1\n");
        Launch();
        string versionBox = NextBox();
        // Each pair is a callback type and the text key of the box its failure must show.
        foreach (string[] failure in new[] { new[] { "OnLemonInitDone", "LaunchText22" }, new[] { "OnLemonLoginDone", "LaunchText23" } })
        {
            Scene.SdkCallBack.OnSdkMsgCallback(Answer(failure[0], 1));
            Assert.Equal(Text(failure[1]), Box);
            // The token is cleared so that a non-null token after OK proves that OK ran a new
            // login, here as a guest.
            LaunchLTSdkCallBack.LT_Token = null;
            Scene.MessageBox.OnClickOk();
            Assert.Equal(versionBox, NextBox());
            Assert.NotNull(LaunchLTSdkCallBack.LT_Token);
            Assert.NotEmpty(LaunchLTSdkCallBack.LT_Sign);
            Assert.Equal("guest", LaunchLTSdkCallBack.LT_LoginType);
        }
    }

    [Fact]
    public void EventsReachTheSdkActivity()
    {
        LaunchLTSdkCallBack.LTTapJoyEvent("cat_{0}", 3);
        LaunchLTSdkCallBack.LTTapJoyEvent("cat");
        LaunchLTSdkCallBack.LTAfEvent("af_level_achieved_{0}", 10);
        LaunchLTSdkCallBack.LTAfEvent("af_level_achieved_{0}", 11);
        LaunchLTSdkCallBack.LTAfEvent("af_tutorial");
        LaunchLTSdk.LemonRequestPlacement("shop");
        // The expected list holds no line for level 11, so a second AfEvent with the same format
        // must not reach the activity. AfEvent lines end in a space, while Tapjoy lines do not.
        Assert.Equal(new[] { "MainActivity.LemonTapjoyEvent cat_3", "MainActivity.LemonTapjoyEvent cat", "MainActivity.AfEvent af_level_achieved_10 ", "MainActivity.AfEvent af_tutorial ", "MainActivity.LemonRequestPlacement shop" },
            Logs.FindAll(l => l.StartsWith("MainActivity.")));

        foreach (string loginType in new[] { "google", "googleplus", "guest", "facebook" })
        {
            LaunchLTSdkCallBack.LT_LoginType = loginType;
            // Only types that start with google count: true for google and googleplus, false for
            // guest and facebook.
            Assert.Equal(loginType.StartsWith("google"), LaunchLTSdkCallBack.IsGoogleLogin());
        }
    }

    [Fact]
    public void PatchStatusOfFilesAfterAPatch()
    {
        PatchWorld();
        Launch();
        // The first box is answered with OK; the launch must then end with no further box.
        NextBox();
        Scene.MessageBox.OnClickOk();
        Assert.Null(NextBox());
        // The prefab is listed in the server's version 2 checksum and counts as patched. old.bd,
        // listed only in the shipped checksum, counts as deleted, and other.bd, listed in neither,
        // counts as not patched.
        Assert.Equal(EnumFilePatchStatus.Patched, PatchMgr.Inst.GetFilePatchStatus(PrefabPath));
        Assert.Equal(EnumFilePatchStatus.Deleted, PatchMgr.Inst.GetFilePatchStatus("assets/old.bd"));
        Assert.Equal(EnumFilePatchStatus.NotPatched, PatchMgr.Inst.GetFilePatchStatus("assets/other.bd"));
        // Only the patched file has a path, under the patch folder of the data path.
        Assert.Equal(Data + "/patch/" + PrefabPath, PatchMgr.Inst.GetBundlePathInLocalPatchedDict(PrefabPath));
        Assert.Null(PatchMgr.Inst.GetBundlePathInLocalPatchedDict("assets/old.bd"));
        Assert.Null(PatchMgr.Inst.GetBundlePathInLocalPatchedDict("assets/other.bd"));
    }

    void LoadBuildConfig()
    {
        // LoadBuildConfig is a coroutine, so a MonoBehaviour in the scene has to run it. The wait
        // ends when OPEN_LOG reads 1, which both configs written in this test set, so that value
        // marks the load as done.
        new GameObject("loader").AddComponent<LaunchLTSdkCallBack>().StartCoroutine(PatchMgr.Inst.LoadBuildConfig());
        RunUntil(() => PatchMgr.Inst.GetBuildConfig("OPEN_LOG") == "1");
    }

    [Fact]
    public void GameFilesAndBuildConfig()
    {
        // True while Version.txt is missing or holds "0", and false once it holds "1", the same
        // text LaunchTest stores in CClientVersion.g_VersionInfo.
        Assert.True(PatchMgr.Inst.NeedCopySyncLoadResource());
        PatchMgr.Inst.AddFile("GameData/Version.txt", "0");
        Assert.True(PatchMgr.Inst.NeedCopySyncLoadResource());
        PatchMgr.Inst.AddFile("GameData/Version.txt", "1");
        Assert.False(PatchMgr.Inst.NeedCopySyncLoadResource());
        Assert.Equal("1", File.ReadAllText(Path.Combine(Data, "GameData/Version.txt")));
        PatchMgr.Inst.RemoveFile("GameData/Version.txt");
        Assert.False(File.Exists(Path.Combine(Data, "GameData/Version.txt")));
        PatchMgr.Inst.RemoveDir("GameData");
        Assert.False(Directory.Exists(Path.Combine(Data, "GameData")));

        Write(BuildConfig, "OPEN_LOG=1\n");
        LoadBuildConfig();
        // With no version_url in the shipped config, the channel is "android" and the URL is the
        // default one.
        Assert.Equal("android", PatchMgr.Inst.GetChannelName());
        Assert.Equal("http://login.example:8080/get_version", PatchMgr.Inst.GetRemoteVersionURL(false));
        // A config in the data path's patch folder is read in place of the shipped one.
        // ONLINE_TEST=1 adds the channel prefix online_test_, and passing true to
        // GetRemoteVersionURL picks the backup URL.
        Write(Path.Combine(Data, "patch/build_config.txt"), "ONLINE_TEST=1\nversion_url=http://a/v\nversion_backup_url=http://b/v\nOPEN_LOG=1\n");
        LoadBuildConfig();
        Assert.Equal("online_test_android", PatchMgr.Inst.GetChannelName());
        Assert.Equal("http://a/v", PatchMgr.Inst.GetRemoteVersionURL(false));
        Assert.Equal("http://b/v", PatchMgr.Inst.GetRemoteVersionURL(true));
    }

    [Fact]
    public void ScreenParts()
    {
        // Builds the scene without Launch, so no login is awaited; one frame wakes its components.
        Scene = LaunchScene.Build();
        Host.RunFrame();
        Scene.PatchWnd.SetProgress(0.456f);
        Assert.Equal(0.456f, Scene.ProgressMask.fillAmount);
        // 0.456 shows as 45%, so the percentage is cut rather than rounded; rounding would give
        // 46%.
        Assert.Equal("45%", Scene.ProgressText.text);
        Scene.PatchWnd.SetPatchMessage(string.Empty);
        Assert.False(Scene.PatchMessage.gameObject.activeSelf);
        Scene.PatchWnd.SetPatchMessage("x");
        Assert.True(Scene.PatchMessage.gameObject.activeSelf);
        Assert.Equal("x", Scene.PatchMessage.text);

        Assert.Equal(1, Scene.PatchWnd.transform.localScale.x);
        Screen.SetResolution(2400, 1080, true);
        Scene.LaunchRoot.GetComponent<RectTransform>().sizeDelta = new Vector2(1600, 720);
        Scene.PatchWnd.gameObject.SetActive(false);
        Scene.PatchWnd.gameObject.SetActive(true);
        Assert.Equal(1.25f, Scene.PatchWnd.transform.localScale.x);

        string tapped = null;
        Scene.MessageBox.Show("m", () => tapped = "ok", () => tapped = "cancel");
        Assert.Equal("m", Box);
        Scene.MessageBox.OnClickOk();
        Assert.Equal("ok", tapped);
        Assert.Null(Box);
        Scene.MessageBox.Show("m", () => tapped = "ok", () => tapped = "cancel");
        Scene.MessageBox.OnClickCancel();
        Assert.Equal("cancel", tapped);
        // Null callbacks are accepted, and Close hides the box without any tap.
        Scene.MessageBox.Show("m", null, null);
        Scene.MessageBox.Close();
        Assert.Null(Box);
    }

    [Fact]
    public void CodeEncryptionRoundTripsAndLuaHeaderIsDecoded()
    {
        byte[] plain = Encoding.UTF8.GetBytes("print('launch')");
        // Encrypt gets a copy, so plain keeps the original bytes whatever Encrypt does to the
        // array it receives.
        byte[] code = Launcher.Inst.Encrypt((byte[])plain.Clone());
        Assert.NotEqual(plain, code);
        Assert.Equal(plain, Launcher.Inst.Decrypt(code));
        // Bytes without the Lua header come back from LuaDecrypt unchanged.
        Assert.Equal(plain, Launcher.Inst.LuaDecrypt((byte[])plain.Clone()));

        // the Lua key runs from the length with the header: encrypt as long, keep the body's bytes
        byte[] header = Encoding.UTF8.GetBytes("163.@LUAHEAD");
        byte[] body = Launcher.Inst.Encrypt(Encoding.UTF8.GetBytes("print('launch')" + new string(' ', header.Length)));
        byte[] lua = new byte[header.Length + plain.Length];
        header.CopyTo(lua, 0);
        // The 12-byte header is followed by only the first 15 encrypted bytes, the length of the
        // plain text. This drops the padding, so lua is 27 bytes long.
        System.Array.Copy(body, 0, lua, header.Length, plain.Length);
        Assert.Equal(plain, Launcher.Inst.LuaDecrypt(lua));
    }

    [Fact]
    public void CheckSumDataSortsByOrdinalNameAndMarksDeletedFiles()
    {
        CResourceCheckSumData data = ScriptableObject.CreateInstance<CResourceCheckSumData>();
        data.AddNewData("b", 1, "x", string.Empty, 0, 0);
        data.AddNewData("B", 1, "x", string.Empty, 0, 0);
        data.AddNewData("a", 1, "x", string.Empty, 0, 0);
        data.GlobalData.Sort();
        // Ordinal order puts "B" (0x42) before "a" (0x61) and "b" (0x62), so "a" is found at index
        // 1.
        Assert.Equal(new[] { "B", "a", "b" }, data.GlobalData.ConvertAll(d => d.filename));
        Assert.Equal(1, data.GlobalData.BinarySearch(new CheckSumData("a", 0, null, null, 0, 0)));
        data.ClearData();
        Assert.Empty(data.GlobalData);

        // A file counts as deleted only when its size is -1 and its checksum is empty; either one
        // alone is not enough.
        Assert.True(new CheckSumData("f", -1, string.Empty, null, 0, 0).IsDeleted);
        Assert.False(new CheckSumData("f", -1, "x", null, 0, 0).IsDeleted);
        Assert.False(new CheckSumData("f", 0, string.Empty, null, 0, 0).IsDeleted);
    }
}
