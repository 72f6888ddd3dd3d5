/*
 * How a license was granted, stored as int: none, secret key, dongle or license file.
 */
namespace TALDAREN.Framework.Authorization.Enums;

public enum AuthorizationType : int
{
    None = 0,

    SecretKey = 1,

    Dongle = 2,

    FileLicense = 3
}
