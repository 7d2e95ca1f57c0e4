// Stand-in for Unity's AssetBundle. The stand-in bundle is plain text: a line "Type path" starts
// an asset (GameObject or AudioClip), and each indented line under a GameObject adds a child
// "Name Component Component ..." with the named UnityEngine components. Lines starting with #
// are comments. Loaded prefabs are assets and stay out of the scene until instantiated.
using System.Text;

namespace UnityEngine;

public sealed class AssetBundle : Object
{
    readonly Dictionary<string, Object> _assets = new(StringComparer.OrdinalIgnoreCase);

    /// <summary>Parses a bundle; returns null when the data is not a bundle.</summary>
    public static AssetBundle LoadFromMemory(byte[] binary)
    {
        var bundle = new AssetBundle();
        GameObject current = null;
        foreach (string raw in Encoding.UTF8.GetString(binary).Split('\n'))
        {
            string line = raw.TrimEnd('\r');
            if (line.Trim().Length == 0 || line.TrimStart().StartsWith('#')) continue;
            string[] parts = line.Trim().Split(' ', StringSplitOptions.RemoveEmptyEntries);
            if (char.IsWhiteSpace(line[0]))
            {
                if (current == null) return null;
                var child = new GameObject(parts[0]);
                child.transform.SetParent(current.transform, false);
                foreach (string component in parts.Skip(1))
                {
                    Type type = typeof(Object).Assembly.GetType("UnityEngine." + component);
                    if (type == null || !typeof(Component).IsAssignableFrom(type)) return null;
                    child.AddComponentOfType(type);
                }
                GameObject.Scene.Remove(child);
                continue;
            }
            if (parts.Length != 2) return null;
            Object asset = parts[0] switch
            {
                "GameObject" => current = new GameObject(Path.GetFileNameWithoutExtension(parts[1])),
                "AudioClip" => new AudioClip { name = Path.GetFileNameWithoutExtension(parts[1]) },
                _ => null,
            };
            if (asset == null) return null;
            if (asset is GameObject go) GameObject.Scene.Remove(go);
            bundle._assets[parts[1]] = asset;
        }
        return bundle._assets.Count == 0 ? null : bundle;
    }

    public Object LoadAsset(string name, Il2CppSystem.Type type) =>
        _assets.TryGetValue(name, out Object asset) && type.Managed.IsInstanceOfType(asset) ? asset : null;
}
