/*
 * Runs the start-up flow end to end. ServeGame fills the server with config, events and images,
 * StartGame builds the scene at a screen size, and the tests pump frames until the log or the
 * screens show the expected state. They cover the first screen with banners and carousel,
 * maintenance and config errors, and the version check per platform. They also cover the carousel
 * layout on a 4:3 screen and the Example program, run twice as its own process to show that its
 * page is saved.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class StartTests : GameTest
{
    [Fact]
    public void StartRunsTheChecksAndServicesAndShowsB1()
    {
        ServeGame(TwoEvents);
        StartGame();
        var carousel = CharactersScrollViewScript.instance;
        // Waits for two config answers, one database init, four banners from the two events, and
        // every carousel image loaded.
        RunUntil(() => Program.Banners().Length == 4 && carousel.rawImages.All(i => i.texture != null)
            && Count("GameConfig Get Success") == 2 && Count("FirebaseManager Init: Completed") == 1);
        Assert.Equal(1, Count("OnInitialized: PASS"));
        Assert.True(GameControllerScript.instance.screenB1.activeSelf);
        foreach (var banner in Program.Banners())
        {
            banner.GetComponent<Button>().onClick.Invoke();
        }
        // Each line loses the 26 characters of its BannerEventClicked title: prefix, and the four
        // banners alternate between the two events' titles.
        Assert.Equal("A B A B", string.Join(" ", log.ToString().Split('\n').Where(l => l.StartsWith("BannerEventClicked title: ")).Select(l => l.Substring(26).Trim())));
    }

    [Fact]
    public void MaintenanceShowsScreenGAndAnErrorLeavesThePlayer()
    {
        ServeGame("null");
        // With no config served, both config requests log an error yet the player stays on screen
        // B1. A later maintain answer then moves them to screen G.
        File.Delete(Path.Combine(serverFolder, "api/game_config"));
        StartGame();
        RunUntil(() => Count("GameConfig Get Error") == 2);
        Assert.True(GameControllerScript.instance.screenB1.activeSelf);
        Serve("api/game_config", "{\"maintain\":true}");
        GameConfig.instance.CheckIsMaintain(GameControllerScript.instance);
        RunUntil(() => GameControllerScript.instance.screenG.activeSelf);
        Assert.False(GameControllerScript.instance.screenB1.activeSelf);
    }

    [Fact]
    public void AHigherVersionOnTheServerShowsTheUpdateScreen()
    {
        ServeGame("null");
        StartGame();
        RunUntil(() => Count("GameConfig Get Success") == 2);
        var controller = GameControllerScript.instance;
        // Hides the update screen and notes the successes so far, so that waiting for one more
        // success means this answer was handled before the screen is checked.
        void Check(RuntimePlatform platform, string ios, string android, bool update)
        {
            Application.platform = platform;
            Serve("api/game_config", "{\"iosCurrentVersion\":\"" + ios + "\",\"androidCurrentVersion\":\"" + android + "\"}");
            controller.screenA1a.SetActive(false);
            int answers = Count("GameConfig Get Success");
            GameConfig.instance.CompareVersion(controller);
            RunUntil(() => Count("GameConfig Get Success") > answers);
            Assert.Equal(update, controller.screenA1a.activeSelf);
        }
        // iPhone looks only at iosCurrentVersion and Android only at androidCurrentVersion. Other
        // platforms update when either is higher, so on Linux 0.2.0 for iOS with 0.1.0 for Android
        // still updates, while 0.1.0 against 0.0.9 does not.
        Check(RuntimePlatform.IPhonePlayer, "0.1.1", "0.1.0", true);
        Check(RuntimePlatform.IPhonePlayer, "0.1.0", "0.2.0", false);
        Check(RuntimePlatform.Android, "0.1.0", "0.1.1", true);
        Check(RuntimePlatform.Android, "1.0.0", "0.1.0", false);
        Check(RuntimePlatform.LinuxPlayer, "0.1.0", "0.1.1", true);
        Check(RuntimePlatform.LinuxPlayer, "0.2.0", "0.1.0", true);
        Check(RuntimePlatform.LinuxPlayer, "0.0.9", "0.1.0", false);
    }

    [Fact]
    public void AFourToThreeScreenPadsTheCarouselAndWidensItsImages()
    {
        ServeGame("null");
        StartGame(1536, 2048);
        // One frame lets the layout respond to the screen size before it is measured.
        Engine.RunFrame(1 / 60f);
        var carousel = CharactersScrollViewScript.instance;
        Assert.Equal(320, carousel.charactersScrollContent.GetComponent<HorizontalLayoutGroup>().padding.top);
        // The canvas matches the height: 2048 / 1920 of the reference, so 1536 wide is 1440 on it.
        Assert.All(carousel.rawImages, i => Assert.Equal(1440, i.rectTransform.sizeDelta.x, 2));
    }

    [Fact]
    public void TheExampleStartsOnB1AndComesBackOnTheSavedPage()
    {
        ServeGame(TwoEvents);
        var home = Directory.CreateTempSubdirectory().FullName;
        // XDG_DATA_HOME points the program's saved data at this home, so the second run, given no
        // input, starts on the page the first run reached.
        var lines = RunExample(home, "next\n");
        // The first line is the state before any input and the second the state after next. The
        // banner figures are checked only by their leading digits.
        Assert.Matches(@"^screen B1 \| page 1 \| banners 3\d\d 11\d\d 19\d\d 27\d\d \| notification -$", lines[0]);
        Assert.StartsWith("screen B1 | page 2 |", lines[1]);
        Assert.StartsWith("screen B1 | page 2 |", RunExample(home, "")[0]);
    }

    static string[] RunExample(string dataHome, string input)
    {
        var start = new ProcessStartInfo("dotnet", "Example.dll")
        {
            WorkingDirectory = AppContext.BaseDirectory,
            RedirectStandardInput = true,
            RedirectStandardOutput = true,
            RedirectStandardError = true
        };
        start.Environment["XDG_DATA_HOME"] = dataHome;
        // Standard error is drained in the background and input is closed before standard output
        // is read to its end. This keeps the program from blocking on a full pipe or waiting for
        // more input, and empty lines are dropped.
        using (var process = Process.Start(start))
        {
            process.BeginErrorReadLine();
            process.StandardInput.Write(input);
            process.StandardInput.Close();
            var output = process.StandardOutput.ReadToEnd();
            process.WaitForExit();
            return output.Split('\n', StringSplitOptions.RemoveEmptyEntries);
        }
    }
}
