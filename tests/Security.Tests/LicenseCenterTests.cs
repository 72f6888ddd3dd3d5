/*
 * Hosts the LicenseCenter web app in-process for the test class and aims AuthorizationHost
 * instances at it. The tests check that the centre refuses licence requests, that a data-collector
 * report can be read back for this machine, and how the client-side Check turns a response into an
 * AuthorizeResult. The xUnit class fixture starts the app once before the class's tests and
 * disposes it after them, so all the tests share one centre and its reported data.
 */
using LicenseCenter;
using Microsoft.AspNetCore.Builder;
using TALDAREN.Framework.Authorization;
using TALDAREN.Framework.Authorization.Enums;
using TALDAREN.Framework.Authorization.Models.DTOs;
using TALDAREN.Framework.Authorization.Utils;

namespace Security.Tests;

public sealed class LicenseCenterFixture : IAsyncLifetime
{
    /// <summary>
    /// Port 0 lets the server pick a free port; Address reads the bound URL, which is known only
    /// after StartAsync.
    /// </summary>
    private readonly WebApplication _app = LicenseCenterApp.Build(["--urls", "http://127.0.0.1:0"]);
    public string Address => _app.Urls.First();
    public Task InitializeAsync() => _app.StartAsync();
    public async Task DisposeAsync() => await _app.DisposeAsync();
}

public class LicenseCenterTests(LicenseCenterFixture center) : IClassFixture<LicenseCenterFixture>
{
    [Fact]
    public async Task Refused_secret_key_leaves_the_state_inactive()
    {
        using var host = new AuthorizationHost(center.Address);
        host.Info.Authorize();

        Assert.Equal((false, host.Text("InvalidSecretKey")), await host.Service.AuthorizeBySecretKeyAsync("ANY-KEY"));
        Assert.Equal(AuthorizationStatus.Inactive, host.Info.Status);
        Assert.False(File.Exists(AuthorizationConsts.AuthLicenseFilePath));
    }

    [Fact]
    public async Task Unreachable_centre_refuses_secret_key_authorization()
    {
        // The .invalid name never resolves, so the request fails before any answer comes and is
        // reported as a lost connection.
        using var host = new AuthorizationHost("http://licence-centre.invalid");
        host.Info.Authorize();

        Assert.Equal((false, host.Text("NoConnectionForSecretKeyAuth")), await host.Service.AuthorizeBySecretKeyAsync("ANY-KEY"));
    }

    [Fact]
    public async Task Centre_refuses_every_licence_request()
    {
        using var host = new AuthorizationHost(center.Address);
        var sn = MachineId.Value();

        // Each reply goes through the same Check as in real use: key requests come back
        // InvalidKey, and dongle and grant-result requests come back Error.
        Assert.Equal(AuthorizeResult.InvalidKey, (await host.Grant.PostForSecretKeyLicenseAsync("k", sn, true)).Check(new("k", sn)).Result);
        Assert.Equal(AuthorizeResult.InvalidKey, (await host.Grant.PostForSecretKeyLicenseReleaseAsync("k", sn)).Check().Result);
        Assert.Equal(AuthorizeResult.Error, (await host.Grant.PostForDongleLicenseAsync("d", sn)).Check(new("d")).Result);
        Assert.Equal(AuthorizeResult.Error, (await host.Grant.PostGrantResultAsync("biz", 0, "", sn)).Check().Result);
#pragma warning disable CS0612
        Assert.Null((await host.Grant.PostForDataCollectOnlineAuthAsync(sn, "EA2000")).Data);
#pragma warning restore CS0612
    }

    [Fact]
    public async Task Data_collector_info_returns_what_was_reported_for_this_machine()
    {
        using var host = new AuthorizationHost(center.Address);
        var sn = MachineId.Value();

        var (success, errorMsg, data) = await host.Service.GetDataCollectInfoAsync();
        Assert.True(success);
        // Before any report, the call still succeeds, with the centre's NotFound text leading the
        // message and no data.
        Assert.StartsWith($"{LicenseCenterApp.NotFound}, ", errorMsg);
        Assert.Null(data);

        Assert.Equal(0, (await host.Grant.PostForDataCollectInfoReportAsync(sn, false, DateTime.Today, "2", true, "vpn.local", "1234")).Code);
        (success, _, data) = await host.Service.GetDataCollectInfoAsync();
        Assert.True(success);
        Assert.Equal((sn, true, "vpn.local", "1234"), (data!.SerialNumber, data.AllowVpn, data.VpnServerAddress, data.VpnVerifyCode));
    }

    [Fact]
    public void Response_check_reports_the_code_first_then_the_data()
    {
        var checklist = new SecretKeyLicenseDataChecklist("k", "sn");
        SlmCheckResponseDTO<SecretKeyLicenseData, SecretKeyLicenseDataChecklist> Response(int code, SecretKeyLicenseData? data) => new() { Code = code, ErrorMsg = "e", Data = data! };
        SecretKeyLicenseData Data(string key, string sn, string? code) => new() { Key = key, SerialNumber = sn, LicenseCode = code };

        // Check looks at the code first: 110001 maps to SecretKeyOccupied with the response's
        // message, even though the data would match.
        Assert.Equal((AuthorizeResult.SecretKeyOccupied, "e"), Response(110001, Data("k", "sn", "c")).Check(checklist));
        Assert.Equal(AuthorizeResult.Error, Response(0, null).Check(checklist).Result);
        // With code 0, the cases of null data, a wrong key, another serial and a missing licence
        // code each fail in turn; only full agreement gives Success.
        Assert.Equal(AuthorizeResult.InvalidKey, Response(0, Data("x", "sn", "c")).Check(checklist).Result);
        Assert.Equal(AuthorizeResult.SecretKeyOccupied, Response(0, Data("k", "other", "c")).Check(checklist).Result);
        Assert.Equal(AuthorizeResult.Error, Response(0, Data("k", "sn", null)).Check(checklist).Result);
        Assert.Equal(AuthorizeResult.Success, Response(0, Data("k", "sn", "c")).Check(checklist).Result);
        Assert.Equal(AuthorizeResult.InvalidKey, new DongleLicenseData { Key = "x", LicenseCode = "c" }.Check(new("d")).Result);
    }
}
