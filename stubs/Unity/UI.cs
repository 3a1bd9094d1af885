// Stand-in for the Unity engine's UI (UnityEngine.UI), events (UnityEngine.Events) and event system
// (UnityEngine.EventSystems); and for DOTween's namespace, which the scripts import and don't call.
using UnityEngine.Events;

namespace UnityEngine.Events
{
    public delegate void UnityAction();

    public delegate void UnityAction<T0>(T0 arg0);

    public abstract class UnityEventBase
    {
    }

    public class UnityEvent : UnityEventBase
    {
        UnityAction listeners;

        public void AddListener(UnityAction call)
        {
            listeners += call;
        }

        public void Invoke()
        {
            listeners?.Invoke();
        }
    }

    public class UnityEvent<T0> : UnityEventBase
    {
        UnityAction<T0> listeners;

        public void AddListener(UnityAction<T0> call)
        {
            listeners += call;
        }

        public void Invoke(T0 arg0)
        {
            listeners?.Invoke(arg0);
        }
    }
}

namespace UnityEngine.EventSystems
{
    public class PointerEventData
    {
    }

    public interface IEndDragHandler
    {
        void OnEndDrag(PointerEventData eventData);
    }
}

namespace UnityEngine.UI
{
    public class Graphic : MonoBehaviour
    {
        public RectTransform rectTransform => (RectTransform)transform;
    }

    public class Image : Graphic
    {
        public Sprite sprite;
    }

    public class RawImage : Graphic
    {
        public Texture texture;
    }

    public class Text : Graphic
    {
        public string text;
    }

    public class Button : MonoBehaviour
    {
        public UnityEvent onClick = new UnityEvent();
    }

    /// <summary>The content's left edge lies on the view's: 0 shows its left end, 1 its right end.</summary>
    public class ScrollRect : MonoBehaviour
    {
        public RectTransform content;
        public UnityEvent<Vector2> onValueChanged = new UnityEvent<Vector2>();

        public float horizontalNormalizedPosition
        {
            // When the content is no wider than the view this divides by zero and gives NaN or an
            // infinity, where Unity returns 0 or 1.
            get => -content.localPosition.x / ScrollWidth();
            set
            {
                content.localPosition = new Vector3(-value * ScrollWidth(), content.localPosition.y, content.localPosition.z);
                onValueChanged.Invoke(new Vector2(value, 0));
            }
        }

        float ScrollWidth() => content.rect.width - ((RectTransform)transform).rect.width;
    }

    public class RectOffset
    {
        public int top;
    }

    public class HorizontalLayoutGroup : MonoBehaviour
    {
        public RectOffset padding = new RectOffset();

        /// <summary>Places the children left to right by their widths, from the top left less the padding.</summary>
        internal void Layout()
        {
            // Only padding.top is used; Unity's group also applies left padding, spacing and child
            // alignment and can resize the children.
            var area = ((RectTransform)transform).rect;
            float x = area.xMin;
            foreach (RectTransform child in transform.children)
            {
                child.localPosition = new Vector3(x + child.pivot.x * child.sizeDelta.x, area.yMax - padding.top - (1 - child.pivot.y) * child.sizeDelta.y, 0);
                x += child.sizeDelta.x;
            }
        }
    }

    public class AspectRatioFitter : MonoBehaviour
    {
        public enum AspectMode
        {
            None,
            WidthControlsHeight
        }

        public AspectMode aspectMode;
        public float aspectRatio = 1;
    }
}

namespace DG.Tweening
{
    public static class DOTween
    {
    }
}
