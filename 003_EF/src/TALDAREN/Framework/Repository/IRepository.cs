/*
 * Each write and lookup comes as a synchronous and a Task-based pair; SetCommandTimeout takes
 * seconds, and AsQueryable and AsAsyncEnumerable hand out unexecuted sequences for composing or
 * streaming.
 */
namespace TALDAREN.Framework.Repository
{
	/// <summary>
	/// 仓储接口
	/// </summary>
	public interface IRepository<TEntity> where TEntity : class
	{
		void SetCommandTimeout(int seconds);
		TEntity Add(TEntity entity);
		Task<TEntity> AddAsync(TEntity entity);
		IEnumerable<TEntity> AddRange(IEnumerable<TEntity> entities);
		Task<IEnumerable<TEntity>> AddRangeAsync(IEnumerable<TEntity> entities);
		TEntity Update(TEntity entity);
		Task<TEntity> UpdateAsync(TEntity entity);
		IEnumerable<TEntity> UpdateRange(IEnumerable<TEntity> entities);
		Task<IEnumerable<TEntity>> UpdateRangeAsync(IEnumerable<TEntity> entities);
		void Delete(TEntity entity);
		Task DeleteAsync(TEntity entity);
		void DeleteRange(IEnumerable<TEntity> entities);
		Task DeleteRangeAsync(IEnumerable<TEntity> entities);
		TEntity Find(object primaryKey);
		Task<TEntity> FindAsync(object primaryKey);
		IEnumerable<TEntity> GetAll();
		Task<IEnumerable<TEntity>> GetAllAsync();
		/// <summary>
		/// The query runs only when enumerated, so callers can add filters, ordering and paging
		/// first.
		/// </summary>
		IQueryable<TEntity> AsQueryable();
		IAsyncEnumerable<TEntity> AsAsyncEnumerable();
	}
}
