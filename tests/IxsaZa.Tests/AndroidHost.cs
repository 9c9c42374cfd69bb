using Android.App;
using Android.StandIn;
using IxsaZa.Globals;
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;

namespace IxsaZa.Tests
{
    /// <summary>
    /// The app booted once for all tests, as the launcher boots it: 002's MainActivity on the
    /// Android stand-in, on a fresh device folder, with the licence address on a loopback port
    /// where nothing listens (tests that need the licence stand-in point it there themselves).
    /// </summary>
    public static class AndroidHost
    {
        private static readonly object Gate = new object();

        /// <summary>The activity of the first start, whatever later tests reopen.</summary>
        public static Activity FirstActivity { get; private set; }

        public static Activity Boot()
        {
            lock (Gate)
            {
                if (AndroidDevice.IsBooted)
                    return AndroidDevice.Activity;
                AndroidDevice.DeviceDirectory = Path.Combine(Path.GetTempPath(), "ixsaza-device-" + Guid.NewGuid().ToString("N"));
                Variables.LicURL = "http://127.0.0.1:" + UnusedLoopbackPort() + "/api/device";
                return FirstActivity = AndroidDevice.Boot(typeof(IxsaZa.Droid.MainActivity).Assembly);
            }
        }

        private static int UnusedLoopbackPort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }
    }
}
