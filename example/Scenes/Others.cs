// Scene builders: a visit to another user's hall (AROtherBoxScene), the model show (TestModel), the camera
// preview (CameraScene, CamShot) and the LitJson example (JsonScene, CreateJson).
using System.IO;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.XR.ARFoundation;

public static partial class Scenes
{
    /// <summary>
    /// Maps four scene names to their builders, so that loading any of these names runs the
    /// matching method.
    /// </summary>
    static partial void RegisterOthers()
    {
        Host.Scenes["AROtherBoxScene"] = OtherBox;
        Host.Scenes["TestModel"] = TestModel;
        Host.Scenes["CameraScene"] = CameraScene;
        Host.Scenes["JsonScene"] = JsonScene;
    }

    /// <summary>
    /// Builds the hall visit. The session is looked up by name after the rig is made, so an active
    /// object named "AR Session" must exist by then; otherwise sessionPrefab is null.
    /// </summary>
    static void OtherBox()
    {
        GameObject origin = Ui.ARRig(new Vector3(0, 1.5f, 0), new Vector3(20, 0, 0));
        GameObject session = GameObject.Find("AR Session");
        Transform canvas = Ui.Canvas().transform;
        LoadingLogic loading = Ui.Loading(canvas);
        GameObject ui = Ui.Rect("UIRoot", canvas, 540, 960, 1080, 1920, false);
        GameObject arTip = Ui.Panel("ARTipInfo", ui.transform, 540, 1200, 800, 120, false);
        Ui.Label("Info", arTip.transform, 540, 1200, "点击地面放置展馆", 780);
        GameObject guide = Ui.Panel("GuidePanel", canvas, 540, 960, 1080, 1920);
        GridLayoutGroup grid = Ui.Rect("Grid", guide.transform, 540, 960, 600, 1000).AddComponent<GridLayoutGroup>();
        RawImage guideImage = Ui.Rect("GuideImage", grid.transform, 540, 960, 600, 1000).AddComponent<RawImage>();

        // The scene manager and the guide UI share one object. The guide's panel, grid and image
        // are set before any button can call Show or Close.
        GameObject go = Ui.Obj("AROtherBoxScene");
        AROtherBoxScene mgr = go.AddComponent<AROtherBoxScene>();
        ARBoxGudieUI gudie = go.AddComponent<ARBoxGudieUI>();
        gudie.GuidePanel = guide;
        gudie.GuideGridLayoutGroup = grid;
        gudie.GuideImage = guideImage;
        mgr.sessionPrefab = session;
        mgr.sessionOrignPrefab = origin;
        mgr.LoadingPrefab = loading.gameObject;
        mgr.arTipInfoPrefab = arTip;
        mgr.tipInfoPrefab = Ui.Tip(ui.transform);
        mgr.UIRootGo = ui;
        // Button objects are named after their methods, so "click ReFind" reaches mgr.ReFind.
        // Close sits inside the guide panel, not in UIRoot.
        Ui.Button("ReFind", ui.transform, 300, 1800, mgr.ReFind);
        Ui.Button("Back", ui.transform, 100, 1800, mgr.Back);
        Ui.Button("Show", ui.transform, 980, 1800, gudie.Show);
        Ui.Button("Close", guide.transform, 540, 300, gudie.Close);
    }

    /// <summary>
    /// The camera sits at the origin with no rotation, and the model parent sits 3 units along +z,
    /// in the view direction.
    /// </summary>
    static void TestModel()
    {
        Ui.LeanTouch();
        Ui.MainCamera(Vector3.zero, Vector3.zero);
        GameObject canvas = Ui.Canvas();
        RawImage bg = Ui.Rect("Bg", canvas.transform, 540, 960, 1080, 1920).AddComponent<RawImage>();
        // The background takes no pointer hits, so touches are not caught by this full-screen
        // image.
        bg.raycastTarget = false;
        LoadModelTestMG mgr = Ui.Obj("LoadModelTestMG").AddComponent<LoadModelTestMG>();
        mgr.bgRawImage = bg;
        mgr.modelParent = Ui.Obj("ModelParent");
        mgr.modelParent.transform.position = new Vector3(0, 0, 3);
        mgr.loadingPrefab = Ui.Loading(canvas.transform).gameObject;
        mgr.tipInfoPrefab = Ui.Tip(canvas.transform);
        // The object is named "InputField", so "type InputField <text>" sets the model name that
        // LoadModel reads.
        GameObject input = Ui.Panel("InputField", canvas.transform, 400, 1800, 500, 100);
        mgr.m_InputField = input.AddComponent<InputField>();
        Ui.Button("LoadModel", canvas.transform, 850, 1800, mgr.LoadModel);
    }

    static void CameraScene()
    {
        Ui.MainCamera(Vector3.zero, Vector3.zero);
        CamShot shot = Ui.Obj("CamShot").AddComponent<CamShot>();
        // The canvas is created inline only to hold the ChangeCam button.
        Ui.Button("ChangeCam", Ui.Canvas().transform, 540, 200, shot.ChangeCam);
    }

    static void JsonScene()
    {
        Directory.CreateDirectory(Application.dataPath + "/LitJson/Example/CreateJson"); // the folder that holds the script
        Transform canvas = Ui.Canvas().transform;
        // The output label starts empty.
        Ui.Label("lb_text", canvas, 540, 1200, "", 1000, 800);
        CreateJson mgr = Ui.Obj("CreateJson").AddComponent<CreateJson>();
        // Four buttons in a two-by-two grid: x 300 and 780, y 600 and 450.
        Ui.Button("CreateStringJson", canvas, 300, 600, mgr.CreateStringJson, 400);
        Ui.Button("LoadFromJson", canvas, 780, 600, mgr.LoadFromJson, 400);
        Ui.Button("CreateJsonByClass", canvas, 300, 450, mgr.CreateJsonByClass, 400);
        Ui.Button("LoadJsonFromClass", canvas, 780, 450, mgr.LoadJsonFromClass, 400);
    }
}
