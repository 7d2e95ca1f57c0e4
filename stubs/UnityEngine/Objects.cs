// Stand-in for Unity's scene objects: Object (with the engine's "destroyed equals null" rule),
// GameObject, Component, Transform and the behaviours. Every live GameObject is kept in one
// scene list, which the stand-in physics searches.
using Il2CppInterop.Runtime.InteropTypes;

namespace UnityEngine;

[Flags]
public enum HideFlags { None = 0, DontUnloadUnusedAsset = 32 }

public class Object : Il2CppObjectBase
{
    static int _nextId;
    int _id = Interlocked.Increment(ref _nextId);

    public string name { get; set; } = "";
    public HideFlags hideFlags { get; set; }

    public int GetInstanceID() => _id;

    internal bool Alive => !WasCollected;

    public static implicit operator bool(Object o) => o is not null && o.Alive;
    public static bool operator ==(Object a, Object b)
    {
        bool aNull = a is null || !a.Alive, bNull = b is null || !b.Alive;
        return aNull || bNull ? aNull && bNull : ReferenceEquals(a, b);
    }
    public static bool operator !=(Object a, Object b) => !(a == b);

    /// <summary>
    /// Destruction here takes effect at once, so the object equals null as soon as the call
    /// returns. Unity delays the actual destruction until after the current Update loop.
    /// </summary>
    public static void Destroy(Object obj)
    {
        if (obj is GameObject go) go.DestroyTree();
        else if (obj is Component c) c.gameObject.Remove(c);
        else if (obj is not null) obj.WasCollected = true;
    }

    internal void MarkDestroyed() => WasCollected = true;

    /// <summary>Every live component of type T in the scene.</summary>
    public static T[] FindObjectsOfType<T>() where T : Component =>
        GameObject.Scene.SelectMany(g => g.Own<T>()).ToArray();

    /// <summary>
    /// Only a GameObject can be cloned in this stub; any other Object throws NotSupportedException.
    /// Unity also instantiates components, together with their GameObject, and assets.
    /// </summary>
    public static T Instantiate<T>(T original) where T : Object =>
        original is GameObject go ? (T)(Object)go.CloneTree(null) : throw new NotSupportedException();

    public static GameObject Instantiate(GameObject original, Vector3 position, Quaternion rotation)
    {
        GameObject copy = Instantiate(original);
        copy.transform.SetPositionAndRotation(position, rotation);
        return copy;
    }

    /// <summary>A copy with a fresh identity and native pointer.</summary>
    internal Object CloneObject()
    {
        // The copy keeps the original's name unchanged, unlike Unity, which appends "(Clone)" to
        // the name of an instantiated object.
        var copy = (Object)MemberwiseClone();
        copy._id = Interlocked.Increment(ref _nextId);
        copy.Pointer = NextPointer();
        return copy;
    }
}

public sealed class GameObject : Object
{
    internal static readonly List<GameObject> Scene = new();

    List<Component> _components = new();
    bool _active = true;

    public GameObject(string name)
    {
        this.name = name;
        transform = new Transform();
        Attach(transform);
        Scene.Add(this);
    }

    GameObject() { }

    public Transform transform { get; private set; }
    public int layer { get; set; }
    public bool activeSelf => _active;
    public bool activeInHierarchy => _active && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);
    public void SetActive(bool value) => _active = value;
    public GameObject gameObject => this;

    public T AddComponent<T>() where T : Component, new() => (T)Attach(new T());

    internal Component AddComponentOfType(Type type) => Attach((Component)Activator.CreateInstance(type)!);

    Component Attach(Component c)
    {
        c.gameObject = this;
        _components.Add(c);
        return c;
    }

    internal void Remove(Component c)
    {
        _components.Remove(c);
        c.MarkDestroyed();
    }

    public T GetComponent<T>() where T : Component => Own<T>().FirstOrDefault();

    internal IEnumerable<T> Own<T>() where T : Component => _components.OfType<T>().Where(c => !c.WasCollected);

    public T[] GetComponentsInChildren<T>(bool includeInactive = false) where T : Component =>
        transform.Walk().Where(t => includeInactive || t.gameObject.activeInHierarchy)
            .SelectMany(t => t.gameObject._components.OfType<T>()).ToArray();

    internal void DestroyTree()
    {
        foreach (Transform child in transform.Children.ToList()) child.gameObject.DestroyTree();
        transform.parent?.Children.Remove(transform);
        foreach (Component c in _components) c.MarkDestroyed();
        MarkDestroyed();
        Scene.Remove(this);
    }

    internal GameObject CloneTree(Transform parent)
    {
        var copy = (GameObject)CloneObject();
        copy._components = new List<Component>();
        foreach (Component c in _components)
        {
            Component cc = c.CloneComponent();
            copy.Attach(cc);
            if (cc is Transform t) copy.transform = t;
        }
        copy.transform.Children.Clear();
        copy.transform.parent = parent;
        parent?.Children.Add(copy.transform);
        foreach (Transform child in transform.Children) child.gameObject.CloneTree(copy.transform);
        Scene.Add(copy);
        return copy;
    }
}

