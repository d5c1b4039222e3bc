// Stand-in for the Addressables package: LoadAssetAsync completes on a later frame, Succeeded with a
// blank placeholder named after the key (a GameObject with a renderer and a box collider, or a
// Material) when the key is in the catalog file addressables.json, Failed otherwise. Each handle holds its
// key until Release; the last release unloads the asset.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine.ResourceManagement.AsyncOperations;

namespace UnityEngine.ResourceManagement.AsyncOperations
{
    public enum AsyncOperationStatus { None, Succeeded, Failed }

    /// <summary>
    /// This handle is a class, so it can be null and copies share one state, while the Addressables
    /// handle is a struct.
    /// </summary>
    public class AsyncOperationHandle<TObject>
    {
        readonly List<Action<AsyncOperationHandle<TObject>>> m_Completed = new List<Action<AsyncOperationHandle<TObject>>>();
        public AsyncOperationStatus Status { get; private set; }
        public TObject Result { get; private set; }
        public string DebugName { get; internal set; }
        public Exception OperationException { get; private set; }
        internal bool m_Released;
        public bool IsDone { get { return Status != AsyncOperationStatus.None; } }

        /// <summary>Also fires for a handler added after completion.</summary>
        public event Action<AsyncOperationHandle<TObject>> Completed
        {
            add { if (IsDone) Fire(value); else m_Completed.Add(value); }
            remove { m_Completed.Remove(value); }
        }

        internal void Complete(TObject result, Exception error)
        {
            Result = result;
            OperationException = error;
            Status = error == null ? AsyncOperationStatus.Succeeded : AsyncOperationStatus.Failed;
            foreach (Action<AsyncOperationHandle<TObject>> a in m_Completed.ToList()) Fire(a);
            m_Completed.Clear();
        }

        void Fire(Action<AsyncOperationHandle<TObject>> a)
        {
            try { a(this); }
            catch (Exception e) { Debug.LogException(e); }
        }

        public override string ToString()
        {
            return "AsyncOperationHandle<" + typeof(TObject).Name + ">(" + DebugName + ") " + Status + (OperationException == null ? "" : ": " + OperationException.Message);
        }
    }
}

namespace UnityEngine.AddressableAssets
{
    public class InvalidKeyException : Exception
    {
        public InvalidKeyException(object key, Type type) : base("InvalidKeyException: No Location found for Key=" + key + ", Type=" + type.Name) { }
    }

    public static class Addressables
    {
        static HashSet<string> s_Catalog;
        static readonly Dictionary<string, Object> s_Assets = new Dictionary<string, Object>();
        static readonly Dictionary<string, int> s_Held = new Dictionary<string, int>();

        /// <summary>How many handles of key are not released yet.</summary>
        public static int Held(object key) { return s_Held.TryGetValue(key.ToString(), out int n) ? n : 0; }

        static HashSet<string> Catalog
        {
            get
            {
                if (s_Catalog == null)
                {
                    string file = Path.Combine(AppContext.BaseDirectory, "addressables.json");
                    s_Catalog = new HashSet<string>(System.Text.Json.JsonSerializer.Deserialize<string[]>(File.ReadAllText(file)));
                }
                return s_Catalog;
            }
        }

        public static AsyncOperationHandle<TObject> LoadAssetAsync<TObject>(object key)
        {
            string k = key == null ? "" : key.ToString();
            AsyncOperationHandle<TObject> handle = new AsyncOperationHandle<TObject> { DebugName = k };
            s_Held[k] = Held(k) + 1;
            Host.NextFrame(() =>
            {
                if (!Catalog.Contains(k)) { handle.Complete(default(TObject), new InvalidKeyException(k, typeof(TObject))); return; }
                handle.Complete((TObject)(object)Asset(k, typeof(TObject)), null);
            });
            return handle;
        }

        /// <summary>Drops the handle's hold on its key; when none is left the asset is unloaded.</summary>
        public static void Release<TObject>(AsyncOperationHandle<TObject> handle)
        {
            if (handle == null || handle.m_Released) throw new Exception("Attempting to use an invalid operation handle");
            handle.m_Released = true;
            string k = handle.DebugName;
            if ((s_Held[k] -= 1) > 0) return;
            s_Held.Remove(k);
            s_Assets.Remove(typeof(TObject).Name + ":" + k);
        }

        static Object Asset(string key, Type type)
        {
            string id = type.Name + ":" + key;
            if (s_Assets.TryGetValue(id, out Object o)) return o;
            if (type == typeof(Material)) o = new Material(Shader.Find("Standard")) { name = key };
            else
            {
                bool was = Host.s_CreatingAsset;
                Host.s_CreatingAsset = true;
                GameObject go = new GameObject(key);
                go.AddComponent<MeshFilter>();
                go.AddComponent<MeshRenderer>().material = new Material(Shader.Find("Standard")) { name = key };
                go.AddComponent<BoxCollider>();
                Host.s_CreatingAsset = was;
                o = go;
            }
            return s_Assets[id] = o;
        }
    }
}
