using UnityEngine;

namespace OutGame
{
    public static class NativeUtility
    {
        public enum NETWORK_INFO
        {
            NONE,
            NETWORK,
        }

        public static NETWORK_INFO GetNetworkInfo()
        {
            return Application.internetReachability != NetworkReachability.NotReachable ? NETWORK_INFO.NETWORK : NETWORK_INFO.NONE;
        }
    }
}
