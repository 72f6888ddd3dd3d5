using System.Data.Common;
using System.Threading.Tasks;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Storage;
using TALDAREN.Plugin.WareTaldarenUtilityApi.Domain.Data;
using Volo.Abp.DependencyInjection;

namespace TALDAREN.Plugin.WareTaldarenUtilityApi.EntityFrameworkCore;

/// <summary>
/// Creates the plug-in's database when it does not exist, and the plug-in's tables when the database lacks them,
/// also beside the host's own tables; tables that exist are left as they are.
/// </summary>
public class EfCoreCMSPluginDbSchemaMigrator : ICMSPluginDbSchemaMigrator, ITransientDependency
{
    private readonly TALDARENPluginDbContext _dbContext;

    public EfCoreCMSPluginDbSchemaMigrator(TALDARENPluginDbContext dbContext)
    {
        _dbContext = dbContext;
    }

    public async Task MigrateAsync()
    {
        var creator = _dbContext.GetService<IRelationalDatabaseCreator>();
        if (!await creator.ExistsAsync())
            await creator.CreateAsync();

        try
        {
            await _dbContext.Samples.AnyAsync();
        }
        catch (DbException)
        {
            await creator.CreateTablesAsync();
        }
    }
}
