using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text.Json;
using System.Threading;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.XR.ARFoundation;
using Xunit;

/// <summary>
/// Tests of the user's own hall. Each test builds its own Harness, so every test starts with a
/// fresh app, data folder and backend.
/// </summary>
public class HallTests
{
    /// <summary>The hall of user 49222, opened as the native app does, placed with a tap.</summary>
    static Harness Open()
    {
        // Init must come before LoadARHall so that the hall loads for user 49222. The hall exists
        // only after the tap.
        Harness h = new Harness();
        h.Run("send Init 49222", "send LoadARHall", "tap 540 960");
        return h;
    }

    /// <summary>A part of the hall (found while the hall is hidden too).</summary>
    static Transform Box(string path) { return Host.Roots.First(g => g.name == "BOX(Clone)").transform.Find(path); }
    static Transform UI(string path) { return GameObject.Find("Canvas").transform.Find(path); }

    /// <summary>Press, hold and drag from one UI object's center to another's.</summary>
    static void Drag(Harness h, string from, string to)
    {
        // The 0.4 s hold is what starts carrying a doll. With no hold the same gesture scrolls the
        // list, as the add/replace test shows.
        h.App.Drag(Harness.Find(from).transform.position, Harness.Find(to).transform.position, 0.4f);
    }

    static string Post(Harness h, string route, string json = null)
    {
        // This is the same user and hall that Open loads, so the backend answers about the hall
        // under test.
        Dictionary<string, string> form = new Dictionary<string, string> { { "HallID", "0" }, { "UID", "49222" } };
        if (json != null) form["Json"] = json;
        using (HttpClient c = new HttpClient())
            return c.PostAsync(h.App.Server.BaseUrl + "nft/hall/" + route, new FormUrlEncodedContent(form)).Result.Content.ReadAsStringAsync().Result;
    }

    /// <summary>What the backend keeps: the layout (what setnode received last), or the part config.</summary>
    static string Saved(Harness h, string route = "getnode") { return JsonDocument.Parse(Post(h, route)).RootElement.GetProperty("Data").GetString(); }

    /// <summary>
    /// Arguments are idx/name pairs, and an odd count throws. For example, Layout(2, "Bear") gives
    /// [{"idx":2,"modelName":"Doll_Bear"}]. Pair order is kept because Saved is compared as an
    /// exact string.
    /// </summary>
    static string Layout(params object[] idxAndName)
    {
        List<string> items = new List<string>();
        for (int i = 0; i < idxAndName.Length; i += 2) items.Add("{\"idx\":" + idxAndName[i] + ",\"modelName\":\"Doll_" + idxAndName[i + 1] + "\"}");
        return "[" + string.Join(",", items) + "]";
    }

    /// <summary>
    /// A filled cell holds one wrapper object, for example Doll_Bear_0, whose first child is the
    /// doll itself. An empty cell gives null.
    /// </summary>
    static string Doll(int pos) { Transform p = Box("pos_" + pos); return p.childCount == 0 ? null : p.GetChild(0).GetChild(0).name; }

    [Fact]
    public void ATapPlacesTheHallOnTheFloorAndReFindLetsTheUserPlaceItAgain()
    {
        using (Harness h = new Harness())
        {
            h.Run("send Init 49222", "send LoadARHall");
            Assert.NotNull(Harness.Find("ARTipInfo"));
            Assert.Null(Harness.Find("BOX(Clone)"));
            h.Run("tap 540 960");
            GameObject box = Harness.Find("BOX(Clone)");
            Assert.Equal(0f, box.transform.position.y);
            Assert.InRange(box.transform.position.z, -0.45f, -0.35f);
            Assert.Null(Harness.Find("ARTipInfo"));
            Assert.False(Object.FindObjectOfType<ARPlaneManager>().trackablesActive);

            // Once the hall is placed, further taps leave it where it is.
            h.Run("tap 540 1100");
            Assert.InRange(box.transform.position.z, -0.45f, -0.35f);

            // ReFind hides the hall rather than destroying it. The reference taken earlier is
            // moved by the next tap and shown again.
            h.Run("click OpenSettiong", "click ReFind");
            Assert.Contains("[ARSession] Reset", h.App.Logs);
            Assert.Null(Harness.Find("BOX(Clone)"));
            h.Run("tap 540 1100");
            Assert.InRange(box.transform.position.z, 2f, 3f);
            Assert.True(box.activeSelf);
        }
    }

