/*
 * Wraps an EF Core database transaction behind ITransactionProxy, passing commit, rollback and
 * dispose straight to it, while the interface sees the transaction only as an object.
 */
using TALDAREN.Framework.Repository;
using Microsoft.EntityFrameworkCore.Storage;
using System;
using System.Threading.Tasks;

namespace TALDAREN.Framework.Repository.EF
{
    public readonly struct TransactionProxy : ITransactionProxy
    {
        public TransactionProxy(IDbContextTransaction transcation)
        {
            Transcation = transcation ?? throw new ArgumentNullException(nameof(transcation));
        }
        public IDbContextTransaction Transcation { get; }
        object ITransactionProxy.Transcation => Transcation;
        public Task CommitAsync() => Transcation.CommitAsync();

        /// <summary>
        /// A default struct holds a null transaction, so Dispose skips it; CommitAsync and
        /// RollbackAsync would throw instead.
        /// </summary>
        public void Dispose() => Transcation?.Dispose();
        

        public Task RollbackAsync() => Transcation.RollbackAsync();
    }
}
