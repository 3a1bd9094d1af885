/*
 * Base class for every test, with parallel runs disabled because all tests share the same folders,
 * console and engine. Its static constructor creates a temporary root with server and device
 * folders once, points the app's persistent data path at the device folder and starts the game
 * server there at Constants.HOST. Each test's constructor captures standard error in log, clears
 * the engine, makes a fresh context object for coroutines, empties the device folder and resets
 * platform and store state, and Dispose restores standard error. The helpers serve files, build
 * the scene, and turn callback calls into return values by pumping frames.
 */
using System;
using System.IO;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Threading;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// One game server stand-in for all tests, on a folder they fill, and a device folder. Each test starts as
/// a new run of the app, with an empty scene and cache, and the log kept for it to read.
/// </summary>
public abstract class GameTest : IDisposable
{
    protected static readonly string serverFolder, deviceFolder;
    protected const string TwoEvents = "[{\"title\":\"A\",\"imageUrl\":\"/images/event.png\",\"sideStory\":\"s1\"},"
        + "{\"title\":\"B\",\"imageUrl\":\"/images/event.png\",\"link\":\"https://example.com/b\"}]";
    readonly TextWriter standardError = Console.Error;
    protected readonly StringWriter log = new StringWriter();
    protected readonly MonoBehaviour context;

    static GameTest()
    {
        var root = Directory.CreateTempSubdirectory("game-tests").FullName;
        serverFolder = Directory.CreateDirectory(Path.Combine(root, "server")).FullName;
        deviceFolder = Application.persistentDataPath = Directory.CreateDirectory(Path.Combine(root, "device")).FullName;
        GameServer.Start(serverFolder, Constants.HOST + "/");
    }

    protected GameTest()
    {
        // Everything the game writes to standard error is captured here, which is what Count
        // searches.
        Console.SetError(log);
        Engine.Clear();
        context = new GameObject("Context").AddComponent<MonoBehaviour>();
        // Only files are removed, so a test that leaves a directory here must delete it itself.
        foreach (var file in Directory.GetFiles(deviceFolder))
        {
            File.Delete(file);
        }
        Application.platform = RuntimePlatform.LinuxPlayer;
        // Clears the purchaser's static store controller so each test starts with the store
        // uninitialized until Purchaser.instance.Start runs.
        typeof(Purchaser).GetField("m_StoreController", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
    }

    public void Dispose() => Console.SetError(standardError);

    protected static void Serve(string name, object content)
    {
        var path = Path.Combine(serverFolder, name);
        Directory.CreateDirectory(Path.GetDirectoryName(path));
        // Bytes are written as they are; anything else is cast to string, so content of another
        // type throws.
        if (content is byte[] bytes)
        {
            File.WriteAllBytes(path, bytes);
        }
        else
        {
            File.WriteAllText(path, (string)content);
        }
    }

    protected static byte[] Png(int width, int height) => new Texture2D(width, height).EncodeToPNG();

    /// <summary>This build's config, the events, their image and the five backgrounds.</summary>
    protected static void ServeGame(string events)
    {
        Serve("api/game_config", "{\"maintain\":false,\"androidCurrentVersion\":\"0.1.0\",\"iosCurrentVersion\":\"0.1.0\"}");
        Serve("api/events", events);
        Serve("images/event.png", Png(16, 6));
        for (int i = 0; i < 5; i++)
        {
            Serve("images/chara_0" + i + ".png", Png(9, 16));
        }
    }

    protected static void StartGame(int width = 1080, int height = 1920)
    {
        Engine.Clear();
        Screen.width = width;
        Screen.height = height;
        Program.BuildScene();
    }

    protected static void RunUntil(Func<bool> done)
    {
        // Runs at most 600 frames of 1/60 s, which is ten seconds of game time, sleeping 5 ms
        // after each so background downloads and replies can progress. The final assertion fails
        // the test if the condition never held.
        for (int i = 0; i < 600 && !done(); i++)
        {
            Engine.RunFrame(1 / 60f);
            Thread.Sleep(5);
        }
        Assert.True(done());
    }

    protected static T Await<T>(Action<Action<T>> start)
    {
        bool done = false;
        T result = default;
        // The callback only stores the value, and RunUntil's assertion guarantees it was called
        // before the result is returned.
        start(r => { result = r; done = true; });
        RunUntil(() => done);
        return result;
    }

    protected (HttpError error, T result) Call<T>(Action<MonoBehaviour, Action<HttpError, T>> call) =>
        Await<(HttpError, T)>(done => call(context, (error, result) => done((error, result))));

    /// <summary>
    /// The text is escaped, so this counts literal, non-overlapping occurrences in everything
    /// logged since this test began.
    /// </summary>
    protected int Count(string text) => Regex.Matches(log.ToString(), Regex.Escape(text)).Count;
}
