/*
 * Checks the HTTP-backed data classes against the local server, each call made through Call, which
 * returns the callback's error together with its parsed result. A served body of null gives
 * neither error nor result. An unserved path gives a 404 error naming that path, and an
 * unreachable host gives a connection error. The last test listens on its own port to see which
 * headers Post sends.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using Newtonsoft.Json.Linq;
using UnityEngine;
using Xunit;

public class ServerTests : GameTest
{
    [Fact]
    public void CreateUserPostsItAndGetsTheServersUserOrItsError()
    {
        // Create posts the user, and the server stores the posted body at api/user, so that file
        // afterwards shows which password and device id were sent.
        var (error, user) = Call<User>((c, done) => new User("u1", "pw").Create(c, done));
        Assert.Null(error);
        Assert.Equal("u1", user.uid);
        var posted = JObject.Parse(File.ReadAllText(Path.Combine(serverFolder, "api/user")));
        Assert.Equal(("pw", Constants.UUID), ((string)posted["password"], (string)posted["deviceId"]));

        // A directory in place of that file makes the server answer 500, with a null user beside
        // the error. The directory is removed again so the path works for later calls.
        File.Delete(Path.Combine(serverFolder, "api/user"));
        Directory.CreateDirectory(Path.Combine(serverFolder, "api/user"));
        (error, user) = Call<User>((c, done) => new User("u1", "pw").Create(c, done));
        Directory.Delete(Path.Combine(serverFolder, "api/user"));
        Assert.Equal(500, error.httpCode);
        Assert.Null(user);
    }

    [Fact]
    public void MessagesTheLastOrAllAndNullForNoData()
    {
        Serve("api/message/last", "{\"_id\":\"m2\",\"title\":\"Hello\",\"isShowCheckbox\":true}");
        Serve("api/messages", "[{\"_id\":\"m1\"},{\"_id\":\"m2\"}]");
        var last = Call<Message>(Message.instance.Get).result;
        Assert.Equal(("Hello", true), (last.title, last.isShowCheckbox));
        Assert.Equal(new[] { "m1", "m2" }, Call<List<Message>>(Message.instance.List).result.Select(m => m._id));

        Serve("api/message/last", "null");
        // A body of null parses to no message and is not treated as an error either.
        Assert.Equal((null, null), Call<Message>(Message.instance.Get));
    }

    [Fact]
    public void SideStoriesListGetAndCGImagesByLine()
    {
        Serve("api/side_stories", "[{\"_id\":\"s1\",\"price\":240}]");
        Serve("api/side_story/s1", "{\"_id\":\"s1\",\"lines\":[{\"content\":\"Hi\"}],\"filesMetaData\":{\"bg.png\":{\"lastModified\":1000}}}");
        // The served name includes the query string this call is expected to send, built from the
        // side story id and the line id.
        Serve("api/side_story_getCGImagesByLine?sideStoryId=s1&lineId=3", "[\"cg1.png\"]");
        Assert.Equal(240, Call<List<SideStory>>(SideStory.instance.List).result.Single().price);
        var sideStory = Call<SideStory>((c, done) => SideStory.instance.Get(c, "s1", done)).result;
        Assert.Equal(("Hi", 1000.0), (sideStory.lines[0].content, sideStory.filesMetaData["bg.png"].lastModified));
        Assert.Equal(new[] { "cg1.png" }, Call<List<string>>((c, done) => SideStory.instance.GetCGImagesByLine(c, "s1", 3, done)).result);
    }

    [Fact]
    public void MainStoryEpisodesStoriesEndingsBackgroundAndCGImages()
    {
        Serve("api/main_story/episodes", "{\"episodes\":[{\"stories\":[{\"lines\":[{\"choices\":[{\"score\":3}]}],"
            + "\"filesMetaData\":{\"a.png\":{\"lastModified\":5}}}]}]}");
        Serve("api/main_story/episode/1/story/2/index", "{\"image\":\"cg.png\"}");
        Serve("api/main_story/episode/1/story/2/data", "{\"lines\":[{\"identification\":7}]}");
        Serve("api/main_story/normal_ending", "{\"isEndingStory\":true}");
        Serve("api/main_story/special_ending", "{\"isSpecialEnding\":true}");
        Serve("api/main_story/lastestBackgroundImage?lineId=7", "{\"backgroundImage\":\"bg.png\"}");
        Serve("api/main_story/CGImages?episodeId=1&storyId=2", "[\"cg.png\"]");
        Serve("api/main_story/getCGImagesByLine?lineId=7&lastReadedNormalEndingLineId=1&lastReadedSpecialEndingLineId=2", "[\"cg2.png\"]");
        var main = MainStory.instance;

        var story = Call<MainStory>(main.Get).result.episodes[0].stories[0];
        Assert.Equal((3, 5.0), (story.lines[0].choices[0].score, story.filesMetaData["a.png"].lastModified));
        Assert.True(Call<Story>((c, done) => main.GetStory(c, 1, 2, done)).result.IsHasCGImage());
        Assert.Equal(7, Call<Story>((c, done) => main.GetStoryData(c, 1, 2, done)).result.lines[0].identification);
        Assert.True(Call<Story>(main.GetNormalEndingStoryData).result.isEndingStory);
        Assert.True(Call<Story>(main.GetSpecialEndingStoryData).result.isSpecialEnding);
        Assert.Equal("bg.png", Call<LastData>((c, done) => main.GetLastBackground(c, 7, done)).result.backgroundImage);
        Assert.Equal(new[] { "cg.png" }, Call<List<string>>((c, done) => main.GetCGImages(c, 1, 2, done)).result);
        // The arguments map in order to lineId 7, lastReadedNormalEndingLineId 1 and
        // lastReadedSpecialEndingLineId 2.
        Assert.Equal(new[] { "cg2.png" }, Call<List<string>>((c, done) => main.GetCGImagesByLine(c, 7, 1, 2, done)).result);
    }

    [Fact]
    public void NoConnectionGivesCannotConnectAndAnHttpErrorTheServersBody()
    {
        // Nothing listens on port 1, so both Get and Post fail to connect and hand over their
        // error as a JSON string, which is parsed below.
        var noServer = "http://localhost:1/api/user_data";
        var errors = new[]
        {
            Await<string>(done => context.StartCoroutine(HttpManager.instance.Get(noServer, (error, data) => done(error)))),
            Await<string>(done => context.StartCoroutine(HttpManager.instance.Post(noServer, "{}", (error, data) => done(error))))
        };
        Assert.All(errors.Select(JsonUtility.FromJson<HttpError>), e => Assert.Equal((0, "Cannot connect to the server."), (e.code, e.message)));

        var (notFound, message) = Call<Message>(Message.instance.Get);
        // A path with no served file gives 404 as both the HTTP code and the error code, with the
        // path in the message.
        Assert.Equal((404, 404, "Not found: api/message/last"), (notFound.httpCode, notFound.code, notFound.message));
        Assert.Null(message);
    }

    [Fact]
    public void PostSendsTheAccessTokenOnlyWhenOneIsSet()
    {
        // A plain listener on its own port receives the request itself, so the test can read the
        // headers Post sent.
        var listener = new HttpListener();
        listener.Prefixes.Add("http://localhost:18081/");
        listener.Start();
        string Token(string accessToken)
        {
            UserData.instance.accessToken = accessToken;
            // The context is awaited before Post starts so the request cannot be missed. Closing
            // the response afterwards lets Post finish.
            var request = listener.GetContextAsync();
            context.StartCoroutine(HttpManager.instance.Post("http://localhost:18081/", "{}", (error, data) => { }));
            RunUntil(() => request.IsCompleted);
            request.Result.Response.Close();
            // Indexing a missing header gives null, so the second case shows that no token header
            // is sent at all.
            return request.Result.Request.Headers[Constants.ACCESS_TOKEN_KEY];
        }
        Assert.Equal("t1", Token("t1"));
        Assert.Null(Token(null));
        listener.Stop();
    }
}
