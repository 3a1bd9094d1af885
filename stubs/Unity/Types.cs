// Stand-in for the Unity engine's values and services: vectors, time, the log, the application and its
// device (platform, data folder, browser, screen, camera, device id), resources and JsonUtility.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json;

namespace UnityEngine
{
    public struct Vector2
    {
        public float x, y;

        public Vector2(float x, float y)
        {
            this.x = x;
            this.y = y;
        }

        public static Vector2 zero => new Vector2(0, 0);
    }

    public struct Vector3
    {
        public float x, y, z;

        public Vector3(float x, float y, float z)
        {
            this.x = x;
            this.y = y;
            this.z = z;
        }

        public static Vector3 zero => new Vector3(0, 0, 0);
        public static Vector3 left => new Vector3(-1, 0, 0);

        public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);
        public static Vector3 operator -(Vector3 a, Vector3 b) => new Vector3(a.x - b.x, a.y - b.y, a.z - b.z);
        public static Vector3 operator *(Vector3 a, float d) => new Vector3(a.x * d, a.y * d, a.z * d);

        public override string ToString() => $"({x:F2}, {y:F2}, {z:F2})";
    }

    public struct Quaternion
    {
        public static Quaternion identity => new Quaternion();
    }

    public struct Rect
    {
        public float x, y, width, height;

        public Rect(float x, float y, float width, float height)
        {
            this.x = x;
            this.y = y;
            this.width = width;
            this.height = height;
        }

        public float xMin => x;
        public float yMin => y;
        public float xMax => x + width;
        public float yMax => y + height;
    }

    public static class Time
    {
        public static float deltaTime { get; internal set; }
    }

    /// <summary>The log goes to standard error, so that the host's own lines stay readable.</summary>
    public static class Debug
    {
        public static void Log(object message)
        {
            Console.Error.WriteLine(message);
        }

        public static void LogError(object message)
        {
            Console.Error.WriteLine("Error: " + message);
        }
    }

    public enum RuntimePlatform
    {
        OSXPlayer,
        IPhonePlayer,
        Android,
        LinuxPlayer
    }

    /// <summary>The device's values are fields, so that the host or a test can set them.</summary>
    public static class Application
    {
        /// <summary>
        /// A fixed version string in this stub, where Unity reports the version set in the
        /// project's player settings.
        /// </summary>
        public static string version => "0.1.0";
        public static RuntimePlatform platform = RuntimePlatform.LinuxPlayer;
        public static string persistentDataPath = Directory.CreateDirectory(
            Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "game")).FullName;

        /// <summary>The last URL handed to the device's browser.</summary>
        public static string openedURL;

        public static void OpenURL(string url)
        {
            Debug.Log("OpenURL: " + url);
            openedURL = url;
        }
    }

    public static class Screen
    {
        /// <summary>
        /// Writable fields fixed at a portrait 1080 by 1920 in this stub, where Unity's
        /// Screen.width and height are read-only and give the real screen's size.
        /// </summary>
        public static int width = 1080;
        public static int height = 1920;
    }

    public class Camera : Behaviour
    {
        public float orthographicSize = 5;
        public float aspect => (float)Screen.width / Screen.height;
        /// <summary>
        /// The first camera on any active object in this stub, where Unity looks for an enabled
        /// camera tagged MainCamera.
        /// </summary>
        public static Camera main => Engine.objects.Where(o => o.activeInHierarchy).Select(o => o.GetComponent<Camera>()).FirstOrDefault(c => c != null);
    }

    public static class SystemInfo
    {
        /// <summary>
        /// The machine's name in this stub, where Unity gives an identifier that the platform
        /// derives for the device.
        /// </summary>
        public static string deviceUniqueIdentifier => Environment.MachineName;
    }

    public class TextAsset : Object
    {
        public string text { get; internal set; }
    }

    public static class Resources
    {
        internal static readonly Dictionary<string, GameObject> prefabs = new Dictionary<string, GameObject>();

        /// <summary>The host's part: a prefab that the game ships under Resources, out of the scene.</summary>
        public static void Register(string path, GameObject prefab)
        {
            prefab.isAsset = true;
            Engine.objects.Remove(prefab);
            prefabs[path] = prefab;
        }

        /// <summary>A registered prefab, else the file of that name in the Resources folder beside the program.</summary>
        public static Object Load(string path)
        {
            if (prefabs.TryGetValue(path, out var prefab))
            {
                return prefab;
            }
            var folder = Path.Combine(AppContext.BaseDirectory, "Resources", Path.GetDirectoryName(path));
            var file = Directory.Exists(folder) ? Directory.GetFiles(folder, Path.GetFileName(path) + ".*").FirstOrDefault() : null;
            if (file == null)
            {
                return null;
            }
            var name = Path.GetFileName(path);
            if (Path.GetExtension(file) == ".ogg")
            {
                return AudioClip.Create(name, File.ReadAllBytes(file));
            }
            return new TextAsset { name = name, text = File.ReadAllText(file) };
        }
    }

    public static class JsonUtility
    {
        /// <summary>
        /// Newtonsoft.Json here also writes public properties and dictionaries, which Unity's
        /// JsonUtility leaves out.
        /// </summary>
        public static string ToJson(object obj) => JsonConvert.SerializeObject(obj);

        public static T FromJson<T>(string json) => JsonConvert.DeserializeObject<T>(json);
    }
}
