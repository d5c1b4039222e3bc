// The user's AR hall (ARShowBoxScene): the phone's camera under the AR session origin, the manager with
// its three helpers, the display panel (DragAndPut: cells GeZhi_1..6, the doll list, DropBox) and the
// part panel (ARBoxPartChangeUI: four tabs, four lists).
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.XR.ARFoundation;

public static partial class Scenes
{
    static partial void RegisterHall()
    {
        // Keyed by the scene's name, so building ARShowBoxScene runs Hall, which makes every
        // object the scene needs.
        Host.Scenes["ARShowBoxScene"] = Hall;
    }

    static void Hall()
    {
        // The phone's camera is put 1.5 up and 6 back at world position and pitched 15 degrees
        // downward; ARRig also makes the separate "AR Session" object that the next line looks up
        // by name, so ARRig has to run first.
        GameObject origin = Ui.ARRig(new Vector3(0, 1.5f, -6), new Vector3(15, 0, 0));
        GameObject session = GameObject.Find("AR Session");
        Ui.LeanTouch();

        // The manager and its three helpers are all components of this one GameObject.
        GameObject go = Ui.Obj("ARShowBoxSceneManager");
        ARShowBoxSceneManager mgr = go.AddComponent<ARShowBoxSceneManager>();
        ARBoxDollPutMG dolls = go.AddComponent<ARBoxDollPutMG>();
        ARBoxChangePartMG parts = go.AddComponent<ARBoxChangePartMG>();
        ARBoxGudieUI guide = go.AddComponent<ARBoxGudieUI>();
        mgr.sessionPrefab = session;
        mgr.sessionOrignPrefab = origin;

        Transform canvas = Ui.Canvas().transform;
        // This full-screen ChangeModel button is added to the canvas before UIRoot and every later
        // element, so everything made afterwards draws over it and takes raycasts first; it only
        // gets taps that land on bare screen.
        Ui.Button("ChangeModel", canvas, 540, 960, mgr.ChangeModel, 1080, 1920);
        GameObject root = Ui.Rect("UIRoot", canvas, 540, 960, 1080, 1920);
        mgr.UIRootGo = root;
        Ui.Button("Back", root.transform, 100, 1820, mgr.Back);
        // HiddenUI sits under UIRoot, while ShowUI (two lines below) sits at the same point
        // directly under the canvas, so deactivating UIRoot leaves ShowUI in place.
        mgr.HiddenUIGo = Ui.Button("HiddenUI", root.transform, 980, 1820, mgr.HiddenUI).gameObject;
        Ui.Button("CaptureScreen", root.transform, 540, 200, mgr.CaptureScreen);
        mgr.SettingCloseGo = Ui.Button("OpenSettiong", root.transform, 980, 1650, mgr.OpenSettiong).gameObject;
        // The chained assignment makes menu and mgr.SettingOpenGo one object; it spans y 1000 to
        // 1700, and its five buttons step down from 1620 to 1100, 130 pixels apart.
        GameObject menu = mgr.SettingOpenGo = Ui.Panel("SettingMenu", root.transform, 900, 1350, 300, 700);
        Ui.Button("CloseSetting", menu.transform, 900, 1620, mgr.CloseSetting);
        Ui.Button("ReFind", menu.transform, 900, 1490, mgr.ReFind);
        Ui.Button("OpenDisplayPanel", menu.transform, 900, 1360, mgr.OpenDisplayPanel);
        Ui.Button("OpenBoxPartPanel", menu.transform, 900, 1230, mgr.OpenBoxPartPanel);
        Ui.Button("Show", menu.transform, 900, 1100, guide.Show);
        mgr.ShowUIGo = Ui.Button("ShowUI", canvas, 980, 1820, mgr.ShowUI).gameObject;
        mgr.arTipInfoPrefab = Ui.Tip(canvas, "ARTipInfo");
        mgr.arTipInfoPrefab.GetComponentInChildren<Text>(true).text = "移动手机寻找地面，点击放置展馆";
        // One inactive toast is shared by the manager and both helpers through the chained
        // assignment.
        mgr.tipInfoPrefab = dolls.tipInfoPrefab = parts.tipInfoPrefab = Ui.Tip(canvas);

        guide.GuidePanel = Ui.Panel("GuidePanel", canvas, 540, 960, 700, 1100);
        guide.GuideGridLayoutGroup = Ui.Rect("GuideGrid", guide.GuidePanel.transform, 240, 1460, 600, 900).AddComponent<GridLayoutGroup>();
        guide.GuideImage = Ui.Rect("GuideImage", guide.GuideGridLayoutGroup.transform, 540, 960, 600, 900).AddComponent<RawImage>();
        Ui.Button("Close", guide.GuidePanel.transform, 540, 460, guide.Close);

        // the display panel: cells in two rows, DropBox, the list of dolls not yet placed
        GameObject display = mgr.DisplayPanelPrefab = Ui.Rect("DisplayPanel", canvas, 540, 960, 1080, 1920);
        DragAndPut drag = dolls.m_DragAndPut = display.AddComponent<DragAndPut>();
        for (int i = 0; i < 6; i++)
        {
            // i % 3 gives the column and the integer division i / 3 the row: i = 4 gives x = 240 +
            // 1 * 300 = 540 and y = 1500 - 1 * 300 = 1200. The cells form two rows of three, at y
            // 1500 and y 1200 and x 240, 540 and 840.
            float x = 240 + i % 3 * 300, y = 1500 - i / 3 * 300;
            // Names run GeZhi_1 to GeZhi_6 because i + 1 is used.
            GameObject cell = Ui.Panel("GeZhi_" + (i + 1), display.transform, x, y, 240, 240);
            // The 40-high label at y - 100 spans y - 120 to y - 80, which is inside the bottom
            // edge of its 240-high cell.
            Ui.Label("ModelName", cell.transform, x, y - 100, "", 220, 40);
        }
        Ui.Panel("DropBox", display.transform, 540, 900, 300, 150);
        drag.ScrollViewPrefab = Ui.Scroll("ModelList", display.transform, 540, 500, 1000, 280).gameObject;
        // The tip and the doll list share the same center point (540, 500), so they overlap.
        drag.NoModelTipPrefab = Ui.Label("NoModelTip", display.transform, 540, 500, "没有可摆放的手办").gameObject;
        Ui.Button("CloseDispalyPanel", display.transform, 980, 1800, mgr.CloseDispalyPanel);

        // the part panel: four tabs (selected / unselected marks) over four lists
        GameObject partPanel = mgr.BoxPartPanelPrefab = dolls.BoxPartPanel = Ui.Rect("BoxPartPanel", canvas, 540, 400, 1080, 800);
        ARBoxPartChangeUI ui = parts.m_ARBoxPartChangeUI = partPanel.AddComponent<ARBoxPartChangeUI>();
        ui.m_ARBoxChangePartMG = parts;
        string[] tabs = { "Wall", "Floor", "Ceiling", "Zhuzi" };
        // Index i of shows must match tabs[i], because the loop pairs each tab's button with the
        // method at the same index.
        UnityEngine.Events.UnityAction[] shows = { ui.ShowChangeWall, ui.ShowChangeFloor, ui.ShowChangeCeiling, ui.ShowChangeZhuzi };
        GameObject[] btns = new GameObject[4], lists = new GameObject[4];
        for (int i = 0; i < 4; i++)
        {
            // The tabs sit at x = 165, 415, 665 and 915; each is 220 wide, which leaves a 30-pixel
            // gap between neighbours.
            float x = 165 + i * 250;
            btns[i] = Ui.Button("ShowChange" + tabs[i], partPanel.transform, x, 700, shows[i], 220).gameObject;
            // Select and UnSelect are two bars at the same spot, 50 pixels below the tab's center.
            Ui.Rect("Select", btns[i].transform, x, 650, 220, 10);
            Ui.Rect("UnSelect", btns[i].transform, x, 650, 220, 10);
            // All four lists share one rectangle, so they stack on top of each other.
            lists[i] = Ui.Scroll(tabs[i] + "List", partPanel.transform, 540, 400, 1000, 280).gameObject;
        }
        ui.WallBtn = btns[0]; ui.FloorBtn = btns[1]; ui.CeilingBtn = btns[2]; ui.ZhuziBtn = btns[3];
        ui.WallList = lists[0]; ui.FloorList = lists[1]; ui.CeilingList = lists[2]; ui.ZhuziList = lists[3];
        Ui.Button("FinishChange", partPanel.transform, 940, 150, ui.FinishChange);

        // The loading view is made last, so it is the canvas's last child and draws over
        // everything else.
        mgr.LoadingPrefab = Ui.Loading(canvas).gameObject;
    }
}
