/*
 * Tracks the application's license state and the limits it grants. Authorize loads a license from
 * the default file or from a supplied LocalLicense, checks it with License.Verify and then with
 * every registered IValidator, stores the outcome, and tells each IAuthorizationSubscriber whether
 * authorization succeeded or failed. Afterwards up to three timers run on pool threads and change
 * Status without locks: one marks an expired license Terminal, one raises trial-expired events for
 * keys added by PushToTrialEvent, and one polls a dongle and re-runs Authorize when it returns.
 * Client addresses are kept per IPv6 form, and AccessibleIps caps them to ClientLimit.
 */
using TALDAREN.Framework.Authorization.Enums;
using TALDAREN.Framework.Authorization.Models;
using TALDAREN.Framework.Authorization.Validators;
using DeviceId;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using SYC.Authorization;
using SYC.Authorization.Models;
using SYC.SuperDog;
using System.Collections.Concurrent;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Text;
using System.Text.Json;

namespace TALDAREN.Framework.Authorization.Implementations
{
    /// <summary>
    /// 授权服务
    /// </summary>
    public sealed class AuthorizationInfoService : IAuthorizationInfoService
    {
        private readonly ILogger<AuthorizationInfoService> _logger;
        /// <summary>
        /// Validators and subscribers are resolved from a new scope on each pass, so scoped
        /// registrations are disposed when that pass ends.
        /// </summary>
        private readonly IServiceScopeFactory _serviceScopeFactory;
        private readonly Ao.Lang.Runtime.LanguageManager _languageManager;

        /// <summary>
        /// License信息
        /// </summary>
        private CMSv2LicenseInfo? _licenseInfo;

        /// <summary>
        /// Keyed by the address returned from MapToIPv6, so the local machine shares one entry
        /// under IPv6Loopback; the value holds the highest visit type seen and the ticks when it
        /// was recorded.
        /// </summary>
        private ConcurrentDictionary<IPAddress, VisitInfo> _visitors;
        /// <summary>
        /// Maps each trial key to the local time its trial ends; TrialMonitorCallback removes
        /// entries whose end time has passed.
        /// </summary>
        private ConcurrentDictionary<string, DateTime> _trials;
        /// <summary>
        /// The expiry and trial timers are armed with a period of uint.MaxValue - 1 milliseconds, the
        /// largest interval a Timer accepts, so in effect each fires once, and its callback re-arms
        /// it with Change or replaces it. The dongle timer repeats every DogCheckInterval.
        /// </summary>
        private Timer? _expireMonitor;
        private Timer? _trialMonitor;
        private Timer? _dogMonitor;
        /// <summary>
        /// Service key to its authRequired flag; AddService keeps the first value registered for a
        /// key.
        /// </summary>
        private ConcurrentDictionary<string, bool> _servicesWithAuthRequired;
        /// <summary>
        /// Service key to its allowBaseAuth flag, also kept from the first registration for each
        /// key.
        /// </summary>
        private ConcurrentDictionary<string, bool> _servicesWithAllowBaseAuth;

        #region Properties

        /// <summary>
        /// 获取当前授权类型
        /// </summary>
        public AuthorizationType Type { get; private set; }

        /// <summary>
        /// 授权状态
        /// </summary>
        public AuthorizationStatus Status { get; private set; }

        /// <summary>
        /// 授权失效原因
        /// </summary>
        public IneffectiveType IneffectiveType { get; private set; }

        /// <summary>
        /// 授权密钥
        /// </summary>
        public string? SecretKey { get; private set; }

        /// <summary>
        /// 机器码
        /// </summary>
        public string SerialNumber => _licenseInfo?.SerialNumber ?? string.Empty;

        /// <summary>
        /// 制造商
        /// </summary>
        public string Manufacturer => _licenseInfo?.Manufacturer ?? string.Empty;

        /// <summary>
        /// 是否永久授权
        /// </summary>
        public bool IsPermanent => _licenseInfo?.IsPermanent ?? false;

