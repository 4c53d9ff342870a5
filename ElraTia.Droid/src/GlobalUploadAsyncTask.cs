/*
 * Subclasses the Android application to build the app's service container at startup and to keep a
 * static queue of video upload tasks, with at most one marked as running. CurrentUploads holds the
 * queued tasks and _currentlyRunningTask marks the active one. Uploads are matched to their task
 * by file name. AddUpload and ResumeUpload start tasks. ClearCurrentUpload removes a finished task
 * and starts the next one from the queue, or else the user's first incomplete upload from the
 * database. PauseUpload and RemoveUpload cancel the task's client and take it out of the queue,
 * and RemoveUpload also marks the record Canceled and deletes it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.OS;
using Android.Runtime;
using Android.Widget;
using Unity;
using ElraTia.Droid.Clients;
using ElraTia.Droid.Services;
using ElraTia.Enums;
using ElraTia.Gateways;
using ElraTia.Models;
using Application=Android.App.Application;

namespace ElraTia.Droid
{
    [Application]
    public class GlobalUploadAsyncTask : Application
    {
        /// <summary>
        /// Set in OnCreate, so GetInstance returns null before the application has been created.
        /// </summary>
        static GlobalUploadAsyncTask _globalTask;
        /// <summary>
        /// Each file name may appear only once. GetTaskWithUpload uses SingleOrDefault, so a
        /// duplicate would make it throw.
        /// </summary>
        public static IList<UploadVideoAsyncTask> CurrentUploads = new List<UploadVideoAsyncTask>();
        /// <summary>
        /// Null means no upload is marked as running.
        /// </summary>
        static UploadVideoAsyncTask _currentlyRunningTask;
        // Resolved on first use: App.Container exists only once OnCreate has run App.Initialize.
        static readonly Lazy<UploadGateway> _uploadGateway = new Lazy<UploadGateway>(() => App.Container.Resolve<UploadGateway>());
        static readonly Lazy<DeviceService> _deviceService = new Lazy<DeviceService>(() => App.Container.Resolve<DeviceService>());
        static UploadGateway UploadGateway => _uploadGateway.Value;
        static DeviceService DeviceService => _deviceService.Value;

        // Android creates the application through this constructor.
        public GlobalUploadAsyncTask(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }

        public static GlobalUploadAsyncTask GetInstance()
        {
            return _globalTask;
        }

        public override void OnCreate()
        {
            // The container must exist before any screen or upload resolves a service.
            App.Initialize(EnumOSType.Android, PackageManager.GetPackageInfo(PackageName, 0).VersionName);
            // _globalTask is assigned only after initialization, so GetInstance never returns a
            // half-set-up application.
            base.OnCreate();
            _globalTask = this;
        }

        public static void RemoveUpload(Upload upload)
        {
            var task = GetTaskWithUpload(upload);

            // The client is cancelled only when this task is the running one, and then the running
            // slot is freed.
            if (task != null && _currentlyRunningTask == task)
            {
                _currentlyRunningTask = null;
                task._client.Cancel();
            }

            CurrentUploads.Remove(task);
            upload.VideoUploadEndDate = System.DateTime.UtcNow;
            upload.Status = EnumUploadStatus.Canceled;
            // The record is updated to Canceled with an end time before it is deleted.
            UploadGateway.Update(upload, Database.Connection);
            UploadGateway.Delete(upload, Database.Connection);
        }

        public static void ClearCurrentUpload(Upload upload)
        {
            _currentlyRunningTask = null;
            var task = GetTaskWithUpload(upload);

            if (task != null)
            {
                CurrentUploads.Remove(task);
            }

            // For example, with queue [A, B], when A ends A is removed and B is resumed. With an
            // empty queue, the first incomplete upload stored for App.UserId is resumed instead.
            if (CurrentUploads.Count > 0)
            {
                ResumeUpload(CurrentUploads[0]._upload);
            }
            else
            {
                var uploads  = UploadGateway.GetIncompleteUploadsForUser(App.UserId, Database.Connection);

                if (uploads.Count > 0)
                {
                    ResumeUpload(uploads[0]);
                }
            }

        }

        public static void AddUpload(UploadVideoAsyncTask task)
        {
            // An upload already queued (resumed from the database before its Save) is not queued twice.
            if (GetTaskWithUpload(task._upload) != null)
            {
                return;
            }
            CurrentUploads.Add(task);
            if (_currentlyRunningTask == null)
            {
                // The task starts at once only when nothing is marked running. Otherwise it waits
                // in the queue until ClearCurrentUpload reaches it.
                task.Execute("");
                _currentlyRunningTask = task;
            }
        }

        public static void ResumeUpload(Upload upload)
        {
            // If the charge check fails, the charge message is shown even when Wi-Fi is also off.
            // The Wi-Fi message appears only when the charge is fine.
            if (DeviceService.IsConnectToWifi() && DeviceService.HasDecentCharge())
            {

                var task = GetTaskWithUpload(upload);
                
                // The three branches cover these cases: nothing running and not queued, so a fresh
                // task is built with a newly resolved TusClient; another upload running, so the
                // user is told to wait; or queued but not running, so the task is executed.
                // Resuming the task that is already running matches no branch and does nothing.
                if (task == null && _currentlyRunningTask == null)
                {
                    var newTask = new UploadVideoAsyncTask(App.Container.Resolve<TusClient>(), 
                        DeviceService, upload, UploadGateway);
                    CurrentUploads.Add(newTask);
                    _currentlyRunningTask = newTask;
                    newTask.Execute();
                }
                else if (_currentlyRunningTask != null && task != _currentlyRunningTask)
                {
                    Toast.MakeText(Application.Context, "Please pause or finish the current upload before beginning another upload", ToastLength.Short).Show();
                }
                else if(task != null && task.GetStatus() != AsyncTask.Status.Running)
                {
                    task?.Execute();
                    _currentlyRunningTask = task;
                }
            }
            else if(!DeviceService.HasDecentCharge())
            {
                Toast.MakeText(Application.Context, "Please make sure your device is either charging or above 25% before resuming upload", ToastLength.Short).Show();
            }
            else
            {
                Toast.MakeText(Application.Context, "Please connect to Wifi before resuming upload", ToastLength.Short).Show();

            }

        }
        public static void PauseUpload (Upload upload)
        {
            var task = GetTaskWithUpload(upload);

            // Only the task is cancelled and dropped. The upload record is left unchanged, so a
            // later ResumeUpload builds a new task for it.
            if (task != null)
            {
                CurrentUploads.Remove(task);
                _currentlyRunningTask = null;
                task._client.Cancel();
            }
        }


        /// <summary>
        /// Matches on FileName only, not on object identity.
        /// </summary>
        static UploadVideoAsyncTask GetTaskWithUpload(Upload upload)
        {
            return CurrentUploads.SingleOrDefault(x => x._upload.FileName == upload.FileName);
        }

        public static bool IsCurrentlyUploading(Upload upload)
        {
            var task = GetTaskWithUpload(upload);
            // True only for the task in the running slot, not for tasks that are merely queued.
            if (task != null && task == _currentlyRunningTask)
            {
                return true;
            }

            return false;
        }
    }

}
