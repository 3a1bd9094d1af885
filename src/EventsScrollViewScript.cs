/*
 * Fetches event banners and shows them as clickable buttons. `GetEvents` requests the list, and
 * its callback passes a non-empty result to `RenderBannerEvents`. That method removes the old
 * buttons, then builds one button per banner in the horizontal layout, or a single centred button
 * in `container` when there is only one banner. Each click plays a sound, then opens the banner's
 * side story screen or its link. `Start` hides the view until a render reactivates it, and
 * `Update` slides the content left every frame.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class EventsScrollViewScript : MonoBehaviour {
    /// <summary>
    /// Assigned in `Awake`, so other scripts can reach the most recently awakened copy.
    /// </summary>
    public static EventsScrollViewScript instance;

    public GameObject content;

    public GameObject container;

    private ScrollRect eventContainerScrollRect;

    private HorizontalLayoutGroup horizontalLayoutGroup;

    /// <summary>
    /// Used by `AutoScroll` in normalized units per second, so 0.05 crosses the full width in 20
    /// seconds.
    /// </summary>
    private float scrollStep = 0.05f;
    private bool isScrollingToRight = true;
    /// <summary>
    /// Units per second used by `Move`; at 50, the content shifts 500 units in ten seconds.
    /// </summary>
    private float speed = 50;

    private int eventsNumber = 5;

    private void Awake() {
        instance = this;
    }

    // Start is called before the first frame update
    void Start() {
        // The view stays hidden until `RenderBannerEvents` receives a non-empty list and
        // reactivates it.
        gameObject.SetActive(false);
        eventContainerScrollRect = GetComponent<ScrollRect>();
        horizontalLayoutGroup = content.GetComponent<HorizontalLayoutGroup>();
    }

    // Update is called once per frame
    void Update() {
        Move();
    }

    void RenderBannerEvents(List<EventBanner> events) {
        // `Destroy` takes effect at the end of the frame, so the old buttons still exist while the
        // new ones are created.
        foreach(Button button in content.transform.GetComponentsInChildren<Button>()) {
            Destroy(button.gameObject);
        }

        if (events.Count >= 2) {
            // Exactly two banners are padded to four by repeating them, so A, B becomes A, B, A,
            // B. This changes the caller's list.
            if (events.Count == 2) {
                events.Add(events[0]);
                events.Add(events[1]);
            }
            for (int i = 0; i < events.Count; i++) {
                CreateEventBannerView(events[i]);
            }
        }
        else {
            // A lone banner goes into `container` instead of the scrolling layout.
            CreateOneEventBannerView(events[0]);
        }

        if (events.Count > 0) {
            gameObject.SetActive(true);
        }
    }

    void CreateEventBannerView(EventBanner eventBanner) {
        GameObject buttonPrefab = Resources.Load("Prefabs/B1/EventBannerButton") as GameObject;
        GameObject button = Instantiate(buttonPrefab, Vector3.zero, Quaternion.identity);

        Image image = button.GetComponent<Image>();
        // Clears the prefab's sprite so nothing shows until the download callback assigns the real
        // image.
        image.sprite = null;
        if (!string.IsNullOrEmpty(eventBanner.imageUrl)) {
            string fileUrl = Constants.HOST + eventBanner.imageUrl;
            new FileHelper().DownLoadImageAndSaveOrGetIfExist(GameControllerScript.instance, fileUrl, delegate (Sprite sprite) {
                image.sprite = sprite;
            });
        }

        // Passing false keeps the prefab's local layout values instead of preserving its world
        // position.
        button.transform.SetParent(horizontalLayoutGroup.transform, false);
        button.GetComponent<EventBannerScript>().SetParentTransform(horizontalLayoutGroup.transform);
        button.GetComponent<EventBannerScript>().SetOnClickEvent(delegate () {
            OnBannerClicked(eventBanner);
        });
    }

    void CreateOneEventBannerView(EventBanner eventBanner) {
        GameObject buttonPrefab = Resources.Load("Prefabs/B1/EventBannerButton") as GameObject;
        GameObject button = Instantiate(buttonPrefab, Vector3.zero, Quaternion.identity);

        Image image = button.GetComponent<Image>();
        image.sprite = null;
        if (!string.IsNullOrEmpty(eventBanner.imageUrl)) {
            string fileUrl = Constants.HOST + eventBanner.imageUrl;
            new FileHelper().DownLoadImageAndSaveOrGetIfExist(GameControllerScript.instance, fileUrl, delegate (Sprite sprite) {
                image.sprite = sprite;
            });
        }

        button.transform.SetParent(container.transform, false);
        button.GetComponent<EventBannerScript>().SetParentTransform(container.transform);
        // Centre anchors place the single banner in the middle of `container`.
        button.GetComponent<RectTransform>().anchorMin = new Vector2(0.5f, 0.5f);
        button.GetComponent<RectTransform>().anchorMax = new Vector2(0.5f, 0.5f);

        button.GetComponent<EventBannerScript>().SetOnClickEvent(delegate () {
            OnBannerClicked(eventBanner);
        });
    }

    void OnBannerClicked(EventBanner eventBanner) {
        Debug.Log("BannerEventClicked title: " + eventBanner.title);
        Debug.Log("BannerEventClicked SideStoryId: " + eventBanner.sideStory);
        GameControllerScript.instance.screenB1.GetComponent<ScreenB1Script>().PlaySoundEffect(SoundResource.GetSeButtun02());
        // A side story takes precedence over a link. When both are empty, only the sound plays.
        if (string.IsNullOrEmpty(eventBanner.sideStory)) {
            if (!string.IsNullOrEmpty(eventBanner.link)) {
                MyUtils.Utils.OpenLink(eventBanner.link);
            }
        }
        else {
            GameControllerScript.instance.GoToScreenE2a(GameControllerScript.instance.screenB1, eventBanner.sideStory);
        }
    }

    void AutoScroll() {
        // Wraps back to the left edge once the right end is reached.
        if (eventContainerScrollRect.horizontalNormalizedPosition >= 1) {
            eventContainerScrollRect.horizontalNormalizedPosition = 0;
        }

        if (isScrollingToRight) {
            // At 60 frames per second, `deltaTime` is about 0.0167, so each frame adds about
            // 0.00083.
            eventContainerScrollRect.horizontalNormalizedPosition += scrollStep * Time.deltaTime;
        }
        else
        {
            eventContainerScrollRect.horizontalNormalizedPosition -= scrollStep * Time.deltaTime;
        }
    }

    void Move() {
        content.transform.Translate(Vector3.left * speed * Time.deltaTime);
    }

    public void ShowEvents() {
        GetEvents();
    }

    void GetEvents() {
        // Retrieving event banners
        EventBanner.instance.List(GameControllerScript.instance, delegate (HttpError httpError, List<EventBanner> events) {
            // Only a non-null, non-empty list is rendered. Otherwise the current banners and
            // visibility stay unchanged.
            if (events != null && events.Count > 0) {
                RenderBannerEvents(events);
            }
        });
    }
}
