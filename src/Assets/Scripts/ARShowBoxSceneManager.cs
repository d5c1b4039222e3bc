/*
 * Runs the AR box scene: at Start it wires up the sibling managers, sets the starting panel
 * states, spawns the box model hidden and hands it to the placing and part-changing managers.
 * Update then waits for the first touch that hits inside a detected plane, puts the box there and
 * shuts off plane detection and raycasting, while ReFind turns them back on and hides the box for
 * another placement. Start time, model count and network status are kept for the analytics sent on
 * photo and on exit, and the remaining public methods flip UI panels.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.XR.ARFoundation;
using UnityEngine.XR.ARSubsystems;
using UnityEngine.UI;
using LitJson;

public class ARShowBoxSceneManager : MonoBehaviour
{
    public GameObject sessionPrefab;
    public GameObject sessionOrignPrefab;
    /// <summary>
    /// Refilled by every Raycast call; only the closest hit is read.
    /// </summary>
    static List<ARRaycastHit> s_Hits = new List<ARRaycastHit>();

    ARRaycastManager m_RaycastManager;
    ARPlaneManager m_ARPlaneManager;
    ARSession m_ARSession;
    /// <summary>
    /// True while waiting for the box to be placed; Update does nothing once it is false.
    /// </summary>
    bool canPlane;


    public GameObject LoadingPrefab;
    public GameObject DisplayPanelPrefab;
    public GameObject arTipInfoPrefab;
    public GameObject tipInfoPrefab;
    public GameObject BoxPartPanelPrefab;

    public GameObject SettingOpenGo;
    public GameObject SettingCloseGo;

    GameObject boxGo;

    public GameObject UIRootGo;
    public GameObject ShowUIGo;

    public GameObject HiddenUIGo;
    /// <summary>
    /// Set while the main UI is hidden; ChangeModel only acts then.
    /// </summary>
    private bool isHiddenUI;

    ARBoxDollPutMG m_ARBoxDollPutMG;
    ARBoxChangePartMG m_ARBoxChangePartMG;
    ARBoxGudieUI m_ARBoxGudieUI;

    void Start()
    {
        InitScene();
    }

    // 初始化场景
    private void InitScene()
    {
        // ARBoxDollPutMG, ARBoxChangePartMG and ARBoxGudieUI must sit on this same GameObject.
        m_ARBoxDollPutMG = transform.GetComponent<ARBoxDollPutMG>();
        m_ARBoxChangePartMG = transform.GetComponent<ARBoxChangePartMG>();
        m_ARBoxGudieUI = transform.GetComponent<ARBoxGudieUI>();
        m_ARBoxGudieUI.m_type =GuideType.ARRoom;
        m_ARBoxGudieUI.Init();
        // Start of the timed visit that CaptureScreen and Back report.
        start_time= System.DateTime.Now;
        canPlane = true;
        isHiddenUI = false;
        //panel
        ShowUIGo.SetActive(false);
        HiddenUIGo.SetActive(true);
        UIRootGo.SetActive(true);
        SettingOpenGo.SetActive(false);
        SettingCloseGo.SetActive(true);
        DisplayPanelPrefab.SetActive(false);
        BoxPartPanelPrefab.SetActive(false);
       
        tipInfoPrefab.SetActive(false);
        m_RaycastManager = sessionOrignPrefab.GetComponent<ARRaycastManager>();
        m_ARPlaneManager = sessionOrignPrefab.GetComponent<ARPlaneManager>();
        m_ARSession = sessionPrefab.GetComponent<ARSession>();

        LoadLocalModel();


        NativeBridge.HideLoading();
        LoadingPrefab.SetActive(true);
    }

    private void Update()
    {
        if (!canPlane)
            return;

        if (!TryGetTouchPosition(out Vector2 touchPosition))
            return;

        // PlaneWithinPolygon accepts only hits inside a detected plane's boundary.
        if (m_RaycastManager.Raycast(touchPosition, s_Hits, TrackableType.PlaneWithinPolygon))
        {
            // Raycast hits are sorted by distance, so the first one
            // will be the closest hit.
            var hitPose = s_Hits[0].pose;

           
            PlaneModel(hitPose.position, hitPose.rotation);
            // After placing, planes are hidden and detection stops, so later touches neither move
            // the box nor hit planes.
            m_ARPlaneManager.SetTrackablesActive(false);
            m_RaycastManager.enabled = false;
            m_ARPlaneManager.enabled = false;
            canPlane = false;
        }
    }


    void Reset()
    {
        // Restarts the AR session and plane detection and hides the box, so the next touch on a
        // plane places it again.
        m_ARSession.Reset();
        canPlane = true;
        m_RaycastManager.enabled = true;
        m_ARPlaneManager.enabled = true;
        boxGo.SetActive(false);
    }
    bool TryGetTouchPosition(out Vector2 touchPosition)
    {
        // Any active touch, including one held or dragged, reports the first touch's position
        // every frame.
        if (Input.touchCount > 0)
        {
            touchPosition = Input.GetTouch(0).position;
            return true;
        }
        touchPosition = default;
        return false;
    }

    //加载本地模型
    private void LoadLocalModel()
    {
        GameObject PartGo = Resources.Load("Models/Box/BOX") as GameObject;
        boxGo = GameObject.Instantiate(PartGo);
        boxGo.SetActive(false);
        // Subscribing before Init means a callback raised during Init is not lost.
        m_ARBoxDollPutMG.OnBoxInit+= OnBoxInitFinish;
        m_ARBoxDollPutMG.Init(boxGo);
        m_ARBoxChangePartMG.Init(boxGo);
    }
    public int modelCount;
    System.DateTime start_time;
    System.DateTime end_time;
    private string net_status;
    void OnBoxInitFinish(int count,string netStatus) {
        modelCount=count;
        net_status=netStatus;
           DataAnalysis.Instance.SceneEnter("AR场馆",count);
        LoadingPrefab.SetActive(false);
     
        // The placement tip only appears if the box has not been placed yet.
        if (canPlane)
        {
            ShowARTipInfo();
        }
    }

    //将物体放入场景，关闭tip提示
    void PlaneModel(Vector3 postion, Quaternion roration)
    {
        boxGo.transform.position = postion;
        boxGo.transform.rotation = roration;
        boxGo.SetActive(true);
        // The tip's pending timed close is cancelled along with hiding it.
        if (arTipInfoPrefab.activeSelf)
        {
            arTipInfoPrefab.SetActive(false);
            CancelInvoke("CloseARTipInfo");
        }
    }
    void ShowARTipInfo()
    {
        // A repeat call restarts the 4-second timer, e.g. shown at 0 s and again at 3 s, it closes
        // at 7 s.
        if (arTipInfoPrefab.activeSelf)
        {
            CancelInvoke("CloseARTipInfo");
        }
        arTipInfoPrefab.SetActive(true);
        Invoke("CloseARTipInfo", 4f);
    }
    void CloseARTipInfo()
    {
        arTipInfoPrefab.SetActive(false);
    }

    public void ReFind()
    {
        Reset();
    }
    //截屏功能

    public void CaptureScreen()
    {
        TraceLog.Instance.Log("[ARShowBoxScene] Capture 开始截屏", LogLevel.Trace,true);
        string imgpath = ScreenCaptureUtil.Capture();
        // A null path, or one of one character or less, counts as failure and skips reporting.
        if (imgpath == null || imgpath.Length <= 1)
        {
            TraceLog.Instance.Log("[ARShowBoxScene] 截屏失败", LogLevel.Error,true);
            return;
        }
        end_time= System.DateTime.Now;
            System.TimeSpan timeSpan = end_time -  start_time;
            // Elapsed time since InitScene, in whole milliseconds.
            long totalTime =  (long)timeSpan.TotalMilliseconds;
            DataAnalysis.Instance.SceneExist("AR场馆", modelCount, "拍照",net_status, totalTime);
        // Sends the image path and display strings to the native side as JSON, then pauses Unity.
        NativeBridge.Photo(JsonMapper.ToJson(new ARModel()
        {
            imgPath = imgpath,
            imgGrid = "https://cdn.example/image/AR_ROOM_icon.png",
            styleName = "我的虚拟陈列馆",
            seriesName = "IP Station"
        }
        ));
        TraceLog.Instance.Log("[ARShowBoxScene] 截屏成功"+imgpath, LogLevel.Error,true);
        NativeBridge.Pause();      
    }

    public void ChangeModel()
    {
        if (isHiddenUI)
        {
            // Toggles the floating show button only while the UI is hidden; otherwise does
            // nothing.
            if(ShowUIGo.activeSelf)
            {
                ShowUIGo.SetActive(false);
            }
            else
            {
                ShowUIGo.SetActive(true);
            }
        }
    }

    public void HiddenUI()
    {
        isHiddenUI = true;
        UIRootGo.SetActive(false);
        ShowUIGo.SetActive(false);
        HiddenUIGo.SetActive(false);
    }

    public void ShowUI()
    {
        isHiddenUI = false;
        UIRootGo.SetActive(true);
        ShowUIGo.SetActive(false);
        HiddenUIGo.SetActive(true);
    }

    public void CloseSetting()
    {
        SettingCloseGo.SetActive(true);
        SettingOpenGo.SetActive(false);
    }

    public void OpenSettiong()
    {
        SettingCloseGo.SetActive(false);
        SettingOpenGo.SetActive(true);
    }

    public void OpenDisplayPanel()
    {
        DisplayPanelPrefab.SetActive(true);
    }

    public void OpenBoxPartPanel()
    {
        BoxPartPanelPrefab.SetActive(true);
    }

    public void Back()
    {
            end_time= System.DateTime.Now;
            System.TimeSpan timeSpan = end_time -  start_time;
            long totalTime = (long)timeSpan.TotalMilliseconds;
            DataAnalysis.Instance.SceneExist("AR场馆",modelCount, "用户退出",net_status, totalTime);
        TraceLog.Instance.Log("[ARShowBoxScene] Back", LogLevel.Trace,true);
        NativeBridge.UnityExit();
        GameDataManager.NeedCheck = false;
        // The scene to return to depends on the demo flag.
        if (AppConst.IsDemo)
        {
            StartCoroutine(SwitchScene("DemoScene"));
        }
        else
        {
            StartCoroutine(SwitchScene("CenterScene"));
        }
    }

    IEnumerator SwitchScene(string name)
    {
        AsyncOperation asyncLoad = SceneManager.LoadSceneAsync(name);
        // Polls once per frame until the load finishes.
        while (!asyncLoad.isDone)
        {
            yield return null;
        }
        TraceLog.Instance.Log("[ARShowBoxScene] SwitchScene finish", LogLevel.Trace,true);
        NativeBridge.Pause();
    }

    public void CloseDispalyPanel()
    {
        DisplayPanelPrefab.SetActive(false);
    }

}
