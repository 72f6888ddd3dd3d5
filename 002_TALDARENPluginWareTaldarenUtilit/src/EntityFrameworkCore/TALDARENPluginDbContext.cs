/*
 * Maps only Sample: its table is DbTablePrefix followed by Samples in DbSchema, keyed by Id, with
 * Code and Name required and Code, Name and Remark capped at the SampleConsts lengths (64, 128,
 * 512).
 */
using Microsoft.EntityFrameworkCore;
using TALDAREN.Plugin.WareTaldarenUtilityApi.Domain;
using TALDAREN.Plugin.WareTaldarenUtilityApi.Domain.Samples;
using TALDAREN.Plugin.WareTaldarenUtilityApi.Domain.Shared.Samples;

namespace TALDAREN.Plugin.WareTaldarenUtilityApi.EntityFrameworkCore;

/// <summary>
/// The plug-in's DbContext; the host picks the provider and the connection string named TALDARENPluginDbProperties.ConnectionStringName.
/// </summary>
public class TALDARENPluginDbContext : DbContext
{
    public TALDARENPluginDbContext(DbContextOptions<TALDARENPluginDbContext> options) : base(options)
    {
    }

    /// <summary>
    /// The schema migrator queries this set to learn whether the plug-in's tables exist.
    /// </summary>
    public DbSet<Sample> Samples => Set<Sample>();

    protected override void OnModelCreating(ModelBuilder modelBuilder)
    {
        modelBuilder.Entity<Sample>(b =>
        {
            b.ToTable(TALDARENPluginDbProperties.DbTablePrefix + "Samples", TALDARENPluginDbProperties.DbSchema);
            b.HasKey(x => x.Id);
            b.Property(x => x.Code).IsRequired().HasMaxLength(SampleConsts.MaxCodeLength);
            b.Property(x => x.Name).IsRequired().HasMaxLength(SampleConsts.MaxNameLength);
            // Remark stays optional; only its length is capped.
            b.Property(x => x.Remark).HasMaxLength(SampleConsts.MaxRemarkLength);
        });
    }
}
