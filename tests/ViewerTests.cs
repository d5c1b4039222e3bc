/*
 * Viewer tests for the list and single-model scenes in virtual and AR mode. Helpers open a viewer
 * in a known state and read the scene by object name. Assertions cover loading and releasing
 * models, selecting from the carousel, touch gestures, capture and guides. `Photo` parses the last
 * "Photo" event sent to the native app so tests can inspect its model JSON.
 */
using System.IO;
using System.Linq;
using LitJson;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.UI;
using UnityEngine.XR.ARFoundation;
using Xunit;

public class ViewerTests
{
    /// <summary>A phone without ARCore (virtual mode), user uid, the list viewer open.</summary>
    static Harness VirtualList(string uid)
    {
        // Cancelling the alert switches to virtual mode, Init sets the uid that picks the model
        // list, and the one-second wait lets the list and first model load.
        Harness h = new Harness(noAR: true);
        h.Run("click CancleDownLoad", "send Init " + uid, "send LoadARScene", "wait 1");
        return h;
    }

    static Transform Item(int i) { return Harness.Find("ModelItem_" + i).transform; }
    static bool Active(string name) { return Harness.Find(name) != null; }
    /// <summary>
    /// Returns null when TipInfo/Info is not in the scene, so callers can tell "no tip" from an
    /// empty text.
    /// </summary>
    static string TipText() { return Harness.Find("Canvas/TipInfo/Info") == null ? null : Harness.Find("Canvas/TipInfo/Info").GetComponent<Text>().text; }

    /// <summary>The Photo event's model JSON; its image exists.</summary>
    static JsonData Photo(Harness h)
    {
        // The event is "Photo " followed by JSON, so `Substring(6)` drops the six-character prefix
        // before parsing.
        string e = h.App.Native.Last(n => n.StartsWith("Photo "));
        JsonData j = JsonMapper.ToObject(e.Substring(6));
        Assert.True(File.Exists(j["imgPath"].ToString()));
        return j;
    }

    [Fact]
    public void VirtualViewerListsChangesTurnsCapturesAndGoesBack()
    {
        using (Harness h = VirtualList("49222"))
        {
            // Uid "49222" gets three items, and the first item's model, Doll_Rabbit, loads by
            // default.
            Assert.Equal(3, Harness.Find("Content").transform.childCount);
            Assert.True(Active("Doll_Rabbit(Clone)"));
            // `Addressables.Held` counts live holds, so changing model must release exactly one
            // hold on the rabbit.
            int rabbits = Addressables.Held("Doll_Rabbit");
            h.Run("click ModelItem_2", "click ChangeModel");
            Assert.False(Active("Doll_Rabbit(Clone)"));
            Assert.Equal(rabbits - 1, Addressables.Held("Doll_Rabbit"));
            Transform model = Harness.Find("Doll_Cat(Clone)").transform;
            h.Run("drag 100 1000 400 1000");
            Assert.Equal(260, model.localEulerAngles.y, 1);
            h.Run("pinch 540 960 2", "twist 540 960 60");
            Assert.Equal(2, model.localScale.x, 3);
            // The twist of 60 takes the yaw from 260 to 200, so a twist subtracts its angle, while
            // the pinch of 2 sets the scale to 2.
            Assert.Equal(200, model.localEulerAngles.y, 1);
            h.Run("drag 540 960 700 960");
            // A one-finger drag after the pinch moves the model to the right instead of turning
            // it.
            Assert.True(model.position.x > 0.2f);
            h.Run("click CaptureScreen");
            Assert.Equal("Doll_Cat", Photo(h)["fileModName"].ToString());
            h.Run("click Back", "wait 1");
            Assert.Equal("UnityExit", h.App.Native.Last());
            Assert.True(Active("LoadARCenterScene"));
            Assert.Contains("[DataAnalysis] SceneEnter scene:虚拟AR场景 modelCount:3", h.App.Logs);
            // The exit log line ends with a stay time that varies, so only its prefix is matched.
            Assert.Contains(h.App.Logs, l => l.StartsWith("[DataAnalysis] SceneExist scene:虚拟AR场景 modelCount:3 reason:用户退出 net:YES stay:"));
        }
    }

