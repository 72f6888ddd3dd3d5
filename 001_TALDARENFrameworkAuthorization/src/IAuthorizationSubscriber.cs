/*
 * Named callback contract that receives the authorization info service when authorization succeeds
 * or fails, or when named trials expire.
 */
using System.Collections.Generic;

namespace TALDAREN.Framework.Authorization;

public interface IAuthorizationSubscriber
{
    string SubscriberName { get; }

    void AuthorizeSucceed(IAuthorizationInfoService info);

    void AuthorizeFailed(IAuthorizationInfoService info);

    void TrialExpired(IEnumerable<string> trialNames, IAuthorizationInfoService info);
}
