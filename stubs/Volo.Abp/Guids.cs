// Stand-in for Volo.Abp.Guids, which NuGet doesn't serve here.
using Volo.Abp.DependencyInjection;

namespace Volo.Abp.Guids;

public interface IGuidGenerator
{
    Guid Create();
}

public class SimpleGuidGenerator : IGuidGenerator, ITransientDependency
{
    public Guid Create() => Guid.NewGuid();
}
