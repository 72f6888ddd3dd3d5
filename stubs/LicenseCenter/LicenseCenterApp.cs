// Stand-in for the licence centre (licence server and data-collect platform) that SlmGrantService calls.
// As a licence server it always refuses; the data-collect info report is stored per serial number, in memory.
using System.Collections.Concurrent;
using System.Text.Json.Nodes;

namespace LicenseCenter;

public static class LicenseCenterApp
{
    public const int KeyRefused = 110000;
    public const int Refused = 100403;
    public const int NotFound = 100404;

    public static WebApplication Build(string[] args)
    {
        var app = WebApplication.CreateBuilder(args).Build();
        var reports = new ConcurrentDictionary<string, JsonObject>();

        foreach (var path in new[] { "secret/bind", "secret/reset", "secret/unbind" })
            app.MapPost("/dvc/openapi/grant-taldaren/" + path, () => Refuse(KeyRefused, "This licence centre grants no licence: the key is refused."));
        foreach (var path in new[] { "/dvc/openapi/grant-taldaren/securityDongle/reset", "/dvc/openapi/grant-taldaren/grant/result", "/open-platform/data-collect/grant-online" })
            app.MapPost(path, () => Refuse(Refused, "This licence centre grants no licence."));

        app.MapPost("/open-platform/data-collect/info-report", (JsonObject report) =>
        {
            var serialNumber = report["serialNumber"]?.GetValue<string>();
            if (string.IsNullOrEmpty(serialNumber))
                return Refuse(Refused, "serialNumber is required.");
            reports[serialNumber] = report;
            return Results.Json(new { code = 0, msg = "reported" });
        });
        app.MapGet("/open-platform/data-collect/networking", (string? serialNumber) =>
            serialNumber != null && reports.TryGetValue(serialNumber, out var report)
                ? Results.Json(new
                {
                    code = 0,
                    msg = "ok",
                    data = new
                    {
                        serialNumber,
                        allowVpn = report["allowVpn"]?.GetValue<bool>() ?? false,
                        vpnServerAddress = report["vpnServerAddress"]?.GetValue<string>(),
                        vpnVerifyCode = report["vpnVerifyCode"]?.GetValue<string>()
                    }
                })
                : Refuse(NotFound, $"No report for serial number {serialNumber}."));
        return app;
    }

    private static IResult Refuse(int code, string errorMsg) => Results.Json(new { code, errorMsg, msg = errorMsg });
}
