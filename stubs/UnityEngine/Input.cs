// Stand-in for Unity's Input System: actions bound to keys, and a keyboard that the host presses.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.InputSystem
{
    public class InputAction
    {
        /// <summary>
        /// Empty here; Unity's context carries the action, its phase and its value.
        /// </summary>
        public struct CallbackContext { }

        internal static readonly List<InputAction> enabledActions = new List<InputAction>();
        readonly List<string> _keys = new List<string>();
        readonly Dictionary<string, string> _parts = new Dictionary<string, string>();

        public string name { get; }
        public bool enabled { get; private set; }
        public event Action<CallbackContext> performed;

        public InputAction(string name = null, string binding = null)
        {
            this.name = name;
            if (binding != null) AddBinding(binding);
        }

        public void AddBinding(string path) => _keys.Add(KeyOf(path));

        // "2DVector": up / down / left / right parts
        public CompositeSyntax AddCompositeBinding(string composite) => new CompositeSyntax(this);

        public struct CompositeSyntax
        {
            readonly InputAction _action;
            internal CompositeSyntax(InputAction action) { _action = action; }

            public CompositeSyntax With(string part, string path)
            {
                _action._parts[part.ToLowerInvariant()] = KeyOf(path);
                return this;
            }
        }

        static string KeyOf(string path) => path.Substring(path.LastIndexOf('/') + 1).ToLowerInvariant();

        public void Enable()
        {
            if (enabled) return;
            enabled = true;
            enabledActions.Add(this);
        }

        public void Disable()
        {
            enabled = false;
            enabledActions.Remove(this);
        }

        /// <summary>
        /// Reads only the direction parts, as a Vector2. Asking for any other type throws here,
        /// while Unity also reads plain button bindings.
        /// </summary>
        public TValue ReadValue<TValue>() where TValue : struct
        {
            bool Held(string part) => enabled && _parts.TryGetValue(part, out var key) && Keyboard.current.IsHeld(key);
            var v = new Vector2((Held("right") ? 1 : 0) - (Held("left") ? 1 : 0), (Held("up") ? 1 : 0) - (Held("down") ? 1 : 0));
            if (v.magnitude > 1) v = v * (1 / v.magnitude);
            return (TValue)(object)v;
        }

        internal void Press(string key)
        {
            if (_keys.Contains(key)) performed?.Invoke(new CallbackContext());
        }
    }

    public class InputActionMap
    {
        readonly List<InputAction> _actions = new List<InputAction>();

        public string name { get; }
        public InputActionMap(string name) { this.name = name; }

        public InputAction AddAction(string name, string binding = null)
        {
            var action = new InputAction(name, binding);
            _actions.Add(action);
            return action;
        }

        public void Enable() => _actions.ForEach(a => a.Enable());
        public void Disable() => _actions.ForEach(a => a.Disable());
    }

    // The host presses and releases keys by their Input System names (space, leftArrow, escape, a…);
    // the events reach the actions at the start of the next frame.
    public class Keyboard
    {
        /// <summary>
        /// Always present here; Unity's Keyboard.current is null when no keyboard is connected.
        /// </summary>
        public static Keyboard current { get; } = new Keyboard();

        readonly HashSet<string> _held = new HashSet<string>();
        readonly Queue<(string key, bool down)> _events = new Queue<(string, bool)>();

        public void Press(string key) => _events.Enqueue((key.ToLowerInvariant(), true));
        public void Release(string key) => _events.Enqueue((key.ToLowerInvariant(), false));
        public bool IsHeld(string key) => _held.Contains(key);

        internal void ReleaseAll()
        {
            _held.Clear();
            _events.Clear();
        }

        internal void Process()
        {
            while (_events.Count > 0)
            {
                var (key, down) = _events.Dequeue();
                if (!down) { _held.Remove(key); continue; }
                if (_held.Add(key))
                    foreach (var action in InputAction.enabledActions.ToList()) action.Press(key);
            }
        }
    }
}