    [Fact]
    public void TheDoorsOpenNearThemAndCloseAway_TheSettingRisesNearIt_ATapOnItOpensThePartPanel()
    {
        using (Harness h = Open())
        {
            Transform left = Box("left_door"), right = Box("right_door");
            Animator setting = Box("setting").GetComponent<Animator>();
            // With the camera at z -3 the doors are open and the setting is still down. At z -1
            // the setting rises, and at z -6 both are back.
            h.Run("camera 0 1.5 -3", "wait 2");
            Assert.Equal(new[] { 0.75f, -0.75f }, new[] { left.localPosition.x, right.localPosition.x });
            Assert.False(setting.GetBool("Up"));
            h.Run("camera 0 1.5 -1");
            Assert.True(setting.GetBool("Up"));
            h.Run("camera 0 1.5 -6", "wait 1");
            Assert.Equal(new[] { 0f, 0f }, new[] { left.localPosition.x, right.localPosition.x });
            Assert.False(setting.GetBool("Up"));

            // A tap away from the setting opens nothing.
            h.App.Tap(100, 100);
            Assert.Null(Harness.Find("BoxPartPanel"));
            Vector3 p = Camera.main.WorldToScreenPoint(setting.transform.position);
            h.App.Tap(p.x, p.y);
            Assert.NotNull(Harness.Find("BoxPartPanel"));
        }
    }

    [Fact]
    public void AChosenPartGoesOntoTheHallIsSavedAndIsThereWhenTheHallReopens()
    {
        using (Harness h = Open())
        {
            // Index 1 in each list is the brick wall and the gold pillars. Switching to the
            // pillars hides the wall list and marks only the chosen pillar.
            h.Run("click OpenSettiong", "click OpenBoxPartPanel", "click ARBoxPartWall_1", "click ShowChangeZhuzi", "click ARBoxPartPillors_1");
            Assert.Equal("Wall_Brick", Box("wall").GetComponent<Renderer>().material.name);
            Assert.Equal(new[] { "Pillars_Gold" }, Box("pillars_root").Cast<Transform>().Select(t => t.name));
            Assert.Null(Harness.Find("WallList"));
            Assert.True(Harness.Find("ShowChangeZhuzi").transform.GetChild(0).gameObject.activeSelf);
            Assert.False(Harness.Find("ARBoxPartPillors_0").transform.Find("PartSelect").gameObject.activeSelf);
            Assert.True(Harness.Find("ARBoxPartPillors_1").transform.Find("PartSelect").gameObject.activeSelf);
            h.Run("click FinishChange");
            Assert.Null(Harness.Find("BoxPartPanel"));
            h.Run("click OpenBoxPartPanel");    // it opens again on the walls
            Assert.NotNull(Harness.Find("WallList"));
            Assert.Null(Harness.Find("ZhuziList"));
            // The whole part config is saved, including the untouched ceiling and floor defaults.
            Assert.Equal("{\"wallName\":\"Wall_Brick\",\"ceilingName\":\"Ceiling_defult\",\"floorName\":\"Floor_defult\",\"pillorsName\":\"Pillars_Gold\"}", Saved(h, "getpartconfig"));

            // Reopening rebuilds the parts and the panel's selection marks from the saved config
            // alone.
            h.Run("click Back", "send LoadARHall");
            Assert.Equal("Wall_Brick", Box("wall").GetComponent<Renderer>().material.name);
            Assert.Equal("Floor_defult", Box("floor").GetComponent<Renderer>().material.name);
            Assert.Equal(new[] { "Pillars_Gold" }, Box("pillars_root").Cast<Transform>().Select(t => t.name));
            Assert.True(UI("BoxPartPanel/WallList/Content/ARBoxPartWall_1/PartSelect").gameObject.activeSelf);
            Assert.False(UI("BoxPartPanel/WallList/Content/ARBoxPartWall_0/PartSelect").gameObject.activeSelf);
        }
    }

