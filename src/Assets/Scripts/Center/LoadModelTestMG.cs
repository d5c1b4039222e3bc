/*
 * Shows an Addressables model by key for testing. Init hides the native loading overlay, loads a
 * background image from AppConst.ModelBgUrlPre plus the name and .png, and loads the model named
 * in the static ShowModelName. The public LoadModel loads whatever key is typed in the input
 * field. Each successful load is instantiated with ModelTraslate under modelParent and replaces
 * the previous child and its handle.
 */
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.ResourceManagement.AsyncOperations;
using UnityEngine.UI;

public class LoadModelTestMG : MonoBehaviour
{
    public InputField m_InputField;

    public GameObject loadingPrefab;
    public GameObject tipInfoPrefab;
    public RawImage bgRawImage;
    private Text tipInfoText;
    /// <summary>
    /// 用来展示下载资源的Gameobject
    /// </summary>
    private GameObject modelPrefab;
    /// <summary>
    /// Handle of the model shown now; it is released when the next load succeeds.
    /// </summary>
    private AsyncOperationHandle<GameObject> modelHandle;
    public GameObject modelParent;
    /// <summary>
    /// 模型的名字
    /// </summary>
    public static string ShowModelName;

    
    void Start()
    {
        Init();
    }

    private void Init()
    {
        NativeBridge.HideLoading();
        loadingPrefab.SetActive(true);
        IconCtrl iconCtrl = bgRawImage.gameObject.AddComponent<IconCtrl>();
        // Example: the name chair becomes the prefix followed by chair.png.
        string imgName = AppConst.ModelBgUrlPre + ShowModelName + ".png";
        iconCtrl.LoadIconByUrl(imgName);
        LoadModel(ShowModelName);
        CheckGuide();
    }

    /// <summary>
    /// 首次需要进入引导界面
    /// </summary>
    private void CheckGuide()
    {
        if (!GameDataManager.IsGuideFinish())
        {
            GameObject guidePrefab = Instantiate(Resources.Load("Prefabs/guide") as GameObject);
            GameObject canvas = GameObject.Find("Canvas");
            guidePrefab.transform.SetParent(canvas.transform, false);
        }
    }
    
    /// <summary>
    /// 加载模型
    /// </summary>
    private void LoadModel(string name)
    {
        TraceLog.Instance.Log($"[ModelShowScene] LoadModel name {name}", LogLevel.Trace);
        loadingPrefab.SetActive(true);

        // The handle is not stored here. OnLoadDone records it only on success.
        Addressables.LoadAssetAsync<GameObject>(name).Completed += OnLoadDone;
    }

    void OnLoadDone(AsyncOperationHandle<GameObject> obj)
    {
        if (obj.Status == AsyncOperationStatus.Succeeded)
        {
            GameObject prefab = obj.Result;
            string str = $"[ModelShowScene] 加载模型{obj.DebugName}成功";
            TraceLog.Instance.Log(str, LogLevel.Trace);
            modelPrefab = Instantiate(prefab);
            modelPrefab.AddComponent<ModelTraslate>();
            // The new instance is not parented yet, so child 0 is the previous model. That model
            // is destroyed and its stored handle released before the new handle is kept, leaving
            // one model and one handle live.
            if (modelParent.transform.childCount > 0)
            {
                DestroyImmediate(modelParent.transform.GetChild(0).gameObject);
                Addressables.Release(modelHandle);
            }
            modelHandle = obj;
            
            modelPrefab.transform.SetParent(modelParent.transform, false);
            loadingPrefab.SetActive(false);
        }
        else
        {
            loadingPrefab.SetActive(false);
            string str = "[ModelShowScene] 加载模型失败:" + obj;
            TraceLog.Instance.Log(str, LogLevel.Error);
            // A failed handle is released at once because it is never stored.
            Addressables.Release(obj);
            ShowTipInfo("加载模型失败");
        }
    }

    /// <summary>
    /// 显示提示信息
    /// </summary>
    /// <param name="content"></param>
    private  void ShowTipInfo(string content)
    {
        // A visible tip has its pending close cancelled, so the new text stays for a full two
        // seconds.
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

    private  void CloseTipInfo()
    {
        tipInfoPrefab.SetActive(false);
    }

    /// <summary>
    /// Button entry for manual testing. It shares OnLoadDone, so a successfully loaded typed key
    /// replaces the current model.
    /// </summary>
    public void LoadModel()
    {
        Addressables.LoadAssetAsync<GameObject>(m_InputField.text).Completed += OnLoadDone;
    }
}
