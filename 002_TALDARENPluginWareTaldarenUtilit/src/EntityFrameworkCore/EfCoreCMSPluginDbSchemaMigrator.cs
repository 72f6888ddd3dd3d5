using System.Threading.Tasks;
using TALDAREN.Plugin.WareTaldarenUtilityApi.Domain.Data;
using Volo.Abp.DependencyInjection;

namespace TALDAREN.Plugin.WareTaldarenUtilityApi.EntityFrameworkCore;

/// <summary>
/// Creates the plug-in's schema in the database of its DbContext when it does not exist yet.
/// </summary>
public class EfCoreCMSPluginDbSchemaMigrator : ICMSPluginDbSchemaMigrator, ITransientDependency
{
    private readonly TALDARENPluginDbContext _dbContext;

    public EfCoreCMSPluginDbSchemaMigrator(TALDARENPluginDbContext dbContext)
    {
        _dbContext = dbContext;
    }

    public Task MigrateAsync()
    {
        return _dbContext.Database.EnsureCreatedAsync();
    }
}
