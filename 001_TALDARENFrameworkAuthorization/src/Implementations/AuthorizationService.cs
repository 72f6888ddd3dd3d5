/*
 * Manages the licence lifecycle: first activation by secret key, dongle or licence file, updating
 * an existing licence by the same three routes, and releasing it. The activation and update
 * methods first check the state held by the authorization info service, which is Status for
 * activation and Type for updates, and then obtain licence content. That content goes through the
 * private Authorize, which hands a LocalLicense to the info service and, if the service accepts
 * it, saves it as JSON to the local licence file. The online routes ask the grant service for a
 * licence, validate the reply with a checklist, apply it, then report the outcome back through
 * PostGrantResultAsync. Failures are returned as (false, message) tuples, with localized text or
 * exception messages.
 */
using System.Text;
using System.Text.Json;
using TALDAREN.Framework.Authorization.Enums;
using TALDAREN.Framework.Authorization.Models;
using TALDAREN.Framework.Authorization.Models.DTOs;
using TALDAREN.Framework.Authorization.Utils;
using SYC.SuperDog;
using Ao.Lang.Runtime;

namespace TALDAREN.Framework.Authorization.Implementations
{
    /// <summary>
    /// 授权服务。考虑到授权模块的特殊性，同时作为帮助者和默认实现。
    /// </summary>
    public sealed class AuthorizationService : IAuthorizationService
    {
        /// <summary>
        /// Holds the current Status, Type, SecretKey and SerialNumber, and applies licences. It is
        /// called with (null, true) on every path that deletes the local licence file.
        /// </summary>
        private readonly IAuthorizationInfoService _authorizationInfoService;
        /// <summary>
        /// Remote licence server client, used for connectivity tests, licence requests, release and
        /// result reporting.
        /// </summary>
        private readonly SlmGrantService _slmGrantService;
        /// <summary>
        /// Supplies user-facing messages through its Root indexer, keyed by resource names.
        /// </summary>
        private readonly LanguageManager _languageManager;

        /// <summary>
        /// 初始化授权服务实例。
        /// </summary>
        /// <param name="authorizationInfoService">授权信息服务。</param>
        /// <param name="slmGrantService">授权服务。</param>
        /// <param name="languageManager">语言管理器。</param>
        public AuthorizationService(IAuthorizationInfoService authorizationInfoService, SlmGrantService slmGrantService, LanguageManager languageManager)
        {
            _authorizationInfoService = authorizationInfoService;
            _slmGrantService = slmGrantService;
            _languageManager = languageManager;
        }

        /// <summary>
        /// 获取数据收集信息。
        /// </summary>
        /// <returns>是否成功、消息与数据收集信息。</returns>
        public async Task<(bool success, string errorMsg, DataCollectInfoData? data)> GetDataCollectInfoAsync()
        {
            // The machine identifier is the serial sent to the server. It is read outside the try,
            // so an exception here reaches the caller instead of becoming a (false, ...) tuple.
            string sn = MachineId.Value();

            try
            {
                var response = await _slmGrantService.GetForDataCollectInfoAsync(sn);

                // A non-zero Code still yields success = true with null data, so the flag only
                // means the call completed. For example, Code 5 with a null Msg and an ErrorMsg of
                // "e" gives the message "5, e".
                if (response.Code != 0)
                {
                    return (true, $"{response.Code}, {response.Msg ?? response.ErrorMsg}", null!);
                }
                else
                {
                    return (true, response.Msg, response.Data);
                }
            }
            catch (Exception ex)
            {
                // Only an exception from the grant call produces success = false.
                return (false, ex.Message, null!);
            }
        }