        /// <summary>
        /// 失效日期（如果授权失效，则会同步修改系统时间到指定的失效日期的次日）
        /// </summary>
        public DateTime ExpiredTime
        {
            get
            {
                // With no license loaded, callers see DateTime.MinValue, which is already in the
                // past.
                if (_licenseInfo is null) return DateTime.MinValue;
                // Expiry is pushed to the midnight after the licensed day, so a license ending at
                // 15:30 stays valid until 00:00 the next day.
                return _licenseInfo.ExpiredTime.Date.AddDays(1);
            }
        }

        /// <summary>
        /// 原始失效日期
        /// </summary>
        public DateTime OriginalExpiredTime => _licenseInfo?.ExpiredTime.Date ?? DateTime.MinValue;

        /// <summary>
        /// 系统限制
        /// </summary>
        public OSTypes SystemLimit
        {
            get
            {
                // With no license loaded this is the enum's zero value.
                return _licenseInfo?.SystemLimit ?? default;
            }
        }

        /// <summary>
        /// 客户端限制
        /// </summary>
        public ulong? ClientLimit
        {
            get
            {
                // Only an Active license supplies its own limit, and that can be null; every other
                // status falls back to the fixed free allowance of 2 clients.
                if (Status == AuthorizationStatus.Active)
                {
                    return _licenseInfo?.ClientLimit;
                }
                else
                {
                    // A null result means no limit, and AccessibleIps then returns every visitor;
                    // this branch always returns a number.
                    return 2;
                }
            }
        }

        /// <summary>
        /// 标签限制
        /// </summary>
        public ulong? TagLimit
        {
            get
            {
                if (Status == AuthorizationStatus.Active)
                {
                    return _licenseInfo?.TagLimit;
                }
                else
                {
                    // Free allowance of tags while the status is anything other than Active.
                    return 2000;
                }
            }
        }

        /// <summary>
        /// 隧道限制
        /// </summary>
        public ulong? TunnelLimit
        {
            get
            {
                if (Status == AuthorizationStatus.Active)
                {
                    return _licenseInfo?.TunnelLimit;
                }
                else
                {
                    // Free allowance of tunnels while the status is anything other than Active.
                    return 12;
                }
            }
        }

        /// <summary>
        /// 支持的协议
        /// </summary>
        public string[] Protocols
        {
            get
            {
                if (Status == AuthorizationStatus.Active)
                {
                    // An active license adds its protocols to the free set, and Distinct drops
                    // those listed in both.
                    return (_licenseInfo?.Protocols ?? Array.Empty<string>()).Concat(AuthorizationConsts.FreeProtocols.Keys).Distinct().ToArray();
                }
                else
                {
                    return AuthorizationConsts.FreeProtocols.Keys.ToArray();
                }
            }
        }

        /// <summary>
        /// 支持的组件
        /// </summary>
        public string[] Components
        {
            get
            {
                if (Status == AuthorizationStatus.Active)
                {
                    // Same union as Protocols: licensed components plus the free ones, with
                    // duplicates removed.
                    return (_licenseInfo?.Components ?? Array.Empty<string>()).Concat(AuthorizationConsts.FreeComponents.Keys).Distinct().ToArray();
                }
                else
                {
                    return AuthorizationConsts.FreeComponents.Keys.ToArray();
                }
            }
        }

        /// <summary>
        /// 支持的服务
        /// </summary>
        public string[] Services
        {
            get
            {
                if (Status == AuthorizationStatus.Active)
                {
                    // Starts from the licensed services, then adds registered keys that either
                    // need no authorization or allow base authorization.
                    var servicesExist = _licenseInfo?.Services.ToList() ?? [];
                    // Keys is a snapshot, so TryGetValue rereads the current flag and skips a key
                    // that is no longer present.
                    foreach (var key in _servicesWithAuthRequired.Keys)
                        if (_servicesWithAuthRequired.TryGetValue(key, out var authRequired))
                            if (!authRequired)
                                servicesExist.Add(key);
                    foreach (var key in _servicesWithAllowBaseAuth.Keys)
                        if (_servicesWithAllowBaseAuth.TryGetValue(key, out var allowBaseAuth))
                            if (allowBaseAuth)
                                servicesExist.Add(key);
                    // A key can be added by both loops or also be licensed, so Distinct collapses
                    // the repeats.
                    return servicesExist.Distinct().ToArray();
                }
                else
                {
                    return (_licenseInfo?.Services.ToList() ?? [])
                        .Concat(_servicesWithAuthRequired.Keys)
                        .Distinct().ToArray();
                }
            }
        }

