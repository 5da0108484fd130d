// Stand-in for the UnityEngine value types and services (vectors, colours, Time, Random,
// PlayerPrefs, Debug, Application): only the members the game's scripts, the other stand-ins and
// the example host call.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace UnityEngine {
    public struct Vector3 {
        public float x, y, z;
        public Vector3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }
        public static Vector3 zero => new Vector3(0f, 0f, 0f);
        public static Vector3 one => new Vector3(1f, 1f, 1f);
        public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);
        public static Vector3 operator -(Vector3 a, Vector3 b) => new Vector3(a.x - b.x, a.y - b.y, a.z - b.z);
        public static Vector3 Scale(Vector3 a, Vector3 b) => new Vector3(a.x * b.x, a.y * b.y, a.z * b.z);
        /// <summary>
        /// Unlike Unity's Lerp, which clamps t to 0..1, this stub uses t as it is given, so t = 2
        /// gives a point past b.
        /// </summary>
        public static Vector3 Lerp(Vector3 a, Vector3 b, float t) =>
            new Vector3(a.x + (b.x - a.x) * t, a.y + (b.y - a.y) * t, a.z + (b.z - a.z) * t);
    }

    public struct Vector2 {
        public float x, y;
        public Vector2(float x, float y) { this.x = x; this.y = y; }
    }

    public struct Quaternion {
        /// <summary>
        /// This stub's Quaternion holds no components, so identity is just an empty value, whereas
        /// Unity's identity is (0, 0, 0, 1).
        /// </summary>
        public static Quaternion identity => new Quaternion();
    }

    public struct Color {
        public float r, g, b, a;
        public Color(float r, float g, float b, float a = 1f) { this.r = r; this.g = g; this.b = b; this.a = a; }
        public static Color red => new Color(1f, 0f, 0f);
        public static Color green => new Color(0f, 1f, 0f);
        public static Color white => new Color(1f, 1f, 1f);
    }

    public static class Mathf {
        public static int Abs(int value) => Math.Abs(value);
        public static int FloorToInt(float f) => (int)Math.Floor(f);
    }

    public static class Random {
        static readonly System.Random generator = new System.Random();
        /// <summary>From min up to but not including max.</summary>
        public static int Range(int min, int max) => generator.Next(min, max);
    }

    /// <summary>The clock moves a fixed 1/60 s a frame, so a run repeats.</summary>
    public static class Time {
        const float frameStep = 1f / 60f;
        public static float time { get; private set; }
        public static float deltaTime { get; private set; }
        public static float unscaledDeltaTime { get; private set; }
        public static float timeScale = 1f;
        public static int frameCount { get; private set; }

        internal static void Advance() {
            frameCount++;
            unscaledDeltaTime = frameStep;
            deltaTime = frameStep * timeScale;
            time += deltaTime;
        }

        internal static void Reset() {
            time = deltaTime = unscaledDeltaTime = 0f;
            timeScale = 1f;
            frameCount = 0;
        }
    }

    /// <summary>Keys and values kept in one text file, which Save writes and a launch reads.</summary>
    public static class PlayerPrefs {
        static string _path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "card-game", "playerprefs.txt");
        static Dictionary<string, string> _data;

        /// <summary>Stand-in only: where the file is; setting it reads that file on next use.</summary>
        public static string path {
            get => _path;
            set { _path = value; _data = null; }
        }

        static Dictionary<string, string> Data => _data ??= File.Exists(_path)
            ? File.ReadLines(_path).Select(l => l.Split('\t', 2)).ToDictionary(p => p[0], p => p[1])
            : new Dictionary<string, string>();

        public static int GetInt(string key, int defaultValue = 0) =>
            Data.TryGetValue(key, out string v) && int.TryParse(v, out int i) ? i : defaultValue;
        public static string GetString(string key, string defaultValue = "") =>
            Data.TryGetValue(key, out string v) ? v : defaultValue;
        public static void SetInt(string key, int value) => Data[key] = value.ToString();
        public static void SetString(string key, string value) => Data[key] = value;

        public static void Save() {
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(_path)));
            File.WriteAllLines(_path, Data.Select(p => p.Key + "\t" + p.Value));
        }
    }

    public static class Debug {
        /// <summary>
        /// This writes to standard error, where Unity writes to its console and log.
        /// </summary>
        public static void LogError(object message) => Console.Error.WriteLine(message);
    }

    public static class Application {
        /// <summary>No browser here: the address is printed.</summary>
        public static void OpenURL(string url) => Console.WriteLine("OpenURL " + url);
    }

    public class PropertyAttribute : Attribute { }

    public class HeaderAttribute : PropertyAttribute {
        /// <summary>
        /// The header text is dropped in this stub; Unity keeps it in the attribute's header field
        /// and shows it in the Inspector.
        /// </summary>
        public HeaderAttribute(string header) { }
    }
}
