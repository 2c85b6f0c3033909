// Stand-in for the game SDK's Java activity (sign-in, analytics and ads: not rebuilt). It answers as the
// SDK does, through UnitySendMessage to the callback module's OnSdkMsgCallback on a later frame.
using System;
using System.Security.Cryptography;
using System.Text;
using LitJson;
using UnityEngine;

namespace com.lemongame.basket.lmsdk4unityplugin
{
    public class MainActivity
    {
        public static MainActivity m_Instance = new MainActivity();

        string m_CallbackModule;

        public void setCallbackModule(string module)
        {
            m_CallbackModule = module;
        }

        public void lemonInit(string productId, string language, string gameName)
        {
            Debug.Log(string.Format("MainActivity.lemonInit {0} {1} {2}", productId, language, gameName));
            Answer("OnLemonInitDone", string.Empty);
        }

        public void lemonLogin()
        {
            string token = Guid.NewGuid().ToString("N");
            JsonData data = new JsonData();
            data["token"] = token;
            data["sign"] = Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(token))).ToLowerInvariant();
            data["loginType"] = "guest";
            Answer("OnLemonLoginDone", data);
        }

        public void LMRecourseAgree()
        {
            Debug.Log("MainActivity.LMRecourseAgree: the player agrees");
            Answer("OnLemonResourceAgree", string.Empty);
        }

        public void AfEvent(string eventName, string jsonStr)
        {
            Debug.Log("MainActivity.AfEvent " + eventName + " " + jsonStr);
        }

        public void LemonTapjoyEvent(string eventCategory)
        {
            Debug.Log("MainActivity.LemonTapjoyEvent " + eventCategory);
        }

        public void LemonRequestPlacement(string name)
        {
            Debug.Log("MainActivity.LemonRequestPlacement " + name);
        }

        public static void doRestart(int delay)
        {
            Debug.Log("MainActivity.doRestart " + delay);
        }

        public static void mountObb(string obbPath)
        {
            Debug.Log("MainActivity.mountObb " + obbPath);
        }

        void Answer(string callbackType, JsonData data)
        {
            JsonData answer = new JsonData();
            answer["callbackType"] = callbackType;
            answer["code"] = 0;
            answer["data"] = data;
            Host.UnitySendMessage(m_CallbackModule, "OnSdkMsgCallback", answer.ToJson());
        }
    }
}
