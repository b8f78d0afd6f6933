// Stand-in for Plugin.Permissions: the device grants location when the host sets APPTURISMO_GPS, denies it otherwise.
using System;
using System.Threading.Tasks;
using Plugin.Permissions.Abstractions;

namespace Plugin.Permissions.Abstractions
{
    public enum Permission
    {
        Location
    }

    public enum PermissionStatus
    {
        Denied,
        Granted
    }

    public interface IPermissions
    {
        Task<PermissionStatus> CheckPermissionStatusAsync(Permission permission);
    }
}

namespace Plugin.Permissions
{
    public static class CrossPermissions
    {
        public static IPermissions Current { get; } = new PermissionsImplementation();

        class PermissionsImplementation : IPermissions
        {
            /// <summary>
            /// Ignores which permission is asked, while the real plugin checks the platform's grant
            /// for it.
            /// </summary>
            public Task<PermissionStatus> CheckPermissionStatusAsync(Permission permission) =>
                Task.FromResult(string.IsNullOrWhiteSpace(Environment.GetEnvironmentVariable("APPTURISMO_GPS")) ? PermissionStatus.Denied : PermissionStatus.Granted);
        }
    }
}
