/// <summary>
/// 数据统计：进入场景与退出场景
/// </summary>
public class DataAnalysis
{
    /// <summary>
    /// Stays null until Init runs.
    /// </summary>
    public static DataAnalysis Instance;

    /// <summary>
    /// Repeated calls keep the first instance.
    /// </summary>
    public static void Init()
    {
        if (Instance == null)
        {
            Instance = new DataAnalysis();
        }
    }

    /// <summary>
    /// 进入场景
    /// </summary>
    public void SceneEnter(string scene, int modelCount)
    {
        // Saved with save = true, so each entry also goes to the trace log file; TraceLog.Init
        // must have run before this call.
        TraceLog.Instance.Log("[DataAnalysis] SceneEnter scene:" + scene + " modelCount:" + modelCount, LogLevel.Trace, true);
    }

    /// <summary>
    /// 退出场景
    /// </summary>
    /// <param name="reason">退出原因</param>
    /// <param name="netStatus">网络状态 YES/NO</param>
    /// <param name="stayTime">停留时间(毫秒)</param>
    public void SceneExist(string scene, int modelCount, string reason, string netStatus, long stayTime)
    {
        TraceLog.Instance.Log("[DataAnalysis] SceneExist scene:" + scene + " modelCount:" + modelCount + " reason:" + reason + " net:" + netStatus + " stay:" + stayTime, LogLevel.Trace, true);
    }
}
