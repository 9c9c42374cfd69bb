/*
 * Contract that returns the application's version and build as strings.
 */
namespace IxsaZa.Services
{
    public interface IAppVersion
    {
        string GetAppVersion();
        string GetAppBuild();
    }
}
