// Stand-in for Unity's engine classes that the launcher calls: values, time, screen, log, application,
// assets, attributes and the yield instructions of coroutines.
using System;
using System.Collections;
using System.Net.NetworkInformation;

namespace UnityEngine
{
    public struct Vector2
    {
        public float x;
        public float y;

        public Vector2(float x, float y)
        {
            this.x = x;
            this.y = y;
        }

        public override string ToString()
        {
            return string.Format("({0:F2}, {1:F2})", x, y);
        }
    }

    public struct Vector3
    {
        public float x;
        public float y;
        public float z;

        public static Vector3 one
        {
            get { return new Vector3(1, 1, 1); }
        }

        public Vector3(float x, float y, float z)
        {
            this.x = x;
            this.y = y;
            this.z = z;
        }
    }

    public struct Rect
    {
        public float x;
        public float y;
        public float width;
        public float height;

        public Rect(float x, float y, float width, float height)
        {
            this.x = x;
            this.y = y;
            this.width = width;
            this.height = height;
        }
    }

    public static class Time
    {
        /// <summary>Seconds since the start, fixed for the frame (set by Host.RunFrame).</summary>
        public static float time { get; internal set; }
    }

    public static class Screen
    {
        public static int width { get; private set; } = 1280;
        public static int height { get; private set; } = 720;

        /// <summary>
        /// Takes effect at once here; Unity applies a new resolution when the current frame ends.
        /// </summary>
        public static void SetResolution(int width, int height, bool fullscreen)
        {
            Screen.width = width;
            Screen.height = height;
        }
    }

    public enum LogType
    {
        Error,
        Assert,
        Warning,
        Log,
        Exception
    }

    public class Logger
    {
        public bool logEnabled { get; set; } = true;
    }

    public static class Debug
    {
        public static Logger logger { get; } = new Logger();

        public static void Log(object message)
        {
            Write(message, LogType.Log);
        }

        public static void LogError(object message)
        {
            Write(message, LogType.Error);
        }

        static void Write(object message, LogType type)
        {
            if (!logger.logEnabled)
            {
                return;
            }
            string text = message == null ? "Null" : message.ToString();
            Console.Error.WriteLine((type == LogType.Error ? "[error] " : "[log] ") + text);
            Application.OnLog(text, type);
        }
    }

    public enum RuntimePlatform
    {
        WindowsEditor,
        IPhonePlayer,
        Android
    }

    public enum NetworkReachability
    {
        NotReachable,
        ReachableViaCarrierDataNetwork,
        ReachableViaLocalAreaNetwork
    }

    public static class Application
    {
        public delegate void LogCallback(string condition, string stackTrace, LogType type);

        public static event LogCallback logMessageReceived;

        /// <summary>Set by the host before first use.</summary>
        public static string persistentDataPath { get; set; }

        /// <summary>Set by the host before first use: a file:// URL, as it is a jar:file:// URL on Android.</summary>
        public static string streamingAssetsPath { get; set; }

        /// <summary>
        /// Always Android in this stub; Unity reports the platform it runs on.
        /// </summary>
        public static RuntimePlatform platform
        {
            get { return RuntimePlatform.Android; }
        }

        public static NetworkReachability internetReachability
        {
            get { return NetworkInterface.GetIsNetworkAvailable() ? NetworkReachability.ReachableViaLocalAreaNetwork : NetworkReachability.NotReachable; }
        }

        /// <summary>
        /// Only sets Host.HasQuit for the host loop; Unity closes the player.
        /// </summary>
        public static void Quit()
        {
            Host.HasQuit = true;
        }

        /// <summary>
        /// Only records and prints the URL; Unity hands it to the system to open.
        /// </summary>
        public static void OpenURL(string url)
        {
            Host.OpenedURL = url;
            Console.WriteLine("OpenURL: " + url);
        }

        internal static void OnLog(string text, LogType type)
        {
            LogCallback callback = logMessageReceived;
            if (callback != null)
            {
                callback(text, string.Empty, type);
            }
        }
    }

    public class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject
        {
            return Activator.CreateInstance<T>();
        }
    }

    public class TextAsset : Object
    {
        public TextAsset(string text)
        {
            this.text = text;
        }

        public string text { get; private set; }
    }

    public class Font : Object
    {
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class SerializeField : Attribute
    {
    }

    public class YieldInstruction
    {
        /// <summary>True while a coroutine that yielded this must wait.</summary>
        internal virtual bool keepWaiting
        {
            get { return false; }
        }
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        readonly float m_Until;

        public WaitForSeconds(float seconds)
        {
            m_Until = Time.time + seconds;
        }

        internal override bool keepWaiting
        {
            get { return Time.time < m_Until; }
        }
    }

    public sealed class Coroutine : YieldInstruction
    {
        readonly MonoBehaviour m_Owner;
        readonly IEnumerator m_Routine;
        internal bool m_Done;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine)
        {
            m_Owner = owner;
            m_Routine = routine;
        }

        internal override bool keepWaiting
        {
            get { return !m_Done; }
        }

        /// <summary>Runs to the next yield once what it waits for is there; it ends with its behaviour's object.</summary>
        internal void Step()
        {
            if (m_Owner == null || !m_Owner.gameObject.activeInHierarchy)
            {
                m_Done = true;
            }
            YieldInstruction wait = m_Routine.Current as YieldInstruction;
            if (m_Done || (wait != null && wait.keepWaiting))
            {
                return;
            }
            try
            {
                m_Done = !m_Routine.MoveNext();
            }
            catch (Exception e)
            {
                m_Done = true;
                Debug.LogError(e);
            }
        }
    }
}
