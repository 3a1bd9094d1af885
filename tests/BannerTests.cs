/*
 * Tests the events strip on screen B1 against a served list of events: whether banners show and
 * where, how the strip drifts and recycles a banner that leaves, what a tap does, and that a
 * banner image is fetched once and then cached. Each test starts a served game, then drives frames
 * and checks positions and counts of log lines.
 */
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class BannerTests : GameTest
{
    /// <summary>
    /// Every event shares one image path and has neither a side story nor a link, so its banners
    /// differ only by title.
    /// </summary>
    static string Event(string title) => "{\"title\":\"" + title + "\",\"imageUrl\":\"/images/event.png\"}";

    [Fact]
    public void NoBannerHidesTheStripOneStaysStillAndCentredThreeShowOnceEach()
    {
        ServeGame("[]");
        StartGame();
        RunUntil(() => Count("Event List Get Success") == 1);
        // With an empty list the whole strip is hidden.
        Assert.False(EventsScrollViewScript.instance.gameObject.activeSelf);

        Serve("api/events", "[" + Event("A") + "]");
        EventsScrollViewScript.instance.ShowEvents();
        RunUntil(() => Program.Banners().Length == 1 && Program.Banners()[0].GetComponent<Image>().sprite != null);
        var banner = (RectTransform)Program.Banners()[0].transform;
        Assert.Same(EventsScrollViewScript.instance.container.transform, banner.parent);
        // A lone banner is parented to the container and anchored at its centre, which BuildScene
        // puts mid-screen, so after one frame its x is Screen.width / 2.
        Assert.Equal((0.5f, 0.5f, 0.5f, 0.5f), (banner.anchorMin.x, banner.anchorMin.y, banner.anchorMax.x, banner.anchorMax.y));
        Engine.RunFrame(1);
        Assert.Equal(Screen.width / 2, banner.position.x);

        // The image came once from the server, and from then on from the cache.
        File.Delete(Path.Combine(serverFolder, "images/event.png"));
        Serve("api/events", "[" + Event("A") + "," + Event("B") + "," + Event("C") + "]");
        EventsScrollViewScript.instance.ShowEvents();
        var strip = EventsScrollViewScript.instance.content.GetComponent<HorizontalLayoutGroup>();
        RunUntil(() => strip.GetComponentsInChildren<EventBannerScript>().Length == 3);
        Assert.All(strip.GetComponentsInChildren<Image>(), i => Assert.NotNull(i.sprite));
        // The three banners have sprites even though the server file was deleted, and only the
        // first load was logged.
        Assert.Equal(1, Count("LoadImage : "));
    }

    [Fact]
    public void TheStripMovesLeftAndABannerThatLeavesMovesOnceToTheEnd()
    {
        ServeGame(TwoEvents);
        StartGame();
        RunUntil(() => Program.Banners().Length == 4);
        var content = EventsScrollViewScript.instance.content.transform;
        float x = content.position.x;
        Engine.RunFrame(0.5f);
        // Half a second moves the strip 25 units left, which is 50 units per second.
        Assert.Equal(x - 25, content.position.x, 3);

        // The first banner's right edge passes x = 0.
        content.localPosition = new Vector3(-801, content.localPosition.y, 0);
        for (int i = 0; i < 3; i++)
        {
            // The frames are zero seconds long, so the strip does not drift while the banner that
            // left is moved.
            Engine.RunFrame(0);
        }
        // The banner that left is gone, and the others stay where they were.
        var banners = Program.Banners();
        Assert.Equal(4, banners.Length);
        // The second banner still spans -1 to 799, so its centre is at 399. The banner that left
        // now follows the other three at -801 + 3200, with its centre at 2799.
        Assert.Equal(-801 + 800 + 400, banners[0].transform.position.x);
        Assert.Equal(-801 + 4 * 800 + 400, banners[3].transform.position.x);
        // The recycled banner keeps its own event, and a tap on it still opens side story s1.
        banners[3].GetComponent<Button>().onClick.Invoke();
        Assert.Equal("s1", GameControllerScript.instance.sideStoryId);
    }

    [Fact]
    public void ATapPlaysTheSoundThenOpensTheSideStoryOrTheLink()
    {
        ServeGame("[" + Event("C") + "," + TwoEvents.Trim('[', ']') + "]");
        StartGame();
        RunUntil(() => Program.Banners().Length == 3);
        Application.openedURL = null;
        // Banner 1 is event C, which has neither a side story nor a link, so the tap only plays
        // the sound and screen B1 stays.
        Assert.StartsWith("screen B1 ", Program.Run("banner 1"));
        Assert.Null(Application.openedURL);
        Assert.Equal(1, Count("PlayOneShot: se_buttun_02"));

        Assert.StartsWith("screen B1 ", Program.Run("banner 3"));
        Assert.Equal("https://example.com/b", Application.openedURL);

        Assert.StartsWith("screen E2a (side story s1) ", Program.Run("banner 2"));
        Assert.False(GameControllerScript.instance.screenB1.activeSelf);
        // Each of the three taps played the button sound once, whatever it opened afterwards.
        Assert.Equal(3, Count("PlayOneShot: se_buttun_02"));
    }

    [Fact]
    public void TheEventContainerDriftsLeft()
    {
        var container = new GameObject("Container").AddComponent<EventContainerScript>();
        Engine.RunFrame(1);
        Engine.RunFrame(0.5f);
        // The container is created at the origin, so -45 is the whole drift over these two frames.
        Assert.Equal(-45, container.transform.position.x, 3);
    }
}
