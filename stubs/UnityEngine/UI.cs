// Stand-in for Unity's UI (UnityEngine.UI, .Events, .EventSystems) without rendering: graphics with texts
// and textures, Buttons with their onClick, InputField, ScrollRect (a touch that begins on it drags its
// content and sends the drag events to its object), layout groups, and the UI raycast over screen rects.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.EventSystems;

namespace UnityEngine.Events
{
    public delegate void UnityAction();

    public abstract class UnityEventBase
    {
        internal List<(Object target, string method, string arg)> m_Persistent = new List<(Object, string, string)>();

        internal void AddPersistent(Object target, string method, string arg) { m_Persistent.Add((target, method, arg)); }
        internal UnityEventBase CloneRemapped(Func<Object, Object> remap)
        {
            UnityEventBase e = (UnityEventBase)Activator.CreateInstance(GetType());
            e.m_Persistent = m_Persistent.Select(p => (remap(p.target), p.method, p.arg)).ToList();
            return e;
        }
        protected void InvokePersistent()
        {
            foreach (var p in m_Persistent.ToList())
            {
                if (!p.target) continue;
                MethodInfo m = Host.FindMethod(p.target.GetType(), p.method, p.arg == null ? 0 : 1);
                if (m != null) Host.Call(p.target, m, p.arg == null ? null : new object[] { p.arg });
            }
        }
        protected static void Safe(Action a)
        {
            try { a(); }
            catch (Exception e) { Debug.LogException(e); }
        }
    }

    public class UnityEvent : UnityEventBase
    {
        readonly List<UnityAction> m_Calls = new List<UnityAction>();
        public void AddListener(UnityAction call) { m_Calls.Add(call); }
        public void RemoveListener(UnityAction call) { m_Calls.Remove(call); }
        public void RemoveAllListeners() { m_Calls.Clear(); }
        public void Invoke()
        {
            InvokePersistent();
            foreach (UnityAction call in m_Calls.ToList()) Safe(() => call());
        }
    }

}

namespace UnityEngine.EventSystems
{
    public interface IEventSystemHandler { }
    public interface IBeginDragHandler : IEventSystemHandler { void OnBeginDrag(PointerEventData eventData); }
    public interface IDragHandler : IEventSystemHandler { void OnDrag(PointerEventData eventData); }
    public interface IEndDragHandler : IEventSystemHandler { void OnEndDrag(PointerEventData eventData); }

    public class UIBehaviour : MonoBehaviour { }

    public class PointerEventData
    {
        public int pointerId;
        public Vector2 position;
        public Vector2 delta;
        public Vector2 pressPosition;
        public bool dragging;
    }

    public struct RaycastResult
    {
        public GameObject gameObject;
        public Vector2 screenPosition;
        public int depth;
    }

    /// <summary>UI raycasts and the drags of touches that begin on a drag handler (a ScrollRect).</summary>
    public class EventSystem : UIBehaviour
    {
        const float DragThreshold = 10f;
        class Pointer { public PointerEventData data; public GameObject handler; }
        static readonly Dictionary<int, Pointer> s_Pointers = new Dictionary<int, Pointer>();

        /// <summary>The active UI objects whose screen rect holds the point, top-most first.</summary>
        public static List<RaycastResult> RaycastAll(Vector2 point)
        {
            List<RaycastResult> hits = new List<RaycastResult>();
            int depth = 0;
            foreach (GameObject go in Host.AllActive())
            {
                depth++;
                UI.Graphic g = go.GetComponent<UI.Graphic>();
                if (g == null || !g.enabled || !g.raycastTarget || !(go.transform is RectTransform rt)) continue;
                if (rt.ScreenRect().Contains(point))
                    hits.Add(new RaycastResult { gameObject = go, depth = depth, screenPosition = point });
            }
            hits.Reverse();
            return hits;
        }

        static GameObject DragHandler(GameObject go)
        {
            for (Transform t = go.transform; t != null; t = t.parent)
                if (t.gameObject.GetComponents<MonoBehaviour>().Any(mb => mb is IDragHandler && mb.enabled)) return t.gameObject;
            return null;
        }

        static void Send<T>(GameObject go, Action<T> call)
        {
            foreach (MonoBehaviour mb in go.GetComponents<MonoBehaviour>())
                if (mb is T h && mb.enabled && !mb.m_Destroyed)
                {
                    try { call(h); }
                    catch (Exception e) { Debug.LogException(e); }
                }
        }

        internal static void Process()
        {
            foreach (Touch t in Input.AllTouches)
            {
                if (t.phase == TouchPhase.Began)
                {
                    List<RaycastResult> hits = RaycastAll(t.position);
                    GameObject h = hits.Count > 0 ? DragHandler(hits[0].gameObject) : null;
                    s_Pointers[t.fingerId] = new Pointer { handler = h, data = new PointerEventData { pointerId = t.fingerId, position = t.position, pressPosition = t.position } };
                    continue;
                }
                if (!s_Pointers.TryGetValue(t.fingerId, out Pointer p)) continue;
                p.data.delta = t.position - p.data.position;
                p.data.position = t.position;
                if (p.handler != null && p.handler.activeInHierarchy)
                {
                    if (!p.data.dragging && (t.position - p.data.pressPosition).magnitude >= DragThreshold)
                    {
                        p.data.dragging = true;
                        Send<IBeginDragHandler>(p.handler, x => x.OnBeginDrag(p.data));
                    }
                    if (p.data.dragging && t.phase != TouchPhase.Ended) Send<IDragHandler>(p.handler, x => x.OnDrag(p.data));
                    if (p.data.dragging && t.phase == TouchPhase.Ended) Send<IEndDragHandler>(p.handler, x => x.OnEndDrag(p.data));
                }
                if (t.phase == TouchPhase.Ended) s_Pointers.Remove(t.fingerId);
            }
        }

