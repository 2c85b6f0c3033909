/// <summary>
/// It has no fields, so it serializes as an empty object.
/// </summary>
[System.Serializable]
public class PackageMetaInfo
{
}