    [Fact]
    public void ADollDraggedIntoACellStandsAtItsPlaceAfterReopening_TurnsWhenThePhoneIsClose_AndDropBoxRemovesIt()
    {
        using (Harness h = Open())
        {
            h.Run("click OpenSettiong", "click OpenDisplayPanel");
            Drag(h, "ARBoxModelItem_1", "GeZhi_2");
            Assert.Equal("Doll_Bear", Doll(2));
            // A doll placed in a cell vibrates the phone once.
            Assert.Equal(1, Host.Vibrations);
            Assert.Equal(Layout(2, "Bear"), Saved(h));

            h.Run("click Back", "send LoadARHall", "tap 540 960");
            // Back hands control to the native app before the hall is loaded again.
            Assert.Contains("UnityExit", h.App.Native);
            Transform doll = Box("pos_2/Doll_Bear_0/Doll_Bear");
            Transform cell = UI("DisplayPanel/GeZhi_2");
            // The cell keeps its name label at child 0 and gains the doll's icon at child 1. The
            // placed doll also leaves the model list.
            Assert.Equal("ModelIcon_1", cell.GetChild(1).name);
            Assert.Equal("小熊", cell.GetChild(0).GetComponent<Text>().text);
            Assert.Null(UI("DisplayPanel/ModelList/Content/ARBoxModelItem_1"));
            // The doll faces straight ahead until the camera comes close at its side.
            Assert.Equal(0f, doll.localEulerAngles.y);
            h.Run("camera -1.6 1.5 -1");
            Assert.NotEqual(0f, doll.localEulerAngles.y);

            h.Run("camera 0 1.5 -6", "click OpenSettiong", "click OpenDisplayPanel");
            Drag(h, "GeZhi_2", "DropBox");
            Assert.Null(Doll(2));
            Assert.Equal("[]", Saved(h));
            // Dropping the doll strips the cell back to its label and returns the doll to the
            // list.
            Assert.Equal(1, cell.childCount);
            Assert.NotNull(Harness.Find("ARBoxModelItem_1"));
        }
    }

    [Fact]
    public void ADollHeldUntilTheFingerHasMovedOffItsIconIsStillCarriedToTheCell()
    {
        using (Harness h = Open())
        {
            h.Run("click OpenSettiong", "click OpenDisplayPanel");
            Input.SetFinger(0, Harness.Find("ARBoxModelItem_1").transform.position);
            Host.Frame();
            // The frames on both sides of the sleep let the hold finish while the finger is still
            // on the icon. Only then does the finger move to the cell.
            Thread.Sleep(350);
            Host.Frame();   // the hold is over while the finger is still on the icon
            Input.SetFinger(0, Harness.Find("GeZhi_2").transform.position);
            Host.Frame();
            Input.ReleaseAll();
            h.Run("wait 0.5");
            Assert.Equal("Doll_Bear", Doll(2));
            Assert.Equal(Layout(2, "Bear"), Saved(h));
        }
    }

