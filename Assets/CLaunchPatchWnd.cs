/*
 * Drives the launch screen: it loads the build config, runs PatchMgr's patch and OBB steps, then
 * Launcher's game load, and mirrors each stage in a message text, a progress bar and a message
 * box. StartLaunch begins the chain. Each stage is a coroutine that polls a singleton's Status
 * once a frame instead of receiving callbacks, and leaves its loop when Status reaches Done.
 * Failures end in a message box whose buttons retry through CheckPatch, open a package download,
 * restart or quit. The bar is reset to zero at the start of the patch stage and again at the
 * launch stage, so it fills twice.
 */
using FB.Engine;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using System.Collections;
using System;
using OutGame;
using System.Collections.Generic;
using LitJson;

public class CLaunchPatchWnd : MonoBehaviour
{
    /// <summary>
    /// Format template whose {0} is filled with PatchMgr's channel name; the reply is read as JSON
    /// holding a package_url field.
    /// </summary>
    public static string PUBLIC_NEW_VERSION_URL_TEMPLATE = "http://login.game.example:8080/get_channel_package_url?channel={0}";
	/// <summary>
	/// Requested only when the first request ends with an error or with empty text.
	/// </summary>
	public static string BACKUP_PUBLIC_NEW_VERSION_URL_TEMPLATE = "http://login.game.example:8080/get_channel_package_url?channel={0}";

    [SerializeField]
    Text m_PatchMessageText;

    [SerializeField]
    CLaunchMessageBox m_MessageBox;

    [SerializeField]
    CLaunchProgressBar m_ProgressBar;

    [SerializeField]
    GameObject m_Root;

    private const string Key_AppStoreReviewed = "AppStoreReviewed";

    public TextAsset languageInternal = null;

    /// <summary>
    /// Set by the first of each pair of OnApplicationPause calls and cleared by the second;
    /// OnEnable also resets it to false.
    /// </summary>
    bool m_paused = false;

    /// <summary>
    /// Awake runs before Start, so the language is fixed before the string table is loaded there.
    /// </summary>
    void Awake()
    {
        LocalStringInternal.CurrentLanguage = LocalStringInternal.Language.KOR;
    }

    void Start()
    {
        LocalStringInternal.Init(languageInternal);
    }

    void OnEnable()
    {
        // Scales the root uniformly for wide screens; nothing changes if no parent Canvas or
        // canvas RectTransform is found.
        RectTransform root = GetComponent<RectTransform>();
        Canvas canvas = GetComponentInParent<Canvas>();
        if (root == null || canvas == null)
        {
            return;
        }

        RectTransform canvasRect = canvas.GetComponent<RectTransform>();
        if (canvasRect == null)
        {
            return;
        }

        float defaultRatio = 16.0f / 9.0f;
        float ratio = (Screen.width * 1.0f) / Screen.height;
        // Only screens wider than 16:9 are rescaled. At 2400x1080 the ratio is about 2.22, so a
        // canvas 1500 units wide gives 1500 / 1280 = 1.171875; at 16:9 or narrower the scale stays
        // 1.
        float scale = ratio > defaultRatio ? canvasRect.rect.width / 1280.0f : 1.0f;
        root.localScale = new Vector3(scale, scale, scale);
        m_paused = false;
    }

    /// <summary>
    /// Activates the message box for a single frame, then deactivates it.
    /// </summary>
    IEnumerator ActiveMessageBoxCoroutine()
    {
        m_MessageBox.gameObject.SetActive(true);
        yield return null;
        m_MessageBox.gameObject.SetActive(false);
    }

    /// <summary>
    /// A null font leaves every font as it is; the status text is cleared either way.
    /// </summary>
    public void Init(Font font)
    {
        if (font != null)
        {
            m_PatchMessageText.font = font;

            m_MessageBox.Init(font);
            m_ProgressBar.Init(font);
        }

        m_PatchMessageText.text = string.Empty;
    }

    /// <summary>
    /// Drops the font reference held by the text and the message box field when the window goes
    /// away.
    /// </summary>
    void OnDestroy()
    {
        if(m_PatchMessageText != null)
        {
            m_PatchMessageText.font = null;
        }
        m_MessageBox = null;
    }

    public void StartLaunch()
    {
        // Nothing can be patched without a persistent data path, so both buttons of this message
        // quit.
        if (System.String.IsNullOrEmpty(Application.persistentDataPath))
        {
            ShowMessageBox(LocalStringInternal.GetString("LaunchText1"), Quit, Quit);
            return;
        }

        StartCoroutine(StartLaunchCoroutine());
    }

