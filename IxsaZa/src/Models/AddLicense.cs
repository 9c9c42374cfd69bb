/*
 * Plain data holder pairing a device's id and type with a license key string.
 */
namespace IxsaZa.Models
{
    public class AddLicense
    {
        public string deviceId { get; set; }
        public string deviceType { get; set; }
        public string licenseKey { get; set; }
    }
}