    [Fact]
    public void AddReplaceMoveSwapAndDropEachUpdateTheHallAndSaveTheLayout()
    {
        using (Harness h = Open())
        {
            h.Run("click OpenSettiong", "click OpenDisplayPanel");
            // without the hold the finger scrolls the list
            h.App.Drag(Harness.Find("ARBoxModelItem_0").transform.position, Harness.Find("GeZhi_1").transform.position, 0);
            // Nothing was placed, so the backend still has no layout and answers ErrorCode 2.
            Assert.Contains("ErrorCode\":2", Post(h, "getnode"));
            Assert.Equal(1, Harness.Find("GeZhi_1").transform.childCount);

            Drag(h, "ARBoxModelItem_0", "GeZhi_1");
            Drag(h, "ARBoxModelItem_1", "GeZhi_2");
            // NoModelTip shows only once every doll in the list has been placed.
            Assert.Null(Harness.Find("NoModelTip"));
            Drag(h, "ARBoxModelItem_2", "GeZhi_3");
            Assert.Equal(Layout(1, "Rabbit", 2, "Bear", 3, "Cat"), Saved(h));
            Assert.NotNull(Harness.Find("NoModelTip"));

            Drag(h, "GeZhi_3", "DropBox");
            Assert.Equal(Layout(1, "Rabbit", 2, "Bear"), Saved(h));
            Assert.Null(Harness.Find("NoModelTip"));

            Drag(h, "ARBoxModelItem_2", "GeZhi_1");   // replace: the rabbit goes back to the list
            // The replacing entry is appended after the bear instead of taking the rabbit's old
            // position, so the saved order follows the edits.
            Assert.Equal(Layout(2, "Bear", 1, "Cat"), Saved(h));
            Assert.Equal("Doll_Cat", Doll(1));
            Assert.NotNull(Harness.Find("ARBoxModelItem_0"));

            Drag(h, "GeZhi_1", "GeZhi_3");            // move
            Assert.Equal(Layout(2, "Bear", 3, "Cat"), Saved(h));
            // A move empties the source cell, including its name text.
            Assert.Equal(new[] { null, "Doll_Bear", "Doll_Cat" }, new[] { Doll(1), Doll(2), Doll(3) });
            Assert.Equal("", UI("DisplayPanel/GeZhi_1/ModelName").GetComponent<Text>().text);

            Drag(h, "GeZhi_2", "GeZhi_3");            // swap
            // A swap exchanges the two cells' entries, icons and names.
            Assert.Equal(Layout(3, "Bear", 2, "Cat"), Saved(h));
            Assert.Equal(new[] { "Doll_Cat", "Doll_Bear" }, new[] { Doll(2), Doll(3) });
            Assert.Equal("ModelIcon_2", UI("DisplayPanel/GeZhi_2").GetChild(1).name);
            Assert.Equal("小熊", UI("DisplayPanel/GeZhi_3/ModelName").GetComponent<Text>().text);
        }
    }

    [Fact]
    public void ASavedDollTheUserDoesNotOwnIsLeftOutAndTheLayoutSavedAgain()
    {
        using (Harness h = new Harness())
        {
            // The layout is seeded before the hall loads. The fox and the second bear are dropped,
            // and the shortened layout is saved back without any user action.
            Post(h, "setnode", Layout(1, "Fox", 2, "Bear", 3, "Bear"));
            h.Run("send Init 49222", "send LoadARHall");
            Assert.Equal(Layout(2, "Bear"), Saved(h));
            Assert.Equal(new[] { null, "Doll_Bear", null }, new[] { Doll(1), Doll(2), Doll(3) });
            Assert.Equal(1, UI("DisplayPanel/GeZhi_1").childCount);
            Assert.Equal("ModelIcon_1", UI("DisplayPanel/GeZhi_2").GetChild(1).name);
        }
    }

    [Fact]
    public void ThePhotoGoesToTheAppAndTheButtonsHideAndShowTheUi()
    {
        using (Harness h = Open())
        {
            h.Run("click CaptureScreen");
            // The message is "Photo " (6 characters) followed by the JSON model.
            string photo = h.App.Native.Last();
            Assert.StartsWith("Photo ", photo);
            JsonElement model = JsonDocument.Parse(photo.Substring(6)).RootElement;
            Assert.Equal("我的虚拟陈列馆", model.GetProperty("styleName").GetString());
            Assert.True(File.Exists(model.GetProperty("imgPath").GetString()));

            // ChangeModel toggles the ShowUI button only while the UI is hidden. Once ShowUI
            // restores the UI, HiddenUI is back.
            h.Run("click ChangeModel");
            Assert.Null(Harness.Find("ShowUI"));
            h.Run("click HiddenUI");
            Assert.Null(Harness.Find("UIRoot"));
            h.Run("click ChangeModel");
            Assert.NotNull(Harness.Find("ShowUI"));
            h.Run("click ChangeModel");
            Assert.Null(Harness.Find("ShowUI"));
            h.Run("click ChangeModel", "click ShowUI");
            Assert.NotNull(Harness.Find("HiddenUI"));
            Assert.Null(Harness.Find("ShowUI"));

            h.Run("click OpenSettiong");
            Assert.Null(Harness.Find("OpenSettiong"));
            h.Run("click OpenDisplayPanel", "click CloseDispalyPanel", "click CloseSetting");
            Assert.Null(Harness.Find("DisplayPanel"));
            Assert.Null(Harness.Find("SettingMenu"));
            Assert.NotNull(Harness.Find("OpenSettiong"));
        }
    }
}
