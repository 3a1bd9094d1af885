/*
 * Recycles banners in an endlessly scrolling strip: each frame a banner checks whether its right
 * edge has passed world x 0, and if so copies itself into the same parent, shifts that parent and
 * destroys itself. SetParentTransform and SetOnClickEvent must be called first, since the shift
 * and the copy use both.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using UnityEngine.Events;
using DG.Tweening;


public class EventBannerScript : MonoBehaviour {
    private bool isOutOfScreen = false; 
    private Transform parentTransform;
    private UnityAction onClickAction;

    void Start() {
        
    }

    void Update()
    {
        CheckIfVisiableOnScreen();
    }
    
    public void SetOnClickEvent(UnityAction action)
    {
        this.onClickAction = action;
        base.gameObject.GetComponent<Button>().onClick.AddListener(action);
    }

    public void SetParentTransform(Transform transform)
    {
        this.parentTransform = transform;
    }

    public void SetIsOutOfScreen(bool isOutOfScreen)
    {
        this.isOutOfScreen = isOutOfScreen;
    }

    void CheckIfVisiableOnScreen()
    {
        Vector3[] fourCornersArray = new Vector3[4];
        base.gameObject.GetComponent<Button>().GetComponent<RectTransform>().GetWorldCorners(fourCornersArray);
        // GetWorldCorners fills bottom-left, top-left, top-right, bottom-right, so index 3 is
        // bottom-right.
        Vector3 bottomRightCorner = fourCornersArray[3];

        // The flag keeps the recycle to once per banner, as Destroy only takes effect after this
        // update.
        if (bottomRightCorner.x < 0 && !isOutOfScreen)
        {
            isOutOfScreen = true;
            Debug.Log(bottomRightCorner.ToString() + " OUT OF SCREEN"); 
            this.Clone();
            // The copy takes this banner's place at the end of the strip. The strip moves right by this
            // banner's width, so the others stay where they are once it is gone.
            this.parentTransform.localPosition += new Vector3(base.gameObject.GetComponent<RectTransform>().rect.width, 0, 0);
            Destroy(base.gameObject);
        }
    }

    private void Clone()
    {
        var obj = Instantiate(base.gameObject, Vector3.zero, Quaternion.identity); 
        obj.transform.SetParent(this.parentTransform, false);
        obj.GetComponent<EventBannerScript>().SetParentTransform(this.parentTransform);
        // Listeners added with AddListener are not copied by Instantiate, so the action is
        // registered again.
        obj.GetComponent<EventBannerScript>().SetOnClickEvent(onClickAction);
    }
}
