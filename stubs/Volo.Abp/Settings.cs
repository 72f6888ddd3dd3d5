// Stand-in for Volo.Abp.Settings (setting definitions, their manager and its module), which NuGet doesn't serve here.
using Volo.Abp.DependencyInjection;
using Volo.Abp.Localization;
using Volo.Abp.Modularity;

namespace Volo.Abp.Settings;

public class AbpSettingsModule : AbpModule
{
}

public class SettingDefinition
{
    public SettingDefinition(string name, string? defaultValue = null, LocalizableString? displayName = null)
    {
        Name = name;
        DefaultValue = defaultValue;
        DisplayName = displayName;
    }

    public string Name { get; }

    public string? DefaultValue { get; }

    public LocalizableString? DisplayName { get; }
}

public interface ISettingDefinitionContext
{
    void Add(params SettingDefinition[] definitions);
}

public interface ISettingDefinitionProvider
{
    void Define(ISettingDefinitionContext context);
}

public abstract class SettingDefinitionProvider : ISettingDefinitionProvider, ITransientDependency
{
    public abstract void Define(ISettingDefinitionContext context);
}

public interface ISettingDefinitionManager
{
    SettingDefinition? GetOrNull(string name);
}

/// <summary>
/// Gathers the definitions of every registered setting definition provider; a later definition of a name replaces an earlier one.
/// </summary>
public class SettingDefinitionManager : ISettingDefinitionManager, ISettingDefinitionContext, ISingletonDependency
{
    private readonly Dictionary<string, SettingDefinition> _definitions = new();

    public SettingDefinitionManager(IEnumerable<ISettingDefinitionProvider> providers)
    {
        foreach (var provider in providers)
            provider.Define(this);
    }

    void ISettingDefinitionContext.Add(params SettingDefinition[] definitions)
    {
        foreach (var definition in definitions)
            _definitions[definition.Name] = definition;
    }

    public SettingDefinition? GetOrNull(string name) => _definitions.GetValueOrDefault(name);
}
