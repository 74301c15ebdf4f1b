// Stand-in for the Firebase Realtime Database: reads the tree from firebase/database.json in the phone's data folder.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json.Nodes;

namespace Firebase.Database
{
    public interface IValueEventListener { void OnCancelled(DatabaseError error); void OnDataChange(DataSnapshot snapshot); }

    public class DatabaseError : Java.Lang.Object { public string Message { get; internal set; } }

    public class FirebaseDatabase : Java.Lang.Object
    {
        public static FirebaseDatabase Instance { get; } = new FirebaseDatabase();
        public DatabaseReference GetReferenceFromUrl(string url) => new DatabaseReference(new string[0]);
    }

    public class DatabaseReference : Java.Lang.Object
    {
        readonly string[] path;
        internal DatabaseReference(string[] path) { this.path = path; }
        public DatabaseReference Child(string pathString) => new DatabaseReference(path.Concat(pathString.Split('/')).ToArray());

        public void AddValueEventListener(IValueEventListener listener) => new Android.Gms.Tasks.Task(() =>
        {
            var file = Path.Combine(Android.Phone.Host.DataFolder, "firebase", "database.json");
            JsonNode node = File.Exists(file) ? JsonNode.Parse(File.ReadAllText(file)) : null;
            foreach (var key in path) node = (node as JsonObject)?[key];
            return new DataSnapshot(path.LastOrDefault(), node);
        }).AddOnCompleteListener(new Listener(listener));

        class Listener : Java.Lang.Object, Android.Gms.Tasks.IOnCompleteListener
        {
            readonly IValueEventListener listener;
            public Listener(IValueEventListener listener) { this.listener = listener; }
            public void OnComplete(Android.Gms.Tasks.Task task)
            {
                if (task.IsSuccessful) listener.OnDataChange((DataSnapshot)task.Result);
                else listener.OnCancelled(new DatabaseError { Message = task.Exception.Message });
            }
        }
    }

    public class DataSnapshot : Java.Lang.Object
    {
        readonly JsonNode node;
        public string Key { get; }
        internal DataSnapshot(string key, JsonNode node) { Key = key; this.node = node; }
        public bool Exists() => node != null;
        public DataSnapshot Child(string path) => new DataSnapshot(path, (node as JsonObject)?[path]);
        public IEnumerable<DataSnapshot> Children => node is JsonObject o ? o.Select(p => new DataSnapshot(p.Key, p.Value)) : Enumerable.Empty<DataSnapshot>();
        public object GetValue(bool useExportFormat) => node is JsonValue v ? v.ToString() : node;
    }

    public static class DataSnapshotExtensions { public static IEnumerable<DataSnapshot> ToEnumerable(this IEnumerable<DataSnapshot> children) => children; }
}
