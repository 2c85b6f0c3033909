/*
 * Receives JSON messages from the SDK and routes them: init and login results go to CLaunchCtrl,
 * and a resource agreement starts PatchMgr's patch download. Static helpers hold the login details
 * and format event names before handing them to LaunchLTSdk.
 */
using UnityEngine;
using FB.Engine;
using LitJson;

public class LaunchLTSdkCallBack : MonoBehaviour 
{
	const string CALLBACKTYPE_OnLemonInitDone       = "OnLemonInitDone";
	const string CALLBACKTYPE_OnLemonLoginDone      = "OnLemonLoginDone";
    const string CALLBACKTYPE_OnLemonResourceAgree  = "OnLemonResourceAgree";
	
	const string LOGINTYPE_GOOGLE        = "google";
	const string LOGINTYPE_GOOGLEPLUS    = "googleplus";
	const string LOGINTYPE_FACEBOOK      = "facebook";
	const string LOGINTYPE_GUEST         = "guest";
	
	public static string LT_Token{ get; set; }
	public static string LT_Sign{  get; set; }
	public static string LT_LoginType { get; set; }

	public void OnSdkMsgCallback(string jsonStr) 
    {
		// Expects callbackType as a string and code as an integer; unknown callback types are
		// ignored.
		JsonData data = JsonMapper.ToObject(jsonStr);
		string callBack = (string)data["callbackType"];
		int 	code  = (int)data["code"];
		switch(callBack)
		{
		case CALLBACKTYPE_OnLemonInitDone:
			CLaunchCtrl.Inst.OnFinishInit(code, (string)data["data"]);
			break;
		case CALLBACKTYPE_OnLemonLoginDone:
			CLaunchCtrl.Inst.OnFinishLogin(code, data["data"]);
			break;
        case CALLBACKTYPE_OnLemonResourceAgree:
            StartCoroutine(PatchMgr.Inst.DownloadPatch(this));
            break;
		}
	}

    /// <summary>
    /// True for the google and googleplus login types; LT_LoginType must be set first.
    /// </summary>
    public static bool IsGoogleLogin()
    {
        return LT_LoginType.Equals(LOGINTYPE_GOOGLE) || LT_LoginType.Equals(LOGINTYPE_GOOGLEPLUS);
    }

	public static void LTTapJoyEvent(string evenCategory)
	{
        LTTapJoyEvent(evenCategory, null);
	}
	
	public static void LTTapJoyEvent(string evenCategory, int format)
	{
        LTTapJoyEvent(evenCategory, format.ToString());
	}

    /// <summary>
    /// A null or empty formatStr sends evenCategory as is; otherwise evenCategory is a format
    /// string whose {0} takes formatStr, so the int overload turns 3 into "3".
    /// </summary>
    public static void LTTapJoyEvent(string evenCategory, string formatStr)
    {
        LTTapJoyEvent(evenCategory, formatStr, string.Empty, string.Empty, string.Empty, string.Empty, 0);
    }

    public static void LTTapJoyEvent(string evenCategory, string formatStr, string eventName, string eventParameter1, string eventParameter2, string value1Name, int value1)
    {
        Debug.Log("LTTapJoyEvent: " + evenCategory);
        if(string.IsNullOrEmpty(formatStr))
        {
            LaunchLTSdk.LemonTapjoyEvent(evenCategory, eventName, eventParameter1, eventParameter2, value1Name, value1);
        }
        else
        {
            LaunchLTSdk.LemonTapjoyEvent(string.Format(evenCategory, formatStr), eventName, eventParameter1, eventParameter2, value1Name, value1);
        }
        
    }

	public static void LTAfEvent(string eventName)
	{
        LTAfEvent(eventName, null, null);
	}
	
	public static void LTAfEvent(string eventName, int value)
    {
        LTAfEvent(eventName, null, value.ToString());
    }

    public static void LTAfEvent(string eventName, string jsonStr, string value)
    {
        Debug.Log("LTAfEvent: " + eventName);
        int upLevel = 0;
        // Level events are sent only when the name is the level template and value parses: "10"
        // becomes af_level_achieved_10 if 10 is in APPSFLYER_UP_LEVELS, otherwise nothing is sent.
        // If value does not parse, the else branch sends the unformatted name.
        if (eventName.Equals("af_level_achieved_{0}") && int.TryParse(value, out upLevel))  
        {
            if((TapJoyEvent.APPSFLYER_UP_LEVELS.Contains(upLevel)))
            {
                LaunchLTSdk.AfEvent(string.Format(eventName, upLevel), jsonStr);
            }
        }
        else // other event
        {
            Debug.Log("LaunchLTSdk.AfEvent");
            LaunchLTSdk.AfEvent(eventName, jsonStr);
        }
    }
}
