/*
 * Loads Unity scenes by name after logging the load. Before loading, it sets static fields on the
 * target scene's manager class (which model to show, or whose hall to visit); static fields
 * outlive the scene change, so the new scene's manager can read them. GameDataManager.m_ARMode
 * chooses between the camera-AR scene and the virtual one, and Real is the only mode that picks
 * ARShowScene.
 */
using UnityEngine.SceneManagement;

/// <summary>
/// 场景管理
/// </summary>
public class SceneMG
{
    public static void Init()
    {
        TraceLog.Instance.Log("[SceneMG] Init", LogLevel.Trace);
    }

    public static void LoadSceneByName(string name)
    {
        TraceLog.Instance.Log("[SceneMG] LoadScene " + name, LogLevel.Trace);
        SceneManager.LoadScene(name);
    }

    /// <summary>
    /// 按当前AR模式加载模型列表场景
    /// </summary>
    public static void LoadScene()
    {
        if (GameDataManager.m_ARMode == ARMode.Real)
        {
            // ShowType 1 asks for the model list, while LoadSingleARScene sets 0 together with a
            // model name.
            ARShowSceneManager.ShowType = 1;
            LoadSceneByName("ARShowScene");
        }
        else
        {
            ARVituralManager.ShowType = 1;
            LoadSceneByName("ARVituralScene");
        }
    }

    /// <summary>
    /// 按当前AR模式加载单个模型场景
    /// </summary>
    public static void LoadSingleARScene(string name)
    {
        if (GameDataManager.m_ARMode == ARMode.Real)
        {
            ARShowSceneManager.ShowType = 0;
            ARShowSceneManager.ShowModelName = name;
            LoadSceneByName("ARShowScene");
        }
        else
        {
            ARVituralManager.ShowType = 0;
            ARVituralManager.ShowModelName = name;
            LoadSceneByName("ARVituralScene");
        }
    }

    /// <summary>
    /// 模型展示场景
    /// </summary>
    public static void LoadModelShowScene(string name)
    {
        // The scene name is TestModel, while its manager class is LoadModelTestMG.
        LoadModelTestMG.ShowModelName = name;
        LoadSceneByName("TestModel");
    }

    /// <summary>
    /// 参观别人的展馆
    /// </summary>
    public static void LoadOtherARBox(string uuid)
    {
        AROtherBoxScene.UUID = uuid;
        LoadSceneByName("AROtherBoxScene");
    }
}
