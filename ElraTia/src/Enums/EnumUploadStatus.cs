/*
 * Lists upload states numbered implicitly from 0 for NotStarted to 16 for Complete. Adding a
 * member anywhere but the end shifts the numbers of those after it.
 */
namespace ElraTia.Enums
{
    public enum EnumUploadStatus
    {
        NotStarted,
        Queued,
        PictureStarted,
        PictureUploading,
        PictureFinished,
        VideoStarted,
        VideoUploading,
        VideoFinished,
        Paused,
        Error,
        Finished,
        Canceled,
        Created,
        Pending,
        UploadInProgress,
        Success,
        Complete
    }
}
