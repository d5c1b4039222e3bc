// The host program: it plays Unity's player loop, the Android app (native messages to "MG", events
// back from UnityBridge) and the user's fingers, one typed command at a time.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Backend;
using UnityEngine;
using UnityEngine.UI;

public class AppOptions
{
    public bool Demo, NoAR, NoServer;
    public string Data = Path.Combine(Path.GetTempPath(), "arapp-example");
    public RuntimePlatform Platform = RuntimePlatform.Android;

    public static AppOptions Parse(string[] args)
    {
        AppOptions o = new AppOptions();
        for (int i = 0; i < args.Length; i++)
        {
            switch (args[i])
            {
                case "--demo": o.Demo = true; break;
                case "--no-ar": o.NoAR = true; break;
                case "--no-server": o.NoServer = true; break;
                case "--data": o.Data = args[++i]; break;
                case "--platform": o.Platform = args[++i] == "editor" ? RuntimePlatform.LinuxEditor : RuntimePlatform.Android; break;
                default: throw new ArgumentException("unknown flag " + args[i]);
            }
        }
        return o;
    }
}

public class App : IDisposable
{
    /// <summary>Frames run after each action, so that its effects show (0.5 s).</summary>
    public const float ActionSeconds = 0.5f;

    readonly TextWriter m_Out;
    public BackendServer Server;
    /// <summary>What the native app received: "Event msg".</summary>
    public readonly List<string> Native = new List<string>();
    /// <summary>Every trace line (Debug.Log*), errors prefixed with "ERROR ".</summary>
    public readonly List<string> Logs = new List<string>();

    public App(TextWriter output) { m_Out = output ?? TextWriter.Null; }

    public void Start(AppOptions o)
    {
        Host.Reset();
        Application.logMessageReceived -= OnLog;
        Application.logMessageReceived += OnLog;
        Directory.CreateDirectory(o.Data);
        Application.persistentDataPath = o.Data;
        Application.dataPath = Path.Combine(o.Data, "Assets");
        Application.platform = o.Platform;
        Host.ARSupported = !o.NoAR;
        Host.WebCams = new List<WebCamDevice> { new WebCamDevice("Back Camera", false), new WebCamDevice("Front Camera", true) };
        Host.NativeCall = OnNative;
        AppConst.IsDemo = o.Demo;
        GameDataManager.UID = "";
        GameDataManager.m_ARMode = ARMode.None;
        GameDataManager.NeedCheck = true;
        string baseUrl;
        if (o.NoServer) baseUrl = "http://127.0.0.1:" + FreePort() + "/";
        else
        {
            Server = BackendServer.Start();
            baseUrl = Server.BaseUrl;
        }
        AppConst.HttpPre = baseUrl;
        AppConst.ConfigHttpPre = baseUrl;
        AppConst.GuideUrlPre = baseUrl + "guide/";
        AppConst.ModelBgUrlPre = baseUrl + "bg/";
        Scenes.Register();
        Host.LoadScene("Entrance");
        Host.RunSeconds(ActionSeconds);
    }

    public static int FreePort()
    {
        TcpListener l = new TcpListener(IPAddress.Loopback, 0);
        l.Start();
        int port = ((IPEndPoint)l.LocalEndpoint).Port;
        l.Stop();
        return port;
    }

    void OnNative(string cls, string method, object[] args)
    {
        string line = string.Join(" ", args.Select(a => a == null ? "" : a.ToString())).Trim();
        Native.Add(line);
        m_Out.WriteLine("native <- " + line);
    }

    void OnLog(string condition, string stackTrace, LogType type)
    {
        string line = (type == LogType.Error || type == LogType.Exception ? "ERROR " : "") + condition;
        Logs.Add(line);
        m_Out.WriteLine("  " + line);
    }

    public void Dispose()
    {
        Application.logMessageReceived -= OnLog;
        Host.Reset();
        if (Server != null) Server.Dispose();
    }

