using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>
/// Tests of visiting another hall, the model viewer, the camera scene and the JSON examples.
/// </summary>
public class OtherTests
{
    static Transform T(string path) { return Harness.Find(path).transform; }
    static string Child(string path) { Transform t = T(path); return t.childCount == 0 ? null : t.GetChild(0).name; }

    [Fact]
    public void VisitPlacesTheHallWithTheDollsTheViewerAlsoHas()
    {
        using (Harness h = new Harness(demo: true))
        {
            h.Run("click LoadOtherBox", "tap 540 900");
            // In demo mode the tap at 540 900 puts the visited hall more than 3 m ahead.
            Assert.True(T("BOX(Clone)").position.z > 3);
            Assert.Equal("Doll_Bear", T("BOX(Clone)/pos_1").GetChild(0).GetChild(0).name);
            Assert.Equal(0, T("BOX(Clone)/pos_3").childCount); // Doll_Fox is not in 49222's collection
            Assert.Equal("Wall_Brick", T("BOX(Clone)/wall").GetComponent<Renderer>().material.name);
            Assert.Equal("Ceiling_Star", T("BOX(Clone)/ceiling").GetComponent<Renderer>().material.name);
            Assert.Equal("Pillars_Gold", Child("BOX(Clone)/pillars_root"));
            Assert.Equal(1, T("BOX(Clone)/pillars_root").childCount);
            // ReFind also works on a visited hall. The tap afterwards and Back return to the home
            // scene.
            h.Run("click ReFind");
            Assert.Null(Harness.Find("BOX(Clone)"));
            h.Run("tap 540 700", "click Back");
            Assert.NotNull(Harness.Find("HomeSceneManger"));
        }
    }

    [Fact]
    public void HallDoorsOpenNearTheDoorAndCloseAway()
    {
        using (Harness h = new Harness(demo: true))
        {
            // In the visited hall the doors open with the camera at z 1.5 and close at z -2.
            h.Run("click LoadOtherBox", "tap 540 900", "wait 1");
            Assert.Equal(0f, T("BOX(Clone)/left_door").localPosition.x);
            h.Run("camera 0 1.5 1.5", "wait 1");
            Assert.Equal(0.75f, T("BOX(Clone)/left_door").localPosition.x, 3);
            Assert.Equal(-0.75f, T("BOX(Clone)/right_door").localPosition.x, 3);
            h.Run("camera 0 1.5 -2", "wait 1");
            Assert.Equal(0f, T("BOX(Clone)/right_door").localPosition.x);
        }
    }

    [Fact]
    public void HallWithNothingSavedKeepsTheDefaultParts()
    {
        using (Harness h = new Harness(demo: true))
        {
            // User 30003 has nothing saved, so the hall keeps the default wall, pillars and empty
            // cells, and the app logs that.
            SceneMG.LoadOtherARBox("30003");
            h.Run("wait 1", "tap 540 900");
            Assert.Contains("[AROtherBoxScene] ParseConfigData 没有设置数据", h.App.Logs);
            Assert.Equal("Wall_defult", T("BOX(Clone)/wall").GetComponent<Renderer>().material.name);
            Assert.Equal("Pillars_defult", Child("BOX(Clone)/pillars_root"));
            Assert.Equal(0, T("BOX(Clone)/pos_1").childCount);
        }
    }

    [Fact]
    public void TwoOfTheSameDollStandInTheirTwoCells()
    {
        using (Harness h = new Harness(demo: true))
        {
            // The viewer is user 20002, since a visited hall shows only the dolls the viewer also
            // owns.
            h.Run("send Init 20002");
            SceneMG.LoadOtherARBox("20002");
            h.Run("wait 1", "tap 540 900");
            Assert.Equal("Doll_Bear", T("BOX(Clone)/pos_1").GetChild(0).GetChild(0).name);
            Assert.Equal("Doll_Bear", T("BOX(Clone)/pos_2").GetChild(0).GetChild(0).name);
        }
    }

