/*
 * Connects the Unity player to an Android host. Public instance methods that take one string
 * receive commands, log them, and pass them on to scene loaders, game data or frame-rate settings.
 * Static methods log and send named events outward through PostEvent. PostEvent creates one
 * AndroidJavaClass on first use, caches it, and calls its static HandleEvent with an event name
 * and a message; demo builds skip it.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using UnityEngine.Networking;

public class NativeBridge : MonoBehaviour
{
    void Awake()
    {
        // Tells the host that Unity has loaded as soon as this object wakes; in demo builds this
        // only logs.
        NativeBridge.UnityLoaded();

        Application.targetFrameRate = 30;

        // Keeps the bridge alive across scene loads so later commands such as Resume can still
        // reach it.
        DontDestroyOnLoad(gameObject);
    }

    /// <summary>
    /// Java class handle cached by PostEvent; it stays null until the first event is sent and is
    /// reused after that.
    /// </summary>
    public static AndroidJavaClass s_Android;

    public void Init(string Param)
    {
        TraceLog.Instance.Log("[NativeBridge] Init :" + Param, LogLevel.Trace);

        // Stores the string unchanged as the user id, with no check for null or empty values.
        GameDataManager.UID = Param;
    }

    /// <summary>
    /// Unity 加载成功
    /// </summary>
    public static void UnityLoaded()
    {
        TraceLog.Instance.Log("[NativeBridge] UnityLoaded", LogLevel.Trace);

        PostEvent("UnityLoaded");
    }

    /// <summary>
    /// Unity 卸载
    /// </summary>
    public static void UnityExit()
    {
        TraceLog.Instance.Log("[NativeBridge] UnityExit", LogLevel.Trace);

        PostEvent("UnityExit");
    }

    /// <summary>
    /// Unity 低性能模式
    /// </summary>
    public static void Pause()
    {
        TraceLog.Instance.Log("[NativeBridge] Pause", LogLevel.Trace);

        // Drops rendering to one frame per second; only Resume or a new Awake sets it back to 30.
        Application.targetFrameRate = 1;
    }

    /// <summary>
    /// 判断是否装了ARCore
    /// </summary>
    /// <param name="Param">YES:安装了ARCore  NO:没有</param>
    public void IsARInstall(string Param)
    {
        TraceLog.Instance.Log("[NativeBridge] IsARInstall :" + Param, LogLevel.Trace);

        // Only the exact, case-sensitive "YES" counts; "yes", "NO" or anything else leaves ARCore
        // unfinished.
        if (Param == "YES")
        {
            GameDataManager.FinishARCore();
        }
    }

    /// <summary>
    /// 加载AR场景
    /// </summary>
    public void LoadARScene(string Param)
    {
        TraceLog.Instance.Log("[NativeBridge] LoadARScene :" + Param, LogLevel.Trace);

        SceneMG.LoadScene();
    }

    public void LoadARModel(string Param)
    {
        TraceLog.Instance.Log("[NativeBridge] LoadARModel :" + Param, LogLevel.Trace);

        // 单个AR加载
        SceneMG.LoadSingleARScene(Param);
    }

    /// <summary>
    /// Only logs the request; it loads nothing.
    /// </summary>
    public void LoadModel(string Param)
    {
        TraceLog.Instance.Log("[NativeBridge] LoadModel :" + Param, LogLevel.Trace);
    }

    public void LoadARHall(string Param)
    {
        TraceLog.Instance.Log("[NativeBridge] LoadARHall :" + Param, LogLevel.Trace);

        // 加载AR大厅
        LoadARCenterScene.LoadARBoxScene();
    }

    public void Resume(string Param)
    {
        TraceLog.Instance.Log("[NativeBridge] Resume :" + Param, LogLevel.Trace);

        Application.targetFrameRate = 30;
    }

    /// <summary>
    /// 加载自定义模型
    /// </summary>
    public void LoadModelShow(string Param)
    {
        TraceLog.Instance.Log("[NativeBridge] LoadModelShow :" + Param, LogLevel.Trace);

        SceneMG.LoadModelShowScene(Param);
    }

    /// <summary>
    /// 通知模型加载完成
    /// </summary>
    public static void ARReady()
    {
        TraceLog.Instance.Log("[NativeBridge] ARReady", LogLevel.Trace);

        PostEvent("ARReady");
    }

    /// <summary>
    /// 隐藏loading界面
    /// </summary>
    public static void HideLoading()
    {
        TraceLog.Instance.Log("[NativeBridge] HideLoading", LogLevel.Trace);

        PostEvent("HideLoading");
    }

    /// <summary>
    /// 模型加载完成
    /// </summary>
    public static void ModelLoaded()
    {
        TraceLog.Instance.Log("[NativeBridge] ModelLoaded", LogLevel.Trace);

        PostEvent("ModelLoaded");
    }

    /// <summary>
    /// AR截图
    /// </summary>
    public static void Photo(string JsonData)
    {
        TraceLog.Instance.Log("[NativeBridge] Photo Param :" + JsonData, LogLevel.Trace);

        PostEvent("Photo", JsonData);
    }

    public static void PublishPhoto()
    {
        TraceLog.Instance.Log("[NativeBridge] PublishPhoto", LogLevel.Trace);

        PostEvent("PublishPhoto");
    }

    /// <summary>
    /// 通知本地下载ARCore
    /// </summary>
    public static void InstallARCore()
    {
        TraceLog.Instance.Log("[NativeBridge] InstallARCore", LogLevel.Trace);

        PostEvent("InstallARCore");
    }

    public static void Error(string ErrorMsg)
    {
        // Unlike the other senders, this writes no trace log first.
        PostEvent("Error", ErrorMsg);
    }

    public static void PostEvent(string _Event, string _Msg = "")
    {
        // Demo builds return before any Java call, so no event leaves Unity.
        if (AppConst.IsDemo)
        {
            return;
        }

        if (s_Android == null)
        {
            s_Android = new AndroidJavaClass("com.zenritra.roshop.UnityBridge");
        }

        // With no message given, an empty string is sent, e.g. PostEvent("ARReady") calls
        // HandleEvent("ARReady", "").
        s_Android.CallStatic("HandleEvent", _Event, _Msg);
    }
}