    /// <summary>
    /// Takes no pause flag, so background and foreground are told apart only by alternating calls;
    /// the second call of each pair reports to PatchMgr through EverPauseGame.
    /// </summary>
    void OnApplicationPause()
    {
        if (m_paused == false )
        {
            m_paused = true;
            Debug.Log("[OBB] Enter Background");
        }
        else
        {
            PatchMgr.Inst.EverPauseGame();
            m_paused = false;
			Debug.Log("[OBB] Enter Foreground");
        }
    }

    IEnumerator StartLaunchCoroutine()
    {
        // The build config has to be loaded before GetBuildConfig is read; logging stays on only
        // when OPEN_LOG is exactly "1".
        yield return StartCoroutine(PatchMgr.Inst.LoadBuildConfig());
        Debug.logger.logEnabled = (PatchMgr.Inst.GetBuildConfig("OPEN_LOG") == "1");

        CheckPatch();
    }

    /// <summary>
    /// Starts PatchMgr.StartUp, polls its Status once a frame to turn each stage into text and
    /// progress, then maps the Result to a game launch or a message box. Each retry through
    /// CheckPatch starts a fresh run of this coroutine.
    /// </summary>
    IEnumerator CheckPatchCoroutine()
    {
        // A development build skips patching and loads the game directly.
        if (CClientVersion.g_VersionInfo == "DevelopmentBuild")
        {
            LaunchGame();
            yield break;
        }

        // start patch
        StartCoroutine(PatchMgr.Inst.StartUp( this ));

        // Set when a download confirmation was shown; on success the bar ends at 100% only if
        // something was offered for download, otherwise at 0%.
        bool patched = false;
        while (true)
        {
            if (PatchMgr.Inst.Status == EnumPatchStatus.Done)
            {
                break;
            }

            switch (PatchMgr.Inst.Status)
            {
                case EnumPatchStatus.CheckVersion:
                    SetPatchMessage(LocalStringInternal.GetString("LaunchText2"));
                    SetProgress(0);
                    break;

                case EnumPatchStatus.CheckPatchList:
                    SetPatchMessage(LocalStringInternal.GetString("LaunchText3"));
                    SetProgress(0);
                    break;

                case EnumPatchStatus.ConfirmDownloadPatch:
                    {
                        // Below 1048576 bytes the size is shown in KB, otherwise in MB: 524288
                        // bytes shows 512.0 with the KB text, 3145728 bytes shows 3.0 with the MB
                        // text.
                        if(PatchMgr.Inst.NeedDownloadSize < 1048576)
                        {
                            ShowMessageBox(string.Format(LocalStringInternal.GetString("LaunchText4"), (PatchMgr.Inst.NeedDownloadSize / 1024.0f).ToString("0.0")), PatchMgr.Inst.ConfirmDownloadPatch, Quit);
                        }
                        else
                        {
                            ShowMessageBox(string.Format(LocalStringInternal.GetString("LaunchText5"), (PatchMgr.Inst.NeedDownloadSize / 1024.0f / 1024.0f).ToString("0.0")), PatchMgr.Inst.ConfirmDownloadPatch, Quit);
                        }
                        patched = true;
                    }
                    SetProgress(0.1f);
                    // Waits here while the player decides: OK calls PatchMgr.ConfirmDownloadPatch,
                    // Cancel quits, and the outer loop resumes once Status changes.
                    while (PatchMgr.Inst.Status == EnumPatchStatus.ConfirmDownloadPatch)
                    {
                        yield return null;
                    }
                    break;

                case EnumPatchStatus.DownloadPatch:
                    {   
                        // The download fills the bar from 10% to 100%: 5 MB of 20 MB gives 0.25,
                        // so 0.1 + 0.25 * 0.9 = 0.325, shown as 32%. A total of zero or less
                        // counts as complete, which avoids dividing by zero.
                        float progress = PatchMgr.Inst.NeedDownloadSize <= 0 ? 1f : (float)PatchMgr.Inst.DownloadedSize / PatchMgr.Inst.NeedDownloadSize;
                        if (PatchMgr.Inst.NeedDownloadSize < 1048576)
                        {
                            SetPatchMessage(string.Format(LocalStringInternal.GetString("LaunchText6"), (PatchMgr.Inst.DownloadedSize / 1024.0f).ToString("0.0"), (PatchMgr.Inst.NeedDownloadSize / 1024.0f).ToString("0.0")));
                        }
                        else
                        {
                            SetPatchMessage(string.Format(LocalStringInternal.GetString("LaunchText7"), (PatchMgr.Inst.DownloadedSize / 1024.0f / 1024.0f).ToString("0.0"), (PatchMgr.Inst.NeedDownloadSize / 1024.0f / 1024.0f).ToString("0.0")));
                        }
                        SetProgress(0.1f + progress * 0.9f);
                    }
                    break;

                case EnumPatchStatus.CheckOBB:
                    {
                        SetPatchMessage(LocalStringInternal.GetString("LaunchText25"));
                        SetProgress(0);
                    }
                    break;
                case EnumPatchStatus.ExtractorOBB:
                    {
                        // Same mapping by extracted entries: 30 of 120 gives 0.1 + 0.25 * 0.9 =
                        // 0.325.
                        float progress = PatchMgr.Inst.ExtractEntryCount <= 0 ? 1f : (float)PatchMgr.Inst.ExtractedEntryCount / PatchMgr.Inst.ExtractEntryCount;
                        SetPatchMessage(string.Format(LocalStringInternal.GetString("LaunchText33"), PatchMgr.Inst.ExtractedEntryCount, PatchMgr.Inst.ExtractEntryCount));
                        SetProgress(0.1f + progress * 0.9f);
                    }
                    break;

                case EnumPatchStatus.ConfirmDownloadOBB:
                    {
                        // Mirrors the patch confirmation with its own texts; its OK button also
                        // calls PatchMgr.ConfirmDownloadPatch.
                        if (PatchMgr.Inst.NeedDownloadSize < 1048576)
                        {
                            ShowMessageBox(string.Format(LocalStringInternal.GetString("LaunchText26"), (PatchMgr.Inst.NeedDownloadSize / 1024.0f).ToString("0.0")), PatchMgr.Inst.ConfirmDownloadPatch, Quit);
                        }
                        else
                        {
                            ShowMessageBox(string.Format(LocalStringInternal.GetString("LaunchText27"), (PatchMgr.Inst.NeedDownloadSize / 1024.0f / 1024.0f).ToString("0.0")), PatchMgr.Inst.ConfirmDownloadPatch, Quit);
                        }
                        patched = true;
                    }
                    SetProgress(0.1f);
                    while (PatchMgr.Inst.Status == EnumPatchStatus.ConfirmDownloadOBB)
                    {
                        yield return null;
                    }
                    break;
                case EnumPatchStatus.DownloadOBB:
                    {   
                        // Same byte-based progress and KB/MB switch as the patch download.
                        float progress = PatchMgr.Inst.NeedDownloadSize <= 0 ? 1f : (float)PatchMgr.Inst.DownloadedSize / PatchMgr.Inst.NeedDownloadSize;
                        if (PatchMgr.Inst.NeedDownloadSize < 1048576)
                        {
                            SetPatchMessage(string.Format(LocalStringInternal.GetString("LaunchText6"), (PatchMgr.Inst.DownloadedSize / 1024.0f).ToString("0.0"), (PatchMgr.Inst.NeedDownloadSize / 1024.0f).ToString("0.0")));
                        }
                        else
                        {
                            SetPatchMessage(string.Format(LocalStringInternal.GetString("LaunchText7"), (PatchMgr.Inst.DownloadedSize / 1024.0f / 1024.0f).ToString("0.0"), (PatchMgr.Inst.NeedDownloadSize / 1024.0f / 1024.0f).ToString("0.0")));
                        }
                        SetProgress(0.1f + progress * 0.9f);
                    }
                    break;
                case EnumPatchStatus.RequestOBBInfo:
                    {
                        SetPatchMessage(LocalStringInternal.GetString("LaunchText28"));
                        SetProgress(0f);
                    }
                    break;
            }


            // Yielding on every pass lets PatchMgr advance; without it the loop would block the
            // frame forever.
            yield return null;
        }

        // Stamps PatchMgr with the time of the outcome, whether success or any failure.
        if (PatchMgr.Inst.Result == EnumPatchResult.Succeeded)
        {
            PatchMgr.Inst.UpdateSuccessTime = System.DateTime.Now;
        }
        else
        {
            PatchMgr.Inst.UpdateFailTime = System.DateTime.Now;
        }

        if (PatchMgr.Inst.Status != EnumPatchStatus.Done)
        {
            ShowMessageBox(LocalStringInternal.GetString("LaunchText8"), CheckPatch, Quit);
        }
        else
        {
            switch (PatchMgr.Inst.Result)
            {
                case EnumPatchResult.Succeeded:
                    SetPatchMessage(LocalStringInternal.GetString("LaunchText9"));
                    SetProgress(patched ? 1 : 0);
                    LaunchGame();
                    yield break;

                case EnumPatchResult.FailedNeedReinstall:
                    // A reinstall is offered through TryDownLoadNewVersion, which fetches the
                    // package address and opens it.
                    ShowMessageBox(LocalStringInternal.GetString("LaunchText10"), TryDownLoadNewVersion, Quit);
                    yield break;

                case EnumPatchResult.FailedDownloadRemoteVersion:
                    // The same failure gets a different message depending on whether the device
                    // reports a network connection.
                    if ((OutGame.NativeUtility.GetNetworkInfo() == OutGame.NativeUtility.NETWORK_INFO.NETWORK))
                        ShowMessageBox(LocalStringInternal.GetString("LaunchText11"), CheckPatch, Quit);
                    else
                        ShowMessageBox(LocalStringInternal.GetString("LaunchText12"), CheckPatch, Quit);
                    yield break;

                case EnumPatchResult.FailedDownloadPatchList:
                    ShowMessageBox(LocalStringInternal.GetString("LaunchText13"), CheckPatch, Quit);
                    yield break;

                case EnumPatchResult.FailedParsePatchList:
                    ShowMessageBox(LocalStringInternal.GetString("LaunchText14"), CheckPatch, Quit);
                    yield break;

                case EnumPatchResult.FailedDownloadOBB:
                case EnumPatchResult.FailedDownloadPatch:
                    ShowMessageBox(LocalStringInternal.GetString("LaunchText15"), CheckPatch, Quit);
                    yield break;

                case EnumPatchResult.FailedUnknown:
                    ShowMessageBox(LocalStringInternal.GetString("LaunchText16"), CheckPatch, Quit);
                    yield break;

                case EnumPatchResult.FailedSDPermission:
                    // Permission and network-state failures offer no retry; both buttons quit.
                    ShowMessageBox(LocalStringInternal.GetString("LaunchText29"), Quit, Quit);
                    yield break;

                case EnumPatchResult.FailedNetworkState:
                    ShowMessageBox(LocalStringInternal.GetString("LaunchText30"), Quit, Quit);
                    yield break;

                case EnumPatchResult.NeedRelaunch:
                    // OK hands over to PatchMgr.RestartGame.
                    ShowMessageBox(LocalStringInternal.GetString("LaunchText1"), PatchMgr.Inst.RestartGame, Quit);
                    break;

                default:
                    yield break;
            }
        }
    }

