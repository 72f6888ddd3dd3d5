/*
 * Drives the authorization library through a fresh AuthorizationHost for each test. A test may
 * write a licence file, then calls Authorize and checks the status, the type, the returned
 * messages and what the recording subscriber heard. Expected messages come from the language file
 * through Text, so the assertions follow its wording rather than fixed strings. The validator test
 * builds validators directly and feeds them licence objects, bypassing the host's container.
 */
using System.Net;
using SYC.Authorization.Models;
using TALDAREN.Framework.Authorization;
using TALDAREN.Framework.Authorization.Enums;
using TALDAREN.Framework.Authorization.Utils;
using TALDAREN.Framework.Authorization.Validators;

namespace Security.Tests;

public class AuthorizationTests : IDisposable
{
    /// <summary>
    /// Dongle_licence_without_dongle_is_ineffective shows that type 2 loads as
    /// AuthorizationType.Dongle with serial D-1; with no dongle present, the tests expect it to end
    /// Ineffective.
    /// </summary>
    private const string DongleLicense = """{"AuthorizationType":2,"DongleSn":"D-1"}""";
    /// <summary>
    /// xUnit makes a new instance for each test, so each test gets its own host and starts with no
    /// licence file.
    /// </summary>
    private readonly AuthorizationHost _host = new();

    public void Dispose() => _host.Dispose();

    [Fact]
    public void Startup_without_licence_file_is_inactive_free_mode_and_tells_subscribers()
    {
        var (success, errorMsg) = _host.Info.Authorize();

        Assert.False(success);
        Assert.Equal(_host.Text("Unauthorized"), errorMsg);
        Assert.Equal(AuthorizationStatus.Inactive, _host.Info.Status);
        Assert.Equal(AuthorizationType.None, _host.Info.Type);
        Assert.Equal(["failed"], _host.Subscriber.Heard);
    }

    /// <summary>
    /// Types 0 and 3 without content are refused as InvalidAuthorization; the third case spells its
    /// keys in lower camel case and still gets as far as checking content that does not verify.
    /// </summary>
    [Theory]
    [InlineData("""{"AuthorizationType":0}""", "InvalidAuthorization")]
    [InlineData("""{"AuthorizationType":3}""", "InvalidAuthorization")]
    [InlineData("""{"authorizationType":3,"licenseContent":"bm90IHNpZ25lZA==.c2ln"}""", "AuthenticationFailed")]
    public void Startup_with_unusable_licence_file_stays_inactive(string file, string key)
    {
        AuthorizationHost.WriteLicenseFile(file);

        Assert.Equal((false, _host.Text(key)), _host.Info.Authorize());
        Assert.Equal(AuthorizationStatus.Inactive, _host.Info.Status);
        Assert.Equal(AuthorizationType.None, _host.Info.Type);
    }

    [Fact]
    public void Dongle_licence_without_dongle_is_ineffective()
    {
        AuthorizationHost.WriteLicenseFile(DongleLicense);

        // A loaded dongle licence reports success even though the status is Ineffective, while the
        // subscribers hear "failed".
        Assert.True(_host.Info.Authorize().success);
        Assert.Equal(AuthorizationType.Dongle, _host.Info.Type);
        Assert.Equal(AuthorizationStatus.Ineffective, _host.Info.Status);
        Assert.Equal(IneffectiveType.DongleFailure, _host.Info.IneffectiveType);
        Assert.Equal("D-1", _host.Info.SerialNumber);
        Assert.Equal(["failed"], _host.Subscriber.Heard);
    }

    [Fact]
    public void Free_mode_limits_and_registered_services()
    {
        var info = _host.Info;
        info.Authorize();
        info.AddService("report", authRequired: true, allowBaseAuth: false);
        // Registering "report" twice leaves a single entry, as the Services check below shows.
        info.AddService("report", authRequired: false, allowBaseAuth: true);
        info.AddService("open", authRequired: false, allowBaseAuth: false);

        Assert.Equal((2UL, 2000UL, 12UL), (info.ClientLimit!.Value, info.TagLimit!.Value, info.TunnelLimit!.Value));
        Assert.Equal(AuthorizationConsts.FreeProtocols.Keys, info.Protocols);
        Assert.Equal(AuthorizationConsts.FreeComponents.Keys, info.Components);
        Assert.Equal(["open", "report"], info.Services.Order());
        Assert.Equal(OSTypes.None, info.SystemLimit);
        Assert.True(info.StartupTime <= DateTime.Now && info.StartupDuration >= TimeSpan.Zero);
    }

