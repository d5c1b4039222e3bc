/*
 * Runs the AR support check for the center scene. When NeedCheck is set it requests camera
 * permission and picks real AR if ARSession reports Ready. After an earlier FinishARCore it falls
 * back to virtual mode; otherwise it shows the ARCore install alert. The static LoadARBoxScene
 * opens the AR box scene only in real mode and otherwise shows the ConfirmBox, which BackTo closes
 * before exiting to the native side.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.Android;
using UnityEngine.XR.ARFoundation;

public class LoadARCenterScene : MonoBehaviour
{
    public GameObject loadingPrefab;
    //下载ARCore的弹出框
    public GameObject alertPrefab;

    //提示ARCore是否下载
    private LoadingLogic loadingLogic;
    /// <summary>
    /// While set, installing or cancelling calls FinishARCore so later checks skip the alert.
    /// </summary>
    private bool isNoTips = false;

    void Start()
    {
        InitScene();
    }

    void Update()
    {
    }

    private void InitScene()
    {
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
    /// Errors from the check go only to TraceLog. Loading is hidden and FinishARCore is called, as
    /// with the opt-out.
    /// </summary>
    private void Exception(string ExceptionStr)
    {
        TraceLog.Instance.Log("Exception : " + ExceptionStr, LogLevel.Error);
        loadingPrefab.SetActive(false);
        GameDataManager.FinishARCore();
    }

    //---------------------------------
    private IEnumerator CheckSupport()
    {
        // Check whether the user's device supports ARKit
        yield return ARSession.CheckAvailability();
        // Real mode needs ARSession.state to be Ready after CheckAvailability. States such as
        // NeedsInstall go on to the opt-out check.
        if (ARSession.state == ARSessionState.Ready)
        {
            TraceLog.Instance.Log("支持则使用真实AR", LogLevel.Trace);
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

        NativeBridge.HideLoading();
        alertPrefab.SetActive(true);
    }

    /// <summary>
    /// 跳转到下载页面
    /// </summary>
    public void GoToDownloadAR()
    {
        // FinishARCore is recorded only while the opt-out toggle is on.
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
    /// 加载ARBox场景
    /// </summary>
    public static void LoadARBoxScene()
    {
        // Static, so it needs no instance. In virtual mode it reveals the ConfirmBox under an
        // active Canvas; transform.Find also finds inactive children.
        if (GameDataManager.m_ARMode == ARMode.Real)
        {
            SceneMG.LoadSceneByName("ARShowBoxScene");
        }
        else
        {
            GameObject.Find("Canvas").transform.Find("ConfirmBox").gameObject.SetActive(true);
        }
    }

    public void BackTo()
    {
        // Hides the box, then signals native exit and pauses Unity.
        GameObject.Find("Canvas").transform.Find("ConfirmBox").gameObject.SetActive(false);
        NativeBridge.UnityExit();
        NativeBridge.Pause();
    }
}
