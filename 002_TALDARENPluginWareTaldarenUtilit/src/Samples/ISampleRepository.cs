/*
 * Declares the Sample repository contract on top of ABP's basic repository: lookup by name, a
 * name-existence check with an optional id, the highest sort value, and filtered,
 * specification-based listing and counting.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Volo.Abp.Domain.Repositories;
using Volo.Abp.Specifications;

namespace TALDAREN.Plugin.WareTaldarenUtilityApi.Domain.Samples
{
    /// <summary>
    /// 仓储接口
    /// </summary>
    public interface ISampleRepository : IBasicRepository<Sample, Guid>
    {
        Task<Sample> FindByNameAsync(
            string name,
            CancellationToken cancellationToken = default);

        Task<bool> NameExistAsync(
            string name,
            Guid? id = null
            );

        Task<int> GetMaxSortAsync();

        /// <summary>
        /// The defaults return every row: no sorting, skip 0, take int.MaxValue, no filter or
        /// specification, and no details.
        /// </summary>
        Task<List<Sample>> GetListAsync(
            string sorting = null,
            int maxResultCount = int.MaxValue,
            int skipCount = 0,
            string filter = null,
            Specification<Sample> specification = null,
            bool includeDetails = false,
            CancellationToken cancellationToken = default
        );

        Task<long> GetCountAsync(
            string filter = null,
            Specification<Sample> specification = null,
            CancellationToken cancellationToken = default
        );
    }
}