    [Fact]
    public void ARViewerGuideOpensWithTheConfiguredImageAndCloses()
    {
        using (Harness h = new Harness())
        {
            h.Run("send Init 49222", "send LoadARScene", "wait 1");
            Assert.False(Active("GuidePanel"));
            h.Run("click Show", "wait 1");
            ARBoxGudieUI guide = Harness.Find("ARShowSceneManager").GetComponent<ARBoxGudieUI>();
            Assert.True(guide.GuidePanel.activeSelf);
            // The cell width is fixed at 600, and its height 600 × 1334 / 750 ≈ 1067.2 keeps the
            // 750×1334 guide image's aspect ratio.
            Assert.Equal(new Vector2(600, 600 * 1334f / 750), guide.GuideGridLayoutGroup.cellSize);
            Assert.Equal(new[] { 750, 1334 }, new[] { guide.GuideImage.texture.width, guide.GuideImage.texture.height });
            h.Run("click Close");
            Assert.False(guide.GuidePanel.activeSelf);
        }
    }

    [Fact]
    public void ARViewerPlacesTheModelWhereTheFirstTapHitsTheFloor()
    {
        using (Harness h = new Harness())
        {
            h.Run("send Init 49222", "send LoadARScene", "wait 1");
            ARShowSceneManager mgr = Harness.Find("ARShowSceneManager").GetComponent<ARShowSceneManager>();
            GameObject parent = mgr.aRParentPrefab;
            Assert.Equal(3, Harness.Find("Content").transform.childCount);
            // The model parent stays inactive and the tip stays visible until a tap hits the
            // floor.
            Assert.False(parent.activeSelf);
            Assert.True(Active("arTipInfo"));
            h.Run("tap 540 960");
            Assert.True(parent.activeSelf);
            Assert.False(Active("arTipInfo"));
            Assert.Equal(2.598f, parent.transform.position.z, 2);
            Assert.Equal(0, parent.transform.position.y, 3);
            // Plane trackables are deactivated after placement.
            Assert.False(Harness.Find("AR Session Origin").GetComponent<ARPlaneManager>().trackablesActive);
            int rabbits = Addressables.Held("Doll_Rabbit");
            // The tap after the model change must not move the parent, since only the first tap
            // places it. The z check after this confirms that.
            h.Run("drag 700 150 300 150", "click ChangeModel", "tap 200 600");
            Assert.Equal(rabbits - 1, Addressables.Held("Doll_Rabbit"));
            Transform model = parent.transform.GetChild(0);
            Assert.Equal("Doll_Cat(Clone)", model.name);
            Assert.Equal(2.598f, parent.transform.position.z, 2);
            h.Run("drag 300 1000 600 1000", "pinch 540 1200 2");
            Assert.Equal(210, model.localEulerAngles.y, 1);
            Assert.Equal(2, model.localScale.x, 3);
            h.Run("click CaptureScreen");
            // The photo JSON carries the selected list item's id, here 3. Single-model mode sends
            // 0.
            Assert.Equal(3, (int)Photo(h)["id"]);
        }
    }

    [Fact]
    public void CarouselSelectsTheNearestItemWhileDraggedAndCentresItAfter()
    {
        using (Harness h = VirtualList("49222"))
        {
            // The finger moves left in 25 px steps, from x 540 to 290 over 11 frames, so selection
            // has to change while the drag is still going.
            for (int i = 0; i <= 10; i++)
            {
                Input.SetFinger(0, new Vector2(540 - 25 * i, 150));
                Host.Frame();
            }
            Assert.Equal(1, Item(1).localScale.x);
            // While dragging, the nearest item is at full scale and its neighbour at 0.8, and the
            // change button stays hidden until the carousel settles.
            Assert.Equal(0.8f, Item(0).localScale.x, 3);
            Assert.False(Active("ChangeModel"));
            Input.ReleaseAll();
            // After release, one second lets the carousel slide the selected item to x 540, the
            // screen centre.
            Host.RunSeconds(1);
            Assert.Equal(540, Item(1).position.x, 0);
            Assert.True(Active("ChangeModel"));
            Assert.StartsWith("NFT加载成功", TipText());
            h.Run("click ModelItem_0", "wait 1");
            Assert.Equal(540, Item(0).position.x, 0);
        }
    }

