// Stand-in for Xamarin.Essentials' Permissions (package Xamarin.Essentials): this machine grants
// every permission the app asks for.
using System;
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    public enum PermissionStatus
    {
        Unknown,
        Denied,
        Granted
    }

    public class PermissionException : UnauthorizedAccessException
    {
        public PermissionException(string message) : base(message)
        {
        }
    }

    public static class Permissions
    {
        public static Task<PermissionStatus> CheckStatusAsync<TPermission>() where TPermission : BasePermission, new()
        {
            return new TPermission().CheckStatusAsync();
        }

        public static Task<PermissionStatus> RequestAsync<TPermission>() where TPermission : BasePermission, new()
        {
            return new TPermission().RequestAsync();
        }

        public abstract class BasePermission
        {
            public abstract Task<PermissionStatus> CheckStatusAsync();

            public abstract Task<PermissionStatus> RequestAsync();
        }

        public class BasePlatformPermission : BasePermission
        {
            /// <summary>The Android permissions behind this one, and whether each is asked at run time.</summary>
            public virtual (string androidPermission, bool isRuntime)[] RequiredPermissions => Array.Empty<(string, bool)>();

            public override Task<PermissionStatus> CheckStatusAsync()
            {
                return Task.FromResult(PermissionStatus.Granted);
            }

            /// <summary>
            /// Never throws here, whereas Xamarin.Essentials throws a PermissionException when a
            /// required permission is not declared in the Android manifest.
            /// </summary>
            public override Task<PermissionStatus> RequestAsync()
            {
                return Task.FromResult(PermissionStatus.Granted);
            }
        }

        /// <summary>
        /// These subclasses name no Android permissions, so RequiredPermissions stays empty, unlike
        /// Xamarin.Essentials, where each lists its manifest permissions.
        /// </summary>
        public class Camera : BasePlatformPermission
        {
        }

        public class LocationWhenInUse : BasePlatformPermission
        {
        }

        public class Microphone : BasePlatformPermission
        {
        }

        public class Phone : BasePlatformPermission
        {
        }

        public class Sms : BasePlatformPermission
        {
        }

        public class StorageWrite : BasePlatformPermission
        {
        }
    }
}
