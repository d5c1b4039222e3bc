/*
 * Runs the home scene. It finds the NativeBridge on the MG object, and when
 * GameDataManager.NeedCheck is set it requests camera permission and checks AR support. A
 * supported device gets real AR mode. Otherwise, unless FinishARCore was recorded earlier, an
 * alert offers to install ARCore, and cancelling falls back to virtual mode. Each scene-launch
 * method calls nb.Resume first, and some set static fields that the target scene reads.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.Android;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using UnityEngine.XR.ARFoundation;

public class HomeSceneManger : MonoBehaviour
{
    public GameObject loadingPrefab;
    //下载ARCore的弹出框
    public GameObject alertPrefab;

    //提示ARCore是否下载
    private LoadingLogic loadingLogic;
    private NativeBridge nb;
    /// <summary>
    /// Toggled by NoTips. While set, installing or cancelling calls FinishARCore, which persists
    /// the choice so later checks skip the alert.
    /// </summary>
    private bool isNoTips = false;
    public Text text;

    void Start()
    {
        InitScene();
    }

    void Update()
    {
    }

    private void InitScene()
    {
        if (nb == null)
        {
            // MG is the object the entrance bootstrap creates, so this scene relies on being
            // reached after it.
            GameObject go = GameObject.Find("MG");
            nb = go.GetComponent<NativeBridge>();
        }

        nb.Init("49222");
        // Falls back to an active object named Loading when none was assigned.
        if (loadingPrefab == null)
        {
            loadingPrefab = GameObject.Find("Loading");
        }

        isNoTips = false;

        loadingPrefab.SetActive(false);
        alertPrefab.SetActive(false);
        //显示Loading
        loadingLogic = loadingPrefab.GetComponent<LoadingLogic>();
        if (GameDataManager.NeedCheck)
        {
            CheckCameraPermission();
            // The check runs wrapped with Exception as its error handler.
            StartCoroutine(new CatchableEnumerator(CheckSupport(), Exception)); //一边加载一边在加载场景
        }
    }

    /// <summary>
    /// 开启相机权限，不然ARCore无法工作
    /// </summary>
    void CheckCameraPermission()
    {
        if (!Permission.HasUserAuthorizedPermission(Permission.Camera))
        {
            Permission.RequestUserPermission(Permission.Camera);
        }
    }

    /// <summary>
    /// Error handler for the support check. It shows the message on screen, hides loading and calls
    /// FinishARCore, the same call the opt-out uses.
    /// </summary>
    private void Exception(string ExceptionStr)
    {
        text.text = "Exception : " + ExceptionStr;
        Debug.LogError("Exception : " + ExceptionStr);
        loadingPrefab.SetActive(false);
        GameDataManager.FinishARCore();
    }
    
    //---------------------------------
    private IEnumerator CheckSupport()
    {
        // Check whether the user's device supports ARKit
        yield return ARSession.CheckAvailability();

        // Only the Ready state counts as support; every other state falls through to the opt-out
        // check.
        if (ARSession.state == ARSessionState.Ready)
        {
            TraceLog.Instance.Log("支持则使用真实AR" , LogLevel.Trace);
            GameDataManager.m_ARMode = ARMode.Real;
            NativeBridge.ARReady();
            yield break;
        }
        //有个操作标志，表示不再提示是否下载ARCore
        if (GameDataManager.IsFinishARCore())
        {
            TraceLog.Instance.Log("用户取消下载ARCore提示", LogLevel.Trace);
            GameDataManager.m_ARMode = ARMode.Virtual;
            NativeBridge.ARReady();
            yield break;
        }

        // Alert path: the native loading overlay is hidden and the alert is shown. GoToDownloadAR
        // or CancleDownLoad completes the choice.
        NativeBridge.HideLoading();
        alertPrefab.SetActive(true);
    }
    /// <summary>
    /// 选项清除，仅测试使用
    /// </summary>
    public void Clear()
    {
        GameDataManager.ClearFinishARCore();
    }

    /// <summary>
    /// 跳转到下载页面
    /// </summary>
    public void GoToDownloadAR()
    {
        // Unlike CancleDownLoad, this sets no AR mode and does not call ARReady.
        if (isNoTips)
        {
            GameDataManager.FinishARCore();
        }

        NativeBridge.InstallARCore();
        alertPrefab.SetActive(false);
    }

    public void CancleDownLoad()
    {
        if (isNoTips)
        {
            GameDataManager.FinishARCore();
        }

        GameDataManager.m_ARMode = ARMode.Virtual;
        NativeBridge.ARReady();
        alertPrefab.SetActive(false);
    }

    /// <summary>
    /// 本次生命周期不再提示下载页面
    /// </summary>
    /// <param name="go"></param>
    public void NoTips(GameObject go)
    {
        // Flips the opt-out flag and shows go only while the flag is set.
        if (isNoTips)
        {
            isNoTips = false;
            go.SetActive(false);
        }
        else
        {
            isNoTips = true;
            go.SetActive(true);
        }
    }

    /// <summary>
    /// 加载AR虚拟主页
    /// </summary>
    public void LoadVituralScene()
    {
        nb.Resume("");
        // Set before loading so ARVituralManager.Init takes the list path.
        ARVituralManager.ShowType = 1;
        SceneManager.LoadScene("ARShowScene");
    }
    
    /// <summary>
    /// 加载场景
    /// </summary>
    public void LoadScene()
    {
        nb.Resume("");
        SceneMG.LoadScene();
    }

    /// <summary>
    /// 加载单例的AR场景
    /// </summary>
    /// <param name="name"></param>
    public void LoadSingleARScene(string name)
    {
        nb.Resume("");
        SceneMG.LoadSingleARScene(name);
    }

    /// <summary>
    /// 加载ARBox场景
    /// </summary>
    public void LoadARBoxScene()
    {
        nb.Resume("");
        SceneManager.LoadScene("ARShowBoxScene");
    }

    /// <summary>
    /// 加载模型测试场景
    /// </summary>
    public void LoadTestScene(string name)
    {
        nb.Resume("");
        // Static name that LoadModelTestMG.Init loads in the TestModel scene.
        LoadModelTestMG.ShowModelName = name;
        SceneManager.LoadScene("TestModel");
    }

    /// <summary>
    /// 打开模型显示
    /// </summary>
    /// <param name="name"></param>
    public void LoadModelShowScene(string name)
    {
        nb.Resume("");
        SceneMG.LoadModelShowScene(name);

    }
    
    public void LoadOtherBox(string UUID)
    {
        nb.Resume("");
        SceneMG.LoadOtherARBox(UUID);
    }
}