    [Fact]
    public void SelectionScalesItemsByDistanceDownToAFloorAndMasksTheOthers()
    {
        using (Harness h = VirtualList("10001"))
        {
            h.Run("click ModelItem_3");
            // Uid "10001" gets at least four items. With item 3 selected, scale falls by 0.2 per
            // step away down to a floor of 0.6, giving 1, 0.8, 0.6, 0.6. Every item except the
            // selected one is masked.
            Assert.Equal(new[] { 0.6f, 0.6f, 0.8f, 1f }, Enumerable.Range(0, 4).Select(i => (float)System.Math.Round(Item(i).localScale.x, 3)));
            Assert.Equal(new[] { true, true, true, false }, Enumerable.Range(0, 4).Select(i => Item(i).Find("mask").gameObject.activeSelf));
            h.Run("click ChangeModel");
            Assert.True(Active("Doll_Fox(Clone)"));
            // The change button is hidden again after the model is swapped.
            Assert.False(Active("ChangeModel"));
        }
    }

    [Fact]
    public void HiddenUIMakesTheChangeButtonToggleShowUI()
    {
        using (Harness h = VirtualList("49222"))
        {
            h.Run("click HiddenUI");
            Assert.False(Active("UIRoot") || Active("HiddenUI") || Active("ScrollView") || Active("ShowUI"));
            // With the UI hidden, ChangeModel only toggles the ShowUI button and does not swap the
            // model, so the rabbit stays loaded.
            h.Run("click ChangeModel");
            Assert.True(Active("ShowUI"));
            h.Run("click ChangeModel");
            Assert.False(Active("ShowUI"));
            h.Run("click ChangeModel", "click ShowUI");
            Assert.True(Active("UIRoot") && Active("HiddenUI") && Active("ScrollView"));
            Assert.False(Active("ShowUI"));
            Assert.True(Active("Doll_Rabbit(Clone)"));
        }
    }

    [Fact]
    public void FailedCaptureSendsNoPhoto()
    {
        using (Harness h = VirtualList("49222"))
        {
            // The test expects a file named "capture" in the data directory to make the capture
            // fail.
            File.WriteAllText(Path.Combine(h.Data, "capture"), "");
            h.Run("click CaptureScreen");
            Assert.DoesNotContain(h.App.Native, n => n.StartsWith("Photo"));
            Assert.Contains("ERROR [ARVitualScene] 截屏失败", h.App.Logs);
            // A failed capture must not send a Photo event, and the native bridge must not log a
            // Pause.
            Assert.DoesNotContain("[NativeBridge] Pause", h.App.Logs);
        }
    }

    [Fact]
    public void SingleModeShowsTheNamedModelWithoutListAndTheGuideOnlyOnce()
    {
        using (Harness h = VirtualList("49222"))
        {
            h.Run("send LoadARModel Doll_Fox");
            // Single mode hides the list and shows the guide on the first load only.
            Assert.False(Active("ModelList"));
            Assert.True(Active("Doll_Fox(Clone)"));
            Assert.True(Active("guide(Clone)"));
            h.Run("click CaptureScreen");
            JsonData photo = Photo(h);
            Assert.Equal(0, (int)photo["id"]);
            // After the guide is closed, reloading the same model does not bring the guide back.
            h.Run("click Close", "send LoadARModel Doll_Fox");
            Assert.False(Active("guide(Clone)"));
            Assert.True(Active("Doll_Fox(Clone)"));
        }
    }

    [Fact]
    public void AModelTheCatalogLacksShowsTheFailureTip()
    {
        using (Harness h = new Harness())
        {
            // The default harness is in AR mode, so the AR viewer shows the failure tip and hides
            // the capture button.
            h.Run("send LoadARModel NoSuchModel");
            Assert.False(Active("ModelList"));
            Assert.Equal("加载模型失败", TipText());
            Assert.False(Active("CaptureScreen"));
            // Setting the mode field directly sends the next load to the virtual viewer, which
            // must fail the same way.
            GameDataManager.m_ARMode = ARMode.Virtual;
            h.Run("send LoadARModel NoSuchModel");
            Assert.True(Active("ARVituralManager"));
            Assert.Equal("加载模型失败", TipText());
            Assert.False(Active("CaptureScreen"));
        }
    }
}
