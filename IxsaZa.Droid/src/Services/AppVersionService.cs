/*
 * Reads the app's own package info through the package manager on each call and returns either its
 * version name or its build code.
 */
using Android.App;
using IxsaZa.Services;

namespace IxsaZa.Droid.Services
{
    /// <summary>
    /// Service to get current app's version
    /// </summary>
    internal class AppVersionService : IAppVersion
    {
        public string GetAppVersion()
        {
            var context = Application.Context;
            var pm = context.PackageManager;
            var pi = pm.GetPackageInfo(context.PackageName, 0);

            return pi.VersionName;
        }

        public string GetAppBuild()
        {
            var context = Application.Context;
            var pm = context.PackageManager;
            var pi = pm.GetPackageInfo(context.PackageName, 0);

            // The build is the long version code as decimal text, so code 42 returns "42".
            return pi.LongVersionCode.ToString();
        }
    }
}