    /// <summary>
    /// Starts Launcher's loading coroutine and polls its Status each frame in the same way, giving
    /// each stage a fixed share of the bar.
    /// </summary>
    IEnumerator LaunchGameCoroutine()
    {
        StartCoroutine(Launcher.Inst.LaunchGameCoroutine());
        while (true)
        {
            if (Launcher.Inst.Status == EnumLauncherStatus.Done)
            {
                break;
            }

            switch (Launcher.Inst.Status)
            {
                case EnumLauncherStatus.LoadGameLauncher:
                    SetPatchMessage(LocalStringInternal.GetString("LaunchText17"));
                    SetProgress(0.02f);
                    break;

                case EnumLauncherStatus.LoadCommon:
                    SetPatchMessage(LocalStringInternal.GetString("LaunchText18"));
                    SetProgress(0.12f);
                    break;

                case EnumLauncherStatus.LoadMain:
                    SetPatchMessage(LocalStringInternal.GetString("LaunchText19"));
                    SetProgress(0.15f);
                    break;

                case EnumLauncherStatus.PreloadResource:
                    SetPatchMessage(LocalStringInternal.GetString("LaunchText19"));
                    // Preloading fills the last 85%: a preload progress of 0.4 gives 0.15 + 0.4 *
                    // 0.85 = 0.49.
                    SetProgress(0.15f + Launcher.Inst.PreloadResourceProgress * 0.85f);
                    break;

            }
            yield return null;
        }

        if (Launcher.Inst.Status != EnumLauncherStatus.Done)
        {
            ShowMessageBox(LocalStringInternal.GetString("LaunchText20"), Quit, Quit);
        }
        else
        {
            if (Launcher.Inst.Result == EnumLauncherResult.Succeeded)
            {
                SetPatchMessage(LocalStringInternal.GetString("LaunchText21"));
                SetProgress(1);
                // Removes the launch UI, then lets Launcher destroy the launcher object it
                // instantiated.
                Destroy(m_Root);
                Launcher.Inst.OnLaunchSucceeded();
            }
            else
            {
                ShowMessageBox(LocalStringInternal.GetString("LaunchText20"), Quit, Quit);
            }
        }
    }

