using System;
using System.IO;
using Android.App;
using Android.Content;
using Android.Net;
using Android.Net.Wifi;
using Android.OS;
using ElraTia.Includes.Classes;
using ElraTia.Services.Interfaces;

namespace ElraTia.Droid.Services
{
    /// <summary>
    /// Storage, network, battery and file checks of the device, read through the application
    /// context so Unity can build it with no arguments.
    /// </summary>
    public class DeviceService : IDeviceService
    {
        #region Storage

        /// <summary>
        /// Room for a new recording: Config.MinimumVideoSize megabytes free.
        /// </summary>
        public bool HasSpace()
        {
            return HasSpace(Config.MinimumVideoSize);
        }

        /// <summary>
        /// True when the external storage has at least this many megabytes free.
        /// </summary>
        public bool HasSpace(float space)
        {
            var stat = new StatFs(Android.OS.Environment.ExternalStorageDirectory.AbsolutePath);
            return stat.AvailableBytes / (1024f * 1024f) >= space;
        }

        /// <summary>
        /// The file's path in the app's data folder, the folder Database keeps Upload.db in.
        /// </summary>
        public string CreateDatabasePath(string filename)
        {
            return CreateFolderPath(Android.OS.Environment.DataDirectory.AbsolutePath) + "/" + filename;
        }

        public bool PathExists(string path)
        {
            return File.Exists(path) || Directory.Exists(path);
        }

        /// <summary>
        /// The app's external files folder of that name, created when missing.
        /// </summary>
        public string CreateFolderPath(string folderName)
        {
            var folder = Application.Context.GetExternalFilesDir(folderName).AbsolutePath;
            Directory.CreateDirectory(folder);
            return folder;
        }

        /// <summary>
        /// A name no other upload has; the picture and video files and the upload row share it.
        /// </summary>
        public string CreateFileName()
        {
            return Guid.NewGuid().ToString("N");
        }

        #endregion

        #region Network

        public bool IsConnectToWifi()
        {
            var network = GetActiveNetwork();
            return network != null && network.IsConnected && network.Type == ConnectivityType.Wifi;
        }

        /// <summary>
        /// Asks the Wi-Fi radio instead of the connectivity service: enabled and joined to a
        /// network.
        /// </summary>
        public bool IsConnectToWifi2()
        {
            var wifiManager = GetWifiManager();
            return wifiManager.IsWifiEnabled && wifiManager.ConnectionInfo != null && wifiManager.ConnectionInfo.NetworkId != -1;
        }

        /// <summary>
        /// checkData true accepts any network, mobile data included; false accepts only Wi-Fi.
        /// </summary>
        public bool HasConnection(bool checkData)
        {
            var network = GetActiveNetwork();
            if (network == null || !network.IsConnected)
            {
                return false;
            }
            return checkData || network.Type == ConnectivityType.Wifi;
        }

        /// <summary>
        /// The Wi-Fi address as a dotted quad; Android keeps it as an int, lowest byte first.
        /// </summary>
        public string GetIpAddress()
        {
            var ip = GetWifiManager().ConnectionInfo.IpAddress;
            return string.Format("{0}.{1}.{2}.{3}", ip & 0xff, (ip >> 8) & 0xff, (ip >> 16) & 0xff, (ip >> 24) & 0xff);
        }

        /// <summary>
        /// Uploads go over Wi-Fi only.
        /// </summary>
        public bool CanUpload()
        {
            return IsConnectToWifi();
        }

        #endregion

        #region Battery and device

        /// <summary>
        /// Enough charge for an upload: charging, or at 25 % and over.
        /// </summary>
        public bool HasDecentCharge()
        {
            return IsCharging() || GetBatteryManager().GetIntProperty((int)BatteryProperty.Capacity) >= 25;
        }

        public bool IsCharging()
        {
            return GetBatteryManager().IsCharging;
        }

        public string GetDeviceModel()
        {
            return Build.Model;
        }

        #endregion

        #region Private Methods

        private static NetworkInfo GetActiveNetwork()
        {
            var connectivityManager = (ConnectivityManager)Application.Context.GetSystemService(Context.ConnectivityService);
            return connectivityManager.ActiveNetworkInfo;
        }

        private static WifiManager GetWifiManager()
        {
            return (WifiManager)Application.Context.GetSystemService(Context.WifiService);
        }

        private static BatteryManager GetBatteryManager()
        {
            return (BatteryManager)Application.Context.GetSystemService(Context.BatteryService);
        }

        #endregion
    }
}
