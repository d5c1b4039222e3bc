// Scene builders: engine scenes are not written as files; building a scene's objects is the host's part.
// Each builder makes the objects, sets the managers' public fields as the scene would, and wires the
// Buttons to the manager methods (a Button object is named after its method).
using UnityEngine;
using UnityEngine.UI;

public static partial class Scenes
{
    public static void Register()
    {
        Host.Scenes["Entrance"] = () => new GameObject("Entrance").AddComponent<EntranceMg>();
        Host.Scenes["CenterScene"] = Center;
        Host.Scenes["DemoScene"] = Demo;
        RegisterViewers();
        RegisterHall();
        RegisterOthers();
    }

    static partial void RegisterViewers();
    static partial void RegisterHall();
    static partial void RegisterOthers();

    /// <summary>The ARCore alert: download, cancel, and the "don't ask again" toggle with its mark.</summary>
    static GameObject Alert(Transform canvas, UnityEngine.Events.UnityAction download, UnityEngine.Events.UnityAction cancel, System.Action<GameObject> noTips)
    {
        GameObject alert = Ui.Panel("ARCoreAlert", canvas, 540, 960, 800, 600);
        Ui.Label("AlertText", alert.transform, 540, 1100, "是否下载ARCore", 700);
        Ui.Button("GoToDownloadAR", alert.transform, 380, 800, download);
        Ui.Button("CancleDownLoad", alert.transform, 700, 800, cancel);
        Button tips = Ui.Button("NoTips", alert.transform, 540, 950, null, 400, 80);
        GameObject mark = Ui.Rect("NoTipsMark", tips.transform, 380, 950, 40, 40, false);
        tips.onClick.AddListener(() => noTips(mark));
        return alert;
    }

    static void Center()
    {
        GameObject canvas = Ui.Canvas();
        LoadingLogic loading = Ui.Loading(canvas.transform);
        LoadARCenterScene mgr = Ui.Obj("LoadARCenterScene").AddComponent<LoadARCenterScene>();
        mgr.loadingPrefab = loading.gameObject;
        mgr.alertPrefab = Alert(canvas.transform, mgr.GoToDownloadAR, mgr.CancleDownLoad, mgr.NoTips);
        GameObject confirm = Ui.Panel("ConfirmBox", canvas.transform, 540, 960, 800, 500, false);
        Ui.Label("ConfirmText", confirm.transform, 540, 1050, "当前设备不支持AR场馆", 700);
        Ui.Button("BackTo", confirm.transform, 540, 850, mgr.BackTo);
    }

    static void Demo()
    {
        GameObject canvas = Ui.Canvas();
        LoadingLogic loading = Ui.Loading(canvas.transform);
        HomeSceneManger mgr = Ui.Obj("HomeSceneManger").AddComponent<HomeSceneManger>();
        mgr.loadingPrefab = loading.gameObject;
        mgr.text = Ui.Label("ExceptionText", canvas.transform, 540, 1800, "", 1000);
        mgr.alertPrefab = Alert(canvas.transform, mgr.GoToDownloadAR, mgr.CancleDownLoad, mgr.NoTips);
        // the hub's buttons, with the arguments set in the scene
        Ui.Button("LoadVituralScene", canvas.transform, 300, 1600, mgr.LoadVituralScene, 400);
        Ui.Button("LoadScene", canvas.transform, 780, 1600, mgr.LoadScene, 400);
        Ui.Button("LoadSingleARScene", canvas.transform, 300, 1450, () => mgr.LoadSingleARScene("Doll_Rabbit"), 400);
        Ui.Button("LoadARBoxScene", canvas.transform, 780, 1450, mgr.LoadARBoxScene, 400);
        Ui.Button("LoadTestScene", canvas.transform, 300, 1300, () => mgr.LoadTestScene("Doll_Bear"), 400);
        Ui.Button("LoadModelShowScene", canvas.transform, 780, 1300, () => mgr.LoadModelShowScene("Doll_Cat"), 400);
        Ui.Button("LoadOtherBox", canvas.transform, 300, 1150, () => mgr.LoadOtherBox("10001"), 400);
        Ui.Button("Clear", canvas.transform, 780, 1150, mgr.Clear, 400);
    }
}
