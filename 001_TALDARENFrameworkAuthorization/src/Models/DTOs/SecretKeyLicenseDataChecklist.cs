namespace TALDAREN.Framework.Authorization.Models.DTOs
{
    /// <summary>
    /// Represents the SecretKeyLicenseDataChecklist for authorization.
    /// </summary>
    /// <param name="secretKey">The secret key for authentication.</param>
    /// <param name="serialNumber">The serial number for identification.</param>
    public record SecretKeyLicenseDataChecklist(string secretKey, string serialNumber) { }
}