        /// <summary>
        /// 启动时间
        /// </summary>
        public DateTime StartupTime { get; init; } = DateTime.Now;

        /// <summary>
        /// 已启动时长
        /// </summary>
        public TimeSpan StartupDuration => DateTime.Now - StartupTime;

        /// <summary>
        /// 本机IP
        /// </summary>
        public IPAddress? LocalIpAddress { get; init; }

        /// <summary>
        /// 可访问的IP列表（不一定已启动连接），如果已超出授权数量限制，则会显示最早访问的N个IP地址
        /// </summary>
        public IReadOnlyCollection<IPAddress> AccessibleIps
        {
            get
            {
                if (ClientLimit is null)
                {
                    // No limit returns every known visitor, in no set order.
                    return _visitors.Select(o => o.Key).ToArray();
                }
                else if (int.TryParse(ClientLimit.ToString(), out var limit))
                {
                    // Earliest VisitTime wins. For example, with a limit of 2 and visits at ticks
                    // 100, 200 and 300, only the first two addresses are returned.
                    return _visitors.OrderBy(v => v.Value.VisitTime).Select(o => o.Key).Take(limit).ToArray();
                }
                else
                {
                    return Array.Empty<IPAddress>();
                }
            }
        }
        #endregion

        public AuthorizationInfoService(ILogger<AuthorizationInfoService> logger, IServiceScopeFactory serviceScopeFactory, Ao.Lang.Runtime.LanguageManager languageManager)
        {
            _logger = logger;
            _serviceScopeFactory = serviceScopeFactory;
            _languageManager = languageManager;

            // Visitor and trial maps are emptied by Reset; the two service maps are never cleared
            // and keep registrations across re-authorization.
            _visitors = new ConcurrentDictionary<IPAddress, VisitInfo>();
            _trials = new ConcurrentDictionary<string, DateTime>();
            _servicesWithAuthRequired = new ConcurrentDictionary<string, bool>();
            _servicesWithAllowBaseAuth = new ConcurrentDictionary<string, bool>();

            try
            {
                // Connecting a UDP socket sends no packet, but it makes the OS pick the local
                // address of the outbound route, which is then read back.
                using (Socket socket = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.IP))
                {
                    // Any failure, such as having no route, is swallowed and leaves LocalIpAddress
                    // null, so MapToIPv6 then only maps loopback addresses.
                    socket.Connect("8.8.8.8", 65530);
                    if (socket.LocalEndPoint is IPEndPoint endPoint)
                        LocalIpAddress = endPoint.Address.MapToIPv6();
                }
            }
            catch { }
        }

        #region Methods

