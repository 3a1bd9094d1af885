/*
 * Exercises FileHelper against the shared local server. It covers batch downloads into the device
 * folder, and image, texture and sound downloads that fall back to the cached copy once the server
 * copy is gone. It also covers the loaders that read those cached files directly, and the check
 * that compares a cached file's write time with the server's metadata. Each test fills the server
 * folder with Serve, starts a callback-based call, then pumps engine frames until the callback has
 * answered.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using UnityEngine;
using Xunit;

public class FileHelperTests : GameTest
{
    readonly FileHelper helper = new FileHelper();

    [Fact]
    public void DownloadFilesReportsOnce()
    {
        Serve("files/a.txt", "a");
        Serve("files/b.txt", "b");
        // Starts one batch for the given names under files/ and waits for its first report. It
        // then runs 20 more frames so that a repeated report would also land in the list, which
        // means every assertion on a one-item list proves a single report.
        List<bool> Download(params string[] names)
        {
            var reports = new List<bool>();
            helper.DownloadFiles(new List<string>(Array.ConvertAll(names, n => Constants.HOST + "/files/" + n)), context, (ok, message) => reports.Add(ok));
            RunUntil(() => reports.Count > 0);
            for (int i = 0; i < 20; i++)
            {
                Engine.RunFrame(1 / 60f);
                Thread.Sleep(5);
            }
            return reports;
        }
        Assert.Equal(new[] { true }, Download("a.txt", "b.txt"));
        Assert.Equal("b", File.ReadAllText(Path.Combine(deviceFolder, "b.txt")));
        // One missing name makes the batch report false, once, and a batch with no names reports
        // true.
        Assert.Equal(new[] { false }, Download("a.txt", "missing.txt"));
        Assert.Equal(new[] { true }, Download());

        // A file that can't be written on the device fails the batch too.
        var blocked = Path.Combine(deviceFolder, "a.txt");
        // A directory with the cached file's name makes the write fail. The test constructor
        // deletes only files, so the directory is removed at the end.
        File.Delete(blocked);
        Directory.CreateDirectory(blocked);
        Assert.Equal(new[] { false }, Download("a.txt"));
        Directory.Delete(blocked);
    }

    [Fact]
    public void ImagesTexturesAndSoundsAreDownloadedAndCachedThenLoaded()
    {
        Serve("media/sprite.png", Png(4, 2));
        Serve("media/texture.png", Png(3, 2));
        Serve("media/se.ogg", File.ReadAllBytes(Path.Combine(AppContext.BaseDirectory, "Resources/Sounds/se_buttun_02.ogg")));
        Serve("media/text.ogg", "not a sound");
        Sprite Sprite() => Await<Sprite>(done => helper.DownLoadImageAndSaveOrGetIfExist(context, Constants.HOST + "/media/sprite.png", done));
        Texture Texture() => Await<Texture>(done => helper.DownLoadImageAndSaveOrGetTextureIfExist(context, Constants.HOST + "/media/texture.png", done));
        AudioClip Sound(string name) => Await<AudioClip>(done => helper.DownLoadAudioClipAndSaveOrGetAudioClipIfExist(context, Constants.HOST + "/media/" + name, done));
        void Check()
        {
            Assert.Equal((4, 2), (Sprite().texture.width, Sprite().texture.height));
            Assert.Equal(3, Texture().width);
            // The clip is named after the served file without its extension, not after the bundled
            // file it was copied from.
            Assert.Equal("se", Sound("se.ogg").name);
        }
        Check();
        Assert.Null(Sound("text.ogg"));
        // With the server copies gone, this second round can only pass from the files already
        // cached on the device.
        Directory.Delete(Path.Combine(serverFolder, "media"), true);
        Check();
        Assert.Equal(2, Count("LoadImage : "));

        var cached = (string name) => Path.Combine(deviceFolder, name);
        Assert.Equal(4, helper.LoadSprite(cached("sprite.png")).texture.width);
        Assert.Null(helper.LoadSprite(cached("none.png")));
        // The loaders read any cached image: the texture download loads as a sprite here and the
        // sprite download as a texture below, and a missing path gives null.
        Assert.Equal(3, Await<Sprite>(done => helper.LoadSpriteAsyn(context, cached("texture.png"), done)).texture.width);
        Assert.Equal(4, Await<Texture>(done => helper.LoadTextureAsyn(context, cached("sprite.png"), done)).width);
        Assert.Null(Await<Texture>(done => helper.LoadTextureAsyn(context, cached("none.png"), done)));
        Assert.Equal("se", Await<AudioClip>(done => helper.LoadAudio(context, cached("se.ogg"), done)).name);
        Assert.Equal("se", Await<AudioClip>(done => helper.LoadAudioAsynStream(context, cached("se.ogg"), done)).name);
        Assert.Null(Await<AudioClip>(done => helper.LoadAudioAsynStream(context, cached("none.ogg"), done)));
    }

    [Fact]
    public void AFileIsUpdatedOnTheServerOnlyWhenTheServersIsNewer()
    {
        var path = Path.Combine(deviceFolder, "bg.png");
        File.WriteAllText(path, "");
        File.SetLastWriteTimeUtc(path, new DateTime(2020, 1, 1, 0, 0, 0, DateTimeKind.Utc));
        // The assertions treat this value as equal to the write time set above. Metadata one unit
        // later therefore counts as newer, an equal value does not, and a name absent from the
        // metadata is never reported as updated.
        double local = 1577836800000;
        var metaData = new Dictionary<string, FileMetaData> { ["bg.png"] = new FileMetaData { lastModified = local + 1 } };
        Assert.True(FileHelper.CheckIsFileUpdatedOnServer(path, "bg.png", metaData));
        metaData["bg.png"].lastModified = local;
        Assert.False(FileHelper.CheckIsFileUpdatedOnServer(path, "bg.png", metaData));
        Assert.False(FileHelper.CheckIsFileUpdatedOnServer(path, "other.png", metaData));
    }
}
