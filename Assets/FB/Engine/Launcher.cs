using System.Runtime.InteropServices;
using System.Collections;
using UnityEngine;
using System.IO;
using System;
using System.Text;
namespace FB.Engine
{
    public class Launcher
    {
        /// <summary>
        /// Created with the type; the private constructor keeps it the only instance.
        /// </summary>
        private static Launcher s_Inst = new Launcher();        
        public static Launcher Inst
        {
            get
            {
                return s_Inst;
            }
        }

        private Launcher()
        {   
            UseBundle = true;
        }
        
        [DllImport("UnityHelper", EntryPoint = "LoadGame")]
        static extern bool LoadGame(IntPtr code, int size, int buildType, string version);
        private WWW m_WWW = null;
        private GameObject m_LauncherGO = null;
        private string CODE_ASSET_NAME              = @"assets/res/code.bytes";
        private string CODE_BUNDLE_NAME             = @"assets/res/code.bytes.bd";
        private string GAMELAUNCHER_ASSET_NAME      = @"gamelauncher.prefab";
        private string GAMELAUNCHER_BUNDLE_NAME     = @"assets/fblobby/gamelauncher.prefab.bd";

        private const string keyStr = "CODE_ENCRYPTION_KEY_PLACEHOLDER";
		/// <summary>
		/// Prefix that LuaDecrypt requires before decoding; it is left out of the output.
		/// </summary>
		private const string headStr = "163.@LUAHEAD";
        public EnumLauncherResult Result { get; set; }
        public EnumLauncherStatus Status { get; set; }
        public float PreloadResourceProgress { get; set; }
        public bool UseBundle { get; private set; }

        public IEnumerator LaunchGameCoroutine()
        {
            // No yield separates these assignments, so pollers see LoadCommon first. Done is set
            // here only on the failure path.
            Status = EnumLauncherStatus.LoadGameLauncher;		
            PreloadResourceProgress = 0;
            
            Status = EnumLauncherStatus.LoadCommon;

            GameObject prefab = null;
            int launchCode = 0;
            if (UseBundle)
            {
                // from persistent
                if (PatchMgr.Inst.GetFilePatchStatus(GAMELAUNCHER_BUNDLE_NAME) == EnumFilePatchStatus.Patched)
                {
                    // launchCode records how far loading got and is logged: 1 to 3 on the patch
                    // path (patched, file found, bundle opened), 4 to 6 on the streaming path
                    // (request started, finished, bundle opened).
                    launchCode = 1;

                    string patchPath = PatchMgr.Inst.PatchPath + GAMELAUNCHER_BUNDLE_NAME;
                    if(File.Exists(patchPath))
                    {
                        launchCode = 2;

                        AssetBundle patchBundle = AssetBundle.LoadFromFile(patchPath);
                        if (patchBundle != null)
                        {
                            launchCode = 3;

                            prefab = patchBundle.LoadAsset(GAMELAUNCHER_ASSET_NAME) as GameObject;
                            // Unload(false) frees the bundle but keeps the loaded prefab usable.
                            patchBundle.Unload(false);
                        }
                    }
                }
                // from streaming
                else
                {                               
                    launchCode = 4;

                    string url = L10.Engine.CSplash.WWW_PREFIX  + Application.streamingAssetsPath + @"/" + GAMELAUNCHER_BUNDLE_NAME;
                    m_WWW = new WWW(url);
                    yield return m_WWW;
                    yield return null; // www複数チェック防止
                    AssetBundle bundle = PatchMgr.AssetBundleFromWWW(m_WWW);
                    m_WWW = null;
                    
                    launchCode = 5;

                    if (bundle != null)
                    {
                        // load prefab
                        launchCode = 6;

                        prefab = bundle.LoadAsset(GAMELAUNCHER_ASSET_NAME) as GameObject;
                        bundle.Unload(false);
                    }
                }
            }

            // Either path can leave prefab null; the failure sets Done and Failed so the window
            // stops polling and shows its error.
            if(prefab == null)
            {
                Status = EnumLauncherStatus.Done;
                Result = EnumLauncherResult.Failed;
                Debug.LogError("Launcher11 failed to load GameLauncher.prefab: " + GAMELAUNCHER_ASSET_NAME + ", code " + launchCode);
                yield break;
            }
            
            Debug.Log("Launcher11 launchCode = " + launchCode);
            
            Debug.Log("Launcher11 - 1");
            m_LauncherGO = GameObject.Instantiate(prefab) as GameObject;
            Debug.Log("Launcher11 - 2");
        }

        public void OnLaunchSucceeded()
        {
            GameObject.Destroy(m_LauncherGO);
        }

        /// <summary>
        /// Works in place and returns the same array. Each byte is XORed with a running key byte
        /// seeded from the key at index length modulo key length, then raised, wrapping at 256, by
        /// each plaintext byte. With seed 0x10 and input 41 42: 0x41 ^ 0x10 = 0x51, the key becomes
        /// 0x51, and 0x42 ^ 0x51 = 0x13.
        /// </summary>
        public byte[] Encrypt(byte[] codeByte)
        {
            byte[] keyByte = System.Text.Encoding.Default.GetBytes(keyStr);
            byte preKeyByte = keyByte[codeByte.Length % keyByte.Length];
            for (int i = 0; i < codeByte.Length; i++)
            {
                byte oldByte = codeByte[i];
                codeByte[i] = (byte)(codeByte[i] ^ preKeyByte);
                preKeyByte += oldByte;
            }
            return codeByte;
        }

        /// <summary>
        /// Inverse of Encrypt: the key grows by each recovered byte, so 51 13 with seed 0x10 gives
        /// back 41 42. The length does not change, so the seed index matches.
        /// </summary>
        public byte[] Decrypt(byte[] codeByte)
        {

            byte[] keyByte = System.Text.Encoding.Default.GetBytes(keyStr);
            byte preKeyByte = keyByte[codeByte.Length % keyByte.Length];
            for (int i = 0; i < codeByte.Length; i++)
            {
                codeByte[i] = (byte)(codeByte[i] ^ preKeyByte);
                preKeyByte += codeByte[i];
            }
            return codeByte;
        }

        /// <summary>
        /// Data that does not start with headStr comes back unchanged. Otherwise the rest is
        /// decoded as in Decrypt into a new array, with the seed index taken from the full length
        /// including the header.
        /// </summary>
        public byte[] LuaDecrypt(byte[] codeByte)
        {
            byte[] headByte = System.Text.Encoding.Default.GetBytes(headStr);
            if (codeByte.Length < headByte.Length) return codeByte;
            for (int i = 0; i < headByte.Length; i++)
            {
                if (headByte[i] != codeByte[i]) return codeByte;
            }
            byte[] keyByte = System.Text.Encoding.Default.GetBytes(keyStr);
            byte preKeyByte = keyByte[codeByte.Length % keyByte.Length];
            byte[] result = new byte[codeByte.Length - headByte.Length];
            for (int i = 0; i < codeByte.Length - headByte.Length; i++)
            {
                result[i] = (byte)(codeByte[i + headByte.Length] ^ preKeyByte);
                preKeyByte += result[i];
            }
            return result;
        }
    }
}
