// Runs the app as the example does (App), with its own data folder and backend stand-in, for one test.
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Tests run one at a time because the scene, Host and AppConst are shared by the whole process.
/// </summary>
public sealed class Harness : IDisposable
{
    public readonly App App;
    public readonly StringWriter Out = new StringWriter();
    public readonly string Data;
    readonly bool m_OwnData;

    public Harness(bool demo = false, bool noAR = false, bool noServer = false, string data = null, RuntimePlatform platform = RuntimePlatform.Android)
    {
        // Only a folder the harness created itself is deleted on Dispose. A folder passed in is
        // left in place.
        m_OwnData = data == null;
        // The "N" format gives 32 hex digits with no hyphens, so each harness gets its own folder.
        Data = data ?? Path.Combine(Path.GetTempPath(), "arapp-test-" + Guid.NewGuid().ToString("N"));
        App = new App(Out);
        App.Start(new AppOptions { Demo = demo, NoAR = noAR, NoServer = noServer, Data = Data, Platform = platform });
    }

    /// <summary>Typed commands, as a user would.</summary>
    public void Run(params string[] commands)
    {
        foreach (string c in commands) App.Exec(c);
    }

    public static GameObject Find(string name) { return GameObject.Find(name); }
    public string Output { get { return Out.ToString(); } }

    public void Dispose()
    {
        App.Dispose();
        if (m_OwnData && Directory.Exists(Data)) Directory.Delete(Data, true);
    }
}

/// <summary>A server that answers every request with a web page (200), as a proxy's error page would.</summary>
public sealed class PageServer : IDisposable
{
    readonly HttpListener m_Listener = new HttpListener();
    /// <summary>
    /// The port is chosen once, when the server is constructed.
    /// </summary>
    public readonly string BaseUrl = "http://127.0.0.1:" + App.FreePort() + "/";

    public PageServer()
    {
        m_Listener.Prefixes.Add(BaseUrl);
        m_Listener.Start();
        // This is a background thread so it cannot keep the test process alive.
        new Thread(() =>
        {
            byte[] page = Encoding.UTF8.GetBytes("<html><body>502 Bad Gateway</body></html>");
            while (m_Listener.IsListening)
            {
                try
                {
                    HttpListenerContext c = m_Listener.GetContext();
                    c.Response.OutputStream.Write(page, 0, page.Length);
                    c.Response.Close();
                }
                catch (Exception) { return; }  // stopped
            }
        }) { IsBackground = true }.Start();
    }

    public void Dispose() { m_Listener.Close(); }
}
