/*
 * Sets up and changes the parts of an AR box: the wall, floor and ceiling materials and the pillar
 * prefab. Init finds the part nodes under the given root, then chains two requests.
 * RequestPartList fills m_BoxPartData with the part catalog, and RequestPartConfig reads the
 * user's saved choice into m_PartConfig. After that, the UI is initialized and InitBox loads the
 * chosen assets through Addressables. The Change methods write a chosen unityname into the shared
 * m_PartConfig, load the asset, and post the whole config back with UpdatePartConfig. Init must
 * run before any Change call, because those calls read the catalog lists and the part transforms.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using UnityEngine.AddressableAssets;
using UnityEngine.ResourceManagement.AsyncOperations;
using Lean.Touch;
using LitJson;

/// <summary>
/// Request failures and parse errors are logged and shown to the user as a two-second toast, and
/// the code carries on with whatever data it has.
/// </summary>
public class ARBoxChangePartMG : MonoBehaviour {

    /// <summary>
    /// Root of the box passed to Init; the part transforms below are searched for under it.
    /// </summary>
    private GameObject boxGo;

    /// <summary>
    /// Each of these stays null until Init runs. The material callback writes renderers on the
    /// first three, and the prefab callback adds children under pillarsTrans.
    /// </summary>
    private Transform wallTrans;
    private Transform floorTrans;
    private Transform ceilingTrans;
    private Transform pillarsTrans;

    // ARBox配置信息
    private ARBoxPartConfig m_PartConfig;

    // Part配置列表
    private ARBoxPartData m_BoxPartData;

    /// <summary>
    /// Scene object shown as a toast. It must have a direct child named "Info" carrying a Text
    /// component.
    /// </summary>
    public GameObject tipInfoPrefab;
    /// <summary>
    /// Cached on the first ShowTipInfo call, so the "Info" lookup happens only once.
    /// </summary>
    private Text tipInfoText;
    public ARBoxPartChangeUI m_ARBoxPartChangeUI;

    /// <summary>
    /// 加载初始场景
    /// </summary>
    public void Init(GameObject go) {

        boxGo = go;
        // DeepFindChild returns the first node with this name, searching depth first, so a
        // duplicate name deeper in the tree is ignored.
        wallTrans = DeepFindChild(boxGo.transform, "wall");
        floorTrans = DeepFindChild(boxGo.transform, "floor");
        ceilingTrans = DeepFindChild(boxGo.transform, "ceiling");
        pillarsTrans = DeepFindChild(boxGo.transform, "pillars_root");

        // Each Init starts from an empty catalog and config, discarding earlier data. Both stay
        // empty until the requests finish or fail.
        m_PartConfig = new ARBoxPartConfig();
        m_BoxPartData = new ARBoxPartData();

        //请求Box Part数据
        StartCoroutine(RequestPartList());
    }


    // 网络数据初始化
    private void InitBox() {

        // 打印配置文件信息
        TraceLog.Instance.Log("[ARBoxChangePart] 配置文件 Wall:" + m_PartConfig.wallName + " Floor:" + m_PartConfig.floorName + " Ceiling:" + m_PartConfig.ceilingName + " Pillors:" + m_PartConfig.pillorsName, LogLevel.Trace, true);

        // 加载材质或Prefab
        if (m_PartConfig.wallName != null && m_PartConfig.wallName.Length > 1) {
            // Names of length 0 or 1 are skipped. All three material loads share
            // OnLoadMaterialDone, which picks the target from the material's own name, so the
            // order in which loads finish does not matter.
            Addressables.LoadAssetAsync<Material>(m_PartConfig.wallName).Completed += OnLoadMaterialDone;
        }

        if (m_PartConfig.floorName != null && m_PartConfig.floorName.Length > 1) {
            Addressables.LoadAssetAsync<Material>(m_PartConfig.floorName).Completed += OnLoadMaterialDone;
        }

        if (m_PartConfig.ceilingName != null && m_PartConfig.ceilingName.Length > 1) {
            Addressables.LoadAssetAsync<Material>(m_PartConfig.ceilingName).Completed += OnLoadMaterialDone;
        }

        if (m_PartConfig.pillorsName != null && m_PartConfig.pillorsName.Length > 1) {
            // Pillars are swapped as a whole prefab instance rather than as a material.
            Addressables.LoadAssetAsync<GameObject>(m_PartConfig.pillorsName).Completed += OnLoadPrefabDone;
        }
    }

    // 更改墙壁
    public void ChangeWall(int idx) {

        // Only the upper bound is checked, so callers pass 0 to Count-1. If the catalog request
        // failed, the list is empty and every index is ignored.
        if (idx < m_BoxPartData.Wall.Count) {

            // 保存数据
            m_PartConfig.wallName = m_BoxPartData.Wall[idx].unityname;

            // 加载material文件
            TraceLog.Instance.Log("[ARBoxChangePart] 加载墙壁材质:" + m_PartConfig.wallName, LogLevel.Trace, true);
            // The load and the save run independently: the config is posted even if this asset
            // later fails to load.
            Addressables.LoadAssetAsync<Material>(m_PartConfig.wallName).Completed += OnLoadMaterialDone;

            // The coroutine serializes m_PartConfig before its first yield, so the posted JSON
            // already contains the name set just above.
            StartCoroutine(UpdatePartConfig());
        }

    }

    // 更改地板
    public void ChangeFloor(int idx) {

        // Same flow as ChangeWall, applied to the floor list and floorName.
        if (idx < m_BoxPartData.Floor.Count) {

            // 保存数据
            m_PartConfig.floorName = m_BoxPartData.Floor[idx].unityname;

            // 加载material文件
            TraceLog.Instance.Log("[ARBoxChangePart] 加载地板材质:" + m_PartConfig.floorName, LogLevel.Trace, true);
            Addressables.LoadAssetAsync<Material>(m_PartConfig.floorName).Completed += OnLoadMaterialDone;

            StartCoroutine(UpdatePartConfig());
        }
    }

    // 更改天花板
    public void ChangeCeiling(int idx) {

        // Same flow as ChangeWall, applied to the ceiling list and ceilingName.
        if (idx < m_BoxPartData.Ceiling.Count) {

            // 保存数据
            m_PartConfig.ceilingName = m_BoxPartData.Ceiling[idx].unityname;

            // 加载material文件
            TraceLog.Instance.Log("[ARBoxChangePart] 加载天花板材质:" + m_PartConfig.ceilingName, LogLevel.Trace, true);
            Addressables.LoadAssetAsync<Material>(m_PartConfig.ceilingName).Completed += OnLoadMaterialDone;

            StartCoroutine(UpdatePartConfig());
        }
    }

    // 更改柱子
    public void ChangePillars(int idx) {
        // Same flow as ChangeWall, but loads a GameObject prefab, and OnLoadPrefabDone replaces
        // the pillar instance.
        if (idx < m_BoxPartData.Pillors.Count) {

            // 保存数据
            m_PartConfig.pillorsName = m_BoxPartData.Pillors[idx].unityname;

            // 加载Prefab文件
            TraceLog.Instance.Log("[ARBoxChangePart] 加载柱子:" + m_PartConfig.pillorsName, LogLevel.Trace, true);
            Addressables.LoadAssetAsync<GameObject>(m_PartConfig.pillorsName).Completed += OnLoadPrefabDone;

            StartCoroutine(UpdatePartConfig());
        }
    }

    // 关闭
    public void Close() {
    }

    // 使用addressable 加载材质
    private void OnLoadMaterialDone(AsyncOperationHandle<Material> obj) {

        // A failed load only logs; the renderer keeps its current material.
        if (obj.Status == AsyncOperationStatus.Succeeded) {

            Material go = obj.Result;
            // Assigning a one-element array leaves the renderer with exactly one material,
            // replacing all previous slots.
            Material[] materials = { go };

            Debug.Log("Successfully loaded object." + go.name);

            // 设置材质
            if (go.name.Contains("Wall")) {

                wallTrans.GetComponent<Renderer>().materials = materials;

            } else if (go.name.Contains("Floor")) {

                floorTrans.GetComponent<Renderer>().materials = materials;

            } else if (go.name.Contains("Ceiling")) {

                ceilingTrans.GetComponent<Renderer>().materials = materials;

            }
        } else {
            TraceLog.Instance.Log("[ARBoxChangePart] 加载材质失败:" + obj.ToString(), LogLevel.Error, true);
        }
    }

    // 使用addressable 加载Prefab
    public void OnLoadPrefabDone(AsyncOperationHandle<GameObject> obj) {

        // On failure the old pillar stays in place.
        if (obj.Status == AsyncOperationStatus.Succeeded) {

            GameObject loadedPrefab = obj.Result;

            Debug.Log("Successfully loaded object." + loadedPrefab.name);

            // 移除旧的柱子
            if (pillarsTrans.childCount > 0) {
                DestroyImmediate(pillarsTrans.GetChild(0).gameObject);
            }

            // 加载新的柱子
            GameObject go = Instantiate(loadedPrefab);
            // Keeps the prefab's name instead of Unity's "(Clone)" suffix.
            go.name = loadedPrefab.name;
            // Passing false keeps the prefab's local position, rotation and scale relative to the
            // pillars root.
            go.transform.SetParent(pillarsTrans, false);

        } else {
            TraceLog.Instance.Log("[ARBoxChangePart] 加载柱子失败:" + obj.ToString(), LogLevel.Error, true);
        }
    }

    #region HttpRequest

    /// <summary>
    /// 网页请求组件列表
    /// </summary>
    /// <returns></returns>
    IEnumerator RequestPartList() {

        // GET request with no parameters; the catalog is the same for every user.
        string url = AppConst.ConfigHttpPre + "nft/hall/getpartlist";

        using (UnityWebRequest webRequest = UnityWebRequest.Get(url)) {

            // Timeout is in seconds.
            webRequest.timeout = 5;

            yield return webRequest.SendWebRequest();

            // On failure the user config request is skipped. The box and UI are still initialized,
            // using the empty catalog and the default config.
            if (webRequest.result != UnityWebRequest.Result.Success) {

                //提示请求失败
                TraceLog.Instance.Log("[ARBoxChangePart] RequestPartList" + webRequest.error + "\n" + webRequest.error, LogLevel.Error, true);
                ShowTipInfo("网络请求错误");
                InitBox();
                m_ARBoxPartChangeUI.Init(m_BoxPartData, m_PartConfig);

            } else {

                //获取文本
                string json = webRequest.downloadHandler.text;

                //解析数据显示
                ParseData(json);

                // Chained only on success; UI and box initialization happen at the end of
                // RequestPartConfig.
                StartCoroutine(RequestPartConfig());
            }
        }
    }


    //解析Part信息
    void ParseData(string json) {

        // 检查json结构完整性
        if (json == null) {
            TraceLog.Instance.Log("[ARBoxChangePart] RequestPartList ParseData 请求数据为空", LogLevel.Error, true);
            ShowTipInfo("网络请求数据异常");
            return;
        }

        // The whole response body is logged at trace level.
        TraceLog.Instance.Log("[ARBoxChangePart] RequestPartList ParseData 请求数据Json" + json, LogLevel.Trace, true);

        //解析json数据
        try {
            JsonData decodeJson = JsonMapper.ToObject(json);

            if (decodeJson == null) {
                TraceLog.Instance.Log("[ARBoxChangePart] RequestPartList ParseData  请求数据Json 为空", LogLevel.Error, true);
                return;
            }

            // ErrorCode is compared as text. "0" means success, "2" means no list (logged only),
            // and any other value shows a toast.
            string code = decodeJson["ErrorCode"].ToString();
            if (code == "0") {

                JsonData dataJson = decodeJson["Data"];
                if (dataJson != null) {

                    // Entries are appended, not replaced. A missing key or field throws into the
                    // catch below, and entries added before the throw are kept.
                    foreach (JsonData item in dataJson["Wall"]) {

                        ARBoxPart newData = new ARBoxPart();
                        newData.unityname = item["unityname"].ToString();
                        newData.name = item["name"].ToString();
                        newData.imgurl = item["imgurl"].ToString();
                        m_BoxPartData.Wall.Add(newData);
                    }

                    foreach (JsonData item in dataJson["Floor"]) {

                        ARBoxPart newData = new ARBoxPart();
                        newData.unityname = item["unityname"].ToString();
                        newData.name = item["name"].ToString();
                        newData.imgurl = item["imgurl"].ToString();
                        m_BoxPartData.Floor.Add(newData);
                    }
                    foreach (JsonData item in dataJson["Ceiling"]) {

                        ARBoxPart newData = new ARBoxPart();
                        newData.unityname = item["unityname"].ToString();
                        newData.name = item["name"].ToString();
                        newData.imgurl = item["imgurl"].ToString();
                        m_BoxPartData.Ceiling.Add(newData);
                    }
                    foreach (JsonData item in dataJson["Pillors"]) {

                        ARBoxPart newData = new ARBoxPart();
                        newData.unityname = item["unityname"].ToString();
                        newData.name = item["name"].ToString();
                        newData.imgurl = item["imgurl"].ToString();
                        m_BoxPartData.Pillors.Add(newData);
                    }

                }

            } else if (code == "2") {
                TraceLog.Instance.Log("[ARBoxChangePart] RequestPartList ParsePartConfigData 没有列表数据", LogLevel.Trace, true);
            } else {
                TraceLog.Instance.Log("[ARBoxChangePart] RequestPartList ParsePartConfigData 请求数据错误", LogLevel.Error, true);
                ShowTipInfo("网络请求异常");
            }

        } catch (Exception e) {

            TraceLog.Instance.Log("[ARBoxChangePart] RequestPartList ParsePartConfigData 解析数据异常 ：" + e, LogLevel.Error, true);
            ShowTipInfo("解析数据异常");
        }
    }


    // 请求用户自己的part配置信息
    IEnumerator RequestPartConfig() {

        // Without a UID no request is sent; the UI and box start from the catalog and the default
        // config.
        if (GameDataManager.UID == null || GameDataManager.UID.Length < 1) {

            TraceLog.Instance.Log("用户ID为空", LogLevel.Error, true);
            m_ARBoxPartChangeUI.Init(m_BoxPartData, m_PartConfig);
            InitBox();

        } else {

            // 创建Post请求
            string url = AppConst.ConfigHttpPre + "nft/hall/getpartconfig";

            // 设置Post表单
            WWWForm form = new WWWForm();
            // The hall id is always sent as 0.
            form.AddField("HallID", 0);
            form.AddField("UID", GameDataManager.UID);

            // 处理请求
            using (UnityWebRequest webRequest = UnityWebRequest.Post(url, form)) {

                webRequest.timeout = 5;

                yield return webRequest.SendWebRequest();

                if (webRequest.result != UnityWebRequest.Result.Success) {

                    //提示请求失败
                    TraceLog.Instance.Log("[ARBoxChangePart] RequestPartConfig" + webRequest.error + "\n" + webRequest.error, LogLevel.Error, true);
                    ShowTipInfo("网络请求错误");

                    // The UI and box are initialized on both failure and success, so the scene is
                    // set up whatever the outcome of this request.
                    m_ARBoxPartChangeUI.Init(m_BoxPartData, m_PartConfig);
                    InitBox();

                } else {

                    //获取文本
                    string json = webRequest.downloadHandler.text;

                    //解析数据
                    ParseConfigData(json);

                    // 初始化ui数据
                    m_ARBoxPartChangeUI.Init(m_BoxPartData, m_PartConfig);

                    // 初始化场景
                    InitBox();
                }
            }
        }

    }

    void ParseConfigData(string json) {

        // 检查json结构完整性
        if (json == null) {
            TraceLog.Instance.Log("[ARBoxChangePart] ParsePartConfigData 请求数据为空", LogLevel.Error, true);
            ShowTipInfo("网络请求异常");
            return;
        }

        TraceLog.Instance.Log("[ARBoxChangePart] ParsePartConfigData 请求数据Json" + json, LogLevel.Trace, true);

        //解析json数据
        try {
            JsonData decodeJson = JsonMapper.ToObject(json);

            if (decodeJson == null) {
                TraceLog.Instance.Log("[ARBoxChangePart] ParsePartConfigData 请求数据Json 为空", LogLevel.Error, true);
                return;
            }

            string code = decodeJson["ErrorCode"].ToString();
            if (code == "0") {

                // Data is read as text and parsed a second time, so the config arrives as a JSON
                // string inside Data. This is the same form that UpdatePartConfig sends in its
                // "Json" field.
                string dataJson = decodeJson["Data"].ToString();
                if (dataJson != null) {
                    // Replaces the whole config object; earlier values are not merged field by
                    // field.
                    m_PartConfig = JsonMapper.ToObject<ARBoxPartConfig>(dataJson);
                }

            } else if (code == "2") {
                // With code "2" the default config created in Init is kept.
                TraceLog.Instance.Log("[ARBoxChangePart] ParsePartConfigData 没有设置数据", LogLevel.Trace, true);
            }
            else {
                TraceLog.Instance.Log("[ARShowBoxScene] ParsePartConfigData 请求数据错误", LogLevel.Error, true);
                ShowTipInfo("网络请求异常");
            }

        } catch (Exception e) {

            TraceLog.Instance.Log("[ARBoxChangePart] ParsePartConfigData 解析数据异常 ：" + e, LogLevel.Error, true);
            ShowTipInfo("解析数据异常");
        }
    }

    // 更新box Part配置信息
    IEnumerator UpdatePartConfig() {

        // Without a UID the change is applied in the scene but never saved.
        if (GameDataManager.UID == null || GameDataManager.UID.Length < 1) {

            TraceLog.Instance.Log("用户ID为空", LogLevel.Error, true);

        } else {

            // 创建Post请求
            string url = AppConst.ConfigHttpPre + "nft/hall/setpartconfig";

            // 转json数据
            string jsonData = JsonMapper.ToJson(m_PartConfig);
            // The serialized config is logged before sending, which shows exactly what was posted.
            TraceLog.Instance.Log("[ARBoxChangePart] UpdatePartConfig json " + jsonData, LogLevel.Trace, true);

            // 设置Post表单
            WWWForm form = new WWWForm();
            form.AddField("HallID", 0);
            form.AddField("UID", GameDataManager.UID);
            // All four part names are sent together, not just the changed one.
            form.AddField("Json", jsonData);

            // 处理请求
            using (UnityWebRequest webRequest = UnityWebRequest.Post(url, form)) {

                webRequest.timeout = 5;

                yield return webRequest.SendWebRequest();

                if (webRequest.result != UnityWebRequest.Result.Success) {

                    //提示请求失败
                    TraceLog.Instance.Log("[ARBoxChangePart] UpdatePartConfig" + webRequest.error + "\n" + webRequest.error, LogLevel.Error, true);
                    ShowTipInfo("网络请求错误");

                } else {

                    //获取文本
                    string json = webRequest.downloadHandler.text;

                    // 检查json结构完整性
                    if (json == null) {
                        TraceLog.Instance.Log("[ARBoxChangePart] UpdatePartConfig 请求返回为空", LogLevel.Error, true);
                        ShowTipInfo("网络请求异常");
                        // Ends the coroutine; nothing is retried, and the local change stays
                        // applied.
                        yield break;
                    }

                    TraceLog.Instance.Log("[ARBoxChangePart]  UpdatePartConfig 请求返回数据Json" + json, LogLevel.Trace, true);

                    JsonData decodeJson = JsonMapper.ToObject(json);

                    if (decodeJson == null) {
                        TraceLog.Instance.Log("[ARBoxChangePart]  UpdatePartConfig 请求返回数据 Json 为空", LogLevel.Error, true);
                        yield break;
                    }

                    //解析json数据
                    string code = decodeJson["ErrorCode"].ToString();

                    // Success and failure are only logged; the user is not notified in either
                    // case.
                    if (code == "0") {
                        TraceLog.Instance.Log("[ARBoxChangePart]  UpdatePartConfig 请求成功", LogLevel.Trace, true);
                    } else {
                        TraceLog.Instance.Log("[ARBoxChangePart]  UpdatePartConfig 请求失败", LogLevel.Error, true);
                    }

                }
            }
        }

    }
    #endregion

    // Toast消息提示
    void ShowTipInfo(string content) {

        // A toast already showing has a pending CloseTipInfo. CancelInvoke drops it so the new
        // message gets the full two seconds: messages at 0 s and 1.5 s hide at 3.5 s rather than 2
        // s. It also cancels any other pending Invoke on this component.
        if (tipInfoPrefab.activeSelf) {
            CancelInvoke();
        }

        //设置文本
        if (tipInfoText == null) {
            // Find with a plain name looks only at direct children of the toast object.
            Transform textNode = tipInfoPrefab.transform.Find("Info");
            tipInfoText = textNode.GetComponent<Text>();
        }
        tipInfoText.text = content;

        tipInfoPrefab.SetActive(true);

        //延迟关闭
        Invoke("CloseTipInfo", 2.0f);
    }

    /// <summary>
    /// Called by name through Invoke, so renaming this method breaks the delayed close.
    /// </summary>
    void CloseTipInfo() {
        tipInfoPrefab.SetActive(false);
    }


    //查找子节点
    private Transform DeepFindChild(Transform parent, string targetName) {

        // Transform.Find checks only direct children first. Otherwise the children are searched
        // recursively in sibling order, and the first match returns. For root/A/wall and
        // root/B/wall, the node under A is returned. Null means no node in the subtree has that
        // name.
        Transform result = null;
        result = parent.Find(targetName);
        if (result == null) {

            foreach (Transform child in parent) {
                result = DeepFindChild(child, targetName);
                if (result != null) {
                    return result;
                }
            }
        }

        return result;
    }
}
