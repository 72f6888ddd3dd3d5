using TALDAREN.Framework.Authorization.Enums;

namespace TALDAREN.Framework.Authorization.Models;

/// <summary>
/// 本地授权许可文件内容
/// </summary>
public class LocalLicense
{
    public AuthorizationType AuthorizationType { get; set; }

    public string? SecretKey { get; set; }

    public string? LicenseContent { get; set; }

    public string? DongleSn { get; set; }

    /// <summary>
    /// V1 parses CMSv1 content; absent parses CMSv2.
    /// </summary>
    public FileLicenseVersion? FileLicenseVersion { get; set; }
}