    [Fact]
    public void Client_tracking_keeps_the_earliest_visitors_under_the_limit()
    {
        var info = _host.Info;
        var (a, b, c) = (IPAddress.Parse("10.0.0.1"), IPAddress.Parse("10.0.0.2"), IPAddress.Parse("10.0.0.3"));
        info.Access(IPAddress.Loopback, VisitType.Http);
        info.Access(IPAddress.IPv6Loopback, VisitType.Http);
        // Loopback, IPv6 loopback and the local address all count as one visitor, listed as IPv6
        // loopback, so with the free limit of two only one other slot is left.
        if (info.LocalIpAddress != null)
            info.Access(info.LocalIpAddress, VisitType.Http);
        // The short sleeps give each visitor a distinct visit time, and that time decides who is
        // kept.
        Thread.Sleep(2);
        info.Access(a, VisitType.Http);
        Thread.Sleep(2);
        info.Access(b, VisitType.Http);

        // Addresses are stored mapped to IPv6; b came last, so it falls over the limit.
        Assert.Equal([IPAddress.IPv6Loopback, a.MapToIPv6()], info.AccessibleIps);
        Assert.True(info.IsAccessible(IPAddress.Loopback));
        Assert.False(info.IsAccessible(b));

        // A higher visit type renews the visit time; the same type keeps the earliest one.
        info.Access(a, VisitType.WebSocket);
        info.Access(IPAddress.Loopback, VisitType.Http);
        // After renewal, a's time is later than b's, so b takes the second place; loopback keeps
        // its first time.
        Assert.Equal([IPAddress.IPv6Loopback, b.MapToIPv6()], info.AccessibleIps);

        // Offline removes the visitor whatever its visit time, under the type it had.
        info.Offline(IPAddress.Loopback, VisitType.WebSocket);
        Assert.True(info.IsAccessible(IPAddress.Loopback));
        // The WebSocket call above did not match loopback's Http entry; this call removes that
        // entry.
        info.Offline(IPAddress.Loopback, VisitType.Http);
        info.Access(c, VisitType.Http);
        // c is now the latest visitor and is left out; b comes before a because a's time was
        // renewed.
        Assert.Equal([b.MapToIPv6(), a.MapToIPv6()], info.AccessibleIps);
    }

    [Fact]
    public async Task Trials_expire_to_subscribers_unless_removed()
    {
        var info = _host.Info;
        info.Authorize();
        info.PushToTrialEvent("kept", TimeSpan.FromMilliseconds(100));
        info.PushToTrialEvent("removed", TimeSpan.FromMilliseconds(100));
        info.RemoveTrialEvent("removed");

        // This polls up to 100 times at 100 ms until the kept trial is heard; the full list then
        // shows that the removed trial never fired.
        for (var i = 0; i < 100 && !_host.Subscriber.Heard.Contains("trial:kept"); i++)
            await Task.Delay(100);
        Assert.Equal(["failed", "trial:kept"], _host.Subscriber.Heard);
    }

    [Fact]
    public void File_licence_authorization_refusals()
    {
        var service = _host.Service;
        _host.Info.Authorize();
        var garbage = Path.GetTempFileName();
        File.WriteAllText(garbage, "made-up licence content");

        // The missing path gives FileNotExist, and an existing file without a valid licence gives
        // AuthenticationFailed; neither call writes a licence file.
        Assert.Equal((false, _host.Text("FileNotExist")), service.AuthorizeByFileLicense(garbage + ".missing"));
        Assert.Equal((false, _host.Text("AuthenticationFailed")), service.AuthorizeByFileLicense(garbage));
        Assert.Equal(AuthorizationStatus.Inactive, _host.Info.Status);
        Assert.False(File.Exists(AuthorizationConsts.AuthLicenseFilePath));

        AuthorizationHost.WriteLicenseFile(DongleLicense);
        _host.Info.Authorize();
        // Once a licence is loaded, both file and dongle authorization refuse with AuthRepeat,
        // before the file's content matters.
        Assert.Equal((false, _host.Text("AuthRepeat")), service.AuthorizeByFileLicense(garbage));
        Assert.Equal((false, _host.Text("AuthRepeat")), service.AuthorizeByDongle());
    }

