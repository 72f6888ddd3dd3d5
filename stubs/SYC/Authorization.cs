// Stand-in for SYC.Authorization (licence signature check and licence models), which no registry serves.
// License content format of this stand-in: base64(UTF-8 JSON payload) + "." + base64(RSA PKCS#1 v1.5 SHA-256 signature over the payload).
using System.Security.Cryptography;
using System.Text;

namespace SYC.Authorization
{
    public static class License
    {
        /// <summary>
        /// Verifies the content's signature with the PKCS#1 RSA public key (Base64) and returns the signed payload; throws when it fails.
        /// </summary>
        public static string Verify(string content, string publicKey)
        {
            var parts = content.Split('.');
            if (parts.Length != 2)
                throw new CryptographicException("Licence content is not in payload.signature form.");
            var payload = Convert.FromBase64String(parts[0]);
            using var rsa = RSA.Create();
            rsa.ImportRSAPublicKey(Convert.FromBase64String(publicKey), out _);
            if (!rsa.VerifyData(payload, Convert.FromBase64String(parts[1]), HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1))
                throw new CryptographicException("Licence signature does not verify.");
            return Encoding.UTF8.GetString(payload);
        }
    }
}

namespace SYC.Authorization.Models
{
    [Flags]
    public enum OSTypes
    {
        None = 0,
        Windows = 1,
        Linux = 2,
        MacOS = 4
    }

    public class CMSv1LicenseInfo
    {
        public string SerialNumber { get; set; } = string.Empty;
        public string Manufacturer { get; set; } = string.Empty;
        public bool IsPermanent { get; set; }
        public DateTime ExpiredTime { get; set; }
        public ulong? ClientLimit { get; set; }
        public ulong? TagLimit { get; set; }
    }

    public class CMSv2LicenseInfo
    {
        public CMSv2LicenseInfo() { }

        public CMSv2LicenseInfo(CMSv1LicenseInfo v1)
        {
            SerialNumber = v1.SerialNumber;
            Manufacturer = v1.Manufacturer;
            IsPermanent = v1.IsPermanent;
            ExpiredTime = v1.ExpiredTime;
            ClientLimit = v1.ClientLimit;
            TagLimit = v1.TagLimit;
        }

        public string SerialNumber { get; set; } = string.Empty;
        public string Manufacturer { get; set; } = string.Empty;
        public bool IsPermanent { get; set; }
        public DateTime ExpiredTime { get; set; }
        public OSTypes SystemLimit { get; set; }
        public ulong? ClientLimit { get; set; }
        public ulong? TagLimit { get; set; }
        public ulong? TunnelLimit { get; set; }
        public string[]? Protocols { get; set; }
        public string[]? Components { get; set; }
        public string[] Services { get; set; } = [];
    }
}
