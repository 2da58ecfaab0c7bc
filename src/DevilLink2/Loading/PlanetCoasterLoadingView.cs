/*
 * Builds and animates a full-screen portrait loading overlay: a masked energy bar, a status
 * caption, a percent readout and a retry button, driven by callers through Indeterminate,
 * StageCompleted, Measured, ShowFailure, Complete and Close. Create assembles the hierarchy and
 * returns the component, and Update then eases the displayed fill toward a target each frame.
 * After Close, once the minimum intro time has passed, Update destroys the overlay on the frame
 * after the bar first reaches full. Static fields hold the intro timing, the attempt count and the
 * highest fill reached, and are shared by all live instances. They are reset when an instance
 * wakes while no other is alive. LoadingSafeArea keeps the root rect inside the device safe area.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using System.Reflection;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace DevilLink2.Loading
{
    /// <summary>
    /// Full-screen loading view.
    /// </summary>
    public sealed class GameLoadingView : MonoBehaviour
    {
        private Text heading;
        private Text status;
        private Text percent;
        private Button retryButton;
        private Action retry;
        private Image energy;
        private Image vortex;
        private Image fillGlow;
        private Image logoSpark;
        private Image loadingArt;
        /// <summary>
        /// Frame number on which the bar was first seen full after Close; -1 means not yet. Update
        /// destroys the overlay only on a later frame, so the full bar gets at least one frame on
        /// screen.
        /// </summary>
        private int fullFrame = -1;

        // Size of the energy clip inside the bar's slot.
        private const float EnergyWidth = 280.48f;
        /// <summary>
        /// These sizes are shared by the slot, the mask viewport and the energy image, and Update
        /// uses the width to place the glow at the fill tip.
        /// </summary>
        private const float EnergyHeight = 30.14f;

        private RectTransform segment;
        private float clock;
        /// <summary>
        /// target is the highest fill requested so far, and shown is the value on screen, which
        /// Update moves toward target.
        /// </summary>
        private float target, shown;
        /// <summary>
        /// measurable means numeric progress from Measured, failed means the failure panel is up,
        /// completed means Complete ran, and stageBased means StageCompleted set a stage target.
        /// </summary>
        private bool measurable, failed, completed, stageBased;
        private string currentStage = "Initializing game";
        /// <summary>
        /// Count of live instances, raised in Awake and lowered, never below zero, in OnDestroy.
        /// </summary>
        private static int activeViews;
        private static int attempt;
        /// <summary>
        /// -1 means no instance has rendered yet, so the intro clock has not started.
        /// </summary>
        private static double introDeadline = -1d;
        private static double firstRenderAt = -1d;
        private static bool introCompleted;
        private static bool initializing;
        /// <summary>
        /// Highest fill drawn in the non-measured path, carried across instances so that a newly
        /// created view starts where the last one stopped.
        /// </summary>
        private static float sharedVisualFill;
        private bool presentationReady;
        private bool closeRequested;
        private const double MinimumIntroSeconds = 0.9d;

        private void Awake()
        {
            // Only the first instance after all others are gone resets the shared timing and fill
            // state.
            if (activeViews++ == 0)
            {
                introDeadline = firstRenderAt = -1d;
                introCompleted = initializing = false;
                attempt = 0;
                sharedVisualFill = 0f;
            }
            // AddComponent in Create runs Awake at once, before the hierarchy exists, so this
            // callback has to wait for presentationReady.
            Canvas.willRenderCanvases += FirstRender;
        }

        private void FirstRender()
        {
            // Renders that happen before Create finishes, or while the object is inactive, do not
            // start the intro clock.
            if (!presentationReady || !isActiveAndEnabled) return;
            // Because the timestamps are static, only the first rendering instance sets the clock,
            // and later views reuse the same deadline.
            if (firstRenderAt < 0d)
            {
                firstRenderAt = Time.realtimeSinceStartupAsDouble;
                introDeadline = firstRenderAt + MinimumIntroSeconds;
            }
            // Unsubscribing after the first qualifying render makes the handler run its timing
            // work once.
            Canvas.willRenderCanvases -= FirstRender;
        }

        private void OnDestroy()
        {
            // Also removes the handler for a view that was destroyed before it ever rendered.
            Canvas.willRenderCanvases -= FirstRender;
            activeViews = Mathf.Max(0, activeViews - 1);
        }

        /// <summary>
        /// Before the first render this reports the full 0.9 s. After it, it reports the seconds
        /// left until the deadline, floored at 0. Example: rendered at 10.0 and now 10.5 gives 0.4.
        /// </summary>
        public float IntroRemaining => firstRenderAt < 0d ? (float)MinimumIntroSeconds :
            Mathf.Max(0f, (float)(introDeadline - Time.realtimeSinceStartupAsDouble));

        /// <summary>
        /// Calls to this are removed unless UNITY_EDITOR is defined. It logs the attempt number,
        /// the realtime and the seconds since the first render.
        /// </summary>
        [Conditional("UNITY_EDITOR")]
        private static void Trace(string point)
        {
            double now = Time.realtimeSinceStartupAsDouble;
            UnityEngine.Debug.Log("[LoadingTiming] " + point
                + " attempt=" + attempt
                + " realtime=" + now.ToString("F3", CultureInfo.InvariantCulture)
                + " visible=" + (firstRenderAt < 0d
                    ? "not-rendered" : (now - firstRenderAt).ToString("F3", CultureInfo.InvariantCulture)));
        }

        public void InitializationStarted()
        {
            // The guard means repeated starts before a success or failure count as a single
            // attempt.
            if (initializing) return;
            initializing = true;
            attempt++;
        }

        public void InitializationSucceeded()
        {
            if (!initializing) return;
            initializing = false;
        }

        public void InitializationFailed()
        {
            if (!initializing) return;
            initializing = false;
        }

        /// <summary>
        /// Clears the initializing flag, then hides and destroys the overlay straight away,
        /// skipping the Close fill-out.
        /// </summary>
        public void DismissForRecovery() { InitializationFailed(); HideNow(); }

        // ---------- factory ----------

        public static GameLoadingView Create(Transform parent)
        {
            // Keep the loading UI in the parent's scene, on a late Canvas sort layer.
            GameObject go = new GameObject("DevilLink2Loading",
                typeof(RectTransform), typeof(Canvas), typeof(CanvasScaler), typeof(GraphicRaycaster));
            // A new GameObject is created in the active scene, so it is moved here to share the
            // parent's scene lifetime.
            SceneManager.MoveGameObjectToScene(go, parent.gameObject.scene);
            Canvas canvas = go.GetComponent<Canvas>();
            canvas.renderMode = RenderMode.ScreenSpaceOverlay;
            canvas.sortingOrder = 30000;
            CanvasScaler scaler = go.GetComponent<CanvasScaler>();
            scaler.uiScaleMode = CanvasScaler.ScaleMode.ScaleWithScreenSize;
            scaler.referenceResolution = new Vector2(430, 932);
            // Expand scales the canvas so the whole 430×932 reference fits, and the extra space
            // goes to the longer axis.
            scaler.screenMatchMode = CanvasScaler.ScreenMatchMode.Expand;
            // Awake runs inside this call, while the view's fields are still unset.
            GameLoadingView v = go.AddComponent<GameLoadingView>();
            // Builder coordinates are measured from the parent's top-left corner, with y growing
            // downward.
            RectTransform safeArea = Rect("SafeArea", go.transform, 0, 0, 430, 932);
            safeArea.gameObject.AddComponent<LoadingSafeArea>();
            RectTransform frame = Rect("PortraitFrame", safeArea, 0, 0, 430, 932);
            // The centered frame, with FitInParent, stays the largest 430:932 box that fits the
            // safe area, and RectMask2D clips the artwork to it.
            frame.anchorMin = frame.anchorMax = frame.pivot = new Vector2(0.5f, 0.5f);
            frame.anchoredPosition = Vector2.zero;
            frame.gameObject.AddComponent<RectMask2D>();
            AspectRatioFitter frameFit = frame.gameObject.AddComponent<AspectRatioFitter>();
            frameFit.aspectMode = AspectRatioFitter.AspectMode.FitInParent;
            frameFit.aspectRatio = 430f / 932f;
            Image scene = Picture("ReferenceCastleScene", frame,
                Resources.Load<Sprite>("LoadingArt/ReferenceScene_R3"), 0, 0, 430, 932);
            scene.preserveAspect = false;
            // Own every touch while loading.
            scene.raycastTarget = true;

            v.logoSpark = Picture("LogoGemSpark", frame,
                Resources.Load<Sprite>("LobbyLogoAnimation/Crystal_Star"), 208, 145, 14, 14);
            v.vortex = Picture("PortalEnergy", frame,
                Resources.Load<Sprite>("StartScreenArt/Portal_Vortex"), 128, 292, 174, 174);
            v.vortex.color = new Color(1, 1, 1, .3f);
            v.heading = TextAt(frame, "LOADING FAILED", 23, 45, 630, 340, 36);
            // The heading stays hidden until SetTitle is given non-art text.
            v.heading.gameObject.SetActive(false);

            v.loadingArt = Picture("LoadingArtLetters", frame,
                Resources.Load<Sprite>("LoadingArt/R4/LoadingLetters"), 115, 631, 200, 25.55f);
            RectTransform barRoot = Rect("BarRoot", frame, 40, 680, 350, 73.13f);
            Picture("DeepPurpleSlot", barRoot,
                Resources.Load<Sprite>("LoadingArt/R4/Slot"), 33.754303f, 22.101032f, EnergyWidth, EnergyHeight);
            RectTransform barViewport = Rect("EnergyViewport", barRoot,
                33.754303f, 22.101032f, EnergyWidth, EnergyHeight);
            // The slot sprite acts as a stencil. With showMaskGraphic off, the energy is clipped
            // to the slot shape without drawing the sprite a second time.
            Image barMask = barViewport.gameObject.AddComponent<Image>();
            barMask.sprite = Resources.Load<Sprite>("LoadingArt/R4/Slot");
            barMask.raycastTarget = false;
            barViewport.gameObject.AddComponent<Mask>().showMaskGraphic = false;
            v.energy = Picture("PurpleEnergy", barViewport,
                Resources.Load<Sprite>("LoadingArt/R4/Energy"), 0, 0, EnergyWidth, EnergyHeight);
            v.energy.preserveAspect = false;
            v.segment = v.energy.rectTransform;
            // Short glow just behind the live tip.
            v.fillGlow = Picture("FillFrontGlow", barViewport,
                Resources.Load<Sprite>("LobbyModeAnimation/SoftGlow"), 0, -2, 18, 34.14f);
            v.fillGlow.color = new Color(1f, .35f, 1f, .45f);
            // Hidden until Update sees a fill strictly between 0 and 1.
            v.fillGlow.enabled = false;
            v.segment.sizeDelta = new Vector2(EnergyWidth, EnergyHeight);
            v.segment.anchoredPosition = Vector2.zero;
            // A horizontal fill from the left draws fillAmount as a fraction of the width: 0.5
            // shows the left half.
            v.energy.type = Image.Type.Filled;
            v.energy.fillMethod = Image.FillMethod.Horizontal;
            v.energy.fillOrigin = (int)Image.OriginHorizontal.Left;
            // Starting from the shared fill keeps a replacement view from snapping the bar back to
            // empty.
            v.shown = sharedVisualFill;
            v.energy.fillAmount = v.shown;
            Image goldOrnament = Picture("GoldOrnament", barRoot,
                Resources.Load<Sprite>("LoadingArt/R4/GoldFrame_R5"), 0, 0, 350, 73.13f);
            Picture("TopCrystal", barRoot,
                Resources.Load<Sprite>("LoadingArt/R4/TopCrystal"), 144.6613f, -7.233065f, 60.275543f, 37.37084f);
            Picture("BottomCrystal", barRoot,
                Resources.Load<Sprite>("LoadingArt/R4/BottomCrystal"), 149.08151f, 40.183697f, 51.43513f, 32.146957f);
            // Moving the gold frame to last sibling draws it over the slot, the energy and both
            // crystals.
            goldOrnament.transform.SetAsLastSibling();
            v.percent = TextAt(frame, "", 16, 50, 748, 330, 26);
            v.status   = TextAt(frame, "Initializing game", 13, 35, 755, 360, 60);
            Image retry = Picture("Retry", frame,
                Resources.Load<Sprite>("ProfileProgressCapsule"), 143, 855, 144, 44);
            retry.color = new Color(.22f, .08f, .3f);
            retry.raycastTarget = true;
            v.retryButton = retry.gameObject.AddComponent<Button>();
            v.retryButton.targetGraphic = retry;
            v.retryButton.transition = Selectable.Transition.None;
            TextAt(retry.transform, "RETRY", 16, 0, 0, 144, 44);
            // The action is cleared before it is invoked, so each ShowFailure callback runs at
            // most once. A ShowFailure issued from inside the action can still install a new one.
            v.retryButton.onClick.AddListener(() => {
                v.retryButton.gameObject.SetActive(false);
                Action action = v.retry;
                v.retry = null;
                if (action != null) action();
            });
            v.retryButton.gameObject.SetActive(false);
            // Set last, which lets FirstRender start the intro clock from the next canvas render.
            v.presentationReady = true;
            return v;
        }

        /// <summary>
        /// Looks up two types by name. Only if both exist and the logo has a sprite does it add the
        /// screen component, call SetVisible(true) and then the static Install. Any exception is
        /// logged as a warning and the plain artwork stays.
        /// </summary>
        private static void TryLogoRig(GameObject owner, Image logo)
        {
            // Decorative rig must never throw and must never hide the artwork.
            Type uiScreen = Type.GetType("DevilLink2.UI.UIScreen, DevilLink2");
            Type shimmer = Type.GetType("DevilLink2.UI.LobbyLogoAnimation, DevilLink2");
            if (uiScreen != null && shimmer != null && logo.sprite)
                try {
                    Component screen = owner.AddComponent(uiScreen);
                    uiScreen.GetMethod("SetVisible").Invoke(screen, new object[] { true });
                    shimmer.GetMethod("Install", new[] { uiScreen, typeof(Image) })
                        .Invoke(null, new object[] { screen, logo });
                } catch (Exception e) { UnityEngine.Debug.LogWarning("Loading logo rig unavailable; using original artwork: " + e.Message); }
        }

        /// <summary>
        /// With art on, the letters image shows and the heading is hidden. With art off, the
        /// letters are hidden and the heading shows only for non-empty text.
        /// </summary>
        private void SetTitle(bool art, string text = "")
        {
            if (loadingArt) loadingArt.enabled = art;
            heading.gameObject.SetActive(!art && text.Length > 0);
            heading.text = text;
        }

        private void FillCaption()
        {
            // Example: in stage-based mode with 0.3 s of intro left, the caption reads "Opening
            // effect · Preparing game interface". Once the intro ends it reads "Waiting for
            // initialization · Preparing game interface".
            status.text = closeRequested ? "Opening start screen"
                : !(measurable || stageBased) ? currentStage
                : (IntroRemaining > 0f ? "Opening effect · " : "Waiting for initialization · ") + currentStage;
        }

        // ---------- runner API ----------

        public void Indeterminate(string stage)
        {
            if (failed)
            {
                // After a failure the fill, including the shared fill, restarts from zero, so a
                // retry is shown from an empty bar.
                shown = target = sharedVisualFill = 0f;
                stageBased = false;
                fullFrame = -1;
            }
            // Clearing measurable sends Update back to the time- and stage-driven fill path.
            failed = measurable = completed = false;
            SetTitle(true, "");
            currentStage = stage;
            if (retryButton) retryButton.gameObject.SetActive(false);
            energy.enabled = true;
            energy.type = Image.Type.Filled;
            energy.fillMethod = Image.FillMethod.Horizontal;
            energy.fillOrigin = (int)Image.OriginHorizontal.Left;
            segment.sizeDelta = new Vector2(EnergyWidth, EnergyHeight);
            segment.anchoredPosition = Vector2.zero;
            energy.fillAmount = shown;
            fillGlow.enabled = false;
            percent.text = "";
            FillCaption();
            // Restores the caption layout that ShowFailure moved lower and made taller.
            status.rectTransform.anchoredPosition = new Vector2(35, -755);
            status.rectTransform.sizeDelta = new Vector2(360, 60);
        }

        public void StageCompleted(bool sceneReady, string stage)
        {
            // Indeterminate runs first, which clears any failure state and resets the bar's layout
            // before the stage target is applied.
            Indeterminate(stage);
            stageBased = true;
            // The target rises to one third or two thirds and never drops. After a scene-ready
            // stage, a later non-ready stage keeps two thirds.
            target = Mathf.Max(target, sceneReady ? .6666667f : .33333334f);
            FillCaption();
        }

        public void ShowFailure(string message, Action retryAction = null)
        {
            InitializationFailed();
            closeRequested = false;
            // While failed, Update returns early, which freezes every animation, and Close is
            // ignored.
            failed = true;
            completed = false;
            retry = retryAction;
            SetTitle(false, "LOADING FAILED");
            percent.text = "";
            status.text = message;
            // The message area moves lower and grows to hold multi-line error text.
            status.rectTransform.anchoredPosition = new Vector2(35, -773);
            status.rectTransform.sizeDelta = new Vector2(360, 76);
            energy.enabled = true;
            fillGlow.enabled = false;
            // Without a retry action the button stays hidden.
            if (retryButton) retryButton.gameObject.SetActive(retryAction != null);
        }

        public void Measured(string stage, float value)
        {
            // Entering measured mode from another mode restarts the bar at zero, and later calls
            // keep their progress.
            if (!measurable) shown = target = 0;
            failed = completed = false;
            measurable = true;
            SetTitle(true, "");
            if (retryButton) retryButton.gameObject.SetActive(false);
            energy.enabled = true;
            energy.type = Image.Type.Filled;
            energy.fillMethod = Image.FillMethod.Horizontal;
            energy.fillOrigin = (int)Image.OriginHorizontal.Left;
            segment.sizeDelta = new Vector2(EnergyWidth, EnergyHeight);
            segment.anchoredPosition = Vector2.zero;
            energy.fillAmount = shown;
            // Values are clamped and only raise the target: 0.4 followed by 0.3 keeps 0.4, and 1.7
            // becomes 1.
            target = Mathf.Max(target, Mathf.Clamp01(value));
            currentStage = stage;
            status.text = stage;
        }

        public void Complete()
        {
            failed = false;
            completed = true;
            measurable = false;
            // The bar jumps to full with no easing, and since Update stops its fill work once
            // completed is set, it stays there. Complete does not hide the view.
            shown = target = 1f;
            SetTitle(false, "READY");
            percent.text = "";
            status.text = "Ready";
            fillGlow.enabled = false;
            energy.enabled = true;
            energy.type = Image.Type.Filled;
            energy.fillAmount = 1;
            segment.sizeDelta = new Vector2(EnergyWidth, EnergyHeight);
            segment.anchoredPosition = Vector2.zero;
            if (retryButton) retryButton.gameObject.SetActive(false);
        }

        // ---------- animation ----------

        private void Update()
        {
            // Intro completion is recorded once for all views, and the caption is refreshed to
            // change from "Opening effect" to "Waiting for initialization".
            if (firstRenderAt >= 0d && !introCompleted && IntroRemaining <= 0f)
            {
                introCompleted = true;
                if (!failed) FillCaption();
            }
            if (failed) return;
            clock += Time.unscaledDeltaTime;

            // The spark's alpha swings between 0.15 and 0.55, one cycle about every 4.5 s.
            if (logoSpark) logoSpark.color = new Color(1f, .8f, .5f, .15f + .4f * (.5f + .5f * Mathf.Sin(clock * 1.4f)));
            if (vortex)
            {
                // The vortex turns 7 degrees per second while its alpha swings between 0.2 and
                // 0.4.
                vortex.rectTransform.localRotation = Quaternion.Euler(0, 0, clock * 7f);
                vortex.color = new Color(1f, 1f, 1f, .3f + .1f * Mathf.Sin(clock * 1.5f));
            }
            // Decorations keep animating after Complete, but the fill stays fixed.
            if (completed) return;
            if (measurable)
                // Measured progress: the shown value never decreases.
                shown = Mathf.MoveTowards(shown, target, Time.unscaledDeltaTime);
            else
            {
                // Fraction of the intro elapsed: 0 before the first render, and 0.5 at 0.45 s
                // after it.
                float elapsed = firstRenderAt < 0d ? 0f :
                    Mathf.Clamp01((float)((Time.realtimeSinceStartupAsDouble - firstRenderAt) / MinimumIntroSeconds));
                // After Close the cap becomes the larger of the stage target and the intro
                // fraction, so the bar reaches full when the intro ends. Before Close, stage mode
                // caps at its target. Otherwise the cap is 0 and the bar only holds its position.
                float interfaceMaximum = closeRequested ? Mathf.Max(target, elapsed)
                    : stageBased ? target : 0f;
                shown = Mathf.Max(shown, sharedVisualFill);
                // Easing runs at two units per second, and the Max keeps the bar from moving
                // backward.
                shown = Mathf.MoveTowards(shown,
                    Mathf.Max(shown, interfaceMaximum),
                    Time.unscaledDeltaTime * 2f);
                // Publishes the new high so that other or later instances never show less.
                sharedVisualFill = Mathf.Max(sharedVisualFill, shown);
            }
            energy.fillAmount = shown;
            fillGlow.enabled = shown > 0 && shown < 1;
            fillGlow.rectTransform.anchoredPosition = new Vector2(
                EnergyWidth * shown - 9f, -2f);
            // Flooring means 0.999 reads 99%, and 100% appears only at a true full bar.
            percent.text = measurable ? Mathf.FloorToInt(shown * 100f).ToString() + "%" : "";
            if (closeRequested && introCompleted && shown >= 1f)
            {
                // The first full frame is recorded here, and the overlay is destroyed on a later
                // frame.
                if (fullFrame < 0) fullFrame = Time.frameCount;
                else if (Time.frameCount > fullFrame) {
                    HideNow(); return;
                }
            }
        }

        public void Close()
        {
            // Ignored while failed or when already requested. Clearing completed and measurable
            // routes Update into the path that fills to full and then hides.
            if (closeRequested || failed) return;
            InitializationSucceeded();
            completed = measurable = false;
            closeRequested = true;
            FillCaption();
        }

        private void HideNow()
        {
            // Deactivating first removes the overlay this frame, because Destroy only takes effect
            // at the end of the frame.
            gameObject.SetActive(false);
            Destroy(gameObject);
        }

        // ---------- builders ----------

        private static RectTransform Rect(string name, Transform parent,
            float x, float y, float w, float h)
        {
            RectTransform rt = new GameObject(name, typeof(RectTransform)).transform as RectTransform;
            rt.SetParent(parent, false);
            // Anchors and pivot sit at the top-left corner and y is negated, so y=680 becomes
            // anchoredPosition.y −680.
            rt.anchorMin = rt.anchorMax = rt.pivot = new Vector2(0, 1);
            rt.anchoredPosition = new Vector2(x, -y);
            rt.sizeDelta = new Vector2(w, h);
            return rt;
        }

        private static Image Picture(string name, Transform parent,
            Sprite sprite, float x, float y, float w, float h)
        {
            RectTransform rt = Rect(name, parent, x, y, w, h);
            Image img = rt.gameObject.AddComponent<Image>();
            img.sprite = sprite;
            img.preserveAspect = true;
            img.raycastTarget = false;
            // When a sprite is missing (Resources.Load returns null), a dark purple box stands in
            // for it.
            img.color = sprite ? Color.white : new Color(.1f, .03f, .15f);
            return img;
        }

        private static Text TextAt(Transform parent, string text,
            int size, float x, float y, float w, float h)
        {
            // The GameObject is named after its initial text.
            Text t = Rect(text, parent, x, y, w, h).gameObject.AddComponent<Text>();
            t.font = Resources.GetBuiltinResource<Font>("LegacyRuntime.ttf");
            t.fontSize = size;
            t.color = new Color(.91f, .75f, .43f);
            t.alignment = TextAnchor.MiddleCenter;
            t.text = text;
            t.raycastTarget = false;
            return t;
        }
    }

    // Keeps the thin loading root inside Screen.safeArea on physical devices.
    public sealed class LoadingSafeArea : MonoBehaviour
    {
        private void LateUpdate()
        {
            // Converts the safe area from pixels to normalized anchors. Example: a 1170×2532
            // screen with safe-area yMin 102 gives anchorMin.y ≈ 0.040.
            RectTransform rt = (RectTransform)transform;
            Rect area = Screen.safeArea;
            // Skips the update while the screen size is zero, which avoids a division by zero.
            if (Screen.width <= 0 || Screen.height <= 0) return;
            rt.anchorMin = area.min / new Vector2(Screen.width, Screen.height);
            rt.anchorMax = area.max / new Vector2(Screen.width, Screen.height);
            // Zero offsets make the rect cover exactly the anchored safe area.
            rt.offsetMin = rt.offsetMax = Vector2.zero;
        }
    }
}
