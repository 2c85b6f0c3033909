using System;
using System.IO;
using System.Threading;
using FB.Engine;
using UnityEngine;

/// <summary>
/// Plays the host's part: sets the app's folders, loads the launch scene and runs frames, showing what the
/// screen shows and taking the player's taps on the message box from standard input.
/// </summary>
public static class Program
{
    /// <summary>
    /// An effects argument runs the demo instead, so it never names the data folder. The exit code
    /// is 0 only when the launcher ends Done and Succeeded.
    /// </summary>
    public static int Main(string[] args)
    {
        if (args.Length > 0 && args[0] == "effects")
        {
            RunEffects();
            return 0;
        }
        // The default data folder is run, relative to the current directory.
        Application.persistentDataPath = Path.GetFullPath(args.Length > 0 ? args[0] : "run");
        Application.streamingAssetsPath = new Uri(Path.Combine(AppContext.BaseDirectory, "StreamingAssets")).AbsoluteUri;
        // The main and backup templates both point at the local server, so a fallback lookup lands
        // there too.
        CLaunchPatchWnd.PUBLIC_NEW_VERSION_URL_TEMPLATE = CLaunchPatchWnd.BACKUP_PUBLIC_NEW_VERSION_URL_TEMPLATE =
            "http://127.0.0.1:8424/get_channel_package_url?channel={0}";

        LaunchScene scene = LaunchScene.Build();
        string message = string.Empty, progress = string.Empty, box = "(hidden)";
        // A destroyed LaunchRoot compares equal to null, which also ends the loop.
        while (!Host.HasQuit && scene.LaunchRoot != null)
        {
            Host.RunFrame();
            Show("message", scene.PatchMessage.gameObject.activeSelf ? scene.PatchMessage.text : string.Empty, ref message);
            Show("progress", scene.ProgressText.text, ref progress);
            Show("box", scene.MessageBox.gameObject.activeSelf ? scene.BoxMessage.text : "(hidden)", ref box);
            if (scene.MessageBox.gameObject.activeSelf)
            {
                Console.Write("[Enter or y: OK, n: Cancel] ");
                string tap = Console.ReadLine();
                // End of input counts as Cancel, so a drained pipe cannot keep answering OK; any
                // other answer, empty included, is OK.
                if (tap == null || tap.Trim() == "n")
                {
                    scene.MessageBox.OnClickCancel();
                }
                else
                {
                    scene.MessageBox.OnClickOk();
                }
            }
            Thread.Sleep(16);
        }
        bool launched = Launcher.Inst.Status == EnumLauncherStatus.Done && Launcher.Inst.Result == EnumLauncherResult.Succeeded;
        Console.WriteLine(launched ? "launched" : "quit");
        return launched ? 0 : 1;
    }

    /// <summary>
    /// Prints only changes; null counts as empty.
    /// </summary>
    static void Show(string what, string now, ref string shown)
    {
        now = now ?? string.Empty;
        if (now != shown)
        {
            Console.WriteLine(what + ": " + now);
        }
        shown = now;
    }

    /// <summary>One object for each of the four effect scripts, about two seconds of frames.</summary>
    static void RunEffects()
    {
        GameObject root = new GameObject("Effects");
        // The root stays inactive while it is built, so deadTime is set before the scripts wake.
        root.SetActive(false);
        Renderer scroll = LaunchScene.Child("AnimationScrollTexture", root).AddComponent<Renderer>();
        scroll.gameObject.AddComponent<AnimationScrollTexture>();
        Renderer reverse = LaunchScene.Child("ReverseScrollTexture", root).AddComponent<Renderer>();
        reverse.gameObject.AddComponent<ReverseScrollTexture>();
        Renderer sheet = LaunchScene.Child("AnimationSpriteSheet", root).AddComponent<Renderer>();
        sheet.gameObject.AddComponent<AnimationSpriteSheet>();
        GameObject dead = LaunchScene.Child("DeadTime", root);
        dead.AddComponent<DeadTime>().deadTime = 1;
        root.SetActive(true);

        float nextPrint = 0;
        bool deadShown = false;
        while (Time.time < 2)
        {
            Host.RunFrame();
            if (Time.time >= nextPrint)
            {
                // Stepping from the last mark keeps the prints on 0, 0.5, 1 and 1.5 s.
                nextPrint += 0.5f;
                Console.WriteLine(string.Format("t={0:F2} scroll offset {1}, reverse offset {2}, sprite sheet offset {3} scale {4}", Time.time,
                    scroll.material.mainTextureOffset, reverse.material.mainTextureOffset,
                    sheet.material.GetTextureOffset("_MainTex"), sheet.material.GetTextureScale("_MainTex")));
            }
            if (dead == null && !deadShown)
            {
                deadShown = true;
                Console.WriteLine(string.Format("t={0:F2} DeadTime's object is gone (deadTime 1)", Time.time));
            }
            Thread.Sleep(16);
        }
    }
}
