// Stand-in for Volo.Abp.Data (data seeding), which NuGet doesn't serve here.
using Volo.Abp.DependencyInjection;

namespace Volo.Abp.Data;

public class DataSeedContext
{
    public Dictionary<string, object?> Properties { get; } = new();

    public DataSeedContext WithProperty(string key, object? value)
    {
        Properties[key] = value;
        return this;
    }
}

public interface IDataSeedContributor
{
    Task SeedAsync(DataSeedContext context);
}

public interface IDataSeeder
{
    Task SeedAsync(DataSeedContext context);
}

/// <summary>
/// Runs every registered IDataSeedContributor in turn.
/// </summary>
public class DataSeeder : IDataSeeder, ITransientDependency
{
    private readonly IEnumerable<IDataSeedContributor> _contributors;

    public DataSeeder(IEnumerable<IDataSeedContributor> contributors)
    {
        _contributors = contributors;
    }

    public async Task SeedAsync(DataSeedContext context)
    {
        // Contributors run in the caller's scope, unlike ABP's seeder, which resolves them in a
        // new scope.
        foreach (var contributor in _contributors)
            await contributor.SeedAsync(context);
    }
}
