using UnityEngine;
using Xunit;

public class StartTests
{
    [Fact]
    public void StartsIntoCenterSceneAndTellsTheNativeApp()
    {
        using (Harness h = new Harness())
        {
            Assert.Equal(new[] { "UnityLoaded", "ARReady" }, h.App.Native);
            GameObject mg = Harness.Find("MG");
            Assert.NotNull(mg.GetComponent<NativeBridge>());
            Assert.True(Host.IsKept(mg));
            Assert.NotNull(Harness.Find("LoadARCenterScene"));
            Assert.Null(Harness.Find("Entrance"));
            Assert.Contains("Canvas", App.Tree(null));
        }
    }

    [Fact]
    public void DemoOpensTheHubAndSendsNothing()
    {
        using (Harness h = new Harness(demo: true))
        {
            Assert.NotNull(Harness.Find("HomeSceneManger"));
            Assert.Equal("49222", GameDataManager.UID);
            Assert.Empty(h.App.Native);
        }
    }
}
