// A stand-in for Unity's API, not Unity: the Input System's actions and mouse, set by the host as a device would.
using System;

namespace UnityEngine.InputSystem
{
    public class InputAction
    {
        public struct CallbackContext
        {
            internal float Value;
            public T ReadValue<T>() where T : struct => (T)(object)Value;
        }

        public readonly string name;
        float _value;
        bool _enabled;
        public event Action<CallbackContext> started, performed, canceled;

        public InputAction(string name = null) { this.name = name; }

        public void Enable() => _enabled = true;
        public void Disable() { _enabled = false; _value = 0f; }
        public T ReadValue<T>() where T : struct => (T)(object)_value;

        /// <summary>
        /// The host's device: from 0 to a value starts and performs, a change performs, back to 0 cancels.
        /// </summary>
        public void Set(float value)
        {
            if (!_enabled || value == _value) { return; }
            float old = _value;
            _value = value;
            CallbackContext context = new() { Value = value };
            if (old == 0f) { started?.Invoke(context); }
            (value != 0f ? performed : canceled)?.Invoke(context);
        }
    }

    public class Mouse
    {
        public static Mouse current { get; } = new();
        public Controls.Vector2Control position { get; } = new();
    }
}

namespace UnityEngine.InputSystem.Controls
{
    public class Vector2Control
    {
        // Screen pixels, set by the host.
        public Vector2 value;
        public Vector2 ReadValue() => value;
    }
}