    public void ShowMessageBox(string msg, System.Action okAction = null, System.Action cancelAction = null)
    {
        m_MessageBox.Show(msg, okAction, cancelAction);
    }

    public void CloseMessageBox()
    {
        m_MessageBox.Close();
    }

    public void SetPatchMessage(string text)
    {
        // A null or empty string hides the text object instead of showing a blank line.
        if (!string.IsNullOrEmpty(text))
        {
            m_PatchMessageText.gameObject.SetActive(true);
            m_PatchMessageText.text = text;
        }
        else
        {
            m_PatchMessageText.gameObject.SetActive(false);
        }
    }

    public void SetProgress(float progress)
    {
        m_ProgressBar.SetProgress(progress);
    }

    void Quit()
    {
        Application.Quit();
    }

    void TryDownLoadNewVersion()
    {
        // Stops any earlier attempt so only one request sequence runs at a time; the retry button
        // of its own failure message calls back here.
        if( m_TryDownLoadCoroutine != null )
        {
            StopCoroutine( m_TryDownLoadCoroutine );
            m_TryDownLoadCoroutine = null;
        }
        m_TryDownLoadCoroutine = StartCoroutine( TryDownloadNewVersionCoroutine() );
    }

    Coroutine m_TryDownLoadCoroutine = null;

