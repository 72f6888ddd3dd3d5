/*
 * Accepts a licence whose SystemLimit is None or includes the running OS; otherwise it reports
 * Ineffective, OsLimited and a localized message through the ref arguments.
 */
using Ao.Lang.Runtime;
using SYC.Authorization.Models;
using TALDAREN.Framework.Authorization.Enums;

namespace TALDAREN.Framework.Authorization.Validators;

/// <summary>
/// 系统限制校验：a licence limited to some systems (SystemLimit not None) must name the running one.
/// </summary>
public class SystemLimitValidator : IValidator
{
    private readonly LanguageManager _languageManager;

    public SystemLimitValidator(LanguageManager languageManager)
    {
        _languageManager = languageManager;
    }

    public bool Validate(CMSv2LicenseInfo licenseInfo, AuthorizationType authorizationType, ref AuthorizationStatus authorizationStatus, ref IneffectiveType ineffectiveType, ref string errorMsg)
    {
        // Any OS that is neither Windows nor macOS counts as Linux.
        var running = OperatingSystem.IsWindows() ? OSTypes.Windows : OperatingSystem.IsMacOS() ? OSTypes.MacOS : OSTypes.Linux;
        // A limit of Windows|Linux (3) passes on Linux because bit 2 is set; None has no bits, so
        // it is allowed by its own test.
        if (licenseInfo.SystemLimit == OSTypes.None || licenseInfo.SystemLimit.HasFlag(running))
            return true;

        authorizationStatus = AuthorizationStatus.Ineffective;
        ineffectiveType = IneffectiveType.OsLimited;
        errorMsg = _languageManager.Root["TaldarenV2Authorization:OsLimited"] ?? string.Empty;
        return false;
    }
}
