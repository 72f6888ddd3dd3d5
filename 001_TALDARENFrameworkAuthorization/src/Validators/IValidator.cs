/*
 * Checks license info for a given authorization type and returns whether it is usable, while
 * writing the resulting status, ineffective reason and error message back through the ref
 * parameters.
 */
using TALDAREN.Framework.Authorization.Enums;
using SYC.Authorization.Models;

namespace TALDAREN.Framework.Authorization.Validators;

public interface IValidator
{
    /// <summary>
    /// 验证授权许可是否可用
    /// </summary>
    /// <param name="licenseInfo">授权许可信息</param>
    /// <param name="errorMsg">出错原因，若String.Empty则表示无错误</param>
    /// <returns>授权许可是否可用</returns>
    bool Validate(CMSv2LicenseInfo licenseInfo, AuthorizationType authorizationType, ref AuthorizationStatus authorizationStatus, ref IneffectiveType ineffectiveType, ref string errorMsg);
}
