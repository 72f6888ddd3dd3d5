/*
 * Client for a licensing center that wraps the injected HttpClient, so every relative URI resolves
 * against the client's base address. The data-collect calls post or get plain JSON, while the
 * grant-taldaren calls serialize their body, sign the HTTP method, body text and unprefixed path,
 * attach the signature headers to the content and post to the path with "/dvc" in front. Every
 * request method throws HttpRequestException on a non-success status and a plain Exception when
 * the body deserializes to null, so callers get either a DTO or an exception. Apart from the
 * client and logger, the class keeps no state between calls.
 */
using System;
using System.Net.Http;
using System.Net.Http.Json;
using System.Text;
using System.Text.Json;
using System.Threading.Tasks;
using TALDAREN.Framework.Authorization.Models.DTOs;
using TALDAREN.Framework.Authorization.Utils;
using Microsoft.Extensions.Logging;

namespace TALDAREN.Framework.Authorization.Implementations;
public sealed class SlmGrantService
{
    /// <summary>
    /// Added only to the URL that is posted, never to the signed path: secret/bind is signed as
    /// "/openapi/grant-taldaren/secret/bind" but sent to "/dvc/openapi/grant-taldaren/secret/bind".
    /// </summary>
    private static readonly string _directUriPrefix = "/dvc";

    private readonly ILogger<SlmGrantService> _logger;
    private readonly HttpClient _httpClient;

    /// <summary>
    /// Both dependencies are kept for the instance's lifetime, and the client is not disposed here.
    /// </summary>
    public SlmGrantService(ILogger<SlmGrantService> logger, HttpClient httpClient)
    {
        _logger = logger;
        _httpClient = httpClient;
    }

    /// <summary>
    /// 获取数采端网络连接信息
    /// </summary>
    /// <param name="serialNumber">序列号</param>
    /// <returns>数采端连接信息</returns>
    /// <exception cref="Exception">数采端响应错误信息</exception>
    public async Task<SlmResponseDTO<DataCollectInfoData>> GetForDataCollectInfoAsync(string serialNumber)
    {
        // The serial number goes straight into the query string, and no signature headers are
        // added to this GET.
        var uri = $"/open-platform/data-collect/networking?serialNumber={serialNumber}";

        using var httpResponse = await _httpClient.GetAsync(uri);
        // Rejects non-2xx responses before the body is read, so an error status never reaches
        // deserialization.
        httpResponse.EnsureSuccessStatusCode();

        var content = await httpResponse.Content.ReadFromJsonAsync<SlmResponseDTO<DataCollectInfoData>>();
        // A JSON body of literal null yields null here, which is turned into a generic Exception.
        return content ?? throw new Exception("No response content");
    }

    /// <summary>
    /// 请求数采端线上章认证
    /// </summary>
    /// <param name="serialNumber">授权序列号</param>
    /// <param name="edgeType">数采设备类型。 EA2000，EA4000，EA8000</param>
    /// <returns>数采端线上章认证响应</returns>
    /// <exception cref="Exception">数采端响应错误信息</exception>
    [Obsolete]
    public async Task<SlmResponseDTO<DataCollectOnlineAuthData>> PostForDataCollectOnlineAuthAsync(string serialNumber, string edgeType)
    {
        // Posted to the unprefixed path and left unsigned, unlike the grant-taldaren calls below.
        var uri = "/open-platform/data-collect/grant-online";
        // Web defaults write camelCase names, so the fields appear as serialNumber and edgeType.
        var json = JsonSerializer.Serialize(new
        {
            serialNumber,
            edgeType
        }, new JsonSerializerOptions(JsonSerializerDefaults.Web));

        using var jsonContent = new StringContent(json, Encoding.UTF8, "application/json");
        using var httpResponse = await _httpClient.PostAsync(uri, jsonContent);

        httpResponse.EnsureSuccessStatusCode();
        var content = await httpResponse.Content.ReadFromJsonAsync<SlmResponseDTO<DataCollectOnlineAuthData>>();
        return content ?? throw new Exception("No response content");
    }

