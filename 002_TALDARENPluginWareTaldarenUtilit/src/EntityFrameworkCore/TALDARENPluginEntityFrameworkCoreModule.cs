using TALDAREN.Plugin.WareTaldarenUtilityApi.Domain;
using Volo.Abp.Modularity;

namespace TALDAREN.Plugin.WareTaldarenUtilityApi.EntityFrameworkCore;

/// <summary>
/// The plug-in's EF Core layer; the host registers TALDARENPluginDbContext with its provider.
/// </summary>
[DependsOn(typeof(TALDARENPluginDomainModule))]
public class TALDARENPluginEntityFrameworkCoreModule : AbpModule
{
}
