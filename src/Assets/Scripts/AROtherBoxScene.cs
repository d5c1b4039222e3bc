/*
 * Places a box-shaped room on an AR plane, fills it with models and part materials fetched over
 * the network, and slides its doors as the camera approaches. InitScene creates the box from
 * Resources and starts RequestModelList. A successful list that contains models leads to
 * RequestModelConfig, then to InitModelData and InitBoxPart, which load assets through
 * Addressables into named child slots of the box. Update drives the doors every frame. While
 * canPlane is true, it also places the box at the first plane hit of a touch and then turns plane
 * detection off until Reset. JsonBetterList is a standalone growable array list with its own sort.
 */
using System;
using UnityEngine;
using UnityEngine.XR.ARFoundation;
using UnityEngine.XR.ARSubsystems;
using System.Collections.Generic;
using LitJson;
using System.Collections;
using UnityEngine.SceneManagement;
using UnityEngine.AddressableAssets;
using UnityEngine.Networking;
using UnityEngine.ResourceManagement.AsyncOperations;
using UnityEngine.UI;

/// <summary>
/// A growable list over a public array. Only buffer[0..size) holds items, while buffer may be
/// longer or null, so callers that read buffer directly must stop at size.
/// </summary>
public class JsonBetterList<T> {
    /// <summary>
    /// Returns a positive value when left must come after right. Sort swaps on positive results,
    /// which gives ascending order.
    /// </summary>
    public delegate int CompareFunc (T left, T right);
    public T[] buffer;
    public int size;
    public int Count { get { return this.size; } }
    [System.Diagnostics.DebuggerHiddenAttribute]
   [System.Diagnostics.DebuggerStepThroughAttribute]
   public System.Collections.Generic.IEnumerator<T> GetEnumerator () {
      if (this.buffer != null) {
            int i = 0;
            while (i < this.size) {
                yield return this.buffer[i];
                i++;
            }
        }
   }
   [System.Diagnostics.DebuggerHiddenAttribute]
   public T this [int i]{
      get {
 return this.buffer[i];
}
      set {
 this.buffer[i] = value;
}
   }
   /// <summary>
   /// Doubles capacity with a floor of 32: null becomes 32, 32 becomes 64 and 64 becomes 128.
   /// Existing items are copied to the front of the new array.
   /// </summary>
   private void AllocateMore () {
        T[] b = (this.buffer != null) ? new T[UnityEngine.Mathf.Max((this.buffer.Length << 1), 0x20)] : new T[0x20];
        if ((this.buffer != null) && (this.size > 0)) {
            this.buffer.CopyTo(b, 0);
        }
        this.buffer = b;
    }
    /// <summary>
    /// Shrinks buffer to exactly size items, or sets it to null when empty. ToArray depends on this
    /// to return an array with no unused slots.
    /// </summary>
    private void Trim () {
        if (this.size > 0) {
            if (this.size < this.buffer.Length) {
                T[] newList = new T[this.size];
                for (int i = 0; i < this.size; i++) {
                    newList[i] = this.buffer[i];
                }
                this.buffer = newList;
            }
        } else {
            this.buffer = null;
        }
    }
    /// <summary>
    /// Resets only the count. The array and the references in it are kept and get overwritten by
    /// later Adds.
    /// </summary>
    public void Clear () {
        this.size = 0;
    }
    /// <summary>
    /// Unlike Clear, this also drops the array, so the next Add allocates a fresh 32-slot buffer.
    /// </summary>
    public void Release () {
        this.size = 0;
        this.buffer = null;
    }
    public void Add (T item) {
        // Grows first when full, so buffer[size] is a valid slot.
        if ((this.buffer == null) || (this.size == this.buffer.Length)) {
            this.AllocateMore();
        }
        this.buffer[this.size++] = item;
    }
    public void Insert (int index, T item) {
        if ((this.buffer == null) || (this.size == this.buffer.Length)) {
            this.AllocateMore();
        }
        // Shifts items index..size-1 up one slot, working from the end so none is overwritten. For
        // example, inserting X at 1 in [A,B,C] gives [A,X,B,C]. An index outside 0..size-1 appends
        // instead.
        if ((index > -1) && (index < this.size)) {
            for (int i = this.size; i > index; i--) {
                this.buffer[i] = this.buffer[i - 1];
            }
            this.buffer[index] = item;
            this.size++;
        } else {
            this.Add(item);
        }
    }
    public bool Contains (T item) {
        if (this.buffer == null) {
            return false;
        }
        for (int i = 0; i < this.size; i++) {
            if (this.buffer[i].Equals(item)) {
                return true;
            }
        }
        return false;
    }
    public int IndexOf (T item) {
        if (this.buffer == null) {
            return -1;
        }
        for (int i = 0; i < this.size; i++) {
            if (this.buffer[i].Equals(item)) {
                return i;
            }
        }
        return -1;
    }
    /// <summary>
    /// Removes only the first match and shifts later items down one. It then clears the freed tail
    /// slot so the array no longer references the item. Returns false when nothing matches.
    /// </summary>
    public bool Remove (T item) {
        if (this.buffer != null) {
            System.Collections.Generic.EqualityComparer<T> comparer = System.Collections.Generic.EqualityComparer<T>.Default;
            for (int i = 0; i < this.size; i++) {
                if (comparer.Equals(this.buffer[i], item)) {
                    this.size--;
                    this.buffer[i] = default(T);
                    for (int j = i; j < this.size; j++) {
                        this.buffer[j] = this.buffer[j + 1];
                    }
                    this.buffer[this.size] = default(T);
                    return true;
                }
            }
        }
        return false;
    }
    /// <summary>
    /// Out-of-range indexes are ignored without error.
    /// </summary>
    public void RemoveAt (int index) {
        if (((this.buffer != null) && (index > -1)) && (index < this.size)) {
            this.size--;
            this.buffer[index] = default(T);
            for (int i = index; i < this.size; i++) {
                this.buffer[i] = this.buffer[i + 1];
            }
            this.buffer[this.size] = default(T);
        }
    }
    /// <summary>
    /// Returns default(T) on an empty list, which callers can't tell apart from a stored default
    /// value.
    /// </summary>
    public T Pop () {
        if ((this.buffer != null) && (this.size != 0)) {
            T item = this.buffer[--this.size];
            this.buffer[this.size] = default(T);
            return item;
        }
        return default(T);
    }
    /// <summary>
    /// Returns the trimmed internal array itself, or null when the list is empty.
    /// </summary>
    public T[] ToArray () {
        this.Trim();
        return this.buffer;
    }
    [System.Diagnostics.DebuggerStepThroughAttribute, System.Diagnostics.DebuggerHiddenAttribute]
    public void Sort (CompareFunc comparer) {
        int start = 0;
        int end = this.size - 1;
        bool changed = true;
        while (changed) {
            changed = false;
            for (int i = start; i < end; i++) {
                if (comparer(this.buffer[i], this.buffer[i + 1]) > 0) {
                    T temp = this.buffer[i];
                    this.buffer[i] = this.buffer[i + 1];
                    this.buffer[i + 1] = temp;
                    changed = true;
                } else if (!changed) {
                    start = (i == 0) ? 0 : (i - 1);
                }
            }
        }
    }
}

