using LitJson;
using UnityEngine;

/// <summary>
/// Starts the SDK, logs in, then hands over to the patch window.
/// </summary>
public class CLaunchCtrl : MonoBehaviour
{
    public static CLaunchCtrl Inst { get; private set; }

    [SerializeField]
    CLaunchPatchWnd m_PatchWnd;

    [SerializeField]
    Font m_Font;

    public string productId;
    public string gameName;

    void Awake()
    {
        // Set in Awake so PatchMgr can show its restart box through Inst.
        Inst = this;
    }

    void Start()
    {
        m_PatchWnd.Init(m_Font);
        // The SDK is given this object's name, so the object should keep its name while SDK
        // callbacks are expected.
        LaunchLTSdk.setCallbackModule(gameObject.name);
        InitSdk();
    }

    void InitSdk()
    {
        LaunchLTSdk.LemonInit(productId, LocalStringInternal.CurrentLanguage.ToString(), gameName);
    }

    public void OnFinishInit(int code, string data)
    {
        if (code == 0)
        {
            LaunchLTSdk.LemonLogin();
        }
        else
        {
            // OK retries the SDK init and cancel quits. Login failure below retries the login the
            // same way.
            ShowRestartGameBox(LocalStringInternal.GetString("LaunchText22"), InitSdk, Quit);
        }
    }

    public void OnFinishLogin(int code, JsonData data)
    {
        if (code == 0)
        {
            // The login payload must hold token, sign and loginType as strings; a missing key or
            // another type throws here.
            LaunchLTSdkCallBack.LT_Token = (string)data["token"];
            LaunchLTSdkCallBack.LT_Sign = (string)data["sign"];
            LaunchLTSdkCallBack.LT_LoginType = (string)data["loginType"];
            m_PatchWnd.StartLaunch();
        }
        else
        {
            ShowRestartGameBox(LocalStringInternal.GetString("LaunchText23"), LaunchLTSdk.LemonLogin, Quit);
        }
    }

    public void ShowRestartGameBox(string msg, System.Action okAction, System.Action cancelAction)
    {
        m_PatchWnd.ShowMessageBox(msg, okAction, cancelAction);
    }

    void Quit()
    {
        Application.Quit();
    }
}
