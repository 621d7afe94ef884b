// Stand-in for Unity's Input System (InputAction, InputActionReference), written from what the
// scripts call. No device is read: the host program presses actions and holds values on them, as the
// keyboard and mouse would. Not Unity's code.
using System;
using System.Collections.Generic;

namespace UnityEngine.InputSystem
{
    public class InputAction
    {
        static readonly List<InputAction> pressed = new List<InputAction>();
        object value;
        int pressedFrame = -1;

        public InputAction(string name = null) => this.name = name;
        public string name { get; }
        public bool enabled { get; private set; }
        public event Action<CallbackContext> performed;

        static InputAction() => Engine.FrameStarted += () =>
        {
            var presses = pressed.ToArray();
            pressed.Clear();
            foreach (var action in presses) action.Perform();
        };

        public void Enable() => enabled = true;
        public void Disable() => enabled = false;
        public T ReadValue<T>() where T : struct => enabled && value is T held ? held : default;
        public bool WasPressedThisFrame() => enabled && pressedFrame == Time.frameCount;

        /// <summary>Stand-in for a key or button: the press is taken at the start of the next frame.</summary>
        public void Press() => pressed.Add(this);

        /// <summary>Stand-in for a stick or the mouse: the value stays until it is released.</summary>
        public void Hold(Vector2 held) => value = held;
        public void Release() => value = null;

        void Perform()
        {
            if (!enabled) return;
            pressedFrame = Time.frameCount;
            performed?.Invoke(new CallbackContext(this));
        }

        public readonly struct CallbackContext
        {
            public CallbackContext(InputAction action) => this.action = action;
            public InputAction action { get; }
        }
    }

    public class InputActionReference : ScriptableObject
    {
        public InputAction action { get; private set; }
        public static InputActionReference Create(InputAction action) => new InputActionReference { action = action, name = action.name };
        public InputAction ToInputAction() => action;
    }
}
