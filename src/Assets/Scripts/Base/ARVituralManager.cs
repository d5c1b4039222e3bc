/*
 * Drives the virtual AR scene. In single mode (ShowType 0) it loads one named model directly. In
 * list mode (ShowType 1) it fetches the user's model list from the server, loads the first model
 * and fills a scroll view with thumbnail cells. The live model is the pair modelHandle and
 * modelPrefab; picking a cell only moves curSelectIndex, and the model is swapped later when
 * ChangeModel runs. The capture, back and publish actions each report the time spent since Init to
 * DataAnalysis, then hand control to the native side through NativeBridge.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using LitJson;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.Events;
using UnityEngine.Networking;
using UnityEngine.ResourceManagement.AsyncOperations;
using UnityEngine.UI;

public class ARVituralManager : MonoBehaviour
{
    /// <summary>
    /// Static, so the launching scene can set it before this scene loads. Init branches on it and
    /// runs neither setup path for any value other than 0 or 1. The capture, back and publish
    /// methods treat every value except 1 as single mode.
    /// </summary>
    public static int ShowType = 1; //显示类型， 0:单个，1多个

    //UI组件---------------------------------
    public GameObject loadingPrefab;
    public GameObject tipInfoPrefab;
    /// <summary>
    /// Cached on first use by ShowTipInfo from the child named Info.
    /// </summary>
    private Text tipInfoText;
    public GameObject snapGo;
    public GameObject changeBtn;

    public GameObject UIRootGo;
    public GameObject ShowUIGo;
    public GameObject HiddenUIGo;

    public GameObject SVGo;
    /// <summary>
    /// Created at runtime in list mode only, so members that touch it assume ShowType 1.
    /// </summary>
    private ScrollViewCustom svc;

    private GameObject modelPrefab;
    /// <summary>
    /// Kept for two uses: ChangeModel releases it, and OnLoadDone checks completions against it.
    /// </summary>
    private AsyncOperationHandle<GameObject> modelHandle;

    /// <summary>
    /// Addressables key that Init loads in single mode; it has to be set before the scene starts.
    /// </summary>
    public static string ShowModelName;
    /// <summary>
    /// Key of the model loaded or loading now. ChangeModel compares against it to skip reloading
    /// the same model.
    /// </summary>
    private string modelName;

    private List<ARModel> aRModels;
    /// <summary>
    /// Selected scroll cell, moved by taps and by centering. It can differ from the loaded model
    /// until ChangeModel is pressed.
    /// </summary>
    private int curSelectIndex;

    /// <summary>
    /// While true, ChangeModel only toggles ShowUIGo and does no model work.
    /// </summary>
    private bool isHiddenUI;

    /// <summary>
    /// start_time is stamped in Init. Each exit event measures its stay in milliseconds from it.
    /// </summary>
    private DateTime start_time;
    private DateTime end_time;
    /// <summary>
    /// YES when the list request succeeded or in single mode, NO after a failed request. It is
    /// passed to every exit event.
    /// </summary>
    private string net_status;

    void Start()
    {
        Init();
    }

    private void Init()
    {
        curSelectIndex = 0;
        aRModels = new List<ARModel>();
        isHiddenUI = false;
        ShowUIGo.SetActive(false);
        HiddenUIGo.SetActive(true);
        UIRootGo.SetActive(true);

        start_time = System.DateTime.Now;

        if (ShowType == 0)
        {
            NativeBridge.HideLoading();
            LoadModel(ShowModelName);
            CheckGuide();
            snapGo.SetActive(false);

            // GameObject.Find returns only active objects, so ModelList must be active in the
            // scene at this point.
            GameObject modelListGo = GameObject.Find("ModelList");
            modelListGo.SetActive(false);

            net_status = "YES";
            DataAnalysis.Instance.SceneEnter("虚拟AR场景", 1);
        }
        else if (ShowType == 1)
        {
            // The handlers are subscribed before the request coroutine reaches InitScrollview and
            // svc.Init.
            svc = SVGo.AddComponent<ScrollViewCustom>();
            svc.MoveToCenterSpeed = 9f;
            svc.onChangeCell += CellChange;
            svc.onCenter += CellCenter;
            svc.OnInitFinsh += FinishInit;
            NativeBridge.HideLoading();
            StartCoroutine(RequestModelList());
        }
    }

    private void InitModelData()
    {
        // Runs after the request finishes, whatever the outcome. An empty list hides the snapshot
        // and loading UI and builds no cells. Otherwise the first model is loaded and the scroll
        // view is built.
        if (aRModels.Count < 1)
        {
            snapGo.SetActive(false);
            loadingPrefab.SetActive(false);
            return;
        }

        modelName = aRModels[0].fileModName;
        LoadModel(modelName);
        InitScrollview();
    }

    /// <summary>
    /// 首次需要进入引导界面
    /// </summary>
    private void CheckGuide()
    {
        string path = "Prefabs/guide";
        // The guide is parented under the Canvas with worldPositionStays false, so it keeps its
        // own layout values.
        if (!GameDataManager.IsGuideFinish())
        {
            GameObject guidePrefab =
                Instantiate(Resources.Load(path) as GameObject);
            GameObject canvas = GameObject.Find("Canvas");
            guidePrefab.transform.SetParent(canvas.transform, false);
        }
    }

    private void LoadModel(string name)
    {
        TraceLog.Instance.Log($"[ARVitualScene] LoadModel name {name}", LogLevel.Trace);
        loadingPrefab.SetActive(true);

        // The handle is stored before Completed is attached, so OnLoadDone can match the result
        // against it.
        modelHandle = Addressables.LoadAssetAsync<GameObject>(name);
        modelHandle.Completed += OnLoadDone;
    }

    /// <summary>
    /// Shared completion callback for LoadModel and ChangeModel. A handle that no longer equals
    /// modelHandle is ignored, so an earlier slow load cannot overwrite a newer choice. On success
    /// the prefab is instantiated with ModelTraslate for touch control and the snapshot button is
    /// shown. On failure the snapshot button stays hidden and a tip is shown.
    /// </summary>
    void OnLoadDone(AsyncOperationHandle<GameObject> obj)
    {
        if (!obj.Equals(modelHandle))
        {
            return; // 已切换到其他模型
        }
        if (obj.Status == AsyncOperationStatus.Succeeded)
        {
            GameObject prefab = obj.Result;
            string str = $"[ARVitualScene] 加载模型{obj.DebugName}成功";
            TraceLog.Instance.Log(str, LogLevel.Trace);
            modelPrefab = Instantiate(prefab);
            modelPrefab.AddComponent<ModelTraslate>();
            loadingPrefab.SetActive(false);
            snapGo.SetActive(true);
        }
        else
        {
            snapGo.SetActive(false);
            loadingPrefab.SetActive(false);
            string str = "[ARVitualScene] 加载模型失败:" + obj;
            TraceLog.Instance.Log(str, LogLevel.Error);
            ShowTipInfo("加载模型失败");
        }
    }

    /// <summary>
    /// Change模型
    /// </summary>
    public void ChangeModel()
    {
        // When the UI is hidden, this button only toggles ShowUIGo, which lets the user bring back
        // the show control.
        if (isHiddenUI)
        {
            if (ShowUIGo.activeSelf)
                ShowUIGo.SetActive(false);
            else
                ShowUIGo.SetActive(true);

            return;
        }

        // The button is hidden before the checks run. A press that turns out to be a no-op (index
        // out of range or the same model) still dismisses it.
        changeBtn.SetActive(false);
        if (curSelectIndex >= aRModels.Count)
        {
            return;
        }
        string mName = aRModels[curSelectIndex].fileModName;
        // Example: if cells 0 and 2 share a fileModName, selecting 2 while 0 is loaded returns
        // here with no reload.
        if (mName == modelName)
        {
            return;
        }

        loadingPrefab.SetActive(true);
        modelName = mName;
        
        // 释放引用和资源
        DestroyImmediate(modelPrefab); // 销毁实例化的对象
        Addressables.Release(modelHandle); // 释放资源
        modelPrefab = null;

        TraceLog.Instance.Log($"[ARVitualScene] ChangeModel name {mName}", LogLevel.Trace);

        // The new handle replaces modelHandle at once, so any earlier load still in flight fails
        // the equality check in OnLoadDone.
        modelHandle = Addressables.LoadAssetAsync<GameObject>(mName);
        modelHandle.Completed += OnLoadDone;
    }

    /// <summary>
    /// 截屏
    /// </summary>
    public void CaptureScreen()
    {
        TraceLog.Instance.Log("[ARVitualScene] Capture 开始截屏", LogLevel.Trace);
        // Capture returns the saved image path. A null path, or one of length 0 or 1, counts as
        // failure, and nothing is reported.
        string pic_path = ScreenCaptureUtil.Capture();
        if ((pic_path == null)|| (pic_path.Length <= 1))
        {
            TraceLog.Instance.Log("[ARVitualScene] 截屏失败", LogLevel.Error);
            return;
        }
        end_time = System.DateTime.Now;
        TimeSpan ts = end_time - start_time;
        // Whole milliseconds since Init. Example: 12.3456 s gives 12345.6, which is cut to 12345.
        long stay = (long)ts.TotalMilliseconds;
        if (ShowType == 1)
        {
            // The exit event is logged before the index check, so it is recorded even when no
            // photo is sent.
            DataAnalysis.Instance.SceneExist("虚拟AR场景", aRModels.Count, "拍照", net_status, stay);
            if (curSelectIndex >= aRModels.Count)
            {
                TraceLog.Instance.Log("[ARVitualScene] curSelectIndex 超出", LogLevel.Error);
                return;
            }
            // The selected model's record gets the image path and is serialized whole to JSON for
            // the native photo screen, then Unity is paused. The record in aRModels keeps the path
            // afterwards.
            ARModel aRModel = aRModels[curSelectIndex];
            aRModel.imgPath = pic_path;
            NativeBridge.Photo(JsonMapper.ToJson(aRModel));
            NativeBridge.Pause();
        }
        else
        { 
            DataAnalysis.Instance.SceneExist("虚拟AR场景", 1, "拍照", net_status, stay);
            // Single mode has no list, so a fresh ARModel carries only imgPath.
            ARModel aRModel =  new ARModel();
            aRModel.imgPath = pic_path;
            
            NativeBridge.Photo(JsonMapper.ToJson(aRModel));
            NativeBridge.Pause();
        }
    }

    /// <summary>
    /// 返回AR虚拟主页或者首页
    /// </summary>
    public void Back()
    {
        end_time = System.DateTime.Now;
        TimeSpan ts = end_time - start_time;
        long stay = (long)ts.TotalMilliseconds;
        if (ShowType == 1)
        {
            DataAnalysis.Instance.SceneExist("虚拟AR场景", aRModels.Count, "用户退出", net_status, stay);
        }
        else
        {
            DataAnalysis.Instance.SceneExist("虚拟AR场景", 1, "用户退出", net_status, stay);
        }
        TraceLog.Instance.Log("[ARVitualScene] Back", LogLevel.Trace);
        
        // Native exit is signalled first. Clearing NeedCheck makes the home and center scenes skip
        // their AR support check when they start again.
        NativeBridge.UnityExit();
        GameDataManager.NeedCheck = false;
        if (AppConst.IsDemo)
        {
            StartCoroutine(SwitchScene("DemoScene"));
        }
        else
        {
            StartCoroutine(SwitchScene("CenterScene"));
        }
    }

    /// <summary>
    /// 隐藏UI
    /// </summary>
    public void HiddenUI()
    {
        // Hides every control except changeBtn, which then acts as the ShowUIGo toggle in
        // ChangeModel.
        isHiddenUI = true;
        changeBtn.SetActive(true);
        UIRootGo.SetActive(false);
        ShowUIGo.SetActive(false);
        HiddenUIGo.SetActive(false);
        SVGo.SetActive(false);
    }

    /// <summary>
    /// 显示UI
    /// </summary>
    public void ShowUI()
    {
        // Restores the default layout: ShowUIGo stays hidden, and the hide button and scroll view
        // come back.
        isHiddenUI = false;
        UIRootGo.SetActive(true);
        ShowUIGo.SetActive(false);
        HiddenUIGo.SetActive(true);
        SVGo.SetActive(true);
    }

    /// <summary>
    /// Polls the async load once per frame, and pauses Unity through NativeBridge only after the
    /// new scene has fully loaded.
    /// </summary>
    IEnumerator SwitchScene(string name)
    {
        AsyncOperation asyncLoad = UnityEngine.SceneManagement.SceneManager.LoadSceneAsync(name);

        while (!asyncLoad.isDone)
        {
            yield return null;
        }
        TraceLog.Instance.Log("[ARVitualScene] SwitchScene finish", LogLevel.Trace);
        NativeBridge.Pause();
    }

    /// <summary>
    /// 发圈
    /// </summary>
    public void Publish()
    {
        // Reports the exit with the publish action, then opens the native publish page and pauses
        // Unity.
        end_time = System.DateTime.Now;
        TimeSpan ts = end_time - start_time;
        long stay = (long)ts.TotalMilliseconds;
        if (ShowType == 1)
        {
            DataAnalysis.Instance.SceneExist("虚拟AR场景", aRModels.Count, "发圈", net_status, stay);
        }
        else
        {
            DataAnalysis.Instance.SceneExist("虚拟AR场景", 1, "发圈", net_status, stay);
        }
        //进入工具箱发圈界面
        NativeBridge.PublishPhoto();
        NativeBridge.Pause();
    }

    /// <summary>
    /// 显示提示信息
    /// </summary>
    /// <param name="content"></param>
    private void ShowTipInfo(string content)
    {
        // A tip already on screen has its pending close cancelled, so the new text gets a full two
        // seconds. CancelInvoke with no arguments cancels every pending Invoke on this component.
        if (tipInfoPrefab.activeSelf)
        {
            CancelInvoke();
        }

        if (tipInfoText == null)
        {
            Transform infoTrans = tipInfoPrefab.transform.Find("Info");
            tipInfoText = infoTrans.GetComponent<Text>();
        }

        tipInfoText.text = content;
        tipInfoPrefab.SetActive(true);

        Invoke("CloseTipInfo", 2f);
    }

    private void CloseTipInfo()
    {
        tipInfoPrefab.SetActive(false);
    }

    /// <summary>
    /// 服务器请求ScrollView数据列表
    /// </summary>
    private IEnumerator RequestModelList()
    {
        // A null or empty UID skips the request. The list is still empty from Init, so
        // InitModelData only hides the loading UI.
        string uid = GameDataManager.UID;
        if (uid == null)
        {
            InitModelData();
            TraceLog.Instance.Log("用户ID为空", LogLevel.Error);
            yield break;
        }

        if (uid.Length < 1)
        {
            InitModelData();
            TraceLog.Instance.Log("用户ID为空", LogLevel.Error);
            yield break;
        }

        string url = AppConst.HttpPre + "collect/modList";

        WWWForm form = new WWWForm();
        // Only page 1 with size 1000 is requested, so at most the first 1000 models are listed.
        form.AddField("pageNo", 1);
        form.AddField("pageSize", 1000);
        form.AddField("userId", GameDataManager.UID);

        using (UnityWebRequest webRequest = UnityWebRequest.Post(url, form))
        {
            // The timeout is in seconds. A timeout lands in the failure branch below.
            webRequest.timeout = 5;

            yield return webRequest.SendWebRequest();
            // On failure nothing is parsed, so InitModelData sees the empty list and only clears
            // the loading UI. The enter event then reports 0 models.
            if (webRequest.result != UnityWebRequest.Result.Success)
            {
                TraceLog.Instance.Log(webRequest.error + "\n" + webRequest.error, LogLevel.Error);
                ShowTipInfo("网络请求错误");
                InitModelData();
                net_status = "NO";
                DataAnalysis.Instance.SceneEnter("虚拟AR场景", 0);
            }
            else
            {
                string str = webRequest.downloadHandler.text;
                ParseData(str);
                InitModelData();
                net_status = "YES";
                // The enter event reports how many models were parsed.
                DataAnalysis.Instance.SceneEnter("虚拟AR场景", aRModels.Count);
            }
        }
    }

    /// <summary>
    /// 请求回来的Json数据解析
    /// </summary>
    /// <param name="json"></param>
    private void ParseData(string json)
    {
        // The list is cleared first, so each early return below leaves it empty rather than
        // holding old data.
        aRModels.Clear();
        if (json == null)
        {
            TraceLog.Instance.Log("[ARVitualScene] 请求数据为空", LogLevel.Error);
            ShowTipInfo("网络请求异常");
            return;
        }

        TraceLog.Instance.Log("[ARVitualScene] 请求数据Json" + json, LogLevel.Trace);
        try
        {
            JsonData dataObj = JsonMapper.ToObject(json);
            if (dataObj == null)
            {
                TraceLog.Instance.Log("[ARVitualScene] 请求数据Json 为空", LogLevel.Error);
                return;
            }

            // Only code 100 is accepted, and items are read from modList. A missing field, or an
            // id that is not an integer, throws into the catch below. Entries added before the bad
            // item stay in the list and are still shown.
            if (dataObj["code"].ToString() == "100")
            {
                JsonData data = dataObj["modList"];
                foreach (JsonData item in data)
                {
                    ARModel aRModel = new ARModel();
                    aRModel.id = (int)item["id"];
                    aRModel.fileMod = item["fileMod"].ToString();
                    aRModel.imgGrid = item["imgGrid"].ToString();
                    //从服务器获取模型打包名字
                    aRModel.fileModName = item["unityModName"].ToString();
                    aRModel.seriesName = item["seriesName"].ToString();
                    aRModel.styleName = item["styleName"].ToString();

                    aRModels.Add(aRModel);
                }
            }
            else
            {
                TraceLog.Instance.Log("[ARVitualScene] 请求数据错误", LogLevel.Error);
                ShowTipInfo("网络请求异常");
            }
        }
        catch (Exception e)
        {
            TraceLog.Instance.Log("[ARVitualScene] 解析数据异常 ：" + e, LogLevel.Error);
            ShowTipInfo("解析数据异常");
        }
    }

    //加滚动条------------------------
    private void InitScrollview()
    {
        // Builds one cell per model, named ModelItem_i. JupeToIndex recovers i from that name, so
        // the suffix must stay the list index.
        GameObject prefab = Resources.Load("Prefabs/ModelItem") as GameObject;
        var content = SVGo.GetComponent<ScrollRect>().content.transform;
        for (int i = 0; i < aRModels.Count; i++)
        {
            GameObject ModelItem = Instantiate(prefab);
            ModelItem.name = "ModelItem_" + i;
            ModelItem.transform.SetParent(content, false);
            // The delegate captures this iteration's ModelItem, so each button passes its own
            // cell.
            ModelItem.GetComponent<Button>().onClick.AddListener(delegate { JupeToIndex(ModelItem); });
            GameObject iconGo = ModelItem.transform.Find("Icon").gameObject;
            IconCtrl iconCtrl = iconGo.AddComponent<IconCtrl>();
            iconCtrl.LoadIconByUrl(aRModels[i].imgGrid);
        }

        // svc.Init runs only after every cell has been parented under content.
        svc.Init();
    }

    /// <summary>
    /// Sets the first look with cell 0 selected. It uses the same scale and mask rule as CellChange
    /// with index 0.
    /// </summary>
    void FinishInit()
    {
        GameObject childItem = null;
        for (int i = 0; i < svc._content.childCount; i++)
        {
            childItem = svc._content.GetChild(i).gameObject;
            if (i == 0)
            {
                childItem.transform.localScale = 1f * Vector3.one;
                childItem.transform.Find("mask").gameObject.SetActive(false);
            }
            else
            {
                // Here i is at least 1, so the scale is 0.8 for cell 1 and 0.6 for cell 2 and
                // beyond.
                float scale = 1f - Mathf.Abs(i) * 0.2f;
                if (scale < 0.6)
                {
                    scale = 0.6f;
                }

                childItem.transform.Find("mask").gameObject.SetActive(true);
                childItem.transform.localScale = scale * Vector3.one;
            }
        }
    }

    /// <summary>
    ///  当前坐标改变的时候的回调
    /// </summary>
    /// <param name="index"></param>
    void CellChange(int index)
    {
        // Scales cells by their distance from index. The selected cell gets scale 1 with its mask
        // hidden; the others shrink by 0.2 per step with the mask shown, down to a floor of 0.6.
        GameObject childItem = null;
        for (int i = 0; i < svc._content.childCount; i++)
        {
            childItem = svc._content.GetChild(i).gameObject;
            if (i == index)
            {
                childItem.transform.localScale = 1f * Vector3.one;
                childItem.transform.Find("mask").gameObject.SetActive(false);
            }
            else
            {
                // Example with index 2: cell 3 gets 0.8 and cell 0 gets 0.6; cell 5 computes 0.4,
                // which is clamped to 0.6.
                float scale = 1f - Mathf.Abs(i - index) * 0.2f;
                if (scale < 0.6)
                {
                    scale = 0.6f;
                }

                childItem.transform.Find("mask").gameObject.SetActive(true);
                childItem.transform.localScale = scale * Vector3.one;
            }
        }
    }

    /// <summary>
    /// 点击item跳转到
    /// </summary>
    /// <param name="obj"></param>
    public void JupeToIndex(GameObject obj)
    {
        // The index is the suffix after the underscore in the name InitScrollview gave, so
        // ModelItem_3 gives 3. Tapping the selected cell does nothing. Otherwise the selection
        // moves, the change button appears and the list scrolls, but the model loads only when
        // ChangeModel runs.
        int index = int.Parse(obj.name.Split('_')[1]);
        if (index == curSelectIndex)
        {
            return;
        }

        ///加载模型
        curSelectIndex = index;
        changeBtn.SetActive(true);
        ShowTipInfo("NFT加载成功，点击屏幕开始互动吧");

        svc.JumpToItemByIndex(index);

        // Scales are set here directly, with the same rule as CellChange.
        GameObject childItem = null;
        for (int i = 0; i < svc._content.childCount; i++)
        {
            childItem = svc._content.GetChild(i).gameObject;
            if (i == index)
            {
                childItem.transform.localScale = 1f * Vector3.one;
                childItem.transform.Find("mask").gameObject.SetActive(false);
            }
            else
            {
                float scale = 1f - Mathf.Abs(i - index) * 0.2f;
                if (scale < 0.6)
                {
                    scale = 0.6f;
                }

                childItem.transform.Find("mask").gameObject.SetActive(true);
                childItem.transform.localScale = scale * Vector3.one;
            }
        }
    }

    /// <summary>
    /// 中心位置改变的时候的回调
    /// </summary>
    /// <param name="index"></param>
    void CellCenter(int index)
    {
        // Runs when the scroll view centers a cell. Like a tap, it updates the selection and shows
        // the change button but does not load the model.
        if (index == curSelectIndex)
        {
            return;
        }

        ///加载模型
        curSelectIndex = index;
        changeBtn.SetActive(true);
        ShowTipInfo("NFT加载成功，点击屏幕开始互动吧");
    }
}
