/*
 * Runs one Upload record through two resumable uploads in the background: first the picture, then
 * the video. Each is created on the server with the user, branch and type metadata, and then sent
 * to the url built from the guid the server returns. The record is saved through the gateway
 * before and after each step, so its status, guids and dates in the local database show how far
 * the run got. Progress callbacks from the client write the video percentage. A normal return lets
 * OnPostExecute complete, announce and delete the record, while a TusException cancels the task
 * and skips that step.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Android.App;
using Android.Media;
using Android.OS;
using Android.Util;
using AndroidX.Core.App;
using Database = ElraTia.Droid.Database;
using TusClient = ElraTia.Droid.Clients.TusClient;
using Microsoft.AppCenter.Crashes;
using Microsoft.AppCenter.Analytics;
using ElraTia.Droid.Clients;
using ElraTia.Includes.Classes;
using ElraTia.Models;
using ElraTia.Enums;
using ElraTia.Gateways;

namespace ElraTia.Droid.Services
{
    /// <summary>
    /// Uploads the picture and then the video of one Upload record through the resumable client,
    /// recording each status in the local database.
    /// </summary>
    public class UploadVideoAsyncTask : AsyncTask<string, int, string>
    {
        /// <summary>
        /// Does the network work through Create and Upload, and raises the Uploading callbacks that
        /// this task subscribes to during each run.
        /// </summary>
        public TusClient _client;
        private DeviceService _deviceService;
        /// <summary>
        /// The record being uploaded. It is changed in place and written back through the gateway
        /// after each status change.
        /// </summary>
        public Upload _upload;
        private UploadGateway _uploadGateway;
        public string FileName;

        /// <summary>
        /// Fetched again from the system services in each NotifyUser call before it is used.
        /// </summary>
        private NotificationManager NotificationManager;

        public UploadVideoAsyncTask(TusClient client, DeviceService deviceService,
            Upload upload, UploadGateway uploadGateway)
        {
            _client = client;
            _deviceService = deviceService;
            _upload = upload;
            _uploadGateway = uploadGateway;
        }

        /// <summary>
        /// Runs off the UI thread. The params are never read, because every input comes from the
        /// constructor arguments and App settings. Both returns give an empty string, so the result
        /// carries no information.
        /// </summary>
        protected override string RunInBackground(params string[] @params)
        {
            try
            {
                // Fetched once and sent with both the picture and the video create requests.
                var ipAddress = _deviceService.GetIpAddress();
                // The picture is expected at App.PicturePath/<FileName>.jpg.
                var pictureFile = new FileInfo(App.PicturePath + "/" + _upload.FileName + ".jpg");
                // A new upload resource is created on every run, even when a stored guid exists,
                // so a stored guid the server no longer knows (404) can be replaced.
                var picUploadUrl = _client.Create(Config.RALLATIX_WS_RESUMABLE_UPLOAD_URL, pictureFile,
                    _upload.UserId.ToString(),
                    App.UserTypeId.ToString(),
                    _upload.FirstName,
                    _upload.LastName, ipAddress, _upload.VideoTypeId.ToString(),
                    _upload.BranchId.ToString(), "0:00", App.Token, ((int)EnumOSType.Android).ToString("d"));
                // The guid is the last path segment of the url the client returns, as GetGuid
                // shows.
                var pictureUploadGuid = GetGuid(picUploadUrl);

                // A stored guid marks a resumed upload. If the server answers 404 for it, the
                // record is rewritten with the new guid and the upload is sent again.
                if (_upload.PictureUploadGuid != null)
                {
                    try
                    {
                        // Resumes against the stored guid, not the one just created.
                        _client.Upload(Config.RALLATIX_WS_RESUMABLE_UPLOAD_URL + _upload.PictureUploadGuid, pictureFile);
                        _upload.Status = EnumUploadStatus.UploadInProgress;
                        _uploadGateway.Update(_upload, Database.Connection);
                    }
                    catch (TusException ex)
                    {
                        // Only a 404 is recovered here. Any other status is logged and rethrown,
                        // and the outer catch then cancels the task.
                        if (ex.StatusCode == 404)
                        {
                            _upload.Status = EnumUploadStatus.Pending;
                            _upload.PictureUploadStartDate = DateTime.UtcNow;
                            _upload.Status = EnumUploadStatus.UploadInProgress;
                            _upload.PictureUploadGuid = pictureUploadGuid;
                            _uploadGateway.Update(_upload, Database.Connection);
                            // A TusException from this retry is not caught by the sibling handler
                            // below, so it also reaches the outer catch and cancels the task.
                            _client.Upload(Config.RALLATIX_WS_RESUMABLE_UPLOAD_URL + pictureUploadGuid, pictureFile);
                        }
                        else
                        {
                            Log.Error("UploadPictureAsyncTask", "Tus Error: " + ex.Message);
                            Crashes.TrackError(ex, new Dictionary<string, string> { { "UploadPictureAsyncTask: Tus Error", ex.Message } });
                            throw;
                        }
                    }
                    catch (Exception ex)
                    {
                        // Logged and reported to crash tracking, and then the run continues.
                        Log.Error("UploadPictureAsyncTask", "Error: " + ex.Message);
                        Crashes.TrackError(ex, new Dictionary<string, string> { { "UploadPictureAsyncTask: Error", ex.Message } });
                    }
                }
                else
                {
                    // Update Database First
                    _upload.Status = EnumUploadStatus.Pending;
                    _upload.PictureUploadStartDate = DateTime.UtcNow;
                    _upload.Status = EnumUploadStatus.UploadInProgress;
                    _upload.PictureUploadGuid = pictureUploadGuid;
                    // The record is saved with the new guid before sending, so an interrupted
                    // upload can resume from that guid on the next run.
                    _uploadGateway.Update(_upload, Database.Connection);
                    _client.Upload(Config.RALLATIX_WS_RESUMABLE_UPLOAD_URL + pictureUploadGuid, pictureFile);
                }
                // Reached even when an error other than a TusException was only logged above, so the
                // picture is marked Success without confirming the upload.
                _upload.Status = EnumUploadStatus.Success;
                _upload.PictureUploadEndDate = DateTime.UtcNow;
                _uploadGateway.Update(_upload, Database.Connection);
                // With true, NotifyUser shows the picture message, using the record's
                // PictureUploadStartDate.
                NotifyUser(_upload, true);


                // The video is read from App.VideoPath/<FileName>.mp4, using the same record
                // FileName as the picture.
                var videoFile = new FileInfo(App.VideoPath + Java.IO.File.Separator + _upload.FileName + ".mp4");
                // The duration is formatted as mm:ss for the server, for example 95000 ms gives
                // "01:35". A picture upload sends "0:00" instead.
                var player = MediaPlayer.Create(Database.Context, Android.Net.Uri.Parse(App.VideoPath + Java.IO.File.Separator + _upload.FileName + ".mp4"));
                var videoLength = TimeSpan.FromMilliseconds(player.Duration).ToString(@"mm\:ss");
                // The player is released right after its duration is read and is used for nothing
                // else.
                player.Release();
                var vidUploadUrl = _client.Create(Config.RALLATIX_WS_RESUMABLE_UPLOAD_URL, videoFile,
                    _upload.UserId.ToString(),
                    App.UserTypeId.ToString(),
                    _upload.FirstName,
                    _upload.LastName, ipAddress, _upload.VideoTypeId.ToString(),
                    _upload.BranchId.ToString(), videoLength, App.Token, ((int)EnumOSType.Android).ToString("d"));
                var videoGuid = GetGuid(vidUploadUrl);



                // Handler for upload progress. The percentage is floored, so 499 of 1000 gives 49.
                // It is added after the picture upload, so only video progress writes the
                // percentage, and each callback writes to the database.
                _client.Uploading += ((int transferred, int total) =>
                {
                    // Each callback also sets the status back to UploadInProgress before saving
                    // the record.
                    float percent = (float)Math.Floor(transferred * 100.0 / total);
                    _upload.PercentageUploaded = percent;
                    _upload.Status = EnumUploadStatus.UploadInProgress;
                    _uploadGateway.Update(_upload, Database.Connection);
                });

                // Uses the same resume-or-replace pattern as the picture, applied to the video
                // guid.
                if (_upload.VideoUploadGuid != null)
                {
                    try
                    {
                        _client.Upload(Config.RALLATIX_WS_RESUMABLE_UPLOAD_URL + _upload.VideoUploadGuid, videoFile);
                        _upload.Status = EnumUploadStatus.UploadInProgress;
                        _uploadGateway.Update(_upload, Database.Connection);
                    }
                    catch (TusException ex)
                    {
                        if (ex.StatusCode == 404)
                        {
                            // Logs the retry with the fresh url and guid before the record is
                            // rewritten.
                            Analytics.TrackEvent("Uploading Video Second Try", new Dictionary<string, string>{
                            { "uploadUrl", vidUploadUrl },
                            { "videoGuid", videoGuid },
                            { "HttpStatusCode", System.Net.HttpStatusCode.NotFound.ToString()}});
                            _upload.Status = EnumUploadStatus.Paused;
                            _upload.VideoUploadStartDate = DateTime.UtcNow;
                            _upload.Status = EnumUploadStatus.UploadInProgress;
                            _upload.VideoUploadGuid = videoGuid;
                            _uploadGateway.Update(_upload, Database.Connection);
                            _client.Upload(Config.RALLATIX_WS_RESUMABLE_UPLOAD_URL + videoGuid, videoFile);
                        }
                        else
                        {
                            Log.Error("UploadVideoAsyncTask", "Error: " + ex.Message);
                            Crashes.TrackError(ex, new Dictionary<string, string> { { "UploadVideoAsyncTask: Tus Error", ex.Message } });
                            throw;
                        }
                    }
                    catch (Exception ex)
                    {
                        Log.Error("UploadVideoAsyncTask", "Error: " + ex.Message);
                        Crashes.TrackError(ex, new Dictionary<string, string> { { "UploadVideoAsyncTask: Error", ex.Message } });
                    }
                }
                else
                {
                    // Update Database First
                    _upload.Status = EnumUploadStatus.Paused;
                    _upload.VideoUploadStartDate = DateTime.UtcNow;
                    _upload.Status = EnumUploadStatus.UploadInProgress;
                    _upload.VideoUploadGuid = videoGuid;
                    _uploadGateway.Update(_upload, Database.Connection);
                    // This upload raises the Uploading callbacks that write the percentage.
                    _client.Upload(Config.RALLATIX_WS_RESUMABLE_UPLOAD_URL + videoGuid, videoFile);
                }
                return "";
            }
            catch (TusException)
            {
                // Cancelling makes AsyncTask call OnCancelled instead of OnPostExecute. The record
                // is therefore neither completed nor deleted, and it keeps its last saved status
                // and guids. Only TusException is caught here, so any other exception leaves the
                // method.
                Cancel(true);
            }
            return "";
        }

        /// <summary>
        /// Marks the record Complete, notifies the user, and then deletes it. Any later retry
        /// therefore depends on the record still existing.
        /// </summary>
        protected override void OnPostExecute(string o)
        {
            base.OnPostExecute(o);
            // Success is overwritten by Complete before the single Update, so Complete is the
            // status that gets stored.
            _upload.Status = EnumUploadStatus.Success;
            _upload.VideoUploadEndDate = DateTime.UtcNow;
            _upload.Status = EnumUploadStatus.Complete;
            _uploadGateway.Update(_upload, Database.Connection);
            // With false, NotifyUser shows the video message, which needs VideoUploadStartDate,
            // and that date was set when a video guid was stored.
            NotifyUser(_upload, false);
            _uploadGateway.Delete(_upload, Database.Connection);
            GlobalUploadAsyncTask.ClearCurrentUpload(_upload);
        }

        /// <summary>
        /// Left empty, so a cancelled run does no cleanup and sends no notification.
        /// </summary>
        protected override void OnCancelled()
        {

        }

        protected override void OnProgressUpdate(params int[] values)
        {
        }

        private string GetGuid(string url)
        {
            int lastIndex = url.LastIndexOf('/') + 1;
            if (url.Contains("file:///uploads/"))
                return url.Substring("file:///uploads/".Length);
            return url.Substring(lastIndex);
        }

        /// <summary>
        /// isPhoto selects the picture or the video message. If the matching start date is null,
        /// the notification has no text. The id is always 0, so each notification replaces the
        /// previous one.
        /// </summary>
        private void NotifyUser(Upload upload, bool isPhoto)
        {
            NotificationCompat.Builder builder = new NotificationCompat.Builder(Application.Context, "notify_001");
            builder.SetSmallIcon(Resource.Drawable.ic_cloud_upload_black_24dp);
            builder.SetContentTitle("Good News!!");
            if (upload.VideoUploadStartDate != null && !isPhoto)
            {
                Analytics.TrackEvent("Uploading Video Finished", new Dictionary<string, string>{
                        { "VideoUploadStartDate", upload.VideoUploadStartDate.Value.ToShortDateString() } });
                builder.SetContentText(upload.FirstName + " " + upload.LastName + ", your video from " +
                    upload.VideoUploadStartDate.Value.ToShortDateString() + " has finished uploading!");
            }
            else if (upload.PictureUploadStartDate != null && isPhoto)
            {
                Analytics.TrackEvent("Uploading Picture Finished", new Dictionary<string, string>{
                        { "PictureUploadStartDate", upload.PictureUploadStartDate.Value.ToShortDateString() } });
                builder.SetContentText(upload.FirstName + " " + upload.LastName + ", your picture from " + 
                    upload.PictureUploadStartDate.Value.ToShortDateString() + " has finished uploading!");

            }
            // This priority affects only devices below API 26. From API 26 the channel's
            // importance, Default here, governs how the notification is shown.
            builder.SetPriority((int)NotificationPriority.High);
            builder.SetAutoCancel(true);

            NotificationManager = (NotificationManager)Application.Context.GetSystemService(Android.Content.Context.NotificationService);
            // Notification channels exist from API 26, and Android requires a channel there before
            // it will show a notification.
            if (Build.VERSION.SdkInt >= BuildVersionCodes.O)
            {
                // The channel id set here replaces the notify_001 id given to the builder, so on
                // API 26 and later notify_001 is not used.
                string CHANNEL_ID = "YOUR_CHANNEL_ID";
                NotificationChannel channel = new NotificationChannel(CHANNEL_ID,
                                                                    "Channel human readable title",
                                                                    NotificationImportance.Default);
                // Called on every notification. Creating a channel whose id already exists does
                // not add a second channel.
                NotificationManager.CreateNotificationChannel(channel);
                builder.SetChannelId(CHANNEL_ID);
            }
            NotificationManager.Notify(0, builder.Build());
        }
    }
}
