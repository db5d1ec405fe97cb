// Stand-in for Unity (engine stand-in, see README.md): the frame loop and the start-only Engine API (used by the start only), plus Time, Input, KeyCode, Application, Screen, Debug, Camera.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    /// <summary>The stand-in's own API, for the start only: scenes, frames, keys and pointer.</summary>
    public static class Engine
    {
        /// <summary>What Application.persistentDataPath returns; set it before any script reads it.</summary>
        public static string DataPath { get; set; } = Path.Combine(Path.GetTempPath(), "unity-standin", "persistent");
        public const float TextLineHeight = 20f;

        static readonly Dictionary<string, Action> builders = new Dictionary<string, Action>();
        internal static readonly List<GameObject> allObjects = new List<GameObject>();       // live, creation order
        internal static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>(); // live, creation order
        static readonly List<Object> destroyQueue = new List<Object>();
        static readonly List<(string control, bool down)> pendingInput = new List<(string, bool)>();
        internal static long frameNo;
        internal static long ticks;
        static bool inFrame;

        /// <summary>Registers the code that builds a scene; SceneManager.LoadScene(name) runs it.</summary>
        public static void RegisterScene(string name, Action build) => builders[name] = build;
        internal static Action Builder(string name) => builders.TryGetValue(name, out var b) ? b : null;

        /// <summary>One frame: key downs, Start, FixedUpdate, Update, OnGUI, key ups, destroys, Time.time += 0.02.</summary>
        public static void Frame()
        {
            frameNo++;
            inFrame = true;
            try
            {
                Input.downThisFrame.Clear();
                ApplyInput(true);
                var snap = behaviours.ToArray();
                foreach (var b in snap)
                    if (!b.started && b.bornFrame < frameNo && Runnable(b)) { b.started = true; SendMessage(b, Msg.Start); }
                foreach (var m in new[] { Msg.FixedUpdate, Msg.Update, Msg.OnGUI })
                    foreach (var b in snap)
                        if (b.started && Messages(b.GetType())[(int)m] != null && Runnable(b)) SendMessage(b, m);
                ApplyInput(false);
                ProcessDestroyQueue();
                ticks++;
            }
            finally { inFrame = false; }
        }

        /// <summary>Queues a press of a binding control name ("w", "f1", "enter", "leftShift", "leftButton", ...) for the next Frame.</summary>
        public static void KeyDown(string control) => pendingInput.Add((control, true));
        public static void KeyUp(string control) => pendingInput.Add((control, false));
        public static void SetPointer(float x, float y) => Input.pointer = new Vector3(x, y, 0f);

        /// <summary>Adds a method without arguments to a one-argument event, as Unity's inspector allows; Instantiate rebinds it like any listener.</summary>
        public static void AddVoidListener<T0>(UnityEvent<T0> unityEvent, UnityAction call) => unityEvent.AddVoidListener(call);

        /// <summary>Destroys everything at once (OnDestroy runs) and forgets scenes, selection, keys, enabled actions and time.</summary>
        public static void Reset()
        {
            for (int round = 0; round < 5 && allObjects.Count > 0; round++)
            {
                foreach (var go in allObjects.ToArray()) if (go.rt.m_Parent == null) QueueDestroy(go);
                ProcessDestroyQueue();
            }
            foreach (var go in allObjects) { go.isDestroyed = true; foreach (var c in go.components) c.isDestroyed = true; }
            allObjects.Clear();
            behaviours.Clear();
            destroyQueue.Clear();
            pendingInput.Clear();
            SceneManager.ResetScenes();
            EventSystem.ResetAll();
            Input.downThisFrame.Clear();
            Input.pointer = Vector3.zero;
            InputState.Reset();
            ticks = 0;
            frameNo = 0;
        }

        // ---- internals ----

        internal enum Msg { Awake, Start, FixedUpdate, Update, OnGUI, OnDestroy }
        static readonly string[] msgNames = Enum.GetNames(typeof(Msg));
        static readonly Dictionary<Type, MethodInfo[]> msgCache = new Dictionary<Type, MethodInfo[]>();

        /// <summary>The message methods of a behaviour type, private or public, the most derived one winning.</summary>
        static MethodInfo[] Messages(Type type)
        {
            lock (msgCache)
            {
                if (msgCache.TryGetValue(type, out var found)) return found;
                found = new MethodInfo[msgNames.Length];
                for (int i = 0; i < msgNames.Length; i++)
                    for (var t = type; t != null && t != typeof(MonoBehaviour); t = t.BaseType)
                    {
                        var m = t.GetMethod(msgNames[i], BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null);
                        if (m != null && !m.IsAbstract && !m.ContainsGenericParameters) { found[i] = m; break; }
                    }
                return msgCache[type] = found;
            }
        }

        internal static void SendMessage(Component c, Msg msg)
        {
            if (!(c is MonoBehaviour)) return;
            var m = Messages(c.GetType())[(int)msg];
            if (m == null) return;
            try { m.Invoke(c, BindingFlags.DoNotWrapExceptions, null, null, null); }
            catch (Exception e) { LogException(e); }
        }

        internal static void LogException(Exception e)
        {
            while (e is TargetInvocationException t && t.InnerException != null) e = t.InnerException;
            Debug.Log(e.GetType().FullName + ": " + e.Message + "\n" + e.StackTrace);
        }

        /// <summary>Behaviours queued for destroy (or under a queued object) get no more messages.</summary>
        static bool Runnable(MonoBehaviour b)
        {
            if (b.isDestroyed || b.pendingDestroy || !b.isActiveAndEnabled) return false;
            for (Transform t = b.go.rt; t != null; t = t.m_Parent) if (t.go.pendingDestroy) return false;
            return true;
        }

        internal static void Attach(Component c, GameObject go)
        {
            c.go = go;
            go.components.Add(c);
            if (c is MonoBehaviour mb) { mb.bornFrame = inFrame ? frameNo : -1; behaviours.Add(mb); }
            c.OnAttached();
        }

        /// <summary>All objects, depth-first, scene by scene (loaded scenes, then DontDestroyOnLoad, then objects of no scene).</summary>
        internal static IEnumerable<GameObject> HierarchyOrder()
        {
            foreach (var scene in SceneManager.AllScenes())
                foreach (var root in scene.roots.ToArray())
                    foreach (var go in Subtree(root)) yield return go;
        }

        internal static List<GameObject> Subtree(GameObject root)
        {
            var list = new List<GameObject>();
            void Walk(GameObject g) { list.Add(g); foreach (var c in g.rt.children) Walk(c.go); }
            Walk(root);
            return list;
        }

        internal static void QueueDestroy(Object obj)
        {
            if (obj == null || obj.pendingDestroy) return;
            obj.pendingDestroy = true;
            destroyQueue.Add(obj);
        }

        static void ProcessDestroyQueue()
        {
            while (destroyQueue.Count > 0)
            {
                var batch = destroyQueue.ToArray();
                destroyQueue.Clear();
                foreach (var o in batch) DestroyNow(o);
            }
            allObjects.RemoveAll(g => g.isDestroyed);
            behaviours.RemoveAll(b => b.isDestroyed);
        }

        static void DestroyNow(Object o)
        {
            if (o.isDestroyed) return;
            if (o is GameObject g)
            {
                var tree = Subtree(g);
                foreach (var go in tree)
                    foreach (var c in go.components.ToArray()) if (!c.isDestroyed) SendMessage(c, Msg.OnDestroy);
                if (g.rt.m_Parent != null) g.rt.m_Parent.children.Remove(g.rt);
                else g.ownScene?.roots.Remove(g);
                foreach (var go in tree)
                {
                    go.isDestroyed = true;
                    foreach (var c in go.components) c.isDestroyed = true;
                }
            }
            else if (o is Transform)
            {
                o.pendingDestroy = false;
                Debug.Log("Destroying the Transform component is not permitted; destroy the GameObject instead.");
            }
            else if (o is Component c)
            {
                SendMessage(c, Msg.OnDestroy);
                c.go?.components.Remove(c);
                c.isDestroyed = true;
            }
            else o.isDestroyed = true;
        }

        /// <summary>Applies the queued downs (at the start of a frame) or ups (after OnGUI).</summary>
        static void ApplyInput(bool downs)
        {
            var todo = pendingInput.Where(p => p.down == downs).Select(p => p.control).ToList();
            pendingInput.RemoveAll(p => p.down == downs);
            foreach (var control in todo)
            {
                var key = Input.ToKeyCode(control);
                if (InputState.IsHeld(control) == downs) continue;   // no change
                if (downs)
                {
                    if (key.HasValue) Input.downThisFrame.Add(key.Value);
                    if (key == KeyCode.Mouse0) ClearSelectionIfNothingHit();
                    if (key == KeyCode.Return) SubmitSelectedField();
                    InputState.Press(control);
                }
                else InputState.Release(control);
            }
        }

        /// <summary>What Unity's input module does on a click: a click on nothing clears the selection.</summary>
        static void ClearSelectionIfNothingHit()
        {
            try
            {
                var es = EventSystem.current;
                if (es == null) return;
                var hits = new List<RaycastResult>();
                es.RaycastAll(new PointerEventData(es) { position = Input.mousePosition }, hits);
                if (hits.Count == 0) es.SetSelectedGameObject(null);
            }
            catch (Exception e) { LogException(e); }
        }

        /// <summary>What a selected TMP_InputField does on Enter: its onSubmit gets its text.</summary>
        static void SubmitSelectedField()
        {
            try
            {
                var selected = EventSystem.current == null ? null : EventSystem.current.currentSelectedGameObject;
                var field = selected == null ? null : selected.GetComponent<TMPro.TMP_InputField>();
                if (field != null) field.onSubmit.Invoke(field.text);
            }
            catch (Exception e) { LogException(e); }
        }
    }

    public static class Time
    {
        /// <summary>Seconds since the start (or the last Engine.Reset): 0.02 per frame.</summary>
        public static float time => (float)(Engine.ticks * 0.02);
    }

    public enum KeyCode
    {
        Tab = 9, Return = 13,
        A = 97, B = 98, D = 100, E = 101, G = 103, H = 104, I = 105, Q = 113, S = 115, W = 119, X = 120,
        UpArrow = 273, DownArrow = 274, RightArrow = 275, LeftArrow = 276,
        F1 = 282, F2, F3, F4, F5, F6, F7, F8,
        LeftShift = 304, LeftControl = 306,
        Mouse0 = 323,
    }

    /// <summary>Legacy input: what the start pressed (Engine.KeyDown) and where it put the pointer.</summary>
    public static class Input
    {
        internal static readonly HashSet<KeyCode> downThisFrame = new HashSet<KeyCode>();
        internal static Vector3 pointer;

        public static Vector3 mousePosition => pointer;
        /// <summary>True during the frame in which the key went down.</summary>
        public static bool GetKeyDown(KeyCode key) => downThisFrame.Contains(key);

        internal static KeyCode? ToKeyCode(string control)
        {
            switch (control.ToLowerInvariant())
            {
                case "enter": return KeyCode.Return;
                case "leftbutton": return KeyCode.Mouse0;
                case "leftctrl": return KeyCode.LeftControl;
            }
            if (!char.IsDigit(control[0]) && Enum.TryParse<KeyCode>(control, true, out var k) && Enum.IsDefined(k)) return k;
            return null;
        }
    }

    public static class Application
    {
        public static string persistentDataPath => Engine.DataPath;
        public static string streamingAssetsPath => Path.GetFullPath("StreamingAssets");
        public static bool isFocused => true;
    }

    public static class Screen
    {
        public static int width => 1024;
        public static int height => 768;
    }

    public static class Debug
    {
        static readonly object gate = new object();
        /// <summary>Prints one line to Console.Out; safe from any thread.</summary>
        public static void Log(object message)
        {
            lock (gate) Console.Out.WriteLine(message?.ToString() ?? "Null");
        }
    }

    /// <summary>100 pixels per world unit, the screen centre on the camera's position.</summary>
    public class Camera : Behaviour
    {
        /// <summary>The first active, enabled Camera.</summary>
        public static Camera main
        {
            get
            {
                foreach (var go in Engine.allObjects)
                    if (!go.isDestroyed)
                        foreach (var c in go.components) if (c is Camera cam && cam.isActiveAndEnabled) return cam;
                return null;
            }
        }

        public Vector3 ScreenToWorldPoint(Vector3 p) =>
            transform.position + new Vector3((p.x - Screen.width / 2f) / 100f, (p.y - Screen.height / 2f) / 100f, 0f);

        public Vector3 WorldToScreenPoint(Vector3 p)
        {
            var d = p - transform.position;
            return new Vector3(d.x * 100f + Screen.width / 2f, d.y * 100f + Screen.height / 2f, d.z);
        }
    }
}
