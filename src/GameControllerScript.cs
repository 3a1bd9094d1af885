/*
 * Holds the game's screens and switches between them. ShowScreen leaves exactly one of A1a, B1,
 * E2a and G active. GoToScreenE2a hides only the screen it is given, and the notification screen
 * is laid over whatever is showing. Start passes the controller to GameConfig's maintenance and
 * version checks, starts purchasing and Firebase, then has the events strip and the carousel load.
 */
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Starts the game and shows one screen at a time.
/// </summary>
public class GameControllerScript : MonoBehaviour
{
    /// <summary>
    /// Set in Awake, so other scripts can reach the controller from their own Start on.
    /// </summary>
    public static GameControllerScript instance;

    public GameObject screenA1a;
    public GameObject screenB1;
    public GameObject screenE2a;
    public GameObject screenG;
    public GameObject notificationScreen;
    public Text notificationText;

    // The side story that screen E2a shows.
    public string sideStoryId;

    void Awake()
    {
        instance = this;
    }

    void Start()
    {
        GameConfig.instance.CheckIsMaintain(this);
        GameConfig.instance.CompareVersion(this);
        Purchaser.instance.Start();
        FirebaseManager.instance.Init(delegate (FirebaseQueryStatus status)
        {
            Debug.Log("FirebaseManager Init: " + status);
        });
        EventsScrollViewScript.instance.ShowEvents();
        CharactersScrollViewScript.instance.RenderBackgroundImages(null);
    }

    public void GoToScreenA1a()
    {
        ShowScreen(screenA1a);
    }

    public void GoToScreenG()
    {
        ShowScreen(screenG);
    }

    /// <summary>
    /// Only the screen passed as from is hidden, so E2a can be entered from any screen without
    /// touching the others.
    /// </summary>
    public void GoToScreenE2a(GameObject from, string sideStoryId)
    {
        this.sideStoryId = sideStoryId;
        from.SetActive(false);
        screenE2a.SetActive(true);
    }

    public void ShowNotificationScreen(string message)
    {
        notificationText.text = message;
        notificationScreen.SetActive(true);
    }

    void ShowScreen(GameObject screen)
    {
        // The notification screen is not in this list, so switching screens neither shows nor
        // hides it.
        foreach (GameObject s in new[] { screenA1a, screenB1, screenE2a, screenG })
        {
            s.SetActive(s == screen);
        }
    }
}