        internal static void Reset() { s_Pointers.Clear(); }
    }
}

namespace UnityEngine.UI
{
    public class Graphic : UIBehaviour
    {
        public bool raycastTarget = true;
        public RectTransform rectTransform { get { return transform as RectTransform; } }
    }
    public class MaskableGraphic : Graphic { }

    public class Text : MaskableGraphic
    {
        public string text = "";
    }

    public class Image : MaskableGraphic
    {
    }

    public class RawImage : MaskableGraphic
    {
        public Texture texture;
    }

    public class Selectable : UIBehaviour { }

    public class Button : Selectable
    {
        public class ButtonClickedEvent : Events.UnityEvent { }
        public ButtonClickedEvent onClick = new ButtonClickedEvent();
    }

    public class InputField : Selectable
    {
        public string text = "";
    }

    /// <summary>Drags its content with a touch that begins on it (horizontally and/or vertically).</summary>
    public class ScrollRect : UIBehaviour, IBeginDragHandler, IDragHandler, IEndDragHandler
    {
        public RectTransform content;
        public bool horizontal = true;
        public bool vertical = true;

        public void OnBeginDrag(PointerEventData eventData) { }
        /// <summary>
        /// The raw screen delta is added to content with no bounds, elasticity or inertia; Unity's
        /// ScrollRect converts the drag into content space, by default pulls content back
        /// elastically, and keeps it moving after release.
        /// </summary>
        public void OnDrag(PointerEventData eventData)
        {
            if (content == null) return;
            Vector2 d = eventData.delta;
            content.anchoredPosition += new Vector2(horizontal ? d.x : 0, vertical ? d.y : 0);
        }
        public void OnEndDrag(PointerEventData eventData) { }
    }

    public abstract class LayoutGroup : UIBehaviour
    {
        internal virtual void Layout() { }
    }

    /// <summary>Lines up the active children side by side from the left edge.</summary>
    public class HorizontalLayoutGroup : LayoutGroup
    {
        public float spacing;
        /// <summary>
        /// Children are placed from the parent's local origin at their own sizeDelta, with no
        /// padding or alignment; Unity's group starts at the rect's left edge and applies padding,
        /// child alignment and child size control.
        /// </summary>
        internal override void Layout()
        {
            float x = 0;
            foreach (Transform t in transform)
            {
                if (!t.gameObject.activeSelf || !(t is RectTransform rt)) continue;
                float w = rt.sizeDelta.x;
                rt.localPosition = new Vector3(x + w / 2, rt.localPosition.y, rt.localPosition.z);
                x += w + spacing;
            }
        }
    }

    /// <summary>Cells of cellSize in rows, left to right, top to bottom.</summary>
    public class GridLayoutGroup : LayoutGroup
    {
        public Vector2 cellSize = new Vector2(100, 100);
        public Vector2 spacing;
        public int constraintCount = 1;
        /// <summary>
        /// constraintCount is always taken as the column count here; Unity's grid does so only
        /// under a fixed-column constraint, and its default, flexible, fits the columns to the
        /// rect's width.
        /// </summary>
        internal override void Layout()
        {
            int i = 0, cols = Math.Max(1, constraintCount);
            foreach (Transform t in transform)
            {
                if (!t.gameObject.activeSelf || !(t is RectTransform rt)) continue;
                rt.sizeDelta = cellSize;
                rt.localPosition = new Vector3((i % cols) * (cellSize.x + spacing.x) + cellSize.x / 2, -((i / cols) * (cellSize.y + spacing.y) + cellSize.y / 2), 0);
                i++;
            }
        }
    }

    public static class LayoutRebuilder
    {
        /// <summary>
        /// Only the root's own first LayoutGroup is laid out, not the nested groups below it; Unity
        /// rebuilds the whole layout subtree under layoutRoot.
        /// </summary>
        public static void ForceRebuildLayoutImmediate(RectTransform layoutRoot)
        {
            LayoutGroup g = layoutRoot.GetComponent<LayoutGroup>();
            if (g != null) g.Layout();
        }
        internal static void LayoutAll()
        {
            foreach (GameObject go in Host.AllActive())
                foreach (LayoutGroup g in go.GetComponents<LayoutGroup>()) if (g.enabled) g.Layout();
        }
    }
}

namespace UnityEngine
{
    public static class RectTransformUtility
    {
        /// <summary>
        /// cam is ignored and the result is always true; Unity casts through cam and returns false
        /// when the ray misses the rect's plane.
        /// </summary>
        public static bool ScreenPointToLocalPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector2 localPoint)
        {
            localPoint = rect == null ? screenPoint : (Vector2)rect.InverseTransformPoint(screenPoint);
            return true;
        }
    }
}
