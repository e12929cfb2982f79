// Stand-in for the Unity engine (UnityEngine, UnityEngine.Rendering, UnityEngine.AddressableAssets):
// a plain stand-in with only the members that the plug-in, src/ and the example call. Nothing is
// rendered or simulated; objects, hierarchies, components and bundle assets are plain C# objects.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine.ResourceManagement.AsyncOperations;

namespace UnityEngine
{
    public class Object
    {
        private bool destroyed;

        public string name { get; set; }

        // As in the engine, an object tests false once it is null or destroyed.
        public static implicit operator bool(Object obj) => obj != null && !obj.destroyed;

        public static GameObject Instantiate(GameObject original, Transform parent)
        {
            var copy = Copy(original);
            copy.name = original.name + "(Clone)";
            copy.transform.parent = parent;
            return copy;
        }

        private static GameObject Copy(GameObject original)
        {
            var copy = new GameObject(original.name);
            foreach (var component in original.components.Skip(1))
                copy.Attach((Component)component.MemberwiseClone());
            for (int i = 0; i < original.transform.childCount; i++)
                Copy(original.transform.GetChild(i).gameObject).transform.parent = copy.transform;
            copy.SetActive(original.activeSelf);
            return copy;
        }

        /// <summary>
        /// Takes effect at once here, including detaching from the parent. Unity defers the actual
        /// destruction until the end of the current frame.
        /// </summary>
        public static void Destroy(Object obj)
        {
            obj.destroyed = true;
            if (obj is GameObject gameObject)
            {
                gameObject.transform.parent = null;
                foreach (var component in gameObject.GetComponentsInChildren<Component>(true))
                {
                    component.destroyed = true;
                    component.gameObject.destroyed = true;
                }
            }
        }
    }

    public class ScriptableObject : Object
    {
        // Runs the new object's Awake, as the engine does.
        public static T CreateInstance<T>() where T : ScriptableObject, new()
        {
            var instance = new T();
            typeof(T).GetMethod("Awake", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)?.Invoke(instance, null);
            return instance;
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;
    }

    public class MonoBehaviour : Component { }

    public class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();

        public GameObject(string name)
        {
            this.name = name;
            Attach(new Transform());
        }

        public Transform transform => (Transform)components[0];
        public bool activeSelf { get; private set; } = true;

        public void SetActive(bool value) => activeSelf = value;

        internal void Attach(Component component)
        {
            component.gameObject = this;
            components.Add(component);
        }

        public T AddComponent<T>() where T : Component, new()
        {
            var component = new T();
            Attach(component);
            return component;
        }

        public T GetComponent<T>() where T : class => components.OfType<T>().FirstOrDefault();

        // In hierarchy order: this object's components, then each child's, depth first.
        public T[] GetComponentsInChildren<T>(bool includeInactive) where T : class
        {
            var found = new List<T>();
            Collect(found, includeInactive);
            return found.ToArray();
        }

        private void Collect<T>(List<T> found, bool includeInactive) where T : class
        {
            if (!activeSelf && !includeInactive)
                return;
            found.AddRange(components.OfType<T>());
            for (int i = 0; i < transform.childCount; i++)
                transform.GetChild(i).gameObject.Collect(found, includeInactive);
        }
    }

    public class Transform : Component
    {
        private Transform parentTransform;
        private readonly List<Transform> children = new List<Transform>();

        public Transform parent
        {
            get => parentTransform;
            set
            {
                parentTransform?.children.Remove(this);
                parentTransform = value;
                value?.children.Add(this);
            }
        }

        public int childCount => children.Count;
        public Transform GetChild(int index) => children[index];
    }

    public class Renderer : Component
    {
        public Material sharedMaterial { get; set; }
        public Rendering.ShadowCastingMode shadowCastingMode { get; set; }
    }

    public class SkinnedMeshRenderer : Renderer
    {
        public Mesh sharedMesh { get; set; }
    }

    /// <summary>
    /// This stub has a parameterless constructor, which Unity's Material lacks: there it needs a
    /// shader or a material to copy.
    /// </summary>
    public class Material : Object
    {
        public Shader shader { get; set; }
    }

    public class Shader : Object { }
    public class Mesh : Object { }
    public class Sprite : Object { }
    public class AnimationCurve { }

    public struct Vector3
    {
        public float x, y, z;
        public Vector3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }
        public static Vector3 zero => new Vector3(0f, 0f, 0f);
    }

    // Reads the placeholder bundle: one asset a line, "<type> <path>", a prefab's line ending in the
    // bone chain it holds ("Tail/Tail.001"); lines starting with # are comments.
    public class AssetBundle
    {
        private readonly Dictionary<string, Object> assets = new Dictionary<string, Object>();

        public static AssetBundle LoadFromStream(Stream stream)
        {
            var bundle = new AssetBundle();
            using (var reader = new StreamReader(stream))
            {
                string line;
                while ((line = reader.ReadLine()) != null)
                {
                    var parts = line.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                    if (parts.Length < 2 || parts[0].StartsWith("#"))
                        continue;
                    var assetName = Path.GetFileNameWithoutExtension(parts[1].Replace('\\', '/'));
                    var asset = parts[0] == nameof(GameObject)
                        ? Prefab(parts.Length > 2 ? parts[2] : "")
                        : (Object)Activator.CreateInstance(typeof(Object).Assembly.GetType("UnityEngine." + parts[0], true));
                    asset.name = assetName;
                    bundle.assets[Normalize(parts[1])] = asset;
                }
            }
            return bundle;
        }

        private static GameObject Prefab(string chain)
        {
            var root = new GameObject(null);
            var parent = root.transform;
            foreach (var bone in chain.Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries))
            {
                var child = new GameObject(bone).transform;
                child.parent = parent;
                parent = child;
            }
            return root;
        }

        private static string Normalize(string path) => path.Replace('\\', '/').ToLowerInvariant();

        // By full path or by file name; the same object every time, null where the bundle has none.
        public T LoadAsset<T>(string name) where T : Object
        {
            var key = Normalize(name);
            return assets.Where(a => a.Key == key || Path.GetFileName(a.Key) == key).Select(a => a.Value).OfType<T>().FirstOrDefault();
        }
    }
}

namespace UnityEngine.Rendering
{
    public enum ShadowCastingMode { Off, On, TwoSided, ShadowsOnly }
}

namespace UnityEngine.AddressableAssets
{
    public static class Addressables
    {
        private static readonly Dictionary<object, Object> assets = new Dictionary<object, Object>();

        // The game's asset for that key: one object per key, named after it.
        public static AsyncOperationHandle<T> LoadAssetAsync<T>(object key) where T : Object, new()
        {
            // Any key yields a new object in this stub, whereas Addressables fails the load for a
            // key it has no asset for.
            if (!assets.TryGetValue(key, out var asset))
                assets[key] = asset = new T { name = key.ToString() };
            return new AsyncOperationHandle<T>((T)asset);
        }
    }
}

namespace UnityEngine.ResourceManagement.AsyncOperations
{
    public struct AsyncOperationHandle<T>
    {
        private readonly T result;
        public AsyncOperationHandle(T result) { this.result = result; }
        public T WaitForCompletion() => result;
    }
}
