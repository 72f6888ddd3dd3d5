using TALDAREN.Framework.Repository.Entities;
using Microsoft.EntityFrameworkCore;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace TALDAREN.Framework.Repository.EF
{
	/// <summary>
	/// EF基础仓储类
	/// </summary>
	public abstract class TimeRepositoryBase<T> : RepositoryBase<T>, ITimeRepository<T> where T : TimeEntityBase
	{
		public TimeRepositoryBase(DbContext dbContext) : base(dbContext)
		{
			
		}
		/// <summary>
		/// 增加实体
		/// </summary>
		/// <param name="entity">实体</param>
		/// <returns>实体</returns>
		public override T Add(T entity)
		{
			// Local time is used, and the two calls to DateTime.Now may differ by a few ticks.
			entity.CreateTime =DateTime.Now;
			entity.UpdateTime = DateTime.Now;
			return base.Add(entity);
		}
		/// <summary>
		/// 增加实体
		/// </summary>
		/// <param name="entity">实体</param>
		/// <returns>实体</returns>
		public override Task<T> AddAsync(T entity)
		{
			entity.CreateTime = DateTime.Now;
			entity.UpdateTime = DateTime.Now;
			return base.AddAsync(entity);
		}
		/// <summary>
		/// 批量增加实体
		/// </summary>
		/// <param name="entities">实体IEnumerable</param>
		/// <returns>返回实体</returns>
		public override IEnumerable<T> AddRange(IEnumerable<T> entities)
		{
			// Stamps each entity before the base call; the sequence is enumerated here and again
			// inside AddRange, so it must yield the same objects each time.
			foreach (var item in entities)
			{
				item.CreateTime = DateTime.Now;
				item.UpdateTime = DateTime.Now;
			}
			return base.AddRange(entities);
		}
		/// <summary>
		/// 批量增加实体
		/// </summary>
		/// <param name="entities">实体IEnumerable</param>
		/// <returns>返回实体</returns>
		public override Task<IEnumerable<T>> AddRangeAsync(IEnumerable<T> entities)
		{
			foreach (var item in entities)
			{
				item.CreateTime = DateTime.Now;
				item.UpdateTime = DateTime.Now;
			}
			return base.AddRangeAsync(entities);
		}
		/// <summary>
		/// 更新实体
		/// </summary>
		/// <param name="entity">实体</param>
		/// <returns>返回实体</returns>
		public override T Update(T entity)
		{
			// Only UpdateTime is set, but Update writes every column, so CreateTime is overwritten
			// with whatever the passed entity holds.
			entity.UpdateTime= DateTime.Now;
			return base.Update(entity);
		}
		/// <summary>
		/// 更新实体
		/// </summary>
		/// <param name="entity">实体</param>
		/// <returns>实体</returns>
		public override Task<T> UpdateAsync(T entity)
		{
			entity.UpdateTime = DateTime.Now;
			return base.UpdateAsync(entity);
		}
		/// <summary>
		/// 批量更新实体
		/// </summary>
		/// <param name="entities">实体IEnumerable</param>
		/// <returns>返回实体</returns>
		public override IEnumerable<T> UpdateRange(IEnumerable<T> entities)
		{
			// Every item gets its own timestamp, so items in one batch can differ slightly.
			foreach (var item in entities)
			{
				item.UpdateTime = DateTime.Now;
			}
			return base.UpdateRange(entities);
		}
		/// <summary>
		/// 批量更新实体
		/// </summary>
		/// <param name="entities">实体IEnumerable</param>
		/// <returns>返回实体</returns>
		public override Task<IEnumerable<T>> UpdateRangeAsync(IEnumerable<T> entities)
		{
			foreach (var item in entities)
			{
				item.UpdateTime = DateTime.Now;
			}
			return base.UpdateRangeAsync(entities);
		}
	}
}
