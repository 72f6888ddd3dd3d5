/*
 * Wraps a transaction: commit, rollback, disposal, and the wrapped object itself.
 */
namespace TALDAREN.Framework.Repository
{
	/// <summary>
	/// 事务代理
	/// </summary>
	public interface ITransactionProxy : IDisposable
	{
		object Transcation { get; }
		Task CommitAsync();
		Task RollbackAsync();
	}
}
