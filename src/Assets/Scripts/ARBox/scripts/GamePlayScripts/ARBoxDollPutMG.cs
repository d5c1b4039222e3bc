/*
 * Runs a display box and keeps its saved layout of models in sync with the server. Init finds the
 * box's door, setting button and slot nodes and starts a request for the user's model list. If at
 * least one model comes back, a second request fetches the saved layout before InitModelData runs;
 * otherwise InitModelData runs at once. InitModelData raises OnBoxInit, prunes the layout, passes
 * both lists to DragAndPut and loads each placed model through Addressables into a named holder
 * under its slot. The DragAndPut callbacks then change aRModelConfigList and the scene together
 * and post the whole list back, while Update slides the doors and raises the setting button
 * depending on how close the camera is.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using LitJson;
using Lean.Touch;
using Unity.VisualScripting;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.Networking;
using UnityEngine.ResourceManagement.AsyncOperations;
using UnityEngine.UI;

public class ARBoxDollPutMG : MonoBehaviour
{
  /// <summary>
  /// Receives the number of models parsed from the list request, and net_status ("YES" or "NO") for
  /// whether that request succeeded.
  /// </summary>
  public delegate void OnInitFinish(int modelsCount, string netStatus);
  /// <summary>
  /// Raised from InitModelData, which only runs when a user ID is present.
  /// </summary>
  public event OnInitFinish OnBoxInit;
  /// <summary>
  /// 服务器模型数据集
  /// </summary>
  List<ARModel> aRModels;
  /// <summary>
  /// 开门状态
  /// </summary>
  bool open_door = false;
  /// <summary>
  /// 门打开成功
  /// </summary>
  bool is_opened = false;
  /// <summary>
  /// 关门状态
  /// </summary>
  bool close_door = false;
  /// <summary>
  /// 左门
  /// </summary>
  GameObject leftDoor;
  /// <summary>
  /// 右门
  /// </summary>
  GameObject rightDoor;
  /// <summary>
  /// 设置按钮
  /// </summary>
  GameObject settingGo;
  /// <summary>
  /// While this panel is active, taps are ignored; a tap on the "setting" collider opens it.
  /// </summary>
  public GameObject BoxPartPanel;
  /// <summary>
  /// Its "Up" bool follows whether the camera is near the setting node.
  /// </summary>
  Animator settingAnim;
  /// <summary>
  /// 左门关闭X
  /// </summary>
  float left_x;
  /// <summary>
  /// 右门关闭X
  /// </summary>
  float right_x;
  /// <summary>
  /// 开门检测
  /// </summary>
  Transform center_target;
  /// <summary>
  /// Must be assigned before Awake runs, because Awake subscribes to its four callbacks.
  /// </summary>
  public DragAndPut m_DragAndPut;
  /// <summary>
  /// Needs a child named "Info" that has a Text; ShowTipInfo shows it for 2 seconds.
  /// </summary>
  public GameObject tipInfoPrefab;

  /// <summary>
  /// 网格节点
  /// </summary>
  GameObject boxGo;

  /// <summary>
  /// Found lazily on the first ShowTipInfo call and reused after that.
  /// </summary>
  Text tipInfoText;

  /// <summary>
  /// Set to "YES" or "NO" by RequestModelList before InitModelData reads it.
  /// </summary>
  string net_status;

  /// <summary>
  /// The slot layout: each entry pairs a slot index idx, which matches the node "pos_" + idx, with
  /// a model name. It is replaced by ParseConfigData, edited by the drag callbacks and posted whole
  /// by UpdateModelConfig.
  /// </summary>
  List<ARModelConfig> aRModelConfigList;

  /// <summary>
  /// 模型们名到节点名的字典
  /// </summary>
  Dictionary<string, List<string>> ModelAndPartentDict;
  private void Awake()
  {
    m_DragAndPut.onChanged += OnChanged;
    m_DragAndPut.onDrop += OnDrop;
    m_DragAndPut.onAdd += OnAdd;
    m_DragAndPut.OnReplace += OnReplace;
  }

  /// <summary>
  /// LeanTouch.OnFingerDown is static, so the handler is attached only while this component is
  /// enabled.
  /// </summary>
  void OnEnable()
  {
    LeanTouch.OnFingerDown += ClickSetting;
  }
  void OnDisable()
  {
    LeanTouch.OnFingerDown -= ClickSetting;
  }
  /// <summary>
  /// settingGo and the doors stay null until Init, so both blocks are skipped before then.
  /// </summary>
  private void Update()
  {
    if (settingGo)
    {
      if (CameraDistance.IsXZCloseCamera(settingGo.transform.position, 1.5f, 1.5f))
      {
        settingAnim.SetBool("Up", true);

      }
      else
      {
        settingAnim.SetBool("Up", false);
      }
    }
    if (leftDoor && rightDoor)
    {
      // Once the doors exist, this resets is_opened to false every frame, so the movement block
      // below runs every frame and decides again whether to snap or slide.
      if (CameraDistance.IsXZCloseCamera(center_target.position, 1.5F, 2.5F))
      {
        open_door = true;
        close_door = false;
        if (is_opened)
        {
          is_opened = false;
        }
      }
      else
      {
        open_door = false;
        close_door = true;
        if (is_opened)
        {
          is_opened = false;
        }
      }
    }
    if (!is_opened)
    {
      if (open_door)
      {
        // Snaps both doors to the marker x values once the left door is more than 0.01 past
        // left_x, or the right door is below right_x + 0.01. Otherwise it slides them apart along
        // their own x axes at 0.5 units per second.
        if (leftDoor.transform.localPosition.x - left_x > 0.01f || rightDoor.transform.localPosition.x - right_x < 0.01f)
        {
          is_opened = true;
          open_door = false;
          close_door = false;
          leftDoor.transform.localPosition = new Vector3(left_x, leftDoor.transform.localPosition.y, leftDoor.transform.localPosition.z);
          rightDoor.transform.localPosition = new Vector3(right_x, rightDoor.transform.localPosition.y, rightDoor.transform.localPosition.z);
        }
        else
        {
          is_opened = false;
          leftDoor.transform.Translate(Vector3.right * Time.deltaTime * 0.5F);
          rightDoor.transform.Translate(Vector3.left * Time.deltaTime * 0.5F);
        }


      }

      if (close_door)
      {
        // Closing snaps both doors to x = 0 once the left door is below 0.01 or the right door is
        // above -0.01. Otherwise it moves them toward each other at 1 unit per second.
        if (leftDoor.transform.localPosition.x < 0.01f || rightDoor.transform.localPosition.x > -0.01f)
        {
          is_opened = true;
          open_door = false;
          close_door = false;
          leftDoor.transform.localPosition = new Vector3(0, leftDoor.transform.localPosition.y, leftDoor.transform.localPosition.z);
          rightDoor.transform.localPosition = new Vector3(0, rightDoor.transform.localPosition.y, rightDoor.transform.localPosition.z);
        }
        else
        {
          is_opened = false;

          leftDoor.transform.Translate(Vector3.left * Time.deltaTime);
          rightDoor.transform.Translate(Vector3.right * Time.deltaTime);
        }
      }
    }
  }

  /// <summary>
  /// The box must contain nodes named setting, left_door, right_door, pos_Ldoor, pos_Rdoor and
  /// pos_opendoor; if one is missing, the lookup returns null and the next access throws. The lists
  /// are created before the coroutine starts because ParseData and CheckBoxConfig use them.
  /// </summary>
  public void Init(GameObject go)
  {

    boxGo = go;

    settingGo = DeepFindChild(boxGo.transform, "setting").gameObject;

    settingAnim = settingGo.GetComponent<Animator>();
    leftDoor = DeepFindChild(boxGo.transform, "left_door").gameObject;
    rightDoor = DeepFindChild(boxGo.transform, "right_door").gameObject;
    Transform leftPos = DeepFindChild(boxGo.transform, "pos_Ldoor");
    Transform rightPos = DeepFindChild(boxGo.transform, "pos_Rdoor");
    center_target = DeepFindChild(boxGo.transform, "pos_opendoor");
    left_x = leftPos.localPosition.x;
    right_x = rightPos.localPosition.x;


    aRModels = new List<ARModel>();
    aRModelConfigList = new List<ARModelConfig>();
    StartCoroutine(RequestModelList());
  }

  /// <summary>
  /// The event is raised before pruning, so its count covers every parsed model. CheckBoxConfig
  /// runs before DragAndPut.Init so that it receives the pruned layout, and LoadBoxModel builds
  /// holders from that same pruned list.
  /// </summary>
  void InitModelData()
  {
    if (OnBoxInit != null)
    {
      OnBoxInit(aRModels.Count, net_status);
    }

    CheckBoxConfig();
    m_DragAndPut.Init(aRModels, aRModelConfigList);
    LoadBoxModel();

  }

  /// <summary>
  /// Entries are collected first and removed afterwards, so the index loop does not skip items. The
  /// server is updated only when something was removed.
  /// </summary>
  void CheckBoxConfig()
  {
    List<ARModelConfig> delConfigs = new List<ARModelConfig>();
    for (int i = 0; i < aRModelConfigList.Count; i++)
    {
      ARModelConfig aRModelConfig = aRModelConfigList[i];
      string modelName = aRModelConfig.modelName;
      if (!ARModelIsExist(modelName))
      {
        delConfigs.Add(aRModelConfigList[i]);
      }
    }
    if (delConfigs.Count > 0)
    {
      for (int i = 0; i < delConfigs.Count; i++)
      {
        aRModelConfigList.Remove(delConfigs[i]);
      }
      StartCoroutine(UpdateModelConfig());
    }

  }
  /// <summary>
  /// Claims a model by clearing its showModel flag, so each ARModel can back at most one layout
  /// entry. For example, with two entries for "Cat" and one shown "Cat" model, the first entry is
  /// kept and the second is removed.
  /// </summary>
  bool ARModelIsExist(string model_name)
  {
    for (int i = 0; i < aRModels.Count; i++)
    {
      ARModel aRModel = aRModels[i];
      if (aRModel.fileModName == model_name)
      {
        if (aRModel.showModel)
        {
          aRModel.showModel = false;
          return true;
        }
      }
    }
    return false;
  }

  /// <summary>
  /// For each entry, this creates an empty holder named modelName_n under the entry's slot node and
  /// records it in ModelAndPartentDict, then starts one load per entry. Two "Cat" entries give
  /// holders Cat_0 and Cat_1.
  /// </summary>
  void LoadBoxModel()
  {
    ModelAndPartentDict = new Dictionary<string, List<string>>();
    foreach (ARModelConfig item in aRModelConfigList)
    {
      string idx_name = "pos_" + item.idx;
      Transform partent = DeepFindChild(boxGo.transform, idx_name);
      GameObject holderGo = new GameObject();
      List<string> dictList;
      if (ModelAndPartentDict.ContainsKey(item.modelName))
      {
        dictList = ModelAndPartentDict[item.modelName];
      }
      else
      {
        dictList = new List<string>();
      }
      if (dictList.Count < 1)
      {
        holderGo.name = item.modelName + "_" + 0;
      }
      else
      {
        // Reads the number after the model name and underscore in the last holder name and adds
        // one. For "Cat_3", Substring(4) gives "3", so the new holder is Cat_4.
        int count = int.Parse(dictList[dictList.Count - 1].Substring(item.modelName.Length + 1)) + 1;
        holderGo.name = item.modelName + "_" + count;

      }

      dictList.Add(holderGo.name);
      ModelAndPartentDict[item.modelName] = dictList;
      holderGo.transform.SetParent(partent, false);
      Addressables.LoadAssetAsync<GameObject>(item.modelName).Completed += OnLoadDone;
    }

  }
  /// <summary>
  /// Holders are looked up by the loaded asset's name, so a model is placed only when that name
  /// equals the key it was loaded with. Each completion fills the first holder that has no child
  /// and then returns, so two "Cat" loads fill Cat_0 and then Cat_1.
  /// </summary>
  void OnLoadDone(AsyncOperationHandle<GameObject> obj)
  {
    if (obj.Status == AsyncOperationStatus.Succeeded)
    {
      GameObject go = obj.Result;
      Debug.Log("Successfully loaded object." + go.name);
      if (ModelAndPartentDict.ContainsKey(go.name))
      {
        foreach (string item in ModelAndPartentDict[go.name])
        {
          Debug.Log("sssss" + item);
          // Holder names are unique per model because of their numeric suffix, so the deep search
          // finds the intended holder.
          Transform partent = DeepFindChild(boxGo.transform, item);
          if (partent.childCount < 1)
          {
            GameObject objPrefab = Instantiate(go);
            objPrefab.name = go.name;
            objPrefab.AddComponent<ARBoxModelRorate>();
            objPrefab.transform.SetParent(partent, false);
            objPrefab.SetActive(true);
            return;
          }
        }
      }
    }
    else
    {
      string value = "[ARBoxShowScene] 加载模型失败:" + obj.ToString();
      TraceLog.Instance.Log(value, LogLevel.Error, true);
      // Error
      ShowTipInfo("加载模型失败");
    }
  }

  /// <summary>
  /// The two strings start with a slot index before the first '_'. This swaps the first child of
  /// each slot node and then swaps the slot indices in the layout. For example, with origin "2_…"
  /// and dest "5_…", the entry at idx 2 becomes idx 5 and the entry at idx 5 becomes idx 2.
  /// </summary>
  void OnChanged(string orign, string dest)
  {
    try
    {

      string orgin_idx_name = orign.Split('_')[0];
      string det_idx_name = dest.Split('_')[0];
      Transform origin_pos = DeepFindChild(boxGo.transform, "pos_" + orgin_idx_name);
      Transform det_pos = DeepFindChild(boxGo.transform, "pos_" + det_idx_name);
      Transform origin_go = null;
      Transform det_go = null;
      if (origin_pos.childCount > 0)
      {
        origin_go = origin_pos.GetChild(0);
      }
      if (det_pos.childCount > 0)
      {
        det_go = det_pos.GetChild(0);
      }

      if (origin_go != null)
      {
        origin_go.SetParent(det_pos, false);
      }
      if (det_go != null)
      {
        det_go.SetParent(origin_pos, false);
      }

      // Both entries are looked up before either idx changes, so the moved origin entry is not
      // found again as the destination.
      ARModelConfig origin_item = GetARModelConfig(int.Parse(orgin_idx_name));
      ARModelConfig det_item = GetARModelConfig(int.Parse(det_idx_name));

      if (origin_item == null)
      {
        TraceLog.Instance.Log("模型位置配置文件出现异常", LogLevel.Error, true);
      }
      else
      {
        int destIdx = int.Parse(det_idx_name);
        aRModelConfigList.Remove(origin_item);
        // A destination index of 0 or less removes the origin entry instead of moving it.
        if (destIdx > 0)
        {
          origin_item.idx = destIdx;
          aRModelConfigList.Add(origin_item);
        }
      }
      if (det_item != null)
      {
        int orginIdx = int.Parse(orgin_idx_name);
        aRModelConfigList.Remove(det_item);
        det_item.idx = orginIdx;
        aRModelConfigList.Add(det_item);
      }

      // Posted only when every step above succeeded; an exception goes to the catch, and nothing
      // is posted.
      StartCoroutine(UpdateModelConfig());
    }
    catch (Exception e)
    {
      TraceLog.Instance.Log("[ARShowBoxScene] OnChanged excaption : " + e, LogLevel.Error, true);
    }
  }

  /// <summary>
  /// Returns the first entry with the given slot index, or null when there is none.
  /// </summary>
  ARModelConfig GetARModelConfig(int idx)
  {
    foreach (ARModelConfig item in aRModelConfigList)
    {
      if (item.idx == idx)
      {
        return item;
      }
    }
    return null;
  }
  void OnAdd(string orign)
  {
    AddDoll(orign);
    StartCoroutine(UpdateModelConfig());
    StartCoroutine(UpdateModelConfig());
  }

  /// <summary>
  /// The orign entry and its holder are removed before the dest entry is added; both strings use
  /// the "slot_item" form.
  /// </summary>
  void OnReplace(string orign, string dest)
  {
    DropDoll(orign);
    AddDoll(dest);
    StartCoroutine(UpdateModelConfig());
  }

  void OnDrop(string orign)
  {
    DropDoll(orign);
    StartCoroutine(UpdateModelConfig());
  }

  /// <summary>
  /// The string is "slot_item": the slot index, then an index into aRModels. "3_1" places
  /// aRModels[1] in pos_3, then builds the holder with the same naming as LoadBoxModel and starts
  /// the load. A bad format or an out-of-range index is caught and logged.
  /// </summary>
  void AddDoll(string orign)
  {
    try
    {
      int item_idx = int.Parse(orign.Split('_')[1]);
      int pos_idx = int.Parse(orign.Split('_')[0]);
      //更新配置
      ARModelConfig aRModelConfig = new ARModelConfig();
      aRModelConfig.idx = pos_idx;
      aRModelConfig.modelName = aRModels[item_idx].fileModName;
      aRModelConfigList.Add(aRModelConfig);

      //刷新节点按钮信息
      string idx_name = "pos_" + pos_idx;
      Transform partent = DeepFindChild(boxGo.transform, idx_name);
      GameObject holderGo = new GameObject();//模型占位符，添加模型后删掉，与配置文件保持同步
      List<string> dictList;
      if (ModelAndPartentDict.ContainsKey(aRModelConfig.modelName))
      {
        dictList = ModelAndPartentDict[aRModelConfig.modelName];
      }
      else
      {
        dictList = new List<string>();
      }
      if (dictList.Count < 1)
      {
        holderGo.name = aRModelConfig.modelName + "_" + 0;
      }
      else
      {
        int count = int.Parse(dictList[dictList.Count - 1].Substring(aRModelConfig.modelName.Length + 1)) + 1;
        holderGo.name = aRModelConfig.modelName + "_" + count;
      }
      dictList.Add(holderGo.name);
      ModelAndPartentDict[aRModelConfig.modelName] = dictList;
      holderGo.transform.SetParent(partent, false);

      Addressables.LoadAssetAsync<GameObject>(aRModelConfig.modelName).Completed += OnLoadDone;
    }
    catch (Exception e)
    {
      TraceLog.Instance.Log("[ARShowBoxScene] OnAdd excaption : " + e, LogLevel.Error, true);
    }

  }

  /// <summary>
  /// Uses the same "slot_item" form. It takes the slot's first child as the holder, removes that
  /// holder's name from the model's holder list, destroys the holder and removes the first layout
  /// entry for that slot.
  /// </summary>
  void DropDoll(string orign)
  {
    try
    {
      string pos_idx = orign.Split('_')[0];
      int item_idx = int.Parse(orign.Split('_')[1]);
      string idx_name = "pos_" + int.Parse(pos_idx);
      // An empty slot makes GetChild(0) throw, which the catch below logs.
      Transform partent = DeepFindChild(boxGo.transform, idx_name).GetChild(0);

      List<string> dictList;
      if (ModelAndPartentDict.ContainsKey(aRModels[item_idx].fileModName))
      {
        dictList = ModelAndPartentDict[aRModels[item_idx].fileModName];
      }
      else
      {
        dictList = new List<string>();
      }
      if (dictList.Contains(partent.name))
      {
        dictList.Remove(partent.name);
      }
      ModelAndPartentDict[aRModels[item_idx].fileModName] = dictList;

      if (partent.gameObject)
      {
        // Destroying immediately empties the slot right away, rather than at frame end, so an
        // AddDoll that follows in the same call sees the correct child count.
        DestroyImmediate(partent.gameObject);
      }
      foreach (ARModelConfig item in aRModelConfigList)
      {
        if (item.idx == int.Parse(pos_idx))
        {
          aRModelConfigList.Remove(item);
          // The break ends the foreach right after Remove; continuing to iterate a list that has
          // changed would throw.
          break;
        }
      }
    }
    catch (Exception e)
    {
      TraceLog.Instance.Log("[ARShowBoxScene] OnDrop excaption : " + e, LogLevel.Error, true);
    }

  }

  /// <summary>
  /// 联网获取模型Unity地址
  /// </summary>
  private IEnumerator RequestModelList()
  {
    // Without a user ID nothing is requested, InitModelData never runs and OnBoxInit is never
    // raised.
    if (GameDataManager.UID == null || GameDataManager.UID.Length < 1)
    {
      TraceLog.Instance.Log("用户ID为空", LogLevel.Error, true);
    }
    else
    {
      string requestUrl = AppConst.HttpPre + "collect/modList";
      WWWForm form = new WWWForm();
      form.AddField("pageNo", 1);
      form.AddField("pageSize", 1000);
      form.AddField("userId", GameDataManager.UID);

      using (UnityWebRequest webRequest = UnityWebRequest.Post(requestUrl, form))
      {
        // Timeout is in seconds.
        webRequest.timeout = 5;
        yield return webRequest.SendWebRequest();

        if (webRequest.result != UnityWebRequest.Result.Success)
        {
          string trace = "[ARShowBoxScene] RequestModelList" + webRequest.error + "\n" + webRequest.error;
          TraceLog.Instance.Log(trace, LogLevel.Error, true);
          // Error
          ShowTipInfo("网络请求错误");
          // On failure, init still runs with an empty model list, so the layout is pruned to
          // nothing.
          net_status = "NO";
          InitModelData();
        }
        else
        {
          net_status = "YES";
          // 获取结果
          string results = webRequest.downloadHandler.text;
          ParseData(results);

          // The layout is fetched only when there is at least one model to place.
          if (aRModels.Count >= 1)
          {
            StartCoroutine(RequestModelConfig());
          }
          else
          {
            InitModelData();
          }

        }
      }
    }

  }
  private void ParseData(string json)
  {
    // Cleared first, so any failure below leaves the model list empty.
    aRModels.Clear();

    if (json == null)
    {
      TraceLog.Instance.Log("[ARShowBoxScene] ParseData 请求数据为空", LogLevel.Error, true);
      ShowTipInfo("网络请求数据异常");
      return;
    }

    TraceLog.Instance.Log("[ARShowBoxScene] ParseData 请求数据Json" + json, LogLevel.Trace, true);

    try
    {
      JsonData jsonObject = JsonMapper.ToObject(json);

      if (jsonObject == null)
      {
        TraceLog.Instance.Log("[ARShowBoxScene] ParseData  请求数据Json 为空", LogLevel.Error, true);
        return;
      }
      // "100" marks success for this endpoint.
      if (jsonObject["code"].ToString() == "100")
      {
        foreach (JsonData item in jsonObject["modList"])
        {
          ARModel aRModel = new ARModel();
          aRModel.id = (int)item["id"];
          aRModel.fileMod = item["fileMod"].ToString();
          aRModel.imgGrid = item["imgGrid"].ToString();
          aRModel.fileModName = item["unityModName"].ToString();
          aRModel.seriesName = item["seriesName"].ToString();
          aRModel.styleName = item["styleName"].ToString();

          // Long style names are cut to 5 characters plus "...", so "ABCDEFG" becomes "ABCDE...".
          if (aRModel.styleName.Length > 5)
          {
            aRModel.styleName = aRModel.styleName.Substring(0, 5) + "...";
          }

          aRModels.Add(aRModel);
        }
      }
      else
      {
        TraceLog.Instance.Log("[ARShowBoxScene] ParseData 请求数据错误", LogLevel.Error, true);
        ShowTipInfo("网络请求异常");
      }
    }
    catch (Exception e)
    {
      TraceLog.Instance.Log("[ARShowBoxScene] ParseData 解析数据异常 ：" + e, LogLevel.Error, true);
      ShowTipInfo("解析数据异常");
    }
  }

  private IEnumerator RequestModelConfig()
  {

    if (GameDataManager.UID == null || GameDataManager.UID.Length < 1)
    {
      TraceLog.Instance.Log("用户ID为空", LogLevel.Error, true);
    }
    else
    {
      string requestUrl = AppConst.ConfigHttpPre + "nft/hall/getnode";
      WWWForm form = new WWWForm();

      form.AddField("HallID", 0);
      form.AddField("UID", GameDataManager.UID);
      using (UnityWebRequest webRequest = UnityWebRequest.Post(requestUrl, form))
      {
        webRequest.timeout = 5;
        yield return webRequest.SendWebRequest();

        if (webRequest.result != UnityWebRequest.Result.Success)
        {
          string trace = "[ARShowBoxScene] RequestModelConfig" + webRequest.error + "\n" + webRequest.error;
          TraceLog.Instance.Log(trace, LogLevel.Error, true);
          // Error
          ShowTipInfo("网络请求错误");
          // Init runs whether or not this request succeeds, so box setup always waits for this
          // response.
          InitModelData();
        }
        else
        {
          // 获取结果
          string results = webRequest.downloadHandler.text;
          ParseConfigData(results);
          InitModelData();
        }
      }
    }

  }
  private void ParseConfigData(string json)
  {
    if (json == null)
    {
      TraceLog.Instance.Log("[ARShowBoxScene] ParseConfigData 请求数据为空", LogLevel.Error, true);
      ShowTipInfo("网络请求异常");
      return;
    }

    TraceLog.Instance.Log("[ARShowBoxScene] ParseConfigData 请求数据Json" + json, LogLevel.Trace, true);

    try
    {
      JsonData jsonObject = JsonMapper.ToObject(json);

      if (jsonObject == null)
      {
        TraceLog.Instance.Log("[ARShowBoxScene] ParseConfigData 请求数据Json 为空", LogLevel.Error, true);
        return;
      }
      // "0" replaces the layout; "2" means no layout is saved and leaves the list as it was; any
      // other code is treated as an error.
      string result_code = jsonObject["ErrorCode"].ToString();
      if (result_code == "0")
      {
        aRModelConfigList.Clear();
        // Data is turned into text and parsed again into the layout list.
        string model_json = jsonObject["Data"].ToString();
        if (model_json != null)
        {
          aRModelConfigList = JsonMapper.ToObject<List<ARModelConfig>>(model_json);
        }
      }
      else if (result_code == "2")
      {
        TraceLog.Instance.Log("[ARShowBoxScene] ParseConfigData 没有设置数据", LogLevel.Trace, true);
      }
      else
      {
        TraceLog.Instance.Log("[ARShowBoxScene] ParseConfigData 请求数据错误", LogLevel.Error, true);
        ShowTipInfo("网络请求异常");
      }

    }
    catch (Exception e)
    {
      TraceLog.Instance.Log("[ARShowBoxScene] ParseConfigData 解析数据异常 ：" + e, LogLevel.Error, true);
      ShowTipInfo("解析数据异常");
    }
  }

  /// <summary>
  /// The list is serialized before the first yield, so each post carries the layout as it was when
  /// the coroutine started. The response is only logged and the request is not retried.
  /// </summary>
  private IEnumerator UpdateModelConfig()
  {

    if (GameDataManager.UID == null || GameDataManager.UID.Length < 1)
    {
      TraceLog.Instance.Log("用户ID为空", LogLevel.Error, true);
    }
    else
    {
      string requestUrl = AppConst.ConfigHttpPre + "nft/hall/setnode";
      string json_data = JsonMapper.ToJson(aRModelConfigList);
      TraceLog.Instance.Log("[ARShowBoxScene] UpdateModelConfig json " + json_data, LogLevel.Trace, true);
      WWWForm form = new WWWForm();
      form.AddField("HallID", 0);
      form.AddField("UID", GameDataManager.UID);
      form.AddField("Json", json_data);

      using (UnityWebRequest webRequest = UnityWebRequest.Post(requestUrl, form))
      {
        webRequest.timeout = 5;

        yield return webRequest.SendWebRequest();

        if (webRequest.result != UnityWebRequest.Result.Success)
        {
          string trace = "[ARShowBoxScene] UpdateModelConfig" + webRequest.error + "\n" + webRequest.error;
          TraceLog.Instance.Log(trace, LogLevel.Error, true);
          // Error
          ShowTipInfo("网络请求错误");

        }
        else
        {
          // 获取结果
          string results = webRequest.downloadHandler.text;
          if (results == null)
          {
            TraceLog.Instance.Log("[ARShowBoxScene] UpdateModelConfig 请求返回为空", LogLevel.Error, true);
            ShowTipInfo("网络请求异常");
            yield break;
          }

          TraceLog.Instance.Log("[ARShowBoxScene]  UpdateModelConfig 请求返回数据Json" + results, LogLevel.Trace, true);

          JsonData result_obj = JsonMapper.ToObject(results);

          if (result_obj == null)
          {
            TraceLog.Instance.Log("[ARShowBoxScene]  UpdateModelConfig 请求返回数据 Json 为空", LogLevel.Error, true);
            yield break;
          }

          string code = result_obj["ErrorCode"].ToString();
          if (code == "0")
          {
            TraceLog.Instance.Log("[ARShowBoxScene]  UpdateModelConfig 请求成功", LogLevel.Trace, true);

          }
          else
          {
            TraceLog.Instance.Log("[ARShowBoxScene]  UpdateModelConfig 请求失败", LogLevel.Error, true);
          }

        }
      }
    }

  }

  /// <summary>
  /// 深度查找子节点
  /// </summary>
  /// <param name="parent"></param>
  /// <param name="targetName"></param>
  /// <returns></returns>
  private Transform DeepFindChild(Transform parent, string targetName)
  {
    // Checks the direct children first and then searches depth-first, returning the first match or
    // null. Node names must be unique for lookups to find the intended node.
    Transform result = null;

    // 先在直接子节点中查找
    result = parent.Find(targetName);

    // 如果找不到，则在所有子节点中递归查找
    if (result == null)
    {
      foreach (Transform child in parent)
      {
        result = DeepFindChild(child, targetName);
        if (result != null)
        {
          return result;
        }
      }
    }

    return result;
  }

  void ShowTipInfo(string content)
  {
    // Cancels the pending close of an earlier message, so the new one stays for the full 2
    // seconds.
    if (tipInfoPrefab.activeSelf)
    {
      CancelInvoke();
    }
    if (tipInfoText == null)
    {
      Transform info = tipInfoPrefab.transform.Find("Info");
      tipInfoText = info.GetComponent<Text>();
    }
    tipInfoText.text = content;
    tipInfoPrefab.SetActive(true);
    Invoke("CloseTipInfo", 2);
  }

  void CloseTipInfo()
  {
    tipInfoPrefab.SetActive(false);
  }
  void ClickSetting(LeanFinger finger)
  {
    if (BoxPartPanel.activeSelf)
      return;
    RaycastHit hit;


    // Requires a camera tagged as main; only a hit on a collider named "setting" opens the panel.
    if (Physics.Raycast(Camera.main.ScreenPointToRay(finger.ScreenPosition), out hit))
    {
      if (hit.collider.name == "setting")
      {
        BoxPartPanel.SetActive(true);
      }
    }

  }
}
