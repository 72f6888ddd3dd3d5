// Stand-in for Volo.Abp.Caching's module, which NuGet doesn't serve here; nothing in this solution caches.
using Volo.Abp.Modularity;

namespace Volo.Abp.Caching;

public class AbpCachingModule : AbpModule
{
}
