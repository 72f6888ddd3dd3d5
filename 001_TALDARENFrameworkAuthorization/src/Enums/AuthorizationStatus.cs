/*
 * Lifecycle states of a license, stored as int: inactive, active, terminal, ineffective, pending
 * update.
 */
namespace TALDAREN.Framework.Authorization.Enums;

public enum AuthorizationStatus : int
{
    Inactive = 0,

    Active = 1,

    Terminal = 2,

    Ineffective = 3,

    PendingUpdated = 4
}
