/*
 * Both getters finish synchronously and read the DbContext's Database facade at call time, so
 * fetch the transaction after EF begins one.
 */
using System.Data;
using System.Threading.Tasks;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Storage;
using TALDAREN.Plugin.WareTaldarenUtilityApi.Domain.Data;

namespace TALDAREN.Plugin.WareTaldarenUtilityApi.EntityFrameworkCore;

/// <summary>
/// Hands Dapper the plug-in DbContext's connection and its current transaction, if any.
/// </summary>
public class EfCoreCMSPluginDapperRepository : ICMSPluginDapperRepository
{
    private readonly TALDARENPluginDbContext _dbContext;

    public EfCoreCMSPluginDapperRepository(TALDARENPluginDbContext dbContext)
    {
        _dbContext = dbContext;
    }

    public Task<IDbConnection> GetDbConnectionAsync()
    {
        // The connection is owned by the DbContext and may be closed; Dapper opens a closed
        // connection itself.
        return Task.FromResult<IDbConnection>(_dbContext.Database.GetDbConnection());
    }

    public Task<IDbTransaction?> GetDbTransactionAsync()
    {
        // Null when no EF transaction is active.
        return Task.FromResult((IDbTransaction?)_dbContext.Database.CurrentTransaction?.GetDbTransaction());
    }
}
