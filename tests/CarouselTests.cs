/*
 * Tests the character carousel on screen B1. Next, previous and swipes move among five pages and
 * wrap past either end. Each page is saved on the device and posted to the server. The five
 * backgrounds are downloaded once, kept on the device and set at a 9:16 ratio, and a notification
 * shows when one can't be had.
 */
using System.IO;
using System.Linq;
using Newtonsoft.Json.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class CarouselTests : GameTest
{
    [Fact]
    public void PagesWrapSnapAndAreSavedAndPosted()
    {
        ServeGame("null");
        // A saved page 5 must open at the content's right end, normalized position 1.
        UserData.instance.screenB1BackgroundIndex = 5;
        StartGame();
        Engine.RunFrame(1 / 60f);
        var scroll = CharactersScrollViewScript.instance.GetComponent<ScrollRect>();
        Assert.Equal(1, scroll.horizontalNormalizedPosition, 3);
        // Next from the last page wraps to page 1, at the left end.
        Assert.StartsWith("screen B1 | page 1 |", Program.Run("next"));
        Assert.Equal(0, scroll.horizontalNormalizedPosition, 3);
        Assert.StartsWith("screen B1 | page 5 |", Program.Run("previous"));
        Assert.StartsWith("screen B1 | page 4 |", Program.Run("previous"));
        // Page p sits at (p - 1) / 4, so page 4 is at 0.75.
        Assert.Equal(0.75f, scroll.horizontalNormalizedPosition, 3);

        // A swipe snaps to the nearest of the pages, 1080 apart, and wraps past either end.
        foreach (var (drag, page) in new[] { (300, 1), (1500, 2), (2300, 3), (3300, 4), (4000, 5), (4400, 1), (-100, 5) })
        {
            Assert.StartsWith("screen B1 | page " + page + " |", Program.Run("drag " + drag));
            Assert.Equal((page - 1) / 4f, scroll.horizontalNormalizedPosition, 3);
        }
        // The last drag left page 5, and that is what the device file holds.
        Assert.Equal(5, JObject.Parse(File.ReadAllText(Path.Combine(deviceFolder, "user_data.json")))["screenB1BackgroundIndex"]);

        // Waits until every post in flight has answered, so the body read below comes from the
        // post that follows next.
        RunUntil(() => Count("HttpManager Post responseCode") == Count("HttpManager Post is sending"));
        Program.Run("next");
        var posted = Path.Combine(serverFolder, "api/user_data");
        RunUntil(() => Count("HttpManager Post responseCode") == Count("HttpManager Post is sending"));
        var body = JObject.Parse(File.ReadAllText(posted));
        Assert.Equal(Constants.UUID, body["deviceId"]);
        // jsonData holds the user data as a JSON string that is parsed again; page 5 followed by
        // next gives page 1.
        Assert.Equal(1, JObject.Parse((string)body["jsonData"])["screenB1BackgroundIndex"]);
    }

    [Fact]
    public void BackgroundsAreDownloadedOnceThenSetAtTheirAspectRatio()
    {
        ServeGame("null");
        StartGame();
        var carousel = CharactersScrollViewScript.instance;
        RunUntil(() => carousel.rawImages.All(i => i.texture != null));
        Assert.All(carousel.rawImages, i => Assert.Equal(9 / 16f, i.GetComponent<AspectRatioFitter>().aspectRatio, 3));

        foreach (var image in carousel.rawImages)
        {
            image.texture = null;
        }
        // With one image gone from the server, the second render must still fill all five from the
        // device, and five downloads in all means it fetched nothing new.
        File.Delete(Path.Combine(serverFolder, "images/chara_00.png"));
        Assert.True(Await<bool>(done => carousel.RenderBackgroundImages(() => done(true))));
        Assert.All(carousel.rawImages, i => Assert.NotNull(i.texture));
        Assert.Equal(5, Count("Downloading file: "));

        // With chara_00 gone from both the device and the server, rendering must fail and show the
        // notification.
        File.Delete(Path.Combine(deviceFolder, "chara_00.png"));
        carousel.RenderBackgroundImages(null);
        RunUntil(() => GameControllerScript.instance.notificationScreen.activeSelf);
        Assert.Equal("The data could not be downloaded.", GameControllerScript.instance.notificationText.text);
    }
}
