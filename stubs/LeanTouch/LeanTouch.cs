// Stand-in for the Lean Touch package: an active LeanTouch component turns the screen's touches into
// LeanFingers and raises OnFingerDown / OnFingerUpdate / OnFingerUp; the finger filter, gestures
// (screen delta, pinch scale, twist degrees), selection by finger, drag translate and pinch scale.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;

namespace Lean.Touch
{
    public class LeanFinger
    {
        public int Index;
        public Vector2 LastScreenPosition, ScreenPosition;
        public bool StartedOverGui;
        public Vector2 ScreenDelta { get { return ScreenPosition - LastScreenPosition; } }
    }

    public class LeanTouch : MonoBehaviour
    {
        public static List<LeanFinger> Fingers = new List<LeanFinger>();
        public static event Action<LeanFinger> OnFingerDown, OnFingerUpdate, OnFingerUp;
        static readonly List<LeanTouch> s_Instances = new List<LeanTouch>();

        void OnEnable() { s_Instances.Add(this); }
        void OnDisable() { s_Instances.Remove(this); }

        public static List<RaycastResult> RaycastGui(Vector2 screenPosition) { return EventSystem.RaycastAll(screenPosition); }

        static void Raise(Action<LeanFinger> e, LeanFinger f)
        {
            if (e == null) return;
            foreach (Action<LeanFinger> h in e.GetInvocationList())
            {
                try { h(f); }
                catch (Exception ex) { Debug.LogException(ex); }
            }
        }

        internal static void Process()
        {
            s_Instances.RemoveAll(i => !i);
            if (s_Instances.Count == 0) { Fingers.Clear(); return; }
            foreach (UnityEngine.Touch t in Input.AllTouches)
            {
                LeanFinger f = Fingers.FirstOrDefault(x => x.Index == t.fingerId);
                if (t.phase == TouchPhase.Began || f == null)
                {
                    if (t.phase == TouchPhase.Ended) continue;
                    f = new LeanFinger
                    {
                        Index = t.fingerId, LastScreenPosition = t.position, ScreenPosition = t.position,
                        StartedOverGui = RaycastGui(t.position).Count > 0
                    };
                    Fingers.Add(f);
                    Raise(OnFingerDown, f);
                    Raise(OnFingerUpdate, f);
                    continue;
                }
                f.LastScreenPosition = f.ScreenPosition;
                f.ScreenPosition = t.position;
                if (t.phase == TouchPhase.Ended)
                {
                    Fingers.Remove(f);
                    Raise(OnFingerUp, f);
                }
                else Raise(OnFingerUpdate, f);
            }
        }
    }

    public struct LeanFingerFilter
    {
        public bool IgnoreStartedOverGui;
        public LeanFingerFilter(bool ignoreStartedOverGui) { IgnoreStartedOverGui = ignoreStartedOverGui; }
        public List<LeanFinger> UpdateAndGetFingers()
        {
            bool ignore = IgnoreStartedOverGui;
            return LeanTouch.Fingers.Where(f => !(ignore && f.StartedOverGui)).ToList();
        }
    }

    public static class LeanGesture
    {
        public static Vector2 GetScreenCenter(List<LeanFinger> fingers) { return Average(fingers, f => f.ScreenPosition); }
        public static Vector2 GetLastScreenCenter(List<LeanFinger> fingers) { return Average(fingers, f => f.LastScreenPosition); }
        public static Vector2 GetScreenDelta(List<LeanFinger> fingers) { return Average(fingers, f => f.ScreenDelta); }

        static Vector2 Average(List<LeanFinger> fingers, Func<LeanFinger, Vector2> get)
        {
            if (fingers == null || fingers.Count == 0) return Vector2.zero;
            Vector2 sum = Vector2.zero;
            foreach (LeanFinger f in fingers) sum += get(f);
            return sum / fingers.Count;
        }

        /// <summary>How much the fingers spread since the last frame (1 = no change).</summary>
        public static float GetPinchScale(List<LeanFinger> fingers, float wheelSensitivity = 0f)
        {
            // wheelSensitivity is ignored in this stub; in Lean Touch a non-zero value also lets
            // the mouse wheel change the returned scale.
            if (fingers == null || fingers.Count < 2) return 1f;
            Vector2 c = GetScreenCenter(fingers), lc = GetLastScreenCenter(fingers);
            float now = fingers.Average(f => (f.ScreenPosition - c).magnitude), last = fingers.Average(f => (f.LastScreenPosition - lc).magnitude);
            return last > 0 && now > 0 ? now / last : 1f;
        }

        /// <summary>How many degrees the fingers turned around their center since the last frame (counter-clockwise positive).</summary>
        public static float GetTwistDegrees(List<LeanFinger> fingers)
        {
            if (fingers == null || fingers.Count < 2) return 0f;
            Vector2 c = GetScreenCenter(fingers), lc = GetLastScreenCenter(fingers);
            float sum = 0;
            foreach (LeanFinger f in fingers)
            {
                Vector2 a = f.LastScreenPosition - lc, b = f.ScreenPosition - c;
                float d = (Mathf.Atan2(b.y, b.x) - Mathf.Atan2(a.y, a.x)) * Mathf.Rad2Deg;
                while (d > 180) d -= 360;
                while (d < -180) d += 360;
                sum += d;
            }
            return sum / fingers.Count;
        }
    }

    /// <summary>Selected while a finger that began on its collider (or a child's) is down.</summary>
    public class LeanSelectableByFinger : MonoBehaviour
    {
        public List<LeanFinger> SelectingFingers = new List<LeanFinger>();
        public bool IsSelected { get { return SelectingFingers.Count > 0; } }

        void OnEnable() { LeanTouch.OnFingerDown += FingerDown; LeanTouch.OnFingerUp += FingerUp; }
        void OnDisable() { LeanTouch.OnFingerDown -= FingerDown; LeanTouch.OnFingerUp -= FingerUp; SelectingFingers.Clear(); }

        void FingerDown(LeanFinger finger)
        {
            Camera cam = Camera.main;
            if (cam == null || finger.StartedOverGui) return;
            if (Physics.Raycast(cam.ScreenPointToRay(finger.ScreenPosition), out RaycastHit hit) && hit.transform.IsChildOf(transform))
                SelectingFingers.Add(finger);
        }
        void FingerUp(LeanFinger finger) { SelectingFingers.Remove(finger); }
    }

    /// <summary>Moves the object with the fingers, at its depth before the camera; with a selectable, only its fingers.</summary>
    public class LeanDragTranslate : MonoBehaviour
    {
        public LeanFingerFilter Use = new LeanFingerFilter(true);

        void Update()
        {
            LeanSelectableByFinger selectable = GetComponent<LeanSelectableByFinger>();
            List<LeanFinger> fingers = selectable != null ? selectable.SelectingFingers.ToList() : Use.UpdateAndGetFingers();
            Vector2 delta = LeanGesture.GetScreenDelta(fingers);
            Camera cam = Camera.main;
            if (fingers.Count == 0 || delta == Vector2.zero || cam == null) return;
            Vector3 screen = cam.WorldToScreenPoint(transform.position);
            transform.position = cam.ScreenToWorldPoint(new Vector3(screen.x + delta.x, screen.y + delta.y, screen.z));
        }
    }

    /// <summary>Scales the object by the fingers' pinch.</summary>
    public class LeanPinchScale : MonoBehaviour
    {
        public LeanFingerFilter Use = new LeanFingerFilter(true);

        void Update()
        {
            float pinch = LeanGesture.GetPinchScale(Use.UpdateAndGetFingers());
            if (pinch != 1f) transform.localScale *= pinch;
        }
    }
}
