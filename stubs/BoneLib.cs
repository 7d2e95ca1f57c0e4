// Stand-in for BoneLib: the player's rig, head and hands that the host fills in, the level
// unload hook, and BoneMenu pages whose elements the host can press, toggle and step.
using UnityEngine;

namespace BoneLib
{
    public static class Player
    {
        public static Il2CppSLZ.Marrow.RigManager RigManager { get; set; }
        public static Transform Head { get; set; }
        public static Il2CppSLZ.Marrow.Hand LeftHand { get; set; }
        public static Il2CppSLZ.Marrow.Hand RightHand { get; set; }
    }

    public static class Hooking
    {
        public static event Action OnLevelUnloaded;

        /// <summary>The host's part: called when the level unloads.</summary>
        public static void UnloadLevel() => OnLevelUnloaded?.Invoke();
    }
}

namespace BoneLib.BoneMenu
{
    public abstract class Element
    {
        protected Element(string name, Color color)
        {
            ElementName = name;
            ElementColor = color;
        }

        public string ElementName { get; }
        public Color ElementColor { get; }
    }

    public sealed class FunctionElement : Element
    {
        readonly Action _action;
        internal FunctionElement(string name, Color color, Action action) : base(name, color) => _action = action;
        public void Press() => _action();
    }

    public sealed class BoolElement : Element
    {
        readonly Action<bool> _callback;
        internal BoolElement(string name, Color color, bool value, Action<bool> callback) : base(name, color)
        {
            Value = value;
            _callback = callback;
        }

        public bool Value { get; private set; }

        public void Toggle()
        {
            Value = !Value;
            _callback(Value);
        }
    }

    public sealed class FloatElement : Element
    {
        readonly float _step, _min, _max;
        readonly Action<float> _callback;

        internal FloatElement(string name, Color color, float value, float step, float min, float max, Action<float> callback)
            : base(name, color)
        {
            Value = value;
            (_step, _min, _max, _callback) = (step, min, max, callback);
        }

        public float Value { get; private set; }

        public void Increase() => Change(_step);
        public void Decrease() => Change(-_step);

        void Change(float by)
        {
            Value = Mathf.Clamp(Value + by, _min, _max);
            _callback(Value);
        }
    }

    public sealed class EnumElement : Element
    {
        readonly Action<Enum> _callback;
        internal EnumElement(string name, Color color, Enum value, Action<Enum> callback) : base(name, color)
        {
            Value = value;
            _callback = callback;
        }

        public Enum Value { get; private set; }

        /// <summary>Moves to the next value, wrapping round.</summary>
        public void Press()
        {
            Array values = Enum.GetValues(Value.GetType());
            Value = (Enum)values.GetValue((Array.IndexOf(values, Value) + 1) % values.Length);
            _callback(Value);
        }
    }

    public sealed class Page
    {
        public static Page Root { get; } = new("Root", new Color(1, 1, 1));

        Page(string name, Color color)
        {
            Name = name;
            Color = color;
        }

        public string Name { get; }
        public Color Color { get; }
        public List<Element> Elements { get; } = new();
        public List<Page> Pages { get; } = new();

        /// <summary>
        /// maxElements and createLink are ignored here, so no link to the new page is added to this
        /// page's Elements; in BoneLib, a true createLink puts a link element on the parent page.
        /// </summary>
        public Page CreatePage(string name, Color color, int maxElements, bool createLink)
        {
            var page = new Page(name, color);
            Pages.Add(page);
            return page;
        }

        public FunctionElement CreateFunction(string name, Color color, Action action) => Add(new FunctionElement(name, color, action));
        public BoolElement CreateBool(string name, Color color, bool value, Action<bool> callback) =>
            Add(new BoolElement(name, color, value, callback));
        public EnumElement CreateEnum(string name, Color color, Enum value, Action<Enum> callback) =>
            Add(new EnumElement(name, color, value, callback));
        public FloatElement CreateFloat(string name, Color color, float value, float step, float min, float max,
            Action<float> callback) => Add(new FloatElement(name, color, value, step, min, max, callback));

        T Add<T>(T element) where T : Element
        {
            Elements.Add(element);
            return element;
        }
    }
}
