/*
 * Holds the plugin's database naming values: connection string name, table prefix, optional schema
 * and migrations history table.
 */
using Volo.Abp.Data;

namespace TALDAREN.Plugin.WareTaldarenUtilityApi.Domain;

public static class TALDARENPluginDbProperties
{
    public static string? DbSchema { get; set; }

    public const string ConnectionStringName = "WareTaldarenUtilityApi";

    public static string DbTablePrefix { get; set; } = "SCMS";
    public const string MigrationsHistoryTable = "__EFMigrationsHistoryForWareTaldarenUtilityApi";
}