public class AROtherBoxScene : MonoBehaviour
{
    /// <summary>
    /// One hit buffer is shared by every Raycast call, so the touch check creates no new list per
    /// frame.
    /// </summary>
    static List<ARRaycastHit> s_Hits = new List<ARRaycastHit>();
    /// <summary>
    /// Sent as the UID form field by RequestModelConfig.
    /// </summary>
    public static string UUID;
    public GameObject sessionPrefab;
    public GameObject sessionOrignPrefab;
    ARRaycastManager m_RaycastManager;
    ARPlaneManager m_ARPlaneManager;
    ARSession m_ARSession;
    /// <summary>
    /// True while a touch may still place the box. It is cleared after placement and set again by
    /// Reset.
    /// </summary>
    bool canPlane = false;

    public GameObject LoadingPrefab;
    public GameObject arTipInfoPrefab;
    public GameObject tipInfoPrefab;
    Text tipInfoText;

    private GameObject boxGo;
    /// <summary>
    /// open_door and close_door choose the direction the doors move. is_opened stops the motion
    /// once the doors reach an end position.
    /// </summary>
    private bool open_door = false;
    private bool is_opened = false;
    private bool close_door = false;

    GameObject leftDoor;
    GameObject rightDoor;
    /// <summary>
    /// The local x each door moves to when opening, copied from the pos_Ldoor and pos_Rdoor
    /// markers.
    /// </summary>
    private float left_x;
    private float right_x;
    /// <summary>
    /// A marker inside the box whose distance from the camera decides whether the doors open.
    /// </summary>
    Transform center_target;
    public GameObject UIRootGo;

