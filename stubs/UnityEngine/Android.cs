// Stand-in for Unity's Android side: AndroidJavaClass hands static calls to the host (the native app),
// camera permission granted when requested; and Visual Scripting's AddComponent shortcut.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class AndroidJavaClass : IDisposable
    {
        readonly string m_ClassName;
        public AndroidJavaClass(string className) { m_ClassName = className; }
        public void CallStatic(string methodName, params object[] args)
        {
            if (Host.NativeCall != null) Host.NativeCall(m_ClassName, methodName, args);
            else Debug.LogError("AndroidJavaClass " + m_ClassName + "." + methodName + ": no native app");
        }
        public void Dispose() { }
    }
}

namespace UnityEngine.Android
{
    public struct Permission
    {
        public const string Camera = "android.permission.CAMERA";
        internal static readonly HashSet<string> s_Granted = new HashSet<string>();
        public static bool HasUserAuthorizedPermission(string permission) { return s_Granted.Contains(permission); }
        public static void RequestUserPermission(string permission)
        {
            Debug.Log("[Permission] request " + permission);
            // The permission is granted at once with no prompt, while on a device the request
            // shows a system dialog and the answer comes only after the user responds.
            s_Granted.Add(permission);
        }
    }
}

namespace Unity.VisualScripting
{
    public static class ComponentHolderProtocol
    {
        public static T AddComponent<T>(this UnityEngine.Object uo) where T : UnityEngine.Component
        {
            UnityEngine.GameObject go = uo is UnityEngine.Component c ? c.gameObject : (UnityEngine.GameObject)uo;
            return go.AddComponent<T>();
        }
    }
}