    // ------------------------------------------------------------------ commands
    /// <summary>Runs one typed command; false for quit.</summary>
    public bool Exec(string line)
    {
        // Splitting drops empty entries, so runs of spaces collapse: "type Name  a   b" sets the
        // text to "a b", because send and type rejoin their words with single spaces.
        string[] a = line.Trim().Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
        // Blank lines and lines starting with # do nothing and keep the command loop going.
        if (a.Length == 0 || a[0].StartsWith("#")) return true;
        // A missing argument such as a[1] throws IndexOutOfRangeException, and a bad number throws
        // FormatException from F. Both are reported, and the loop goes on. Any other exception
        // propagates to the caller.
        try
        {
            switch (a[0])
            {
                case "quit": return false;
                // The parameter is optional. "send Foo" passes an empty string.
                case "send": Send(a[1], a.Length > 2 ? string.Join(" ", a.Skip(2)) : ""); break;
                case "click": Click(a[1]); break;
                case "tap": Tap(F(a[1]), F(a[2])); break;
                // The sixth number, the hold time in seconds, is optional and defaults to 0, which
                // means no hold frames.
                case "drag": Drag(new Vector2(F(a[1]), F(a[2])), new Vector2(F(a[3]), F(a[4])), a.Length > 5 ? F(a[5]) : 0f); break;
                case "pinch": Pinch(new Vector2(F(a[1]), F(a[2])), F(a[3])); break;
                case "twist": Twist(new Vector2(F(a[1]), F(a[2])), F(a[3])); break;
                // With only a name given, Skip(2) is empty and the field is set to "".
                case "type": Type(a[1], string.Join(" ", a.Skip(2))); break;
                case "camera": CameraAt(new Vector3(F(a[1]), F(a[2]), F(a[3]))); break;
                // Any value other than exactly "yes" turns AR support off.
                case "ar": Host.ARSupported = a[1] == "yes"; m_Out.WriteLine("AR support: " + a[1]); break;
                case "scene": UnityEngine.SceneManagement.SceneManager.LoadScene(a[1]); Host.RunSeconds(ActionSeconds); break;
                case "wait": Host.RunSeconds(F(a[1])); break;
                // Without a name the whole hierarchy is printed. Tree's text already ends in a
                // newline, so Write is used.
                case "tree": m_Out.Write(Tree(a.Length > 1 ? a[1] : null)); break;
                case "where": Where(a[1]); break;
                default: m_Out.WriteLine("unknown command: " + a[0]); break;
            }
        }
        catch (IndexOutOfRangeException) { m_Out.WriteLine("missing argument: " + line); }
        catch (FormatException) { m_Out.WriteLine("bad number: " + line); }
        // Every command except quit returns true, including the ones that printed an error.
        return true;
    }

    /// <summary>
    /// The invariant culture makes "1.5" parse the same whatever the machine's locale is.
    /// </summary>
    static float F(string s) { return float.Parse(s, CultureInfo.InvariantCulture); }

    /// <summary>
    /// Passes a string to the method named method on the active object "MG", then runs
    /// ActionSeconds of frames so its effects show.
    /// </summary>
    public void Send(string method, string param)
    {
        GameObject mg = GameObject.Find("MG");
        if (mg == null) { m_Out.WriteLine("no MG object"); return; }
        mg.SendMessage(method, param);
        Host.RunSeconds(ActionSeconds);
    }

    /// <summary>
    /// Calls the button's onClick listeners directly, with no pointer position or raycast involved.
    /// The object must be active and carry a Button.
    /// </summary>
    public void Click(string name)
    {
        GameObject go = GameObject.Find(name);
        Button b = go == null ? null : go.GetComponent<Button>();
        if (b == null) { m_Out.WriteLine("no active button " + name); return; }
        m_Out.WriteLine("click " + name);
        b.onClick.Invoke();
        Host.RunSeconds(ActionSeconds);
    }

