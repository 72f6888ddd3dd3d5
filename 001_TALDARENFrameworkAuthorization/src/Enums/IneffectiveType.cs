/*
 * Reason a license is ineffective: dongle failure, serial number mismatch or OS limit.
 */
namespace TALDAREN.Framework.Authorization.Enums;

public enum IneffectiveType : int
{
    None = 0,

    DongleFailure = 1,

    SnMismatch = 2,

    OsLimited = 3
}
