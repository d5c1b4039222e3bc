/*
 * Runs an AR scene that loads one Addressables model and places it on a detected plane when a
 * touch first hits one. Init picks the path from the static ShowType: 0 loads ShowModelName at
 * once, and any other value builds a custom scroll view, fetches the model list over HTTP, parses
 * it into aRModels and loads the first entry. The flag canPlane ties loading to placement: while
 * it is true, Update raycasts the current touch against planes, and the first hit moves and
 * reveals the parent object, then switches plane detection and raycasting off. Picking another
 * list item only records curSelectIndex; ChangeModel then destroys the current instance, releases
 * its handle and loads the selected model, and OnLoadDone drops results from replaced handles.
 * Capture, back and publish report the time elapsed since Init to the analytics calls before
 * handing control to the native side.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.XR.ARFoundation;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using System;
using UnityEngine.Networking;
using LitJson;
using UnityEngine.AddressableAssets;
using UnityEngine.ResourceManagement.AsyncOperations;
public class ARShowSceneManager : MonoBehaviour
{
    /// <summary>
    /// Shared across frames: Raycast refills this list on each call and Update reads only its first
    /// entry.
    /// </summary>
    static List<ARRaycastHit> s_Hits = new List<ARRaycastHit>();
    public GameObject sessionOrignPrefab;
    public GameObject aRParentPrefab;
    public  GameObject loadingPrefab;
    public GameObject tipInfoPrefab;
    public GameObject arTipInfoPrefab;
    public GameObject snapGo;
    public GameObject changeBtn;

    public GameObject UIRootGo;
    public GameObject ShowUIGo;
    public GameObject HiddenUIGo;

    /// <summary>
    /// Static so it can be set before the scene loads; Init treats 0 as the single-model path and
    /// anything else as the list path, while the analytics and capture code test for 1.
    /// </summary>
    public static int ShowType = 1;

    private ARBoxGudieUI m_ARBoxGudieUI;

    private Text tipInfoText;
    private ARRaycastManager m_RaycastManager;
    private ARPlaneManager m_ARPlaneManager;

    /// <summary>
    /// True while a placement touch is still awaited; cleared after the first placement, and also
    /// when the list is empty so that Update does nothing.
    /// </summary>
    private bool canPlane;
    private string modelName;
    private GameObject modelPrefab;
    /// <summary>
    /// Handle of the latest load; OnLoadDone compares incoming handles with it, and ChangeModel
    /// releases it before replacing it.
    /// </summary>
    private AsyncOperationHandle<GameObject> modelHandle;

    public GameObject SVGo;
    private ScrollViewCustom svc;

    public static string ShowModelName ;

    private List<ARModel> aRModels;
    /// <summary>
    /// Index into aRModels of the clicked or centered item; it starts at 0 to match the model that
    /// InitModelData loads first.
    /// </summary>
    int curSelectIndex ;

    private bool isHiddenUI;

    /// <summary>
    /// Set in Init; capture, back and publish subtract it from end_time to report the stay in
    /// milliseconds.
    /// </summary>
    DateTime start_time ;
    DateTime end_time ;
    /// <summary>
    /// Reported to analytics as "YES" or "NO"; the single-model path always sets "YES".
    /// </summary>
    string net_status;

    // Start is called before the first frame update
    void Start()
    {
       Init();
    }

    // 初始化
    private void Init()
    {      
        curSelectIndex = 0;
        aRModels = new List<ARModel>();
        // Both managers come from the session origin object and are switched off once a model has
        // been placed.
        m_RaycastManager = sessionOrignPrefab.GetComponent<ARRaycastManager>();
        m_ARPlaneManager = sessionOrignPrefab.GetComponent<ARPlaneManager>();
       
        m_ARBoxGudieUI = transform.GetComponent<ARBoxGudieUI>();
        m_ARBoxGudieUI.m_type = GuideType.ARRoom;
        m_ARBoxGudieUI.Init();
        
        isHiddenUI = false;
        // Starts with the full UI visible, the same state that ShowUI restores.
        ShowUIGo.SetActive(false);
        HiddenUIGo.SetActive(true);
        UIRootGo.SetActive(true);
        start_time = System.DateTime.Now;

        if (ShowType == 0)
        {
            //单个模型直接加载                 
             canPlane = true;
             // The capture button stays hidden until OnLoadDone succeeds.
             snapGo.SetActive(false);
             NativeBridge.HideLoading();
             LoadModel(ARShowSceneManager.ShowModelName);

             // GameObject.Find only sees active objects, so ModelList must be active at this point
             // for SetActive to work.
             GameObject go = GameObject.Find("ModelList");
             go.SetActive(false);
             net_status = "YES";
             DataAnalysis.Instance.SceneEnter("AR玩偶场景",1);
        }
        else
        {
            //进入页面时触发 刷新模型
            svc = SVGo.AddComponent<ScrollViewCustom>();
            svc.MoveToCenterSpeed = 9f;
            svc.onChangeCell += CellChange;
            svc.onCenter += CellCenter;
            svc.OnInitFinsh += FinishInit;
            NativeBridge.HideLoading();
            // Every branch of the request, including the missing user ID case, ends in
            // InitModelData.
            StartCoroutine(RequestModelList());
        }
    }

    /// <summary>
    /// With an empty list, it turns off plane tracking, raycasting and the capture and loading
    /// views, so Update never places anything; otherwise it loads the first model and fills the
    /// scroll view.
    /// </summary>
    private void InitModelData()
    {
        if (aRModels.Count < 1)
        {
            m_ARPlaneManager.SetTrackablesActive(false);
            m_RaycastManager.enabled = false;
             m_ARPlaneManager.enabled = false;
             snapGo.SetActive(false);
             loadingPrefab.SetActive(false);
            canPlane = false;
            return;
        }

        canPlane = true;
        // Recorded so that ChangeModel can skip reloading the model that is already shown.
        modelName = aRModels[0].fileModName;
        LoadModel(modelName);
        InitScrollview();
    }

    void Update()
    {
        if (!canPlane) return;
        if (!TryGetTouchPosition(out Vector2 touchPosition))
            return;


        // PlaneWithinPolygon only counts touches inside a detected plane's boundary; placement can
        // happen before the model has finished loading, since OnLoadDone parents the instance
        // under the already shown object.
        if (m_RaycastManager.Raycast(touchPosition, s_Hits, UnityEngine.XR.ARSubsystems.TrackableType.PlaneWithinPolygon)) //射线检测，planeWithPolygon
        {
             Pose hitPose = s_Hits[0].pose; // 射线检测，获取Plane上面的那一点

            PlaneModel(hitPose.position,hitPose.rotation);
            // With the managers disabled and canPlane cleared, placement happens once per scene;
            // later models from ChangeModel appear at the same pose.
            m_ARPlaneManager.SetTrackablesActive(false);
            m_RaycastManager.enabled = false;
             m_ARPlaneManager.enabled = false;
            canPlane = false;
        }
    }

    private void InitScrollview()
    {
         GameObject pre =Resources.Load("Prefabs/ModelItem") as GameObject;
         ScrollRect sc = SVGo.GetComponent<ScrollRect>();
        for (int i = 0; i < aRModels.Count ; i++)
        {
           GameObject ModelItem = GameObject.Instantiate(pre);
            // The "_index" suffix is parsed back by JupeToIndex, so this name format has to stay
            // in step with it.
            ModelItem.name = "ModelItem_" + i;
            ModelItem.transform.SetParent(sc.content.transform, false);
            ModelItem.GetComponent<Button>().onClick.AddListener(delegate
            {
                JupeToIndex(ModelItem);
            });

            // Each item prefab needs an "Icon" child; IconCtrl loads the image from the model's
            // imgGrid URL.
            GameObject iconGo = ModelItem.transform.Find("Icon").gameObject;
            IconCtrl iconCtrl = iconGo.AddComponent<IconCtrl>(); 
            iconCtrl.LoadIconByUrl(aRModels[i].imgGrid);
        }

        // Called after every item is parented under the content, so the scroll view sees the full
        // list.
        svc.Init();
    }
    private void FinishInit()
    {
        //首个图片缩小
        GameObject goC = null;
        for (int i = 0; i < svc._content.childCount; i++)
        {
            goC = svc._content.GetChild(i).gameObject;
            if(i == 0)
            {
                goC.transform.localScale = 1.0f*Vector3.one;
                goC.transform.Find("mask").gameObject.SetActive(false);
            }
            else
            {
                // Items shrink by 0.2 per step away from the first item, with a floor of 0.6: i=1
                // gives 0.8, i=2 gives 0.6, and i=3 would give 0.4 but is clamped to 0.6.
                float scale = 1.0f-Mathf.Abs(i)*0.2f;
                if(scale < 0.6)
                { 
                    scale = 0.6f;
                }
                goC.transform.Find("mask").gameObject.SetActive(true);
                goC.transform.localScale = scale*Vector3.one;
            }
        }
    }

    /// <summary>
    /// Applies the same scale rule as FinishInit, measured from the centered index: with index=2,
    /// items 1 and 3 get 0.8 and items 0 and 4 get 0.6; the selected item alone has its mask
    /// hidden.
    /// </summary>
    private void CellChange( int index)
    {
      GameObject goC = null;
        for (int i = 0; i < svc._content.childCount; i++)
        {
            goC = svc._content.GetChild(i).gameObject;
            if(i == index)
            {
                goC.transform.localScale = 1.0f*Vector3.one;
                goC.transform.Find("mask").gameObject.SetActive(false);
            }
            else
            {
                float scale = 1.0f-Mathf.Abs(i - index)*0.2f;
                if(scale < 0.6)
                { 
                    scale = 0.6f;
                }
                goC.transform.localScale = scale*Vector3.one;
                goC.transform.Find("mask").gameObject.SetActive(true);
            }
        }
    }

    // 跳到某个item 触发OnCenter
    public void JupeToIndex( GameObject obj)
    {
        // Takes the index from the item's name, for example "ModelItem_3" gives 3; clicking the
        // item that is already selected does nothing.
        int index = Int32.Parse(obj.name.Split('_')[1]);
        if (curSelectIndex == index) { return; }

        curSelectIndex = index;
        changeBtn.SetActive(true);
        // Selecting only enables the change button; the model itself loads when ChangeModel runs.
        ShowTipInfo("NFT加载成功，点击屏幕开始互动吧");
        // The jump fires the center callback, but curSelectIndex is already set, so CellCenter
        // returns early and does not repeat the tip.
        svc.JumpToItemByIndex(index);

         //重新设置裁剪
        GameObject goC = null;
        for (int i = 0; i < svc._content.childCount; i++)
        {
            goC = svc._content.GetChild(i).gameObject;
            if(i == index)
            {
                goC.transform.localScale = 1.0f*Vector3.one;
                goC.transform.Find("mask").gameObject.SetActive(false);
            }
            else
            {
                float scale = 1.0f-Mathf.Abs(i - index)*0.2f;
                if(scale < 0.6)
                { 
                    scale = 0.6f;
                }
                goC.transform.Find("mask").gameObject.SetActive(true);
                goC.transform.localScale = scale*Vector3.one;
            }
        }
    }

    ///<summary>
    /// ScrollViewCustom 回调
    /// 切换时回调
    /// </summary>
    void CellCenter(int index)
    {
        // Guards against repeat callbacks for an index that is already selected.
        if(curSelectIndex == index){ return;}

        curSelectIndex = index;
        changeBtn.SetActive(true);
        ShowTipInfo("NFT加载成功，点击屏幕开始互动吧");
    }

    //触屏
    bool TryGetTouchPosition(out Vector2 touchPosition)
    {
        // Only the first touch is read, in any phase, so a held finger retries the raycast on
        // every frame until a plane is hit.
        if (Input.touchCount > 0)
        {
            touchPosition = Input.GetTouch(0).position;
            return true;
        }

        touchPosition = default;
        return false;
    }

    //加载模型
    private void LoadModel( string name)
    {
        loadingPrefab.SetActive(true);
        TraceLog.Instance.Log("[ARShowScene] LoadModel name " + name, LogLevel.Trace);
        // The model's name is used directly as the Addressables key.
        modelHandle = Addressables.LoadAssetAsync<GameObject>(name);
        modelHandle.Completed += OnLoadDone;
    }

    void OnLoadDone(AsyncOperationHandle<GameObject> obj)
    {
        // A completion from a handle that ChangeModel has since replaced is ignored, so only the
        // latest request creates an instance.
        if (!obj.Equals(modelHandle))
        {
            return; // 已切换到其他模型
        }
         if (obj.Status == AsyncOperationStatus.Succeeded)
         {   
             GameObject readyGo = obj.Result;

             string message = "[ARShowScene] 加载模型"+ obj.DebugName+"成功";
             TraceLog.Instance.Log(message, LogLevel.Trace);
             
             // Parenting with worldPositionStays false keeps the prefab's local transform relative
             // to the placed parent.
             modelPrefab = Instantiate(readyGo);
             modelPrefab.AddComponent<ARModelTraslate>();
             modelPrefab.transform.SetParent(aRParentPrefab.transform, false);

             
             // Before placement, the parent stays hidden until PlaneModel shows it; after
             // placement, the new instance is visible at once.
             if (canPlane)
             {
                aRParentPrefab.SetActive(false);
             }
             else
             {
                aRParentPrefab.SetActive(true);
             }
           
             snapGo.SetActive(true);
             loadingPrefab.SetActive(false);
             // The placement hint only shows while a touch is still needed.
             if(canPlane)
             {
                ShowARTipInfo();
             }

        }
        else
        {
            // On failure, the loading view is hidden and a toast is shown, but modelHandle is
            // kept, so the next ChangeModel still releases it.
            snapGo.SetActive(false);
            loadingPrefab.SetActive(false);
            string error = "[ARShowScene] 加载模型失败:"+ obj.ToString();
            TraceLog.Instance.Log( error, LogLevel.Error);
            ShowTipInfo("加载模型失败");
        }     
    }

    // 平面 定位模型
    private void PlaneModel(Vector3 postion,Quaternion roration)
    {
        aRParentPrefab.transform.position = postion;
        aRParentPrefab.transform.rotation = roration;
        aRParentPrefab.SetActive(true);
        
        // Placing the model closes the AR hint early and cancels its timed close.
        if (arTipInfoPrefab.activeSelf)
        {
            arTipInfoPrefab.SetActive(false);
            CancelInvoke("CloseARTipInfo");
        }
    }
    //更换模型

    public void ChangeModel()
    {
        // When the UI is hidden, HiddenUI has turned the change button on, and the button then
        // toggles ShowUIGo instead of changing the model.
        if (isHiddenUI)
        {
            if(ShowUIGo.activeSelf)
               ShowUIGo.SetActive(false);
            else
                ShowUIGo.SetActive(true);
            return;
        }

        changeBtn.SetActive(false);
        if (curSelectIndex >= aRModels.Count)
        {
            return;
        }

        string fileMod = aRModels[curSelectIndex].fileModName;
        // Choosing the model that is already loaded only hides the change button.
        if (fileMod == modelName)
        {
            return;
        }

        loadingPrefab.SetActive(true);

        modelName = fileMod;
        
        //删除之前的
        DestroyImmediate(modelPrefab);

        Addressables.Release(modelHandle);
        modelPrefab = null;

        TraceLog.Instance.Log("[ARShowScene] ChangeModel name " +fileMod, LogLevel.Trace);
        // Replacing modelHandle makes any earlier load that is still pending fail the check in
        // OnLoadDone.
        modelHandle = Addressables.LoadAssetAsync<GameObject>(fileMod);
        modelHandle.Completed += OnLoadDone;
    }

    //ARTipInfo
    private void ShowARTipInfo()
    {
        // Showing the hint again cancels the pending close, so the 4-second timer starts over;
        // Invoke and CancelInvoke match on the method name string, so renaming CloseARTipInfo
        // breaks them.
        if (arTipInfoPrefab.activeSelf)
        {
            CancelInvoke("CloseARTipInfo");
        }

         arTipInfoPrefab.SetActive(true);

         Invoke("CloseARTipInfo",4f);
    }

    private void CloseARTipInfo()
    {
        arTipInfoPrefab.SetActive(false);
    }

  

    //Toast
    void ShowTipInfo(string content)
    {
        // Same restart rule as the AR hint, with a 2-second timer; the Text is looked up once
        // under the "Info" child and then cached.
        if (tipInfoPrefab.activeSelf)
        {
            CancelInvoke("CloseTipInfo");
        }

        if(tipInfoText == null )
        {
            Transform tran = tipInfoPrefab.transform.Find("Info");
            tipInfoText = tran.GetComponent<Text>();
        }

        tipInfoText.text = content;
        
        tipInfoPrefab.SetActive(true);
        Invoke("CloseTipInfo",2f);
    }

    void CloseTipInfo()
    {
        tipInfoPrefab.SetActive(false);
    }

    //截图
    public void CaptureScreen()
    {
         
         TraceLog.Instance.Log("[ARShowScene] Capture 开始截屏" , LogLevel.Trace);

         string path = ScreenCaptureUtil.Capture();
         // A null path or one of at most one character is treated as a failed capture.
         if(path == null || path.Length <= 1 )
         {
             TraceLog.Instance.Log("[ARShowScene] 截屏失败" , LogLevel.Error);
             return;
         }

         end_time = System.DateTime.Now;
         TimeSpan ts = end_time-start_time;
         // For example, 12.5 seconds since Init gives a delay of 12500.
         long delayTime = (long)ts.TotalMilliseconds;
         if( ShowType == 1)
         {
            DataAnalysis.Instance.SceneExist("AR玩偶场景",aRModels.Count,"拍照", net_status ,delayTime);
            //发送本地拍照 相对于远端的话 增加一个图片信息
            if(curSelectIndex >= aRModels.Count)
            {
                TraceLog.Instance.Log("[ARShowScene] curSelectIndex 超出" , LogLevel.Error);
                return;
            }

            // In list mode, the selected model's data is sent with the image path attached; in the
            // other mode, a fresh ARModel carries only the path.
            ARModel  model = aRModels[curSelectIndex] ;
            model.imgPath = path;

            NativeBridge.Photo( JsonMapper.ToJson(model) ); //图片保存
            NativeBridge.Pause(); //离开AR页面
         }
         else
         {
             DataAnalysis.Instance.SceneExist("AR玩偶场景",1,"拍照", net_status ,delayTime);

             ARModel  model = new ARModel();
            model.imgPath = path;
            NativeBridge.Photo( JsonMapper.ToJson(model) ); //图片保存
            NativeBridge.Pause(); //离开AR页面
         }


    }
    //返回
    public void Back()
    {
        end_time = System.DateTime.Now;
         TimeSpan ts = end_time-start_time;
         long delayTime = (long)ts.TotalMilliseconds; //毫秒
         if( ShowType == 1)
         {
            DataAnalysis.Instance.SceneExist("AR玩偶场景",aRModels.Count,"用户退出", net_status ,delayTime);
         }
         else
         {
             DataAnalysis.Instance.SceneExist("AR玩偶场景",1,"用户退出", net_status ,delayTime);
         }
        TraceLog.Instance.Log("[ARShowScene] Back", LogLevel.Trace);
        // The native exit call and the NeedCheck reset happen before the scene switch starts.
        NativeBridge.UnityExit();
        //需要重新进入页面 或者调用活动判断接口
        GameDataManager.NeedCheck = false;

        // AppConst.IsDemo picks the scene to return to.
        if(AppConst.IsDemo)
        {
             StartCoroutine(SwitchScene("DemoScene"));
             return;
        }
        StartCoroutine(SwitchScene("CenterScene"));
    }

    public void HiddenUI()
    {
        isHiddenUI = true;
        changeBtn.SetActive(true);
        UIRootGo.SetActive(false);
        ShowUIGo.SetActive(false);
        HiddenUIGo.SetActive(false);
        SVGo.SetActive(false);
    }

    public void ShowUI()
    {
        isHiddenUI = false;
        UIRootGo.SetActive(true);
        ShowUIGo.SetActive(false);
        HiddenUIGo.SetActive(true);
        SVGo.SetActive(true);

    }

    //切回原场景
    IEnumerator SwitchScene(string name)
    {
        // Single mode replaces the current scene; the loop waits one frame at a time until isDone.
        AsyncOperation asyncLoad = SceneManager.LoadSceneAsync(name,LoadSceneMode.Single);
          while (!asyncLoad.isDone)
        {
            yield return null;
        }

        TraceLog.Instance.Log("[ARShowScene] SwitchScene finish", LogLevel.Trace);
        NativeBridge.Pause(); //跳转到活动排队页面
    }

    public void Publish()
    {
        end_time = System.DateTime.Now;
         TimeSpan ts = end_time-start_time;
         long delayTime = (long)ts.TotalMilliseconds; //毫秒
         // Sends the exit event with a count that depends on ShowType, then a separate publish
         // event that always uses the list size.
         if( ShowType == 1)
         {
            DataAnalysis.Instance.SceneExist("AR玩偶场景",aRModels.Count,"用户退出", net_status ,delayTime);
         }
         else
         {
             DataAnalysis.Instance.SceneExist("AR玩偶场景",1,"用户退出", net_status ,delayTime);
         }
         DataAnalysis.Instance.SceneExist("AR玩偶场景",aRModels.Count,"发圈", net_status ,delayTime);
        NativeBridge.PublishPhoto();
        NativeBridge.Pause(); //离开AR页面

       
    }


    ///<summary>
    ///请求模型数据
    ///</summary>
    IEnumerator RequestModelList()
    {
        // 没有用户ID 
        if( GameDataManager.UID == null || GameDataManager.UID.Length < 1 )
        {
            InitModelData();
            TraceLog.Instance.Log("用户ID为空",LogLevel.Error);
            yield break;
        }

        string url = AppConst.HttpPre + "collect/modList";
        WWWForm info = new WWWForm();
        info.AddField("pageNo", 1);
        // Asks for a single first page of up to 1000 models.
        info.AddField("pageSize", 1000);
        info.AddField("userId", GameDataManager.UID);

        using (UnityWebRequest webRequest = UnityWebRequest.Post(url, info))
        {
            // Timeout in seconds; a timeout counts as a failed result.
            webRequest.timeout = 5;
            yield return webRequest.SendWebRequest();
            if (webRequest.result != UnityWebRequest.Result.Success)
            {
                TraceLog.Instance.Log(webRequest.error + "\n" + webRequest.error , LogLevel.Error);
                ShowTipInfo("网络请求错误");
                // aRModels is still empty here, so InitModelData takes the no-model path.
                InitModelData();
                net_status = "NO";
                DataAnalysis.Instance.SceneEnter("AR玩偶场景",0);
            }
            else
            {
                string json = webRequest.downloadHandler.text;
                ParseData(json);
                // If parsing failed or returned nothing, the list is empty and the no-model path
                // runs.
                InitModelData();
                net_status = "YES";
                DataAnalysis.Instance.SceneEnter("AR玩偶场景",aRModels.Count);
            }
        }
    }

    ///<summary>
    /// 解析数据
    /// </summary>
    private void ParseData(string json)
    {
         // Clearing first means a failed or rejected response leaves an empty list, not entries
         // from an earlier request.
         aRModels.Clear();
         if( json == null)
         {
             TraceLog.Instance.Log("[ARShowScene] 请求数据为空", LogLevel.Error);
             ShowTipInfo("网络请求异常");
             return;
         }

         TraceLog.Instance.Log("[ARShowScene] 请求数据Json" + json, LogLevel.Trace);
        try
        {
             JsonData dataObject = JsonMapper.ToObject(json);
             if(dataObject == null)
             { 

                 TraceLog.Instance.Log("[ARShowScene] 请求数据Json 为空", LogLevel.Error);
                 return;
             }
              // The code is compared as a string, so only "100" is accepted; any other value
              // leaves the list empty.
              if(dataObject["code"].ToString() == "100")
             {
                JsonData data = dataObject["modList"];
                foreach (JsonData obj in data)
                {
                    ARModel aRModel = new ARModel();
                    aRModel.id = (int)obj["id"];
                    aRModel.fileMod = obj["fileMod"].ToString();
                     aRModel.imgGrid = obj["imgGrid"].ToString();
                     // The server's unityModName becomes the Addressables key that LoadModel and
                     // ChangeModel use.
                     aRModel.fileModName = obj["unityModName"].ToString();
                    aRModel.seriesName = obj["seriesName"].ToString();
                    aRModel.styleName = obj["styleName"].ToString();
                    aRModels.Add(aRModel);
                }
             }
             else
             {
                 TraceLog.Instance.Log("[ARShowScene] 请求数据错误", LogLevel.Error);
                 ShowTipInfo("网络请求异常");
             } 
        }
        catch (Exception e)
        {
             // An exception while reading entries lands here, and the models added before it stay
             // in the list.
             TraceLog.Instance.Log("[ARShowScene] 解析数据异常 ：" + e, LogLevel.Error);
             ShowTipInfo("解析数据异常");
        }          
    }
}
