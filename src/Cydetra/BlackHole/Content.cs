/*
 * Loads the asset bundle stored as an embedded resource and fetches two prefabs and three sound
 * clips from it. Load returns early once both prefabs are set. Otherwise it copies the resource
 * into a byte array, loads the bundle if that hasn't been done, and reads each asset by path under
 * the shared folder. A missing resource, bundle or asset throws InvalidOperationException.
 */
using System;
using System.IO;
using Il2CppInterop.Runtime;
using UnityEngine;

namespace Cydetra.BlackHole
{
    /// <summary>
    /// Loads the mod's own asset bundle from memory. It is embedded in the DLL, so the mod is one
    /// self-contained file.
    /// </summary>
    internal static class Content
    {
        const string ResourceName = "Cydetra.BlackHole.blackhole.bundle";
        const string Folder = "assets/blackhole/";

        static AssetBundle _bundle;

        public static GameObject BlackHolePrefab { get; private set; }
        public static GameObject BeamPrefab { get; private set; }

        public static AudioClip Eat { get; private set; }
        public static AudioClip Spawn { get; private set; }
        public static AudioClip Lock { get; private set; }

        public static bool Loaded => BlackHolePrefab != null && BeamPrefab != null;

        public static void Load()
        {
            // Loaded checks only the prefabs, so the clips are not read again on later calls.
            if (Loaded) return;

            if (_bundle == null)
            {
                using var stream = typeof(Content).Assembly.GetManifestResourceStream(ResourceName)
                    ?? throw new InvalidOperationException("The black hole bundle is missing from the DLL.");
                using var buffer = new MemoryStream();
                // LoadFromMemory needs a byte array, so the whole stream is copied first.
                stream.CopyTo(buffer);

                _bundle = AssetBundle.LoadFromMemory(buffer.ToArray());
                if (_bundle == null) throw new InvalidOperationException("Unity refused to load the black hole bundle.");
                // The flag keeps Unity's sweep of unused assets from unloading the bundle.
                _bundle.hideFlags |= HideFlags.DontUnloadUnusedAsset;
            }

            BlackHolePrefab = Get<GameObject>("generated/blackhole.prefab");
            BeamPrefab = Get<GameObject>("generated/beam.prefab");
            Eat = Get<AudioClip>("audio/eat.wav");
            Spawn = Get<AudioClip>("audio/spawn.wav");
            Lock = Get<AudioClip>("audio/lock.wav");
        }

        static T Get<T>(string path) where T : UnityEngine.Object
        {
            // The full path is Folder + path, for example assets/blackhole/audio/eat.wav, and the
            // lookup is filtered by the Il2Cpp type of T.
            UnityEngine.Object asset = _bundle.LoadAsset(Folder + path, Il2CppType.Of<T>());
            if (asset == null) throw new InvalidOperationException("Missing asset in the black hole bundle: " + path);

            T cast = asset.Cast<T>();
            cast.hideFlags |= HideFlags.DontUnloadUnusedAsset;
            return cast;
        }
    }
}
