using System.Text.Json.Serialization;
using TALDAREN.Framework.Authorization.Enums;

namespace TALDAREN.Framework.Authorization.Models.DTOs
{
    /// <summary>
    /// 授权数据：the licence code, the grant's business id, and the key and serial number the centre echoes.
    /// </summary>
    public abstract class LicenseData
    {
        [JsonPropertyName("licenseCode")]
        public string? LicenseCode { get; set; }

        [JsonPropertyName("bizId")]
        public string? BizId { get; set; }

        [JsonPropertyName("key")]
        public string? Key { get; set; }

        [JsonPropertyName("serialNumber")]
        public string? SerialNumber { get; set; }
    }

    /// <summary>
    /// 密钥授权数据
    /// </summary>
    public class SecretKeyLicenseData : LicenseData, ICheckable<SecretKeyLicenseDataChecklist>
    {
        public (AuthorizeResult Result, string Msg) Check(SecretKeyLicenseDataChecklist checklist)
        {
            if (Key != checklist.secretKey)
                return (AuthorizeResult.InvalidKey, "The licence is for another key.");
            if (SerialNumber != checklist.serialNumber)
                return (AuthorizeResult.SecretKeyOccupied, "The key is bound to another serial number.");
            if (string.IsNullOrEmpty(LicenseCode))
                return (AuthorizeResult.Error, "The licence code is missing.");
            return (AuthorizeResult.Success, string.Empty);
        }
    }

    /// <summary>
    /// 加密狗授权数据：the centre echoes the dongle serial number as key.
    /// </summary>
    public class DongleLicenseData : LicenseData, ICheckable<DongleLicenseDataChecklist>
    {
        public (AuthorizeResult Result, string Msg) Check(DongleLicenseDataChecklist checklist)
        {
            if (Key != checklist.dongleSn)
                return (AuthorizeResult.InvalidKey, "The licence is for another dongle.");
            if (string.IsNullOrEmpty(LicenseCode))
                return (AuthorizeResult.Error, "The licence code is missing.");
            return (AuthorizeResult.Success, string.Empty);
        }
    }

    /// <param name="dongleSn">The dongle's serial number.</param>
    public record DongleLicenseDataChecklist(string dongleSn) { }

    /// <summary>
    /// 数采端信息：what the info report posted for a serial number.
    /// </summary>
    public class DataCollectInfoData
    {
        [JsonPropertyName("serialNumber")]
        public string? SerialNumber { get; set; }

        [JsonPropertyName("allowVpn")]
        public bool AllowVpn { get; set; }

        [JsonPropertyName("vpnServerAddress")]
        public string? VpnServerAddress { get; set; }

        [JsonPropertyName("vpnVerifyCode")]
        public string? VpnVerifyCode { get; set; }
    }

    /// <summary>
    /// 数采端线上章认证数据 (the obsolete grant-online answer; nothing reads its members).
    /// </summary>
    public class DataCollectOnlineAuthData
    {
    }
}
