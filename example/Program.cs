// The host's part, standing in for Unity's player: builds in code what the game's scene would hold, runs
// frames of 1/60 s and reads the player's taps as typed lines. After each it prints one line: the active
// screen, the carousel's page, the banners' x and the last notification.
// Usage: Example [WIDTH HEIGHT], then: frames N | next | previous | drag X | banner N
using System;
using System.Linq;
using System.Threading;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public static class Program
{
    /// <summary>
    /// Kept by BuildScene so that Run can tap the carousel buttons; they are null until BuildScene
    /// has run.
    /// </summary>
    static Button nextButton, previousButton;

    public static void Main(string[] args)
    {
        // Only exactly two arguments change the screen size, and this must happen before
        // BuildScene, which reads it; a non-number throws from int.Parse.
        if (args.Length == 2)
        {
            Screen.width = int.Parse(args[0]);
            Screen.height = int.Parse(args[1]);
        }
        BuildScene();
        // One second of frames runs before any input is read, so the scene's scripts start and the
        // first printed line shows the opening state.
        Console.WriteLine(Run("frames 60"));
        string line;
        while ((line = Console.ReadLine()) != null)
        {
            Console.WriteLine(Run(line));
        }
    }

    /// <summary>The scene on a screen of Screen.width by Screen.height, in screen units from its bottom left.</summary>
    public static void BuildScene()
    {
        // Panel sets each pivot to the bottom left, so every x and y below is a panel's
        // bottom-left corner within its parent.
        int width = Screen.width, height = Screen.height;
        new GameObject("Main Camera").AddComponent<Camera>();
        var controller = new GameObject("GameController").AddComponent<GameControllerScript>();
        controller.screenA1a = Panel(null, "A1a", 0, 0, width, height, false);
        controller.screenE2a = Panel(null, "E2a", 0, 0, width, height, false);
        controller.screenG = Panel(null, "G", 0, 0, width, height, false);
        controller.notificationScreen = Panel(null, "Notification", 0, 0, width, height, false);
        controller.notificationText = controller.notificationScreen.AddComponent<Text>();
        // B1 is the only one of the four screens built active, so it is what shows at start and
        // what Run finds first.
        var b1 = Panel(null, "B1", 0, 0, width, height, true);
        controller.screenB1 = b1;
        b1.AddComponent<ScreenB1Script>();
        b1.AddComponent<AudioSource>();

        var characters = Panel(b1, "CharactersScrollView", 0, 0, width, height, true);
        // The content is five screens wide, one background per page, so it can scroll four screen
        // widths: 4320 units on a screen 1080 wide.
        var charactersContent = Panel(characters, "Content", 0, 0, width * 5, height, true);
        charactersContent.AddComponent<HorizontalLayoutGroup>();
        characters.AddComponent<ScrollRect>().content = (RectTransform)charactersContent.transform;
        var carousel = characters.AddComponent<CharactersScrollViewScript>();
        carousel.charactersScrollContent = charactersContent;
        for (int i = 0; i < 5; i++)
        {
            carousel.rawImages.Add(Panel(charactersContent, "Background" + i, 0, 0, width, height, true).AddComponent<RawImage>());
        }
        // Squares of 150 units on the right and left edges, halfway up the screen.
        nextButton = Panel(b1, "Next", width - 150, height / 2, 150, 150, true).AddComponent<Button>();
        nextButton.onClick.AddListener(carousel.Next);
        previousButton = Panel(b1, "Previous", 0, height / 2, 150, 150, true).AddComponent<Button>();
        previousButton.onClick.AddListener(carousel.Previous);

        // A strip 300 high whose bottom is 400 below the top of the screen.
        var events = Panel(b1, "EventsScrollView", 0, height - 400, width, 300, true);
        var eventsContent = Panel(events, "Content", 0, 0, 0, 300, true);
        eventsContent.AddComponent<HorizontalLayoutGroup>();
        events.AddComponent<ScrollRect>().content = (RectTransform)eventsContent.transform;
        var eventsScript = events.AddComponent<EventsScrollViewScript>();
        eventsScript.content = eventsContent;
        // Its pivot is moved to the middle next, so the point (width / 2, 150) becomes the
        // container's centre, the middle of the strip.
        eventsScript.container = Panel(events, "Container", width / 2, 150, width, 300, true);
        ((RectTransform)eventsScript.container.transform).pivot = new Vector2(0.5f, 0.5f);

        // The banner template is found through this Resources path and is 800 by 300, the width
        // behind the banner spacing the tests check.
        var banner = new GameObject("EventBannerButton");
        Resources.Register("Prefabs/B1/EventBannerButton", banner);
        ((RectTransform)banner.transform).sizeDelta = new Vector2(800, 300);
        banner.AddComponent<Image>();
        banner.AddComponent<Button>();
        banner.AddComponent<EventBannerScript>();
    }

    /// <summary>Does what the line says, then tells what the screen shows.</summary>
    public static string Run(string line)
    {
        // Repeated spaces are dropped. A line with one word gives number 0, and a second word that
        // is not a number throws.
        var words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        var number = words.Length > 1 ? int.Parse(words[1]) : 0;
        var carousel = CharactersScrollViewScript.instance;
        switch (words.FirstOrDefault())
        {
            case "frames":
                // Each frame advances 1/60 s of game time and also waits 16 ms of real time, so
                // network requests running outside the frames can progress.
                for (int i = 0; i < number; i++)
                {
                    Engine.RunFrame(1 / 60f);
                    Thread.Sleep(16);
                }
                break;
            case "next":
                nextButton.onClick.Invoke();
                break;
            case "previous":
                previousButton.onClick.Invoke();
                break;
            case "drag":
                // drag X puts the carousel content's left edge X units left of the view and then
                // ends the drag so the carousel snaps; a negative X moves it right.
                var content = carousel.GetComponent<ScrollRect>().content;
                content.localPosition = new Vector3(-number, content.localPosition.y, 0);
                ((IEndDragHandler)carousel).OnEndDrag(new PointerEventData());
                break;
            case "banner":
                // Banners are numbered from 1 in child order; 0, or a number above the count,
                // throws.
                Banners()[number - 1].GetComponent<Button>().onClick.Invoke();
                break;
        }
        var controller = GameControllerScript.instance;
        // First throws if none of the four screens is active. The notification screen is reported
        // on its own because it shows over them.
        var screen = new[] { controller.screenA1a, controller.screenB1, controller.screenE2a, controller.screenG }.First(s => s.activeSelf);
        // With one centred banner on a screen 1080 wide, this reads "screen B1 | page 1 | banners
        // 540 | notification -".
        return "screen " + screen.name + (screen == controller.screenE2a ? " (side story " + controller.sideStoryId + ")" : "")
            + " | page " + UserData.instance.screenB1BackgroundIndex
            + " | banners " + string.Join(" ", Banners().Select(b => Math.Round(b.transform.position.x)))
            + " | notification " + (controller.notificationScreen.activeSelf ? controller.notificationText.text : "-");
    }

    public static EventBannerScript[] Banners() => EventsScrollViewScript.instance.GetComponentsInChildren<EventBannerScript>();

    static GameObject Panel(GameObject parent, string name, float x, float y, float width, float height, bool active)
    {
        // The pivot goes to the bottom left before the size and position are set, so (x, y) is the
        // corner of the panel. A null parent leaves the panel at the root.
        var panel = new GameObject(name);
        var rect = (RectTransform)panel.transform;
        rect.SetParent(parent?.transform, false);
        rect.pivot = Vector2.zero;
        rect.sizeDelta = new Vector2(width, height);
        rect.localPosition = new Vector3(x, y, 0);
        panel.SetActive(active);
        return panel;
    }
}