    /// <summary>
    /// 发送数采端授权信息报告
    /// </summary>
    /// <param name="serialNumber">授权序列号</param>
    /// <param name="isPermanent">是否永久</param>
    /// <param name="expireTime">授权过期日期</param>
    /// <param name="authStatus">授权状态。-1已到期;1有权限;2未授权</param>
    /// <param name="allowVpn">是否允许通过VPN连接授权中心。</param>
    /// <param name="vpnServerAddress">授权中心VPN服务器地址</param>
    /// <param name="vpnVerifyCode">授权中心VPN服务器验证码</param>
    /// <returns>数采端授权报告响应</returns>
    /// <exception cref="Exception">数采端响应错误信息</exception>
    public async Task<SlmResponseDTO> PostForDataCollectInfoReportAsync(string serialNumber, bool isPermanent, DateTime expireTime, string authStatus, bool allowVpn, string vpnServerAddress, string vpnVerifyCode)
    {
        // Unsigned report call that carries the local license summary to the data-collect
        // endpoint.
        var uri = "/open-platform/data-collect/info-report";
        var json = JsonSerializer.Serialize(new
        {
            serialNumber,
            authStatus, // -1已到期;1有权限;2未授权
            expireType = isPermanent ? "2" : "1",
            expireTime = new DateTimeOffset(expireTime.Date).ToUnixTimeMilliseconds(),
            allowVpn,
            vpnServerAddress, // 授权中心VPN服务器地址
            vpnVerifyCode // 授权中心服务器验证码
        }, new JsonSerializerOptions(JsonSerializerDefaults.Web));
        using var jsonContent = new StringContent(json, Encoding.UTF8, "application/json");

        using var httpResponse = await _httpClient.PostAsync(uri, jsonContent);

        httpResponse.EnsureSuccessStatusCode();
        var content = await httpResponse.Content.ReadFromJsonAsync<SlmResponseDTO>();
        return content ?? throw new Exception("No response content");
    }

    /// <summary>
    /// 申请密钥授权信息
    /// </summary>
    /// <param name="secretKey">密钥</param>
    /// <param name="serialNumber">授权序列号</param>
    /// <param name="isUpdate">是否为更新授权</param>
    /// <returns>授权请求响应</returns>
    /// <exception cref="Exception">授权中心响应错误信息</exception>
    public async Task<SlmCheckResponseDTO<SecretKeyLicenseData, SecretKeyLicenseDataChecklist>> PostForSecretKeyLicenseAsync(string secretKey, string serialNumber, bool isUpdate)
    {
        // isUpdate picks the endpoint: true gives ".../secret/reset" and false gives
        // ".../secret/bind".
        var uri = "/openapi/grant-taldaren/secret/" + (isUpdate ? "reset" : "bind");
        var request = new
        {
            key = secretKey,
            serialNumber,
        };

        var json = JsonSerializer.Serialize(request, new JsonSerializerOptions(JsonSerializerDefaults.Web));
        // The signature covers this exact json string and the unprefixed uri, so the body sent
        // below must be built from the same string, or the signed text and the transmitted bytes
        // will differ.
        var signature = SlmSignature.Sign(HttpMethod.Post, json, uri);

        using var jsonContent = new StringContent(json, Encoding.UTF8, "application/json");
        // The signature headers go on the content headers instead of the request headers, and
        // TryAddWithoutValidation skips header format checks.
        SetHeaders(jsonContent.Headers, signature);

        // The prefix is added only at send time, after signing.
        using var httpResponse = await _httpClient.PostAsync(_directUriPrefix + uri, jsonContent);
        httpResponse.EnsureSuccessStatusCode();
        var content = await httpResponse.Content.ReadFromJsonAsync<SlmCheckResponseDTO<SecretKeyLicenseData, SecretKeyLicenseDataChecklist>>();
        return content ?? throw new Exception("No response content");
    }

    /// <summary>
    /// 释放密钥授权
    /// </summary>
    /// <param name="secretKey">密钥</param>
    /// <param name="serialNumber">授权序列号</param>
    /// <returns>授权释放响应</returns>
    /// <exception cref="Exception">授权中心响应错误信息</exception>
    public async Task<SlmResponseDTO> PostForSecretKeyLicenseReleaseAsync(string secretKey, string serialNumber)
    {
        // Same request shape and signing as binding, sent to the unbind endpoint to release the
        // key from this serial number.
        var uri = "/openapi/grant-taldaren/secret/unbind";
        var request = new
        {
            key = secretKey,
            serialNumber,
        };

        var json = JsonSerializer.Serialize(request, new JsonSerializerOptions(JsonSerializerDefaults.Web));
        var signature = SlmSignature.Sign(HttpMethod.Post, json, uri);

        using var jsonContent = new StringContent(json, Encoding.UTF8, "application/json");
        SetHeaders(jsonContent.Headers, signature);

        using var httpResponse = await _httpClient.PostAsync(_directUriPrefix + uri, jsonContent);
        httpResponse.EnsureSuccessStatusCode();
        var content = await httpResponse.Content.ReadFromJsonAsync<SlmResponseDTO>();
        return content ?? throw new Exception("No response content");
    }

