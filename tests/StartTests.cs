/*
 * Boot tests for the launch path. Each `Harness` starts the app, and `h.App.Native` records the
 * events sent to the native app in order, so the tests can assert exact sequences. `noAR`
 * simulates a phone without ARCore, which shows the ARCoreAlert, and `demo` opens the demo hub
 * instead of the center scene. A second `Harness` built on the same `data` directory acts as the
 * next launch, so tests that use one can check which answers were persisted. `NativeCommandTests`
 * drives native messages and demo buttons and asserts which scene they open.
 */
using System;
using System.IO;
using UnityEngine;
using Xunit;

public class StartTests
{
    [Fact]
    public void StartsIntoCenterSceneAndTellsTheNativeApp()
    {
        // A default harness has ARCore available, so the alert stays hidden and "ARReady" follows
        // "UnityLoaded" straight away.
        using (Harness h = new Harness())
        {
            Assert.Equal(new[] { "UnityLoaded", "ARReady" }, h.App.Native);
            Assert.Equal(ARMode.Real, GameDataManager.m_ARMode);
            GameObject mg = Harness.Find("MG");
            Assert.NotNull(mg.GetComponent<NativeBridge>());
            // The MG object carries the `NativeBridge` and must survive scene loads, so
            // `Host.IsKept` has to be true for it.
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
            // The demo path sets the UID to "49222" on its own, without any `Init` message.
            Assert.Equal("49222", GameDataManager.UID);
            Assert.Empty(h.App.Native);
        }
    }

    /// <summary>
    /// A unique temp directory per test keeps one test's persisted alert answers from reaching
    /// another test's next launch.
    /// </summary>
    static string TempData() { return Path.Combine(Path.GetTempPath(), "arapp-test-" + Guid.NewGuid().ToString("N")); }

    [Fact]
    public void WithoutARCoreTheAlertAsksAndCancelGoesVirtualAndAsksAgainNextTime()
    {
        string data = TempData();
        using (Harness h = new Harness(noAR: true, data: data))
        {
            // Without ARCore the loading screen is hidden instead of reporting "ARReady", which is
            // held back until the alert is answered.
            Assert.Equal(new[] { "UnityLoaded", "HideLoading" }, h.App.Native);
            Assert.NotNull(Harness.Find("ARCoreAlert"));
            h.Run("click CancleDownLoad");
            // Index 2 is the first event after the two boot events, so cancelling is what produces
            // "ARReady".
            Assert.Equal("ARReady", h.App.Native[2]);
            Assert.Equal(ARMode.Virtual, GameDataManager.m_ARMode);
            Assert.Null(Harness.Find("ARCoreAlert"));
        }
        // A plain cancel is not remembered, so the next launch on the same data shows the alert
        // again.
        using (Harness h = new Harness(noAR: true, data: data))
            Assert.NotNull(Harness.Find("ARCoreAlert"));
        Directory.Delete(data, true);
    }

    /// <summary>
    /// With NoTips ticked, each button sends its own event, and the next start skips the alert and
    /// goes straight to virtual mode.
    /// </summary>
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
            // NoTips toggles, so two clicks leave it unticked and the cancel that follows is not
            // remembered.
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
            // Cancelling first puts the app in virtual mode, so LoadARHall shows the ConfirmBox
            // instead of the box scene.
            h.Run("click CancleDownLoad", "send LoadARHall");
            Assert.NotNull(Harness.Find("ConfirmBox"));
            h.Run("click BackTo");
            Assert.Null(Harness.Find("ConfirmBox"));
            Assert.Equal("UnityExit", h.App.Native[h.App.Native.Count - 1]);
            // Leaving Unity drops the frame rate to 1, and the "Resume" message restores it to 30.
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
            // Every native call now throws, so the ARCore check that "scene CenterScene" runs
            // fails inside its try.
            Host.NativeCall = (cls, method, args) => throw new InvalidOperationException("native app gone");
            h.Run("ar yes", "scene CenterScene");
            Assert.Contains("ERROR Exception : native app gone", h.App.Logs);
            // After a failed check the app counts ARCore as finished, so it stops asking, and the
            // Loading object is removed anyway.
            Assert.True(GameDataManager.IsFinishARCore());
            Assert.Null(Harness.Find("Loading"));
        }
    }
}

public class NativeCommandTests
{
    /// <summary>
    /// Each row gives ARCore availability, a native command, the expected scene, the ShowType and
    /// the model name. ShowType 1 is the list and 0 is a single named model. Rows with -1 open
    /// scenes whose ShowType is not checked.
    /// </summary>
    [Theory]
    [InlineData(false, "send LoadARScene", "ARShowScene", 1, null)]
    [InlineData(false, "send LoadARModel Doll_Bear", "ARShowScene", 0, "Doll_Bear")]
    [InlineData(true, "send LoadARScene", "ARVituralScene", 1, null)]
    [InlineData(true, "send LoadARModel Doll_Bear", "ARVituralScene", 0, "Doll_Bear")]
    [InlineData(false, "send LoadARHall", "ARShowBoxScene", -1, null)]
    [InlineData(false, "send LoadModelShow Doll_Cat", "TestModel", -1, "Doll_Cat")]
    public void NativeMessagesOpenTheSceneOfTheARMode(bool noAR, string command, string scene, int showType, string model)
    {
        using (Harness h = new Harness(noAR: noAR))
        {
            h.Run("click CancleDownLoad", "send Init 49222", command);
            Assert.Equal("49222", GameDataManager.UID);
            Assert.Equal(scene, Host.CurrentScene);
            if (scene == "ARShowScene") Assert.Equal(showType, ARShowSceneManager.ShowType);
            if (scene == "ARVituralScene") Assert.Equal(showType, ARVituralManager.ShowType);
            // A model name is checked only for single-model rows, against the manager of whichever
            // viewer scene opened.
            if (showType == 0) Assert.Equal(model, scene == "ARShowScene" ? ARShowSceneManager.ShowModelName : ARVituralManager.ShowModelName);
            if (scene == "TestModel") Assert.Equal(model, LoadModelTestMG.ShowModelName);
        }
    }

    [Fact]
    public void TheDemoHubButtonsOpenTheirScenes()
    {
        using (Harness h = new Harness(demo: true))
        {
            // Each row pairs a hub button with the scene it opens. The loop goes back to DemoScene
            // after each click so the next button exists.
            string[,] buttons =
            {
                { "LoadVituralScene", "ARShowScene" }, { "LoadScene", "ARShowScene" }, { "LoadSingleARScene", "ARShowScene" },
                { "LoadARBoxScene", "ARShowBoxScene" }, { "LoadTestScene", "TestModel" }, { "LoadModelShowScene", "TestModel" },
                { "LoadOtherBox", "AROtherBoxScene" }
            };
            for (int i = 0; i < buttons.GetLength(0); i++)
            {
                h.Run("click " + buttons[i, 0]);
                Assert.Equal(buttons[i, 1], Host.CurrentScene);
                h.Run("scene DemoScene");
            }
            // The LoadOtherBox button also sets `AROtherBoxScene.UUID` to "10001".
            Assert.Equal("10001", AROtherBoxScene.UUID);
            // Setting the finished flag first lets the test prove that Clear resets it.
            GameDataManager.FinishARCore();
            h.Run("click Clear");
            Assert.False(GameDataManager.IsFinishARCore());
            Assert.Empty(h.App.Native);
        }
    }
}
