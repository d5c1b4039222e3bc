using System;
using System.IO;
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
            Assert.Equal(ARMode.Real, GameDataManager.m_ARMode);
            GameObject mg = Harness.Find("MG");
            Assert.NotNull(mg.GetComponent<NativeBridge>());
            Assert.True(Host.IsKept(mg));
            Assert.NotNull(Harness.Find("LoadARCenterScene"));
            Assert.Null(Harness.Find("Entrance"));
            Assert.False(Harness.Find("Canvas").transform.Find("ARCoreAlert").gameObject.activeSelf);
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

    static string TempData() { return Path.Combine(Path.GetTempPath(), "arapp-test-" + Guid.NewGuid().ToString("N")); }

    [Fact]
    public void WithoutARCoreTheAlertAsksAndCancelGoesVirtualAndAsksAgainNextTime()
    {
        string data = TempData();
        using (Harness h = new Harness(noAR: true, data: data))
        {
            Assert.Equal(new[] { "UnityLoaded", "HideLoading" }, h.App.Native);
            Assert.NotNull(Harness.Find("ARCoreAlert"));
            h.Run("click CancleDownLoad");
            Assert.Equal("ARReady", h.App.Native[2]);
            Assert.Equal(ARMode.Virtual, GameDataManager.m_ARMode);
            Assert.Null(Harness.Find("ARCoreAlert"));
        }
        using (Harness h = new Harness(noAR: true, data: data))
            Assert.NotNull(Harness.Find("ARCoreAlert"));
        Directory.Delete(data, true);
    }

    [Theory]
    [InlineData("GoToDownloadAR", "InstallARCore")]
    [InlineData("CancleDownLoad", "ARReady")]
    public void NoTipsRemembersTheAnswerSoTheNextStartSkipsTheAlert(string button, string evt)
    {
        string data = TempData();
        using (Harness h = new Harness(noAR: true, data: data))
        {
            h.Run("click NoTips");
            Assert.NotNull(Harness.Find("NoTipsMark"));
            h.Run("click " + button);
            Assert.Equal(evt, h.App.Native[2]);
        }
        using (Harness h = new Harness(noAR: true, data: data))
        {
            Assert.Null(Harness.Find("ARCoreAlert"));
            Assert.Equal(new[] { "UnityLoaded", "ARReady" }, h.App.Native);
            Assert.Equal(ARMode.Virtual, GameDataManager.m_ARMode);
        }
        Directory.Delete(data, true);
    }

    [Fact]
    public void NoTipsClickedTwiceIsUndone()
    {
        string data = TempData();
        using (Harness h = new Harness(noAR: true, data: data))
        {
            h.Run("click NoTips", "click NoTips");
            Assert.Null(Harness.Find("NoTipsMark"));
            h.Run("click CancleDownLoad");
        }
        using (Harness h = new Harness(noAR: true, data: data))
            Assert.NotNull(Harness.Find("ARCoreAlert"));
        Directory.Delete(data, true);
    }

    [Fact]
    public void NativeSaysARCoreIsInstalledSoTheNextStartSkipsTheAlert()
    {
        string data = TempData();
        using (Harness h = new Harness(noAR: true, data: data))
            h.Run("send IsARInstall YES");
        using (Harness h = new Harness(noAR: true, data: data))
            Assert.Equal(new[] { "UnityLoaded", "ARReady" }, h.App.Native);
        Directory.Delete(data, true);
    }

    [Fact]
    public void TheHallInVirtualModeShowsTheConfirmBoxAndBackToLeavesUnity()
    {
        using (Harness h = new Harness(noAR: true))
        {
            h.Run("click CancleDownLoad", "send LoadARHall");
            Assert.NotNull(Harness.Find("ConfirmBox"));
            h.Run("click BackTo");
            Assert.Null(Harness.Find("ConfirmBox"));
            Assert.Equal("UnityExit", h.App.Native[h.App.Native.Count - 1]);
            Assert.Equal(1, Application.targetFrameRate);
            h.Run("send Resume");
            Assert.Equal(30, Application.targetFrameRate);
        }
    }

    [Fact]
    public void AnExceptionInTheCheckHidesTheLoadingAndStopsAsking()
    {
        using (Harness h = new Harness(noAR: true))
        {
            Host.NativeCall = (cls, method, args) => throw new InvalidOperationException("native app gone");
            h.Run("ar yes", "scene CenterScene");
            Assert.Contains("ERROR Exception : native app gone", h.App.Logs);
            Assert.True(GameDataManager.IsFinishARCore());
            Assert.Null(Harness.Find("Loading"));
        }
    }
}
