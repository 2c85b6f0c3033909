using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using FB.Engine;
using LitJson;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// A new world for each test, as a new start of the app: an empty persistentDataPath, new singletons, a new
/// engine stand-in, test-made streaming assets and, where asked, a patch server.
/// </summary>
public abstract class LaunchTest : IDisposable
{
    /// <summary>
    /// Data is one folder per process, shared by every test and wiped by each constructor.
    /// Streaming is new for each test instance and is deleted in Dispose.
    /// </summary>
    protected static readonly string Data = Path.Combine(Path.GetTempPath(), "launcher-tests-" + Environment.ProcessId);
    protected readonly string Streaming = Path.Combine(Path.GetTempPath(), "launcher-streaming-" + Guid.NewGuid().ToString("N"));
    protected readonly List<string> Logs = new List<string>();
    protected readonly List<string> Requests = new List<string>();
    protected LaunchScene Scene;
    HttpListener m_Server;

    protected LaunchTest()
    {
        Application.persistentDataPath = Data;
        if (Directory.Exists(Data))
        {
            // Deleting and recreating the folder leaves it empty for each test, whatever an
            // earlier test wrote there.
            Directory.Delete(Data, true);
        }
        Directory.CreateDirectory(Data);
        Host.Reset();
        CClientVersion.g_VersionInfo = "1";
        NewProcess(typeof(PatchMgr));
        NewProcess(typeof(Launcher));
        Application.streamingAssetsPath = new Uri(Streaming).AbsoluteUri;
        // Unsubscribed in Dispose, so later tests do not add to this instance's Logs.
        Application.logMessageReceived += OnLog;
    }

    /// <summary>A singleton as a new start of the app has it.</summary>
    static void NewProcess(Type singleton)
    {
        // Replaces the private static s_Inst with a new instance built through its non-public
        // constructor. A type without that field throws a NullReferenceException here.
        singleton.GetField("s_Inst", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, Activator.CreateInstance(singleton, true));
    }

    public void Dispose()
    {
        Application.logMessageReceived -= OnLog;
        if (m_Server != null)
        {
            m_Server.Close();
        }
        if (Directory.Exists(Streaming))
        {
            Directory.Delete(Streaming, true);
        }
    }

    void OnLog(string condition, string stackTrace, LogType type)
    {
        // Logs is locked here and in Logged, so that a write and a read on different threads do
        // not overlap.
        lock (Logs)
        {
            Logs.Add(condition);
        }
    }

    protected bool Logged(string text)
    {
        lock (Logs)
        {
            return Logs.Any(l => l.Contains(text));
        }
    }

