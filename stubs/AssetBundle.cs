// Stand-in for Unity's AssetBundle. A real bundle is a binary built by the Unity editor; this one
// reads a plain text form instead, one asset a line ('#' starts a comment):
//   material NAME SHADER PROPERTY=VALUE ...   a Material whose shader has those float properties
//   prefab NAME MATERIAL ...                   a GameObject with one Renderer using those materials
// A file with any other line, or with no asset, is no bundle: LoadFromFile returns null.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;

namespace UnityEngine
{
    public class AssetBundle : Object
    {
        readonly List<Object> assets = new List<Object>();

        public static AssetBundle LoadFromFile(string path)
        {
            var bundle = new AssetBundle();
            var materials = new Dictionary<string, Material>();
            foreach (var line in File.ReadAllLines(path))
            {
                var words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
                if (words.Length == 0 || words[0].StartsWith("#")) continue;
                if (words.Length < 3) return null;
                if (words[0] == "material")
                {
                    var material = new Material { name = words[1], shader = new Shader { name = words[2] } };
                    foreach (var property in words.Skip(3))
                    {
                        var pair = property.Split('=');
                        if (pair.Length != 2 || !float.TryParse(pair[1], NumberStyles.Float, CultureInfo.InvariantCulture, out float value)) return null;
                        material.floats[pair[0]] = value;
                    }
                    materials[material.name] = material;
                    bundle.assets.Add(material);
                }
                else if (words[0] == "prefab")
                {
                    var prefab = new GameObject(words[1], false);
                    var renderer = prefab.AddComponent<Renderer>();
                    var shared = new List<Material>();
                    foreach (var name in words.Skip(2))
                    {
                        if (!materials.TryGetValue(name, out var material)) return null;
                        shared.Add(material);
                    }
                    renderer.sharedMaterials = shared.ToArray();
                    bundle.assets.Add(prefab);
                }
                else return null;
            }
            return bundle.assets.Count > 0 ? bundle : null;
        }

        public T LoadAsset<T>(string name) where T : Object => assets.OfType<T>().FirstOrDefault(a => a.name == name);

        public T[] LoadAllAssets<T>() where T : Object => assets.OfType<T>().ToArray();

        // true destroys the objects loaded from the bundle at once.
        public void Unload(bool unloadAllLoadedObjects)
        {
            if (unloadAllLoadedObjects)
                foreach (var asset in assets) asset.destroyed = true;
            destroyed = true;
        }
    }
}
