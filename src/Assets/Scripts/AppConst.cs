/// <summary>
/// 全局配置，服务器地址指向本机（示例与测试启动时改为本地服务的端口）
/// </summary>
public class AppConst
{
    /// <summary> Demo模式：使用测试入口，不与原生通信 </summary>
    public static bool IsDemo = false;

    /// <summary> 玩偶列表服务 </summary>
    public static string HttpPre = "http://127.0.0.1:8080/";

    /// <summary> 展馆配置服务 </summary>
    public static string ConfigHttpPre = "http://127.0.0.1:8080/";

    /// <summary> 引导图配置 </summary>
    public static string GuideUrlPre = "http://127.0.0.1:8080/guide/";

    /// <summary> 模型展示背景图 </summary>
    public static string ModelBgUrlPre = "http://127.0.0.1:8080/bg/";
}
