using System.Threading.Tasks;
using Volo.Abp.DependencyInjection;

namespace TALDAREN.Plugin.WareTaldarenUtilityApi.Domain.Data;

/* This is used if database provider does't define
 * ICMSPluginDbSchemaMigrator implementation.
 */
public class NullTALDARENPluginDbSchemaMigrator : ICMSPluginDbSchemaMigrator, ITransientDependency
{
    /// <summary>
    /// Lets the migration service run with no provider-specific migrator registered.
    /// </summary>
    public Task MigrateAsync()
    {
        return Task.CompletedTask;
    }
}
