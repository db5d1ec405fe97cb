// Stand-in for Unity (engine stand-in, see README.md): UnityEngine.InputSystem (actions, bindings, composites, phases, controls, devices, PlayerInput) driven by Engine.KeyDown/KeyUp.
using System;
using System.Collections.Generic;
using UnityEngine.InputSystem.Controls;

namespace UnityEngine.InputSystem
{
    public enum InputActionType { Value, Button }
    public enum InputActionPhase { Disabled, Waiting, Started, Performed, Canceled }

    public class InputControl
    {
        internal InputControl() { }
    }

    public class InputDevice : InputControl
    {
        internal InputDevice() { }
    }

    public class Keyboard : InputDevice
    {
        Keyboard() { }
        /// <summary>
        /// Never null here; in Unity, Keyboard.current is null when no keyboard is present.
        /// </summary>
        public static Keyboard current { get; } = new Keyboard();
    }

    /// <summary>Held controls and enabled actions; Engine applies the start's key presses through here.</summary>
    internal static class InputState
    {
        static readonly HashSet<string> held = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        internal static readonly List<InputAction> enabled = new List<InputAction>();
        static readonly Dictionary<string, InputControl> controls = new Dictionary<string, InputControl>(StringComparer.OrdinalIgnoreCase);
        static readonly Dictionary<string, int> scanCodes = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);

        static InputState()
        {
            // PC set-1 scan codes, so F1..F8 are 59..66.
            string[] rows = { "tab 15", "q 16", "w 17", "e 18", "i 23", "enter 28", "leftCtrl 29", "a 30", "s 31", "d 32", "g 34", "h 35",
                "leftShift 42", "x 45", "b 48", "f1 59", "f2 60", "f3 61", "f4 62", "f5 63", "f6 64", "f7 65", "f8 66",
                "upArrow 72", "leftArrow 75", "rightArrow 77", "downArrow 80" };
            foreach (var row in rows) { var p = row.Split(' '); scanCodes[p[0]] = int.Parse(p[1]); }
        }

        internal static bool IsHeld(string control) => held.Contains(control);

        internal static InputControl Control(string name)
        {
            if (controls.TryGetValue(name, out var c)) return c;
            if (name.EndsWith("Button", StringComparison.OrdinalIgnoreCase)) c = new ButtonControl();
            else
            {
                if (!scanCodes.TryGetValue(name, out var code)) scanCodes[name] = code = 0x100 + scanCodes.Count;
                c = new KeyControl(code);
            }
            return controls[name] = c;
        }

        internal static void Press(string control)
        {
            held.Add(control);
            var ctl = Control(control);
            foreach (var a in enabled.ToArray()) if (a.enabled && a.Binds(control)) a.OnPress(ctl);
        }

        internal static void Release(string control)
        {
            held.Remove(control);
            var ctl = Control(control);
            foreach (var a in enabled.ToArray()) if (a.enabled && a.Binds(control)) a.OnRelease(ctl);
        }

