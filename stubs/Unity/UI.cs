/*
 * Stand-in for Unity's UI (UnityEngine.UI, UnityEngine.EventSystems, Canvas), only the members the
 * loading view uses. The components are plain data and nothing is drawn; the frame loop raises
 * Canvas.willRenderCanvases once a frame, where Unity would draw the canvases.
 */
using System;
using UnityEngine.EventSystems;

namespace UnityEngine
{
    public enum RenderMode { ScreenSpaceOverlay }

    public enum TextAnchor { MiddleCenter }

    public enum HorizontalWrapMode { Wrap }

    public sealed class Canvas : Behaviour
    {
        public static event Action willRenderCanvases;

        public RenderMode renderMode { get; set; }

        public int sortingOrder { get; set; }

        internal static void Render() => willRenderCanvases?.Invoke();
    }
}

namespace UnityEngine.EventSystems
{
    public class UIBehaviour : MonoBehaviour { }
}

namespace UnityEngine.UI
{
    public class Graphic : UIBehaviour
    {
        public Color color { get; set; } = Color.white;

        public bool raycastTarget { get; set; } = true;

        public RectTransform rectTransform => (RectTransform)transform;
    }

    public sealed class Image : Graphic
    {
        public enum Type { Simple, Filled }

        public enum FillMethod { Horizontal }

        public enum OriginHorizontal { Left }

        private float fill = 1f;

        public Sprite sprite { get; set; }

        public bool preserveAspect { get; set; }

        public Type type { get; set; }

        /// <summary>
        /// fillMethod starts at Horizontal, the enum's only value here, whereas a new Unity Image
        /// starts at Radial360.
        /// </summary>
        public FillMethod fillMethod { get; set; }

        public int fillOrigin { get; set; }

        public float fillAmount
        {
            get => fill;
            set => fill = Mathf.Clamp01(value);
        }
    }

    public sealed class Text : Graphic
    {
        public string text { get; set; } = "";

        public Font font { get; set; }

        public int fontSize { get; set; } = 14;

        /// <summary>
        /// alignment starts at MiddleCenter, the enum's only value here, whereas Unity's Text
        /// starts at UpperLeft.
        /// </summary>
        public TextAnchor alignment { get; set; }

        public HorizontalWrapMode horizontalOverflow { get; set; }
    }

    public class Selectable : UIBehaviour
    {
        public enum Transition { None }

        public Graphic targetGraphic { get; set; }

        public Transition transition { get; set; }
    }

    public sealed class Button : Selectable
    {
        // What a click runs; the host clicks by calling Invoke.
        public sealed class ButtonClickedEvent
        {
            private Action calls;

            public void AddListener(Action call) => calls += call;

            public void Invoke() => calls?.Invoke();
        }

        public ButtonClickedEvent onClick { get; } = new ButtonClickedEvent();
    }

    public sealed class Mask : UIBehaviour
    {
        public bool showMaskGraphic { get; set; } = true;
    }

    public sealed class RectMask2D : UIBehaviour { }

    public sealed class AspectRatioFitter : UIBehaviour
    {
        public enum AspectMode { FitInParent }

        public AspectMode aspectMode { get; set; }

        public float aspectRatio { get; set; } = 1f;
    }

    public sealed class CanvasScaler : UIBehaviour
    {
        public enum ScaleMode { ScaleWithScreenSize }

        public enum ScreenMatchMode { Expand }

        /// <summary>
        /// uiScaleMode and screenMatchMode start at ScaleWithScreenSize and Expand here, whereas
        /// Unity's CanvasScaler starts at ConstantPixelSize and MatchWidthOrHeight.
        /// </summary>
        public ScaleMode uiScaleMode { get; set; }

        public Vector2 referenceResolution { get; set; }

        public ScreenMatchMode screenMatchMode { get; set; }
    }

    public sealed class GraphicRaycaster : UIBehaviour { }
}
