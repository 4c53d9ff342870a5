namespace ElraTia.Droid.Enums
{
    /// <summary>
    /// Auto-exposure states a capture result reports (Android's CONTROL_AE_STATE values).
    /// </summary>
    public enum EnumCameraAeState
    {
        Inactive = 0,
        Searching = 1,
        Converged = 2,
        Locked = 3,
        FlashRequired = 4,
        Precapture = 5
    }
}