    [Fact]
    public void RepliesThatAreNoJSONEndTheLoadingWithTheDefaultHall()
    {
        using (Harness h = new Harness(demo: true))
        using (PageServer page = new PageServer())
        {
            // The collection request gets an HTML page. The parse error ends the loading and shows
            // its tip.
            AppConst.HttpPre = page.BaseUrl;    // the viewer's collection
            SceneMG.LoadOtherARBox("10001");
            h.Run("wait 1");
            Assert.Null(Harness.Find("Loading"));
            Assert.Equal("解析数据异常", Harness.Find("TipInfo/Info").GetComponent<Text>().text);

            AppConst.HttpPre = h.App.Server.BaseUrl;
            // Only the visited hall's requests get the page now. Loading still ends, and the hall
            // keeps its defaults.
            AppConst.ConfigHttpPre = page.BaseUrl;  // the visited hall
            SceneMG.LoadOtherARBox("10001");
            h.Run("wait 1", "tap 540 900");
            Assert.Null(Harness.Find("Loading"));
            Assert.Equal("Wall_defult", T("BOX(Clone)/wall").GetComponent<Renderer>().material.name);
            Assert.Equal(0, T("BOX(Clone)/pos_1").childCount);
        }
    }

    [Fact]
    public void ModelShowLoadsTheModelAndAnotherByName()
    {
        using (Harness h = new Harness())
        {
            h.Run("send LoadModelShow Doll_Cat");
            Assert.Contains("HideLoading", h.App.Native);
            Assert.NotNull(Harness.Find("Bg").GetComponent<RawImage>().texture);
            Assert.Equal("Doll_Cat(Clone)", Child("ModelParent"));
            // Close dismisses the guide, and the drag then turns the model.
            h.Run("click Close", "drag 300 500 700 500");
            Assert.NotEqual(Quaternion.identity, T("ModelParent").GetChild(0).localRotation);
            h.Run("type InputField Doll_Fox", "click LoadModel");
            Assert.Equal("Doll_Fox(Clone)", Child("ModelParent"));
            Assert.Equal(1, T("ModelParent").childCount);
            // A name that fails to load shows the tip and keeps the model already shown.
            h.Run("type InputField Doll_None", "click LoadModel");
            Assert.Equal("加载模型失败", Harness.Find("Canvas/TipInfo/Info").GetComponent<Text>().text);
            Assert.Equal("Doll_Fox(Clone)", Child("ModelParent"));
        }
    }

    [Fact]
    public void ModelShowGuideOnlyUntilClosed()
    {
        using (Harness h = new Harness())
        {
            h.Run("send LoadModelShow Doll_Cat");
            Assert.NotNull(Harness.Find("guide(Clone)"));
            // Once closed, the guide does not come back for later models.
            h.Run("click Close", "send LoadModelShow Doll_Bear");
            Assert.Null(Harness.Find("guide(Clone)"));
        }
    }

    [Fact]
    public void EditorCameraShowsTheBackCameraOnAQuadAndSwitches()
    {
        using (Harness h = new Harness(platform: RuntimePlatform.LinuxEditor))
        {
            h.Run("scene CameraScene");
            Assert.NotNull(Harness.Find("CamShot").GetComponent<CameraInPC>());
            Transform quad = T("Main Camera/Quad");
            Assert.Equal(new Vector3(0, 0, 500), quad.localPosition);
            // 102.64 / 57.74 ≈ 1.778, so the quad has a 16:9 shape at distance 500.
            Assert.Equal(102.64f, quad.localScale.x, 2);
            Assert.Equal(57.74f, quad.localScale.z, 2);
            Assert.Equal("Back Camera", Harness.Find("CamShot").GetComponent<CamShot>().Texture().deviceName);
            // The switch stops the back camera and replaces the quad rather than adding a second
            // one.
            h.Run("click ChangeCam", "wait 1");
            Assert.Equal("Front Camera", Harness.Find("CamShot").GetComponent<CamShot>().Texture().deviceName);
            Assert.Single(T("Main Camera").Cast<Transform>(), t => t.name == "Quad");
            Assert.Contains("[WebCam] Stop Back Camera", h.App.Logs);
        }
    }

    [Fact]
    public void PhoneCameraSitsAtTheVerticalDistanceAndMirrorsTheFrontOne()
    {
        using (Harness h = new Harness())
        {
            h.Run("scene CameraScene");
            Assert.NotNull(Harness.Find("CamShot").GetComponent<CameraInMobile>());
            // 888.89 = 500 × 16/9, while the quad's height stays 57.74.
            Assert.Equal(888.89f, T("Main Camera/Quad").localPosition.z, 1);
            Assert.Equal(57.74f, T("Main Camera/Quad").localScale.z, 2);
            h.Run("click ChangeCam", "wait 1");
            // The front camera image is mirrored by a negative x scale.
            Assert.Equal(-102.64f, T("Main Camera/Quad").localScale.x, 2);
        }
    }

