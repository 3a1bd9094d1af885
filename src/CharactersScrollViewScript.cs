/*
 * Shows five character background images as pages of a horizontal ScrollRect and keeps the chosen
 * page in UserData. Start fetches the ScrollRect, adjusts layout, sets image widths, then jumps to
 * the saved page, while RenderBackgroundImages separately downloads missing image files and loads
 * them into rawImages. Drags (OnEndDrag) and the Next and Previous buttons (through
 * ChangeBackground) both set currentIndex, move horizontalNormalizedPosition and save the index
 * locally and to the server.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using DG.Tweening;
using System.Collections.Generic;
using MyUtils;
using System;

public class CharactersScrollViewScript : MonoBehaviour, IEndDragHandler
{
    private ScrollRect scrollRect;

    /// <summary>
    /// currentIndex is the 1-based page, 1 to 5; page n sits at horizontalNormalizedPosition (n -
    /// 1) / 4.
    /// </summary>
    private int currentIndex = 1, imageCount = 5, firstCurrentIndex = 1;
    public List<Image> images = new List<Image>();
    public List<RawImage> rawImages = new List<RawImage>();
    /// <summary>
    /// Entry i is loaded into rawImages[i], so rawImages needs at least as many entries as this
    /// list.
    /// </summary>
    List<string> backgroundImages = new List<string>
        {
            "chara_00.png",
            "chara_01.png",
            "chara_02.png",
            "chara_03.png",
            "chara_04.png"
        };

    // 他のスクリプトからこのインスタンスを参照できるようにする
    public static CharactersScrollViewScript instance;


    public GameObject charactersScrollContent;

    void Awake()
    {
        // Set in Awake so other scripts' Start methods can already reach it; with several
        // instances the last to wake wins.
        instance = this;
    }

    
    void SetWidthControlHeight()
    {
        foreach (RawImage image in rawImages)
        {
            image.PreserveAspectRatioRawImage(AspectRatioFitter.AspectMode.WidthControlsHeight);    
        }

    }
    

    void Start()
    { 
        // Must come before LoadBackgroundImage, because ChangeBackground writes this ScrollRect's
        // position.
        scrollRect = this.GetComponent<ScrollRect>();
        scrollRect.onValueChanged.AddListener(OnValueChanged);
        RenderUIOnShortScreen();

        SetImageWidth();
        // Jumps to the saved page, which also re-saves the index and syncs it to the server on
        // every start.
        LoadBackgroundImage();
        SetWidthControlHeight();
    }

    void Update()
    {

    }

    /// <summary>
    /// Gathers remote paths of images not yet stored locally, downloads them in one batch, then
    /// loads all images. onDone runs only once every image is loaded; on a download failure a
    /// notification is shown and onDone is not called.
    /// </summary>
    public void RenderBackgroundImages(Action onDone)
    {
        var downloadPaths = new List<string>();
        foreach (var imageName in backgroundImages)
        {
            var downloadPath = Constants.IMAGE_RESOURCE_PATH + imageName;
            // Checks the bare file name under persistentDataPath, the same path
            // SetBackgroundImages loads from.
            if (!FileHelper.IsExists(Application.persistentDataPath + "/" + imageName))
            {
                if (!downloadPaths.Contains(downloadPath))
                {
                    downloadPaths.Add(downloadPath);
                }
            }
        }

        if (downloadPaths.Count > 0)
        {
            new FileHelper().DownloadFiles(downloadPaths, GameControllerScript.instance, delegate(bool isSuccess, string message)
            {
                if (!isSuccess)
                {
                    GameControllerScript.instance.ShowNotificationScreen(MyI18n.instance.__(MyI18n.DOWNLOAD_DATA_ERROR));
                }
                else
                {
                    SetBackgroundImages(onDone);
                }
            });
        }
        else
        {
            SetBackgroundImages(onDone);

        }
    }

    private void SetBackgroundImages(Action onDone)
    {
        // Shared by all callbacks: loads finish in any order, so completion is detected by count,
        // not by index.
        int renderedImages = 0;
        for (var i = 0; i < backgroundImages.Count; i++)
        {
            var imageName = backgroundImages[i];
            var filePath = Application.persistentDataPath + "/" + imageName;
            // A per-iteration copy: a for loop's variable is shared, so callbacks capturing i
            // would all see its final value.
            int index = i;
            new FileHelper().LoadTextureAsyn(this, filePath, delegate(Texture texture)
            {
                var image = rawImages[index];
                image.texture = texture;
                image.PreserveAspectRatioRawImage(AspectRatioFitter.AspectMode.WidthControlsHeight);
                renderedImages++;

                // True only for the last callback to finish, e.g. the fifth of five, so onDone
                // fires once.
                if (renderedImages == backgroundImages.Count)
                {
                    if (onDone != null)
                    {
                        onDone();
                    }
                }
            });
        }
    }

    void SetImageWidth()
    {
        if (Utils.Is1608ScreenRatio())
        {
            foreach (Image i in images){
            }
            foreach (RawImage i in rawImages){
            }
        }
        // Makes each raw image as wide as the screen in canvas units, screen width divided by the
        // canvas scale, with height 0; SetWidthControlHeight later in Start applies
        // WidthControlsHeight.
        if (Utils.Is0403ScreenRatio()) {
            float scale = Utils.GetScale(Constants.REFERENCE_SCREEN, Constants.SCALER);
            foreach (RawImage i in rawImages){
                i.rectTransform.sizeDelta = new Vector2 (Utils.GetScreenWidth() / scale, 0);
            }
        }
    }

    public void LoadBackgroundImage()
    {
        currentIndex = UserData.instance.screenB1BackgroundIndex;
        ChangeBackground();
    }

    public void OnValueChanged(Vector2 value)
    {
    }

    public void OnEndDrag(PointerEventData data)
    {
        // Negated world x of the content: dragging toward later pages moves content left, so
        // xScroll grows from 0.
        float xScroll = -scrollRect.content.transform.position.x;
        Debug.Log("Stopped dragging " + this.name + "! xScroll: " + xScroll);
        // Branches are tried in order and the first match wins, so the overlapping ranges give
        // nearest-page snapping with page width w = Screen.width: below 0 wraps to page 5, below
        // w/2 is page 1, each further w moves one page, and past 4w wraps to page 1. Example, w =
        // 1080, xScroll = 1800: both page 2 tests fail (not below 1080 or 1620), then 1080 < 1800
        // < 2160 matches, giving position 0.5 and page 3.
        if (xScroll < 0)
        {
            Debug.Log("First");
            scrollRect.horizontalNormalizedPosition = 1;
            currentIndex = 5;
        }
        else if (0 < xScroll && xScroll < Screen.width / 2)
        {
            scrollRect.horizontalNormalizedPosition = 0;
            currentIndex = 1;
        }
        else if ((Screen.width / 2 < xScroll && xScroll < Screen.width * 1) || (Screen.width < xScroll && xScroll < Screen.width * 2 - Screen.width / 2))
        {
            scrollRect.horizontalNormalizedPosition = 0.25f;
            currentIndex = 2;
        }
        else if ((Screen.width < xScroll && xScroll < Screen.width * 2) || (Screen.width * 2 < xScroll && xScroll < Screen.width * 3 - Screen.width / 2))
        {
            scrollRect.horizontalNormalizedPosition = 0.5f;
            currentIndex = 3;
        }
        else if ((Screen.width < xScroll && xScroll < Screen.width * 3) || (Screen.width * 2 < xScroll && xScroll < Screen.width * 4 - Screen.width / 2))
        {
            scrollRect.horizontalNormalizedPosition = 0.75f;
            currentIndex = 4;
        }
        else if (Screen.width * 2 < xScroll && xScroll < Screen.width * 4)
        {
            scrollRect.horizontalNormalizedPosition = 1;
            currentIndex = 5;
        }
        else if (xScroll > Screen.width * 4)
        {
            scrollRect.horizontalNormalizedPosition = 0;
            currentIndex = 1;
        }

        // Saved on every drag end, even when the page is unchanged.
        UserData.instance.screenB1BackgroundIndex = currentIndex;
        UserData.instance.SaveAsJson();
        UserData.instance.SyncDataToServer();
    }

    public void Next()
    {
        GameControllerScript.instance.screenB1.GetComponent<ScreenB1Script>().PlaySoundEffect(SoundResource.GetSeButtun02());
        // ChangeBackground wraps 6 back to 1, so Next from page 5 goes to page 1; likewise
        // Previous from 1 reaches 5.
        currentIndex++;
        ChangeBackground();
    }

    public void Previous()
    {
        GameControllerScript.instance.screenB1.GetComponent<ScreenB1Script>().PlaySoundEffect(SoundResource.GetSeButtun02());
        currentIndex--;
        ChangeBackground();
    }

    /// <summary>
    /// Turns the values one step past either end into the other end (0 to 5, 6 to 1), scrolls to
    /// the page and persists the index.
    /// </summary>
    void ChangeBackground()
    {
        if (currentIndex == 0)
        {
            scrollRect.horizontalNormalizedPosition = 1;
            currentIndex = 5;
        }
        else if (currentIndex == 1)
        {
            scrollRect.horizontalNormalizedPosition = 0;
        }
        else if (currentIndex == 2)
        {
            scrollRect.horizontalNormalizedPosition = 0.25f;
        }
        else if (currentIndex == 3)
        {
            scrollRect.horizontalNormalizedPosition = 0.5f;
        }
        else if (currentIndex == 4)
        {
            scrollRect.horizontalNormalizedPosition = 0.75f;
        }
        else if (currentIndex == 5)
        {
            scrollRect.horizontalNormalizedPosition = 1;
        }
        else if (currentIndex == 6)
        {
            scrollRect.horizontalNormalizedPosition = 0;
            currentIndex = 1;
        }
        UserData.instance.screenB1BackgroundIndex = currentIndex;
        UserData.instance.SaveAsJson();
        UserData.instance.SyncDataToServer();
    }

    void RenderUIOnShortScreen()
    {
        Debug.Log("GetScreenWidth: " + Utils.GetScreenWidth());
        Debug.Log("GetScreenHeight: " + Utils.GetScreenHeight());
        Debug.Log("x: " + GameControllerScript.instance.screenB1.GetComponent<RectTransform>().rect.width);
        Debug.Log("y: " + GameControllerScript.instance.screenB1.GetComponent<RectTransform>().rect.height);
        Debug.Log("orthographicSize: " + Camera.main.orthographicSize);
        Debug.Log("aspect: " + Camera.main.aspect);
        // Adds 320 top padding to push the scroll content down on screens matching
        // Is0403ScreenRatio; the logs above only print values.
        if (Utils.Is0403ScreenRatio()) {
            HorizontalLayoutGroup horizontalLayoutGroup = charactersScrollContent.GetComponent<HorizontalLayoutGroup>();
            horizontalLayoutGroup.padding.top = 320; 
        }
    }
}
