/*
 * Queries Samples through the base class's AsQueryable: name lookups, the highest Sort, and paged
 * lists and counts that share the private Filter, which adds a Code-or-Name substring match and an
 * optional specification.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Dynamic.Core;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.EntityFrameworkCore;
using TALDAREN.Framework.Repository.EF;
using TALDAREN.Plugin.WareTaldarenUtilityApi.Domain.Samples;
using Volo.Abp.DependencyInjection;
using Volo.Abp.Specifications;

namespace TALDAREN.Plugin.WareTaldarenUtilityApi.EntityFrameworkCore;

/// <summary>
/// Sample仓储，on 003's RepositoryBase: every write is saved at once.
/// </summary>
public class SampleRepository : RepositoryBase<Sample>, ISampleRepository, ITransientDependency
{
    public SampleRepository(TALDARENPluginDbContext dbContext) : base(dbContext)
    {
    }

    public async Task<Sample> FindByNameAsync(string name, CancellationToken cancellationToken = default)
    {
        // Gives null when no Sample has the name, despite the non-null return type.
        return (await AsQueryable().FirstOrDefaultAsync(x => x.Name == name, cancellationToken))!;
    }

    public Task<bool> NameExistAsync(string name, Guid? id = null)
    {
        // With id null every Sample of that name counts; with an id that entity is skipped, so an
        // edit may keep its own name.
        return AsQueryable().AnyAsync(x => x.Name == name && x.Id != id);
    }

    public async Task<int> GetMaxSortAsync()
    {
        // The int? cast makes an empty table yield null, hence 0, where a non-nullable MaxAsync
        // would throw.
        return await AsQueryable().MaxAsync(x => (int?)x.Sort) ?? 0;
    }

    public Task<List<Sample>> GetListAsync(string sorting = null!, int maxResultCount = int.MaxValue, int skipCount = 0, string filter = null!,
        Specification<Sample> specification = null!, bool includeDetails = false, CancellationToken cancellationToken = default)
    {
        // Sorting is a Dynamic LINQ string such as "Sort desc", blank meaning Sort ascending; Skip
        // and Take run after ordering, so pages follow that order.
        return Filter(filter, specification)
            .OrderBy(string.IsNullOrWhiteSpace(sorting) ? nameof(Sample.Sort) : sorting)
            .Skip(skipCount)
            .Take(maxResultCount)
            .ToListAsync(cancellationToken);
    }

    public Task<long> GetCountAsync(string filter = null!, Specification<Sample> specification = null!, CancellationToken cancellationToken = default)
    {
        return Filter(filter, specification).LongCountAsync(cancellationToken);
    }

    public Task InsertManyAsync(IEnumerable<Sample> entities, bool autoSave = false, CancellationToken cancellationToken = default)
    {
        return AddRangeAsync(entities);
    }

    private IQueryable<Sample> Filter(string? filter, Specification<Sample>? specification)
    {
        var query = AsQueryable();
        if (!string.IsNullOrWhiteSpace(filter))
            query = query.Where(x => x.Code.Contains(filter) || x.Name.Contains(filter));
        if (specification != null)
            query = query.Where(specification.ToExpression());
        return query;
    }
}
