// Stand-in for Xamarin.Essentials.Permissions (Android runtime permissions), which only the
// Android build of Xamarin.Essentials answers. The stand-in phone's user grants every permission
// asked for, except the Android permissions a test puts in DeniedByUser.
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    public enum PermissionStatus
    {
        Unknown,
        Denied,
        Disabled,
        Granted,
        Restricted
    }

    public static class Permissions
    {
        // Android permission names ("android.permission.CAMERA") the user refuses.
        public static ISet<string> DeniedByUser { get; } = new HashSet<string>();

        // Android permission names the user has been asked for, in order.
        public static IList<string> Requested { get; } = new List<string>();

        public static Task<PermissionStatus> CheckStatusAsync<TPermission>()
            where TPermission : BasePermission, new()
            => new TPermission().CheckStatusAsync();

        public static Task<PermissionStatus> RequestAsync<TPermission>()
            where TPermission : BasePermission, new()
            => new TPermission().RequestAsync();

        public abstract class BasePermission
        {
            public abstract Task<PermissionStatus> CheckStatusAsync();

            public abstract Task<PermissionStatus> RequestAsync();
        }

        public class BasePlatformPermission : BasePermission
        {
            public virtual (string androidPermission, bool isRuntime)[] RequiredPermissions { get; } = new (string, bool)[0];

            public override Task<PermissionStatus> CheckStatusAsync()
            {
                // Install-time permissions are granted with the app; runtime ones as the user decides.
                var denied = RequiredPermissions.Any(p => p.isRuntime && DeniedByUser.Contains(p.androidPermission));
                return Task.FromResult(denied ? PermissionStatus.Denied : PermissionStatus.Granted);
            }

            public override Task<PermissionStatus> RequestAsync()
            {
                foreach (var (androidPermission, isRuntime) in RequiredPermissions)
                    if (isRuntime)
                        Requested.Add(androidPermission);
                return CheckStatusAsync();
            }
        }

        public class Camera : BasePlatformPermission
        {
            public override (string androidPermission, bool isRuntime)[] RequiredPermissions =>
                new[] { ("android.permission.CAMERA", true) };
        }

        public class Phone : BasePlatformPermission
        {
            public override (string androidPermission, bool isRuntime)[] RequiredPermissions =>
                new[] { ("android.permission.READ_PHONE_STATE", true) };
        }

        public class Sms : BasePlatformPermission
        {
            public override (string androidPermission, bool isRuntime)[] RequiredPermissions =>
                new[] { ("android.permission.SEND_SMS", true), ("android.permission.RECEIVE_SMS", true) };
        }
    }
}
