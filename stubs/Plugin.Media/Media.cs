// Stand-in for Plugin.Media: the device camera. There is no camera here, so a picture is "taken" when the
// person at the phone host names an image file (its `photo FILE` command calls Shoot); the file is copied
// to the app's pictures folder under the name that the app asks for.
using System;
using System.IO;
using System.Threading.Tasks;
using Plugin.Media.Abstractions;

namespace Plugin.Media.Abstractions
{
    public class MediaFile
    {
        readonly Func<Stream> streamGetter;

        public MediaFile(string path, Func<Stream> streamGetter)
        {
            Path = path;
            this.streamGetter = streamGetter;
        }

        public string Path { get; }

        public Stream GetStream() => streamGetter();
    }

    public class StoreCameraMediaOptions
    {
        public string Directory { get; set; }
        public string Name { get; set; }
    }

    public interface IMedia
    {
        Task<MediaFile> TakePhotoAsync(StoreCameraMediaOptions options);
    }
}

namespace Plugin.Media
{
    public static class CrossMedia
    {
        public static IMedia Current { get; } = new Camera();
    }

    public class Camera : IMedia
    {
        /// <summary>Where the device keeps the app's pictures.</summary>
        public const string PicturesFolder = "storage/emulated/0/Android/data/com.sealcheck/files/Pictures";

        TaskCompletionSource<MediaFile> shot;
        StoreCameraMediaOptions request;

        public bool IsOpen => shot != null;

        public Task<MediaFile> TakePhotoAsync(StoreCameraMediaOptions options)
        {
            request = options;
            shot = new TaskCompletionSource<MediaFile>();
            return shot.Task;
        }

        /// <summary>Takes the picture from the named file; null cancels, as the back key does.</summary>
        public void Shoot(string file)
        {
            var done = shot;
            shot = null;
            if (file == null)
            {
                done.SetResult(null);
                return;
            }
            string folder = Path.Combine(PicturesFolder, request.Directory ?? "");
            Directory.CreateDirectory(folder);
            string path = Path.GetFullPath(Path.Combine(folder, request.Name ?? Path.GetFileName(file)));
            File.Copy(file, path, true);
            done.SetResult(new MediaFile(path, () => File.OpenRead(path)));
        }
    }
}
