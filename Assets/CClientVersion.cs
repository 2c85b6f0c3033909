public static class CClientVersion
{
    /// <summary>
    /// The client's version; "DevelopmentBuild" in the editor, which skips patching.
    /// </summary>
    public static string g_VersionInfo = "1";
}
