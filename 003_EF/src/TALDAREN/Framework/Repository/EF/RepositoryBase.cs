using TALDAREN.Framework.Repository.Entities;
using Microsoft.EntityFrameworkCore;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace TALDAREN.Framework.Repository.EF
{
	/// <summary>
	/// EF仓储基类
	/// </summary>
	public abstract class RepositoryBase<TEntity> : IRepository<TEntity> where TEntity : class
	{
		
		/// <summary>
		/// EF上下文
		/// </summary>
		protected DbContext DbContext { get; set; }
		/// <summary>
		/// Every operation saves immediately through this context, so callers share its change
		/// tracker and transaction scope.
		/// </summary>
		public RepositoryBase(DbContext dbContext)
		{
			DbContext = dbContext;
		}
		/// <summary>
		/// 设置数据命令的超时时间
		/// </summary>
		/// <param name="seconds"></param>
		public void SetCommandTimeout(int seconds) {
			DbContext.Database.SetCommandTimeout(seconds);
		}
		/// <summary>
		/// 增加实体
		/// </summary>
		/// <param name="entity">实体</param>
		/// <returns>实体</returns>
		public virtual TEntity Add(TEntity entity)
		{
			DbContext.Set<TEntity>().Add(entity);
			// Each write saves at once, so every call is its own round trip unless an outer
			// transaction groups them.
			DbContext.SaveChanges();
			return entity;
		}
		/// <summary>
		/// 增加实体
		/// </summary>
		/// <param name="entity">实体</param>
		/// <returns>实体</returns>
		public virtual async Task<TEntity> AddAsync(TEntity entity)
		{
			await DbContext.Set<TEntity>().AddAsync(entity);
			await DbContext.SaveChangesAsync();
			return entity;
		}
		/// <summary>
		/// 批量增加实体
		/// </summary>
		/// <param name="entities">实体IEnumerable</param>
		/// <returns>返回实体</returns>
		public virtual IEnumerable<TEntity> AddRange(IEnumerable<TEntity> entities)
		{
			DbContext.Set<TEntity>().AddRange(entities);
			DbContext.SaveChanges();
			// Returns the same sequence it was given; a lazily evaluated sequence would be
			// enumerated again by the caller.
			return entities;
		}
		/// <summary>
		/// 批量增加实体
		/// </summary>
		/// <param name="entities">实体IEnumerable</param>
		/// <returns>返回实体</returns>
		public virtual async Task<IEnumerable<TEntity>> AddRangeAsync(IEnumerable<TEntity> entities)
		{
			await DbContext.Set<TEntity>().AddRangeAsync(entities);
			await DbContext.SaveChangesAsync();
			return entities;
		}
		/// <summary>
		/// 更新实体
		/// </summary>
		/// <param name="entity">实体</param>
		/// <returns>返回实体</returns>
		public virtual TEntity Update(TEntity entity)
		{
			// Update marks every property modified, so the whole row is written, and an entity
			// without a key value is treated as new.
			var data = DbContext.Set<TEntity>().Update(entity).Entity;
			DbContext.SaveChanges();
			return data;
		}
		/// <summary>
		/// 更新实体
		/// </summary>
		/// <param name="entity">实体</param>
		/// <returns>实体</returns>
		public virtual async Task<TEntity> UpdateAsync(TEntity entity)
		{
			var data = DbContext.Set<TEntity>().Update(entity).Entity;
			await DbContext.SaveChangesAsync();
			return data;
		}
		/// <summary>
		/// 批量更新实体
		/// </summary>
		/// <param name="entities">实体IEnumerable</param>
		/// <returns>返回实体</returns>
		public virtual IEnumerable<TEntity> UpdateRange(IEnumerable<TEntity> entities)
		{
			DbContext.Set<TEntity>().UpdateRange(entities);
			DbContext.SaveChanges();
			return entities;
		}
		/// <summary>
		/// 批量更新实体
		/// </summary>
		/// <param name="entities">实体IEnumerable</param>
		/// <returns>返回实体</returns>
		public virtual async Task<IEnumerable<TEntity>> UpdateRangeAsync(IEnumerable<TEntity> entities)
		{
			DbContext.Set<TEntity>().UpdateRange(entities);
			await DbContext.SaveChangesAsync();
			return entities;
		}
		/// <summary>
		/// 删除实体
		/// </summary>
		/// <param name="entity">实体</param>
		public void Delete(TEntity entity)
		{
			// Remove needs an entity whose key is set; a detached instance from Find is attached
			// and then deleted.
			DbContext.Set<TEntity>().Remove(entity);
			DbContext.SaveChanges();
		}
		/// <summary>
		/// 删除实体
		/// </summary>
		/// <param name="entity">实体</param>
		public async Task DeleteAsync(TEntity entity)
		{
			DbContext.Set<TEntity>().Remove(entity);
			await DbContext.SaveChangesAsync();
		}
		/// <summary>
		/// 批量删除
		/// </summary>
		public void DeleteRange(IEnumerable<TEntity> entities)
		{
			DbContext.Set<TEntity>().RemoveRange(entities);
			DbContext.SaveChanges();
		}
		/// <summary>
		/// 批量删除
		/// </summary>
		public async Task DeleteRangeAsync(IEnumerable<TEntity> entities)
		{
			DbContext.Set<TEntity>().RemoveRange(entities);
			await DbContext.SaveChangesAsync();
		}
		/// <summary>
		/// 查找实体，并不跟踪实体变化
		/// </summary>
		/// <param name="primaryKey">实体主键</param>
		/// <returns>实体</returns>
		public virtual TEntity Find(object primaryKey)
		{
			// Find checks the change tracker first and queries the database only on a miss.
			var entity = DbContext.Set<TEntity>().Find(primaryKey);
			if (entity != null)
			{
				// Detaching returns an untracked copy, so a later Update of another instance with
				// the same key does not clash with a tracked one; this also detaches an entity the
				// caller was already tracking.
				DbContext.Entry(entity).State = EntityState.Detached;
			}
			return entity;
		}
		/// <summary>
		///  查找实体，并不跟踪实体变化
		/// </summary>
		/// <param name="primaryKey">实体主键</param>
		/// <returns>实体</returns>
		public virtual async Task<TEntity> FindAsync(object primaryKey)
		{
			var entity = await DbContext.Set<TEntity>().FindAsync(primaryKey);
			if (entity != null)
			{
				DbContext.Entry(entity).State = EntityState.Detached;
			}
			return entity;
		}

		/// <summary>
		/// 得到所有没有被跟踪的实体集合
		/// </summary>
		public virtual IEnumerable<TEntity> GetAll()
		{
			// ToArray loads the whole table into memory; use AsQueryable to filter in the
			// database.
			return DbContext.Set<TEntity>().AsNoTracking().ToArray();
		}
		/// <summary>
		/// 得到所有没有被跟踪的实体集合
		/// </summary>
		public virtual async Task<IEnumerable<TEntity>> GetAllAsync()
		{
			return await DbContext.Set<TEntity>().AsNoTracking().ToArrayAsync();
		}
		/// <summary>
		/// 获取当前对象的可查询层
		/// </summary>
		/// <returns>返回当前对象的可查询层</returns>
		public virtual IQueryable<TEntity> AsQueryable()
		{
			// Queries are untracked, so changes to results must be saved through Update.
			return DbContext.Set<TEntity>().AsNoTracking();
		}
		/// <summary>
		/// 获取当前对象的可查询层
		/// </summary>
		/// <returns>返回当前对象的可查询层</returns>
		public virtual IAsyncEnumerable<TEntity> AsAsyncEnumerable()
		{
			return AsQueryable().AsAsyncEnumerable();
		}
	}
}