    IEnumerator TryDownloadNewVersionCoroutine()
    {
        string url = string.Format(PUBLIC_NEW_VERSION_URL_TEMPLATE, PatchMgr.Inst.GetChannelName());
		WWW www = new WWW( url );
        yield return www;

        // Check
        yield return null;
        // A request counts as good only with no error and non-empty text; the backup address is
        // also formatted with the channel name.
        bool succeeded = (string.IsNullOrEmpty(www.error) == true) && (string.IsNullOrEmpty(www.text) == false);

        // 실패했으면 Backup도 시도...
        if( succeeded == false )
        {
			url = string.Format(BACKUP_PUBLIC_NEW_VERSION_URL_TEMPLATE, PatchMgr.Inst.GetChannelName());
            www = new WWW( url );
            yield return www;

            // Check
            yield return null;
            succeeded = (string.IsNullOrEmpty(www.error) == true) && (string.IsNullOrEmpty(www.text) == false);
        }


        // Go To Url ...
        string packageURL;
        // Opens the package address, waits one frame, then quits; on any failure the message
        // offers another attempt or quit.
        if( succeeded && ParseNewVersionURL( www.text, out packageURL ) )
        {
            // Downloading...
            Application.OpenURL( packageURL );
			yield return null;
			Application.Quit();
        }
        else
        {
            ShowMessageBox( LocalStringInternal.GetString( "LaunchText11" ), TryDownLoadNewVersion, Quit );
        }
    }

    /// <summary>
    /// 새 버전 정보 단말에 파싱.
    /// </summary>
    /// <param name="urlInfo">새 버전 정보.</param>
    bool ParseNewVersionURL( string urlInfo, out string url )
    {
        // A null or empty input returns false, and any exception from parsing or from reading
        // package_url is logged and also returns false with an empty url.
        if( String.IsNullOrEmpty( urlInfo ) == false )
        {
            try
            {
                JsonData urlInfoJson = JsonMapper.ToObject( urlInfo );

                if( urlInfoJson != null )
                {
                    url = urlInfoJson[ "package_url" ].ToString();
                    return true;
                }
            }
            catch( Exception e )
            {
                Debug.LogError( string.Format( "error parsing new version url: {0}", e.Message ) );
            }
        }

        url = String.Empty;
        return false;
    }

    /// <summary>
    /// Resets the bar and starts a new patch check; serves as the first step and as the retry
    /// action.
    /// </summary>
    void CheckPatch()
    {
        SetProgress(0);
        StartCoroutine(CheckPatchCoroutine());
    }

    void LaunchGame()
    {
        // Clears cached game data when PatchMgr finds it necessary, before the game is loaded.
        PatchMgr.Inst.RemoveGameCacheIfNeeded();

        SetProgress(0);
        StartCoroutine(LaunchGameCoroutine());
    }
}
