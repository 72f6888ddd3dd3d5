/*
 * Outcomes of an authorization check: Success is 0, and Error, InvalidKey and SecretKeyOccupied
 * take the implicit values 1, 2 and 3.
 */
namespace TALDAREN.Framework.Authorization.Enums;

public enum AuthorizeResult : int
{
    Success = 0,
    Error,
    InvalidKey,
    SecretKeyOccupied
}
