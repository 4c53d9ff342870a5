/*
 * Stores and queries Upload rows in SQLite through sqlite-net. The class holds no state: each
 * method works on the connection the caller passes in. Writes go through Execute, which turns any
 * exception into a false flag and the exception's message. Reads build LINQ queries that
 * sqlite-net runs as SQL. Two private query builders define the incomplete and abandoned sets,
 * split on whether a video size was recorded, and the per-user lookups narrow them further.
 * CreateDatabase has to have run on a new database before any query, since a query on a missing
 * table throws.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SQLite;
using ElraTia.Enums;
using ElraTia.Gateways.Interfaces;
using ElraTia.Models;

namespace ElraTia.Gateways
{
    /// <summary>
    /// Upload record storage over sqlite-net; queries go through its LINQ, which binds every
    /// value as a parameter.
    /// </summary>
    public class UploadGateway : IUploadGateway
    {
        #region Public Methods

        /// <summary>
        /// Rebuilds the Upload table from the model; an old table and its rows are dropped.
        /// </summary>
        public void CreateDatabase(SQLiteConnection connection)
        {
            // Dropping before creating makes the table match the current Upload model exactly, at
            // the cost of the stored rows. sqlite-net's CreateTable on an existing table would
            // only add missing columns.
            connection.DropTable<Upload>();
            connection.CreateTable<Upload>();
        }

        public bool HasUserTypeColumn(SQLiteConnection connection)
        {
            return connection.GetTableInfo("Upload").Any(x => x.Name == nameof(Upload.UserType));
        }

        public Tuple<bool, string> Insert(Upload upload, SQLiteConnection connection)
        {
            // Execute drops the row count the action returns, so only an exception gives false. On
            // success the message is the empty string, and an update or delete that matches no row
            // still reports true.
            return Execute(() => connection.Insert(upload));
        }

        public Tuple<bool, string> Update(Upload upload, SQLiteConnection connection)
        {
            return Execute(() => connection.Update(upload));
        }

        public Tuple<bool, string> Delete(Upload upload, SQLiteConnection connection)
        {
            return Execute(() => connection.Delete(upload));
        }

        public int GetRecordCount(SQLiteConnection connection)
        {
            return connection.Table<Upload>().Count();
        }

        public IList<Upload> GetUploadsForUser(string username, SQLiteConnection connection)
        {
            return connection.Table<Upload>().Where(x => x.UserName == username).ToList();
        }

        /// <summary>
        /// Matches on the numeric id column alone. A row whose name matches but whose id differs is
        /// found only by the username overload.
        /// </summary>
        public IList<Upload> GetUploadsForUser(long userId, SQLiteConnection connection)
        {
            return connection.Table<Upload>().Where(x => x.UserId == userId).ToList();
        }

        /// <summary>
        /// The uploads the pending list shows and the queue resumes: not deleted, video recorded
        /// and not complete, oldest first.
        /// </summary>
        public IList<Upload> GetIncompleteUploadsForUser(string username, SQLiteConnection connection)
        {
            // Filtering and ordering both run in SQL. Incomplete supplies the unfinished rows,
            // this adds the user filter and sorts by Created ascending, so element 0 is the
            // oldest.
            return Incomplete(connection).Where(x => x.UserName == username).OrderBy(x => x.Created).ToList();
        }

        public IList<Upload> GetIncompleteUploadsForUser(long userId, SQLiteConnection connection)
        {
            return Incomplete(connection).Where(x => x.UserId == userId).OrderBy(x => x.Created).ToList();
        }

        public IList<Upload> GetUploadsWithStatus(EnumUploadStatus status, SQLiteConnection connection)
        {
            return connection.Table<Upload>().Where(x => x.Status == status).ToList();
        }

        public IList<Upload> GetUploadWithStatus(EnumUploadStatus status, string username, SQLiteConnection connection)
        {
            return connection.Table<Upload>().Where(x => x.Status == status && x.UserName == username).ToList();
        }

        public IList<Upload> GetUploadWithStatus(EnumUploadStatus status, long userId, SQLiteConnection connection)
        {
            return connection.Table<Upload>().Where(x => x.Status == status && x.UserId == userId).ToList();
        }

        public Upload GetUpload(string fileName, SQLiteConnection connection)
        {
            // FirstOrDefault gives null when no row has this file name. When several rows do, the
            // query sets no order, so which one returns is up to SQLite.
            return connection.Table<Upload>().Where(x => x.FileName == fileName).FirstOrDefault();
        }

        public IList<Upload> GetAbandonedUploadsForUser(long userId, SQLiteConnection connection)
        {
            return Abandoned(connection).Where(x => x.UserId == userId).ToList();
        }

        public IList<Upload> GetAbandonedUploads(SQLiteConnection connection)
        {
            return Abandoned(connection).ToList();
        }

        public IList<Upload> GetMonthOldDeletedUploads(SQLiteConnection connection)
        {
            // AddMonths clamps the day to the shorter month, so on the 31st of a month that
            // follows a 30-day month the cutoff is the 30th. Only deleted rows created strictly
            // before the cutoff are returned, whatever their status.
            var monthAgo = DateTime.UtcNow.AddMonths(-1);
            return connection.Table<Upload>().Where(x => x.IsDeleted && x.Created < monthAgo).ToList();
        }

        public IList<Upload> GetUploadingUploads(SQLiteConnection connection, string username)
        {
            // Takes the connection before the username, unlike the other lookups, and matches only
            // UploadInProgress.
            return connection.Table<Upload>().Where(x => x.Status == EnumUploadStatus.UploadInProgress && x.UserName == username).ToList();
        }

        #endregion

        #region Private Methods

        private static TableQuery<Upload> Incomplete(SQLiteConnection connection)
        {
            // A positive VideoSize marks a recording, and Complete rows drop out whatever else
            // they hold. The query is returned unexecuted, so filters the callers add still run in
            // SQL.
            return connection.Table<Upload>().Where(x => !x.IsDeleted && x.VideoSize > 0 && x.Status != EnumUploadStatus.Complete);
        }

        /// <summary>
        /// Not deleted, no video recorded and created over a day ago.
        /// </summary>
        private static TableQuery<Upload> Abandoned(SQLiteConnection connection)
        {
            // The cutoff is UTC now minus 24 hours, so the comparison cuts at a real day only if
            // Created is stored in UTC too. Together with Incomplete, a row with VideoSize 0 that
            // is under a day old falls into neither set.
            var dayAgo = DateTime.UtcNow.AddDays(-1);
            return connection.Table<Upload>().Where(x => !x.IsDeleted && x.VideoSize == 0 && x.Created < dayAgo);
        }

        private static Tuple<bool, string> Execute(Func<int> action)
        {
            try
            {
                // Every exception type is caught, SQLite or otherwise. Only its Message is kept,
                // and the exception type and stack trace are lost.
                action();
                return new Tuple<bool, string>(true, "");
            }
            catch (Exception ex)
            {
                return new Tuple<bool, string>(false, ex.Message);
            }
        }

        #endregion
    }
}