        internal static void Reset()
        {
            held.Clear();
            foreach (var a in enabled) a.phase = InputActionPhase.Disabled;
            enabled.Clear();
        }
    }

    public class InputAction
    {
        sealed class Composite
        {
            public string kind;
            public readonly List<(string part, string control)> parts = new List<(string, string)>();
            public bool Is2D => kind.Equals("2DVector", StringComparison.OrdinalIgnoreCase) || kind.Equals("Dpad", StringComparison.OrdinalIgnoreCase);
        }

        readonly List<string> direct = new List<string>();
        readonly List<Composite> composites = new List<Composite>();
        Vector2 lastVector;

        public InputAction(string name = null, InputActionType type = InputActionType.Value, string binding = null)
        {
            this.name = name;
            this.type = type;
            if (binding != null) AddBinding(binding);
        }

        public string name { get; }
        public InputActionType type { get; }
        public InputActionPhase phase { get; internal set; } = InputActionPhase.Disabled;
        public bool enabled => phase != InputActionPhase.Disabled;

        public event Action<CallbackContext> started;
        public event Action<CallbackContext> performed;
        public event Action<CallbackContext> canceled;

        public void Enable()
        {
            if (phase != InputActionPhase.Disabled) return;
            phase = InputActionPhase.Waiting;
            InputState.enabled.Add(this);
        }

        public void Disable()
        {
            // Unlike Unity, disabling an action that is started or performed fires no canceled
            // callback here.
            phase = InputActionPhase.Disabled;
            InputState.enabled.Remove(this);
        }

        static string ControlOf(string path) => path.Substring(path.LastIndexOf('/') + 1);

        /// <summary>A path such as "&lt;Keyboard&gt;/q" or "&lt;Mouse&gt;/leftButton".</summary>
        public void AddBinding(string path) => direct.Add(ControlOf(path));

        /// <summary>"2DVector" (parts Up, Down, Left, Right); parts of other composites count as plain bindings.</summary>
        public CompositeSyntax AddCompositeBinding(string composite)
        {
            var c = new Composite { kind = composite };
            composites.Add(c);
            return new CompositeSyntax(this, c);
        }

        internal void AddPart(object composite, string part, string path) => ((Composite)composite).parts.Add((part, ControlOf(path)));

        static bool Same(string a, string b) => string.Equals(a, b, StringComparison.OrdinalIgnoreCase);

        internal bool Binds(string control)
        {
            foreach (var d in direct) if (Same(d, control)) return true;
            foreach (var c in composites) foreach (var p in c.parts) if (Same(p.control, control)) return true;
            return false;
        }

        bool AnyHeld()
        {
            foreach (var d in direct) if (InputState.IsHeld(d)) return true;
            foreach (var c in composites) foreach (var p in c.parts) if (InputState.IsHeld(p.control)) return true;
            return false;
        }

        Vector2 Vector()
        {
            var v = Vector2.zero;
            foreach (var c in composites)
                if (c.Is2D)
                    foreach (var (part, control) in c.parts)
                        if (InputState.IsHeld(control))
                            switch (part.ToLowerInvariant())
                            {
                                case "up": v.y += 1f; break;
                                case "down": v.y -= 1f; break;
                                case "left": v.x -= 1f; break;
                                case "right": v.x += 1f; break;
                            }
            if (v.magnitude > 1f) v.Normalize();
            return v;
        }

        /// <summary>Vector2 of a 2DVector composite's held parts (zero without one); default while disabled or for another type.</summary>
        public T ReadValue<T>() where T : struct
        {
            // Any type but Vector2 reads default, so a float read of a pressed button gives 0
            // here, where Unity gives the button's value.
            if (!enabled || typeof(T) != typeof(Vector2)) return default;
            return (T)(object)Vector();
        }

        void Fire(Action<CallbackContext> handlers, InputControl control)
        {
            if (handlers == null) return;
            var ctx = new CallbackContext(control, phase);
            foreach (Action<CallbackContext> h in handlers.GetInvocationList())
            {
                try { h(ctx); }
                catch (Exception e) { Engine.LogException(e); }
            }
        }

        internal void OnPress(InputControl control)
        {
            if (phase == InputActionPhase.Waiting)
            {
                phase = InputActionPhase.Started;
                Fire(started, control);
                if (phase != InputActionPhase.Started) return;
                phase = InputActionPhase.Performed;
                lastVector = Vector();
                Fire(performed, control);
            }
            else if (phase == InputActionPhase.Performed) Refire(control);
        }

        internal void OnRelease(InputControl control)
        {
            if (phase != InputActionPhase.Started && phase != InputActionPhase.Performed) return;
            if (AnyHeld()) { Refire(control); return; }
            phase = InputActionPhase.Canceled;
            Fire(canceled, control);
            if (phase == InputActionPhase.Canceled) phase = InputActionPhase.Waiting;
        }

        /// <summary>A composite Value action fires performed again when its value changes.</summary>
        void Refire(InputControl control)
        {
            if (type == InputActionType.Button) return;
            var v = Vector();
            if (v == lastVector) return;
            lastVector = v;
            Fire(performed, control);
        }

        public struct CallbackContext
        {
            readonly InputControl m_Control;
            readonly InputActionPhase m_Phase;

            internal CallbackContext(InputControl control, InputActionPhase phase)
            {
                m_Control = control; m_Phase = phase;
            }

            public InputControl control => m_Control;
            public bool performed => m_Phase == InputActionPhase.Performed;
            public bool canceled => m_Phase == InputActionPhase.Canceled;
        }

        public struct CompositeSyntax
        {
            readonly InputAction action;
            readonly object composite;
            internal CompositeSyntax(InputAction action, object composite) { this.action = action; this.composite = composite; }

            /// <summary>Binds a part ("Up", "Down", "Left", "Right") to a control path; chains.</summary>
            public CompositeSyntax With(string name, string binding, string groups = null, string processors = null)
            {
                // The groups and processors arguments are ignored.
                action.AddPart(composite, name, binding);
                return this;
            }
        }
    }

    public class InputActionMap
    {
        readonly List<InputAction> m_Actions = new List<InputAction>();
        public InputActionMap(string name = null) { this.name = name; }

        public string name { get; }

        public InputAction AddAction(string name, InputActionType type = InputActionType.Value, string binding = null)
        {
            var a = new InputAction(name, type, binding);
            m_Actions.Add(a);
            return a;
        }

        public InputAction FindAction(string actionNameOrId, bool throwIfNotFound = false)
        {
            var a = m_Actions.Find(x => string.Equals(x.name, actionNameOrId, StringComparison.OrdinalIgnoreCase));
            if (a == null && throwIfNotFound) throw new ArgumentException("No action '" + actionNameOrId + "' in map '" + name + "'");
            return a;
        }

        public void Enable() { foreach (var a in m_Actions) a.Enable(); }
        public void Disable() { foreach (var a in m_Actions) a.Disable(); }
    }

    public class InputActionAsset : Object
    {
        readonly List<InputActionMap> m_Maps = new List<InputActionMap>();

        public InputActionMap AddActionMap(string name)
        {
            var map = new InputActionMap(name);
            m_Maps.Add(map);
            return map;
        }

        /// <summary>The first match over the maps; null when absent.</summary>
        public InputAction FindAction(string actionNameOrId, bool throwIfNotFound = false)
        {
            // Matches action names only; Unity also accepts the "map/action" form and action IDs.
            InputAction found = null;
            foreach (var m in m_Maps) if ((found = m.FindAction(actionNameOrId)) != null) break;
            if (found == null && throwIfNotFound) throw new ArgumentException("No action '" + actionNameOrId + "' in asset");
            return found;
        }

        public void Enable() { foreach (var m in m_Maps) m.Enable(); }
        public void Disable() { foreach (var m in m_Maps) m.Disable(); }
    }

    /// <summary>Enables its asset's actions in Start and disables them in OnDestroy; the start wires the Unity events itself.</summary>
    public class PlayerInput : MonoBehaviour
    {
        public InputActionAsset actions;
        public bool neverAutoSwitchControlSchemes;
        /// <summary>
        /// Always true and switches nothing; Unity returns whether the switch succeeded.
        /// </summary>
        public bool SwitchCurrentControlScheme(string controlScheme, params InputDevice[] devices) => true;

        /// <summary>
        /// Unity enables the actions in OnEnable and disables them in OnDisable; this stub uses
        /// Start and OnDestroy.
        /// </summary>
        void Start() { if (actions != null) actions.Enable(); }
        void OnDestroy() { if (actions != null) actions.Disable(); }
    }
}

namespace UnityEngine.InputSystem.Controls
{
    public class ButtonControl : InputControl
    {
        internal ButtonControl() { }
    }

    public class KeyControl : ButtonControl
    {
        internal KeyControl(int scanCode) { this.scanCode = scanCode; }
        /// <summary>The PC scan code: F1 is 59 ... F8 is 66.</summary>
        public int scanCode { get; }
    }
}
