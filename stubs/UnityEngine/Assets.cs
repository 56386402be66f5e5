// Stand-in for the Unity engine's assets, rendering, audio, input and services (UnityEngine), not
// the real engine. Art is blank: meshes, materials and textures carry names and values, clips a length.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class AudioClip : Object
    {
        public float length { get; internal set; }
    }

    public class AudioSource : Behaviour
    {
        double endTime = -1;

        public AudioClip clip { get; set; }
        public float pitch { get; set; } = 1f;
        public bool isPlaying => Time.elapsed < endTime;

        public void Play() { PlayOneShot(clip); }
        public void Stop() { endTime = -1; }

        public void PlayOneShot(AudioClip sound)
        {
            if (sound != null && enabled && gameObject.activeInHierarchy) endTime = Time.elapsed + sound.length;
        }
    }

    public class Mesh : Object
    {
    }

    public class MeshFilter : Component
    {
        Mesh current;
        bool own;

        /// <summary>The filter's own copy of its mesh, named "name Instance"; an empty mesh when none is set.</summary>
        public Mesh mesh
        {
            get
            {
                if (!own) current = new Mesh { name = current == null ? "" : current.name + " Instance" };
                own = true;
                return current;
            }
            set { current = value; own = false; }
        }

        public Mesh sharedMesh { get => current; set => mesh = value; }
    }

    public class Texture : Object
    {
    }

    public class Texture2D : Texture
    {
    }

    public class Material : Object
    {
        readonly Dictionary<string, Texture> textures = new Dictionary<string, Texture>();
        readonly Dictionary<string, float> floats = new Dictionary<string, float>();

        public Material(Material source)
        {
            name = source.name;
            textures = new Dictionary<string, Texture>(source.textures);
            floats = new Dictionary<string, float>(source.floats);
        }

        internal Material(string name) { this.name = name; }

        public void SetTexture(string property, Texture texture) { textures[property] = texture; }
        public Texture GetTexture(string property) { return textures.TryGetValue(property, out var t) ? t : null; }
        public void SetFloat(string property, float value) { floats[property] = value; }
        public float GetFloat(string property) { return floats.TryGetValue(property, out var f) ? f : 0f; }
    }

    public class Renderer : Component
    {
        Material[] slots = new Material[0];
        HashSet<Material> own = new HashSet<Material>();

        public bool enabled { get; set; } = true;
        public Material[] sharedMaterials { get => slots.ToArray(); set => slots = value.ToArray(); }

        /// <summary>The renderer's own copies of its materials, named "name (Instance)".</summary>
        public Material[] materials
        {
            get
            {
                for (int i = 0; i < slots.Length; i++)
                    if (slots[i] != null && !own.Contains(slots[i]))
                        own.Add(slots[i] = new Material(slots[i]) { name = slots[i].name + " (Instance)" });
                return slots.ToArray();
            }
            set { slots = value.ToArray(); }
        }

        internal override Component Copy()
        {
            var copy = (Renderer)base.Copy();
            copy.own = new HashSet<Material>();
            return copy;
        }
    }

    public class MeshRenderer : Renderer
    {
    }

    public class Animation : Behaviour
    {
    }

    /// <summary>
    /// A bundle file here is the plain placeholder text that names each asset (see the README): a
    /// line per asset, and under a prefab its components and children, indented.
    /// </summary>
    public class AssetBundle : Object
    {
        readonly Dictionary<string, Object> loaded = new Dictionary<string, Object>();
        readonly Dictionary<string, List<(int indent, string[] words)>> entries = new Dictionary<string, List<(int, string[])>>();
        bool unloaded;

        public static AssetBundle LoadFromFile(string path)
        {
            if (!File.Exists(path)) return null;
            var bundle = new AssetBundle { name = Path.GetFileName(path) };
            List<(int, string[])> current = null;
            foreach (var line in File.ReadAllLines(path).Where(l => l.Trim().Length > 0 && !l.TrimStart().StartsWith("#")))
            {
                var words = line.Trim().Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                int indent = line.Length - line.TrimStart().Length;
                if (indent == 0) bundle.entries[words[0]] = current = new List<(int, string[])> { (0, words) };
                else current.Add((indent, words));
            }
            return bundle;
        }

        public T LoadAsset<T>(string name) where T : Object
        {
            if (unloaded) { Debug.LogError("AssetBundle " + this.name + " is unloaded"); return null; }
            if (!loaded.TryGetValue(name, out var asset) && entries.TryGetValue(name, out var entry))
                loaded[name] = asset = Build(entry);
            return asset as T;
        }

        public void Unload(bool unloadAllLoadedObjects)
        {
            unloaded = true;
            if (unloadAllLoadedObjects) foreach (var asset in loaded.Values) asset.destroyed = true;
        }

        Object Build(List<(int indent, string[] words)> entry)
        {
            var words = entry[0].words;
            string file = words[0], bare = Path.GetFileNameWithoutExtension(file);
            Object asset;
            switch (Path.GetExtension(file))
            {
                case ".prefab": asset = new GameObject(bare, true); break;
                case ".wav": asset = new AudioClip { name = bare }; break;
                case ".mat": asset = new Material(bare); break;
                case ".png": asset = new Texture2D { name = bare }; break;
                default: asset = new Mesh { name = bare }; break;
            }
            asset.isAsset = true;
            Assign(asset, words.Skip(1));
            var parents = new List<(int indent, GameObject gameObject)> { (0, asset as GameObject) };
            foreach (var (indent, line) in entry.Skip(1))
            {
                parents.RemoveAll(p => p.indent >= indent);
                var owner = parents.Last().gameObject;
                if (line[0] == "child")
                {
                    var child = new GameObject(line[1], true);
                    child.transform.SetParent(owner.transform, false);
                    Assign(child, line.Skip(2));
                    parents.Add((indent, child));
                    continue;
                }
                var component = (Component)Activator.CreateInstance(typeof(Object).Assembly.GetType("UnityEngine." + line[0]));
                owner.Attach(component);
                Assign(component, line.Skip(1));
            }
            return asset;
        }

        /// <summary>Sets "property=value" words: numbers, true or false, x,y,z, or asset names.</summary>
        void Assign(object target, IEnumerable<string> settings)
        {
            foreach (var setting in settings.Select(s => s.Split('=')))
            {
                if (setting[0] == "active") { ((GameObject)target).SetActive(bool.Parse(setting[1])); continue; }
                var property = target.GetType().GetProperty(setting[0]);
                var type = property.PropertyType;
                var numbers = setting[1].Split(',');
                object value =
                    type == typeof(float) ? float.Parse(setting[1], CultureInfo.InvariantCulture) :
                    type == typeof(bool) ? bool.Parse(setting[1]) :
                    type == typeof(Vector3) ? new Vector3(Number(numbers[0]), Number(numbers[1]), Number(numbers[2])) :
                    type == typeof(Material[]) ? numbers.Select(LoadAsset<Material>).ToArray() :
                    (object)LoadAsset<Object>(setting[1]);
                property.SetValue(target, value);
            }
        }

        static float Number(string text) { return float.Parse(text, CultureInfo.InvariantCulture); }
    }

    public static class Resources
    {
        public static T[] FindObjectsOfTypeAll<T>() where T : Object
        {
            return Object.all.OfType<T>().Where(o => !o.destroyed).ToArray();
        }
    }

    public static class Application
    {
        /// <summary>A real folder on this machine, which PERSISTENT_DATA_PATH may point elsewhere.</summary>
        public static string persistentDataPath
        {
            get
            {
                var path = Environment.GetEnvironmentVariable("PERSISTENT_DATA_PATH") ?? Path.Combine(Path.GetTempPath(), "unity-persistent-data");
                Directory.CreateDirectory(path);
                return path;
            }
        }
    }

    /// <summary>Writes to the player's log, Player.log in the persistent data folder, as the engine does.</summary>
    public static class Debug
    {
        public static void LogError(object message)
        {
            File.AppendAllText(Path.Combine(Application.persistentDataPath, "Player.log"), message + Environment.NewLine);
        }
    }

    public static class LayerMask
    {
        /// <summary>The engine's built-in layers and those the game's project defines.</summary>
        static readonly string[] names = { "Default", "TransparentFX", "Ignore Raycast", "", "Water", "UI", "", "", "Parts", "Wheel" };

        public static int NameToLayer(string layerName) { return Array.IndexOf(names, layerName); }
    }

    public static class Input
    {
        static readonly Dictionary<int, int> pressed = new Dictionary<int, int>();

        public static Vector3 mousePosition => Vector3.zero;
        public static bool GetMouseButtonDown(int button) { return pressed.TryGetValue(button, out int frame) && frame == Time.frameCount; }

        /// <summary>The player presses a mouse button; it is down during the next frame only.</summary>
        public static void PressMouseButton(int button) { pressed[button] = Time.frameCount + 1; }
        internal static void Clear() { pressed.Clear(); }
    }

    public static class Random
    {
    }
}
