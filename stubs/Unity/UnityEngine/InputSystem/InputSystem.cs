// Part of the engine stand-in (stubs/Unity): the Input System's keyboard and the InputValue of "send messages".
using System;

namespace UnityEngine.InputSystem
{
    public class ButtonControl
    {
        internal readonly KeyCode key;

        internal ButtonControl(KeyCode key) { this.key = key; }

        public bool wasPressedThisFrame => Input.GetKeyDown(key);
    }

    public sealed class KeyControl : ButtonControl
    {
        internal KeyControl(KeyCode key) : base(key) { }
    }

    // The stand-in always has a keyboard; its keys follow the console's `key` line.
    public sealed class Keyboard
    {
        public static Keyboard current { get; } = new Keyboard();

        public KeyControl enterKey { get; } = new KeyControl(KeyCode.Return);
        public KeyControl numpadEnterKey { get; } = new KeyControl(KeyCode.KeypadEnter);
        public KeyControl escapeKey { get; } = new KeyControl(KeyCode.Escape);
    }

    // The value a PlayerInput "send messages" callback (OnThrottle(InputValue) and the like) receives.
    public class InputValue
    {
        readonly object value;

        internal InputValue(object value) { this.value = value; }

        public TValue Get<TValue>() where TValue : struct => (TValue)Convert.ChangeType(value, typeof(TValue));
    }
}
