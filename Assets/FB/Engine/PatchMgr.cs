/*
 * Runs the client's startup update check on Android and keeps the local patch directory in line
 * with what the server publishes. StartUp fetches a JSON version record, then makes sure the
 * expansion (OBB) file is present, fetching missing packs from a CDN and joining them when it is
 * not. It then compares checksum lists to work out which asset files have changed. DownloadPatch
 * waits for the player to confirm, fetches those files into the patch directory and writes a new
 * checksum file and version.txt. The coroutines report to each other through shared fields
 * (m_Error, m_WWW, Status, the checksum dictionaries), so they must run one after another and
 * never at the same time. Reset clears the per-run data once a run ends.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using System;
using System.IO;
using ICSharpCode.SharpZipLib;
using ICSharpCode.SharpZipLib.Zip;
using LitJson;

namespace FB.Engine
{
    public class PatchMgr
    {

        public static byte[] PACKAGE_HEADER = System.Text.Encoding.UTF8.GetBytes("QNYHPKG");

        /// <summary>
        /// Eager singleton; the constructor is private, so Inst is the only instance and all
        /// coroutines share its fields.
        /// </summary>
        private static PatchMgr s_Inst = new PatchMgr();


        /// <summary>
        /// Cleared by the StartUpdateTime setter and set by the EndUpdateTime setter, so it is true
        /// only after a download pass has finished.
        /// </summary>
        public bool IsUpdateSucceeded;
        public System.DateTime StartGameTime
        {
            get;
            set;
        }
        public System.DateTime ReachUpdateTime
        {
            get;
            set;
        }
        public System.DateTime UpdateSuccessTime
        {
            get;
            set;
        }
        public System.DateTime UpdateFailTime
        {
            get;
            set;
        }

        /// <summary>
        /// Setting this marks a download as started, which also clears IsUpdateSucceeded;
        /// DownloadPatch sets it just before DownloadPatchCoroutine runs.
        /// </summary>
        System.DateTime m_StartUpdateTime = System.DateTime.MinValue;
        public System.DateTime StartUpdateTime
        {
            set
            {
                m_StartUpdateTime = value;
                IsUpdateSucceeded = false;
            }
            get
            {
                return m_StartUpdateTime;
            }
        }

        /// <summary>
        /// Setting this marks the download as finished and sets IsUpdateSucceeded to true;
        /// DownloadPatch sets it only when DownloadPatchCoroutine reports no error.
        /// </summary>
        System.DateTime m_EndUpdateTime = System.DateTime.MinValue;
        public System.DateTime EndUpdateTime
        {
            set
            {
                m_EndUpdateTime = value;
                IsUpdateSucceeded = true;
            }
            get
            {
                return m_EndUpdateTime;
            }
        }

		/// <summary>
		/// When set before DownloadPatch finishes, a successful run ends with Result NeedRelaunch
		/// instead of Succeeded.
		/// </summary>
		public bool NeedRelaunchAfterUpdated;

        /// <summary>
        /// Maps each relative file name in the patch checksum file to its IsDeleted flag;
        /// GenPatchedDict rebuilds it at the end of each successful run.
        /// </summary>
        Dictionary<string, bool> m_PatchedDict = new Dictionary<string, bool>();
        /// <summary>
        /// Looks the path up in m_PatchedDict: true means Deleted, false means Patched, and a name
        /// that is not listed means NotPatched.
        /// </summary>
        public EnumFilePatchStatus GetFilePatchStatus(string path)
        {
            bool is_deleted;
            if (m_PatchedDict.TryGetValue(path, out is_deleted))
            {
                return is_deleted ? EnumFilePatchStatus.Deleted : EnumFilePatchStatus.Patched;
            }
            return EnumFilePatchStatus.NotPatched;
        }
        static public PatchMgr Inst
        {
            get
            {
                return s_Inst;
            }
        }

        /// <summary>
        /// Uses the bundle Unity already decoded from the response and falls back to loading it
        /// from the raw bytes when that is null.
        /// </summary>
        public static AssetBundle AssetBundleFromWWW(WWW www)
        {
            AssetBundle bundle = www.assetBundle;
            if (bundle != null)
            {
                return bundle;
            }
            else
            {
                return AssetBundle.LoadFromMemory(www.bytes);
            }
        }

        string VERSION_FILENAME = "version.txt";
        string CHECKSUM_FILENAME = "checksum.asset";
        string CHECKSUM_BUNDLE_NAME = "checksum.asset.bd";
        /// <summary>
        /// Downloaded files, checksum.asset and version.txt all live under this directory;
        /// RemoveDir("patch") deletes the same folder.
        /// </summary>
        string LOCAL_PATCH_DIR = Application.persistentDataPath + "/patch/";
        string LOCAL_PRE_PATCH_DIR = Application.persistentDataPath + "/prepatch/";
        string REMOTE_VERSION_URL = "http://login.example:8080/get_version";
        string BACKUP_REMOTE_VERSION_URL = "http://login.example:8080/get_version";
        string REMOTE_PATCH_BASE_URL = "http://203.0.113.10:8424/server/patches/";
        string REMOTE_GAME_BASE_URL = "http://203.0.113.10:8424/server/patches/";
        string BACKUP_REMOTE_PATCH_BASE_URL = "http://203.0.113.10:8424/server/patches/";
        string BACKUP_REMOTE_GAME_BASE_URL = "http://203.0.113.10:8424/server/patches/";

        string CODE_BUNDLE_PATH = "assets/res/code.bytes.bd";
        /// <summary>
        /// Seeded from the current time's binary form, truncated to int.
        /// </summary>
        System.Random m_Random = new System.Random((int)DateTime.Now.ToBinary());
        /// <summary>
        /// Shared failure flag. Sub-coroutines set it and callers read it through CheckError or
        /// direct checks, so it must be cleared before each step that reports through it.
        /// </summary>
        bool m_Error;
        bool m_RestartGame;
        bool m_DownloadConfirmed;
        bool m_Obb_EverPaused;
        /// <summary>
        /// The request currently in flight. DownloadedSize reads its progress, and DownloadFile
        /// leaves a finished request here for the caller to read.
        /// </summary>
        WWW m_WWW;
        int m_LocalEngineVersion;
        int m_LocalGameVersion;
        int m_LocalPatchVersion;
        int m_OBBVersion;
        int m_RemoteMinEngineVersion;
        int m_RemoteGameVersion;
        int m_RemotePatchVersion;

        struct DownloadFileInfo
        {
            public CheckSumData fileinfo;
            public int offset;

            public DownloadFileInfo(CheckSumData info, int off)
            {
                fileinfo = info;
                offset = off;
            }
        }

        /// <summary>
        /// Built-in checksum list from the checksum bundle shipped in StreamingAssets.
        /// </summary>
        Dictionary<string, CheckSumData> m_LocalChecksumInfo;
        /// <summary>
        /// Checksum entries from the patch directory's checksum.asset; they are merged over
        /// m_LocalChecksumInfo.
        /// </summary>
        Dictionary<string, CheckSumData> m_LocalPatchedChecksumInfo;
        Dictionary<string, CheckSumData> m_RemoteChecksumInfo;
        PackageMetaInfo m_RemotePackageMetaInfo;

        /// <summary>
        /// Checksum list of the remote patch build; it is empty when the remote patch version is 0.
        /// </summary>
        Dictionary<string, CheckSumData> m_RemotePatchedChecksumInfo;
        PackageMetaInfo m_RemotePatchedPackageMetaInfo;

        /// <summary>
        /// Merged remote base plus remote patch list that GenPatchList produces; UpdateVersion
        /// compares it with the built-in list.
        /// </summary>
        Dictionary<string, CheckSumData> m_RemoteFinalChecksumInfo;

        /// <summary>
        /// Files (other than the code bundle) whose checksum differs from the local one, in the
        /// order they came out of the remote dictionary.
        /// </summary>
        List<CheckSumData> m_NeedDownloadPackage2FileInfo;
        /// <summary>
        /// Expected byte size of each file in m_NeedDownloadPackage2FileInfo, keyed by file name;
        /// DownloadPatchCoroutine checks downloaded data against it.
        /// </summary>
        Dictionary<string, int> m_NeedDownloadPackageSize;
        bool m_NeedDownloadCode;
        int m_NeedDownloadTotalSize;
        int m_CurrentDownloadSize;
        int m_DownloadedSize;

        public int NeedDownloadSize
        {
            get
            {
                return m_NeedDownloadTotalSize;
            }
        }

        /// <summary>
        /// Adds the finished bytes to an estimate for the current file and caps the sum at the
        /// total. For example, 3000 done, a current file of 2000 at progress 0.5 and a total of
        /// 3500 gives min(3000 + 1000, 3500) = 3500.
        /// </summary>
        public int DownloadedSize
        {
            get
            {
                return Math.Min(m_DownloadedSize + (m_WWW == null ? 0 : (int)(m_WWW.progress * m_CurrentDownloadSize)), m_NeedDownloadTotalSize);
            }
        }

        Dictionary<string, string> m_BuildConfig;

        public EnumPatchStatus Status { get; private set; }
        public EnumPatchResult Result { get; private set; }

        //解压下载的资源，用于显示进度
        public int ExtractEntryCount { get; private set; }
        /// <summary>
        /// Counts entries as DecompressFileFromZip moves through the archive, for use with
        /// ExtractEntryCount as a progress fraction.
        /// </summary>
        public int ExtractedEntryCount { get; private set; }

        private PatchMgr()
        {
        }

        public string PatchPath
        {
            get
            {
                return LOCAL_PATCH_DIR;
            }
        }

        /// <summary>
        /// A URL from the build config (version_backup_url or version_url) takes priority; the
        /// built-in constant is used only when that key is missing or empty.
        /// </summary>
        public string GetRemoteVersionURL(bool backup)
        {
            string url = GetBuildConfig(backup ? "version_backup_url" : "version_url");
            if (string.IsNullOrEmpty(url))
            {
                url = _GetRemoteVersionURL(backup ? BACKUP_REMOTE_VERSION_URL : REMOTE_VERSION_URL);
            }
            return url;
        }

        string _GetRemoteVersionURL(string baseURL)
        {
            return baseURL;
        }

        /// <summary>
        /// Resolves both paths to full form, trims trailing separators and accepts the path only if
        /// it equals the base or starts with the base plus a separator. The separator check stops a
        /// sibling such as "patch2" from matching a base of "patch".
        /// </summary>
        static bool IsPathInsideDir(string baseDir, string path)
        {
            char[] separators = new char[] { Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar };
            string root = Path.GetFullPath(baseDir).TrimEnd(separators);
            string full = Path.GetFullPath(path).TrimEnd(separators);
            return full == root || full.StartsWith(root + Path.DirectorySeparatorChar, StringComparison.Ordinal);
        }

        void CreateDirIfNotExist(string dir)
        {
            if (!Directory.Exists(dir))
            {
                Directory.CreateDirectory(dir);
            }
        }

        /// <summary>
        /// Reads min_ver, max_ver and resource_url from the JSON, plus obb_version when present.
        /// resource_url goes into both the main and the backup game URL, and patchVersion is set to
        /// 0 on every path. Empty text, a null parse or a FormatException returns false with
        /// fallback values based on EngineVersion and the current base URLs.
        /// </summary>
        bool ParseVersion(string versionInfo, out int engineVersion, out int gameVersion, out int patchVersion, out int remote_obb_version, out string remote_game_base_url, out string backup_remote_game_base_url)
        {
            if (!string.IsNullOrEmpty(versionInfo))
            {
                JsonData jd = JsonMapper.ToObject(versionInfo);
                if (jd != null)
                {
                    try
                    {
                        engineVersion = int.Parse(jd["min_ver"].ToString());
                        gameVersion = int.Parse(jd["max_ver"].ToString());
                        remote_game_base_url = jd["resource_url"].ToString();
                        backup_remote_game_base_url = jd["resource_url"].ToString();
                        remote_obb_version = 0;
                        // The cast to IDictionary lets the method test for the optional key before
                        // reading it.
                        if (((IDictionary)jd).Contains("obb_version"))
                            remote_obb_version = int.Parse(jd["obb_version"].ToString());
                        patchVersion = 0;
                        return true;
                    }
                    catch (FormatException)
                    {
                        Debug.LogError("error parsing version info: " + versionInfo);
                    }
                }
            }
            engineVersion = EngineVersion;
            gameVersion = EngineVersion;
            patchVersion = 0;
            remote_game_base_url = REMOTE_GAME_BASE_URL;
            backup_remote_game_base_url = BACKUP_REMOTE_GAME_BASE_URL;
            remote_obb_version = 0;
            return false;
        }

        /// <summary>
        /// A "DevelopmentBuild" version string maps to -1, which StartUp treats as "skip patching";
        /// any other value is parsed as an integer.
        /// </summary>
        public int EngineVersion
        {
            get
            {
                if (CClientVersion.g_VersionInfo == "DevelopmentBuild")
                {
                    return -1;
                }
                else {
                    return Convert.ToInt32(CClientVersion.g_VersionInfo);
                }
            }
        }

        public string GameVersion
        {
            get
            {
                if (CClientVersion.g_VersionInfo == "DevelopmentBuild")
                {
                    return "DevelopmentBuild";
                }
                return m_LocalGameVersion.ToString();
            }
        }

        /// <summary>
        /// When a step has set m_Error, this records the given result, marks the run Done and
        /// clears per-run data. It returns the flag so the caller can stop.
        /// </summary>
        bool CheckError(EnumPatchResult r)
        {
            if (m_Error)
            {
                Result = r;
                Status = EnumPatchStatus.Done;
                Reset();
            }
            return m_Error;
        }

        /// <summary>
        /// Drives a full update check. It clears the version-related build-config keys, then skips
        /// everything for development builds (EngineVersion below 0). Otherwise it reads the local
        /// version, fetches the remote one and stops with FailedNeedReinstall when the installed
        /// engine is older than the server minimum. Next it checks the OBB and, when the local game
        /// and patch versions are not behind, finishes at once. If it gets past that point, it
        /// loads and downloads checksum data, builds the download list and either asks LaunchLTSdk
        /// for agreement or runs DownloadPatch directly.
        /// </summary>
        public IEnumerator StartUp(MonoBehaviour obj)
        {
            //reinitial buildconfig
            m_BuildConfig.Remove("IsTesting");
            m_BuildConfig.Remove("EngineVersion");
            m_BuildConfig.Remove("GameVersion");
            m_BuildConfig.Remove("PatchVersion");
            if (EngineVersion < 0)
            {
                Result = EnumPatchResult.Succeeded;
                Status = EnumPatchStatus.Done;
                Reset();
                yield break;
            }
            m_Error = false;
            Status = EnumPatchStatus.CheckVersion;
            ReachUpdateTime = DateTime.Now;
            // The true argument lets LoadLocalVersion remove a patch directory that is older than
            // the installed app.
            LoadLocalVersion(true);

            yield return obj.StartCoroutine(DownloadRemoteVersionCoroutine());
            if (CheckError(EnumPatchResult.FailedDownloadRemoteVersion))
            {
                Reset();
                yield break;
            }

            if (m_LocalEngineVersion < m_RemoteMinEngineVersion)
            {
                Result = EnumPatchResult.FailedNeedReinstall;
                Status = EnumPatchStatus.Done;
                Reset();
                yield break;
            }

            m_Error = false;
            // check OBB first
            Status = EnumPatchStatus.CheckOBB;

            // Status is still DownloadOBB only if the failure happened during the OBB download
            // stage. The error is then reported as an unzip failure; an error at any other stage
            // is reported as a download failure.
            yield return obj.StartCoroutine(CheckObbStatus(obj));
            if (CheckError(Status == EnumPatchStatus.DownloadOBB ? EnumPatchResult.FailedUnzipOBB : EnumPatchResult.FailedDownloadOBB))
            {
                yield break;
            }

            //检查patch

            if (m_LocalGameVersion > m_RemoteGameVersion ||
                (m_LocalGameVersion == m_RemoteGameVersion && m_LocalPatchVersion >= m_RemotePatchVersion))
            {

                // The local data is current. When the installed engine is newer than the recorded
                // game version, or equal to it with no patch, the patch folder holds nothing the
                // app needs, so it is deleted.
                if (m_LocalEngineVersion > m_LocalGameVersion || (m_LocalEngineVersion == m_LocalGameVersion && m_LocalPatchVersion == 0))
                {
                    RemoveDir("patch");
                }

                //no need to update
                Result = EnumPatchResult.Succeeded;
                Status = EnumPatchStatus.Done;
                GenPatchedDict();
                Reset();
                yield break;
            }

            Status = EnumPatchStatus.CheckPatchList;
            // These three steps run in order and all report through m_Error: the local checksum
            // lists, the remote base and patch lists, then the manifest file saved to the patch
            // directory.
            yield return obj.StartCoroutine(LoadLocalChecksumFile(obj));
            yield return obj.StartCoroutine(DownloadRemoteChecksumFileCoroutine(obj));
            yield return obj.StartCoroutine(DownloadAssetBundleManifest(obj));
            if (CheckError(EnumPatchResult.FailedDownloadPatchList))
            {
                Reset();
                yield break;
            }
            // Compares merged local and remote lists, fills the download list and size totals, and
            // deletes patch files whose names no longer appear remotely.
            GenPatchList();
            if (CheckError(EnumPatchResult.FailedDownloadPatchList))
            {
                Reset();
                yield break;
            }

            //下载(安装)patch

            if (m_NeedDownloadPackage2FileInfo.Count > 0 || m_NeedDownloadCode)
            {
                // When there are files to fetch, this coroutine ends here without starting
                // DownloadPatch.
                LaunchLTSdk.LMRecourseAgree();
            }
            else
            {
                // When nothing needs fetching, DownloadPatch skips the confirmation and download
                // and only writes the new checksum file and version.
                yield return obj.StartCoroutine(DownloadPatch(obj));
            }

        }

        /// <summary>
        /// Waits in ConfirmDownloadPatch status until ConfirmDownloadPatch sets
        /// m_DownloadConfirmed, downloads every listed file, then saves the new checksum file and
        /// version.txt. It marks the run Succeeded, or NeedRelaunch when NeedRelaunchAfterUpdated
        /// is set.
        /// </summary>
        public IEnumerator DownloadPatch(MonoBehaviour obj)
        {

            if (m_NeedDownloadPackage2FileInfo.Count > 0 || m_NeedDownloadCode)
            {
                m_DownloadConfirmed = false;
                Status = EnumPatchStatus.ConfirmDownloadPatch;
                while (!m_DownloadConfirmed)
                {
                    yield return null;
                }
                Status = EnumPatchStatus.DownloadPatch;
                StartUpdateTime = DateTime.Now;
                yield return obj.StartCoroutine(DownloadPatchCoroutine(obj));
                if (CheckError(EnumPatchResult.FailedDownloadPatch))
                {
                    Reset();
                    yield break;
                }
                EndUpdateTime = DateTime.Now;
            }

            //update local cache info


            UpdateVersion();
            Result = EnumPatchResult.Succeeded;
            Status = EnumPatchStatus.Done;
            // Rebuilds m_PatchedDict from the checksum file that UpdateVersion has just written.
            GenPatchedDict();

            Reset();

            if (NeedRelaunchAfterUpdated)
            {
                Debug.Log("NeedRelaunchAfterUpdated !!! Start");
                Result = EnumPatchResult.NeedRelaunch;
                Status = EnumPatchStatus.Done;
            }
            else
            {
                Debug.Log("NeedRelaunchAfterUpdated !!! False");
            }

        }

        /// <summary>
        /// Empty marker file that DecompressFileFromZip creates in the patch directory when
        /// extraction finishes.
        /// </summary>
        string OBB_TAG_FILENAME = "obb.txt";
        string OBB_INFO_FILENAME = "files.txt";
        /// <summary>
        /// Local record of the OBB pack names already downloaded; it is kept beside the expansion
        /// file so that retries and later launches skip those packs.
        /// </summary>
        string OBB_LOC_PACKLIST = "obb_packlist.txt";

        /// <summary>
        /// Looks for the main OBB file in the expansion folder. If it is missing, the packs are
        /// fetched from the CDN; if it is present, the status moves to CheckOBBFinish. A missing
        /// expansion folder sets m_Error. The loop runs a second time only if Status is still
        /// CheckOBB after the first pass, and count stops it after two passes.
        /// </summary>
        IEnumerator CheckObbStatus(MonoBehaviour obj)
        {
            int count = 1;

            do
            {

                Debug.Log("CheckObbStatus 1");

                Debug.Log("CheckObbStatus 3");
                string expPath = GooglePlayDownloader.GetExpansionFilePath();
                if (expPath == null)
                {
                    Debug.Log("CheckObbStatus 4");
                    //请求OBB信息再次错误，则直接进入游戏

                    m_Error = true;
                    yield break;
                }
                else
                {
                    Debug.Log("CheckObbStatus 5");
                    string mainPath = GooglePlayDownloader.GetMainOBBPath(expPath);
                    Debug.Log("CheckObbStatus 6 " + mainPath);
                    if (mainPath == null)
                    {
                        Debug.Log("CheckObbStatus 9");
                        Status = EnumPatchStatus.RequestOBBInfo;
                        // DownloadOBBFromCDN may set m_Error, and StartUp maps that error to a
                        // result according to the Status it leaves behind.
                        yield return obj.StartCoroutine(DownloadOBBFromCDN(obj));
                    }
                    else
                    {
                        Debug.Log("CheckObbStatus 8");
                        this.Status = EnumPatchStatus.CheckOBBFinish;

                    }
                }
                count++;
                yield return null;
            } while (Status == EnumPatchStatus.CheckOBB && count < 3);
        }

        /// <summary>
        /// Extracts a zip archive into outputPath in two passes. The first pass only counts
        /// entries, so ExtractEntryCount is known before extraction starts. The second pass writes
        /// each entry and yields once per entry so that progress can be shown. A leading "assets/"
        /// is removed from entry names, and any entry that resolves outside outputPath is skipped.
        /// </summary>
        IEnumerator DecompressFileFromZip(string inputPath, string outputPath)
        {
            if (!Directory.Exists(outputPath))
            {
                Directory.CreateDirectory(outputPath);
            }
            // Read buffer of 1 MiB (1048576 bytes) used for each entry's data.
            int BufferSize = 1048576;
            ExtractEntryCount = 0;
            ExtractedEntryCount = 0;


            using (var zipStream = new ZipInputStream(File.Open(inputPath, FileMode.Open, FileAccess.Read, FileShare.Read)))
            {

                ZipEntry theEntry = zipStream.GetNextEntry();
                while (theEntry != null)
                {
                    theEntry = zipStream.GetNextEntry();
                    ExtractEntryCount++;
                }

            }


            using (var zipStream = new ZipInputStream(File.Open(inputPath, FileMode.Open, FileAccess.Read, FileShare.Read)))
            {
                string prefix = "assets/";
                ZipEntry theEntry = zipStream.GetNextEntry();
                while (theEntry != null)
                {

                    if (theEntry.IsDirectory)
                    {
                        string dirName = theEntry.Name;
                        if (theEntry.Name.StartsWith(prefix))
                        {
                            dirName = theEntry.Name.Substring(prefix.Length);
                        }
                        // Uses the parent of the stripped name. For "assets/ui/icons/" that is
                        // "ui/icons", joined to outputPath.
                        string entryDirPath = Path.Combine(outputPath, Path.GetDirectoryName(dirName));
                        if (IsPathInsideDir(outputPath, entryDirPath))
                        {
                            Directory.CreateDirectory(entryDirPath);
                        }
                    }
                    else
                    {
                        if (theEntry.Name.StartsWith(prefix))
                        {
                            string dirName = theEntry.Name.Substring(prefix.Length);
                            string dirPath = Path.Combine(outputPath, Path.GetDirectoryName(dirName));
                            if (IsPathInsideDir(outputPath, dirPath) && !Directory.Exists(dirPath))
                            {
                                Directory.CreateDirectory(dirPath);
                            }
                        }
                        // Entries without a file name after the last separator are skipped, so
                        // nothing is created for them.
                        string fileName = Path.GetFileName(theEntry.Name);
                        if (!string.IsNullOrEmpty(fileName) && fileName.Trim().Length > 0)
                        {
                            string path = theEntry.Name;
                            if (theEntry.Name.StartsWith(prefix))
                            {
                                path = theEntry.Name.Substring(prefix.Length);
                            }
                            FileInfo outputFile = new FileInfo(Path.Combine(outputPath, path));
                            if (IsPathInsideDir(outputPath, outputFile.FullName))
                            {
                                using (FileStream streamWriter = outputFile.Create())
                                {
                                    byte[] data = new byte[BufferSize];
                                    int size = 0;
                                    do
                                    {
                                        size = zipStream.Read(data, 0, BufferSize);
                                        streamWriter.Write(data, 0, size);
                                    }
                                    while (size == BufferSize);
                                    streamWriter.Flush();
                                    streamWriter.Close();
                                }
                            }
                        }
                    }
                    theEntry = zipStream.GetNextEntry();
                    ExtractedEntryCount++;
                    yield return null;
                }
            }

            //create marker
            string filename = LOCAL_PATCH_DIR + OBB_TAG_FILENAME;
            // Opening and closing the stream creates the marker file if it is missing; no data is
            // written.
            using (FileStream fs = new FileStream(filename, FileMode.OpenOrCreate, FileAccess.Write)) { };
            SetFileNoBackup(filename);
        }

        /// <summary>
        /// Downloads the URL into m_WWW and passes the text to reqOKCallback, or calls
        /// reqFailCallback when the request reports an error; either callback may be null. m_WWW is
        /// cleared on both paths.
        /// </summary>
        IEnumerator DownloadOBBPackListFromURL(string url, Action<string> reqOKCallback, Action reqFailCallback)
        {
            m_WWW = new WWW(url);
            yield return m_WWW;
            yield return null;
            if (!string.IsNullOrEmpty(m_WWW.error))
            {
                if (reqFailCallback != null)
                    reqFailCallback();
                m_WWW = null;
                yield break;
            }
            if (reqOKCallback != null)
                reqOKCallback(m_WWW.text);
            m_WWW = null;
        }


        /// <summary>
        /// Each line has the form name|sizeInKB, with any further fields ignored. Splitting on each
        /// character of NewLine leaves blank pieces when it is a two-character sequence, and those
        /// blank lines are dropped because they have fewer than two fields. For example,
        /// "pack0|512" gives size 512 * 1024 = 524288. A size that is not a number makes
        /// Convert.ToInt32 throw.
        /// </summary>
        List<OBBPackItem> ParseOBBPackListFromText(string data)
        {
            List<OBBPackItem> list = new List<OBBPackItem>();
            string[] lineArray = data.Split(System.Environment.NewLine.ToCharArray());
            for (int i = 0, iLen = lineArray.Length; i < iLen; i++)
            {
                string[] valueArray = lineArray[i].Split(new char[1] { '|' });
                if (valueArray.Length >= 2)
                {
                    OBBPackItem _item = new OBBPackItem();
                    _item.name = valueArray[0];
                    _item.size = Convert.ToInt32(valueArray[1]) * 1024;
                    list.Add(_item);
                }
            }
            return list;
        }

        struct OBBPackItem
        {
            public string name;
            public int size;
        }

        List<OBBPackItem> m_RemoteOBBPackList;
        List<string> m_LocalOBBPackList;

        /// <summary>
        /// backup == 1 selects the backup_game_url key and backup default; any other value selects
        /// the main ones. The result is the base, then m_OBBVersion, then "/obb/", so a base of
        /// "&lt;base&gt;/" with version 12 gives "&lt;base&gt;/12/obb/".
        /// </summary>
        string GetRemoteOBBBaseURL(int backup)
        {
            string configKey = "game_url";
            string defaultURL = REMOTE_GAME_BASE_URL;
            if (backup == 1)
            {
                configKey = "backup_game_url";
                defaultURL = BACKUP_REMOTE_GAME_BASE_URL;
            }
            return GetBuildConfigWithDefaultValue(configKey, defaultURL) + m_OBBVersion + "/obb/";
        }


        /// <summary>
        /// Reads the names of packs already downloaded from obb_packlist.txt; when the file is
        /// absent, the list starts empty.
        /// </summary>
        IEnumerator LoadLocalOBBPackList(MonoBehaviour obj)
        {
            string filePath = GooglePlayDownloader.GetExpansionFilePath();
            string packListFilePath = filePath + "/" + OBB_LOC_PACKLIST;
            if (File.Exists(packListFilePath))
            {
                Debug.Log("[OBB] LoadLocalOBBPackList FILE " + packListFilePath + " EXIST");
                m_LocalOBBPackList = ParseOBBPackList(packListFilePath);
            }
            else
            {
                m_LocalOBBPackList = new List<string>();
            }
            yield break;
        }

        List<string> ParseOBBPackList(string filename)
        {
            List<string> tempLocalOBBPackList = new List<string>();
            string[] strArray = File.ReadAllLines(filename);
            tempLocalOBBPackList.AddRange(strArray);

            return tempLocalOBBPackList;
        }

        /// <summary>
        /// Writes each name followed by "\r\n" in the platform default encoding. It is called after
        /// every pack, so a failed run still remembers the packs it completed.
        /// </summary>
        void SaveOBBPackListToLocal()
        {
            string filePath = GooglePlayDownloader.GetExpansionFilePath();
            string packListFilePath = filePath + "/" + OBB_LOC_PACKLIST;
            using (FileStream packListFileHandle = new FileStream(packListFilePath, FileMode.OpenOrCreate, FileAccess.Write))
            {
                for (int i = 0; i < m_LocalOBBPackList.Count; i++)
                {
                    byte[] tempPackBytes = System.Text.Encoding.Default.GetBytes(m_LocalOBBPackList[i] + "\r\n");
                    packListFileHandle.Write(tempPackBytes, 0, tempPackBytes.Length);
                }
            }
        }

        /// <summary>
        /// Fetches files.txt from the main OBB URL, then from the backup URL only if the first
        /// request fails. If both fail, m_Error is set and m_RemoteOBBPackList is not set.
        /// </summary>
        IEnumerator DownloadRemoteOBBInfo(MonoBehaviour obj)
        {
            string url = GetRemoteOBBBaseURL(0) + OBB_INFO_FILENAME;
            string url2 = GetRemoteOBBBaseURL(1) + OBB_INFO_FILENAME;
            bool failed = false;
            Debug.Log("[OBB]DownloadRemoteOBBInfo URL " + url);

            yield return obj.StartCoroutine(DownloadOBBPackListFromURL(url, (string data) =>
            {
                m_RemoteOBBPackList = ParseOBBPackListFromText(data);
            }, () =>
            {
                failed = true;
            }));
            if (failed)
            {
                failed = false;
                yield return obj.StartCoroutine(DownloadOBBPackListFromURL(url2, (string data) =>
                {
                    m_RemoteOBBPackList = ParseOBBPackListFromText(data);
                }, () =>
                {
                    failed = true;
                }));
            }
            if (failed)
            {
                Debug.LogError("[OBB] DownloadRemoteOBBInfo Fail");
                m_Error = true;
                yield break;
            }
        }

        /// <summary>
        /// Returns the remote packs whose names are not yet in the local list and sums their sizes.
        /// For example, remote A (1024) and B (2048) with local [A] gives [B] and a size of 2048.
        /// </summary>
        List<OBBPackItem> NeedDownloadOBBPackPatch(out int needDownloadSize)
        {
            List<OBBPackItem> tempList = new List<OBBPackItem>();
            needDownloadSize = 0;
            foreach (var item in m_RemoteOBBPackList)
            {
                if (!m_LocalOBBPackList.Contains(item.name))
                {
                    needDownloadSize += item.size;
                    tempList.Add(item);
                }
            }
            return tempList;
        }

        /// <summary>
        /// Leaves the fetch to GooglePlayDownloader.FetchOBB and sets CheckOBBFinish at once,
        /// without waiting for that fetch.
        /// </summary>
        IEnumerator DownloadOBBFromGP()
        {
            GooglePlayDownloader.FetchOBB();

            // Ensure the Unpack thread run 
            Status = EnumPatchStatus.CheckOBBFinish;
            yield break;
        }

        /// <summary>
        /// Sets a flag that lets DownloadOBBPatch start watching for a stalled transfer after the
        /// game resumes.
        /// </summary>
        public void EverPauseGame()
        {
            m_Obb_EverPaused = true;
        }
        /// <summary>
        /// Loads the local and remote pack lists, waits for confirmation if any pack is missing,
        /// then downloads. Each failed attempt rebuilds the missing list, and packs saved by
        /// earlier attempts drop out of it, for at most 30 attempts. Status ends as CheckOBBFinish
        /// even when every attempt fails, and m_Error then keeps the last failure for StartUp.
        /// </summary>
        IEnumerator DownloadOBBFromCDN(MonoBehaviour obj)
        {


            Debug.Log("[Packager] DownloadOBBFromCDN Load Local OBB Pack List");
            yield return obj.StartCoroutine(LoadLocalOBBPackList(obj));
            Debug.Log("[Packager] DownloadOBBFromCDN Get Remote Info");
            //获取资源库清单文件
            yield return obj.StartCoroutine(DownloadRemoteOBBInfo(obj));
            if (m_Error)
            {
                yield break;
            }
            // Total size shown for progress; it is set once from the first missing list and is not
            // reduced by the retries below.
            List<OBBPackItem> needDownloadList = NeedDownloadOBBPackPatch(out m_NeedDownloadTotalSize);
            if (needDownloadList.Count > 0)
            {
                // 询问
                m_DownloadConfirmed = false;
                // Waits for m_DownloadConfirmed, the same flag that ConfirmDownloadPatch sets.
                Status = EnumPatchStatus.ConfirmDownloadOBB;
                while (!m_DownloadConfirmed)
                {
                    yield return null;
                }
            }
            //export OBB
            Status = EnumPatchStatus.DownloadOBB;
            // Progress counter shared with DownloadedSize; DownloadOBBPatch adds to it as each
            // pack completes.
            m_DownloadedSize = 0;
            int tryCount = 0;
            while (tryCount < 30)
            {
                m_Error = false;
                yield return obj.StartCoroutine(DownloadOBBPatch(obj, needDownloadList));
                if (m_Error)
                {
                    Debug.Log("[OBB] Download Error Count " + tryCount);
                    tryCount++;
                    int tempNeedDownload = 0;
                    needDownloadList = NeedDownloadOBBPackPatch(out tempNeedDownload);
                    yield return null;
                }
                else
                {
                    break;
                }
            }
            Status = EnumPatchStatus.CheckOBBFinish;
            yield return null;
            m_WWW = null;
        }

        /// <summary>
        /// Downloads each missing pack into the expansion folder and records its name. It then
        /// joins all remote packs, in remote-list order, into a .tmp file and renames that file to
        /// the main OBB name. After that it deletes the pack files and the list, shows a restart
        /// prompt and waits until RestartGame sets m_RestartGame.
        /// </summary>
        IEnumerator DownloadOBBPatch(MonoBehaviour obj, List<OBBPackItem> needDownloadList)
        {
            string expPath = GooglePlayDownloader.GetExpansionFilePath();
            string filename = GooglePlayDownloader.GetMainOBBPathString(expPath);
            string tempFilename = filename + ".tmp";
            Debug.Log("[OBB] DownloadOBBPatch OBBURL " + GetRemoteOBBBaseURL(0));
            for (int i = 0; i < needDownloadList.Count; i++)
            {
                m_CurrentDownloadSize = needDownloadList[i].size;
                string packFilename = expPath + "/" + needDownloadList[i].name;
                // A pack name that resolves outside the expansion folder stops the whole pass with
                // m_Error.
                if (!IsPathInsideDir(expPath, packFilename))
                {
                    m_Error = true;
                    Debug.LogError("[OBB] DownloadOBBPatch " + needDownloadList[i].name + " Invalid name");
                    yield break;
                }
                Debug.Log("[OBB] DownloadOBBPatch " + needDownloadList[i].name + " Start, Size " + m_CurrentDownloadSize);
                string url = GetRemoteOBBBaseURL(0) + needDownloadList[i].name;

                m_WWW = new WWW(url);
                bool needCheckingNetwork = false;
                DateTime checkStartTime = DateTime.Now;
                float progress = 0;

                // The stall timer starts only after EverPauseGame was called during this transfer.
                // From then on, if progress stays exactly the same for over 30 seconds the pack
                // fails; any change in progress stops the watch.
                while (!m_WWW.isDone)
                {
                    if (m_Obb_EverPaused)
                    {
                        m_Obb_EverPaused = false;
                        needCheckingNetwork = true;
                        checkStartTime = DateTime.Now;
                        progress = m_WWW.progress;
                    }

                    if (needCheckingNetwork)
                    {
                        if (progress == m_WWW.progress)
                        {
                            if ((DateTime.Now - checkStartTime).TotalSeconds > 30)
                            {
                                m_WWW = null;
                                m_Error = true;
                                Debug.LogError("[OBB] DownloadOBBPatch " + needDownloadList[i].name + " Timeout");
                                yield break;
                            }
                        }
                        else
                        {
                            needCheckingNetwork = false;
                        }
                    }
                    yield return null;
                }

                if (!string.IsNullOrEmpty(m_WWW.error))
                {
                    m_WWW = null;
                    m_Error = true;
                    Debug.LogError("[OBB] DownloadOBBPatch " + needDownloadList[i].name + " Failed");
                    yield break;
                }
                else
                {
                    // Any older copy is deleted first, then the bytes are written and the pack is
                    // added to the saved list, so a retry will not fetch it again.
                    byte[] data = m_WWW.bytes;
                    if (File.Exists(packFilename))
                        File.Delete(packFilename);
                    Debug.Log("[OBB] Write OBB Pack " + packFilename);
                    WriteAllBytes(packFilename, data, 0, data.Length);
                    m_LocalOBBPackList.Add(needDownloadList[i].name);
                    SaveOBBPackListToLocal();
                }
                m_DownloadedSize += m_CurrentDownloadSize;
            }

            // 合并OBB
            if (File.Exists(tempFilename))
                File.Delete(tempFilename);
            // Every pack in the remote list must now exist locally, including ones from earlier
            // runs, because the file is rebuilt from all of them.
            for (int i = 0; i < m_RemoteOBBPackList.Count; i++)
            {
                string packFilename = expPath + "/" + m_RemoteOBBPackList[i].name;
                using (FileStream fileHandle = new FileStream(packFilename, FileMode.Open, FileAccess.Read))
                {
                    Debug.Log("[OBB] DownloadOBBPatch Start Merge Pack " + m_RemoteOBBPackList[i].name);

                    // Reads the whole pack into memory and appends it to the .tmp file. The file
                    // length is cast to int, so this works only for packs under 2 GiB.
                    byte[] tempBytes = new byte[fileHandle.Length];
                    fileHandle.Read(tempBytes, 0, (int)fileHandle.Length);
                    AppendAllBytes(tempFilename, tempBytes, 0, tempBytes.Length);

                    Debug.Log("[OBB] DownloadOBBPatch End Merge Pack " + m_RemoteOBBPackList[i].name);
                }
            }
            if (File.Exists(tempFilename))
                File.Move(tempFilename, filename);
            Debug.Log("[OBB] Clean Temp Files");
            CleanOBBTempFiles();
            Debug.Log("[OBB] Restart Game");
            // Cleared before the prompt is shown so that only this prompt's RestartGame callback
            // ends the wait below; the other button calls Quit.
            m_RestartGame = false;
            CLaunchCtrl.Inst.ShowRestartGameBox(LocalStringInternal.GetString("LaunchText31"), RestartGame, Quit);
            while (!m_RestartGame)
            {
                yield return null;
            }
        }

        void Quit()
        {
            Application.Quit();
        }
        /// <summary>
        /// Passes the OBB path to the static Java method "mountObb" on the plugin's activity class.
        /// </summary>
        void MountOBB(string obbPath)
        {
            using (AndroidJavaClass jc = new AndroidJavaClass("com.lemongame.basket.lmsdk4unityplugin.MainActivity"))
            {
                jc.CallStatic("mountObb", obbPath);
            }
        }
        /// <summary>
        /// Deletes obb_packlist.txt and every pack file listed in m_LocalOBBPackList; the joined
        /// OBB file is left in place.
        /// </summary>
        void CleanOBBTempFiles()
        {
            string expPath = GooglePlayDownloader.GetExpansionFilePath();

            string packListFilePath = expPath + "/" + OBB_LOC_PACKLIST;
            if (File.Exists(packListFilePath))
                File.Delete(packListFilePath);
            for (int i = 0, iLen = m_LocalOBBPackList.Count; i < iLen; i++)
            {
                packListFilePath = expPath + "/" + m_LocalOBBPackList[i];
                if (File.Exists(packListFilePath))
                    File.Delete(packListFilePath);
            }
        }
        /// <summary>
        /// Asks the Java activity to restart with the argument 200, then sets the flag that ends
        /// the wait in DownloadOBBPatch.
        /// </summary>
        public void RestartGame()
        {
            using (AndroidJavaClass jc = new AndroidJavaClass("com.lemongame.basket.lmsdk4unityplugin.MainActivity"))
            {
                jc.CallStatic("doRestart", 200);
            }
            m_RestartGame = true;
        }

        /// <summary>
        /// Reports an event through LaunchLTSdkCallBack, then releases whichever confirmation wait
        /// is active, the patch one or the OBB one.
        /// </summary>
        public void ConfirmDownloadPatch()
        {
            LaunchLTSdkCallBack.LTTapJoyEvent("resources");
            m_DownloadConfirmed = true;
        }


        /// <summary>
        /// Drops the request and the per-run checksum and download data. Version numbers,
        /// m_PatchedDict and the build config are kept, so GenPatchedDict and UpdateVersion must
        /// run before this.
        /// </summary>
        void Reset()
        {
            if (m_WWW != null)
            {
                m_WWW = null;
            }
            m_LocalChecksumInfo = null;
            m_LocalPatchedChecksumInfo = null;
            m_RemoteChecksumInfo = null;
            m_RemotePatchedChecksumInfo = null;
            m_RemoteFinalChecksumInfo = null;
            m_NeedDownloadPackage2FileInfo = null;
            m_NeedDownloadPackageSize = null;
        }

        public static string GetChannel()
        {
            return "android";
        }

        public static string GetPlatform()
        {
            return "android";
        }



        /// <summary>
        /// Builds nine random lowercase letters and replaces the fifth with '=', giving a query
        /// pair such as "abcd=efgh".
        /// </summary>
        string GetRandomURLParam()
        {
            StringBuilder sb = new StringBuilder(10);
            for (int i = 0; i < 9; i++)
            {
                sb.Append((char)('a' + m_Random.Next(26)));
            }

            sb[4] = '=';

            return sb.ToString();
        }

        /// <summary>
        /// ONLINE_TEST set to "1" selects a test mode name by platform. With GetPlatform returning
        /// "android", that is "online_test_android", and otherwise the result is GetChannel's
        /// "android".
        /// </summary>
        public string GetChannelName()
        {
            string channel_name = this.GetBuildConfig("ONLINE_TEST");
            if (!string.IsNullOrEmpty(channel_name) && channel_name == "1")
            {
                if ("ios".Equals(GetPlatform()))
                {
                    return "online_test_ios";
                }
                else
                {
                    return "online_test_android";
                }
            }
            else
            {
                string ltsdk_channel = GetChannel();
                string platform = GetPlatform();
                if (("ios").Equals(platform))
                {
                    ltsdk_channel = "app_store";
                }
                if (ltsdk_channel == null)
                {
                    ltsdk_channel = string.Empty;
                }
                return ltsdk_channel;
            }
        }

        /// <summary>
        /// Sends the engine version and mode name as query parameters to the main version URL, then
        /// to the backup URL if that fails. A second network failure or unparseable text sets
        /// m_Error and leaves both remote versions at -1.
        /// </summary>
        IEnumerator DownloadRemoteVersionCoroutine()
        {
            m_RemoteMinEngineVersion = -1;
            m_RemoteGameVersion = -1;
            string url = GetRemoteVersionURL(false);
            StringBuilder sb = new StringBuilder(url);
            sb.Append("?client_version=");
            sb.Append(m_LocalEngineVersion);
            sb.Append("&mode=");
            sb.Append(GetChannelName());
            url = sb.ToString();
            m_WWW = new WWW(url);

            yield return m_WWW;

            yield return null; // avoid freeze

            if (!string.IsNullOrEmpty(m_WWW.error))
            {
                url = GetRemoteVersionURL(true);
                StringBuilder sb2 = new StringBuilder(url);
                sb2.Append("?client_version=");
                sb2.Append(m_LocalEngineVersion);
                sb2.Append("&mode=");
                sb2.Append(GetChannelName());
                url = sb2.ToString();
                Debug.Log(string.Format("get_version: {0}", url));
                m_WWW = new WWW(url);
                yield return m_WWW;
                yield return null; // avoid freeze
                if (!string.IsNullOrEmpty(m_WWW.error))
                {
                    m_WWW = null;
                    m_Error = true;
                    yield break;
                }
            }
            int remoteMinEngineVersion, remoteGameVersion, remotePatchVersion, remote_obb_version;
            string remote_game_base_url;
            string backup_remote_game_base_url;
            if (!ParseVersion(m_WWW.text, out remoteMinEngineVersion, out remoteGameVersion, out remotePatchVersion, out remote_obb_version, out remote_game_base_url, out backup_remote_game_base_url))
            {
                m_WWW = null;
                m_Error = true;
                yield break;
            }
            m_RemoteMinEngineVersion = remoteMinEngineVersion;
            m_RemoteGameVersion = remoteGameVersion;
            m_RemotePatchVersion = remotePatchVersion;
            // An obb_version of 0 means the key was missing, so the value from LoadLocalVersion
            // (EngineVersion) is kept.
            if (remote_obb_version != 0)
                this.m_OBBVersion = remote_obb_version;
            // Replaces the default game URLs, which GetRemoteGameBaseURL and GetRemoteOBBBaseURL
            // use whenever the build config has no game_url or backup_game_url.
            REMOTE_GAME_BASE_URL = remote_game_base_url;
            BACKUP_REMOTE_GAME_BASE_URL = backup_remote_game_base_url;
            m_WWW = null;
        }


        /// <summary>
        /// Starts every local version at EngineVersion with patch 0, then reads the game version
        /// from the first line of version.txt in the patch directory. Read or parse errors are
        /// logged and leave the default.
        /// </summary>
        void LoadLocalVersion(bool checkOverwriteInstall = false)
        {
            m_LocalEngineVersion = EngineVersion;
            m_LocalGameVersion = EngineVersion;
            m_OBBVersion = EngineVersion;
            m_LocalPatchVersion = 0;
            // Check Overwrite Install
            string filename = LOCAL_PATCH_DIR + VERSION_FILENAME;
            if (File.Exists(filename))
            {
                try
                {
                    m_LocalGameVersion = int.Parse(File.ReadAllLines(filename, System.Text.Encoding.ASCII)[0]);
                }
                catch (IOException)
                {
                    Debug.LogError("IOException when reading local game version");
                }
                catch (FormatException)
                {
                    Debug.LogError("format error when reading local game version : " + filename);
                }
            }
            // An installed app newer than the patched data means an install over an old one. For
            // example, engine 105 and a version.txt of 103 deletes the patch folder and resets the
            // game version to 105.
            if (m_LocalEngineVersion > m_LocalGameVersion && checkOverwriteInstall)
            {
                //overwrite install         
                RemoveDir("patch");
                m_LocalGameVersion = EngineVersion;
            }
        }

        /// <summary>
        /// Loads the checksum bundle shipped with the app; if it cannot be loaded, the list is
        /// simply empty rather than an error. The patch directory's checksum.asset is read only
        /// when local game data is ahead of the engine. In that case a missing file sets m_Error,
        /// so later merges do not run on missing data.
        /// </summary>
        IEnumerator LoadLocalChecksumFile(MonoBehaviour obj)
        {
            string url = L10.Engine.CSplash.WWW_PREFIX + Application.streamingAssetsPath + "/assets/" + CHECKSUM_BUNDLE_NAME;

            yield return obj.StartCoroutine(LoadChecksumAssetFromURL(url, (dict, _) =>
            {
                m_LocalChecksumInfo = dict;
            }, () =>
            {
                m_LocalChecksumInfo = new Dictionary<string, CheckSumData>();

            }));
            if (m_Error)
            {
                Debug.LogError("error when loading local checksum bundle: " + url);
                yield break;
            }
            if (m_LocalEngineVersion < m_LocalGameVersion || (m_LocalEngineVersion == m_LocalGameVersion && m_LocalPatchVersion > 0))
            {
                string filename = LOCAL_PATCH_DIR + CHECKSUM_FILENAME;
                if (File.Exists(filename))
                {
                    m_LocalPatchedChecksumInfo = ParseChecksumFile(filename);
                }
                else
                {
                    Debug.LogError("error when loading checksum asset: " + filename);
                    m_Error = true;
                }
            }
            else
            {
                m_LocalPatchedChecksumInfo = new Dictionary<string, CheckSumData>();
            }
        }

        /// <summary>
        /// Returns the patch-directory path for a bundle that is listed as patched and not deleted.
        /// Deleted or unlisted names give null.
        /// </summary>
        public string GetBundlePathInLocalPatchedDict(string bundlename)
        {
            if (m_PatchedDict == null)
            {
                return null;
            }
            if (m_PatchedDict.ContainsKey(bundlename))
            {
                if (!m_PatchedDict[bundlename])
                {
                    return UnityEngine.Application.persistentDataPath + "/patch/" + bundlename;
                }
                else
                {
                    return null;
                }
            }
            return null;
        }

        /// <summary>
        /// The platform folder is "android" or "ios", or "win32" for any other runtime. For
        /// example, game version 120 on Android gives "&lt;base&gt;120/android/".
        /// </summary>
        string GetRemoteGameBaseURL(int backup)
        {
            string plat = "win32";
            if (Application.platform == RuntimePlatform.Android)
            {
                plat = "android";
            }
            else if (Application.platform == RuntimePlatform.IPhonePlayer)
            {
                plat = "ios";
            }
            string configKey = "game_url";
            string defaultURL = REMOTE_GAME_BASE_URL;
            if (backup == 1)
            {
                configKey = "backup_game_url";
                defaultURL = BACKUP_REMOTE_GAME_BASE_URL;
            }
            return GetBuildConfigWithDefaultValue(configKey, defaultURL) + m_RemoteGameVersion + "/" + plat + "/";
        }
        /// <summary>
        /// Like GetRemoteGameBaseURL but adds a "p" patch suffix. For example, game 120 with patch
        /// 3 on Android gives "&lt;base&gt;120p3/android/".
        /// </summary>
        string GetRemotePatchBaseURL(int backup)
        {
            string plat = "win32";
            if (Application.platform == RuntimePlatform.Android)
            {
                plat = "android";
            }
            else if (Application.platform == RuntimePlatform.IPhonePlayer)
            {
                plat = "ios";
            }
            string configKey = "patch_url";
            string defaultURL = REMOTE_PATCH_BASE_URL;
            if (backup == 1)
            {
                configKey = "backup_patch_url";
                defaultURL = BACKUP_REMOTE_PATCH_BASE_URL;
            }
            return GetBuildConfigWithDefaultValue(configKey, defaultURL) + m_RemoteGameVersion + "p" + m_RemotePatchVersion + "/" + plat + "/";
        }
        IEnumerator DownloadRemoteChecksumFileCoroutine(MonoBehaviour obj)
        {//从CDN上下载checksum.asset.bd
            string url = GetRemoteGameBaseURL(0) + "assets/" + CHECKSUM_BUNDLE_NAME;
            string url2 = GetRemoteGameBaseURL(1) + "assets/" + CHECKSUM_BUNDLE_NAME;
            yield return obj.StartCoroutine(LoadChecksumAssetFromURL(url, (dict, packageMetaInfo) =>
            {
                m_RemoteChecksumInfo = dict;
                m_RemotePackageMetaInfo = packageMetaInfo;
            }, () =>
            {
                m_Error = true;
            }));
            // The backup is tried only if its URL differs from the main one; when both come from
            // the same value a retry would repeat the same request.
            if (m_Error && url2 != url)
            {
                m_Error = false;
                yield return obj.StartCoroutine(LoadChecksumAssetFromURL(url2, (dict, packageMetaInfo) =>
                {
                    m_RemoteChecksumInfo = dict;
                    m_RemotePackageMetaInfo = packageMetaInfo;
                }, () =>
                {
                    m_Error = true;
                }));
            }
            if (m_Error)
            {
                Debug.LogError("error when downloading checksum bundle: " + url);
                yield break;
            }
            // With no remote patch version, an empty patch list makes MergeChecksumInfo return the
            // base list unchanged.
            if (m_RemotePatchVersion > 0)
            {//如果有patch版本,还要请求patch版本的checksum
                string patchURL = GetRemotePatchBaseURL(0) + "assets/" + CHECKSUM_BUNDLE_NAME;
                string patchURL2 = GetRemotePatchBaseURL(1) + "assets/" + CHECKSUM_BUNDLE_NAME;

                yield return obj.StartCoroutine(LoadChecksumAssetFromURL(patchURL, (dict, packageMetaInfo) =>
                {
                    m_RemotePatchedChecksumInfo = dict;
                    m_RemotePatchedPackageMetaInfo = packageMetaInfo;
                }, () =>
                {
                    m_Error = true;
                }));

                if (m_Error && patchURL2 != patchURL)
                {
                    m_Error = false;
                    yield return obj.StartCoroutine(LoadChecksumAssetFromURL(patchURL2, (dict, packageMetaInfo) =>
                    {
                        m_RemotePatchedChecksumInfo = dict;
                        m_RemotePatchedPackageMetaInfo = packageMetaInfo;
                    }, () =>
                    {
                        m_Error = true;
                    }));
                }
            }
            else
            {
                m_RemotePatchedChecksumInfo = new Dictionary<string, CheckSumData>();
            }
        }

        /// <summary>
        /// Allows BinaryFormatter to build only CheckSumData, arrays of it and
        /// List&lt;CheckSumData&gt;; any other type name in the stream throws
        /// SerializationException.
        /// </summary>
        sealed class ChecksumFileBinder : SerializationBinder
        {
            public override Type BindToType(string assemblyName, string typeName)
            {
                Type type = Type.GetType(typeName + ", " + assemblyName);
                if (type == typeof(CheckSumData) || type == typeof(CheckSumData[]) || type == typeof(List<CheckSumData>))
                {
                    return type;
                }
                throw new SerializationException("unexpected type in checksum file: " + typeName);
            }
        }

        /// <summary>
        /// Reads the List&lt;CheckSumData&gt; that UpdateVersion serialized and keys it by
        /// filename. A null or differently typed result gives an empty map, and a repeated filename
        /// makes Dictionary.Add throw.
        /// </summary>
        Dictionary<string, CheckSumData> ParseChecksumFile(string fileName)
        {//解析checksum文件
            Dictionary<string, CheckSumData> dict = new Dictionary<string, CheckSumData>();
            using (FileStream fileStream = new FileStream(fileName, FileMode.Open))
            {
                if (fileStream != null)
                {
                    BinaryFormatter bf = new BinaryFormatter();//进行反序列化
                    bf.Binder = new ChecksumFileBinder();
                    List<CheckSumData> listFilesInfo = bf.Deserialize(fileStream) as List<CheckSumData>;
                    if (listFilesInfo != null)
                    {
                        for (int i = 0; i < listFilesInfo.Count; ++i)
                        {
                            CheckSumData info = listFilesInfo[i];
                            dict.Add(info.filename, info);
                        }
                    }
                }
            }
            return dict;
        }
        /// <summary>
        /// Keys the asset's GlobalData entries by filename. A null asset or list gives an empty
        /// map, and a duplicate filename throws.
        /// </summary>
        Dictionary<string, CheckSumData> ParseChecksumAsset(CResourceCheckSumData data)
        {//解析checksum文件
            Dictionary<string, CheckSumData> dict = new Dictionary<string, CheckSumData>();
            if (data != null && data.GlobalData != null)
            {
                for (int i = 0; i < data.GlobalData.Count; ++i)
                {
                    CheckSumData info = data.GlobalData[i];
                    dict.Add(info.filename, info);
                }
            }
            return dict;
        }

        /// <summary>
        /// Downloads a bundle, loads the asset named "checksum.asset" and unloads the bundle with
        /// false, so the loaded asset stays usable. Network errors, a bundle that does not load and
        /// a missing asset all call OnFailed; only success calls OnSuccess with the parsed map and
        /// the asset's packageMetaInfo.
        /// </summary>
        IEnumerator LoadChecksumAssetFromURL(string url, Action<Dictionary<string, CheckSumData>, PackageMetaInfo> OnSuccess, Action OnFailed)
        {
            m_WWW = new WWW(url);

            yield return m_WWW;

            yield return null; // avoid freeze

            if (!string.IsNullOrEmpty(m_WWW.error))
            {
                m_WWW = null;
                OnFailed();
                yield break;
            }
            AssetBundle bundle = AssetBundleFromWWW(m_WWW);
            m_WWW = null;

            if (bundle == null)
            {
                OnFailed();

                yield break;
            }
            CResourceCheckSumData asset = bundle.LoadAsset<CResourceCheckSumData>("checksum.asset");
            bundle.Unload(false);
            if (asset == null)
            {
                OnFailed();

                yield break;
            }

            Dictionary<string, CheckSumData> dict = ParseChecksumAsset(asset);
            OnSuccess(dict, asset.packageMetaInfo);
        }

        /// <summary>
        /// Copies the base map, then applies the patch map: deleted entries are removed and others
        /// replace or add. For example, base {a:1, b:1} with patch {b:2, c:deleted, d:1} gives
        /// {a:1, b:2, d:1}.
        /// </summary>
        Dictionary<string, CheckSumData> MergeChecksumInfo(Dictionary<string, CheckSumData> baseInfo, Dictionary<string, CheckSumData> patchInfo)
        {
            Dictionary<string, CheckSumData> resMap = new Dictionary<string, CheckSumData>();
            foreach (var e in baseInfo)
            {
                resMap.Add(e.Key, e.Value);
            }
            foreach (var e in patchInfo)
            {
                //file marked as delete
                if (e.Value.IsDeleted)
                {
                    resMap.Remove(e.Key);
                }
                //file, modified or added
                else
                {
                    if (resMap.ContainsKey(e.Key))
                    {
                        resMap[e.Key] = e.Value;
                    }
                    else
                    {
                        resMap.Add(e.Key, e.Value);
                    }
                }
            }
            return resMap;
        }

        void GenPatchList()
        {//生成补丁list,就是所有需要下载的
            // Each side is its base list with its patch list laid over it, so both sides describe
            // the full file set.
            Dictionary<string, CheckSumData> localInfo = MergeChecksumInfo(m_LocalChecksumInfo, m_LocalPatchedChecksumInfo);//合并本地配置
            Dictionary<string, CheckSumData> remoteInfo = MergeChecksumInfo(m_RemoteChecksumInfo, m_RemotePatchedChecksumInfo);//合并远端配置
            Dictionary<string, int> needDownloadPackageSize = new Dictionary<string, int>();
            List<CheckSumData> needDownloadPackage2FileInfoList = new List<CheckSumData>();
            Dictionary<string, int> needDownloadPackage2FileInfoListDict = new Dictionary<string, int>();
            int totalSize = 0;
            bool needDownloadCode = false;
            foreach (var entry in remoteInfo)
            {//遍历远端的
                bool needToAdd = true;
                CheckSumData remoteData = entry.Value;
                CheckSumData localData;
                // A file is kept only when it exists locally and checksum1 matches, ignoring case;
                // missing or changed files are queued.
                if (localInfo.TryGetValue(entry.Key, out localData) && remoteData.checksum1.Equals(localData.checksum1, StringComparison.OrdinalIgnoreCase))
                {//检测远端和本地的内容
                    needToAdd = false;
                }
                if (needToAdd)
                {
                    // bundle  
                    if (remoteData.filename == CODE_BUNDLE_PATH)
                    {
                        // The code bundle is counted in the total but kept out of the file list;
                        // DownloadPatchCoroutine fetches it last.
                        needDownloadCode = true;
                        totalSize += remoteData.filesize;
                        Debug.Log("we need to download code bundle...");
                    }
                    else
                    {
                        //file only
                        needDownloadPackage2FileInfoList.Add(remoteData);//客户端缺或不匹配的，下载
                        // A file name repeated in the remote map cannot occur here, since it is a
                        // dictionary key, so this Add does not throw for duplicates.
                        int _size = remoteData.filesize;
                        needDownloadPackage2FileInfoListDict.Add(remoteData.filename, _size);
                        // Sizes are summed as int. For example, files of 2000 and 1500 bytes plus
                        // a 500-byte code bundle give a total of 4000.
                        totalSize += _size;
                    }
                }
            }
            // clean up when checksum files not found in remote
            foreach (var entry in localInfo)
            {
                if (!remoteInfo.ContainsKey(entry.Key))
                {
                    // the file was deleted remotely
                    string absoluteLocalFile = LOCAL_PATCH_DIR + entry.Key;
                    // Local names that are missing remotely are deleted from the patch directory
                    // if such a file exists there and its path stays inside that directory.
                    if (IsPathInsideDir(LOCAL_PATCH_DIR, absoluteLocalFile) && File.Exists(absoluteLocalFile))
                        File.Delete(absoluteLocalFile);
                }
            }

            m_NeedDownloadPackageSize = needDownloadPackage2FileInfoListDict;
            m_NeedDownloadPackage2FileInfo = needDownloadPackage2FileInfoList;
            m_NeedDownloadCode = needDownloadCode;
            m_NeedDownloadTotalSize = totalSize;
            m_RemoteFinalChecksumInfo = remoteInfo;
        }

        /// <summary>
        /// Tries each relative path in order against the main game URL, with spaces encoded as %20.
        /// The first path gets three attempts and the others one, with a 0.5 s pause after each
        /// failure. On success m_WWW is left holding the finished request for the caller; if every
        /// attempt fails, m_WWW is cleared and m_Error is set.
        /// </summary>
        IEnumerator DownloadFile(List<string> urls)
        {
            for (int i = 0; i < urls.Count; ++i)
            {//循环试镜
                string url = GetRemoteGameBaseURL(0) + urls[i].Replace(" ", "%20");
                int tryCount = i == 0 ? 3 : 1;
                for (int j = 0; j < tryCount; ++j)
                {
                    m_WWW = new WWW(url);
                    yield return m_WWW;
                    yield return null; // avoid freeze
                    if (string.IsNullOrEmpty(m_WWW.error))
                    {
                        yield break;
                    }
                    yield return new WaitForSeconds(0.5f);
                }
            }
            m_WWW = null;
            m_Error = true;
        }

        /// <summary>
        /// Fetches the file named "Android" from the game URL and stores it in the patch directory.
        /// </summary>
        IEnumerator DownloadAssetBundleManifest(MonoBehaviour obj)
        {
            List<string> urls = new List<string>();
            string name = "Android";
            urls.Add(name);
            yield return obj.StartCoroutine(DownloadFile(urls));
            if (m_Error)
            {
                yield break;
            }
            byte[] data = m_WWW.bytes;
            m_WWW = null;
            string filename = LOCAL_PATCH_DIR + name;
            WriteAllBytes(filename, data, 0, data.Length);
        }

        /// <summary>
        /// Downloads each listed file, rejects any response whose byte count differs from the
        /// expected size, and writes it under the patch directory. The code bundle comes last. Any
        /// failure stops the pass with m_Error set, and files already written are left in place.
        /// </summary>
        IEnumerator DownloadPatchCoroutine(MonoBehaviour obj)
        {
            m_DownloadedSize = 0;
            foreach (CheckSumData fileInfo in m_NeedDownloadPackage2FileInfo)
            {
                List<string> urls = new List<string>();
                urls.Add(fileInfo.filename);
                // Setting this before the request starts lets DownloadedSize scale the live
                // progress by this file's size.
                m_CurrentDownloadSize = m_NeedDownloadPackageSize[fileInfo.filename];
                yield return obj.StartCoroutine(DownloadFile(urls));
                if (m_Error)
                {
                    yield break;
                }
                byte[] data = m_WWW.bytes;
                m_WWW = null;
                if (data.Length != m_CurrentDownloadSize)
                {
                    m_Error = true;
                    yield break;
                }
                string filename = LOCAL_PATCH_DIR + fileInfo.filename;
                if (!IsPathInsideDir(LOCAL_PATCH_DIR, filename))
                {
                    m_Error = true;
                    yield break;
                }
                WriteAllBytes(filename, data, 0, fileInfo.filesize);

                m_DownloadedSize += m_CurrentDownloadSize;

            }

            if (m_NeedDownloadCode)
            {
                List<string> urls = new List<string>();
                CheckSumData codeInfo;
                // The code bundle's expected size comes from the patch list first, then the base
                // list; if neither lists it, the pass fails.
                if (m_RemotePatchedChecksumInfo.TryGetValue(CODE_BUNDLE_PATH, out codeInfo))
                {
                    urls.Add(CODE_BUNDLE_PATH);
                }
                else if (m_RemoteChecksumInfo.TryGetValue(CODE_BUNDLE_PATH, out codeInfo))
                {
                    urls.Add(CODE_BUNDLE_PATH);
                }
                else
                {
                    m_Error = true;
                    yield break;
                }
                m_CurrentDownloadSize = codeInfo.filesize;
                yield return obj.StartCoroutine(DownloadFile(urls));
                if (m_Error)
                {
                    yield break;
                }
                byte[] data = m_WWW.bytes;
                m_WWW = null;
                if (data.Length != m_CurrentDownloadSize)
                {
                    m_Error = true;
                    yield break;
                }
                string filename = LOCAL_PATCH_DIR + CODE_BUNDLE_PATH;
                WriteAllBytes(filename, data);
                m_DownloadedSize += m_CurrentDownloadSize;
            }
        }

        /// <summary>
        /// Maps each entry of the saved checksum file to its IsDeleted flag. With no file, the map
        /// is empty and GetFilePatchStatus reports NotPatched for everything.
        /// </summary>
        void GenPatchedDict()
        {
            m_PatchedDict = new Dictionary<string, bool>();
            string filename = LOCAL_PATCH_DIR + CHECKSUM_FILENAME;
            if (File.Exists(filename))
            {
                Dictionary<string, CheckSumData> patchedInfo = ParseChecksumFile(filename);
                foreach (var entry in patchedInfo)
                {
                    m_PatchedDict.Add(entry.Key, entry.Value.IsDeleted);
                }
            }
        }

        /// <summary>
        /// Saves, as the patch checksum file, every final remote entry that is new or differs from
        /// the built-in list. It also records each built-in name missing remotely, with -1 and
        /// empty values. Then it writes the remote game version to version.txt and updates the
        /// in-memory versions. The comparison is against the built-in list only, so the saved file
        /// always describes the whole difference from the shipped data.
        /// </summary>
        void UpdateVersion()
        {
            Dictionary<string, CheckSumData> localInfo = m_LocalChecksumInfo;
            Dictionary<string, CheckSumData> remoteInfo = m_RemoteFinalChecksumInfo;
            List<CheckSumData> patchedList = new List<CheckSumData>();
            foreach (var entry in remoteInfo)
            {
                bool changed = true;
                CheckSumData remoteData = entry.Value;
                CheckSumData localData;
                // Unlike GenPatchList, this uses ordinal, case-sensitive equality on checksum1.
                if (localInfo.TryGetValue(entry.Key, out localData) && remoteData.checksum1 == localData.checksum1)
                {
                    changed = false;
                }
                if (changed)
                {
                    patchedList.Add(remoteData);
                }
            }
            foreach (var entry in localInfo)
            {
                if (!remoteInfo.ContainsKey(entry.Key))
                {
                    CheckSumData deletedData = new CheckSumData(entry.Key, -1, string.Empty, string.Empty, -1, -1);
                    patchedList.Add(deletedData);
                }
            }
            // The checksum file is written before version.txt. A game version ahead of the engine,
            // which makes LoadLocalChecksumFile require this file, is therefore recorded only
            // after the file exists.
            string checksumFilename = LOCAL_PATCH_DIR + CHECKSUM_FILENAME;
            CreateDirIfNotExist(Path.GetDirectoryName(checksumFilename));
            using (FileStream fs = new FileStream(checksumFilename, FileMode.Create))
            {
                BinaryFormatter bf = new BinaryFormatter();
                bf.Serialize(fs, patchedList);
                fs.Flush();
                fs.Close();
            }
            SetFileNoBackup(checksumFilename);
            string versionFilename = LOCAL_PATCH_DIR + VERSION_FILENAME;
            CreateDirIfNotExist(Path.GetDirectoryName(versionFilename));
            File.WriteAllText(versionFilename, m_RemoteGameVersion.ToString(), System.Text.Encoding.ASCII);
            SetFileNoBackup(versionFilename);
            m_LocalGameVersion = m_RemoteGameVersion;
            m_LocalPatchVersion = m_RemotePatchVersion;
        }

        #region
        public string GameCachePath
        {
            get
            {
                return Application.persistentDataPath + "/GameCache/";
            }
        }

        /// <summary>
        /// Keeps the GameCache folder only when its version.txt matches the current GameVersion and
        /// is not "DevelopmentBuild"; any read error counts as a mismatch. Otherwise it deletes the
        /// folder and recreates it with a fresh version stamp.
        /// </summary>
        public void RemoveGameCacheIfNeeded()
        {
            bool remove = true;
            string path = GameCachePath + "version.txt";
            try
            {
                if (File.Exists(path))
                {
                    string ver = File.ReadAllText(path);

                    if (ver != "DevelopmentBuild" && ver == GameVersion)
                    {
                        remove = false;
                    }

                }
            }
            catch (Exception)
            {

            }

            if (remove)
            {
                string dir = GameCachePath;
                if (Directory.Exists(dir))
                {
                    Directory.Delete(dir, true);
                }
                CreateDirIfNotExist(dir);
                File.WriteAllText(path, GameVersion);
                SetFileNoBackup(path);
            }

        }

        /// <summary>
        /// Empty on this platform; every write path calls it after creating a file.
        /// </summary>
        static void SetFileNoBackup(string path)
        {
            // No need for Android
        }

        string LOCALDATA_PATH = Application.persistentDataPath + "/GameData/";
        string SYNCLOAD_PATH = Application.persistentDataPath + "/GameData/SyncLoad/";
        string MEDIA_PATH = Application.persistentDataPath + "/GameData/Media/";

        public EnumCopySyncLoadFileStatus CopySyncLoadFileStatus
        {
            get;
            private set;
        }

        public EnumCopySyncLoadFileResult CopySyncLoadFileResult
        {
            get;
            private set;
        }

        public float CopySyncLoadFileProgress
        {
            get;
            private set;
        }

        public string SyncLoadPath
        {
            get { return SYNCLOAD_PATH; }
        }
        public string MediaPath
        {
            get { return MEDIA_PATH; }
        }

        /// <summary>
        /// Copying is needed unless this is a numbered build and GameData/Version.txt holds exactly
        /// the current version string.
        /// </summary>
        public bool NeedCopySyncLoadResource()
        {
            bool needCopy = true;
            string filename = LOCALDATA_PATH + "Version.txt";

            if (CClientVersion.g_VersionInfo != "DevelopmentBuild" && File.Exists(filename))
            {
                string tempVersion = File.ReadAllText(filename, Encoding.UTF8);
                if (tempVersion == CClientVersion.g_VersionInfo)
                {
                    needCopy = false;
                }
            }
            return needCopy;
        }

        /// <summary>
        /// Returns null instead of throwing when the file cannot be read.
        /// </summary>
        string[] ReadFileLines(string path)
        {
            string[] lines = null;
            try
            {
                lines = File.ReadAllLines(path);
            }
            catch (Exception)
            {

            }
            return lines;
        }

        void WriteAllBytes(string path, byte[] data)
        {
            WriteAllBytes(path, data, 0, data.Length);
        }

        /// <summary>
        /// Deletes any existing file first because File.OpenWrite does not truncate; without this,
        /// a shorter write would leave old bytes at the end.
        /// </summary>
        void WriteAllBytes(string path, byte[] data, int start, int count)
        {
            string dir = System.IO.Path.GetDirectoryName(path);
            CreateDirIfNotExist(dir);

            if (File.Exists(path))
            {
                File.Delete(path);
            }

            using (var fs = File.OpenWrite(path))
            {
                fs.Write(data, start, count);
                fs.Close();
            }
            SetFileNoBackup(path);
        }

        /// <summary>
        /// File.OpenWrite opens or creates without truncating, and the seek to the current length
        /// makes each write add to the end.
        /// </summary>
        void AppendAllBytes(string path, byte[] data, int start, int count)
        {
            string dir = System.IO.Path.GetDirectoryName(path);
            CreateDirIfNotExist(dir);

            using (FileStream fs = File.OpenWrite(path))
            {
                long length = fs.Length;
                fs.Seek(length, SeekOrigin.Begin);

                fs.Write(data, start, count);
                fs.Close();
            }
            SetFileNoBackup(path);
        }
        #endregion
        #region
        /// <summary>
        /// Returns an empty string both when the config is not loaded and when the key is missing.
        /// </summary>
        public string GetBuildConfig(string key)
        {
            string val;
            if (m_BuildConfig != null && m_BuildConfig.TryGetValue(key, out val))
            {
                return val;
            }
            return string.Empty;
        }

        string GetBuildConfigWithDefaultValue(string key, string val)
        {
            string v = GetBuildConfig(key);
            return string.IsNullOrEmpty(v) ? val : v;
        }

        /// <summary>
        /// Uses build_config.txt from the patch directory when it exists and parses; otherwise it
        /// reads the copy in StreamingAssets. If that request fails, the config stays as an empty
        /// map.
        /// </summary>
        public IEnumerator LoadBuildConfig()
        {
            m_BuildConfig = new Dictionary<string, string>();
            bool loaded = false;
            var path = PatchPath + "build_config.txt";
            if (File.Exists(path))
            {
                try
                {
                    var temp = File.ReadAllText(path);
                    m_BuildConfig = ParseBuildConfig(temp);
                    loaded = true;
                }
                catch
                {

                }
            }
            if (!loaded)
            {
                WWW www = new WWW(L10.Engine.CSplash.WWW_PREFIX + Application.streamingAssetsPath + "/build_config.txt");
                yield return www;
                if (!string.IsNullOrEmpty(www.error))
                {
                    yield break;
                }
                m_BuildConfig = ParseBuildConfig(www.text);
            }
        }

        /// <summary>
        /// Splits on '\n' and trims each line, which also removes a trailing '\r'. The key is the
        /// text before the first '=' and the value is all that follows, so "a = b=c" gives key "a"
        /// and value "b=c". Lines with an empty key or value are skipped, and a repeated key makes
        /// Add throw.
        /// </summary>
        Dictionary<string, string> ParseBuildConfig(string content)
        {
            Dictionary<string, string> buildConfig = new Dictionary<string, string>();
            string[] lines = content.Split(new char[] { '\n' });
            if (lines != null)
            {
                foreach (var line in lines)
                {
                    string str = line.Trim();
                    if (str.Length <= 0)
                    {
                        continue;
                    }
                    int index = str.IndexOf('=');
                    if (index > 0 && index + 1 < str.Length)
                    {
                        string k = str.Substring(0, index).Trim();
                        string v = str.Substring(index + 1).Trim();
                        if (!string.IsNullOrEmpty(k) && !string.IsNullOrEmpty(v))
                        {
                            buildConfig.Add(k, v);
                        }
                    }
                }
            }
            return buildConfig;
        }

        /// <summary>
        /// The name is taken relative to persistentDataPath, and any exception is ignored.
        /// </summary>
        public void RemoveFile(string filename)
        {
            try
            {
                filename = Application.persistentDataPath + "/" + filename;
                if (File.Exists(filename))
                {
                    File.Delete(filename);
                }
            }
            catch
            {

            }
        }

        /// <summary>
        /// Writes the text as ASCII to a path relative to persistentDataPath; any exception is
        /// ignored.
        /// </summary>
        public void AddFile(string filename, string data)
        {
            try
            {
                filename = Application.persistentDataPath + "/" + filename;
                WriteAllBytes(filename, System.Text.Encoding.ASCII.GetBytes(data));
            }
            catch
            {

            }
        }

        /// <summary>
        /// Recursively deletes a folder relative to persistentDataPath, so "patch" removes the same
        /// folder as LOCAL_PATCH_DIR; failures are ignored.
        /// </summary>
        public void RemoveDir(string dir)
        {
            try
            {
                dir = Application.persistentDataPath + "/" + dir;
                if (Directory.Exists(dir))
                {
                    Directory.Delete(dir, true);
                }
            }
            catch
            {

            }
        }
        #endregion
    }

}
