/*
 * Contract that returns the device identifier and operating system version as strings.
 */
namespace IxsaZa.Services
{
    public interface IDeviceService
    {
        string GetDeviceId();
        string GetOsVersion();
    }
}
