// Stand-in for Il2CppInterop, the bridge the game's Il2Cpp objects are seen through: the object
// base with its native pointer and collected flag, casts, type handles and reference arrays.
namespace Il2CppInterop.Runtime.InteropTypes
{
    public class Il2CppObjectBase
    {
        static long _nextPointer = 0x10000;

        /// <summary>Stands for the native object's address; unique per object.</summary>
        public IntPtr Pointer { get; internal set; } = NextPointer();

        internal static IntPtr NextPointer() => new IntPtr(Interlocked.Add(ref _nextPointer, 16));

        /// <summary>True once the native object is gone.</summary>
        public bool WasCollected { get; protected set; }

        public T Cast<T>() where T : Il2CppObjectBase =>
            TryCast<T>() ?? throw new InvalidCastException($"{GetType().Name} is not a {typeof(T).Name}");

        public T TryCast<T>() where T : Il2CppObjectBase => this as T;
    }
}

namespace Il2CppInterop.Runtime.InteropTypes.Arrays
{
    public sealed class Il2CppReferenceArray<T> where T : class
    {
        readonly T[] _items;
        public Il2CppReferenceArray(long size) => _items = new T[size];
        public int Length => _items.Length;
        public T this[int index] { get => _items[index]; set => _items[index] = value; }
    }
}

namespace Il2CppInterop.Runtime
{
    public static class Il2CppType
    {
        public static Il2CppSystem.Type Of<T>() => new(typeof(T));
    }
}

namespace Il2CppSystem
{
    /// <summary>A type handle as the game's runtime sees it.</summary>
    public sealed class Type
    {
        public Type(System.Type managed) => Managed = managed;
        public System.Type Managed { get; }
    }
}
