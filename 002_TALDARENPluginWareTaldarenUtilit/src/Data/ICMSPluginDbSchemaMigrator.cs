using System.Threading.Tasks;

namespace TALDAREN.Plugin.WareTaldarenUtilityApi.Domain.Data;

/// <summary>
/// Every registered implementation is run in turn by TALDARENPluginDbMigrationService.
/// </summary>
public interface ICMSPluginDbSchemaMigrator
{
    Task MigrateAsync();
}