    /// <summary>
    /// Only sets the text; no frames run here, unlike the other actions, so any effect shows during
    /// the next command's frames.
    /// </summary>
    public void Type(string name, string text)
    {
        GameObject go = GameObject.Find(name);
        InputField f = go == null ? null : go.GetComponent<InputField>();
        if (f == null) { m_Out.WriteLine("no active input field " + name); return; }
        f.text = text;
    }

    /// <summary>
    /// Moves Camera.main to a world position and runs ActionSeconds of frames. Rotation is left as
    /// it was.
    /// </summary>
    public void CameraAt(Vector3 pos)
    {
        Camera cam = Camera.main;
        if (cam == null) { m_Out.WriteLine("no camera"); return; }
        cam.transform.position = pos;
        Host.RunSeconds(ActionSeconds);
    }

    // ------------------------------------------------------------------ fingers
    const int Steps = 10;

    /// <summary>
    /// The finger is down for exactly one frame and is released before the ActionSeconds of
    /// settling frames.
    /// </summary>
    public void Tap(float x, float y)
    {
        Input.SetFinger(0, new Vector2(x, y));
        Host.Frame();
        Input.ReleaseAll();
        Host.RunSeconds(ActionSeconds);
    }

    /// <summary>One finger: down at a, held for hold seconds (simulated and real), moved to b, lifted.</summary>
    public void Drag(Vector2 a, Vector2 b, float hold)
    {
        Input.SetFinger(0, a);
        Host.Frame();
        // Hold frames are rounded up. With a frame time of 0.02 s, a hold of 0.5 gives 25 frames;
        // a hold of 0 gives none.
        int holdFrames = (int)Math.Ceiling(hold / Host.DeltaTime);
        for (int i = 0; i < holdFrames; i++)
        {
            // Each hold frame also sleeps the frame time in real milliseconds, truncated, so code
            // that measures wall-clock time sees the hold too.
            Thread.Sleep((int)(Host.DeltaTime * 1000));
            Host.Frame();
        }
        // Counting starts at 1 because the frame at a has already run. At i == Steps, Lerp gives
        // exactly b.
        for (int i = 1; i <= Steps; i++)
        {
            Input.SetFinger(0, Vector2.Lerp(a, b, (float)i / Steps));
            Host.Frame();
        }
        Input.ReleaseAll();
        Host.RunSeconds(ActionSeconds);
    }

    /// <summary>Two fingers around a center, from positions p(0) to p(1).</summary>
    void TwoFingers(Func<float, Vector2[]> p)
    {
        Vector2[] start = p(0);
        Input.SetFinger(0, start[0]);
        Input.SetFinger(1, start[1]);
        Host.Frame();
        for (int i = 1; i <= Steps; i++)
        {
            Vector2[] now = p((float)i / Steps);
            Input.SetFinger(0, now[0]);
            Input.SetFinger(1, now[1]);
            Host.Frame();
        }
        Input.ReleaseAll();
        Host.RunSeconds(ActionSeconds);
    }

    /// <summary>
    /// Both fingers sit on a horizontal line through c, each d away from it, and d goes linearly
    /// from 100 to 100 × factor. Factor 2 ends with the fingers 400 apart; factor 0.5 ends with
    /// them 100 apart.
    /// </summary>
    public void Pinch(Vector2 c, float factor)
    {
        const float r = 100f;
        TwoFingers(t =>
        {
            float d = r * (1 + (factor - 1) * t);
            return new[] { c - new Vector2(d, 0), c + new Vector2(d, 0) };
        });
    }

    /// <summary>
    /// The fingers stay opposite each other at radius 150 while their angle goes from 0
    /// (horizontal) to degrees. With 90 they end at c ± (0, 150).
    /// </summary>
    public void Twist(Vector2 c, float degrees)
    {
        const float r = 150f;
        TwoFingers(t =>
        {
            float ang = degrees * t * Mathf.Deg2Rad;
            Vector2 v = new Vector2((float)Math.Cos(ang), (float)Math.Sin(ang)) * r;
            return new[] { c + v, c - v };
        });
    }

