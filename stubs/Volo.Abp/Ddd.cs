// Stand-in for Volo.Abp.Ddd.Domain (entities, repositories and its module), which NuGet doesn't serve here.
using Volo.Abp.Modularity;

namespace Volo.Abp.Domain
{
    public class AbpDddDomainModule : AbpModule
    {
    }
}

namespace Volo.Abp.Domain.Entities
{
    public abstract class Entity<TKey>
    {
        protected Entity() { }

        protected Entity(TKey id)
        {
            Id = id;
        }

        public virtual TKey Id { get; protected set; } = default!;
    }
}

namespace Volo.Abp.Domain.Entities.Auditing
{
    /// <summary>
    /// The body is empty: unlike ABP's class, which adds them, this stub has no creation,
    /// modification or deletion audit properties.
    /// </summary>
    public abstract class FullAuditedAggregateRoot<TKey> : Entity<TKey>
    {
        protected FullAuditedAggregateRoot() { }

        protected FullAuditedAggregateRoot(TKey id) : base(id) { }
    }
}

namespace Volo.Abp.Domain.Repositories
{
    public interface IBasicRepository<TEntity, TKey> where TEntity : Volo.Abp.Domain.Entities.Entity<TKey>
    {
        Task InsertManyAsync(IEnumerable<TEntity> entities, bool autoSave = false, CancellationToken cancellationToken = default);
    }
}
