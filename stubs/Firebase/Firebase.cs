// Stand-in for the Firebase Unity SDK's app and realtime database (Firebase, Firebase.Unity.Editor,
// Firebase.Database): one JSON tree kept in memory. Paths split on '/'; a path with nothing there reads
// as null; a write replaces the value at its path and raises ValueChanged on the references at, above and
// below it. Tasks complete as the SDK's do.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Firebase
{
    public enum DependencyStatus
    {
        Available
    }

    public class FirebaseApp
    {
        public static FirebaseApp DefaultInstance { get; } = new FirebaseApp();

        /// <summary>
        /// Always reports Available at once, where the SDK checks the app's dependencies and can
        /// report other statuses.
        /// </summary>
        public static Task<DependencyStatus> CheckAndFixDependenciesAsync() => Task.FromResult(DependencyStatus.Available);
    }
}

namespace Firebase.Unity.Editor
{
    public static class FirebaseEditorExtensions
    {
        /// <summary>There is one database here, in memory, whatever the URL.</summary>
        public static void SetEditorDatabaseUrl(this FirebaseApp app, string url)
        {
        }
    }
}

namespace Firebase.Database
{
    public class FirebaseDatabase
    {
        public static FirebaseDatabase DefaultInstance { get; } = new FirebaseDatabase();

        public DatabaseReference RootReference => new DatabaseReference(new[] { "root" });
    }

    public class DatabaseReference
    {
        static readonly JObject tree = new JObject();
        static readonly List<(DatabaseReference reference, EventHandler<ValueChangedEventArgs> handler)> listeners =
            new List<(DatabaseReference, EventHandler<ValueChangedEventArgs>)>();
        readonly string[] path;

        internal DatabaseReference(string[] path)
        {
            this.path = path;
        }

        public DatabaseReference Child(string pathString) =>
            new DatabaseReference(path.Concat(pathString.Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries)).ToArray());

        public Task<DataSnapshot> GetValueAsync()
        {
            lock (tree)
            {
                return Task.FromResult(new DataSnapshot(Read()));
            }
        }

        public Task SetRawJsonValueAsync(string json)
        {
            var raised = new List<(DatabaseReference reference, EventHandler<ValueChangedEventArgs> handler, string json)>();
            lock (tree)
            {
                JObject parent = tree;
                foreach (var key in path.Take(path.Length - 1))
                {
                    parent = parent[key] as JObject ?? (JObject)(parent[key] = new JObject());
                }
                parent[path.Last()] = JToken.Parse(json);
                foreach (var listener in listeners.Where(l => l.reference.path.Zip(path, (a, b) => a == b).All(same => same)))
                {
                    raised.Add((listener.reference, listener.handler, listener.reference.Read()));
                }
            }
            foreach (var listener in raised)
            {
                listener.handler(listener.reference, new ValueChangedEventArgs(new DataSnapshot(listener.json)));
            }
            return Task.CompletedTask;
        }

        /// <summary>A new handler gets the current value at once, as the SDK does.</summary>
        public event EventHandler<ValueChangedEventArgs> ValueChanged
        {
            add
            {
                string json;
                lock (tree)
                {
                    listeners.Add((this, value));
                    json = Read();
                }
                value(this, new ValueChangedEventArgs(new DataSnapshot(json)));
            }
            remove
            {
                lock (tree)
                {
                    listeners.RemoveAll(l => l.reference == this && l.handler == value);
                }
            }
        }

        string Read()
        {
            JToken node = tree;
            foreach (var key in path)
            {
                node = (node as JObject)?[key];
            }
            return node == null || node.Type == JTokenType.Null ? null : node.ToString(Formatting.None);
        }
    }

    public class DataSnapshot
    {
        readonly string json;

        internal DataSnapshot(string json)
        {
            this.json = json;
        }

        public string GetRawJsonValue() => json;
    }

    public class DatabaseError
    {
        public string Message { get; internal set; }
    }

    public class ValueChangedEventArgs : EventArgs
    {
        internal ValueChangedEventArgs(DataSnapshot snapshot)
        {
            Snapshot = snapshot;
        }

        public DatabaseError DatabaseError { get; internal set; }
        public DataSnapshot Snapshot { get; }
    }
}