    // ------------------------------------------------------------------ looking
    public void Where(string name)
    {
        GameObject go = GameObject.Find(name);
        if (go == null) { m_Out.WriteLine("no active object " + name); return; }
        if (go.transform is RectTransform rt)
        {
            Rect r = rt.ScreenRect();
            m_Out.WriteLine(string.Format(CultureInfo.InvariantCulture, "{0}: center {1:0} {2:0}, rect x {3:0}..{4:0} y {5:0}..{6:0}",
                name, r.x + r.width / 2, r.y + r.height / 2, r.x, r.x + r.width, r.y, r.y + r.height));
        }
        else m_Out.WriteLine(name + ": position " + go.transform.position);
    }

    /// <summary>
    /// Builds the text of the hierarchy: all roots from Host.Roots when name is null, otherwise the
    /// subtree of the active object of that name.
    /// </summary>
    public static string Tree(string name)
    {
        StringBuilder sb = new StringBuilder();
        if (name == null)
            foreach (GameObject root in Host.Roots) Node(sb, root.transform, 0);
        else
        {
            GameObject go = GameObject.Find(name);
            if (go == null) return "no active object " + name + "\n";
            Node(sb, go.transform, 0);
        }
        return sb.ToString();
    }

    /// <summary>
    /// Writes one line per object, indented two spaces per depth, then recurses into each child
    /// transform. Each line lists only the parts that differ from the defaults.
    /// </summary>
    static void Node(StringBuilder sb, Transform t, int depth)
    {
        GameObject go = t.gameObject;
        sb.Append(new string(' ', depth * 2)).Append(go.name);
        if (!go.activeSelf) sb.Append(" (inactive)");
        // "(kept)" is checked only on root objects.
        if (t.parent == null && Host.IsKept(go)) sb.Append(" (kept)");
        Text text = go.GetComponent<Text>();
        // Newlines are escaped so that each object stays on one line.
        if (text != null && text.text.Length > 0) sb.Append(" text=\"").Append(text.text.Replace("\n", "\\n")).Append('"');
        RawImage raw = go.GetComponent<RawImage>();
        // An empty texture name is left out, giving "texture=64x64" rather than "texture=bg
        // 64x64".
        if (raw != null && raw.texture != null) sb.Append(" texture=").Append(raw.texture.name.Length > 0 ? raw.texture.name + " " : "").Append(raw.texture.width).Append('x').Append(raw.texture.height);
        InputField input = go.GetComponent<InputField>();
        if (input != null) sb.Append(" input=\"").Append(input.text).Append('"');
        Renderer rend = go.GetComponent<Renderer>();
        if (rend != null && rend.materials.Length > 0) sb.Append(" material=").Append(string.Join(",", rend.materials.Select(m => m == null ? "null" : m.name)));
        // Position and rotation are shown only for non-UI transforms. The test uses the local
        // position, but the printed value is the world position.
        if (!(t is RectTransform))
        {
            if (t.localPosition != Vector3.zero) sb.Append(" pos=").Append(t.position);
            if (t.localEulerAngles != Vector3.zero) sb.Append(" rot=").Append(t.localEulerAngles);
        }
        // Scale is shown for every kind of transform, UI included.
        if (t.localScale != Vector3.one) sb.Append(" scale=").Append(t.localScale);
        // Lists MonoBehaviours that are not Graphics and whose type has no namespace, so
        // components from namespaces such as UnityEngine.UI are left out.
        string comps = string.Join(",", go.GetComponents<Component>().Where(c => c is MonoBehaviour && !(c is Graphic) && c.GetType().Namespace == null).Select(c => c.GetType().Name));
        if (comps.Length > 0) sb.Append(" [").Append(comps).Append(']');
        sb.Append('\n');
        foreach (Transform c in t) Node(sb, c, depth + 1);
    }
}
