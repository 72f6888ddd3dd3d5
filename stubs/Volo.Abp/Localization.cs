// Stand-in for Volo.Abp.Localization's LocalizableString, which NuGet doesn't serve here.
namespace Volo.Abp.Localization;

public class LocalizableString
{
    public LocalizableString(Type resourceType, string name)
    {
        ResourceType = resourceType;
        Name = name;
    }

    public Type ResourceType { get; }

    public string Name { get; }

    public static LocalizableString Create<TResource>(string name) => new(typeof(TResource), name);
}
