/*
 * Maps a file name or extension to a MIME type by its ending.
 */
namespace ElraTia.Extensions
{
    public static class FileExtensions
    {
        /// <summary>
        /// EndsWith here is case-sensitive, so "a.MP4" falls through to the
        /// application/offset+octet-stream default. A null receiver throws NullReferenceException.
        /// </summary>
        public static string FileType(this string extension)
        {
            if (extension.EndsWith(".mp4"))
            {
                return "video/mp4";
            }
            else if (extension.EndsWith(".jpg") || extension.EndsWith(".jpeg"))
            {
                return "image/jpeg";
            }
            else if (extension.EndsWith(".mov"))
            {
                return "video/quicktime";
            }

            return "application/offset+octet-stream";
        }
    }
}
