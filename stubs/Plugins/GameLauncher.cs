// Stand-in for the game's own launcher script, which gamelauncher.prefab carries (the game itself is no
// part of this project): when it starts, it reports the game as launched.
using FB.Engine;
using UnityEngine;

public class GameLauncher : MonoBehaviour
{
    void Start()
    {
        Debug.Log("GameLauncher: the game starts from " + gameObject.name);
        Launcher.Inst.Result = EnumLauncherResult.Succeeded;
        Launcher.Inst.Status = EnumLauncherStatus.Done;
    }
}
