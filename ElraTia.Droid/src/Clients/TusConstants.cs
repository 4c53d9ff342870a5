/*
 * Key names the tus upload client uses: metadata entry names and HTTP header names. Upload-Length,
 * Upload-Offset, Tus-Resumable, Tus-Version, Tus-Extension and Tus-Max-Size are header names
 * defined by the tus resumable upload protocol. Changing any value changes the exact key sent in
 * requests.
 */
using System;

namespace ElraTia.Droid.Clients
{
    public static class TusConstants
    {
        // Metadata
        public const string FileName = "filename";
        public const string FirstName = "FirstName";
        public const string LastName = "LastName";
        public const string ContentType = "Content-Type";
        public const string ContentLength = "Content-Length";
        public const string IpAddress = "IpAddress";
        public const string UserId = "UserId";
        public const string VideoTypeId = "VideoTypeId";
        public const string UserTypeId = "UserTypeId";
        public const string BranchId = "BranchId";
        public const string VideoLength = "VideoLength";

        // Headers
        public const string UploadLength = "Upload-Length";
        public const string TusResumable = "Tus-Resumable";
        public const string Location = "Location";
        public const string UploadOffset = "Upload-Offset";
        public const string TusMaxSize = "Tus-Max-Size";
        public const string TusExtension = "Tus-Extension";
        public const string TusVersion = "Tus-Version";
        /// <summary>
        /// Token and OperatingSystem sit with the headers but are not part of the tus protocol.
        /// </summary>
        public const string Token = "Token";
        public const string OperatingSystem = "OperatingSystem";
    }
}