    /// <summary>
    /// 申请加密狗授权信息
    /// </summary>
    /// <param name="dongleSerialNumber">加密狗序列号</param>
    /// <param name="serialNumber">授权中心序列号</param>
    /// <returns>授权请求响应</returns>
    /// <exception cref="Exception">授权中心响应错误信息</exception>
    public async Task<SlmCheckResponseDTO<DongleLicenseData, DongleLicenseDataChecklist>> PostForDongleLicenseAsync(string dongleSerialNumber, string serialNumber)
    {
        // Always posts to the reset endpoint: dongle licensing has no separate bind path here.
        var uri = "/openapi/grant-taldaren/securityDongle/reset";
        var request = new
        {
            key = dongleSerialNumber,
            serialNumber,
        };

        var json = JsonSerializer.Serialize(request, new JsonSerializerOptions(JsonSerializerDefaults.Web));
        var signature = SlmSignature.Sign(HttpMethod.Post, json, uri);

        using var jsonContent = new StringContent(json, Encoding.UTF8, "application/json");
        SetHeaders(jsonContent.Headers, signature);

        using var httpResponse = await _httpClient.PostAsync(_directUriPrefix + uri, jsonContent);
        httpResponse.EnsureSuccessStatusCode();
        var content = await httpResponse.Content.ReadFromJsonAsync<SlmCheckResponseDTO<DongleLicenseData, DongleLicenseDataChecklist>>();
        return content ?? throw new Exception("No response content");
    }

    /// <summary>
    /// 反馈授权消费结果
    /// </summary>
    /// <param name="bizId">校验结果凭证id</param>
    /// <param name="code">0为成功；-1为异常</param>
    /// <param name="msg">异常信息</param>
    /// <param name="serialNumber">授权中心序列号</param>
    /// <returns>反馈授权消费结果响应</returns>
    /// <exception cref="Exception">授权中心响应错误信息</exception>
    public async Task<SlmResponseDTO> PostGrantResultAsync(string bizId, int code, string msg, string serialNumber)
    {
        // Reports back the outcome of consuming a grant, identified by bizId, using the same
        // signing and prefixing flow as the other grant calls.
        var uri = "/openapi/grant-taldaren/grant/result";
        var request = new
        {
            bizId,
            code,
            msg,
            serialNumber,
        };

        var json = JsonSerializer.Serialize(request, new JsonSerializerOptions(JsonSerializerDefaults.Web));
        var signature = SlmSignature.Sign(HttpMethod.Post, json, uri);

        using var jsonContent = new StringContent(json, Encoding.UTF8, "application/json");
        SetHeaders(jsonContent.Headers, signature);

        using var httpResponse = await _httpClient.PostAsync(_directUriPrefix + uri, jsonContent);
        httpResponse.EnsureSuccessStatusCode();

        var content = await httpResponse.Content.ReadFromJsonAsync<SlmResponseDTO>();
        return content ?? throw new Exception("No response content");
    }

    /// <summary>
    /// 测试授权中心是否可访问
    /// </summary>
    /// <returns>授权中心是否可访问</returns>
    public async Task<bool> TestNetworkAsync()
    {
        // Only checks ICMP reachability of the base address host, not whether the HTTP service
        // answers. Any exception, including an unreachable or invalid host, is swallowed and
        // reported as false.
        try
        {
            using var pingSender = new System.Net.NetworkInformation.Ping();
            // DnsSafeHost keeps only the host part of the base address, so port and path are
            // ignored. The timeout is 10000 ms.
            var pingReply = await pingSender.SendPingAsync(_httpClient.BaseAddress?.DnsSafeHost ?? string.Empty, timeout: 10000);
            return pingReply.Status == System.Net.NetworkInformation.IPStatus.Success;
        }
        catch
        {
            return false;
        }
    }

    /// <summary>
    /// 为授权中心请求设置请求头
    /// </summary>
    /// <param name="headers">请求头</param>
    /// <param name="signature">请求体签名</param>
    private void SetHeaders(System.Net.Http.Headers.HttpContentHeaders headers, string signature)
    {
        // A fixed app key identifies the caller alongside the per-request signature.
        headers.TryAddWithoutValidation("X-Ca-Key", "YOUR_APP_KEY");
        headers.TryAddWithoutValidation("X-Ca-Signature", signature);
        // A new GUID per call gives every request a distinct nonce, even when the body and
        // signature repeat.
        headers.TryAddWithoutValidation("X-Ca-Nonce", Guid.NewGuid().ToString());
        // Current UTC time in Unix milliseconds, sent as decimal text.
        headers.TryAddWithoutValidation("X-Ca-Timestamp", DateTimeOffset.UtcNow.ToUnixTimeMilliseconds().ToString());
    }
}
