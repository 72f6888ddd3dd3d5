/*
 * Read-only view of the current license state: how it was granted, its status and ineffective
 * reason, expiry, limits on OS, clients, tags and tunnels, licensed protocols, components and
 * services, and startup timing. Authorize takes an optional custom license (null by default) and a
 * force flag, and returns a success flag with an error message. Callers register services, report
 * visits and disconnects per IP and visit type, and ask whether an IP is accessible. Trial events
 * are pushed under a key with a period and removed by the same key.
 */
using System;
using System.Collections.Generic;
using TALDAREN.Framework.Authorization.Enums;
using SYC.Authorization.Models;
using System.Net;

namespace TALDAREN.Framework.Authorization;

public interface IAuthorizationInfoService
{
    AuthorizationType Type { get; }

    AuthorizationStatus Status { get; }

    IneffectiveType IneffectiveType { get; }

    string SecretKey { get; }

    string SerialNumber { get; }

    string Manufacturer { get; }

    bool IsPermanent { get; }

    DateTime ExpiredTime { get; }

    DateTime OriginalExpiredTime { get; }

    OSTypes SystemLimit { get; }

    ulong? ClientLimit { get; }

    ulong? TagLimit { get; }

    ulong? TunnelLimit { get; }

    string[] Protocols { get; }

    string[] Components { get; }

    string[] Services { get; }

    DateTime StartupTime { get; }

    TimeSpan StartupDuration { get; }

    IPAddress LocalIpAddress { get; }

    IReadOnlyCollection<IPAddress> AccessibleIps { get; }

    (bool success, string errorMsg) Authorize(Models.LocalLicense customLicense = null!, bool force = false);

    void AddService(string serviceKey, bool authRequired, bool allowBaseAuth);

    void Access(IPAddress ipAddress, VisitType visitType);

    void Offline(IPAddress ipAddress, VisitType visitType);

    bool IsAccessible(IPAddress ipAddress);

    void PushToTrialEvent(string trialKey, TimeSpan period);

    void RemoveTrialEvent(string trialKey);
}
