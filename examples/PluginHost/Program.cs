/*
 * Starts an ABP application whose module puts the plug-in DbContext on SQLite, migrates and seeds
 * the plug-in database, then exercises it once: it prints a setting definition, runs Sample
 * repository queries, counts rows with Dapper on the same connection and passes one SampleEto to
 * the event handler before shutting down.
 */
using Dapper;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using TALDAREN.Plugin.WareTaldarenUtilityApi.Domain;
using TALDAREN.Plugin.WareTaldarenUtilityApi.Domain.Data;
using TALDAREN.Plugin.WareTaldarenUtilityApi.Domain.EventHandlers;
using TALDAREN.Plugin.WareTaldarenUtilityApi.Domain.Samples;
using TALDAREN.Plugin.WareTaldarenUtilityApi.Domain.Shared.Samples;
using TALDAREN.Plugin.WareTaldarenUtilityApi.EntityFrameworkCore;
using Volo.Abp;
using Volo.Abp.Data;
using Volo.Abp.Modularity;
using Volo.Abp.Settings;

// BasePath points configuration at the binaries' folder, where the connection string is then
// looked up.
using var application = await AbpApplicationFactory.CreateAsync<PluginHostModule>(options => options.Configuration.BasePath = AppContext.BaseDirectory);
await application.InitializeAsync();
// All services come from this one scope, so the scoped DbContext and its connection are shared by
// every call below.
using var scope = application.ServiceProvider.CreateScope();
var services = scope.ServiceProvider;

// Migration precedes seeding and queries, which need the Samples table.
await services.GetRequiredService<TALDARENPluginDbMigrationService>().MigrateAsync();
await services.GetRequiredService<IDataSeeder>().SeedAsync(new DataSeedContext().WithProperty("SeedTestData", "SeedTestData"));

var setting = services.GetRequiredService<ISettingDefinitionManager>().GetOrNull("SCMS.AppSettings.WareTaldarenUtilityApi.PluginState")!;
Console.WriteLine($"Setting {setting.Name}: default {setting.DefaultValue}, display name {setting.DisplayName!.ResourceType.Name}[{setting.DisplayName.Name}]");

var samples = services.GetRequiredService<ISampleRepository>();
Console.WriteLine($"Samples: {await samples.GetCountAsync()}, max sort {await samples.GetMaxSortAsync()}");
Console.WriteLine($"Page 1 by Sort desc: {string.Join(", ", (await samples.GetListAsync("Sort desc", 5)).Select(s => s.Code))}");
Console.WriteLine($"Filter 'Code7': {string.Join(", ", (await samples.GetListAsync(filter: "Code7")).Select(s => s.Code))}");
var found = await samples.FindByNameAsync("Sample_Name42");
// FindByNameAsync gives null for an absent name, so this relies on the seed having created
// Sample_Name42; NameExistAsync skips found itself, so false means no other Sample has that name.
Console.WriteLine($"Name lookup 'Sample_Name42': {found.Code} sort {found.Sort}, name used by another: {await samples.NameExistAsync(found.Name, found.Id)}");

var dapper = services.GetRequiredService<ICMSPluginDapperRepository>();
var connection = await dapper.GetDbConnectionAsync();
// Passing the EF transaction, if any, lets the count see EF's uncommitted writes.
var count = await connection.ExecuteScalarAsync<long>($"SELECT COUNT(*) FROM {TALDARENPluginDbProperties.DbTablePrefix}Samples", transaction: await dapper.GetDbTransactionAsync());
Console.WriteLine($"Dapper count: {count}");

await services.GetRequiredService<SampleEventHandler>().HandleEventAsync(new SampleEto());
Console.WriteLine("SampleEventHandler handled a SampleEto");
await application.ShutdownAsync();

[DependsOn(typeof(TALDARENPluginEntityFrameworkCoreModule))]
class PluginHostModule : AbpModule
{
    public override void ConfigureServices(ServiceConfigurationContext context)
    {
        var connectionString = context.Services.GetConfiguration().GetConnectionString(TALDARENPluginDbProperties.ConnectionStringName);
        context.Services.AddDbContext<TALDARENPluginDbContext>(options => options.UseSqlite(connectionString));
    }
}