        /// <summary>
        /// 授权
        /// </summary>
        /// <param name="customLicense">将会从指定授权许可证文件夹中自动查找对应机器码的许可证（不同的许可证文件夹对应不同的Product），若指定了Product，则查找唯一的许可证文件</param>
        /// <param name="force">强制重新加载许可证文件</param>
        /// <returns></returns>
        public (bool success, string errorMsg) Authorize(LocalLicense? customLicense = null, bool force = false)
        {
            if (force) Reset();//如果强制重新加载许可证文件，则重置授权服务（清除之前的许可证信息）

            // LicenseLoading never throws; its failures come back in the tuple.
            var (result, message, status, ineffectiveType, type, secretKey, licenseInfo) = LicenseLoading(customLicense);
            // State is replaced when loading succeeded or when the default file was used. A failed
            // custom license leaves the previous state and timers untouched unless force already
            // reset them.
            if (result || customLicense == null)
            {
                // Reset clears visitors, trials and all timers before the new values are stored,
                // so the timers below always start fresh.
                Reset();
                Status = status;
                IneffectiveType = ineffectiveType;
                Type = type;
                SecretKey = secretKey;
                _licenseInfo = licenseInfo;
            }

            // A failed custom license still overrides Type when it names one, even though the rest
            // of the old state is kept.
            if (type != AuthorizationType.None)
                Type = type;

            _logger.LogInformation($"【授权】{(result ? "成功" : "失败: ") + message}");
            // The trial check first runs after TrialCheckInterval; its callback then re-arms the
            // timer each time.
            _trialMonitor = new Timer(TrialMonitorCallback, null, AuthorizationConsts.TrialCheckInterval, TimeSpan.FromMilliseconds(uint.MaxValue - 1));
            var errors = new Dictionary<string, Exception>();
            if (Status == AuthorizationStatus.Active)
            {
                //==永久授权时不需要监听过期
                if (!IsPermanent)
                {
                    //==过期时间被调后，余下的内容都要重新计算
                    var expiredTimespan = ExpiredTime - DateTime.Now;
                    // The extra second makes the callback run after ExpiredTime, so its
                    // currentTime < ExpiredTime test fails and expiry is handled instead of
                    // re-armed.
                    expiredTimespan = expiredTimespan.Add(TimeSpan.FromSeconds(1));
                    if (expiredTimespan < TimeSpan.Zero)
                        expiredTimespan = TimeSpan.Zero;
                    // A Timer takes at most uint.MaxValue - 1 ms, about 49.7 days; a longer wait
                    // is clamped, and the callback re-arms for the rest.
                    if (expiredTimespan > TimeSpan.FromMilliseconds(uint.MaxValue - 1))
                        expiredTimespan = TimeSpan.FromMilliseconds(uint.MaxValue - 1);
                    _expireMonitor = new Timer(ExpireMonitorCallback, null, expiredTimespan, TimeSpan.FromMilliseconds(uint.MaxValue - 1));
                }

                // Subscriber exceptions do not stop the others; they are collected by subscriber
                // name and logged together below.
                ExecAuthorizeSucceed(ref errors);
            }
            else ExecAuthorizeFailed(ref errors);

            if (errors.Any())
            {
                _logger.LogError(string.Join(", ", errors.Select(kv => string.Join(':', kv.Key, kv.Value.Message))));
            }

            //==电子狗监听
            if (Type == AuthorizationType.Dongle)
            {
                // Started for any dongle license whatever its status, so an Ineffective dongle can
                // later recover through DogMonitorCallback.
                _dogMonitor = new Timer(DogMonitorCallback, null, AuthorizationConsts.DogCheckInterval, AuthorizationConsts.DogCheckInterval);
            }

            // Returns the loading outcome, not the final Status; a dongle without content reports
            // success even when the dongle check failed.
            return (result, message);
        }

        /// <summary>
        /// 设置需要授权认证的模块
        /// </summary>
        /// <param name="serviceKey"></param>
        /// <param name="authRequired">是否需要授权认证</param>
        /// <param name="allowBaseAuth">是否允许 "/auth" 路径进行授权认证</param>
        public void AddService(string serviceKey, bool authRequired, bool allowBaseAuth)
        {
            // The update delegate returns the existing value, so a second call for the same key
            // changes neither flag.
            _servicesWithAuthRequired.AddOrUpdate(serviceKey, serviceKey => authRequired, (k, v) => v);
            _servicesWithAllowBaseAuth.AddOrUpdate(serviceKey, serviceKey => allowBaseAuth, (k, v) => v);
        }

        /// <summary>
        /// 标记IP已访问（已连接），所有已访问IP都视为在线
        /// </summary>
        /// <param name="ipAddress"></param>
        /// <param name="visitType"></param>
        public void Access(IPAddress ipAddress, VisitType visitType)
        {
            // A new address is stored with the current ticks; an existing one changes only when
            // the new visit type is greater.
            _visitors.AddOrUpdate(MapToIPv6(ipAddress), new VisitInfo(visitType, DateTime.Now.Ticks), (k, v) =>
            {
                //==覆盖原有访问状态
                if (visitType > v.VisitType)
                    return new VisitInfo(visitType, DateTime.Now.Ticks);
                // An equal or lower visit type keeps the original timestamp, so AccessibleIps
                // keeps ordering by first visit.
                return v;
            });
        }

