using TALDAREN.Framework.Authorization.Enums;

namespace TALDAREN.Framework.Authorization.Models;

/// <summary>
/// 访问信息。Equality is on VisitType alone, so a visitor is removed whatever its visit time.
/// </summary>
public readonly record struct VisitInfo(VisitType VisitType, long VisitTime)
{
    public bool Equals(VisitInfo other) => VisitType == other.VisitType;

    public override int GetHashCode() => VisitType.GetHashCode();
}