        /// <summary>
        /// 通过密钥授权。
        /// </summary>
        /// <param name="secretKey">密钥。</param>
        /// <returns>授权结果。</returns>
        public async Task<(bool success, string errorMsg)> AuthorizeBySecretKeyAsync(string secretKey)
        {
            // Records whether the licence request may have reached the server, so the catch block
            // knows whether a server-side release is worth attempting.
            bool isPost = false;
            string sn = MachineId.Value();

            try
            {
                // A new licence can only be applied from the Inactive state. An existing
                // licence has to be released or updated first.
                if (_authorizationInfoService.Status != AuthorizationStatus.Inactive)
                {
                    return (false, _languageManager.Root["TaldarenV2Authorization:AuthRepeat"]);
                }

                // The network is tested before isPost is set, so a connectivity failure returns
                // without contacting the licence endpoint or touching local state.
                if (!await _slmGrantService.TestNetworkAsync())
                {
                    return (false, _languageManager.Root["TaldarenV2Authorization:NoConnectionForSecretKeyAuth"]);
                }

                isPost = true;
                var response = await _slmGrantService.PostForSecretKeyLicenseAsync(secretKey, sn, false);
                // The reply is validated against the same key and machine serial that were sent.
                // Only AuthorizeResult.Success goes on to apply the licence.
                var checkResult = response.Check(new SecretKeyLicenseDataChecklist(secretKey, sn));

                if (checkResult.Result == AuthorizeResult.Success)
                {
                    // A missing Data object gives empty licence content. The secret key is stored
                    // along with the licence.
                    var authResult = Authorize(response.Data?.LicenseCode ?? string.Empty, AuthorizationType.SecretKey, secretKey);
                    // The result is reported even when applying the licence locally failed, with
                    // status 0 for success and 1 for failure, plus the local message.
                    var grantResult = await _slmGrantService.PostGrantResultAsync(response.Data?.BizId, authResult.isOk ? 0 : 1, authResult.msg ?? string.Empty, sn);
                    var grantCheckResult = grantResult.Check();

                    // A local failure takes priority. If the licence applied but the server
                    // rejected the report, the report's message is returned as a failure even
                    // though the licence is already applied and written to disk.
                    if (!authResult.isOk)
                    {
                        return authResult;
                    }
                    else if (grantCheckResult.Result != AuthorizeResult.Success)
                    {
                        return (false, grantCheckResult.Msg);
                    }
                    else
                    {
                        return authResult;

                    }
                }

                // InvalidKey and SecretKeyOccupied are mapped to localized text. Any other
                // non-success result shows the checklist's message.
                return (false, GetAuthrizeResultMsg(checkResult.Result, checkResult.Msg ?? string.Empty));
            }
            catch (Exception ex)
            {
                // A best-effort server release, with its errors swallowed. Local cleanup below
                // runs whether or not the request was posted, so any exception ends with no local
                // licence file.
                if (isPost)
                {
                    try
                    {
                        _ = await _slmGrantService.PostForSecretKeyLicenseReleaseAsync(secretKey, sn);
                    }
                    catch
                    {

                    }
                }

                RevokeFromLocalLicense();
                _authorizationInfoService.Authorize(null, true);

                return (false, ex.Message);
            }
        }

        /// <summary>
        /// 通过加密锁授权。
        /// </summary>
        /// <returns>授权结果。</returns>
        public (bool, string) AuthorizeByDongle()
        {
            try
            {
                if (_authorizationInfoService.Status != AuthorizationStatus.Inactive)
                {
                    return (false, _languageManager.Root["TaldarenV2Authorization:AuthRepeat"]);
                }

                // Requires the dongle to be present. No licence content or secret key is passed,
                // only the type and the serial read from the dongle, which is null if its content
                // is unavailable. This path makes no network call.
                if (!EncryptedDog.CheckEncryptedDogStatus())
                {
                    return (false, _languageManager.Root["TaldarenV2Authorization:NoHardware"]);
                }

                return Authorize(null, AuthorizationType.Dongle, null, EncryptedDog.GetEncryptedDogContent()?.SN);
            }
            catch (Exception ex)
            {
                return (false, ex.Message);
            }
        }

        /// <summary>
        /// 通过证书授权。
        /// </summary>
        /// <param name="fileFullName">授权证书文件完整路径。</param>
        /// <returns>授权结果。</returns>
        public (bool, string) AuthorizeByFileLicense(string fileFullName)
        {
            try
            {
                if (_authorizationInfoService.Status != AuthorizationStatus.Inactive)
                {
                    return (false, _languageManager.Root["TaldarenV2Authorization:AuthRepeat"]);
                }

                // A missing file gives a localized error. Other I/O errors are caught below as
                // exception messages.
                if (!File.Exists(fileFullName))
                {
                    return (false, _languageManager.Root["TaldarenV2Authorization:FileNotExist"]);
                }

                // The whole file is read as UTF-8 and passed unchanged as licence content.
                string content = File.ReadAllText(fileFullName, Encoding.UTF8);
                return Authorize(content, AuthorizationType.FileLicense);
            }
            catch (Exception ex)
            {
                return (false, ex.Message);
            }
        }

