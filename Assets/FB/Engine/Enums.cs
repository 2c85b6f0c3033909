namespace FB.Engine
{
    /// <summary>
    /// The launch window polls Status every frame. Done is the only state that ends its wait, and
    /// Result is read only after it.
    /// </summary>
    public enum EnumPatchStatus
    {
        CheckVersion,
        CheckOBB,
        RequestOBBInfo,
        ConfirmDownloadOBB,
        DownloadOBB,
        ExtractorOBB,
        CheckOBBFinish,
        CheckPatchList,
        ConfirmDownloadPatch,
        DownloadPatch,
        Done,
    }

    public enum EnumPatchResult
    {
        Succeeded,
        FailedNeedReinstall,
        FailedDownloadRemoteVersion,
        FailedDownloadPatchList,
        FailedParsePatchList,
        FailedDownloadPatch,
        FailedUnknown,
        FailedSDPermission,
        FailedNetworkState,
        FailedDownloadOBB,
        FailedUnzipOBB,
        NeedRelaunch,
    }

    public enum EnumFilePatchStatus
    {
        NotPatched,
        Patched,
        Deleted,
    }

    /// <summary>
    /// These have no members and only type the CopySyncLoadFile properties.
    /// </summary>
    public enum EnumCopySyncLoadFileStatus
    {
    }

    public enum EnumCopySyncLoadFileResult
    {
    }

    public enum EnumLauncherStatus
    {
        LoadGameLauncher,
        LoadCommon,
        LoadMain,
        PreloadResource,
        Done,
    }

    /// <summary>
    /// Succeeded is the default value, so Result reads Succeeded before any run sets it.
    /// </summary>
    public enum EnumLauncherResult
    {
        Succeeded,
        Failed,
    }
}
