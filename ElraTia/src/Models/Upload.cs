/*
 * Maps one row of the SQLite table "Upload" through sqlite-net attributes. A row records who made
 * an upload, the picture and video sizes, their upload start and end times and identifiers, and
 * the overall status and progress.
 */
using System;
using SQLite;
using ElraTia.Enums;

namespace ElraTia.Models
{
   
    [Table("Upload")]
    public class Upload
    {
        /// <summary>
        /// SQLite assigns Id when the row is inserted.
        /// </summary>
        [PrimaryKey, AutoIncrement]
        public int Id { get; set; }

        [NotNull]
        public long UserId { get; set; }

        [NotNull]
        public string UserName { get; set; }

        public EnumUserTypeId UserType { get; set; }

        [NotNull]
        public string FirstName { get; set; }

        [NotNull]
        public string LastName { get; set; }

        /// <summary>
        /// The unique index makes inserting a second row with an existing FileName fail with a
        /// constraint error, though SQLite allows several rows whose FileName is null.
        /// </summary>
        [Unique]
        public string FileName { get; set; }

        public DateTime Created { get; set; }

        public long VideoSize { get; set; }

        public long PictureSize { get; set; }

        public string VideoLength { get; set; }

        /// <summary>
        /// These nullable dates map to nullable columns, so an unset time is stored as NULL rather
        /// than as a default DateTime.
        /// </summary>
        public DateTime? RallaTixCompletedDate { get; set; }

        public DateTime? PictureUploadStartDate { get; set; }

        public DateTime? VideoUploadStartDate { get; set; }

        public DateTime? PictureUploadEndDate { get; set; }

        public DateTime? VideoUploadEndDate { get; set; }

        public string PictureUploadGuid { get; set; }

        public string VideoUploadGuid { get; set; }

        public EnumUploadStatus Status { get; set; }

        public EnumProcessStatus ProcessStatus { get; set; }

        public int? VideoTypeId { get; set; }

        public bool IsDeleted { get; set; }

        public int? BranchId { get; set; }

        public float PercentageUploaded { get; set; }
    }
}
