/*
 * Subscribes to distributed SampleEto events but completes at once, so a received event has no
 * effect.
 */
using TALDAREN.Plugin.WareTaldarenUtilityApi.Domain.Shared.Samples;
using System.Threading.Tasks;
using Volo.Abp.DependencyInjection;
using Volo.Abp.EventBus.Distributed;

namespace TALDAREN.Plugin.WareTaldarenUtilityApi.Domain.EventHandlers
{
    public class SampleEventHandler :
        IDistributedEventHandler<SampleEto>,
        ITransientDependency
    {
        public Task HandleEventAsync(SampleEto eventData)
        {
            return Task.CompletedTask;
        }
    }
}