        /// <summary>
        /// 下线
        /// </summary>
        /// <param name="ipAddress"></param>
        /// <param name="visitType"></param>
        public void Offline(IPAddress ipAddress, VisitType visitType)
        {
            //==此有效性判断宽泛，以防先后关闭客户端和服务器时的访问类型不同的情况，导致未知覆盖访问类型
            _visitors.TryRemove(new KeyValuePair<IPAddress, VisitInfo>(MapToIPv6(ipAddress), new VisitInfo(visitType, 0)));
        }

        /// <summary>
        /// IP是否可访问（注意并不适用于判断自己，请使用合适的方法判断自己的IP是否可访问）
        /// </summary>
        /// <param name="ipAddress"></param>
        /// <returns></returns>
        public bool IsAccessible(IPAddress ipAddress)
        {
            // Goes through the capped list, so a known visitor beyond ClientLimit reports false.
            return AccessibleIps.Contains(MapToIPv6(ipAddress));
        }

        /// <summary>
        /// 推送试用事件，到期后会自动关闭
        /// </summary>
        /// <param name="trialKey"></param>
        /// <param name="period"></param>
        public void PushToTrialEvent(string trialKey, TimeSpan period)
        {
            // End time is relative to now; pushing the same key again replaces its end time with a
            // new one.
            var dtEnd = DateTime.Now.Add(period);
            _trials.AddOrUpdate(trialKey, dtEnd, (_, _) => dtEnd);
        }

        public void RemoveTrialEvent(string trialKey)
        {
            // Removing a key that is not present does nothing.
            _trials.TryRemove(trialKey, out var _);
        }
        #endregion

        #region Private Methods

        /// <summary>
        /// 重置授权服务（清除之前的许可证信息，关闭计时器）
        /// </summary>
        private void Reset()
        {
            // Without license info, the limit properties and ExpiredTime fall back to their
            // defaults.
            _licenseInfo = null;
            _visitors.Clear();
            _trials.Clear();
            _expireMonitor?.Dispose();
            _expireMonitor = null;
            _trialMonitor?.Dispose();
            _trialMonitor = null;
            _dogMonitor?.Dispose();
            _dogMonitor = null;

            // IneffectiveType and SecretKey are left as they were; Authorize overwrites them only
            // on the branch that stores new state.
            Type = AuthorizationType.None;
            Status = AuthorizationStatus.Inactive;
        }

