/*
 * Builds the machine id once from machine name, OS version and non-wireless MAC addresses, then
 * reuses it.
 */
using DeviceId;

namespace TALDAREN.Framework.Authorization.Utils;

/// <summary>
/// 机器码
/// </summary>
public static class MachineId
{
    private static readonly Lazy<string> _value = new(() => new DeviceIdBuilder().AddMachineName().AddOsVersion().AddMacAddress(excludeWireless: true).ToString());

    public static string Value() => _value.Value;
}
