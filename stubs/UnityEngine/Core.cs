// Stand-in for the Unity engine core: objects, components, transforms, the MonoBehaviour lifecycle,
// coroutines, Invoke, Time, Application, Debug and PlayerPrefs. Plain in-memory work, no rendering;
// the host program drives it frame by frame through UnityEngine.Host.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{

    public enum PrimitiveType { Sphere, Capsule, Cylinder, Cube, Plane, Quad }
    public enum Space { World, Self }

    public class Object
    {
        internal bool m_Destroyed;
        string m_Name = "";

        public virtual string name { get { return m_Name; } set { m_Name = value; } }

        static bool IsNull(Object o) { return (object)o == null || o.m_Destroyed; }
        public static implicit operator bool(Object o) { return !IsNull(o); }
        public static bool operator ==(Object a, Object b)
        {
            bool an = IsNull(a), bn = IsNull(b);
            if (an || bn) return an && bn;
            return ReferenceEquals(a, b);
        }
        public static bool operator !=(Object a, Object b) { return !(a == b); }
        public override bool Equals(object o) { return ReferenceEquals(this, o) || (o == null && m_Destroyed); }
        public override int GetHashCode() { return base.GetHashCode(); }
        public override string ToString() { return name + " (" + GetType().Name + ")"; }

        public static Object Instantiate(Object original) { return Cloner.Clone(original); }
        public static T Instantiate<T>(T original) where T : Object { return (T)Cloner.Clone(original); }

        public static void Destroy(Object obj) { Host.DestroyLater(obj); }
        public static void DestroyImmediate(Object obj) { Host.DestroyNow(obj); }
        public static void DontDestroyOnLoad(Object target)
        {
            GameObject go = target is Component c ? c.gameObject : target as GameObject;
            // Marks the root of target's hierarchy as kept, even when target is a child. Unity
            // keeps only root objects and logs a warning, doing nothing, when given a child.
            if (go != null) go.transform.root.gameObject.m_DontDestroy = true;
        }

        public static T FindObjectOfType<T>() where T : Object
        {
            foreach (GameObject go in Host.AllActive())
            {
                if (go is T t) return t;
                foreach (Component c in go.m_Components) if (c is T ct) return ct;
            }
            return null;
        }
    }

    public sealed class GameObject : Object
    {
        internal List<Component> m_Components = new List<Component>();
        internal bool m_ActiveSelf = true;
        internal bool m_IsAsset;
        internal bool m_DontDestroy;
        public int layer;
        public string tag = "Untagged";
        public Transform transform { get; private set; }

        public GameObject() : this("New Game Object") { }
        public GameObject(string name) : this(name, new Type[0]) { }
        public GameObject(string name, params Type[] components)
        {
            this.name = name;
            m_IsAsset = Host.s_CreatingAsset;
            transform = components.Contains(typeof(RectTransform)) ? new RectTransform() : new Transform();
            transform.gameObject = this;
            m_Components.Add(transform);
            if (!m_IsAsset) Host.s_Roots.Add(this);
            foreach (Type t in components)
                if (t != typeof(RectTransform) && t != typeof(Transform)) AddComponent(t);
        }

        public GameObject gameObject { get { return this; } }
        public bool activeSelf { get { return m_ActiveSelf; } }
        public bool activeInHierarchy
        {
            get
            {
                if (m_Destroyed || !m_ActiveSelf) return false;
                Transform p = transform.m_Parent;
                return p == null ? !m_IsAsset : p.gameObject.activeInHierarchy;
            }
        }

        public void SetActive(bool value)
        {
            if (m_ActiveSelf == value || m_Destroyed) return;
            bool was = activeInHierarchy;
            m_ActiveSelf = value;
            bool now = activeInHierarchy;
            if (was != now) Host.Propagate(this, now);
        }

        public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }
        public Component AddComponent(Type type)
        {
            Component c = (Component)Activator.CreateInstance(type, true);
            c.gameObject = this;
            m_Components.Add(c);
            if (c is MonoBehaviour mb && activeInHierarchy) Host.Activate(mb);
            return c;
        }

        public T GetComponent<T>() { return (T)(object)GetComponent(typeof(T)); }
        public Component GetComponent(Type type)
        {
            foreach (Component c in m_Components) if (!c.m_Destroyed && type.IsInstanceOfType(c)) return c;
            return null;
        }
        public T[] GetComponents<T>() { return m_Components.Where(c => !c.m_Destroyed).OfType<T>().ToArray(); }
        public T GetComponentInChildren<T>() { return transform.GetComponentInChildren<T>(); }
        public T GetComponentInChildren<T>(bool includeInactive) { return transform.GetComponentInChildren<T>(includeInactive); }

        public static GameObject Find(string name)
        {
            if (name.Contains("/"))
            {
                // "/a/b" starts at a root; "a/b" at any active object named a
                string[] parts = name.TrimStart('/').Split(new[] { '/' }, 2);
                foreach (GameObject go in Host.AllActive().ToList())
                {
                    if (go.name != parts[0] || (name.StartsWith("/") && go.transform.parent != null)) continue;
                    Transform t = go.transform.Find(parts[1]);
                    if (t != null && t.gameObject.activeInHierarchy) return t.gameObject;
                }
                return null;
            }
            foreach (GameObject go in Host.AllActive()) if (go.name == name) return go;
            return null;
        }

        public static GameObject CreatePrimitive(PrimitiveType type)
        {
            GameObject go = new GameObject(type.ToString());
            go.AddComponent<MeshFilter>();
            go.AddComponent<MeshRenderer>().material = new Material(Shader.Find("Standard"));
            if (type == PrimitiveType.Quad || type == PrimitiveType.Plane) go.AddComponent<MeshCollider>();
            else go.AddComponent<BoxCollider>();
            return go;
        }

        public void SendMessage(string methodName) { SendMessage(methodName, null); }
        public void SendMessage(string methodName, object value)
        {
            bool received = false;
            foreach (MonoBehaviour mb in m_Components.OfType<MonoBehaviour>().ToList())
            {
                MethodInfo m = Host.FindMethod(mb.GetType(), methodName, value == null ? 0 : 1) ?? Host.FindMethod(mb.GetType(), methodName, 0);
                if (m == null) continue;
                received = true;
                Host.Call(mb, m, m.GetParameters().Length == 0 ? null : new[] { value });
            }
            if (!received) Debug.LogError("SendMessage " + methodName + " has no receiver!");
        }

        public override string ToString() { return name; }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform { get { return gameObject.transform; } }
        public override string name { get { return gameObject.name; } set { gameObject.name = value; } }
        public string tag { get { return gameObject.tag; } }
        public T GetComponent<T>() { return gameObject.GetComponent<T>(); }
        public Component GetComponent(Type t) { return gameObject.GetComponent(t); }
        public T[] GetComponents<T>() { return gameObject.GetComponents<T>(); }
        public T GetComponentInChildren<T>() { return gameObject.GetComponentInChildren<T>(); }
        public void SendMessage(string methodName, object value = null) { gameObject.SendMessage(methodName, value); }
    }

    public class Behaviour : Component
    {
        bool m_Enabled = true;
        public bool enabled
        {
            get { return m_Enabled; }
            set
            {
                if (m_Enabled == value) return;
                m_Enabled = value;
                if (this is MonoBehaviour mb && gameObject.activeInHierarchy && mb.m_Awoken)
                    Host.Call(mb, value ? "OnEnable" : "OnDisable");
            }
        }
        internal void SetEnabledSilently(bool value) { m_Enabled = value; }
        public bool isActiveAndEnabled { get { return m_Enabled && gameObject.activeInHierarchy; } }
    }

    public class YieldInstruction { }

    public sealed class Coroutine : YieldInstruction
    {
        internal MonoBehaviour m_Owner;
        internal Stack<IEnumerator> m_Stack = new Stack<IEnumerator>();
        internal object m_Wait;
        internal int m_ResumeFrame;
        internal bool m_Done;
    }

    public class WaitForSeconds : YieldInstruction
    {
        internal float m_Seconds;
        public WaitForSeconds(float seconds) { m_Seconds = seconds; }
    }

    public class AsyncOperation : YieldInstruction
    {
        bool m_Done;
        public bool isDone { get { return m_Done; } }
        internal void Complete()
        {
            if (m_Done) return;
            m_Done = true;
        }
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool m_Awoken, m_Started;

        public Coroutine StartCoroutine(IEnumerator routine) { return Host.StartCoroutine(this, routine); }
        public void StopAllCoroutines() { Host.StopCoroutines(this); }
        public void Invoke(string methodName, float time) { Host.s_Invokes.Add(new Host.Pending { owner = this, method = methodName, due = Time.time + time - 1e-4f }); }
        public void CancelInvoke() { Host.s_Invokes.RemoveAll(p => p.owner == (object)this); }
        public void CancelInvoke(string methodName) { Host.s_Invokes.RemoveAll(p => p.owner == (object)this && p.method == methodName); }
        public static void print(object message) { Debug.Log(message); }
    }

    public static class Time
    {
        /// <summary>
        /// This is a fixed step read from Host.DeltaTime, which is 1/30 s unless the host changes
        /// it. Unity measures each frame's real duration.
        /// </summary>
        public static float deltaTime { get { return Host.DeltaTime; } }
        public static float time { get; internal set; }
        public static int frameCount { get; internal set; }
    }

    public static class Screen
    {
        /// <summary>
        /// These are a fixed portrait size held in writable fields. Unity reads the size from the
        /// display through read-only properties.
        /// </summary>
        public static int width = 1080;
        public static int height = 1920;
    }

    public enum RuntimePlatform { OSXEditor = 0, OSXPlayer = 1, WindowsPlayer = 2, WindowsEditor = 7, IPhonePlayer = 8, Android = 11, LinuxPlayer = 13, LinuxEditor = 16 }
    public enum LogType { Error = 0, Assert = 1, Warning = 2, Log = 3, Exception = 4 }
    public enum UserAuthorization { WebCam = 1, Microphone = 2 }

    public static class Application
    {
        public delegate void LogCallback(string condition, string stackTrace, LogType type);
        public static event LogCallback logMessageReceived;
        /// <summary>
        /// This is fixed to Android unless it is assigned. Unity reports the platform that is
        /// actually running.
        /// </summary>
        public static RuntimePlatform platform = RuntimePlatform.Android;
        static string s_DataPath = Path.Combine(Path.GetTempPath(), "arapp-data");
        /// <summary>
        /// This is writable here, and setting it drops the cached PlayerPrefs so they reload from
        /// the new folder. Unity's property is read-only.
        /// </summary>
        public static string persistentDataPath
        {
            get { return s_DataPath; }
            set { s_DataPath = value; PlayerPrefs.Reload(); }
        }
        public static string dataPath = Path.Combine(AppContext.BaseDirectory, "Assets");
        public static int targetFrameRate = -1;
        static readonly HashSet<UserAuthorization> s_Granted = new HashSet<UserAuthorization>();

        /// <summary>
        /// Grants the permission at once and returns an operation that has already completed. Unity
        /// shows the user a prompt on platforms that ask.
        /// </summary>
        public static AsyncOperation RequestUserAuthorization(UserAuthorization mode)
        {
            s_Granted.Add(mode);
            AsyncOperation op = new AsyncOperation();
            op.Complete();
            return op;
        }
        public static bool HasUserAuthorization(UserAuthorization mode) { return s_Granted.Contains(mode); }
        internal static void ResetAuthorization() { s_Granted.Clear(); }

        internal static void Log(string message, LogType type)
        {
            // The stack trace handed to listeners is always empty, and nothing is written to a
            // console. Unity supplies a stack trace.
            if (logMessageReceived != null) logMessageReceived(message, "", type);
        }
    }

    public static class Debug
    {
        public static void Log(object message) { Application.Log(message == null ? "Null" : message.ToString(), LogType.Log); }
        public static void LogWarning(object message) { Application.Log(message == null ? "Null" : message.ToString(), LogType.Warning); }
        public static void LogError(object message) { Application.Log(message == null ? "Null" : message.ToString(), LogType.Error); }
        public static void LogException(Exception e) { Application.Log(e.GetType().Name + ": " + e.Message, LogType.Exception); }
    }

    /// <summary>PlayerPrefs kept in a file under persistentDataPath.</summary>
    public static class PlayerPrefs
    {
        static Dictionary<string, string> s_Values;
        static string FilePath { get { return Path.Combine(Application.persistentDataPath, "PlayerPrefs.txt"); } }

        internal static void Reload() { s_Values = null; }
        static Dictionary<string, string> Values
        {
            get
            {
                if (s_Values != null) return s_Values;
                s_Values = new Dictionary<string, string>();
                if (File.Exists(FilePath))
                    foreach (string line in File.ReadAllLines(FilePath))
                    {
                        int i = line.IndexOf('=');
                        if (i > 0) s_Values[Uri.UnescapeDataString(line.Substring(0, i))] = Uri.UnescapeDataString(line.Substring(i + 1));
                    }
                return s_Values;
            }
        }

        public static void Save()
        {
            Directory.CreateDirectory(Application.persistentDataPath);
            File.WriteAllLines(FilePath, Values.Select(kv => Uri.EscapeDataString(kv.Key) + "=" + Uri.EscapeDataString(kv.Value)));
        }
        /// <summary>
        /// Rewrites the whole file on every call. Unity keeps changes in memory until Save is
        /// called or the application quits.
        /// </summary>
        public static void SetString(string key, string value) { Values[key] = value; Save(); }
        public static string GetString(string key) { return GetString(key, ""); }
        public static string GetString(string key, string defaultValue) { return Values.TryGetValue(key, out string v) ? v : defaultValue; }
    }

    public static class JsonUtility
    {
        static readonly System.Text.Json.JsonSerializerOptions s_Options = new System.Text.Json.JsonSerializerOptions { IncludeFields = true };
        /// <summary>
        /// System.Text.Json writes public properties as well as fields. Unity's JsonUtility
        /// serializes fields only.
        /// </summary>
        public static string ToJson(object obj) { return System.Text.Json.JsonSerializer.Serialize(obj, obj.GetType(), s_Options); }
        public static T FromJson<T>(string json) { return System.Text.Json.JsonSerializer.Deserialize<T>(json, s_Options); }
    }
}