        /// <summary>
        /// 加载许可证信息
        /// </summary>
        /// <param name="customLicense">授权信息模型</param>
        /// <returns>加载结果,授权状态</returns>
        private (bool result, string? message, AuthorizationStatus status, IneffectiveType ineffectiveType, AuthorizationType type, string? secretKey, CMSv2LicenseInfo? licenseInfo) LicenseLoading(LocalLicense? customLicense = null)
        {
            try
            {
                LocalLicense? license = null;
                if (customLicense == null)
                {
                    // A missing default file is reported as Unauthorized rather than as invalid.
                    if (!File.Exists(AuthorizationConsts.AuthLicenseFilePath))
                        return (false, _languageManager.Root["TaldarenV2Authorization:Unauthorized"], AuthorizationStatus.Inactive, IneffectiveType.None, AuthorizationType.None, null, null);
                    // Property names are matched without regard to case; malformed JSON throws and
                    // is caught by the outer handler.
                    license = JsonSerializer.Deserialize<LocalLicense>(File.ReadAllText(AuthorizationConsts.AuthLicenseFilePath, Encoding.UTF8), new JsonSerializerOptions { PropertyNameCaseInsensitive = true });
                }
                else
                    license = customLicense;

                if (license == null || license.AuthorizationType == AuthorizationType.None)
                    return (false, _languageManager.Root["TaldarenV2Authorization:InvalidAuthorization"], AuthorizationStatus.Inactive, IneffectiveType.None, AuthorizationType.None, null, null);

                // A dongle license without content counts as loaded. Its status depends only on
                // the dongle check, and its license info carries just the dongle serial.
                if (license.AuthorizationType == AuthorizationType.Dongle && license.LicenseContent == null)
                {
                    var dogStatus = EncryptedDog.CheckEncryptedDogStatus();
                    return (
                        true, default,
                        dogStatus ? AuthorizationStatus.PendingUpdated : AuthorizationStatus.Ineffective,
                        dogStatus ? IneffectiveType.None : IneffectiveType.DongleFailure,
                        license.AuthorizationType,
                        default,
                        new CMSv2LicenseInfo
                        {
                            SerialNumber = (license.DongleSn ?? string.Empty)
                        }
                        );
                }

                // Every non-dongle license, and any dongle license with content, must carry
                // non-blank content.
                if (string.IsNullOrWhiteSpace(license.LicenseContent))
                    return (false, _languageManager.Root["TaldarenV2Authorization:InvalidAuthorization"], AuthorizationStatus.Inactive, IneffectiveType.None, AuthorizationType.None, default, null);

                //==解密解析Content内容，进而获取授权信息
                CMSv2LicenseInfo? licenseInfo = null;
                // Any exception from verification or parsing is swallowed here and ends as the
                // AuthenticationFailed result below.
                try
                {
                    //====校验和允许旧版的文件授权，也允许CMSv1这样的无版本号字段（返回：null），也允许其他授权方式的无版本号字段（返回：null）
                    var content = License.Verify(license.LicenseContent ?? string.Empty, "MIIBCgKCAQEAqjBBw91JLnJoMhHIsyGrMTxjYXCjAVmqLgShCRTAglpJ9ZOfQ08XAKLIeIOqe9aqA9frgJTq+rOR+CuMUToHfk4CQ1DsthS0DCTzt43NEQLv8OO3BEAeEbZlacEbxSHQeY7oKgqsJU4gq9V8zlIpuhfWFcV0qP5BcAt/ONOHSH4oaMP5jh/923HoyK6JGU5AJ+ALIzUhEH4Ouc/g3zMMiGJdwLsN3W+N6I6cbypBwe+BrwVyV4aY4bieVOlhDQkdY4uUW3gYSXX1HJ23MsixfNaGSTGAjWSyTYigSOlp822fAVbV6y1TNh/fDmR1eXvoQt++XGe7CWOJMQAwMtwmeTJNXUII");

                    //====解析CMSv1/CMSv2授权信息
                    if (license.FileLicenseVersion == 0)
                    {
                        // Version 0 content is parsed in the older CMSv1 shape and converted; any
                        // other version is parsed directly as CMSv2.
                        var cmsv1LicenseInfo = JsonSerializer.Deserialize<CMSv1LicenseInfo>(content, new JsonSerializerOptions { PropertyNameCaseInsensitive = true });
                        licenseInfo = cmsv1LicenseInfo == null ? null : new CMSv2LicenseInfo(cmsv1LicenseInfo);
                    }
                    else
                        licenseInfo = JsonSerializer.Deserialize<CMSv2LicenseInfo>(content, new JsonSerializerOptions { PropertyNameCaseInsensitive = true });
                }
                catch { }
                if (licenseInfo is null)
                    return (false, _languageManager.Root["TaldarenV2Authorization:AuthenticationFailed"], AuthorizationStatus.Inactive, IneffectiveType.None, AuthorizationType.None, default, null);

                //==获取授权服务进行链式校验（认证）
                var result = true;
                // Defaults used when no validator is registered: success with Active status.
                AuthorizationStatus status = AuthorizationStatus.Active;
                IneffectiveType ineffectiveType = IneffectiveType.None;
                string message = string.Empty;

                using var scope = _serviceScopeFactory.CreateScope();
                var validators = scope.ServiceProvider.GetServices<IValidator>();
                // Validators run in the order the container returns them; each may change status,
                // reason and message through the ref arguments, and the loop stops at the first
                // failure.
                foreach (var iv in validators)
                {
                    result = result && iv.Validate(licenseInfo, license.AuthorizationType, ref status, ref ineffectiveType, ref message);
                    if (!result) break;
                }

                return (result, message, status, ineffectiveType, license.AuthorizationType, license.SecretKey, licenseInfo);
            }
            catch (Exception exc)
            {
                // Any other exception becomes an Inactive result whose message is the full
                // exception text.
                _logger.LogError(exc, null);
                return (false, exc.ToString(), AuthorizationStatus.Inactive, IneffectiveType.None, AuthorizationType.None, default, null);
            }
        }

        #region Timer Callback

