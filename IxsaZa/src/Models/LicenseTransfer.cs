namespace IxsaZa.Models
{
    /// <summary>
    /// Request body moving a license to this device; oldDeviceUninstalledCode is the code the old
    /// device showed when it was uninstalled, e.g. "AB12-CD34".
    /// </summary>
    public class LicenseTransfer
    {
        public string newDeviceId { get; set; }
        public string newDeviceType { get; set; }
        public string oldDeviceUninstalledCode { get; set; }
    }
}