    [Fact]
    public void NoCameraLogsAndShowsNothing()
    {
        using (Harness h = new Harness())
        {
            // The camera list is emptied before the scene loads, so the scene finds no camera at
            // start.
            Host.WebCams = new List<WebCamDevice>();
            h.Run("scene CameraScene", "wait 1");
            Assert.Contains("ERROR Not Support Camera.", h.App.Logs);
            Assert.Null(Harness.Find("Main Camera/Quad"));
        }
    }

    [Fact]
    public void JsonExampleWritesAndReadsBothFiles()
    {
        using (Harness h = new Harness())
        {
            h.Run("scene JsonScene", "click LoadFromJson");
            Text text = Harness.Find("lb_text").GetComponent<Text>();
            // Loading before any file exists shows a prompt and does not throw.
            Assert.Equal("Please create json first", text.text);
            h.Run("click CreateStringJson", "click LoadFromJson");
            // Files are written under the harness's data folder, not the project.
            Assert.True(File.Exists(Path.Combine(h.Data, "Assets/LitJson/Example/CreateJson/example.json")));
            Assert.Contains("int value is :2222;", text.text);
            Assert.Contains("the list count is 4List[0] is this is list\tList[1] is Monday", text.text);
            Assert.Contains("Tursday is :two\n", text.text);
            h.Run("click CreateJsonByClass", "click LoadJsonFromClass");
            Assert.Equal("{\"str\":\"str\",\"int_num\":2222,\"m_list\":[1,2,3,4]}",
                File.ReadAllText(Path.Combine(h.Data, "Assets/LitJson/Example/CreateJson/class.json")).Trim());
            Assert.Equal("class  is {\"str\":\"str\",\"int_num\":2222,\"m_list\":[1,2,3,4]}", text.text);
        }
    }

    [Fact]
    public void JSONObjectRoundTripsObjectsArraysAndDictionaries()
    {
        JSONObject o = new JSONObject(JSONObject.Type.OBJECT);
        o.AddField("s", "text");
        o.AddField("i", 7);
        o.AddField("d", 1.5);
        JSONObject list = new JSONObject(JSONObject.Type.ARRAY);
        list.Add(new JSONObject("Monday"));
        list.Add(new JSONObject(2));
        o.AddField("list", list);
        o.AddField("dict", new JSONObject(new Dictionary<string, string> { { "a", "one" }, { "b", "two" } }));
        o.AddField("digits", "2222");
        // AddField on an array with only a name adds a string element, as the later check on
        // list[2] shows.
        list.AddField("true");

        JSONObject back = new JSONObject(o.ToString());
        Assert.Equal("text", back["s"].str);
        // Integers come back as long in l, and fractional numbers come back in n.
        Assert.Equal(7L, back["i"].l);
        Assert.Equal(1.5, back["d"].n);
        Assert.Equal(3, back["list"].list.Count);
        Assert.Equal("Monday", back["list"][0].str);
        Assert.Equal(2L, back["list"][1].l);
        Assert.Equal(new[] { "a", "b" }, back["dict"].keys.ToArray());
        Assert.Equal("two", back["dict"].ToDictionary()["b"].str);
        // A string of digits stays a string and is not turned into a number.
        Assert.Equal("2222", back["digits"].str);
        Assert.Equal("true", back["list"][2].str);

        // The copy is deep. Adding to its fields or lists leaves the original unchanged.
        JSONObject copy = back.Copy();
        copy.AddField("s", "changed");
        copy["list"].Add(new JSONObject(3));
        Assert.Equal("text", back["s"].str);
        Assert.Equal(3, back["list"].list.Count);
    }

    [Fact]
    public void JSONObjectMissingFieldIsNotThere()
    {
        JSONObject o = new JSONObject("{\"s\":\"x\"}");
        Assert.False(o.HasField("missing"));
        // The indexer returns null for a missing field and does not throw.
        Assert.Null(o["missing"]);
    }
}
