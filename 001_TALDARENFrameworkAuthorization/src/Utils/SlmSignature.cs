using System.Security.Cryptography;
using System.Text;

namespace TALDAREN.Framework.Authorization.Utils;

/// <summary>
/// 授权中心请求签名
/// </summary>
public static class SlmSignature
{
    /// <summary>
    /// The app secret that goes with the app key "YOUR_APP_KEY"; a placeholder to be set per deployment.
    /// </summary>
    private const string AppSecret = "YOUR_APP_SECRET";

    /// <summary>
    /// Base64 HMAC-SHA256 over the method, the Base64 MD5 of the body and the path, one per line.
    /// </summary>
    public static string Sign(HttpMethod method, string body, string path)
    {
        var bodyMd5 = Convert.ToBase64String(MD5.HashData(Encoding.UTF8.GetBytes(body)));
        var stringToSign = string.Join('\n', method.Method, bodyMd5, path);
        return Convert.ToBase64String(HMACSHA256.HashData(Encoding.UTF8.GetBytes(AppSecret), Encoding.UTF8.GetBytes(stringToSign)));
    }
}
