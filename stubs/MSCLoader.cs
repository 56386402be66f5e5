// Stand-in for the MSCLoader mod loader (MSCLoader), not the real one: the Mod base class the loader
// calls, its console, and bundles read from the mod's assets folder, Assets/<mod ID>/.
using System;
using System.IO;
using UnityEngine;

namespace MSCLoader
{
    public abstract class Mod
    {
        public abstract string ID { get; }
        public abstract string Name { get; }
        public abstract string Author { get; }
        public abstract string Version { get; }
        public virtual bool UseAssetsFolder => false;

        public virtual void OnNewGame() { }
        public virtual void OnLoad() { }
        public virtual void OnSave() { }
    }

    public static class ModConsole
    {
        public static void Print(string text) { Console.WriteLine(text); }
        public static void Error(string text) { Console.Error.WriteLine("[mod error] " + text); }
    }

    public static class LoadAssets
    {
        /// <summary>The loader's assets folder, beside the program.</summary>
        public static string AssetsFolder = Path.Combine(AppContext.BaseDirectory, "Assets");

        public static AssetBundle LoadBundle(Mod mod, string bundleName)
        {
            var path = Path.Combine(AssetsFolder, mod.ID, bundleName);
            if (!File.Exists(path)) ModConsole.Error("No bundle " + path);
            return AssetBundle.LoadFromFile(path);
        }
    }
}
