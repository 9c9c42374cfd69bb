using IxsaZa.Globals;
using IxsaZa.Models;
using IxsaZa.Resources;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;

namespace IxsaZa.Helpers
{
    /// <summary>
    /// The device's licence: the local copy in License.dat (plain JSON of DeviceInfo) and the calls
    /// to the licence server at Variables.LicURL. Every call sends and receives JSON; a refused call
    /// answers a non-success status with a body {"message": "..."} whose text is passed back to the
    /// caller as the error message.
    /// </summary>
    public static class Licensing
    {
        public static HttpClient LicenseClient { get; set; }

        // ================================= License File =====================================

        /// <summary>
        /// Returns null when License.dat does not exist; otherwise the stored device, which also
        /// becomes Variables.DeviceInfo.
        /// </summary>
        public static DeviceInfo ReadLicenseFile()
        {
            if (!File.Exists(Variables.LicFilePath))
                return null;

            var device = JsonConvert.DeserializeObject<DeviceInfo>(File.ReadAllText(Variables.LicFilePath));
            Variables.DeviceInfo = device;
            return device;
        }

        public static void SaveLicenseInfo(DeviceInfo device)
        {
            File.WriteAllText(Variables.LicFilePath, JsonConvert.SerializeObject(device));
            Variables.DeviceInfo = device;
        }

        // ================================= License Rules =====================================

        /// <summary>
        /// An uninstalled device is invalid; a device holding a licence key is valid; otherwise it
        /// is a trial, valid while days remain.
        /// </summary>
        public static bool IsLicenseValid(DeviceInfo device)
        {
            if (device == null || device.uninstalledDate != null)
                return false;

            if (device.deviceLicenses != null && device.deviceLicenses.Any(l => !string.IsNullOrWhiteSpace(l?.licenseKey)))
                return true;

            return CalcRemainDays(device.installedDate, device.licenseDays) > 0;
        }

        /// <summary>
        /// Days (with fraction) from now until installedDate + licenseDays; negative once that day
        /// has passed, 0 when there is no day count.
        /// </summary>
        public static double CalcRemainDays(DateTime installedDate, int? licenseDays)
        {
            if (licenseDays == null)
                return 0;

            return (installedDate.AddDays(licenseDays.Value) - DateTime.Now).TotalDays;
        }

        // ================================= License Server =====================================

        /// <summary>
        /// GET {LicURL}?deviceId=..&deviceType=.. : 200 with the device, or 404 when the server
        /// holds none. The bool is true when the server could not be reached or gave any other
        /// answer.
        /// </summary>
        public static async Task<(DeviceInfo, bool)> GetLicenseDataAsync(string deviceId, string deviceType)
        {
            try
            {
                var url = Variables.LicURL + "?deviceId=" + Uri.EscapeDataString(deviceId ?? "") + "&deviceType=" + Uri.EscapeDataString(deviceType ?? "");
                var response = await LicenseClient.GetAsync(url);

                if (response.StatusCode == HttpStatusCode.NotFound)
                    return (null, false);
                if (!response.IsSuccessStatusCode)
                    return (null, true);

                return (JsonConvert.DeserializeObject<DeviceInfo>(await response.Content.ReadAsStringAsync()), false);
            }
            catch (HttpRequestException)
            {
                return (null, true);
            }
            catch (TaskCanceledException)
            {
                return (null, true);
            }
        }

        public static Task<(DeviceInfo, string)> RequestTrialLicenseAsync(DeviceInfo device)
        {
            return PostForDeviceAsync("trial", device);
        }

        public static Task<(DeviceInfo, string)> AddLicenseDataAsync(AddLicense license)
        {
            return PostForDeviceAsync("activate", license);
        }

        public static Task<(DeviceInfo, string)> LicenseTransferAsync(LicenseTransfer transfer)
        {
            return PostForDeviceAsync("transfer", transfer);
        }

        public static Task<(DeviceInfo, string)> UninstallLicenseAsync(DeviceInfo device)
        {
            return PostForDeviceAsync("uninstall", device);
        }

        public static async Task<bool> RegisterDeviceAsync(DeviceInfo device)
        {
            var (accepted, _) = await PostAsync("register", device);
            return accepted;
        }

        public static async Task<bool> PostEditedDevice(DeviceInfo device)
        {
            var (accepted, _) = await PostAsync("edit", device);
            return accepted;
        }

        /// <summary>
        /// POST {LicURL}/{action}: on success the answer is the device; otherwise the device is
        /// null and the string says why.
        /// </summary>
        static async Task<(DeviceInfo, string)> PostForDeviceAsync(string action, object data)
        {
            var (accepted, body) = await PostAsync(action, data);
            if (accepted)
                return (JsonConvert.DeserializeObject<DeviceInfo>(body), null);
            return (null, body);
        }

        /// <summary>
        /// Returns whether the server accepted the request, with the answer's body when it did and
        /// the refusal's message when it did not.
        /// </summary>
        static async Task<(bool, string)> PostAsync(string action, object data)
        {
            try
            {
                var content = new StringContent(JsonConvert.SerializeObject(data), Encoding.UTF8, "application/json");
                var response = await LicenseClient.PostAsync(Variables.LicURL + "/" + action, content);
                var body = await response.Content.ReadAsStringAsync();

                if (response.IsSuccessStatusCode)
                    return (true, body);
                return (false, GetRefusalMessage(response, body));
            }
            catch (HttpRequestException)
            {
                return (false, AppResources.NotConnectServer);
            }
            catch (TaskCanceledException)
            {
                return (false, AppResources.NotConnectServer);
            }
        }

        static string GetRefusalMessage(HttpResponseMessage response, string body)
        {
            try
            {
                var message = JObject.Parse(body)["message"]?.ToString();
                if (!string.IsNullOrWhiteSpace(message))
                    return message;
            }
            catch (JsonReaderException) { }

            return "License server: " + (int)response.StatusCode + " " + response.ReasonPhrase;
        }
    }
}
