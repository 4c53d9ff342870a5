/*
 * Camera states held in IPictureService.State, from preview through to picture taken.
 */
namespace ElraTia.Droid.Enums
{
    public enum EnumCameraState
    {
        StatePreview,
        StateWaitingLock,
        StateWaitingPrecapture,
        StateWaitingNonPrecapture,
        StatePictureTaken
    }
}
