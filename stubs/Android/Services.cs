// Stand-in for the Android platform (Mono.Android bindings): Android.Util, Android.Net (connectivity
// and Wi-Fi), Android.Telephony and Android.Webkit. The system services answer from the device state.
using System;
using Android.Runtime;
using AndroidDevice;

namespace Android.Util
{
    /// <summary>
    /// Imitates Mono.Android services that answer from the AndroidDevice state; IAttributeSet here
    /// has no members, unlike Android's AttributeSet.
    /// </summary>
    public interface IAttributeSet : IJavaObject { }

    public sealed class Log
    {
        /// <summary>Logcat goes to standard error, one line per call.</summary>
        public static int Error(string tag, string msg)
        {
            Console.Error.WriteLine("E/" + tag + ": " + msg);
            return msg.Length;
        }
    }

    public class Size : Java.Lang.Object
    {
        public Size(int width, int height)
        {
            Width = width;
            Height = height;
        }

        public int Width { get; }
        public int Height { get; }
        public override string ToString() => Width + "x" + Height;
    }

    public class AndroidRuntimeException : Java.Lang.RuntimeException
    {
        public AndroidRuntimeException(string message) : base(message) { }
    }
}

namespace Android.Net
{
    public abstract class Uri : Java.Lang.Object
    {
        public static Uri Parse(string uriString) => new StringUri(uriString);

        sealed class StringUri : Uri
        {
            readonly string _value;
            public StringUri(string value) { _value = value; }
            public override string ToString() => _value;
        }
    }

    public enum ConnectivityType { Mobile = 0, Wifi = 1 }

    public class ConnectivityManager : Java.Lang.Object
    {
        internal ConnectivityManager() { }

        /// <summary>Null when the device is offline.</summary>
        public NetworkInfo ActiveNetworkInfo => Device.Current.Network switch
        {
            DeviceNetwork.Wifi => new NetworkInfo(ConnectivityType.Wifi),
            DeviceNetwork.Mobile => new NetworkInfo(ConnectivityType.Mobile),
            _ => null
        };
    }

    public class NetworkInfo : Java.Lang.Object
    {
        internal NetworkInfo(ConnectivityType type) { Type = type; }

        /// <summary>
        /// Always true here, whereas Android reports false while the network is still connecting.
        /// </summary>
        public bool IsConnected => true;
        public ConnectivityType Type { get; }
    }
}

namespace Android.Net.Wifi
{
    public class WifiManager : Java.Lang.Object
    {
        internal WifiManager() { }

        /// <summary>
        /// Always true, whereas Android follows the Wi-Fi radio's on or off state.
        /// </summary>
        public bool IsWifiEnabled => true;

        /// <summary>Joined to a network (10.0.2.15) only while the device is on Wi-Fi.</summary>
        public WifiInfo ConnectionInfo => Device.Current.Network == DeviceNetwork.Wifi ? new WifiInfo(1, 10 | 0 << 8 | 2 << 16 | 15 << 24) : new WifiInfo(-1, 0);
    }

    public class WifiInfo : Java.Lang.Object
    {
        internal WifiInfo(int networkId, int ipAddress)
        {
            NetworkId = networkId;
            IpAddress = ipAddress;
        }

        public int NetworkId { get; }
        public int IpAddress { get; }
    }
}

namespace Android.Telephony
{
    public enum CallState { Idle = 0, Ringing = 1 }

    [Flags]
    public enum PhoneStateListenerFlags { None = 0, CallState = 32 }

    public class PhoneStateListener : Java.Lang.Object
    {
        public virtual void OnCallStateChanged(CallState state, string incomingNumber) { }
    }

    public class TelephonyManager : Java.Lang.Object
    {
        internal TelephonyManager() { }

        /// <summary>A new listener hears the current state at once, as on Android.</summary>
        public void Listen(PhoneStateListener listener, PhoneStateListenerFlags events)
        {
            var device = Device.Current;
            lock (device.CallListeners)
            {
                device.CallListeners.Remove(listener);
                if ((events & PhoneStateListenerFlags.CallState) == 0) return;
                device.CallListeners.Add(listener);
            }
            // Always reports Idle with an empty number, whereas Android delivers the current call
            // state.
            device.Post(() => listener.OnCallStateChanged(CallState.Idle, ""));
        }
    }
}

namespace Android.Webkit
{
    /// <summary>Present because the app imports the namespace; nothing calls it.</summary>
    public class WebView : Android.Views.ViewGroup
    {
        public WebView(Android.Content.Context context) : base(context) { }
    }
}