        private void ExpireMonitorCallback(dynamic state)
        {
            var errors = new Dictionary<string, Exception>();
            try
            {
                var currentTime = DateTime.Now;
                // The timer may fire early or the clock may have been set back, so the wait is
                // recalculated and the timer re-armed.
                if (currentTime < ExpiredTime)
                {
                    //==过期时间被调后，余下的内容都要重新计算
                    var expiredTimespan = ExpiredTime - currentTime;
                    expiredTimespan = expiredTimespan.Add(TimeSpan.FromSeconds(1));
                    if (expiredTimespan < TimeSpan.Zero)
                        expiredTimespan = TimeSpan.Zero;
                    if (expiredTimespan > TimeSpan.FromMilliseconds(uint.MaxValue - 1))
                        expiredTimespan = TimeSpan.FromMilliseconds(uint.MaxValue - 1);
                    _expireMonitor?.Change(expiredTimespan, TimeSpan.FromMilliseconds(uint.MaxValue - 1));
                    return;
                }

                //==电子狗，过期后也不能使用
                _dogMonitor?.Dispose();
                _dogMonitor = null;

                //==已过期重置授权服务，使用免费授权模式
                Status = AuthorizationStatus.Terminal;
                ExecAuthorizeFailed(ref errors);

                // Disposes the timer whose callback is running; no later expiry check happens
                // until Authorize runs again.
                _expireMonitor?.Dispose();
                _expireMonitor = null;

                //==记录日志
                _logger.LogInformation($"【授权】过期: {ExpiredTime:yyyy-MM-dd HH:mm:ss}");
            }
            catch (Exception exc)
            {
                // The return still runs the finally block, which logs this error.
                errors["ExpireMonitorCallback"] = exc;
                return;
            }
            finally
            {
                if (errors.Any())
                {
                    _logger.LogError(string.Join(", ", errors.Select(kv => string.Join(':', kv.Key, kv.Value.Message))));
                }
            }
        }

        private void TrialMonitorCallback(dynamic state)
        {
            var errors = new Dictionary<string, Exception>();
            try
            {
                // Takes a list snapshot so that handling and removal work on a fixed set while
                // other threads add trials.
                var expiredTrials = _trials.Where(o => o.Value <= DateTime.Now).ToList();
                if (expiredTrials.Any())
                {
                    // Each subscriber receives the same keys; the Select is lazy and is rerun each
                    // time it is enumerated.
                    ExecTrialExpired(expiredTrials.Select(o => o.Key), ref errors);

                    // Removes only when the stored end time still matches the snapshot, so a trial
                    // re-pushed in the meantime with a new end time survives.
                    foreach (var trial in expiredTrials)
                        _trials.TryRemove(trial);

                    _logger.LogInformation($"【授权】试用过期: " + string.Join(", ", expiredTrials.Select(o => o.Key)));
                }
            }
            catch (Exception exc)
            {
                errors["TrialMonitorCallback"] = exc;
                return;
            }
            finally
            {
                if (errors.Any())
                {
                    _logger.LogError(string.Join(", ", errors.Select(kv => string.Join(':', kv.Key, kv.Value.Message))));
                }

                // Runs in finally, so the trial check is re-armed even after an error.
                _trialMonitor?.Change(AuthorizationConsts.TrialCheckInterval, TimeSpan.FromMilliseconds(uint.MaxValue - 1));
            }
        }

