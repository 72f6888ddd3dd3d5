using TALDAREN.Framework.Repository.Entities;

namespace TALDAREN.Framework.Repository
{
	/// <summary>
	/// 带创建和更新时间的仓储接口
	/// </summary>
	public interface ITimeRepository<T> : IRepository<T> where T : TimeEntityBase
	{
	}
}
