/*
 * Each test builds its own temp folder and SQLite database file in the constructor, and Dispose
 * closes the connection and deletes the folder. The tests check UserService.ValidateLogin, the
 * FileType and ToDisplayString extensions, and UploadGateway's schema, insert, update, delete and
 * incomplete-upload queries on that file. The gateway keeps no connection of its own: each call
 * takes the test's connection.
 */
using System;
using System.IO;
using System.Linq;
using ElraTia.Enums;
using ElraTia.Extensions;
using ElraTia.Gateways;
using ElraTia.Models;
using ElraTia.Services;
using SQLite;
using Xunit;

namespace ElraTia.Tests
{
    public class CoreTests : IDisposable
    {
        /// <summary>
        /// A fresh Guid per instance gives each test its own folder, because xUnit builds a new
        /// instance of the class for each test.
        /// </summary>
        readonly string _folder = Path.Combine(Path.GetTempPath(), "elratia-core-" + Guid.NewGuid().ToString("N"));
        readonly SQLiteConnection _connection;
        readonly UploadGateway _gateway = new UploadGateway();

        public CoreTests()
        {
            Directory.CreateDirectory(_folder);
            // In sqlite-net, FullMutex serializes use of the connection, and the last argument
            // stores DateTime values as ticks.
            _connection = new SQLiteConnection(Path.Combine(_folder, "Upload.db"), SQLiteOpenFlags.ReadWrite | SQLiteOpenFlags.Create | SQLiteOpenFlags.FullMutex, true);
        }

        public void Dispose()
        {
            _connection.Dispose();
            // The connection is disposed first so the database file is no longer held open when
            // the folder is deleted.
            Directory.Delete(_folder, true);
        }

        [Theory]
        [InlineData("", "", false, "Please enter a username and password.")]
        [InlineData("  ", "pw", false, "Please enter a username.")]
        [InlineData("amy", " \t", false, "Please enter a password.")]
        [InlineData(" amy ", "pw", true, "")]
        public void ValidateLogin_NamesTheMissingFields(string username, string password, bool valid, string message)
        {
            // Whitespace-only input counts as missing, while " amy " passes with its surrounding
            // spaces. When both fields are missing, one combined message is returned instead of
            // two.
            var result = new UserService().ValidateLogin(username, password);

            Assert.Equal(valid, result.Item1);
            Assert.Equal(message, result.Item2);
        }

        [Theory]
        [InlineData("a.mp4", "video/mp4")]
        [InlineData("a.jpg", "image/jpeg")]
        [InlineData("a.jpeg", "image/jpeg")]
        [InlineData("a.mov", "video/quicktime")]
        [InlineData("a.txt", "application/offset+octet-stream")]
        [InlineData("A.MP4", "application/offset+octet-stream")]
        public void FileType_MapsExtensionsCaseSensitively(string name, string type)
        {
            // The match is case-sensitive: "A.MP4" gets the same fallback type as ".txt".
            Assert.Equal(type, name.FileType());
        }

        [Theory]
        [InlineData(EnumProcessStatus.UploadSetUp, "Processing")]
        [InlineData(EnumProcessStatus.UploadStarted, "Uploading")]
        [InlineData(EnumProcessStatus.UploadCancelled, "Canceled")]
        [InlineData(EnumProcessStatus.UploadPaused, "Paused")]
        [InlineData(EnumProcessStatus.UploadError, "Error")]
        [InlineData(EnumProcessStatus.RecordingVideo, "")]
        public void ToDisplayString_LabelsOnlyTheUploadStates(EnumProcessStatus status, string label)
        {
            // Only the five upload states have labels; RecordingVideo maps to an empty string.
            Assert.Equal(label, status.ToDisplayString());
        }

        [Fact]
        public void CreateDatabase_RebuildsATableWithoutTheUserTypeColumn()
        {
            // This hand-made table has only Id and FileName, as in a schema from before the user
            // type column existed. CreateDatabase must detect the missing column and rebuild the
            // table.
            _connection.Execute("CREATE TABLE Upload (Id integer primary key autoincrement, FileName varchar)");
            Assert.False(_gateway.HasUserTypeColumn(_connection));

            _gateway.CreateDatabase(_connection);

            Assert.True(_gateway.HasUserTypeColumn(_connection));
        }

        [Fact]
        public void InsertUpdateDelete_KeepOneRowPerFileName()
        {
            _gateway.CreateDatabase(_connection);
            var upload = NewUpload("f1", "amy", 7);

            Assert.Equal(Tuple.Create(true, ""), _gateway.Insert(upload, _connection));
            // A second row with the same FileName fails with a message that mentions UNIQUE, so
            // the created schema keeps FileName unique.
            var duplicate = _gateway.Insert(NewUpload("f1", "amy", 7), _connection);
            Assert.False(duplicate.Item1);
            Assert.Contains("UNIQUE", duplicate.Item2, StringComparison.OrdinalIgnoreCase);

            upload.Status = EnumUploadStatus.Pending;
            Assert.True(_gateway.Update(upload, _connection).Item1);
            Assert.Equal(EnumUploadStatus.Pending, _gateway.GetUpload("f1", _connection).Status);

            Assert.True(_gateway.Delete(upload, _connection).Item1);
            Assert.Null(_gateway.GetUpload("f1", _connection));
            Assert.Equal(0, _gateway.GetRecordCount(_connection));
        }

        [Fact]
        public void IncompleteUploads_AreTheUsersRecordedUnfinishedRowsOldestFirst()
        {
            _gateway.CreateDatabase(_connection);
            var newer = NewUpload("newer", "amy", 7);
            var older = NewUpload("older", "amy", 7);
            // Setting older one hour before newer fixes the expected order by Created.
            older.Created = newer.Created.AddHours(-1);
            var deleted = NewUpload("deleted", "amy", 7);
            deleted.IsDeleted = true;
            var unrecorded = NewUpload("unrecorded", "amy", 7);
            unrecorded.VideoSize = 0;
            var complete = NewUpload("complete", "amy", 7);
            complete.Status = EnumUploadStatus.Complete;
            foreach (var upload in new[] { newer, older, deleted, unrecorded, complete, NewUpload("other", "carl", 8) })
            {
                _gateway.Insert(upload, _connection);
            }

            // Of the six rows, only older and newer qualify. deleted is excluded by IsDeleted,
            // unrecorded by VideoSize 0, complete by its status, and carl's row by its user. The
            // lookups by name and by id must agree.
            Assert.Equal(new[] { "older", "newer" }, _gateway.GetIncompleteUploadsForUser("amy", _connection).Select(x => x.FileName));
            Assert.Equal(new[] { "older", "newer" }, _gateway.GetIncompleteUploadsForUser(7L, _connection).Select(x => x.FileName));
        }

        /// <summary>
        /// VideoSize 10 and Status Created make a new row count as recorded and unfinished unless a
        /// test changes it.
        /// </summary>
        static Upload NewUpload(string fileName, string userName, long userId)
        {
            return new Upload
            {
                FileName = fileName, UserName = userName, UserId = userId, FirstName = "F", LastName = "L",
                Created = DateTime.UtcNow, VideoSize = 10, Status = EnumUploadStatus.Created
            };
        }
    }
}