    /// <summary>
    /// start_time and end_time bracket the visit, and Back reports their difference in
    /// milliseconds.
    /// </summary>
    DateTime start_time;
    DateTime end_time;
    /// <summary>
    /// Set to "YES" or "NO" after the model list request and passed to the exit report. It is null
    /// if Back runs before the request finishes.
    /// </summary>
    private string net_status;

    /// <summary>
    /// aRModels comes from the model list. aRModelConfigList maps model names to numbered slots in
    /// the box. ModelAndPartentDict maps each model name to the names of the empty holder objects
    /// waiting for it.
    /// </summary>
    List<ARModel> aRModels;
    List<ARModelConfig> aRModelConfigList;
    Dictionary<string, List<string>> ModelAndPartentDict;
    /// <summary>
    /// Holds the names of the wall, floor and ceiling materials and the pillars prefab. It starts
    /// as a default instance so InitBoxPart still works when no config arrives.
    /// </summary>
    ARBoxPartConfig m_PartConfig;

    Transform wallTrans;
    Transform floorTrans;
    Transform ceilingTrans;
    Transform pillarsTrans;

    ARBoxGudieUI m_ARBoxGudieUI;
    private void Start()
    {
        InitScene();
    }

    /// <summary>
    /// Order matters here. The box must exist (LoadLocalModel) before the network callbacks fill
    /// it, and RequestModelList starts last so its results find the managers and lists ready.
    /// </summary>
    private void InitScene()
    {
        start_time = DateTime.Now;
        aRModels = new List<ARModel>();
        aRModelConfigList = new List<ARModelConfig>();

        m_ARBoxGudieUI = transform.GetComponent<ARBoxGudieUI>();
        m_ARBoxGudieUI.m_type = GuideType.ARRoom;
        m_ARBoxGudieUI.Init();
        open_door = false;
        is_opened = false;
        close_door = false;
        UIRootGo.SetActive(true);
        tipInfoPrefab.SetActive(false);
        canPlane = true;
        m_RaycastManager = sessionOrignPrefab.GetComponent<ARRaycastManager>();
        m_ARPlaneManager = sessionOrignPrefab.GetComponent<ARPlaneManager>();
        m_ARSession = sessionPrefab.GetComponent<ARSession>();


        LoadLocalModel();
        NativeBridge.HideLoading();
        LoadingPrefab.SetActive(true);
        StartCoroutine(RequestModelList());
    }

    private void Update()
    {
        // While the box has both doors, this picks a direction each frame from the camera's
        // distance to center_target and clears is_opened. As a result, the movement block below
        // runs again on every such frame.
        if (leftDoor != null && rightDoor != null)
        {
            if (CameraDistance.IsXZCloseCamera(center_target.position, 1.5f, 2.5f))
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
                // Opening snaps both doors to left_x and right_x once the left door's local x
                // exceeds left_x by more than 0.01, or the right door's is below right_x + 0.01.
                // Otherwise the doors slide apart at 0.5 units per second along their own local
                // axes.
                if ((leftDoor.transform.localPosition.x - left_x) > 0.01f || (rightDoor.transform.localPosition.x - right_x) < 0.01f)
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
                    leftDoor.transform.Translate(Vector3.right * Time.deltaTime * 0.5f);
                    rightDoor.transform.Translate(Vector3.left * Time.deltaTime * 0.5f);
                }
            }

