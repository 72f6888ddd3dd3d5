/*
 * Registers one plugin setting, SCMS.AppSettings.WareTaldarenUtilityApi.PluginState, with the
 * default string "1" when ABP collects setting definitions.
 */
using Volo.Abp.Localization;
using Volo.Abp.Settings;
using TALDAREN.Plugin.WareTaldarenUtilityApi.Domain.Shared.Localization;

namespace TALDAREN.Plugin.WareTaldarenUtilityApi.Domain.Settings;

public class TALDARENPluginSettingDefinitionProvider : SettingDefinitionProvider
{
    public override void Define(ISettingDefinitionContext context)
    {
        context.Add(
            new SettingDefinition(
                "SCMS.AppSettings.WareTaldarenUtilityApi.PluginState",
                "1",
                L("DisplayName:" + "SCMS.AppSettings.WareTaldarenUtilityApi.PluginState")
            )
        );
    }
    private static LocalizableString L(string name)
    {
        return LocalizableString.Create<WareTaldarenUtilityApiResource>(name);
    }
}
