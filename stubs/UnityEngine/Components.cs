// Stand-in for the Unity engine: Camera, colliders, audio, textures, text assets, Resources, PlayerPrefs and attributes.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;

namespace UnityEngine
{
    // Orthographic, one world unit to one screen pixel, its position at the centre of its pixelRect.
    public class Camera : Behaviour
    {
        public Rect rect { get; set; } = new Rect(0, 0, 1, 1);
        public float depth { get; set; }
        public float nearClipPlane { get; set; } = 0.3f;

        public static Camera[] allCameras
        {
            get { return Engine.all.Where(g => g.activeInHierarchy).SelectMany(g => g.components.OfType<Camera>()).Where(c => c.enabled).ToArray(); }
        }

        public Rect pixelRect
        {
            get { return new Rect(rect.x * Screen.width, rect.y * Screen.height, rect.width * Screen.width, rect.height * Screen.height); }
        }

        public Vector3 WorldToScreenPoint(Vector3 p)
        {
            Vector3 c = transform.position;
            Vector2 m = pixelRect.center;
            return new Vector3(m.x + p.x - c.x, m.y + p.y - c.y, p.z - c.z);
        }

        public Vector3 ScreenToWorldPoint(Vector3 p)
        {
            Vector3 c = transform.position;
            Vector2 m = pixelRect.center;
            return new Vector3(p.x - m.x + c.x, p.y - m.y + c.y, p.z + c.z);
        }

        public Vector3 WorldToViewportPoint(Vector3 p)
        {
            Vector3 s = WorldToScreenPoint(p);
            Rect r = pixelRect;
            return new Vector3((s.x - r.x) / r.width, (s.y - r.y) / r.height, s.z);
        }

        public Vector3 ViewportToWorldPoint(Vector3 p)
        {
            Rect r = pixelRect;
            return ScreenToWorldPoint(new Vector3(r.x + p.x * r.width, r.y + p.y * r.height, p.z));
        }

        public Ray ScreenPointToRay(Vector3 p)
        {
            return new Ray(ScreenToWorldPoint(new Vector3(p.x, p.y, nearClipPlane)), transform.rotation * Vector3.forward);
        }
    }

    public class Collider : Component
    {
        public bool enabled { get; set; } = true;
    }

    public class BoxCollider : Collider
    {
        public Vector3 size { get; set; } = Vector3.one;
        public Vector3 center { get; set; }
    }

    public class AudioSource : Behaviour
    {
        /// <summary>
        /// Does nothing in this stub, whereas Unity's AudioSource.Play starts playing its clip.
        /// </summary>
        public void Play() { }
    }

    public class AudioListener : Behaviour
    {
        public static float volume { get; set; } = 1;
    }

    public class Texture : Object
    {
        public virtual int width { get; set; }
        public virtual int height { get; set; }
    }

    public class Texture2D : Texture
    {
        public Texture2D(int width, int height)
        {
            this.width = width;
            this.height = height;
        }
    }

    public class TextAsset : Object
    {
        public TextAsset(byte[] bytes) { this.bytes = bytes; }

        public byte[] bytes { get; private set; }
        public string text { get { return new StreamReader(new MemoryStream(bytes), Encoding.UTF8).ReadToEnd(); } }
    }

    public static class Resources
    {
        public static string Root { get; set; } = Path.Combine(AppContext.BaseDirectory, "Resources");

        // A TextAsset from the first file Root/<path>.*; null when there is none.
        public static Object Load(string path, Type systemTypeInstance)
        {
            string full = Path.Combine(Root, path), dir = Path.GetDirectoryName(full);
            // Asked for any type that cannot hold a TextAsset, this gives null, whereas Unity's
            // Resources.Load also loads textures, prefabs and other assets.
            if (!systemTypeInstance.IsAssignableFrom(typeof(TextAsset)) || !Directory.Exists(dir)) return null;
            var file = Directory.GetFiles(dir, Path.GetFileName(full) + ".*").OrderBy(f => f, StringComparer.Ordinal).FirstOrDefault();
            return file == null ? null : new TextAsset(File.ReadAllBytes(file)) { name = Path.GetFileName(full) };
        }
    }

    // Kept in memory; Save() writes FilePath, one "type<TAB>key<TAB>value" line a key (type i, f or s).
    public static class PlayerPrefs
    {
        static readonly Dictionary<string, object> values = new Dictionary<string, object>();
        static string filePath;

        public static string FilePath
        {
            get { return filePath; }
            set
            {
                filePath = value;
                values.Clear();
                if (!File.Exists(value)) return;
                foreach (var line in File.ReadAllLines(value)) {
                    var p = line.Split('\t');
                    if (p.Length != 3) continue;
                    string k = Unescape(p[1]);
                    if (p[0] == "i") values[k] = int.Parse(p[2], CultureInfo.InvariantCulture);
                    else if (p[0] == "f") values[k] = float.Parse(p[2], CultureInfo.InvariantCulture);
                    else values[k] = Unescape(p[2]);
                }
            }
        }

        public static void Save()
        {
            // Values reach disk only through Save here. Unity also writes PlayerPrefs on its own
            // when the application quits.
            if (filePath == null) return;
            File.WriteAllLines(filePath, values.Select(kv =>
                (kv.Value is int ? "i" : kv.Value is float ? "f" : "s") + "\t" + Escape(kv.Key) + "\t" +
                (kv.Value is string ? Escape((string)kv.Value) : ((IFormattable)kv.Value).ToString("R", CultureInfo.InvariantCulture))));
        }

        public static int GetInt(string key, int defaultValue = 0) { object v; return values.TryGetValue(key, out v) && v is int ? (int)v : defaultValue; }
        public static float GetFloat(string key, float defaultValue = 0) { object v; return values.TryGetValue(key, out v) && v is float ? (float)v : defaultValue; }
        public static string GetString(string key, string defaultValue = "") { object v; return values.TryGetValue(key, out v) && v is string ? (string)v : defaultValue; }
        public static void SetInt(string key, int value) { values[key] = value; }
        public static void SetFloat(string key, float value) { values[key] = value; }
        public static void SetString(string key, string value) { values[key] = value; }

        static string Escape(string s) { return s.Replace("\\", "\\\\").Replace("\t", "\\t").Replace("\n", "\\n").Replace("\r", "\\r"); }

        static string Unescape(string s)
        {
            var b = new StringBuilder();
            for (int i = 0; i < s.Length; i++) {
                if (s[i] != '\\' || i + 1 == s.Length) { b.Append(s[i]); continue; }
                char c = s[++i];
                b.Append(c == 't' ? '\t' : c == 'n' ? '\n' : c == 'r' ? '\r' : c);
            }
            return b.ToString();
        }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class HideInInspector : Attribute { }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ExecuteInEditMode : Attribute { }
}
