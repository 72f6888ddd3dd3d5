/*
 * License file format versions; V1 and V2 take the implicit values 0 and 1.
 */
namespace TALDAREN.Framework.Authorization.Models;

public enum FileLicenseVersion : int
{
    V1,
    V2,
}
