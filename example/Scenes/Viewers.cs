// Scene builders of the model viewers: ARVituralScene (the model before the camera) and ARShowScene (real
// AR: the phone over the floor; the model's parent is placed where a tap hits the floor plane).
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.XR.ARFoundation;

public static partial class Scenes
{
    static partial void RegisterViewers()
    {
        // Both viewer builders share the widgets made by Viewer and differ only in their camera
        // setup and their manager.
        Host.Scenes["ARVituralScene"] = Virtual;
        Host.Scenes["ARShowScene"] = ShowAR;
    }

    /// <summary>
    /// A plain holder that carries the objects Viewer makes to the manager fields set in Virtual
    /// and ShowAR.
    /// </summary>
    class ViewerUi { public Transform canvas; public GameObject tip, loading, root, show, hide, change, snap, sv; }

    /// <summary>LeanTouch and the viewers' Canvas; each Button calls the manager's method of its name.</summary>
    static ViewerUi Viewer(MonoBehaviour mgr)
    {
        // Viewer adds a new LeanTouch object each time a viewer scene is built.
        Ui.LeanTouch();
        ViewerUi v = new ViewerUi { canvas = Ui.Canvas().transform };
        // Each click calls SendMessage with the button's own name, so the manager needs a method
        // of exactly that name; by default Unity's SendMessage logs an error when nothing receives
        // it.
        GameObject B(string name, Transform p, float x, float y, bool active = true)
        {
            return Ui.Button(name, p, x, y, () => mgr.SendMessage(name), 200, 100, active).gameObject;
        }
        v.root = Ui.Rect("UIRoot", v.canvas, 540, 960, 1080, 1920);
        B("Back", v.root.transform, 100, 1820);
        B("Publish", v.root.transform, 980, 1820);
        v.hide = B("HiddenUI", v.canvas, 980, 1680);
        // ShowUI shares HiddenUI's spot but starts inactive; both are under the canvas rather than
        // UIRoot.
        v.show = B("ShowUI", v.canvas, 980, 1680, false);
        // ChangeModel starts inactive, unlike CaptureScreen below it.
        v.change = B("ChangeModel", v.canvas, 540, 520, false);
        v.snap = B("CaptureScreen", v.canvas, 540, 380);
        GameObject list = Ui.Rect("ModelList", v.canvas, 540, 150, 1080, 250);
        v.sv = Ui.Scroll("ScrollView", list.transform, 540, 150, 1080, 220).gameObject;
        v.tip = Ui.Tip(v.canvas);
        v.loading = Ui.Loading(v.canvas).gameObject;
        return v;
    }

    static void Virtual()
    {
        // The virtual viewer has no AR rig, only a plain camera 3 units back from the world origin
        // that looks along +z toward it.
        Ui.MainCamera(new Vector3(0, 0, -3), Vector3.zero);
        ARVituralManager m = Ui.Obj("ARVituralManager").AddComponent<ARVituralManager>();
        ViewerUi v = Viewer(m);
        m.loadingPrefab = v.loading; m.tipInfoPrefab = v.tip; m.snapGo = v.snap; m.changeBtn = v.change;
        m.UIRootGo = v.root; m.ShowUIGo = v.show; m.HiddenUIGo = v.hide; m.SVGo = v.sv;
    }

    static void ShowAR()
    {
        // The camera is placed 1.5 up and pitched 30 degrees downward, so the floor plane is in
        // view.
        GameObject origin = Ui.ARRig(new Vector3(0, 1.5f, 0), new Vector3(30, 0, 0));
        ARShowSceneManager m = Ui.Obj("ARShowSceneManager").AddComponent<ARShowSceneManager>();
        ViewerUi v = Viewer(m);
        // ARParent is an empty object with no components.
        m.sessionOrignPrefab = origin; m.aRParentPrefab = Ui.Obj("ARParent");
        m.loadingPrefab = v.loading; m.tipInfoPrefab = v.tip; m.snapGo = v.snap; m.changeBtn = v.change;
        m.UIRootGo = v.root; m.ShowUIGo = v.show; m.HiddenUIGo = v.hide; m.SVGo = v.sv;
        m.arTipInfoPrefab = Ui.Tip(v.canvas, "arTipInfo");
        m.arTipInfoPrefab.GetComponentInChildren<Text>(true).text = "请对准地面，点击屏幕放置模型";
        ARBoxGudieUI g = m.gameObject.AddComponent<ARBoxGudieUI>();
        // This guide panel fills the screen and starts inactive, while the hall's guide panel is
        // smaller and starts active.
        g.GuidePanel = Ui.Panel("GuidePanel", v.canvas, 540, 960, 1080, 1920, false);
        g.GuideGridLayoutGroup = Ui.Rect("GuideGrid", g.GuidePanel.transform, 240, 1500, 600, 600).AddComponent<GridLayoutGroup>();
        g.GuideImage = Ui.Rect("GuideImage", g.GuideGridLayoutGroup.transform, 540, 1200, 600, 600).AddComponent<RawImage>();
        // Show sits under UIRoot at 760, which is 220 pixels left of Publish.
        Ui.Button("Show", v.root.transform, 760, 1820, g.Show);
        Ui.Button("Close", g.GuidePanel.transform, 540, 460, g.Close);
    }
}