        /// <summary>
        /// 通过密钥更新授权。
        /// </summary>
        /// <returns>更新授权结果。</returns>
        public async Task<(bool, string)> UpdateAuthorizeBySecretKeyAsync()
        {
            try
            {
                // Updates are gated on the stored Type rather than Status. None cannot be updated,
                // and this route accepts only SecretKey licences.
                if (_authorizationInfoService.Type == AuthorizationType.None)
                {
                    return (false, _languageManager.Root["TaldarenV2Authorization:UnableUpdate"]);
                }
                else if (_authorizationInfoService.Type != AuthorizationType.SecretKey)
                {
                    return (false, _languageManager.Root["TaldarenV2Authorization:OnlineSupportedOnly"]);
                }
                else if (!await _slmGrantService.TestNetworkAsync())
                {
                    return (false, _languageManager.Root["TaldarenV2Authorization:NoConnectionForSecretKeyUpdate"]);
                }
                else
                {
                    string sn = MachineId.Value();
                    // Reuses the stored secret key, with an empty string if none is stored. It
                    // passes true where first activation passes false.
                    var response = await _slmGrantService.PostForSecretKeyLicenseAsync(_authorizationInfoService.SecretKey ?? string.Empty, sn, true);
                    var checkResult = response.Check(new SecretKeyLicenseDataChecklist(_authorizationInfoService.SecretKey ?? string.Empty, sn));

                    if (checkResult.Result != AuthorizeResult.Success)
                    {
                        return (false, GetAuthrizeResultMsg(checkResult.Result, checkResult.Msg ?? string.Empty));
                    }

                    var authResult = UpdateAuthorization(response.Data?.LicenseCode ?? string.Empty);
                    // The report's reply is discarded, so unlike first activation, a rejected
                    // report does not change the returned result. An exception here does not roll
                    // anything back.
                    _ = await _slmGrantService.PostGrantResultAsync(response.Data?.BizId, authResult.isOk ? 0 : 1, authResult.msg ?? string.Empty, sn);

                    return authResult;
                }
            }
            catch (Exception ex)
            {
                return (false, ex.Message);
            }
        }

        /// <summary>
        /// 通过加密锁更新授权。
        /// </summary>
        /// <returns>更新授权结果。</returns>
        public async Task<(bool, string)> UpdateAuthorizeByDongleAsync()
        {
            try
            {
                if (_authorizationInfoService.Type == AuthorizationType.None)
                {
                    return (false, _languageManager.Root["TaldarenV2Authorization:UnableUpdate"]);
                }
                else if (_authorizationInfoService.Type != AuthorizationType.Dongle)
                {
                    return (false, _languageManager.Root["TaldarenV2Authorization:SupportDongleOnly"]);
                }
                else if (!EncryptedDog.CheckEncryptedDogStatus())
                {
                    return (false, _languageManager.Root["TaldarenV2Authorization:NoHardware"]);
                }
                else
                {
                    string sn = MachineId.Value();
                    // Falls back to an empty string when the dongle content is unavailable, so the
                    // comparison below fails unless the stored serial is also empty.
                    string dongleSn = EncryptedDog.GetEncryptedDogContent()?.SN ?? string.Empty;

                    // The stored serial must match the plugged-in dongle exactly, so a different
                    // dongle cannot refresh this licence.
                    if (!_authorizationInfoService.SerialNumber.Equals(dongleSn))
                    {
                        return (false, _languageManager.Root["TaldarenV2Authorization:DongleSNMismatch"]);
                    }
                    else if (!await _slmGrantService.TestNetworkAsync())
                    {
                        return (false, _languageManager.Root["TaldarenV2Authorization:NoConnectionForHardwareUpdate"]);
                    }
                    else
                    {
                        // The request is keyed by the dongle serial and the machine serial. The
                        // checklist below validates only against the dongle serial.
                        var response = await _slmGrantService.PostForDongleLicenseAsync(dongleSn, sn);
                        var checkResult = response.Check(new DongleLicenseDataChecklist(dongleSn));

                        if (checkResult.Result != AuthorizeResult.Success)
                        {
                            return (false, GetAuthrizeResultMsg(checkResult.Result, checkResult.Msg ?? string.Empty));
                        }

                        // Applying the licence and reporting it follow the same pattern as the
                        // secret-key update.
                        var authResult = UpdateAuthorization(response.Data?.LicenseCode ?? string.Empty);
                        _ = await _slmGrantService.PostGrantResultAsync(response.Data?.BizId, authResult.isOk ? 0 : 1, authResult.msg ?? string.Empty, sn);

                        return authResult;
                    }
                }
            }
            catch (Exception ex)
            {
                return (false, ex.Message);
            }
        }

