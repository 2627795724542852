// Stand-in for the media and permission plugins (Plugin.Media, Plugin.Permissions): the gallery picks the
// file that ANDROID_GALLERY names (none where it is unset), and a permission that ANDROID_DENIED names is
// refused (Photos is READ_EXTERNAL_STORAGE, Storage WRITE_EXTERNAL_STORAGE, Camera CAMERA).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Android;
using Plugin.Media.Abstractions;
using Plugin.Permissions.Abstractions;

namespace Plugin.Media.Abstractions
{
    public enum PhotoSize
    {
        Small,
        Medium,
        Large,
        Full
    }

    public class PickMediaOptions
    {
        public PhotoSize PhotoSize { get; set; }
        public int CompressionQuality { get; set; }
    }

    public class MediaFile : IDisposable
    {
        Stream stream;

        public MediaFile(string path)
        {
            Path = path;
        }

        public string Path { get; }

        public Stream GetStream() => stream = File.OpenRead(Path);

        public void Dispose() => stream?.Dispose();
    }
}

namespace Plugin.Media
{
    public class MediaImplementation
    {
        /// <summary>
        /// All three are fixed true in this stub, unlike Plugin.Media, which asks the device.
        /// </summary>
        public bool IsPickPhotoSupported => true;
        public bool IsCameraAvailable => true;
        public bool IsTakePhotoSupported => true;

        public Task<bool> Initialize() => Task.FromResult(true);

        /// <summary>
        /// The options are ignored here, so the file comes back at its own size and quality, unlike
        /// Plugin.Media, which resizes and recompresses the picked photo as PhotoSize and
        /// CompressionQuality ask.
        /// </summary>
        public Task<MediaFile> PickPhotoAsync(PickMediaOptions options)
        {
            string picked = Device.Gallery;
            return Task.FromResult(picked == null ? null : new MediaFile(picked));
        }
    }

    public static class CrossMedia
    {
        public static MediaImplementation Current { get; } = new MediaImplementation();
    }
}

namespace Plugin.Permissions.Abstractions
{
    public enum Permission
    {
        Camera,
        Photos,
        Storage
    }

    public enum PermissionStatus
    {
        Denied,
        Granted
    }
}

namespace Plugin.Permissions
{
    public class PermissionsImplementation
    {
        static PermissionStatus Status(Permission permission)
        {
            string name = permission == Permission.Camera ? Manifest.Permission.Camera : permission == Permission.Photos ? Manifest.Permission.ReadExternalStorage : Manifest.Permission.WriteExternalStorage;
            return Device.IsDenied(name) ? PermissionStatus.Denied : PermissionStatus.Granted;
        }

        public Task<PermissionStatus> CheckPermissionStatusAsync(Permission permission) => Task.FromResult(Status(permission));

        public Task<Dictionary<Permission, PermissionStatus>> RequestPermissionsAsync(params Permission[] permissions)
        {
            return Task.FromResult(permissions.ToDictionary(p => p, Status));
        }
    }

    public static class CrossPermissions
    {
        public static PermissionsImplementation Current { get; } = new PermissionsImplementation();
    }
}
