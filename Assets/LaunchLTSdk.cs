/*
 * Static wrappers that forward SDK calls to a Java class on Android, each passing its method name
 * and arguments to CallSdkApi.
 */
using UnityEngine;

public class LaunchLTSdk : MonoBehaviour {

    /// <summary>
    /// Java class whose static m_Instance receives every call.
    /// </summary>
    const string SDK_UNITY_CLASS = "com.lemongame.basket.lmsdk4unityplugin.MainActivity";

    public static void LemonLogin() {
        CallSdkApi(SDK_UNITY_CLASS, "lemonLogin");
    }

    public static void setCallbackModule(string module) {
        CallSdkApi(SDK_UNITY_CLASS, "setCallbackModule", module);
    }

    public static void LemonInit(string productId, string language, string gameName) {
        CallSdkApi(SDK_UNITY_CLASS, "lemonInit", productId, language, gameName);
    }

    public static void LMRecourseAgree() {
        CallSdkApi(SDK_UNITY_CLASS, "LMRecourseAgree");
    }

    public static void AfEvent(string eventName, string jsonStr) {
        CallSdkApi(SDK_UNITY_CLASS, "AfEvent", eventName, jsonStr);
    }

    public static void LemonTapjoyEvent(string evenCategory, string eventName, string eventParameter1, string eventParameter2, string value1Name, int value1) {
        CallSdkApi(SDK_UNITY_CLASS, "LemonTapjoyEvent", evenCategory);
    }

    public static void LemonRequestPlacement(string name) {
        CallSdkApi(SDK_UNITY_CLASS, "LemonRequestPlacement", name);
    }

    /// <summary>
    /// Fetches the class's static m_Instance and calls apiName on it with the given arguments; the
    /// using blocks release both Java references afterwards. Works only where AndroidJavaClass is
    /// available.
    /// </summary>
    public static void CallSdkApi(string className, string apiName, params object[] objs) {
        using (AndroidJavaClass mainClass = new AndroidJavaClass(className)) 
        using (AndroidJavaObject mainObject = mainClass.GetStatic<AndroidJavaObject>("m_Instance")) {
            mainObject.Call(apiName, objs);
        }
    }
}
