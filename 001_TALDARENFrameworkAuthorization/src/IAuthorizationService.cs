using System.Threading.Tasks;
using TALDAREN.Framework.Authorization.Models.DTOs;

namespace TALDAREN.Framework.Authorization;

/// <summary>
/// Each operation returns a success flag with an error message instead of throwing for centre-side
/// failures.
/// </summary>
public interface IAuthorizationService
{
    /// <summary>
    /// 通过密钥授权许可
    /// </summary>
    /// <param name="secretKey">密钥</param>
    /// <returns>授权中心响应</returns>
    Task<(bool success, string errorMsg)> AuthorizeBySecretKeyAsync(string secretKey);

    /// <summary>
    /// 通过加密狗授权许可
    /// </summary>
    /// <returns>授权中心响应</returns>
    (bool success, string errorMsg) AuthorizeByDongle();

    /// <summary>
    /// 通过授权文件授权许可
    /// </summary>
    /// <param name="fileFullName">授权文件路径</param>
    /// <returns>授权中心响应</returns>
    (bool success, string errorMsg) AuthorizeByFileLicense(string fileFullName);

    /// <summary>
    /// 更新密钥授权
    /// </summary>
    /// <returns>授权中心响应</returns>
    Task<(bool success, string errorMsg)> UpdateAuthorizeBySecretKeyAsync();

    /// <summary>
    /// 更新加密狗授权
    /// </summary>
    /// <returns>授权中心响应</returns>
    Task<(bool success, string errorMsg)> UpdateAuthorizeByDongleAsync();

    /// <summary>
    /// 通过授权文件更新授权许可
    /// </summary>
    /// <param name="fileFullName">授权文件路径</param>
    /// <returns>授权中心响应</returns>
    (bool success, string errorMsg) UpdateAuthorizeByFileLicense(string fileFullName);

    /// <summary>
    /// 释放授权
    /// </summary>
    /// <returns>授权中心响应</returns>
    Task<(bool success, string errorMsg)> ReleaseAsync();

    /// <summary>
    /// 获取数采端信息
    /// </summary>
    /// <returns>数采授权端信息</returns>
    Task<(bool success, string errorMsg, DataCollectInfoData? data)> GetDataCollectInfoAsync();
}
