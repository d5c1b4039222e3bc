// Stand-in for Unity's player loop, driven by the host program (the example or a test):
// scenes from host-registered builders, frames (input, Start, Update, coroutines, Invoke, layout,
// end-of-frame destroys), and the device settings that the host chooses.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public static class Host
    {
        public static float DeltaTime = 1f / 30f;
        /// <summary>Scene builders by scene name: they create the scene's objects, as a scene file would.</summary>
        public static readonly Dictionary<string, Action> Scenes = new Dictionary<string, Action>();
        /// <summary>What the native app receives through AndroidJavaClass.CallStatic: class, method, args.</summary>
        public static Action<string, string, object[]> NativeCall;
        /// <summary>Does the phone support ARCore (AR Foundation's availability check).</summary>
        public static bool ARSupported = true;
        /// <summary>The cameras of the phone (WebCamTexture.devices).</summary>
        public static List<WebCamDevice> WebCams = new List<WebCamDevice>();
        public static int Vibrations;
        public static string CurrentScene { get; private set; }

        internal static readonly List<GameObject> s_Roots = new List<GameObject>();
        internal static bool s_CreatingAsset;
        internal static int s_Hold;
        static readonly List<MonoBehaviour> s_PendingAwake = new List<MonoBehaviour>();
        internal static readonly List<Coroutine> s_Coroutines = new List<Coroutine>();
        internal static readonly List<Pending> s_Invokes = new List<Pending>();
        static readonly List<Object> s_ToDestroy = new List<Object>();
        static readonly List<Action> s_NextFrame = new List<Action>();
        static string s_PendingScene;
        static readonly List<AsyncOperation> s_SceneOps = new List<AsyncOperation>();

        internal class Pending { public MonoBehaviour owner; public string method; public float due; }

        /// <summary>Root objects of the loaded scene (and the kept ones).</summary>
        public static List<GameObject> Roots { get { return s_Roots.Where(g => !g.m_Destroyed).ToList(); } }

        /// <summary>Is the object kept across scene loads (DontDestroyOnLoad).</summary>
        public static bool IsKept(GameObject go) { return go.transform.root.gameObject.m_DontDestroy; }

        /// <summary>Forget everything: objects, scenes in progress, time (for a fresh start).</summary>
        public static void Reset()
        {
            foreach (GameObject go in s_Roots.ToList()) DestroyNow(go);
            s_Roots.Clear(); s_PendingAwake.Clear(); s_Coroutines.Clear(); s_Invokes.Clear(); s_ToDestroy.Clear();
            s_PendingScene = null; s_SceneOps.Clear(); s_NextFrame.Clear();
            XR.ARFoundation.ARSession.state = XR.ARFoundation.ARSessionState.None; Android.Permission.s_Granted.Clear(); s_Hold = 0; CurrentScene = null;
            Time.time = 0; Time.frameCount = 0; Vibrations = 0;
            Input.Reset(); Application.ResetAuthorization(); EventSystems.EventSystem.Reset(); Lean.Touch.LeanTouch.Fingers.Clear();
            Resources.ClearCache();
        }

        // ---------------------------------------------------------------- scenes
        public static void LoadScene(string name)
        {
            if (!Scenes.TryGetValue(name, out Action builder))
            {
                Debug.LogError("Scene '" + name + "' couldn't be loaded because it has not been added to the build settings");
                return;
            }
            foreach (GameObject go in s_Roots.ToList()) if (!go.m_DontDestroy) DestroyNow(go);
            CurrentScene = name;
            Hold(builder);
        }
        internal static AsyncOperation RequestScene(string name)
        {
            s_PendingScene = name;
            AsyncOperation op = new AsyncOperation();
            s_SceneOps.Add(op);
            return op;
        }

        /// <summary>Runs an action with Awake/OnEnable held back until it returns (scene builders, prefabs).</summary>
        public static void Hold(Action action)
        {
            s_Hold++;
            try { action(); }
            finally
            {
                s_Hold--;
                if (s_Hold == 0) FlushAwake();
            }
        }

        static void FlushAwake()
        {
            while (s_PendingAwake.Count > 0)
            {
                List<MonoBehaviour> list = s_PendingAwake.ToList();
                s_PendingAwake.Clear();
                foreach (MonoBehaviour mb in list)
                    if (!mb.m_Destroyed && !mb.m_Awoken && mb.gameObject.activeInHierarchy) Activate(mb);
            }
        }

        // ---------------------------------------------------------------- frames
        public static void Frame()
        {
            Time.frameCount++;
            Time.time += DeltaTime;
            Input.BeginFrame();
            foreach (Action a in s_NextFrame.ToList()) { s_NextFrame.Remove(a); a(); }
            Lean.Touch.LeanTouch.Process();
            EventSystems.EventSystem.Process();

            List<MonoBehaviour> all = AllBehaviours();
            foreach (MonoBehaviour mb in all)
                if (mb.m_Awoken && !mb.m_Started && Alive(mb)) { mb.m_Started = true; Call(mb, "Start"); }
            foreach (MonoBehaviour mb in all)
                if (mb.m_Started && Alive(mb)) Call(mb, "Update");

            foreach (Coroutine c in s_Coroutines.ToList()) if (!c.m_Done && Ready(c)) Step(c);
            s_Coroutines.RemoveAll(c => c.m_Done);

            foreach (Pending p in s_Invokes.Where(p => p.due <= Time.time).ToList())
            {
                s_Invokes.Remove(p);
                if (p.owner.m_Destroyed) continue;
                MethodInfo m = FindMethod(p.owner.GetType(), p.method, 0);
                if (m != null) Call(p.owner, m, null);
            }

            foreach (MonoBehaviour mb in all)
                if (mb.m_Started && Alive(mb)) Call(mb, "LateUpdate");
            UI.LayoutRebuilder.LayoutAll();

            while (s_ToDestroy.Count > 0)
            {
                Object o = s_ToDestroy[0];
                s_ToDestroy.RemoveAt(0);
                DestroyNow(o);
            }

            if (s_PendingScene != null)
            {
                string name = s_PendingScene;
                s_PendingScene = null;
                LoadScene(name);
                foreach (AsyncOperation op in s_SceneOps.ToList()) op.Complete();
                s_SceneOps.Clear();
            }
        }

        public static void RunFrames(int count) { for (int i = 0; i < count; i++) Frame(); }
        public static void RunSeconds(float seconds) { RunFrames(Math.Max(1, (int)Math.Ceiling(seconds / DeltaTime - 1e-4))); }

        static bool Alive(MonoBehaviour mb) { return !mb.m_Destroyed && mb.enabled && mb.gameObject.activeInHierarchy; }

        internal static List<MonoBehaviour> AllBehaviours()
        {
            List<MonoBehaviour> list = new List<MonoBehaviour>();
            foreach (GameObject go in AllActive()) list.AddRange(go.m_Components.OfType<MonoBehaviour>());
            return list;
        }

        internal static IEnumerable<GameObject> AllActive()
        {
            foreach (GameObject root in s_Roots.ToList())
                foreach (GameObject go in Walk(root.transform)) yield return go;
        }
        static IEnumerable<GameObject> Walk(Transform t)
        {
            if (!t.gameObject.m_ActiveSelf || t.gameObject.m_Destroyed) yield break;
            yield return t.gameObject;
            foreach (Transform c in t.m_Children.ToList())
                foreach (GameObject go in Walk(c)) yield return go;
        }

        // ---------------------------------------------------------------- lifecycle
        internal static void Propagate(GameObject go, bool active)
        {
            foreach (MonoBehaviour mb in go.m_Components.OfType<MonoBehaviour>().ToList())
            {
                if (active) Activate(mb);
                else Deactivate(mb);
            }
            foreach (Transform c in go.transform.m_Children.ToList())
                if (c.gameObject.m_ActiveSelf) Propagate(c.gameObject, active);
        }

        internal static void Activate(MonoBehaviour mb)
        {
            if (s_Hold > 0 && !mb.m_Awoken)
            {
                if (!s_PendingAwake.Contains(mb)) s_PendingAwake.Add(mb);
                return;
            }
            if (!mb.m_Awoken)
            {
                mb.m_Awoken = true;
                Call(mb, "Awake");
                if (mb.m_Destroyed || !mb.gameObject.activeInHierarchy) return;
            }
            if (mb.enabled) Call(mb, "OnEnable");
        }

        static void Deactivate(MonoBehaviour mb)
        {
            if (!mb.m_Awoken) return;
            StopCoroutines(mb);
            if (mb.enabled) Call(mb, "OnDisable");
        }

        static readonly Dictionary<(Type, string, int), MethodInfo> s_Methods = new Dictionary<(Type, string, int), MethodInfo>();
        internal static MethodInfo FindMethod(Type type, string name, int args)
        {
            if (s_Methods.TryGetValue((type, name, args), out MethodInfo m)) return m;
            for (Type t = type; t != null && m == null; t = t.BaseType)
                m = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                     .FirstOrDefault(x => x.Name == name && x.GetParameters().Length == args);
            s_Methods[(type, name, args)] = m;
            return m;
        }

        internal static void Call(MonoBehaviour mb, string name)
        {
            MethodInfo m = FindMethod(mb.GetType(), name, 0);
            if (m != null) Call(mb, m, null);
        }

        internal static object Call(object target, MethodInfo m, object[] args)
        {
            try
            {
                object r = m.Invoke(target, args);
                if (r is IEnumerator e && target is MonoBehaviour mb && m.Name == "Start") StartCoroutine(mb, e);
                return r;
            }
            catch (TargetInvocationException e) { Debug.LogException(e.InnerException ?? e); }
            catch (ArgumentException e) { Debug.LogException(e); }
            return null;
        }

        // ---------------------------------------------------------------- coroutines
        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            if (!owner.gameObject.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + owner.name + "' is inactive!");
                return null;
            }
            Coroutine c = new Coroutine { m_Owner = owner };
            c.m_Stack.Push(routine);
            s_Coroutines.Add(c);
            Step(c);
            return c;
        }

        internal static void StopCoroutines(MonoBehaviour owner)
        {
            foreach (Coroutine c in s_Coroutines) if (c.m_Owner == (object)owner) c.m_Done = true;
        }

        static bool Ready(Coroutine c)
        {
            if (c.m_Owner.m_Destroyed || !c.m_Owner.gameObject.activeInHierarchy) { c.m_Done = true; return false; }
            if (Time.frameCount < c.m_ResumeFrame) return false;
            if (c.m_Wait is AsyncOperation op) return op.isDone;
            if (c.m_Wait is Coroutine other) return other.m_Done;
            if (c.m_Wait is float until) return Time.time >= until - 1e-4f;
            return true;
        }

        static void Step(Coroutine c)
        {
            c.m_Wait = null;
            while (c.m_Stack.Count > 0 && !c.m_Done)
            {
                IEnumerator top = c.m_Stack.Peek();
                bool moved;
                try { moved = top.MoveNext(); }
                catch (Exception e) { Debug.LogException(e); c.m_Done = true; return; }
                if (!moved) { c.m_Stack.Pop(); continue; }
                object cur = top.Current;
                if (cur is IEnumerator nested) { c.m_Stack.Push(nested); continue; }
                c.m_ResumeFrame = Time.frameCount + 1;
                if (cur is WaitForSeconds w) c.m_Wait = Time.time + w.m_Seconds;
                else c.m_Wait = cur;
                return;
            }
            c.m_Done = true;
        }

        // ---------------------------------------------------------------- destroy
        /// <summary>Runs an action at the start of the next frame (asynchronous loads).</summary>
        internal static void NextFrame(Action a) { s_NextFrame.Add(a); }

        internal static void DestroyLater(Object obj)
        {
            if ((object)obj != null && !s_ToDestroy.Contains(obj)) s_ToDestroy.Add(obj);
        }

        internal static void DestroyNow(Object obj)
        {
            if ((object)obj == null || obj.m_Destroyed) return;
            // Destroying a Transform destroys its whole GameObject here. Unity refuses to destroy
            // a Transform and logs an error.
            if (obj is Transform t) { obj = t.gameObject; }
            if (obj is GameObject go)
            {
                bool active = go.activeInHierarchy;
                if (go.transform.m_Parent != null) go.transform.m_Parent.m_Children.Remove(go.transform);
                else s_Roots.Remove(go);
                go.transform.m_Parent = null;
                Kill(go, active);
                return;
            }
            if (obj is Component c)
            {
                if (c is MonoBehaviour mb && mb.m_Awoken)
                {
                    if (c.gameObject.activeInHierarchy) Deactivate(mb);
                    Call(mb, "OnDestroy");
                }
                c.gameObject.m_Components.Remove(c);
            }
            obj.m_Destroyed = true;
        }

        static void Kill(GameObject go, bool active)
        {
            foreach (MonoBehaviour mb in go.m_Components.OfType<MonoBehaviour>().ToList())
            {
                if (!mb.m_Awoken) continue;
                if (active) Deactivate(mb);
                Call(mb, "OnDestroy");
            }
            foreach (Transform ch in go.transform.m_Children.ToList()) Kill(ch.gameObject, active && ch.gameObject.m_ActiveSelf);
            foreach (Component c in go.m_Components) c.m_Destroyed = true;
            go.m_Destroyed = true;
        }

    }
}

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single, Additive }

    public static class SceneManager
    {
        public static void LoadScene(string sceneName) { Host.RequestScene(sceneName); }
        /// <summary>
        /// The mode is ignored, so an additive load still destroys every root that is not kept,
        /// unlike Unity.
        /// </summary>
        public static void LoadScene(string sceneName, LoadSceneMode mode) { Host.RequestScene(sceneName); }
        public static AsyncOperation LoadSceneAsync(string sceneName) { return Host.RequestScene(sceneName); }
        /// <summary>
        /// Additive is ignored here as well; the loaded scene replaces the current one.
        /// </summary>
        public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode) { return Host.RequestScene(sceneName); }
    }
}