    /// <summary>Serves a folder on 127.0.0.1 (a free port unless given), answering 404 for what it lacks.</summary>
    protected string Serve(string folder, int port = 0)
    {
        if (port == 0)
        {
            // Port 0 makes the system pick a free port; the probe reads that port and stops, and
            // the HttpListener below takes the number.
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
        }
        m_Server = new HttpListener();
        m_Server.Prefixes.Add("http://127.0.0.1:" + port + "/");
        m_Server.Start();
        // The thread keeps its own reference, so it serves the listener started here even if
        // m_Server is replaced.
        HttpListener server = m_Server;
        new Thread(() =>
        {
            while (server.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    // GetContext throws once Dispose closes the listener, which ends the thread.
                    context = server.GetContext();
                }
                catch (Exception)
                {
                    return;
                }
                // A request for /2/android/Android is recorded as 2/android/Android. It is
                // recorded before the answer and even for a 404, so Requested sees every path
                // asked for.
                string path = Uri.UnescapeDataString(context.Request.Url.AbsolutePath.TrimStart('/'));
                lock (Requests)
                {
                    Requests.Add(path);
                }
                string file = Path.Combine(folder, path);
                bool found = File.Exists(file);
                context.Response.StatusCode = found ? 200 : 404;
                if (found)
                {
                    byte[] body = File.ReadAllBytes(file);
                    context.Response.OutputStream.Write(body, 0, body.Length);
                }
                context.Response.Close();
            }
        }) { IsBackground = true }.Start();
        return "http://127.0.0.1:" + port + "/";
    }

    protected bool Requested(string path)
    {
        lock (Requests)
        {
            return Requests.Contains(path);
        }
    }

    protected static void Write(string path, string text)
    {
        Directory.CreateDirectory(Path.GetDirectoryName(path));
        File.WriteAllText(path, text);
    }

    /// <summary>A checksum bundle in the stand-in's format, its list built with AddNewData.</summary>
    protected static string ChecksumBundle(params string[] nameSizeChecksum)
    {
        CResourceCheckSumData data = ScriptableObject.CreateInstance<CResourceCheckSumData>();
        // Arguments come as triples of name, size and checksum, so PatchWorld's six strings give
        // two entries. A count not divisible by three throws at i + 1 or i + 2.
        for (int i = 0; i < nameSizeChecksum.Length; i += 3)
        {
            data.AddNewData(nameSizeChecksum[i], int.Parse(nameSizeChecksum[i + 1]), nameSizeChecksum[i + 2], string.Empty, 0, 0);
        }
        JsonData asset = JsonMapper.ToObject(JsonMapper.ToJson(data));
        asset["type"] = "CResourceCheckSumData";
        JsonData bundle = new JsonData();
        bundle["checksum.asset"] = asset;
        return bundle.ToJson();
    }

    protected static string Prefab(string name)
    {
        // A bundle with one GameObject asset that carries a GameLauncher; its name tells which
        // copy was loaded.
        return "{\"gamelauncher.prefab\": {\"type\": \"GameObject\", \"name\": \"" + name + "\", \"components\": [\"GameLauncher\"]}}";
    }

    protected const string PrefabPath = "assets/fblobby/gamelauncher.prefab.bd";

    /// <summary>
    /// Streaming assets that ship the launcher prefab "Streaming" (and old.bd), the main expansion file in
    /// place, and a server whose version 2 changes the prefab to "Patched" and drops old.bd.
    /// </summary>
    protected string PatchWorld(int minVersion = 1, int maxVersion = 2)
    {
        // The server folder sits inside Streaming, so Dispose deletes it with the rest.
        string server = Server;
        string url = Serve(server);
        Write(BuildConfig, "version_url=" + url + "get_version\nOPEN_LOG=1\n");
        Write(Path.Combine(Streaming, "assets/checksum.asset.bd"), ChecksumBundle(PrefabPath, "100", "s1", "assets/old.bd", "3", "o1"));
        Write(Path.Combine(Streaming, PrefabPath), Prefab("Streaming"));
        Write(Path.Combine(Data, "obb/main.obb"), "obb");
        // The version answer points resource_url back at the same server, whose version 2 files
        // lie under 2/android/.
        Write(Path.Combine(server, "get_version"), "{\"min_ver\": " + minVersion + ", \"max_ver\": " + maxVersion + ", \"resource_url\": \"" + url + "\"}");
        Write(Path.Combine(server, "2/android/Android"), "{}");
        Write(Path.Combine(server, "2/android/" + PrefabPath), Prefab("Patched"));
        // The size given for the prefab is the length of the patched prefab text served above.
        Write(Path.Combine(server, "2/android/assets/checksum.asset.bd"), ChecksumBundle(PrefabPath, Prefab("Patched").Length.ToString(), "s2"));
        return url;
    }

    protected string Server
    {
        get { return Path.Combine(Streaming, "server"); }
    }

    protected string BuildConfig
    {
        get { return Path.Combine(Streaming, "build_config.txt"); }
    }

    /// <summary>Loads the launch scene; its SDK logs in and starts the patch window.</summary>
    protected void Launch()
    {
        Host.Reset();
        // The token is cleared after the reset so that only a login in this scene ends the wait.
        LaunchLTSdkCallBack.LT_Token = null;
        Scene = LaunchScene.Build();
        RunUntil(() => LaunchLTSdkCallBack.LT_Token != null);
    }

    protected string Box
    {
        // Null whenever the box is hidden, whatever text it last showed.
        get { return Scene.MessageBox.gameObject.activeSelf ? Scene.BoxMessage.text : null; }
    }

    protected bool Launched
    {
        // A destroyed root compares equal to null through the stub's == operator, so this turns
        // true once the root is destroyed.
        get { return Scene.LaunchRoot == null; }
    }

    protected static string Text(string key)
    {
        return LocalStringInternal.GetString(key);
    }

    protected static void RunUntil(Func<bool> done, double seconds = 20)
    {
        // The limit is wall-clock time, 20 seconds by default, and each turn runs one frame and
        // then sleeps 2 ms. The final assert fails the test on a timeout.
        DateTime end = DateTime.Now.AddSeconds(seconds);
        while (!done() && DateTime.Now < end)
        {
            Host.RunFrame();
            Thread.Sleep(2);
        }
        Assert.True(done());
    }

    /// <summary>Runs until a box shows or the launch ends, and gives the box's text.</summary>
    protected string NextBox()
    {
        // The wait also stops when the host has quit, and then Box may be null.
        RunUntil(() => Box != null || Launched || Host.HasQuit);
        return Box;
    }
}