            if (close_door)
            {
                // Closing snaps both doors to local x 0 once the left door's x is under 0.01 or
                // the right door's is above -0.01. Until then they slide back at 1 unit per
                // second.
                if (leftDoor.transform.localPosition.x < 0.01f || rightDoor.transform.localPosition.x > -0.01f)
                {
                    is_opened = true;
                    open_door = false;
                    close_door = false;
                    leftDoor.transform.localPosition = new Vector3(0f, leftDoor.transform.localPosition.y, leftDoor.transform.localPosition.z);
                    rightDoor.transform.localPosition = new Vector3(0f, rightDoor.transform.localPosition.y, rightDoor.transform.localPosition.z);
                }
                else
                {
                    is_opened = false;
                    leftDoor.transform.Translate(Vector3.left * Time.deltaTime);
                    rightDoor.transform.Translate(Vector3.right * Time.deltaTime);
                }
            }
        }

        // Placement runs only until the box is placed; after that, touches are ignored here.
        if (!canPlane) return;

        if (!TryGetTouchPosition(out Vector2 touchPosition)) return;

        // Only hits inside a detected plane's polygon count. The box goes to the first hit's pose.
        // Then plane visuals are hidden and raycasting and plane detection stop, so later touches
        // don't move the box.
        if (m_RaycastManager.Raycast(touchPosition, s_Hits, TrackableType.PlaneWithinPolygon))
        {
            var hitPose = s_Hits[0].pose;
            PlaneModel(hitPose.position, hitPose.rotation);
            m_ARPlaneManager.SetTrackablesActive(false);
            m_RaycastManager.enabled = false;
            m_ARPlaneManager.enabled = false;
            canPlane = false;
        }
    }

    /// <summary>
    /// Restarts the AR session and plane detection and hides the box, so the next touch places it
    /// again. Door positions and loaded content are left as they are.
    /// </summary>
    private void Reset()
    {
        m_ARSession.Reset();
        canPlane = true;
        m_RaycastManager.enabled = true;
        m_ARPlaneManager.enabled = true;
        boxGo.SetActive(false);
    }

    /// <summary>
    /// Reads only the first touch, and returns false with a zero vector when no finger is down.
    /// </summary>
    bool TryGetTouchPosition(out Vector2 touchPosition)
    {
        if (Input.touchCount > 0)
        {
            touchPosition = Input.GetTouch(0).position;
            return true;
        }

        touchPosition = default;
        return false;
    }

    /// <summary>
    /// Moves the box to the hit pose and shows it. If the AR tip is still up, it hides the tip and
    /// cancels its pending timed close.
    /// </summary>
    void PlaneModel(Vector3 postion, Quaternion roration)
    {
        boxGo.transform.position = postion;
        boxGo.transform.rotation = roration;
        boxGo.SetActive(true);
        if (arTipInfoPrefab.activeSelf)
        {
            arTipInfoPrefab.SetActive(false);
            CancelInvoke("CloseARTipInfo");
        }
    }

    /// <summary>
    /// 加载本地箱体模型
    /// </summary>
    private void LoadLocalModel()
    {
        // Loads the box prefab from Resources. It then looks up the doors, the door target
        // markers, the door trigger marker and the surface parts by name anywhere in the
        // hierarchy. The box stays hidden until placed.
        GameObject temp = Resources.Load("Models/Box/BOX") as GameObject;
        boxGo = Instantiate(temp);
        boxGo.SetActive(false);
        leftDoor = DeepFindChild(boxGo.transform, "left_door").gameObject;
        rightDoor = DeepFindChild(boxGo.transform, "right_door").gameObject;
        Transform pos_Ldoor = DeepFindChild(boxGo.transform, "pos_Ldoor");
        Transform pos_Rdoor = DeepFindChild(boxGo.transform, "pos_Rdoor");
        this.center_target = DeepFindChild(boxGo.transform, "pos_opendoor");
        // The opening targets are read once here in local coordinates, matching the localPosition
        // checks in Update.
        left_x = pos_Ldoor.localPosition.x;
        right_x = pos_Rdoor.localPosition.x;
        wallTrans = DeepFindChild(boxGo.transform, "wall");
        floorTrans = DeepFindChild(boxGo.transform, "floor");
        ceilingTrans = DeepFindChild(boxGo.transform, "ceiling");
        pillarsTrans = DeepFindChild(boxGo.transform, "pillars_root");
        m_PartConfig = new ARBoxPartConfig();
    }

    /// <summary>
    /// Runs once the network stage ends, whether it succeeded or failed. It reports scene entry
    /// with the model count and hides loading. It shows the placement tip only if the box isn't
    /// placed yet. It filters configs before loading, so slots only get models present in aRModels.
    /// </summary>
    private void InitModelData()
    {
        DataAnalysis.Instance.SceneEnter("参观AR场馆", aRModels.Count);
        LoadingPrefab.SetActive(false);
        if (canPlane) ShowARTipInfo();
        CheckBoxConfig();
        LoadBoxModel();
    }


    /// <summary>
    /// 检查配置文件数据是否合法
    /// </summary>
    private void CheckBoxConfig()
    {
        // Collects first and removes afterwards, so the list isn't changed while it is walked by
        // index.
        List<ARModelConfig> removeList = new List<ARModelConfig>();
        for (int i = 0; i < aRModelConfigList.Count; i++)
        {
            string name = aRModelConfigList[i].modelName;
            if (!ARModelIsExist(name))
            {
                removeList.Add(aRModelConfigList[i]);
            }
        }

        if (removeList.Count > 0)
        {
            for (int i = 0; i < removeList.Count; i++)
            {
                aRModelConfigList.Remove(removeList[i]);
            }
        }
    }

    /// <summary>
    /// Matches a config name to a model whose fileModName is equal and whose showModel is still
    /// true, and clears showModel on the match. This means each model backs at most one config, so
    /// two configs naming the same model need two such entries in aRModels.
    /// </summary>
    private bool ARModelIsExist(string model_name)
    {
        for (int i = 0; i < aRModels.Count; i++)
        {
            var model = aRModels[i];
            if (model.fileModName == model_name && model.showModel)
            {
                model.showModel = false;
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// For each config, creates an empty holder under the box slot named pos_ plus idx and starts
    /// one Addressables load. Holders for a repeated model name are numbered. For the name Chair,
    /// the first holder is Chair_0. The next one reads the number after the last holder's prefix
    /// (0) and becomes Chair_1.
    /// </summary>
    private void LoadBoxModel()
    {
        ModelAndPartentDict = new Dictionary<string, List<string>>();
        foreach (var config in aRModelConfigList)
        {
            string pos_name = "pos_" + config.idx.ToString();
            // pos is null when no slot of that name exists, and then the holder stays at the scene
            // root.
            Transform pos = DeepFindChild(boxGo.transform, pos_name);

            GameObject tempParent = new GameObject();
            List<string> partentList;
            if (ModelAndPartentDict.ContainsKey(config.modelName))
            {
                partentList = ModelAndPartentDict[config.modelName];
            }
            else
            {
                partentList = new List<string>();
            }

            if (partentList.Count < 1)
            {
                tempParent.name = config.modelName + "_" + 0;
            }
            else
            {
                int num = int.Parse(partentList[partentList.Count - 1].Substring(config.modelName.Length + 1)) + 1;
                tempParent.name = config.modelName + "_" + num;
            }
            partentList.Add(tempParent.name);
            ModelAndPartentDict[config.modelName] = partentList;

            tempParent.transform.SetParent(pos, false);
            // Each call adds its own OnLoadDone handler, so a model named in three configs
            // completes three times and fills three holders.
            Addressables.LoadAssetAsync<GameObject>(config.modelName).Completed += OnLoadDone;
        }
    }

    /// <summary>
    /// Finds holders by the loaded asset's name, so the lookup succeeds only when that name equals
    /// config.modelName. It fills the first holder that has no children and returns, so each
    /// completed load fills at most one holder.
    /// </summary>
    private void OnLoadDone(AsyncOperationHandle<GameObject> obj)
    {
        if (obj.Status == AsyncOperationStatus.Succeeded)
        {
            GameObject model = obj.Result;
            if (ModelAndPartentDict.ContainsKey(model.name))
            {
                foreach (var partentName in ModelAndPartentDict[model.name])
                {
                    Transform pos = DeepFindChild(boxGo.transform, partentName);
                    if (pos.childCount < 1)
                    {
                        GameObject ins = Instantiate(model);
                        ins.name = model.name;
                        ins.AddComponent<ARBoxModelRorate>();
                        ins.transform.SetParent(pos, false);
                        ins.SetActive(true);
                        return;
                    }
                }
            }
        }
        else
        {
            string log = "[AROtherBoxScene] 加载模型失败:" + obj.ToString();
            TraceLog.Instance.Log(log, LogLevel.Error, true);
            ShowTipInfo("加载模型失败");
        }
    }

    /// <summary>
    /// Cancels any pending close so the 4-second timer restarts from this call, instead of an
    /// earlier call ending the new tip early.
    /// </summary>
    void ShowARTipInfo()
    {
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

    /// <summary>
    /// Uses the same restart pattern with a 2-second timer. The Text on the child Info is looked up
    /// on first use and then cached.
    /// </summary>
    void ShowTipInfo(string content)
    {
        if (tipInfoPrefab.activeSelf)
        {
            CancelInvoke("CloseTipInfo");
        }
        if (tipInfoText == null)
        {
            Transform tip = tipInfoPrefab.transform.Find("Info");
            tipInfoText = tip.GetComponent<Text>();
        }
        tipInfoText.text = content;
        tipInfoPrefab.SetActive(true);
        Invoke("CloseTipInfo", 2f);
    }
    void CloseTipInfo()
    {
        tipInfoPrefab.SetActive(false);
    }

    public void ReFind()
    {
        Reset();
    }
    /// <summary>
    /// Reports the visit length; for example, 90 seconds gives a duration of 90000 ms. It then
    /// loads DemoScene or CenterScene depending on AppConst.IsDemo.
    /// </summary>
    public void Back()
    {
        end_time = DateTime.Now;
        TimeSpan span = end_time - start_time;
        long duration = (long)span.TotalMilliseconds;
        DataAnalysis.Instance.SceneExist("参观AR场馆", aRModels.Count, "用户退出", net_status, duration);
        TraceLog.Instance.Log("[AROtherBoxScene] Back", LogLevel.Trace, true);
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
    /// Waits frame by frame until the async load reports done, then logs and pauses through
    /// NativeBridge.
    /// </summary>
    private IEnumerator SwitchScene(string name)
    {
        AsyncOperation asyncLoad = SceneManager.LoadSceneAsync(name);
        while (!asyncLoad.isDone)
        {
            yield return null;
        }
        TraceLog.Instance.Log("[AROtherBoxScene] SwitchScene finish", LogLevel.Trace, true);
        NativeBridge.Pause();
    }

    /// <summary>
    /// Without a user id, the coroutine ends before any request, so InitModelData never runs and
    /// LoadingPrefab stays shown.
    /// </summary>
    IEnumerator RequestModelList()
    {
        if (GameDataManager.UID == null || GameDataManager.UID.Length < 1)
        {
            TraceLog.Instance.Log("用户ID为空", LogLevel.Error, true);
            yield break;
        }
        string url = AppConst.HttpPre + "collect/modList";
        WWWForm form = new WWWForm();
        // Asks for the first page, with up to 1000 entries, in a single request.
        form.AddField("pageNo", 1);
        form.AddField("pageSize", 1000);
        form.AddField("userId", GameDataManager.UID);
        using (UnityWebRequest webRequest = UnityWebRequest.Post(url, form))
        {
            // Timeout is in seconds; a request that runs past it ends up in the error branch
            // below.
            webRequest.timeout = 5;
            //请求
            yield return webRequest.SendWebRequest();
            //请求错误
            if (webRequest.result != UnityWebRequest.Result.Success)
            {
                TraceLog.Instance.Log("[AROtherBoxScene] RequestModelList" + webRequest.error + "\n" + webRequest.error, LogLevel.Error, true);
                ShowTipInfo("网络请求错误");
                net_status = "NO";
                // On failure the scene still initializes, with an empty model list, so no models
                // reach the box.
                InitModelData();
            }
            else
            {
                //请求成功
                net_status = "YES";
                string result = webRequest.downloadHandler.text;
                ParseData(result);

                // The config request is skipped when there are no models. In that path InitBoxPart
                // isn't called, so the surfaces keep the prefab's own materials.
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



    /// <summary>
    /// Rebuilds aRModels from the list response, reading entries only when code is 100. Models
    /// added before an exception stay in the list.
    /// </summary>
    private void ParseData(string json)
    {
        aRModels.Clear();

        if (json == null)
        {
            TraceLog.Instance.Log("[AROtherBoxScene] ParseData 请求数据为空", LogLevel.Error, true);
            ShowTipInfo("网络请求数据异常");
            return;
        }
        TraceLog.Instance.Log("[AROtherBoxScene] ParseData 请求数据Json" + json, LogLevel.Trace, true);
        try
        {
            JsonData jd = JsonMapper.ToObject(json);
            if (jd == null)
            {
                TraceLog.Instance.Log("[AROtherBoxScene] ParseData  请求数据Json 为空", LogLevel.Error, true);
                return;
            }
            if (jd["code"].ToString() == "100")
            {
                JsonData jsonData = jd["modList"];
                foreach (JsonData data in jsonData)
                {
                    ARModel aRModel = new ARModel();
                    aRModel.id = (int)data["id"];
                    aRModel.fileMod = data["fileMod"].ToString();
                    aRModel.imgGrid = data["imgGrid"].ToString();
                    aRModel.fileModName = data["unityModName"].ToString();
                    aRModel.seriesName = data["seriesName"].ToString();
                    aRModel.styleName = data["styleName"].ToString();
                    // Style names longer than 5 characters are cut to 5 plus an ellipsis; for
                    // example, ABCDEFG becomes ABCDE....
                    if (aRModel.styleName.Length > 5)
                    {
                        aRModel.styleName = aRModel.styleName.Substring(0, 5) + "...";
                    }
                    aRModels.Add(aRModel);
                }
            }
            else
            {
                TraceLog.Instance.Log("[AROtherBoxScene] ParseData 请求数据错误", LogLevel.Error, true);
                ShowTipInfo("网络请求异常");
            }

        }
        catch (Exception e)
        {
            TraceLog.Instance.Log("[AROtherBoxScene] ParseData 解析数据异常 ：" + e, LogLevel.Error, true);
            ShowTipInfo("解析数据异常");
        }

    }
    /// <summary>
    /// Posts HallID 0 and the static UUID. Both outcomes run InitModelData before InitBoxPart. On
    /// failure the config list stays empty, so no models are placed, and the part config keeps its
    /// default names.
    /// </summary>
    private IEnumerator RequestModelConfig()
    {
        if (GameDataManager.UID == null || GameDataManager.UID.Length < 1)
        {
            TraceLog.Instance.Log("用户ID为空", LogLevel.Error, true);
            yield break;
        }
        string url = AppConst.ConfigHttpPre + "nft/hall/gethallinfo";
        WWWForm form = new WWWForm();
        form.AddField("HallID", 0);
        form.AddField("UID", UUID);
        using (UnityWebRequest webRequest = UnityWebRequest.Post(url, form))
        {
            webRequest.timeout = 5;
            //请求
            yield return webRequest.SendWebRequest();
            //请求错误
            if (webRequest.result != UnityWebRequest.Result.Success)
            {
                TraceLog.Instance.Log("[AROtherBoxScene] RequestModelConfig" + webRequest.error + "\n" + webRequest.error, LogLevel.Error, true);
                ShowTipInfo("网络请求错误");
                InitModelData();
                InitBoxPart();
            }
            else
            {
                //请求成功
                string result = webRequest.downloadHandler.text;
                ParseConfigData(result);
                InitModelData();
                InitBoxPart();
            }

        }
    }
    /// <summary>
    /// ErrorCode 0 replaces aRModelConfigList and m_PartConfig from Data.pos and Data.part when
    /// those are present. ErrorCode 2 leaves both as they were and only logs at trace level.
    /// </summary>
    private void ParseConfigData(string json)
    {
        if (json == null)
        {
            TraceLog.Instance.Log("[AROtherBoxScene] ParseConfigData 请求数据为空", LogLevel.Error, true);
            ShowTipInfo("网络请求异常");
            return;
        }
        TraceLog.Instance.Log("[AROtherBoxScene] ParseConfigData 请求数据Json" + json, LogLevel.Trace, true);
        try
        {
            JsonData jd = JsonMapper.ToObject(json);
            if (jd == null)
            {
                TraceLog.Instance.Log("[AROtherBoxScene] ParseConfigData 请求数据Json 为空", LogLevel.Error, true);
                return;
            }
            string code = jd["ErrorCode"].ToString();
            if (code == "0")
            {
                if (jd["Data"]["pos"] != null)
                {
                    string posJson = jd["Data"]["pos"].ToString();

                    aRModelConfigList = JsonMapper.ToObject<List<ARModelConfig>>(posJson);
                }

                if (jd["Data"]["part"] != null)
                {
                    string partJson = jd["Data"]["part"].ToString();
                    m_PartConfig = JsonMapper.ToObject<ARBoxPartConfig>(partJson);

                }
            }
            else if (code == "2")
            {
                //未上传数据

                TraceLog.Instance.Log("[AROtherBoxScene] ParseConfigData 没有设置数据", LogLevel.Trace, true);
            }
            else
            {
                TraceLog.Instance.Log("[AROtherBoxScene] ParseConfigData 请求数据错误", LogLevel.Error, true);
                ShowTipInfo("网络请求异常");
            }

        }
        catch (Exception e)
        {
            TraceLog.Instance.Log("[AROtherBoxScene] ParseConfigData 解析数据异常 ：" + e, LogLevel.Error, true);
            ShowTipInfo("解析数据异常");
        }

    }


    /// <summary>
    /// Checks direct children first, then searches each child's subtree in order and returns the
    /// first match, or null. For example, with box/room/pos_3, Find misses pos_3 at the box level,
    /// and the recursion into room finds it.
    /// </summary>
    private Transform DeepFindChild(Transform parent, string targetName)
    {
        Transform result = null;
        result = parent.Find(targetName);

        if (result == null)//直接孩子节点查找不到
        {
            //遍历所有子节点
            foreach (Transform child in parent)
            {
                //递归盘查当前子节点下是否含有“targetName”,知道查找到某个节点为null，则跳出递归
                result = DeepFindChild(child, targetName);
                if (result != null)
                    return result;
            }
        }

        return result;
    }

    /// <summary>
    /// Starts a load only for names longer than one character. OnLoadMaterialDone routes each
    /// material by its own name, and OnLoadPrefabDone handles the pillars prefab.
    /// </summary>
    void InitBoxPart()
    {
        string log = "[AROtherBoxScene] 配置文件 Wall:" + m_PartConfig.wallName + " Floor:" + m_PartConfig.floorName + " Ceiling:" + m_PartConfig.ceilingName + " Pillors:" + m_PartConfig.pillorsName;
        TraceLog.Instance.Log(log, LogLevel.Trace, true);

        if (m_PartConfig.wallName != null && m_PartConfig.wallName.Length > 1)
        {
            Addressables.LoadAssetAsync<Material>(m_PartConfig.wallName).Completed += OnLoadMaterialDone;
        }

        if (m_PartConfig.floorName != null && m_PartConfig.floorName.Length > 1)
        {
            Addressables.LoadAssetAsync<Material>(m_PartConfig.floorName).Completed += OnLoadMaterialDone;
        }

        if (m_PartConfig.ceilingName != null && m_PartConfig.ceilingName.Length > 1)
        {
            Addressables.LoadAssetAsync<Material>(m_PartConfig.ceilingName).Completed += OnLoadMaterialDone;
        }

        if (m_PartConfig.pillorsName != null && m_PartConfig.pillorsName.Length > 1)
        {
            Addressables.LoadAssetAsync<GameObject>(m_PartConfig.pillorsName).Completed += OnLoadPrefabDone;
        }
    }

    private void OnLoadMaterialDone(AsyncOperationHandle<Material> obj)
    {
        if (obj.Status == AsyncOperationStatus.Succeeded)
        {
            Material model = obj.Result;
            Material[] materials = { model };
            // The target surface is chosen from the loaded material's name, so a material whose
            // name contains none of Wall, Floor or Ceiling is loaded but not applied. The
            // renderer's material slots are replaced by a one-element array.
            if (model.name.Contains("Wall"))
            {
                wallTrans.GetComponent<Renderer>().materials = materials;
            }else if (model.name.Contains("Floor"))
            {
                floorTrans.GetComponent<Renderer>().materials = materials;
            }else if (model.name.Contains("Ceiling"))
            {
                ceilingTrans.GetComponent<Renderer>().materials = materials;
            }
        }
        else
        {
            string log = "[AROtherBoxScene] 加载材质失败:" + obj.ToString();
            TraceLog.Instance.Log(log, LogLevel.Error, true);
        }
    }


    public void OnLoadPrefabDone(AsyncOperationHandle<GameObject> obj)
    {
        if (obj.Status == AsyncOperationStatus.Succeeded)
        {
            GameObject model = obj.Result;
            // Destroys the first existing pillar child at once, before the new instance is added
            // under pillarsTrans.
            if (pillarsTrans.childCount > 0)
            {
                DestroyImmediate(pillarsTrans.GetChild(0).gameObject);
            }
            GameObject ins = Instantiate(model);
            ins.name = model.name;
            ins.transform.SetParent(pillarsTrans, false);
        }
        else
        {
            string log = "[AROtherBoxScene] 加载柱子失败:" + obj.ToString();
            TraceLog.Instance.Log(log, LogLevel.Error, true);
        }
    }




}