        private void DogMonitorCallback(dynamic state)
        {
            var errors = new Dictionary<string, Exception>();
            try
            {
                // Both statuses need an attached dongle whose content serial equals the loaded
                // serial; a blank serial also counts as a mismatch.
                if (Status == AuthorizationStatus.Active || Status == AuthorizationStatus.PendingUpdated)
                {
                    var isDogStatus = EncryptedDog.CheckEncryptedDogStatus();
                    if (!isDogStatus || string.IsNullOrWhiteSpace(SerialNumber) || !SerialNumber.Equals(EncryptedDog.GetEncryptedDogContent()?.SN))
                    {
                        // The license is no longer in force, so expiry monitoring stops; the
                        // dongle timer keeps running so it can detect the dongle coming back.
                        _expireMonitor?.Dispose();
                        _expireMonitor = null;

                        //==已过期重置授权服务，使用免费授权模式
                        Status = AuthorizationStatus.Ineffective;
                        // Dongle present but serial different gives SnMismatch; no dongle, or its
                        // status check failing, gives DongleFailure.
                        IneffectiveType = isDogStatus ? IneffectiveType.SnMismatch : IneffectiveType.DongleFailure;
                        ExecAuthorizeFailed(ref errors);

                        //==记录日志
                        _logger.LogInformation("【授权】电子狗失效");
                    }
                }
                else if (Status == AuthorizationStatus.Ineffective && EncryptedDog.CheckEncryptedDogStatus())
                {
                    // Reloads from the default file. That path always calls Reset, which disposes
                    // this timer and, for a dongle license, starts a new one.
                    Authorize(null, false);
                }
            }
            catch (Exception exc)
            {
                errors["DogMonitorCallback"] = exc;
                return;
            }
            finally
            {
                if (errors.Any())
                {
                    _logger.LogError(string.Join(", ", errors.Select(kv => string.Join(':', kv.Key, kv.Value.Message))));
                }
            }
        }
        #endregion

        /// <summary>
        /// 处理授权成功后的事件
        /// </summary>
        /// <param name="dicError">错误信息汇总</param>
        private void ExecAuthorizeSucceed(ref Dictionary<string, Exception> dicError)
        {
            // Runs in its own scope, separate from the validators' scope.
            using var scope = _serviceScopeFactory.CreateScope();
            var subscribers = scope.ServiceProvider.GetServices<IAuthorizationSubscriber>();
            foreach (var subscriber in subscribers)
            {
                try
                {
                    subscriber.AuthorizeSucceed(this);
                }
                catch (Exception exc)
                {
                    // A later subscriber with the same name overwrites the earlier entry, so only
                    // one error per name is logged.
                    dicError[subscriber.SubscriberName] = exc;
                }
            }
        }

        /// <summary>
        /// 处理授权失败后的事件
        /// </summary>
        /// <param name="dicError">错误信息汇总</param>
        private void ExecAuthorizeFailed(ref Dictionary<string, Exception> dicError)
        {
            // Mirrors ExecAuthorizeSucceed; it is called on any non-Active result, on expiry and
            // on dongle loss.
            using var scope = _serviceScopeFactory.CreateScope();
            var subscribers = scope.ServiceProvider.GetServices<IAuthorizationSubscriber>();
            foreach (var subscriber in subscribers)
            {
                try
                {
                    subscriber.AuthorizeFailed(this);
                }
                catch (Exception exc)
                {
                    dicError[subscriber.SubscriberName] = exc;
                }
            }
        }

        /// <summary>
        /// 处理试用过期后的事件
        /// </summary>
        /// <param name="trialKeys"></param>
        /// <param name="dicError"></param>
        private void ExecTrialExpired(IEnumerable<string> trialKeys, ref Dictionary<string, Exception> dicError)
        {
            using var scope = _serviceScopeFactory.CreateScope();
            // Subscribers are resolved anew for each batch of expired trials, so each call gets
            // fresh scoped instances.
            var subscribers = scope.ServiceProvider.GetServices<IAuthorizationSubscriber>();
            foreach (var subscriber in subscribers)
            {
                try
                {
                    subscriber.TrialExpired(trialKeys, this);
                }
                catch (Exception exc)
                {
                    dicError[subscriber.SubscriberName] = exc;
                }
            }
        }

        /// <summary>
        /// 映射到IPv6地址
        /// </summary>
        /// <param name="ipAddress"></param>
        /// <returns></returns>
        private IPAddress MapToIPv6(IPAddress ipAddress)
        {
            // IPv4 addresses become their IPv4-mapped IPv6 form; IPv6 addresses come back
            // unchanged.
            var ipv6Address = ipAddress.MapToIPv6();
            // Loopback and this machine's own outbound address both collapse to IPv6Loopback, so
            // local access is counted as one visitor.
            if (IPAddress.IsLoopback(ipv6Address) || ipv6Address.Equals(LocalIpAddress))
                return IPAddress.IPv6Loopback;

            return ipv6Address;
        }
        #endregion
    }
}
