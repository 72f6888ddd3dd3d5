/*
 * An ABP module with no configuration of its own.
 */
using Volo.Abp.Modularity;

namespace TALDAREN.Plugin.WareTaldarenUtilityApi.Domain.Shared;

public class TALDARENPluginDomainSharedModule : AbpModule
{
}
