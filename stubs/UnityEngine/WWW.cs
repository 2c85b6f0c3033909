// Stand-in for Unity's WWW and AssetBundle. A bundle here is UTF-8 JSON: an object whose keys are asset
// names, each an object with "type" (the asset's class) and its serialized fields; a "GameObject" asset
// has "name" and "components" (the class names of its components).
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using LitJson;

namespace UnityEngine
{
    public class WWW : YieldInstruction
    {
        static readonly HttpClient s_Client = new HttpClient();
        volatile bool m_Done;
        byte[] m_Bytes = new byte[0];
        string m_Error;

        public WWW(string url)
        {
            this.url = url;
            Task.Run(() => Fetch(url));
        }

        async Task Fetch(string url)
        {
            try
            {
                Uri uri = new Uri(url);
                if (uri.IsFile)
                {
                    m_Bytes = File.ReadAllBytes(uri.LocalPath);
                }
                else
                {
                    using (HttpResponseMessage response = await s_Client.GetAsync(uri))
                    {
                        m_Bytes = await response.Content.ReadAsByteArrayAsync();
                        if (!response.IsSuccessStatusCode)
                        {
                            m_Error = (int)response.StatusCode + " " + response.ReasonPhrase;
                        }
                    }
                }
            }
            catch (Exception e)
            {
                m_Error = e.Message;
            }
            m_Done = true;
        }

        public string url { get; private set; }

        public bool isDone
        {
            get { return m_Done; }
        }

        public float progress
        {
            // Progress jumps from 0 to 1 when the fetch ends, whereas Unity's WWW reports the
            // share of the download received so far.
            get { return m_Done ? 1 : 0; }
        }

        public string error
        {
            get { return m_Done ? m_Error : null; }
        }

        public byte[] bytes
        {
            get { return m_Done ? m_Bytes : new byte[0]; }
        }

        public string text
        {
            get { return Encoding.UTF8.GetString(bytes); }
        }

        public AssetBundle assetBundle
        {
            get { return AssetBundle.LoadFromMemory(bytes); }
        }

        internal override bool keepWaiting
        {
            get { return !m_Done; }
        }
    }

    public class AssetBundle : Object
    {
        readonly JsonData m_Assets;

        AssetBundle(JsonData assets)
        {
            m_Assets = assets;
        }

        public static AssetBundle LoadFromFile(string path)
        {
            return File.Exists(path) ? LoadFromMemory(File.ReadAllBytes(path)) : null;
        }

        public static AssetBundle LoadFromMemory(byte[] binary)
        {
            try
            {
                JsonData assets = JsonMapper.ToObject(Encoding.UTF8.GetString(binary));
                return assets.IsObject ? new AssetBundle(assets) : null;
            }
            catch (Exception)
            {
                return null;
            }
        }

        public T LoadAsset<T>(string name) where T : Object
        {
            return LoadAsset(name) as T;
        }

        public Object LoadAsset(string name)
        {
            foreach (KeyValuePair<string, JsonData> asset in m_Assets)
            {
                if (!string.Equals(asset.Key, name, StringComparison.OrdinalIgnoreCase))
                {
                    continue;
                }
                string type = (string)asset.Value["type"];
                if (type != "GameObject")
                {
                    return (Object)JsonMapper.ToObject(asset.Value.ToJson(), Host.FindType(type));
                }
                GameObject prefab = new GameObject((string)asset.Value["name"], false);
                foreach (JsonData component in asset.Value["components"])
                {
                    prefab.AddComponent(Host.FindType((string)component));
                }
                return prefab;
            }
            return null;
        }

        /// <summary>
        /// Unloading does nothing here, while Unity releases the bundle and, when passed true, also
        /// the objects loaded from it.
        /// </summary>
        public void Unload(bool unloadAllLoadedObjects)
        {
        }
    }
}