public class Component : Object
{
    public GameObject gameObject { get; internal set; }
    public Transform transform => gameObject.transform;

    public T GetComponent<T>() where T : Component => gameObject.GetComponent<T>();

    public T GetComponentInParent<T>() where T : Component
    {
        for (Transform t = transform; t != null; t = t.parent)
        {
            T found = t.gameObject.GetComponent<T>();
            if (found != null) return found;
        }
        return null;
    }

    public T[] GetComponentsInChildren<T>(bool includeInactive = false) where T : Component =>
        gameObject.GetComponentsInChildren<T>(includeInactive);

    internal virtual Component CloneComponent() => (Component)CloneObject();
}

public class Behaviour : Component
{
    public bool enabled { get; set; } = true;
}

public class MonoBehaviour : Behaviour { }

public sealed class Transform : Component
{
    internal List<Transform> Children = new();
    Transform _parent;

    public Vector3 localPosition { get; set; }
    public Quaternion localRotation { get; set; } = Quaternion.identity;
    public Vector3 localScale { get; set; } = Vector3.one;

    public Transform parent { get => _parent; internal set => _parent = value; }

    public Vector3 position
    {
        get => _parent == null ? localPosition : _parent.TransformPoint(localPosition);
        set => localPosition = _parent == null ? value : _parent.InverseTransformPoint(value);
    }

    public Quaternion rotation
    {
        get => _parent == null ? localRotation : _parent.rotation * localRotation;
        set => localRotation = _parent == null ? value : Quaternion.Inverse(_parent.rotation) * value;
    }

    public Vector3 lossyScale => _parent == null ? localScale : Vector3.Scale(_parent.lossyScale, localScale);

    public Vector3 forward => rotation * Vector3.forward;
    public Vector3 up => rotation * Vector3.up;
    public Vector3 right => rotation * Vector3.right;

    public Vector3 TransformPoint(Vector3 p)
    {
        Vector3 local = localPosition + localRotation * Vector3.Scale(localScale, p);
        return _parent == null ? local : _parent.TransformPoint(local);
    }

    public Vector3 InverseTransformPoint(Vector3 world)
    {
        Vector3 p = _parent == null ? world : _parent.InverseTransformPoint(world);
        Vector3 q = Quaternion.Inverse(localRotation) * (p - localPosition);
        return new Vector3(q.x / localScale.x, q.y / localScale.y, q.z / localScale.z);
    }

    public void SetPositionAndRotation(Vector3 p, Quaternion r)
    {
        position = p;
        rotation = r;
    }

    public void SetParent(Transform newParent, bool worldPositionStays)
    {
        Vector3 p = position, s = lossyScale;
        Quaternion r = rotation;
        _parent?.Children.Remove(this);
        _parent = newParent;
        newParent?.Children.Add(this);
        if (!worldPositionStays) return;
        rotation = r;
        position = p;
        Vector3 ps = newParent == null ? Vector3.one : newParent.lossyScale;
        localScale = new Vector3(s.x / ps.x, s.y / ps.y, s.z / ps.z);
    }

    public bool IsChildOf(Transform other)
    {
        for (Transform t = this; t != null; t = t._parent)
            if (ReferenceEquals(t, other)) return true;
        return false;
    }

    /// <summary>
    /// Only direct children are matched, by exact name, in this stub. Unity also accepts a
    /// slash-separated path that reaches deeper descendants.
    /// </summary>
    public Transform Find(string childName) => Children.FirstOrDefault(c => c.gameObject.name == childName);

    internal IEnumerable<Transform> Walk()
    {
        yield return this;
        foreach (Transform child in Children)
            foreach (Transform t in child.Walk()) yield return t;
    }

    internal override Component CloneComponent()
    {
        var copy = (Transform)base.CloneComponent();
        copy.Children = new List<Transform>();
        return copy;
    }
}
