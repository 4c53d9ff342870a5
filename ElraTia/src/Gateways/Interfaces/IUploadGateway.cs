/*
 * Declares storage of Upload records in SQLite, where each call takes the SQLiteConnection to use
 * rather than holding one. Insert, Update and Delete return a Tuple of a bool and a string. Most
 * lookups come in username and userId overloads. Further queries select uploads by status or file
 * name, or as abandoned, month-old deleted or uploading sets. HasUserTypeColumn checks the table's
 * columns.
 */
using System;
using System.Collections.Generic;
using SQLite;
using ElraTia.Enums;
using ElraTia.Models;

namespace ElraTia.Gateways.Interfaces
{
    public interface IUploadGateway
    {
        void CreateDatabase(SQLiteConnection connection);
        bool HasUserTypeColumn(SQLiteConnection connection);
        Tuple<bool, string> Insert(Upload upload, SQLiteConnection connection);
        Tuple<bool, string> Update(Upload upload, SQLiteConnection connection);
        Tuple<bool, string> Delete(Upload upload, SQLiteConnection connection);
        int GetRecordCount(SQLiteConnection connection);
        IList<Upload> GetUploadsForUser(string username, SQLiteConnection connection);
        IList<Upload> GetUploadsForUser(long userId, SQLiteConnection connection);
        IList<Upload> GetIncompleteUploadsForUser(string username, SQLiteConnection connection);
        IList<Upload> GetIncompleteUploadsForUser(long userId, SQLiteConnection connection);
        IList<Upload> GetUploadsWithStatus(EnumUploadStatus status, SQLiteConnection connection);
        /// <summary>
        /// GetUploadWithStatus returns a list despite its singular name, narrowed to one user by
        /// username or userId.
        /// </summary>
        IList<Upload> GetUploadWithStatus(EnumUploadStatus status, string username, SQLiteConnection connection);
        IList<Upload> GetUploadWithStatus(EnumUploadStatus status, long userId, SQLiteConnection connection);
        Upload GetUpload(string fileName, SQLiteConnection connection);
        IList<Upload> GetAbandonedUploadsForUser(long userId, SQLiteConnection connection);
        IList<Upload> GetAbandonedUploads(SQLiteConnection connection);
        IList<Upload> GetMonthOldDeletedUploads(SQLiteConnection connection);
        IList<Upload> GetUploadingUploads(SQLiteConnection connection, string username);
    }
}
