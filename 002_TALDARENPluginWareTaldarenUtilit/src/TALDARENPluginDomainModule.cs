/*
 * Declares the plugin's ABP domain module, so ABP loads the shared domain, settings, DDD domain
 * and caching modules first; the module itself registers no extra services.
 */
using TALDAREN.Plugin.WareTaldarenUtilityApi.Domain.Shared;
using Volo.Abp.Caching;
using Volo.Abp.Domain;
using Volo.Abp.Modularity;
using Volo.Abp.Settings;

namespace TALDAREN.Plugin.WareTaldarenUtilityApi.Domain;

[DependsOn(typeof(TALDARENPluginDomainSharedModule),typeof(AbpSettingsModule))]
[DependsOn(typeof(AbpDddDomainModule))]
[DependsOn(typeof(AbpCachingModule))]
public class TALDARENPluginDomainModule : AbpModule
{
    public override void ConfigureServices(ServiceConfigurationContext context)
    {
    }
}
