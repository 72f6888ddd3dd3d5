/*
 * Registers the authorization services with console logging, language texts from
 * Lang/TaldarenV2Authorization.json and a licence-centre HttpClient, then authorizes once and
 * prints the resulting type, status, limits and grants. It then runs one action picked by the
 * command-line arguments and prints its outcome under the first argument; with no arguments
 * nothing more is printed.
 */
using Ao.Lang.Runtime;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using TALDAREN.Framework.Authorization;
using TALDAREN.Framework.Authorization.Implementations;
using TALDAREN.Framework.Authorization.Validators;

// AddJsonFile is not optional here, so Build throws when appsettings.json is missing beside the
// binaries.
var settings = new ConfigurationBuilder()
    .AddJsonFile(Path.Combine(AppContext.BaseDirectory, "appsettings.json"))
    .Build();
// SlmGrantService's factory runs on first resolve, where new Uri throws if
// LicenseCenter:BaseAddress is missing; both validators register as IValidator, so
// IEnumerable<IValidator> yields the two in registration order.
var services = new ServiceCollection()
    .AddLogging(logging => logging.AddSimpleConsole(o => o.SingleLine = true))
    .AddSingleton(new LanguageManager(new ConfigurationBuilder()
        .AddJsonFile(Path.Combine(AppContext.BaseDirectory, "Lang", "TaldarenV2Authorization.json")).Build()))
    .AddSingleton<IAuthorizationInfoService, AuthorizationInfoService>()
    .AddSingleton<IAuthorizationService, AuthorizationService>()
    .AddSingleton(sp => new SlmGrantService(sp.GetRequiredService<ILogger<SlmGrantService>>(),
        new HttpClient { BaseAddress = new Uri(settings["LicenseCenter:BaseAddress"]!) }))
    .AddTransient<IValidator, SerialNumberValidator>()
    .AddTransient<IValidator, SystemLimitValidator>()
    .AddSingleton<IAuthorizationSubscriber, ConsoleSubscriber>();
using var provider = services.BuildServiceProvider();

var info = provider.GetRequiredService<IAuthorizationInfoService>();
// Authorize runs before the arguments are examined, so the state printed below precedes the chosen
// action.
var (success, message) = info.Authorize();
Console.WriteLine($"Authorize: {success}, {message}");
Console.WriteLine($"Type {info.Type}, Status {info.Status}, IneffectiveType {info.IneffectiveType}, SerialNumber '{info.SerialNumber}', expires {info.ExpiredTime:yyyy-MM-dd}");
Console.WriteLine($"Limits: system {info.SystemLimit}, clients {info.ClientLimit}, tags {info.TagLimit}, tunnels {info.TunnelLimit}");
Console.WriteLine($"Protocols [{string.Join(", ", info.Protocols)}], components [{string.Join(", ", info.Components)}], services [{string.Join(", ", info.Services)}]");

var authorization = provider.GetRequiredService<IAuthorizationService>();
// List patterns match the whole array: file, key and update-file take exactly one more argument,
// the rest none; empty gives null, anything else the usage text with false.
var result = args switch
{
    ["file", var path] => authorization.AuthorizeByFileLicense(path),
    ["key", var key] => await authorization.AuthorizeBySecretKeyAsync(key),
    ["dongle"] => authorization.AuthorizeByDongle(),
    ["update-file", var path] => authorization.UpdateAuthorizeByFileLicense(path),
    ["update-key"] => await authorization.UpdateAuthorizeBySecretKeyAsync(),
    ["update-dongle"] => await authorization.UpdateAuthorizeByDongleAsync(),
    ["release"] => await authorization.ReleaseAsync(),
    ["info"] => await PrintInfo(),
    [] => default((bool, string)?),
    _ => (false, "usage: [file PATH | key KEY | dongle | update-file PATH | update-key | update-dongle | release | info]")
};
// Only a non-null result deconstructs, and the empty array already gave null, so args[0] exists
// here.
if (result is var (ok, text))
    Console.WriteLine($"{args[0]}: {ok}, {text}");

async Task<(bool, string)?> PrintInfo()
{
    // Networking details print only when data came back; the success flag and message are returned
    // either way.
    var (isOk, msg, data) = await authorization.GetDataCollectInfoAsync();
    if (data != null)
        Console.WriteLine($"Networking: serial {data.SerialNumber}, allowVpn {data.AllowVpn}, vpn {data.VpnServerAddress}, code {data.VpnVerifyCode}");
    return (isOk, msg);
}

class ConsoleSubscriber : IAuthorizationSubscriber
{
    public string SubscriberName => "console";
    public void AuthorizeSucceed(IAuthorizationInfoService info) => Console.WriteLine($"[subscriber] AuthorizeSucceed: {info.Type} {info.Status}");
    public void AuthorizeFailed(IAuthorizationInfoService info) => Console.WriteLine($"[subscriber] AuthorizeFailed: {info.Type} {info.Status}");
    public void TrialExpired(IEnumerable<string> trialNames, IAuthorizationInfoService info) => Console.WriteLine($"[subscriber] TrialExpired: {string.Join(", ", trialNames)}");
}