    [Fact]
    public void Dongle_authorization_needs_the_dongle()
    {
        _host.Info.Authorize();
        Assert.Equal((false, _host.Text("NoHardware")), _host.Service.AuthorizeByDongle());
        Assert.Equal(AuthorizationStatus.Inactive, _host.Info.Status);
    }

    [Fact]
    public async Task Updates_are_refused_without_a_licence_of_their_kind()
    {
        var service = _host.Service;
        _host.Info.Authorize();
        // With no licence loaded, every kind of update refuses with UnableUpdate.
        Assert.Equal((false, _host.Text("UnableUpdate")), await service.UpdateAuthorizeBySecretKeyAsync());
        Assert.Equal((false, _host.Text("UnableUpdate")), await service.UpdateAuthorizeByDongleAsync());
        Assert.Equal((false, _host.Text("UnableUpdate")), service.UpdateAuthorizeByFileLicense("any"));

        AuthorizationHost.WriteLicenseFile(DongleLicense);
        _host.Info.Authorize();
        // Under a dongle licence, secret-key updates are refused as online-only, while dongle and
        // file updates both end at the missing dongle.
        Assert.Equal((false, _host.Text("OnlineSupportedOnly")), await service.UpdateAuthorizeBySecretKeyAsync());
        Assert.Equal((false, _host.Text("NoHardware")), await service.UpdateAuthorizeByDongleAsync());
        Assert.Equal((false, _host.Text("NoHardware")), service.UpdateAuthorizeByFileLicense("any"));
    }

    [Fact]
    public async Task Local_release_deletes_the_licence_file_and_resets()
    {
        AuthorizationHost.WriteLicenseFile(DongleLicense);
        _host.Info.Authorize();

        // Releasing the loaded dongle licence succeeds, removes the licence file and resets the
        // type and status to None and Inactive.
        Assert.Equal((true, _host.Text("ReleaseAuthSucceed")), await _host.Service.ReleaseAsync());
        Assert.False(File.Exists(AuthorizationConsts.AuthLicenseFilePath));
        Assert.Equal((AuthorizationType.None, AuthorizationStatus.Inactive), (_host.Info.Type, _host.Info.Status));
    }

    [Fact]
    public void Validators_flag_serial_mismatch_and_system_limit()
    {
        IValidator serial = new SerialNumberValidator(_host.Language), system = new SystemLimitValidator(_host.Language);
        // Maps the running OS to one flag, so the limits below can include it or exclude it; on
        // Linux, for example, the excluding limit is Windows | MacOS.
        var running = OperatingSystem.IsWindows() ? OSTypes.Windows : OperatingSystem.IsMacOS() ? OSTypes.MacOS : OSTypes.Linux;
        // Starts from Active, None and an empty message, and returns the validator's result
        // together with whatever it wrote through the ref arguments.
        bool Run(IValidator validator, CMSv2LicenseInfo license, AuthorizationType type, out (AuthorizationStatus, IneffectiveType, string) outcome)
        {
            var (status, reason, message) = (AuthorizationStatus.Active, IneffectiveType.None, string.Empty);
            var ok = validator.Validate(license, type, ref status, ref reason, ref message);
            outcome = (status, reason, message);
            return ok;
        }

        Assert.True(Run(serial, new CMSv2LicenseInfo { SerialNumber = MachineId.Value() }, AuthorizationType.FileLicense, out _));
        Assert.False(Run(serial, new CMSv2LicenseInfo { SerialNumber = "other" }, AuthorizationType.SecretKey, out var mismatch));
        Assert.Equal((AuthorizationStatus.Ineffective, IneffectiveType.SnMismatch, _host.Text("SnMismatch")), mismatch);
        // The serial validator is expected to reject Dongle-type licences even when they carry
        // this machine's serial.
        Assert.False(Run(serial, new CMSv2LicenseInfo { SerialNumber = MachineId.Value() }, AuthorizationType.Dongle, out _));

        Assert.True(Run(system, new CMSv2LicenseInfo(), AuthorizationType.FileLicense, out _));
        Assert.True(Run(system, new CMSv2LicenseInfo { SystemLimit = running | OSTypes.Windows }, AuthorizationType.FileLicense, out _));
        Assert.False(Run(system, new CMSv2LicenseInfo { SystemLimit = (OSTypes.Windows | OSTypes.Linux | OSTypes.MacOS) & ~running }, AuthorizationType.FileLicense, out var limited));
        Assert.Equal((AuthorizationStatus.Ineffective, IneffectiveType.OsLimited, _host.Text("OsLimited")), limited);
    }
}
