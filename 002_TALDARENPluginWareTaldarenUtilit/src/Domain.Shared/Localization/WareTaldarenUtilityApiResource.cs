namespace TALDAREN.Plugin.WareTaldarenUtilityApi.Domain.Shared.Localization;

/// <summary>
/// 插件的本地化资源
/// </summary>
public class WareTaldarenUtilityApiResource
{
}
