/*
 * Column length limits for Sample, applied by the plug-in DbContext's model.
 */
namespace TALDAREN.Plugin.WareTaldarenUtilityApi.Domain.Shared.Samples;

public static class SampleConsts
{
    public const int MaxCodeLength = 64;

    public const int MaxNameLength = 128;

    public const int MaxRemarkLength = 512;
}
