// Stand-in for the Godot engine (Godot 4 with C# can't be had here): input, input events, the
// window mode and the UI nodes. Nothing is drawn.
using System;
using System.Collections.Generic;

namespace Godot
{
    public enum Key
    {
        Escape = 4194305,
    }

    public enum MouseButton
    {
        Left = 1,
    }

    public class InputEvent : Resource
    {
    }

    public class InputEventKey : InputEvent
    {
        public bool Pressed { get; set; }
        public Key Keycode { get; set; }
    }

    public class InputEventMouseButton : InputEvent
    {
        public bool Pressed { get; set; }
        public MouseButton ButtonIndex { get; set; }
    }

    public static class Input
    {
        internal static Vector2 MousePosition;
        private static readonly HashSet<string> _pressed = new();

        /// <summary>
        /// The strength is dropped: any pressed action counts as 1 in GetVector, which also ignores
        /// its deadzone. Godot keeps the given strength and applies the deadzone.
        /// </summary>
        public static void ActionPress(StringName action, float strength = 1)
        {
            _pressed.Add(action);
        }

        public static void ActionRelease(StringName action)
        {
            _pressed.Remove(action);
        }

        public static bool IsActionPressed(StringName action, bool exactMatch = false) => _pressed.Contains(action);

        // Pressed actions pull the vector toward their side; its length is at most 1.
        public static Vector2 GetVector(StringName negativeX, StringName positiveX, StringName negativeY, StringName positiveY, float deadzone = -1)
        {
            var vector = new Vector2(Strength(positiveX) - Strength(negativeX), Strength(positiveY) - Strength(negativeY));
            float scale = MathF.Min(1, 1 / vector.Length());
            return new Vector2(vector.X * scale, vector.Y * scale);
        }

        public static void WarpMouse(Vector2 position)
        {
            MousePosition = position;
        }

        public static void ParseInputEvent(InputEvent @event)
        {
            SceneTree.Main.PushInput(@event);
        }

        internal static void Reset()
        {
            _pressed.Clear();
            MousePosition = new Vector2(0, 0);
        }

        private static float Strength(StringName action) => IsActionPressed(action) ? 1 : 0;
    }

    public static class DisplayServer
    {
        public enum WindowMode
        {
            Windowed = 0,
            Fullscreen = 3,
        }

        private static WindowMode _mode;

        public static WindowMode WindowGetMode(int windowId = 0) => _mode;

        public static void WindowSetMode(WindowMode mode, int windowId = 0)
        {
            _mode = mode;
        }
    }

    public class CanvasItem : Node
    {
        public bool Visible { get; set; } = true;

        public bool IsVisibleInTree()
        {
            return Visible && GetParent() switch
            {
                CanvasItem item => item.IsVisibleInTree(),
                CanvasLayer layer => layer.Visible,
                _ => true,
            };
        }
    }

    public class Control : CanvasItem
    {
    }

    public class Label : Control
    {
        public string Text { get; set; } = "";
    }

    public class BaseButton : Control
    {
        public event Action Pressed
        {
            add => AddHandler(SignalName.Pressed, value);
            remove => RemoveHandler(SignalName.Pressed, value);
        }

        public class SignalName
        {
            public static readonly StringName Pressed = "pressed";
        }
    }

    public class Button : BaseButton
    {
    }

    public class CanvasLayer : Node
    {
        public bool Visible { get; set; } = true;
    }
}
