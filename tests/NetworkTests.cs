using System.IO;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class NetworkTests
{
    static IconCtrl Icon(string url)
    {
        // Each icon is a new 64×64 rect under the Canvas, loading as soon as it is created.
        IconCtrl icon = Ui.Rect("Icon", Harness.Find("Canvas").transform, 100, 100, 64, 64).AddComponent<IconCtrl>();
        icon.LoadIconByUrl(url);
        return icon;
    }

    [Fact]
    public void AnIconIsDownloadedOnceThenReadFromItsFile()
    {
        using (Harness h = new Harness())
        {
            string url = h.App.Server.BaseUrl + "img/rabbit.png";
            IconCtrl first = Icon(url);
            h.Run("wait 0.2");
            Texture tex = first.GetComponent<RawImage>().texture;
            Assert.Equal(64, tex.width);
            // The first load downloads the image and writes exactly one file under textures.
            Assert.Single(Directory.GetFiles(Path.Combine(h.Data, "textures")));

            IconCtrl second = Icon(url);
            // The second icon has its texture before any wait, read from that file. Only one GET
            // appears in the log.
            Assert.Equal(64, second.GetComponent<RawImage>().texture.width);
            h.Run("wait 0.2");
            Assert.Single(h.App.Logs, l => l.Contains("GET " + url));
        }
    }

    [Fact]
    public void AnIconThatFailsLogsItsDownloadError()
    {
        using (Harness h = new Harness())
        {
            string url = h.App.Server.BaseUrl + "img/nothing.png";
            IconCtrl icon = Icon(url);
            h.Run("wait 0.2");
            Assert.Null(icon.GetComponent<RawImage>().texture);
            Assert.Contains("ERROR " + url + " download error : HTTP/1.1 404 Not Found", h.App.Logs);
            // A failed download leaves no texture folder behind.
            Assert.False(Directory.Exists(Path.Combine(h.Data, "textures")));
        }
    }
}

public class ModelListRequestTests
{
    static string Tip() { return Harness.Find("TipInfo").transform.Find("Info").GetComponent<UnityEngine.UI.Text>().text; }

    [Fact]
    public void AReplyWhoseCodeIsNot100ShowsTheRequestError()
    {
        using (Harness h = new Harness())
        {
            // User "nobody" gets a reply whose code is not 100. The scene still opens with zero
            // models.
            h.Run("send Init nobody", "send LoadARScene");
            Assert.Equal("网络请求异常", Tip());
            Assert.Contains("[DataAnalysis] SceneEnter scene:AR玩偶场景 modelCount:0", h.App.Logs);
        }
    }

    [Fact]
    public void AnUnreachableServerShowsTheNetworkErrorAndRecordsNoNet()
    {
        using (Harness h = new Harness(noServer: true))
        {
            h.Run("send Init 49222", "send LoadARScene");
            Assert.Equal("网络请求错误", Tip());
            Assert.Equal(0, Harness.Find("ScrollView").GetComponent<UnityEngine.UI.ScrollRect>().content.childCount);
            h.Run("click Back");
            // With no server, the exit record carries net:NO and zero models.
            Assert.Contains(h.App.Logs, l => l.StartsWith("[DataAnalysis] SceneExist scene:AR玩偶场景 modelCount:0 reason:用户退出 net:NO"));
        }
    }
}
