/*
 * Boots the plug-in's ABP modules over a SQLite file, with one application and one service scope
 * per test, and runs the plug-in's migration before each test so that every test starts from an
 * empty schema. The tests cover seeding, migration onto a database that holds other tables, the
 * plug-in's setting definition, the rules of Sample, repository queries, Dapper access to the same
 * connection and transaction, and the event handler. Every service comes from the test's scope, so
 * scoped services such as the DbContext are shared within a test.
 */
using Dapper;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using TALDAREN.Plugin.WareTaldarenUtilityApi.Domain.Data;
using TALDAREN.Plugin.WareTaldarenUtilityApi.Domain.EventHandlers;
using TALDAREN.Plugin.WareTaldarenUtilityApi.Domain.Samples;
using TALDAREN.Plugin.WareTaldarenUtilityApi.Domain.Shared.Samples;
using TALDAREN.Plugin.WareTaldarenUtilityApi.EntityFrameworkCore;
using Volo.Abp;
using Volo.Abp.Data;
using Volo.Abp.Modularity;
using Volo.Abp.Settings;

namespace Security.Tests;

[DependsOn(typeof(TALDARENPluginEntityFrameworkCoreModule))]
public class PluginTestHostModule : AbpModule
{
    /// <summary>
    /// This is static, so the whole run uses one file name; InitializeAsync deletes the file before
    /// each test.
    /// </summary>
    public static readonly string DbPath = Path.Combine(Path.GetTempPath(), $"plugin-tests-{Guid.NewGuid():N}.db");

    public override void ConfigureServices(ServiceConfigurationContext context)
    {
        // Pooling=False makes disposed connections really close, so the file is free to be deleted
        // for the next test.
        context.Services.AddDbContext<TALDARENPluginDbContext>(options => options.UseSqlite($"Data Source={DbPath};Pooling=False"));
    }
}

/// <summary>
/// Starts the plug-in's modules in an ABP application as examples/PluginHost does, on a fresh SQLite file.
/// </summary>
public sealed class PluginTests : IAsyncLifetime
{
    private IAbpApplicationWithInternalServiceProvider _application = null!;
    private IServiceScope _scope = null!;
    private T Get<T>() where T : notnull => _scope.ServiceProvider.GetRequiredService<T>();
    private ISampleRepository Samples => Get<ISampleRepository>();

    public async Task InitializeAsync()
    {
        // This is set before the application is created, so ABP's configuration reads
        // Abp:Telemetry:IsEnabled as false.
        Environment.SetEnvironmentVariable("Abp__Telemetry__IsEnabled", "false");
        File.Delete(PluginTestHostModule.DbPath);
        _application = await AbpApplicationFactory.CreateAsync<PluginTestHostModule>();
        await _application.InitializeAsync();
        _scope = _application.ServiceProvider.CreateScope();
        await Get<TALDARENPluginDbMigrationService>().MigrateAsync();
    }

    public async Task DisposeAsync()
    {
        // The scope is disposed first so that its services are released while the application
        // still runs.
        _scope.Dispose();
        await _application.ShutdownAsync();
        _application.Dispose();
    }

    /// <summary>
    /// Seeding adds test data only when the context carries the SeedTestData property; running it
    /// twice still leaves 80 samples.
    /// </summary>
    private Task SeedTestData() => Get<IDataSeeder>().SeedAsync(new DataSeedContext().WithProperty("SeedTestData", "SeedTestData"));

    [Fact]
    public async Task Migration_creates_the_schema_and_test_data_is_seeded_once_only_when_asked()
    {
        // Migration alone seeds nothing.
        Assert.Equal(0, await Samples.GetCountAsync());

        await SeedTestData();
        await SeedTestData();

        var all = await Samples.GetListAsync();
        Assert.Equal(Enumerable.Range(1, 80).Select(i => $"Sample_Code{i}"), all.Select(s => s.Code));
        Assert.Equal(Enumerable.Range(1, 80), all.Select(s => s.Sort));
    }

    [Fact]
    public async Task Migration_adds_the_plugin_tables_to_a_database_that_holds_only_other_tables()
    {
        var database = Get<TALDARENPluginDbContext>().Database;
        // This leaves a database with only a foreign table and one row in it; migrating must
        // recreate the plug-in table without touching HostThings.
        await database.ExecuteSqlRawAsync("DROP TABLE SCMSSamples; CREATE TABLE HostThings(Id INTEGER PRIMARY KEY); INSERT INTO HostThings VALUES (7)");

        await Get<TALDARENPluginDbMigrationService>().MigrateAsync();
        await SeedTestData();
        // Migrating the existing schema again keeps the 80 seeded rows.
        await Get<TALDARENPluginDbMigrationService>().MigrateAsync();

        Assert.Equal(80, await Samples.GetCountAsync());
        // EF Core's scalar SqlQueryRaw expects the column to be named Value, which is why the
        // query uses the alias.
        Assert.Equal(7, await database.SqlQueryRaw<long>("SELECT Id AS Value FROM HostThings").SingleAsync());
    }

