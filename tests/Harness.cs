// Runs the app as the example does (App), with its own data folder and backend stand-in, for one test.
using System;
using System.IO;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public sealed class Harness : IDisposable
{
    public readonly App App;
    public readonly StringWriter Out = new StringWriter();
    public readonly string Data;
    readonly bool m_OwnData;

    public Harness(bool demo = false, bool noAR = false, bool noServer = false, string data = null, RuntimePlatform platform = RuntimePlatform.Android)
    {
        m_OwnData = data == null;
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
