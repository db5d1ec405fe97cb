// Stand-in for Unity (engine stand-in, see README.md): UnityEngine.EventSystems (UIBehaviour, EventSystem with selection and pointer raycasts, event data, EventTrigger).
using System;
using System.Collections.Generic;
using UnityEngine.Events;
using UnityEngine.UI;

namespace UnityEngine.EventSystems
{
    public class UIBehaviour : MonoBehaviour
    {
        public virtual bool IsActive() => isActiveAndEnabled;
    }

    public class BaseEventData
    {
        public BaseEventData(EventSystem eventSystem) { }
    }

    public class PointerEventData : BaseEventData
    {
        public Vector2 position;
        public PointerEventData(EventSystem eventSystem) : base(eventSystem) { }
    }

    public struct RaycastResult
    {
        public GameObject gameObject;
    }

    public class EventSystem : UIBehaviour
    {
        static readonly List<EventSystem> all = new List<EventSystem>();
        GameObject m_Selected;

        internal override void OnAttached() => all.Add(this);
        internal static void ResetAll() => all.Clear();

        /// <summary>The most recently added EventSystem that is not destroyed.</summary>
        public static EventSystem current
        {
            get
            {
                for (int i = all.Count - 1; i >= 0; i--) if (all[i] != null) return all[i];
                return null;
            }
        }

        /// <summary>Null once the selected object is destroyed.</summary>
        public GameObject currentSelectedGameObject => m_Selected == null ? null : m_Selected;
        public void SetSelectedGameObject(GameObject selected) => m_Selected = selected;
        /// <summary>
        /// The pointer argument is ignored, and neither overload sends deselect or select events,
        /// as Unity's EventSystem does when the selection changes.
        /// </summary>
        public void SetSelectedGameObject(GameObject selected, BaseEventData pointer) => m_Selected = selected;

        public bool IsPointerOverGameObject()
        {
            var hits = new List<RaycastResult>();
            RaycastAll(new PointerEventData(this) { position = Input.mousePosition }, hits);
            return hits.Count > 0;
        }

        /// <summary>The active, enabled Graphics with raycastTarget whose RectTransform.rect holds the position, topmost (last drawn) first.</summary>
        public void RaycastAll(PointerEventData eventData, List<RaycastResult> raycastResults)
        {
            raycastResults.Clear();
            var hits = new List<RaycastResult>();
            foreach (var go in Engine.HierarchyOrder())
            {
                if (go.isDestroyed || !go.activeInHierarchy) continue;
                foreach (var c in go.components)
                    if (c is Graphic g && g.raycastTarget && g.isActiveAndEnabled && go.rt.rect.Contains(eventData.position))
                    {
                        // Only gameObject is filled in, unlike Unity's results, which also carry
                        // the raycaster module, distance and sorting data.
                        hits.Add(new RaycastResult { gameObject = go });
                        break;
                    }
            }
            hits.Reverse();
            raycastResults.AddRange(hits);
        }
    }

    public enum EventTriggerType
    {
        PointerEnter = 0, PointerClick = 4, Drag = 5, Scroll = 7, BeginDrag = 13, EndDrag = 14,
    }

    /// <summary>Holds the entries only; the start invokes their callbacks.</summary>
    public class EventTrigger : MonoBehaviour
    {
        [Serializable] public class TriggerEvent : UnityEvent<BaseEventData> { }

        [Serializable]
        public class Entry
        {
            public EventTriggerType eventID = EventTriggerType.PointerClick;
            public TriggerEvent callback = new TriggerEvent();
        }

        public List<Entry> triggers = new List<Entry>();
    }
}
