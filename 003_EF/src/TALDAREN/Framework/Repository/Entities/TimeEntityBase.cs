/*
 * Gives derived entities two DateTime properties; nothing in this class sets them.
 */
namespace TALDAREN.Framework.Repository.Entities
{
	/// <summary>
	/// 带创建和更新时间的实体基类
	/// </summary>
	public abstract class TimeEntityBase
	{
		public DateTime CreateTime { get; set; }
		public DateTime UpdateTime { get; set; }
	}
}