        /// <summary>
        /// 通过证书更新授权。
        /// </summary>
        /// <param name="fileFullName">授权证书文件完整路径。</param>
        /// <returns>更新授权结果。</returns>
        public (bool, string) UpdateAuthorizeByFileLicense(string fileFullName)
        {
            try
            {
                // File updates are refused for SecretKey and None. Any other type proceeds, and
                // the Dongle type also needs the same dongle to be plugged in. This path makes no
                // network call.
                if (_authorizationInfoService.Type == AuthorizationType.SecretKey)
                {
                    return (false, _languageManager.Root["TaldarenV2Authorization:FileUpdateNotSupported"]);
                }
                else if (_authorizationInfoService.Type == AuthorizationType.None)
                {
                    return (false, _languageManager.Root["TaldarenV2Authorization:UnableUpdate"]);
                }
                else if (_authorizationInfoService.Type == AuthorizationType.Dongle)
                {
                    if (!EncryptedDog.CheckEncryptedDogStatus())
                    {
                        return (false, _languageManager.Root["TaldarenV2Authorization:NoHardware"]);
                    }


                    string dongleSn = EncryptedDog.GetEncryptedDogContent()?.SN ?? string.Empty;

                    if (!_authorizationInfoService.SerialNumber.Equals(dongleSn))
                    {
                        return (false, _languageManager.Root["TaldarenV2Authorization:DongleSNMismatch"]);
                    }
                }

                if (!File.Exists(fileFullName))
                {
                    return (false, _languageManager.Root["TaldarenV2Authorization:FileNotExist"]);
                }
                else
                {
                    // The file content replaces the current licence through UpdateAuthorization,
                    // which keeps the stored Type.
                    string content = File.ReadAllText(fileFullName, Encoding.UTF8);
                    return UpdateAuthorization(content);
                }
            }
            catch (Exception ex)
            {
                return (false, ex.Message);
            }
        }

        /// <summary>
        /// 授权释放。
        /// </summary>
        /// <returns>授权释放结果。</returns>
        public async Task<(bool, string)> ReleaseAsync()
        {
            try
            {
                // A secret-key release must be accepted by the server before local state is
                // cleared. Other types are cleared locally with no network call.
                if (_authorizationInfoService.Type == AuthorizationType.SecretKey)
                {
                    if (!await _slmGrantService.TestNetworkAsync())
                    {
                        return (false, _languageManager.Root["TaldarenV2Authorization:NoConnectionForSecretKeyRelease"]);
                    }
                    else
                    {
                        string sn = MachineId.Value();
                        // The release sends the stored SerialNumber, while the current machine id
                        // is used only for the result report below.
                        var response = await _slmGrantService.PostForSecretKeyLicenseReleaseAsync(_authorizationInfoService.SecretKey ?? string.Empty, _authorizationInfoService.SerialNumber);
                        var checkResult = response.Check();

                        if (checkResult.Result != AuthorizeResult.Success)
                        {
                            return (false, GetAuthrizeResultMsg(checkResult.Result, checkResult.Msg ?? string.Empty));
                        }

                        RevokeFromLocalLicense();
                        _authorizationInfoService.Authorize(null, true);
                        // Reported after local cleanup, with an empty business id and status 0.
                        // Its reply is ignored.
                        _ = await _slmGrantService.PostGrantResultAsync(string.Empty, 0, string.Empty, sn);
                    }
                }
                else
                {
                    RevokeFromLocalLicense();
                    _authorizationInfoService.Authorize(null, true);
                }

                // Both branches reach this point only when cleanup has completed.
                return (true, _languageManager.Root["TaldarenV2Authorization:ReleaseAuthSucceed"]);
            }
            catch (Exception ex)
            {
                return (false, ex.Message);
            }
        }

