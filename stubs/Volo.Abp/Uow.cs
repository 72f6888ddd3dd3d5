// Stand-in for Volo.Abp.Uow, which NuGet doesn't serve here. The repositories of this solution (003's RepositoryBase)
// save each call at once, so a unit of work here only marks a scope and has nothing left to save.
using Volo.Abp.DependencyInjection;

namespace Volo.Abp.Uow;

public interface IUnitOfWork : IDisposable
{
    Task SaveChangesAsync(CancellationToken cancellationToken = default);
}

public interface IUnitOfWorkManager
{
    IUnitOfWork Begin();
}

public class UnitOfWorkManager : IUnitOfWorkManager, ISingletonDependency
{
    public IUnitOfWork Begin() => new UnitOfWork();

    private sealed class UnitOfWork : IUnitOfWork
    {
        public Task SaveChangesAsync(CancellationToken cancellationToken = default) => Task.CompletedTask;

        public void Dispose() { }
    }
}
