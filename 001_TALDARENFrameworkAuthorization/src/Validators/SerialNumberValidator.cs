/*
 * Checks a CMSv2 licence's serial number against this host, the attached dongle's SN for dongle
 * licences and the machine id otherwise; on a mismatch it sets status Ineffective, reason
 * SnMismatch and a localized message through the ref arguments and returns false.
 */
using Ao.Lang.Runtime;
using SYC.Authorization.Models;
using SYC.SuperDog;
using TALDAREN.Framework.Authorization.Enums;
using TALDAREN.Framework.Authorization.Utils;

namespace TALDAREN.Framework.Authorization.Validators;

/// <summary>
/// 序列号校验：the licence's serial number must be this machine's id, or the attached dongle's SN for dongle licences.
/// </summary>
public class SerialNumberValidator : IValidator
{
    private readonly LanguageManager _languageManager;

    public SerialNumberValidator(LanguageManager languageManager)
    {
        _languageManager = languageManager;
    }

    public bool Validate(CMSv2LicenseInfo licenseInfo, AuthorizationType authorizationType, ref AuthorizationStatus authorizationStatus, ref IneffectiveType ineffectiveType, ref string errorMsg)
    {
        // Null dongle content makes expected null, which fails any non-null serial number.
        var expected = authorizationType == AuthorizationType.Dongle ? EncryptedDog.GetEncryptedDogContent()?.SN : MachineId.Value();
        if (licenseInfo.SerialNumber == expected)
            return true;

        authorizationStatus = AuthorizationStatus.Ineffective;
        ineffectiveType = IneffectiveType.SnMismatch;
        errorMsg = _languageManager.Root["TaldarenV2Authorization:SnMismatch"] ?? string.Empty;
        return false;
    }
}
