namespace TALDAREN.Plugin.WareTaldarenUtilityApi.Domain.Shared.Samples;

/// <summary>
/// Sample的分布式事件传输对象
/// </summary>
public class SampleEto
{
}
