/*
 * Contract for checking an object against a checklist type, returning an authorization result with
 * a message.
 */
using TALDAREN.Framework.Authorization.Enums;

namespace TALDAREN.Framework.Authorization.Models.DTOs;

public interface ICheckable<T>
{
    (AuthorizeResult Result, string Msg) Check(T checklist);
}
