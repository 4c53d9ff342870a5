/*
 * Lists process steps and upload states, and turns five of the upload states into display labels
 * through an extension method. The values are implicit, from 0 for LikenessReleaseAccepted to 20
 * for UploadDeleted, so inserting a member mid-list renumbers every later one.
 */
namespace ElraTia.Enums
{
    public enum EnumProcessStatus
    {
        LikenessReleaseAccepted,
        TakingPicture,
        ReviewingPicture,
        PictureAccepted,
        ReviewingQuestions,
        RecordingVideo,
        ReviewingVideo,
        VideoAccepted,
        UploadStarted,
        UploadFinished,
        Finished,
        LikenessReleaseDeclined,
        UploadCancelled,
        UploadPaused,
        UploadError,
        UploadSetUp,
        UploadDoesNotExistInRallaTix,
        Confirmed,
        Started,
        Unknown,
        UploadDeleted
    }

    public static class EnumProcessStatusExtensions
    {
        /// <summary>
        /// Only UploadSetUp, UploadStarted, UploadCancelled, UploadPaused and UploadError have
        /// labels. Every other status, UploadFinished and Finished included, returns string.Empty.
        /// </summary>
        public static string ToDisplayString(this EnumProcessStatus status)
        {
            switch (status)
            {
                case EnumProcessStatus.UploadSetUp:
                return "Processing";
                case EnumProcessStatus.UploadStarted:
                return "Uploading";
                case EnumProcessStatus.UploadCancelled:
                return "Canceled";
                case EnumProcessStatus.UploadPaused:
                return "Paused";
                case EnumProcessStatus.UploadError:
                return "Error";
            }
            return string.Empty;
        }
    }
}
