/*
 * Contract for a database connection plus a possibly null current transaction; ABP registers
 * implementations as transient services.
 */
using System.Data;
using System.Threading.Tasks;
using Volo.Abp.DependencyInjection;

namespace TALDAREN.Plugin.WareTaldarenUtilityApi.Domain.Data
{
    public interface ICMSPluginDapperRepository : ITransientDependency
    {
        Task<IDbConnection> GetDbConnectionAsync();

        Task<IDbTransaction?> GetDbTransactionAsync();
    }
}