        /// <summary>
        /// 授权操作。
        /// </summary>
        /// <param name="licenseContent">授权证书内容。</param>
        /// <param name="authorizationType">授权类型。</param>
        /// <param name="secretKey">密钥。</param>
        /// <param name="dongleSn">加密锁序列号。</param>
        /// <returns>授权结果。</returns>
        private (bool isOk, string msg) Authorize(string? licenseContent, AuthorizationType authorizationType, string? secretKey = null, string? dongleSn = null)
        {
            // The info service validates and applies the licence. Its returned tuple maps by
            // position onto (isOk, msg), and its success flag decides whether the file is written.
            // Because the apply comes first, a rejected licence leaves any existing local file
            // untouched.
            var status = _authorizationInfoService.Authorize(new LocalLicense()
            {
                AuthorizationType = authorizationType,
                SecretKey = secretKey,
                LicenseContent = licenseContent,
                DongleSn = dongleSn
            }, false);


            // Persistence happens only after the service accepts the licence.
            if (status.success)
            {
                // 授权成功，写入本地文件
                WriteToLocalLicense(licenseContent, authorizationType, secretKey, dongleSn);
                // On success, the service's message is replaced with localized success text. On
                // failure, the service's message is returned as is.
                status.errorMsg = _languageManager.Root["TaldarenV2Authorization:AuthSucceed"];
            }

            return status;
        }

        /// <summary>
        /// 更新授权操作。
        /// </summary>
        /// <param name="licenseContent">授权证书内容。</param>
        /// <returns>更新授权结果。</returns>
        private (bool isOk, string msg) UpdateAuthorization(string licenseContent)
        {
            // Keeps the current Type. The stored secret key is carried over only for SecretKey
            // licences, and no dongle serial is passed, so the new LocalLicense has DongleSn left
            // null.
            var result = Authorize(licenseContent, _authorizationInfoService.Type, _authorizationInfoService.Type == AuthorizationType.SecretKey ? _authorizationInfoService.SecretKey : null);

            if (!result.isOk)
            {
                return result;
            }

            // Replaces Authorize's success text with the update-specific message.
            return (result.isOk, _languageManager.Root["TaldarenV2Authorization:UpdateAuthSucceed"]);
        }

        /// <summary>
        /// 吊销本地授权。
        /// </summary>
        private void RevokeFromLocalLicense()
        {
            // A missing file is not an error, so revoking twice is harmless.
            if (File.Exists(AuthorizationConsts.AuthLicenseFilePath))
            {
                File.Delete(AuthorizationConsts.AuthLicenseFilePath);
            }
        }

        /// <summary>
        /// 写入本地授权文件。
        /// </summary>
        /// <param name="licenseContent">授权证书内容。</param>
        /// <param name="authorizationType">授权类型。</param>
        /// <param name="secretKey">密钥。</param>
        /// <param name="dongleSn">加密锁序列号。</param>
        private void WriteToLocalLicense(string? licenseContent, AuthorizationType authorizationType, string? secretKey = null, string? dongleSn = null)
        {
            // Serializes the same four fields that Authorize handed to the info service. The
            // case-insensitive option affects only reading, so property names are written in their
            // declared casing.
            string localLicenseContent = JsonSerializer.Serialize(new LocalLicense()
            {
                LicenseContent = licenseContent,
                SecretKey = secretKey,
                AuthorizationType = authorizationType,
                DongleSn = dongleSn
            }, new JsonSerializerOptions()
            {
                PropertyNameCaseInsensitive = true
            });

            // Creates the data folder on the first write.
            if (!Directory.Exists(AuthorizationConsts.DataFolderPath))
            {
                Directory.CreateDirectory(AuthorizationConsts.DataFolderPath);
            }

            using FileStream fs = File.Open(AuthorizationConsts.AuthLicenseFilePath, FileMode.Create, FileAccess.ReadWrite);
            // FileMode.Create replaces any existing file, so the new licence fully overwrites the
            // old one. GetByteCount gives the exact length of the UTF-8 bytes being written.
            fs.Write(Encoding.UTF8.GetBytes(localLicenseContent), 0, Encoding.UTF8.GetByteCount(localLicenseContent));
            fs.Flush();
        }

        /// <summary>
        /// 获取授权结果消息。
        /// </summary>
        /// <param name="authorizeResult">授权结果。</param>
        /// <param name="defaultMsg">默认授权结果消息。</param>
        /// <returns>授权结果消息。</returns>
        private string GetAuthrizeResultMsg(AuthorizeResult authorizeResult, string defaultMsg = "")
        {
            // Only two results have their own messages. Every other value, including Success,
            // returns defaultMsg, which is empty when omitted.
            return authorizeResult switch
            {
                AuthorizeResult.InvalidKey => _languageManager.Root["TaldarenV2Authorization:InvalidSecretKey"],
                AuthorizeResult.SecretKeyOccupied => _languageManager.Root["TaldarenV2Authorization:SecretKeyOccupied"],
                _ => defaultMsg
            };
        }
    }
}
