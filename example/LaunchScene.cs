using System;
using System.IO;
using System.Reflection;
using L10.Engine;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The launch scene, built as Unity's scene loader would: every object and field in place, then woken.
/// </summary>
public class LaunchScene
{
    public GameObject LaunchRoot;
    public CLaunchPatchWnd PatchWnd;
    public CLaunchMessageBox MessageBox;
    public Text PatchMessage;
    public Text BoxMessage;
    public Text ProgressText;
    public Image ProgressMask;
    public GameObject SplashPicture;
    public LaunchLTSdkCallBack SdkCallBack;

    public static LaunchScene Build()
    {
        LaunchScene s = new LaunchScene();
        GameObject scene = new GameObject("LaunchScene");
        // Built inactive so no component wakes before its fields are set; activating at the end
        // wakes everything together, as a scene load does.
        scene.SetActive(false);

        GameObject splash = Child("Splash", scene);
        s.SplashPicture = Child("SplashPicture", splash);
        s.LaunchRoot = Child("LaunchRoot", scene);
        // LaunchRoot stays hidden until the splash activates it through activeWhenDone.
        s.LaunchRoot.SetActive(false);
        s.LaunchRoot.AddComponent<RectTransform>().sizeDelta = new Vector2(Screen.width, Screen.height);
        s.LaunchRoot.AddComponent<Canvas>();
        CSplash splashScript = splash.AddComponent<CSplash>();
        splashScript.deactiveWhenDone = new[] { s.SplashPicture };
        splashScript.activeWhenDone = new[] { s.LaunchRoot };

        GameObject wnd = Child("PatchWnd", s.LaunchRoot);
        wnd.AddComponent<RectTransform>();
        s.PatchWnd = wnd.AddComponent<CLaunchPatchWnd>();
        // Read from the Resources folder beside the executable; startup throws if the file is
        // missing.
        s.PatchWnd.languageInternal = new TextAsset(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "Resources", "LanguageInternal.txt")));
        s.PatchMessage = Child("PatchMessage", wnd).AddComponent<Text>();
        GameObject box = Child("MessageBox", wnd);
        box.SetActive(false);
        s.MessageBox = box.AddComponent<CLaunchMessageBox>();
        s.BoxMessage = Child("Message", box).AddComponent<Text>();
        GameObject bar = Child("ProgressBar", wnd);
        CLaunchProgressBar progressBar = bar.AddComponent<CLaunchProgressBar>();
        s.ProgressMask = Child("Mask", bar).AddComponent<Image>();
        s.ProgressText = Child("ProgressText", bar).AddComponent<Text>();
        // These fields are found by name, so renaming one makes Set throw.
        Set(progressBar, "m_Mask", s.ProgressMask);
        Set(progressBar, "m_ProgressText", s.ProgressText);
        Set(s.MessageBox, "m_MessageText", s.BoxMessage);
        Set(s.PatchWnd, "m_PatchMessageText", s.PatchMessage);
        Set(s.PatchWnd, "m_MessageBox", s.MessageBox);
        Set(s.PatchWnd, "m_ProgressBar", progressBar);
        Set(s.PatchWnd, "m_Root", s.LaunchRoot);

        GameObject ctrlObject = Child("LaunchCtrl", scene);
        CLaunchCtrl ctrl = ctrlObject.AddComponent<CLaunchCtrl>();
        ctrl.productId = "1001";
        ctrl.gameName = "launcher";
        Set(ctrl, "m_PatchWnd", s.PatchWnd);
        s.SdkCallBack = ctrlObject.AddComponent<LaunchLTSdkCallBack>();

        scene.SetActive(true);
        return s;
    }

    public static GameObject Child(string name, GameObject parent)
    {
        GameObject go = new GameObject(name);
        go.transform.SetParent(parent.transform);
        return go;
    }

    /// <summary>Sets a serialized private field, as the scene loader does.</summary>
    public static void Set(object target, string field, object value)
    {
        // Only non-public instance fields declared on the runtime type itself are found; a private
        // field of a base class is not.
        target.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic).SetValue(target, value);
    }
}
