// Stand-in for Firebase Storage: each upload is kept with its metadata in the phone's data folder.
using System.Collections.Generic;
using System.IO;
using System.Text.Json;

namespace Firebase.Storage
{
    public class FirebaseStorage : Java.Lang.Object
    {
        public static FirebaseStorage Instance { get; } = new FirebaseStorage();
        public StorageReference GetReferenceFromUrl(string url) => new StorageReference(new System.Uri(url).Host, "");
    }

    public class StorageReference : Java.Lang.Object
    {
        readonly string bucket;
        readonly string path;
        internal StorageReference(string bucket, string path) { this.bucket = bucket; this.path = path; }

        public StorageReference Child(string pathString) => new StorageReference(bucket, path == "" ? pathString : path + "/" + pathString);

        public UploadTask PutFile(Android.Net.Uri uri, StorageMetadata metadata) => new UploadTask(() =>
        {
            if (!Android.Phone.Host.Network) throw new Java.Lang.Exception("A network error has occurred, please retry.");
            var stored = Path.Combine(Android.Phone.Host.DataFolder, "firebase", "storage", bucket, path);
            Directory.CreateDirectory(Path.GetDirectoryName(stored));
            File.Copy(uri.Path, stored, true);
            var result = new StorageMetadata(metadata.CustomMetadata) { Name = Path.GetFileName(path), DownloadUrl = Android.Net.Uri.FromFile(new Java.IO.File(stored)) };
            File.WriteAllText(stored + ".metadata.json", JsonSerializer.Serialize(new { result.Name, Bucket = bucket, Path = path, SizeBytes = new FileInfo(stored).Length, DownloadUrl = result.DownloadUrl.ToString(), result.CustomMetadata }, new JsonSerializerOptions { Encoder = System.Text.Encodings.Web.JavaScriptEncoder.UnsafeRelaxedJsonEscaping }));
            return new UploadTask.TaskSnapshot(result);
        });
    }

    public class StorageMetadata : Java.Lang.Object
    {
        internal Dictionary<string, string> CustomMetadata { get; }
        internal StorageMetadata(Dictionary<string, string> customMetadata) { CustomMetadata = new Dictionary<string, string>(customMetadata); }
        public string Name { get; internal set; }
        public Android.Net.Uri DownloadUrl { get; internal set; }
        public string GetCustomMetadata(string key) => CustomMetadata.TryGetValue(key, out var value) ? value : null;

        public class Builder : Java.Lang.Object
        {
            readonly Dictionary<string, string> customMetadata = new Dictionary<string, string>();
            public Builder SetCustomMetadata(string key, string value) { customMetadata[key] = value; return this; }
            public StorageMetadata Build() => new StorageMetadata(customMetadata);
        }
    }

    public class UploadTask : Android.Gms.Tasks.Task
    {
        internal UploadTask(System.Func<Java.Lang.Object> upload) : base(upload) { }

        public class TaskSnapshot : Java.Lang.Object
        {
            public StorageMetadata Metadata { get; }
            internal TaskSnapshot(StorageMetadata metadata) { Metadata = metadata; }
        }
    }
}
