// Stand-in for Unity's rendering and device side, without rendering: Camera rays, renderers and
// materials, textures (PNG size, blank PNG capture), box colliders and Physics.Raycast, Animator,
// Handheld, WebCamTexture (the cameras the host lists) and the touch Input the host sets.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class Camera : Behaviour
    {
        public float fieldOfView = 60f;
        public float aspect { get { return (float)Screen.width / Screen.height; } }

        /// <summary>
        /// Falls back to the first enabled camera when none is tagged MainCamera. Unity's
        /// Camera.main returns null in that case.
        /// </summary>
        public static Camera main
        {
            get
            {
                Camera first = null;
                foreach (GameObject go in Host.AllActive())
                {
                    Camera c = go.GetComponent<Camera>();
                    if (c == null || !c.enabled) continue;
                    if (go.tag == "MainCamera") return c;
                    if (first == null) first = c;
                }
                return first;
            }
        }

        float TanHalf { get { return Mathf.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad); } }

        Vector3 LocalDir(Vector3 screen)
        {
            float nx = screen.x / Screen.width * 2f - 1f, ny = screen.y / Screen.height * 2f - 1f;
            return new Vector3(nx * TanHalf * aspect, ny * TanHalf, 1f);
        }

        public Ray ScreenPointToRay(Vector3 pos) { return new Ray(transform.position, transform.rotation * LocalDir(pos)); }
        public Vector3 ScreenToWorldPoint(Vector3 pos) { return transform.position + transform.rotation * (LocalDir(pos) * pos.z); }
        public Vector3 WorldToViewportPoint(Vector3 world)
        {
            Vector3 l = Quaternion.Inverse(transform.rotation) * (world - transform.position);
            float z = Mathf.Abs(l.z) < 1e-6f ? 1e-6f : l.z;
            return new Vector3((l.x / (z * TanHalf * aspect) + 1f) / 2f, (l.y / (z * TanHalf) + 1f) / 2f, l.z);
        }
        public Vector3 WorldToScreenPoint(Vector3 world)
        {
            Vector3 v = WorldToViewportPoint(world);
            return new Vector3(v.x * Screen.width, v.y * Screen.height, v.z);
        }
    }

    public class Shader
    {
        public string name;
        /// <summary>
        /// Always returns a new shader, even for an unknown name. Unity returns null when no shader
        /// has that name.
        /// </summary>
        public static Shader Find(string name) { return new Shader { name = name }; }
    }

    public class Material : Object
    {
        public Shader shader;
        public Texture mainTexture;
        public Material(Shader shader) { this.shader = shader; name = shader == null ? "" : shader.name; }
        public Material(Material source) { shader = source.shader; mainTexture = source.mainTexture; name = source.name; }
    }

    public class Texture : Object
    {
        public virtual int width { get; set; }
        public virtual int height { get; set; }
    }

    public enum TextureFormat { ARGB32 = 5, RGB24 = 3, RGBA32 = 4 }

    public class Texture2D : Texture
    {
        public Texture2D(int width, int height) { this.width = width; this.height = height; }
        public Texture2D(int width, int height, TextureFormat format, bool mipChain) : this(width, height) { }

        /// <summary>Reads the image's size from a PNG's header; false when the bytes are no PNG.</summary>
        public bool LoadImage(byte[] data)
        {
            // Accepts only PNG and reads only the width and height. Unity also decodes JPEG and
            // replaces the texture's pixels.
            if (data == null || data.Length < 24 || data[0] != 0x89 || data[1] != 'P' || data[2] != 'N' || data[3] != 'G') return false;
            width = (data[16] << 24) | (data[17] << 16) | (data[18] << 8) | data[19];
            height = (data[20] << 24) | (data[21] << 16) | (data[22] << 8) | data[23];
            return true;
        }
        public void ReadPixels(Rect source, int destX, int destY)
        {
            // Copies nothing, so the texture is unchanged. Unity reads the pixels from the active
            // render target.
            if (source.width > Screen.width || source.height > Screen.height) throw new ArgumentException("Trying to read pixel out of bounds");
        }
        public void Apply() { } // no GPU here: nothing to upload
        public byte[] EncodeToPNG()
        {
            // Gives a blank image of the texture's size rather than its contents, which Unity
            // would encode.
            if (width <= 0 || height <= 0) return null;
            return Backend.BlankPng.Create(width, height);
        }
    }

    public class MeshFilter : Component { }

    public class Renderer : Component
    {
        public bool enabled = true;
        public Material[] materials = new Material[0];
        public Material material
        {
            get { return materials.Length > 0 ? materials[0] : null; }
            set { materials = new[] { value }; }
        }
        /// <summary>A unit cube around the object, scaled.</summary>
        public Bounds bounds
        {
            get
            {
                Vector3 s = transform.lossyScale;
                return new Bounds(transform.position, new Vector3(Mathf.Abs(s.x), Mathf.Abs(s.y), Mathf.Abs(s.z)));
            }
        }
    }
    public class MeshRenderer : Renderer { }

    public class Collider : Component
    {
        public bool enabled = true;
        public virtual Bounds bounds
        {
            get
            {
                Vector3 s = transform.lossyScale;
                return new Bounds(transform.position, new Vector3(Mathf.Abs(s.x), Mathf.Abs(s.y), Mathf.Abs(s.z)));
            }
        }
    }
    public class BoxCollider : Collider
    {
        public Vector3 center = Vector3.zero;
        public Vector3 size = Vector3.one;
        public override Bounds bounds
        {
            get
            {
                Vector3 s = Vector3.Scale(transform.lossyScale, size);
                return new Bounds(transform.TransformPoint(center), new Vector3(Mathf.Abs(s.x), Mathf.Abs(s.y), Mathf.Abs(s.z)));
            }
        }
    }
    public class MeshCollider : Collider { }

    public struct RaycastHit
    {
        public Collider collider;
        public Vector3 point;
        public float distance;
        public Transform transform { get { return collider == null ? null : collider.transform; } }
    }

    public static class Physics
    {
        public static bool Raycast(Ray ray, out RaycastHit hitInfo) { return Raycast(ray, out hitInfo, float.PositiveInfinity); }
        /// <summary>Against the boxes of the active, enabled colliders; the nearest hit.</summary>
        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance)
        {
            hitInfo = default(RaycastHit);
            float best = maxDistance;
            bool hit = false;
            foreach (GameObject go in Host.AllActive())
                foreach (Collider c in go.GetComponents<Collider>())
                {
                    if (!c.enabled || !Slab(ray, c.bounds, out float t) || t > best) continue;
                    best = t; hit = true;
                    hitInfo = new RaycastHit { collider = c, distance = t, point = ray.GetPoint(t) };
                }
            return hit;
        }

        static bool Slab(Ray r, Bounds b, out float t)
        {
            // Because tmin starts at 0, a ray whose origin lies inside a box hits it at distance
            // 0. Unity's Raycast does not detect colliders the ray starts inside. Every collider,
            // mesh colliders included, is tested only as its axis-aligned bounds box.
            float tmin = 0, tmax = float.PositiveInfinity;
            float[] o = { r.origin.x, r.origin.y, r.origin.z }, d = { r.direction.x, r.direction.y, r.direction.z };
            float[] lo = { b.min.x, b.min.y, b.min.z }, hi = { b.max.x, b.max.y, b.max.z };
            t = 0;
            for (int i = 0; i < 3; i++)
            {
                if (Math.Abs(d[i]) < 1e-8f)
                {
                    if (o[i] < lo[i] || o[i] > hi[i]) return false;
                    continue;
                }
                float t1 = (lo[i] - o[i]) / d[i], t2 = (hi[i] - o[i]) / d[i];
                tmin = Math.Max(tmin, Math.Min(t1, t2));
                tmax = Math.Min(tmax, Math.Max(t1, t2));
            }
            t = tmin;
            return tmin <= tmax;
        }
    }

    public class Animator : Behaviour
    {
        readonly Dictionary<string, bool> m_Bools = new Dictionary<string, bool>();
        public void SetBool(string name, bool value) { m_Bools[name] = value; }
        public bool GetBool(string name) { return m_Bools.TryGetValue(name, out bool v) && v; }
    }

    public static class Handheld
    {
        public static void Vibrate() { Host.Vibrations++; }
    }

    public struct WebCamDevice
    {
        public string name;
        public bool isFrontFacing;
        public WebCamDevice(string name, bool isFrontFacing) { this.name = name; this.isFrontFacing = isFrontFacing; }
    }

    /// <summary>A phone camera as a texture: once playing, it takes a few frames to open, then a frame arrives
    /// every frame. Until the first one its size is Unity's 16 x 16 placeholder; the frames have the requested size.</summary>
    public class WebCamTexture : Texture
    {
        const int OpenFrames = 3;
        int m_PlayFrame = -1, m_Width, m_Height;
        public string deviceName;
        public WebCamTexture(string deviceName, int requestedWidth, int requestedHeight, int requestedFPS)
        {
            this.deviceName = deviceName; m_Width = requestedWidth; m_Height = requestedHeight;
            name = deviceName;
        }
        public override int width { get { return didUpdateThisFrame ? m_Width : 16; } }
        public override int height { get { return didUpdateThisFrame ? m_Height : 16; } }
        public static WebCamDevice[] devices { get { return Host.WebCams.ToArray(); } }
        /// <summary>
        /// Always 0 here. Unity reports the rotation the device's camera frames need.
        /// </summary>
        public int videoRotationAngle { get { return 0; } }
        public bool didUpdateThisFrame { get { return m_PlayFrame >= 0 && Time.frameCount >= m_PlayFrame + OpenFrames; } }
        public void Play() { m_PlayFrame = Time.frameCount; Debug.Log("[WebCam] Play " + deviceName); }
        public void Stop() { m_PlayFrame = -1; Debug.Log("[WebCam] Stop " + deviceName); }
    }

    public enum TouchPhase { Began, Moved, Stationary, Ended, Canceled }

    public struct Touch
    {
        public int fingerId;
        public Vector2 position;
        public TouchPhase phase;
    }

    /// <summary>The touches of the screen: the host sets the fingers that are down for the next frames.</summary>
    public static class Input
    {
        static readonly SortedDictionary<int, Vector2> s_Next = new SortedDictionary<int, Vector2>();
        static Dictionary<int, Vector2> s_Prev = new Dictionary<int, Vector2>();
        static List<Touch> s_Touches = new List<Touch>();

        /// <summary>Puts finger id down (or moves it) at a screen point, from the next frame on.</summary>
        public static void SetFinger(int id, Vector2 position) { s_Next[id] = position; }
        public static void ReleaseAll() { s_Next.Clear(); }

        internal static void Reset() { s_Next.Clear(); s_Prev.Clear(); s_Touches.Clear(); }

        internal static void BeginFrame()
        {
            List<Touch> list = new List<Touch>();
            foreach (KeyValuePair<int, Vector2> kv in s_Next)
            {
                bool had = s_Prev.TryGetValue(kv.Key, out Vector2 last);
                list.Add(new Touch
                {
                    fingerId = kv.Key, position = kv.Value,
                    phase = !had ? TouchPhase.Began : kv.Value == last ? TouchPhase.Stationary : TouchPhase.Moved
                });
            }
            foreach (KeyValuePair<int, Vector2> kv in s_Prev)
                if (!s_Next.ContainsKey(kv.Key)) list.Add(new Touch { fingerId = kv.Key, position = kv.Value, phase = TouchPhase.Ended });
            s_Touches = list;
            s_Prev = new Dictionary<int, Vector2>(s_Next);
        }

        /// <summary>Touches that are down this frame (a touch that ended is reported once, as Ended).</summary>
        public static int touchCount { get { return s_Touches.Count(t => t.phase != TouchPhase.Ended); } }
        /// <summary>
        /// Touches in the Ended phase are left out of touchCount and GetTouch and reach only
        /// AllTouches. Unity includes a touch in its Ended phase for the frame it lifts.
        /// </summary>
        public static Touch GetTouch(int index) { return s_Touches.Where(t => t.phase != TouchPhase.Ended).ElementAt(index); }
        internal static List<Touch> AllTouches { get { return s_Touches; } }
    }
}
