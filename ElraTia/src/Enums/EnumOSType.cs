/*
 * Lists the platforms. RestWebClient tests only for iOS and treats any other value as Android.
 */
namespace ElraTia.Enums
{
    public enum EnumOSType
    {
        Android,
        iOS
    }
}
