/*
 * Works out once where the upload database file lives and keeps one shared SQLite connection to
 * that file. Path prefers a folder on storage whose path does not contain "emulated", falls back
 * to an emulated one, and builds its own folder under the external storage root when storage is
 * not mounted. Context must be set before Path or Connection is first read, because both folder
 * lookups use it. Connection reads Path only when it first opens the database.
 */
using System;
using Android.OS;
using ElraTia.Includes.Classes;

namespace ElraTia.Droid
{

    public static class Database
    {
        /// <summary>
        /// Cached file path, or null until a folder has been found.
        /// </summary>
        static string _path;
        static SQLite.SQLiteConnection _connection;
        static readonly object _connectionLock = new object();

        public static Android.Content.Context Context { get; set; }

        public static string Path
        {
            get
            {
                if (_path == null)
                {
                    Java.IO.File externalPath = null;
                    Java.IO.File secondaryPath = null;
                    
                    string childFolder = global::Android.OS.Environment.DataDirectory.AbsolutePath;

                    if (Android.OS.Environment.ExternalStorageState == global::Android.OS.Environment.MediaMounted)
                    {
                        var primaryPath = global::Android.OS.Environment.ExternalStorageDirectory;

                        // The data directory's path is passed as the type argument, so each
                        // returned folder ends in that subfolder.
                        foreach (var storageDirectory in Context.GetExternalFilesDirs(childFolder))
                        {
                            // Emulated folders are only remembered as a fallback. The first
                            // non-emulated folder wins and ends the loop, while secondaryPath
                            // keeps the last emulated one seen before that.
                            if (storageDirectory.Path.Contains("emulated"))
                            {
                                secondaryPath = new Java.IO.File(storageDirectory.AbsolutePath);
                                continue;
                            }
                            else
                            {
                                externalPath = new Java.IO.File(storageDirectory.AbsolutePath);
                                break;
                            }
                        }
                        // Mkdir creates only the last folder, so the folders above it must already
                        // exist.
                        if (externalPath != null && !externalPath.Exists())
                        {
                            externalPath.Mkdir();
                        }
                        else if (externalPath == null && secondaryPath != null)
                        {
                            externalPath = secondaryPath;
                            
                            if (!externalPath.Exists())
                            {
                                externalPath.Mkdir();
                            }

                        }
                    }
                    else
                    {
                        // Builds root + "/" + package name + "/" + data directory path.
                        string fallbackFolder = Android.OS.Environment.ExternalStorageDirectory.AbsolutePath;
                        fallbackFolder = fallbackFolder + "/" + Context.PackageName + "/" + childFolder;
                        externalPath = new Java.IO.File(fallbackFolder);
                       
                        // Mkdirs also creates the package folder above it.
                        if (!externalPath.Exists())
                        {
                            externalPath.Mkdirs();
                        }

                    }

                    // If no folder was found, _path stays null and is null when returned, so the
                    // next read tries the lookup again.
                    if (externalPath != null)
                    {
                        _path = externalPath.AbsolutePath + "/" + Config.UploadDatabase;
                    }

                    return _path;
                }
                return _path;
            }
        }

        /// <summary>
        /// The third argument is sqlite-net's storeDateTimeAsTicks flag, so DateTime columns are
        /// stored as ticks.
        /// </summary>
        public static SQLite.SQLiteConnection Connection
        {
            // Opened once, under a lock so the upload thread and the UI never open two, and
            // reused. FullMutex serializes calls from the upload thread and the UI.
            get { lock (_connectionLock) return _connection ?? (_connection = new SQLite.SQLiteConnection(Path,
                SQLite.SQLiteOpenFlags.ReadWrite | SQLite.SQLiteOpenFlags.Create | SQLite.SQLiteOpenFlags.FullMutex, true)); }
        }
    }

}
