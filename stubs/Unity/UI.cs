// Stand-in for Unity (engine stand-in, see README.md): UnityEngine.Events (UnityEvent, UnityAction) and UnityEngine.UI (Graphic, Image, Text, Selectable, Button, InputField, Dropdown, ScrollRect).
using System;
using System.Collections.Generic;
using UnityEngine.EventSystems;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);
    public delegate void UnityAction<T0, T1>(T0 arg0, T1 arg1);

    /// <summary>Listeners in the order added; Invoke calls them on a snapshot, exceptions go to the caller.</summary>
    public abstract class UnityEventBase
    {
        internal readonly List<Delegate> calls = new List<Delegate>();

        public void RemoveAllListeners() => calls.Clear();
        protected void AddCall(Delegate call) { if (call != null) calls.Add(call); }
        protected Delegate[] Snapshot() => calls.ToArray();

        /// <summary>For Instantiate: a listener on an object inside the copied hierarchy is rebound to its copy,
        /// one on an engine object outside is kept, one on anything else (a closure) is dropped.</summary>
        internal UnityEventBase CopyRebound(Dictionary<Object, Object> map)
        {
            var copy = (UnityEventBase)Activator.CreateInstance(GetType(), true);
            foreach (var call in calls)
                foreach (var d in call.GetInvocationList())
                {
                    if (d.Target == null) copy.calls.Add(d);
                    else if (d.Target is Object target)
                        copy.calls.Add(map.TryGetValue(target, out var twin) ? Delegate.CreateDelegate(d.GetType(), twin, d.Method) : d);
                }
            return copy;
        }
    }

    [Serializable]
    public class UnityEvent : UnityEventBase
    {
        public void AddListener(UnityAction call) => AddCall(call);
        public void Invoke() { foreach (UnityAction a in Snapshot()) a(); }
    }

    [Serializable]
    public class UnityEvent<T0> : UnityEventBase
    {
        public void AddListener(UnityAction<T0> call) => AddCall(call);
        internal void AddVoidListener(UnityAction call) => AddCall(call);
        public void Invoke(T0 arg0)
        {
            foreach (var d in Snapshot())
                if (d is UnityAction<T0> a) a(arg0); else ((UnityAction)d)();
        }
    }
}

namespace UnityEngine.UI
{
    using UnityEngine.Events;

    /// <summary>A UI graphic; pointer hits test its RectTransform.rect.</summary>
    public class Graphic : UIBehaviour
    {
        public Color color = Color.white;
        public bool raycastTarget = true;
    }

    public class Image : Graphic
    {
        public Sprite sprite;
        [SerializeField] float m_FillAmount = 1f;
        public float fillAmount { get => m_FillAmount; set => m_FillAmount = Mathf.Clamp01(value); }
    }

    public class Text : Graphic
    {
        public string text = "";
    }

    public class Selectable : UIBehaviour
    {
        public virtual void Select()
        {
            var es = EventSystem.current;
            if (es != null) es.SetSelectedGameObject(gameObject);
        }

        /// <summary>The next active Selectable after this one among its siblings, in child order; else null.</summary>
        public Selectable FindSelectableOnDown()
        {
            var parent = transform.m_Parent;
            var siblings = new List<GameObject>();
            if (parent != null) foreach (var t in parent.children) siblings.Add(t.go);
            else if (gameObject.RootScene != null) siblings.AddRange(gameObject.RootScene.roots);
            for (int i = siblings.IndexOf(gameObject) + 1; i > 0 && i < siblings.Count; i++)
            {
                var s = siblings[i].GetComponent<Selectable>();
                if (s != null && s.IsActive()) return s;
            }
            return null;
        }
    }

    public class Button : Selectable
    {
        [Serializable] public class ButtonClickedEvent : UnityEvent { }
        public ButtonClickedEvent onClick = new ButtonClickedEvent();
    }

    public class InputField : Selectable
    {
        public string text = "";
    }

    public class Dropdown : Selectable
    {
        [Serializable]
        public class OptionData
        {
            public string text;
            public OptionData(string text) { this.text = text; }
        }

        [Serializable] public class DropdownEvent : UnityEvent<int> { }

        public List<OptionData> options = new List<OptionData>();
        public DropdownEvent onValueChanged = new DropdownEvent();
        [SerializeField] int m_Value;

        /// <summary>Clamped to the options; a change fires onValueChanged. Ignored while there are no options (as in Unity).</summary>
        public int value
        {
            get => m_Value;
            set
            {
                if (options.Count == 0) return;
                int v = Mathf.Clamp(value, 0, options.Count - 1);
                if (v == m_Value) return;
                m_Value = v;
                onValueChanged.Invoke(v);
            }
        }

        public void AddOptions(List<OptionData> options) => this.options.AddRange(options);
        public void ClearOptions() { options.Clear(); m_Value = 0; }
    }

    public class ScrollRect : UIBehaviour
    {
        public virtual void OnScroll(PointerEventData data) { }
    }
}
