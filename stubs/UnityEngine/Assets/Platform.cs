// Stand-ins for the device and service parts of UnityEngine that have nothing behind them here:
// - AndroidJavaClass/AndroidJavaObject: there is no Android (nor Java) here. A call answers its type's default
//   value, or a plain object for a Java object; of android.os.Build the stand-in knows only what SystemInfo
//   tells of this machine (MODEL, VERSION.RELEASE).
// - Network.player: the device's IPv4 address on its network: the setting HSD_DEVICE_IP when set (e.g. 192.168.0.10,
//   a device on a local network), else this machine's own address.
// - Analytics: records nothing. GUI: draws nothing (a slider keeps the value it is given, a button is never pressed).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.NetworkInformation;
using System.Net.Sockets;

namespace UnityEngine
{
    public class AndroidJavaObject : IDisposable
    {
        internal readonly string className;

        public AndroidJavaObject(string className, params object[] args) { this.className = className; }

        public T Call<T>(string methodName, params object[] args) { return Answer<T>(); }
        public void Call(string methodName, params object[] args) { }
        public T GetStatic<T>(string fieldName)
        {
            if (typeof(T) == typeof(string))
            {
                if (className == "android.os.Build" && fieldName == "MODEL") return (T)(object)SystemInfo.deviceModel;
                if (className == "android.os.Build$VERSION" && fieldName == "RELEASE") return (T)(object)Environment.OSVersion.Version.ToString();
            }
            return Answer<T>();
        }
        public T CallStatic<T>(string methodName, params object[] args) { return Answer<T>(); }
        public void CallStatic(string methodName, params object[] args) { }
        public void Dispose() { }

        static T Answer<T>()
        {
            if (typeof(T) == typeof(AndroidJavaObject)) return (T)(object)new AndroidJavaObject("java.lang.Object");
            return default(T);
        }
    }

    public class AndroidJavaClass : AndroidJavaObject
    {
        public AndroidJavaClass(string className) : base(className) { }
    }

    public struct NetworkPlayer
    {
        public string ipAddress { get; internal set; }
    }

    public static class Network
    {
        public static NetworkPlayer player { get { return new NetworkPlayer { ipAddress = OwnAddress() }; } }

        static string OwnAddress()
        {
            var set = Environment.GetEnvironmentVariable("HSD_DEVICE_IP");
            if (!string.IsNullOrEmpty(set)) return set;
            try
            {
                var a = NetworkInterface.GetAllNetworkInterfaces()
                    .Where(n => n.OperationalStatus == OperationalStatus.Up && n.NetworkInterfaceType != NetworkInterfaceType.Loopback)
                    .SelectMany(n => n.GetIPProperties().UnicastAddresses)
                    .Select(u => u.Address)
                    .FirstOrDefault(x => x.AddressFamily == AddressFamily.InterNetwork);
                return a != null ? a.ToString() : "127.0.0.1";
            }
            catch (NetworkInformationException) { return "127.0.0.1"; }
        }
    }

    public static class GUI
    {
        public static void Label(Rect position, string text) { }
        /// Nothing is drawn, so a button is never pressed.
        public static bool Button(Rect position, string text) { return false; }
        public static float HorizontalSlider(Rect position, float value, float leftValue, float rightValue)
        {
            return Math.Clamp(value, Math.Min(leftValue, rightValue), Math.Max(leftValue, rightValue));
        }
    }
}

namespace UnityEngine.Analytics
{
    public enum AnalyticsResult { Ok = 0, NotInitialized = 1, AnalyticsDisabled = 2 }

    public static class Analytics
    {
        public static AnalyticsResult Transaction(string productId, decimal amount, string currency, string receiptPurchaseData, string signature) { return AnalyticsResult.AnalyticsDisabled; }
        public static AnalyticsResult CustomEvent(string customEventName, IDictionary<string, object> eventData) { return AnalyticsResult.AnalyticsDisabled; }
        public static AnalyticsResult SetUserId(string userId) { return AnalyticsResult.AnalyticsDisabled; }
    }
}