    [Fact]
    public void Plugin_state_setting_defaults_to_1_with_a_localizable_display_name()
    {
        var setting = Get<ISettingDefinitionManager>().GetOrNull("SCMS.AppSettings.WareTaldarenUtilityApi.PluginState")!;

        Assert.Equal("1", setting.DefaultValue);
        Assert.Equal(typeof(TALDAREN.Plugin.WareTaldarenUtilityApi.Domain.Shared.Localization.WareTaldarenUtilityApiResource), setting.DisplayName!.ResourceType);
        Assert.Equal("DisplayName:SCMS.AppSettings.WareTaldarenUtilityApi.PluginState", setting.DisplayName.Name);
    }

    [Fact]
    public void Sample_rules()
    {
        Assert.Throws<ArgumentException>(() => new Sample(Guid.NewGuid(), " ", "name"));
        Assert.Throws<ArgumentException>(() => new Sample(Guid.NewGuid(), "code", new string('n', SampleConsts.MaxNameLength + 1)));
        Assert.Throws<ArgumentException>(() => new Sample(Guid.NewGuid(), "code", "name", remark: new string('r', SampleConsts.MaxRemarkLength + 1)));

        var sample = new Sample(Guid.NewGuid(), "code", "name", 3, "remark");
        // This call clears Remark to null and sets IsDisabled; the later call that omits
        // isDisabled leaves it true.
        sample.Update("code2", "name2", null, isDisabled: true);
        sample.Update("code3", "name3");
        Assert.Equal(("code3", "name3", (string?)null, (bool?)true), (sample.Code, sample.Name, sample.Remark, sample.IsDisabled));
        Assert.Throws<ArgumentException>(() => sample.Update("", "name"));

        sample.AdjustSort(9);
        var id = Guid.NewGuid();
        // Clone takes the new id, name and sort, and keeps the code and remark of its source.
        var clone = new Sample(Guid.NewGuid(), "c", "n", 1, "r").Clone(id, "copy", 7);
        Assert.Equal((id, "c", "copy", 7, "r", (bool?)null), (clone.Id, clone.Code, clone.Name, clone.Sort, clone.Remark, clone.IsDisabled));
        Assert.Equal(9, sample.Sort);
    }

    [Fact]
    public async Task Sample_queries()
    {
        await SeedTestData();
        var samples = Samples;

        var found = await samples.FindByNameAsync("Sample_Name42");
        Assert.Equal("Sample_Code42", found.Code);
        Assert.Null(await samples.FindByNameAsync("missing"));
        Assert.True(await samples.NameExistAsync("Sample_Name42"));
        // Once the matching sample's own id is excluded, no other sample has that name.
        Assert.False(await samples.NameExistAsync("Sample_Name42", found.Id));
        Assert.Equal(80, await samples.GetMaxSortAsync());

        // Sorted from 80 down to 1, skipping 10 rows (80 to 71) and taking 3 gives 70, 69 and 68.
        Assert.Equal([70, 69, 68], (await samples.GetListAsync("Sort desc", 3, 10)).Select(s => s.Sort));
        // Filters match by containment: Code8 finds Code8 and Code80, just as Name8 counts Name8
        // and Name80.
        Assert.Equal(["Sample_Code8", "Sample_Code80"], (await samples.GetListAsync(filter: "Code8")).Select(s => s.Code));
        Assert.Equal(2, await samples.GetCountAsync("Name8"));
        // Code5 alone matches eleven codes (5 and 50 to 59); the specification narrows them to the
        // one named Sample_Name5.
        Assert.Equal(["Sample_Code5"], (await samples.GetListAsync(filter: "Code5", specification: new SampleSpecification("Sample_Name5"))).Select(s => s.Code));
        Assert.Equal(80, await samples.GetCountAsync(specification: new SampleSpecification()));
    }

    [Fact]
    public async Task Dapper_gets_the_plugin_connection_and_current_transaction()
    {
        await SeedTestData();
        var dapper = Get<ICMSPluginDapperRepository>();
        var connection = await dapper.GetDbConnectionAsync();

        Assert.Null(await dapper.GetDbTransactionAsync());
        Assert.Equal(80, await connection.ExecuteScalarAsync<long>("SELECT COUNT(*) FROM SCMSSamples"));

        // The transaction is begun on the scope's DbContext; Dapper must pass it explicitly, and
        // disposing it without a commit rolls the delete back.
        await using var transaction = await Get<TALDARENPluginDbContext>().Database.BeginTransactionAsync();
        var dbTransaction = await dapper.GetDbTransactionAsync();
        Assert.NotNull(dbTransaction);
        Assert.Equal(1, await connection.ExecuteAsync("DELETE FROM SCMSSamples WHERE Code = @code", new { code = "Sample_Code1" }, dbTransaction));
    }

    [Fact]
    public async Task Sample_event_handler_takes_a_sample_eto()
    {
        // The test passes as long as handling an empty SampleEto does not throw.
        await Get<SampleEventHandler>().HandleEventAsync(new SampleEto());
    }
}
