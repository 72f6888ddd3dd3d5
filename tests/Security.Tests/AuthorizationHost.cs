/*
 * Builds a separate dependency container for each test around the authorization services. The
 * licence client is aimed at a given centre address, and a recording subscriber is registered as
 * the only IAuthorizationSubscriber. Construction deletes any licence file left at the shared
 * path, so every host starts unlicensed; tests that need a licence write one before calling
 * Authorize. Parallel test runs are turned off for the assembly because all hosts read, write and
 * delete that same file.
 */
using Ao.Lang.Runtime;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using TALDAREN.Framework.Authorization;
using TALDAREN.Framework.Authorization.Implementations;
using TALDAREN.Framework.Authorization.Validators;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Security.Tests;

/// <summary>
/// Joins the authorization library as examples/AuthorizationExample does, with a subscriber that records what it hears.
/// </summary>
public sealed class AuthorizationHost : IDisposable
{
    public class RecordingSubscriber : IAuthorizationSubscriber
    {
        /// <summary>
        /// Notifications arrive as strings in call order, for example "failed" or "trial:kept",
        /// with several trial names joined by commas.
        /// </summary>
        public List<string> Heard { get; } = [];
        public string SubscriberName => "recorder";
        public void AuthorizeSucceed(IAuthorizationInfoService info) => Heard.Add("succeed");
        public void AuthorizeFailed(IAuthorizationInfoService info) => Heard.Add("failed");
        public void TrialExpired(IEnumerable<string> trialNames, IAuthorizationInfoService info) => Heard.Add("trial:" + string.Join(",", trialNames));
    }

    private readonly ServiceProvider _provider;
    public RecordingSubscriber Subscriber { get; } = new();
    /// <summary>
    /// AddJsonFile is not marked optional here, so Build throws if the language file is not copied
    /// to the output folder.
    /// </summary>
    public LanguageManager Language { get; } = new(new ConfigurationBuilder()
        .AddJsonFile(Path.Combine(AppContext.BaseDirectory, "Lang", "TaldarenV2Authorization.json")).Build());

    public AuthorizationHost(string licenseCenter = "http://127.0.0.1:9")
    {
        if (File.Exists(AuthorizationConsts.AuthLicenseFilePath))
            File.Delete(AuthorizationConsts.AuthLicenseFilePath);
        _provider = new ServiceCollection()
            .AddLogging()
            .AddSingleton(Language)
            .AddSingleton<IAuthorizationInfoService, AuthorizationInfoService>()
            .AddSingleton<IAuthorizationService, AuthorizationService>()
            .AddSingleton(sp => new SlmGrantService(sp.GetRequiredService<ILogger<SlmGrantService>>(), new HttpClient { BaseAddress = new Uri(licenseCenter) }))
            .AddTransient<IValidator, SerialNumberValidator>()
            .AddTransient<IValidator, SystemLimitValidator>()
            .AddSingleton<IAuthorizationSubscriber>(Subscriber)
            .BuildServiceProvider();
    }

    public IAuthorizationInfoService Info => _provider.GetRequiredService<IAuthorizationInfoService>();
    public IAuthorizationService Service => _provider.GetRequiredService<IAuthorizationService>();
    public SlmGrantService Grant => _provider.GetRequiredService<SlmGrantService>();
    /// <summary>
    /// Reads the key under the TaldarenV2Authorization section, so Text("Unauthorized") looks up
    /// TaldarenV2Authorization:Unauthorized; a missing key comes back null.
    /// </summary>
    public string Text(string key) => Language.Root["TaldarenV2Authorization:" + key]!;

    public static void WriteLicenseFile(string json)
    {
        Directory.CreateDirectory(AuthorizationConsts.DataFolderPath);
        File.WriteAllText(AuthorizationConsts.AuthLicenseFilePath, json);
    }

    /// <summary>
    /// The provider disposes only the services it created, not Subscriber or Language, which were
    /// registered as ready instances.
    /// </summary>
    public void Dispose() => _provider.Dispose();
}
