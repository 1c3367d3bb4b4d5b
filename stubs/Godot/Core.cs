// Stand-in for the Godot engine (Godot 4 with C# can't be had here): objects, signals, names,
// variants and resources, with GodotSharp 4.4.1's names, only what the game calls.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace Godot
{
    public enum Error
    {
        Ok,
    }

    public enum PropertyHint
    {
        None,
        Range,
        MultilineText,
    }

    public sealed class ExportAttribute : Attribute
    {
        public ExportAttribute(PropertyHint hint = PropertyHint.None, string hintString = "")
        {
        }
    }

    public sealed class ExportGroupAttribute : Attribute
    {
        public ExportGroupAttribute(string name, string prefix = "")
        {
        }
    }

    public sealed class SignalAttribute : Attribute
    {
    }

    public class GodotObject
    {
        private readonly Dictionary<string, List<Callable>> _connections = new();

        /// <summary>
        /// The flags are ignored, and the same callable can be added twice and then runs twice per
        /// emit. Godot refuses a connection that already exists unless it is reference counted.
        /// </summary>
        public Error Connect(StringName signal, Callable callable, uint flags = 0)
        {
            if (!_connections.TryGetValue(signal, out List<Callable> callables))
            {
                _connections[signal] = callables = new List<Callable>();
            }
            callables.Add(callable);
            return Error.Ok;
        }

        public Error EmitSignal(StringName signal, params Variant[] args)
        {
            if (_connections.TryGetValue(signal, out List<Callable> callables))
            {
                foreach (Callable callable in callables.ToList())
                {
                    callable.Call(args);
                }
            }
            return Error.Ok;
        }

        // Sets a script's [Export] field, as a scene file does.
        public void Set(StringName property, Variant value)
        {
            // Only a non-public field declared on the object's own class is set, and a name
            // matching none throws here. Godot's Set ignores a property name the object lacks.
            GetType().GetField(property, BindingFlags.Instance | BindingFlags.NonPublic).SetValue(this, value.Obj);
        }

        // The C# events of engine signals are connections to the same signal as Connect makes.
        internal void AddHandler(StringName signal, Delegate handler)
        {
            Connect(signal, new Callable(handler));
        }

        internal void RemoveHandler(StringName signal, Delegate handler)
        {
            _connections[signal].RemoveAll(callable => Equals(callable.Delegate, handler));
        }
    }

    public readonly struct Callable
    {
        public Callable(GodotObject target, StringName method)
        {
            Target = target;
            Method = method;
            Delegate = null;
        }

        internal Callable(Delegate handler)
        {
            Target = null;
            Method = null;
            Delegate = handler;
        }

        public GodotObject Target { get; }
        public StringName Method { get; }
        public Delegate Delegate { get; }

        public Variant Call(params Variant[] args)
        {
            object[] values = args.Select(arg => arg.Obj).ToArray();
            if (Delegate != null)
            {
                Delegate.DynamicInvoke(values);
            }
            else
            {
                Target.GetType().GetMethod(Method, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).Invoke(Target, values);
            }
            return default;
        }
    }

    public sealed class StringName
    {
        private readonly string _name;

        public StringName(string name)
        {
            _name = name;
        }

        public static implicit operator StringName(string from) => new StringName(from);
        public static implicit operator string(StringName from) => from?._name;
        public static bool operator ==(StringName left, StringName right) => (string)left == (string)right;
        public static bool operator !=(StringName left, StringName right) => !(left == right);
        public override bool Equals(object obj) => obj is StringName other && other._name == _name;
        public override int GetHashCode() => _name.GetHashCode();
        public override string ToString() => _name;
    }

    public readonly struct Variant
    {
        private Variant(object value)
        {
            Obj = value;
        }

        public object Obj { get; }

        public GodotObject AsGodotObject() => (GodotObject)Obj;
        public Vector3 AsVector3() => (Vector3)Obj;

        public static implicit operator Variant(GodotObject from) => new Variant(from);
        public static implicit operator Variant(string from) => new Variant(from);
        public static implicit operator Variant(StringName from) => new Variant(from);
        public static implicit operator Variant(float from) => new Variant(from);
        public static implicit operator Variant(Vector3 from) => new Variant(from);
        public static implicit operator Variant(Color from) => new Variant(from);
    }

    public static class GD
    {
        public static void Print(string what)
        {
            Console.WriteLine(what);
        }
    }

    public static class Time
    {
        // The simulated clock: each frame that SceneTree.Step runs is 1/60 s.
        public static ulong GetTicksMsec() => SceneTree.Frames * 1000 / 60;
    }

    public class Resource : GodotObject
    {
        internal static readonly Dictionary<string, Resource> Loaded = new();
        private string _resourcePath = "";

        // Setting a path registers the resource there, as a file at that res:// path.
        public string ResourcePath
        {
            get => _resourcePath;
            set => Loaded[_resourcePath = value] = this;
        }
    }

    public class PackedScene : Resource
    {
        private readonly Func<Node> _build;

        // Stand-in only: what a .tscn file holds, as a function that builds the node tree.
        public PackedScene(Func<Node> build)
        {
            _build = build;
        }

        public Node Instantiate() => _build();
        public T Instantiate<T>() where T : class => (T)(object)_build();
    }
}

namespace Godot.Collections
{
    public sealed class Dictionary
    {
        private readonly System.Collections.Generic.Dictionary<object, Variant> _items = new();

        public Variant this[Variant key]
        {
            get => _items[key.Obj];
            set => _items[key.Obj] = value;
        }

        public int Count => _items.Count;
    }
}
