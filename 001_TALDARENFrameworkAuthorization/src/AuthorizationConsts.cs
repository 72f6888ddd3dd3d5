/*
 * Fixes the local licence path, license.json in an AuthorizationData folder under the
 * application's base directory, built once on first use of the class; it also sets check intervals
 * of two and three seconds and lists free protocols and components, keyed by name with a display
 * text.
 */
namespace TALDAREN.Framework.Authorization;

/// <summary>
/// 授权常量
/// </summary>
public static class AuthorizationConsts
{
    /// <summary>
    /// 授权数据文件夹
    /// </summary>
    public static readonly string DataFolderPath = Path.Combine(AppContext.BaseDirectory, "AuthorizationData");

    /// <summary>
    /// 本地授权许可文件
    /// </summary>
    public static readonly string AuthLicenseFilePath = Path.Combine(DataFolderPath, "license.json");

    public static readonly TimeSpan TrialCheckInterval = TimeSpan.FromSeconds(2);

    public static readonly TimeSpan DogCheckInterval = TimeSpan.FromSeconds(3);

    /// <summary>
    /// 免费协议（名称 -> 描述）
    /// </summary>
    public static readonly IReadOnlyDictionary<string, string> FreeProtocols = new Dictionary<string, string> { ["ModbusTcp"] = "Modbus TCP" };

    /// <summary>
    /// 免费组件（名称 -> 描述）
    /// </summary>
    public static readonly IReadOnlyDictionary<string, string> FreeComponents = new Dictionary<string, string> { ["Dashboard"] = "Dashboard" };
}
