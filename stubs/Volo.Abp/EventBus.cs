// Stand-in for Volo.Abp.EventBus's distributed event handler interface, which NuGet doesn't serve here.
namespace Volo.Abp.EventBus.Distributed;

public interface IDistributedEventHandler<in TEvent>
{
    Task HandleEventAsync(TEvent eventData);
}
