/*
 * Lists permission kinds with implicit values, running from 0 for Multi to 6 for Mic in declared
 * order.
 */
namespace ElraTia.Enums
{
    public enum EnumPermissions
    {
        Multi,
        Storage,
        Camera,
        PhoneState,
        BatteryState,
        WifiState,
        Mic
    }
}
