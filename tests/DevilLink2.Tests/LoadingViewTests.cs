/*
 * Checks GameLoadingView's progress bar and failure state directly, without the launcher or any
 * network. Each test creates the view under an object in a fresh launcher scene. It then advances
 * the player in 0.1 s frames so the animated fill can reach its target. Parts are found by game
 * object name, including the text named "" that shows the percentage.
 */
using System.Collections.Generic;
using System.Linq;
using DevilLink2.Loading;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace DevilLink2.Tests
{
    public sealed class LoadingViewTests : EngineTest
    {
        private readonly GameLoadingView view;

        public LoadingViewTests()
        {
            NewLauncherScene();
            view = GameLoadingView.Create(new GameObject("Launcher").transform);
        }

        /// <summary>
        /// The double cast through object lets one helper search for any component type by its game
        /// object's name.
        /// </summary>
        private T Part<T>(string name) => view.GetComponentsInChildren<T>(true).Single(p => ((Component)(object)p).gameObject.name == name);

        private float Fill => Part<Image>("PurpleEnergy").fillAmount;

        private static void Frames(int count)
        {
            for (int i = 0; i < count; i++) Player.Frame(.1f);
        }

        [Fact]
        public void StageTargetsOnlyRise()
        {
            // The false stage, Resources ready, is lower than the one already reached, so after
            // ten frames the fill stays at 2/3 instead of dropping to 1/3.
            view.StageCompleted(true, "Preparing game interface");
            view.StageCompleted(false, "Resources ready");
            Frames(10);

            Assert.Equal(2f / 3f, Fill, 3);
        }

        [Fact]
        public void MeasuredModeRestartsAtZeroAndClamps()
        {
            view.StageCompleted(false, "Resources ready");
            Frames(10);
            Assert.Equal(1f / 3f, Fill, 3);

            // Entering measured mode drops the fill to 0 at once. A fraction of 7 is clamped, so
            // the bar settles at 1 and the text reads 100%.
            view.Measured("Downloading", .5f);
            Assert.Equal(0f, Fill);
            view.Measured("Downloading", 7f);
            Frames(15);

            Assert.Equal(1f, Fill);
            Assert.Equal("100%", Part<Text>("").text);
        }

        [Fact]
        public void FailedViewCannotBeClosedAndIndeterminateEmptiesTheBar()
        {
            view.StageCompleted(true, "Preparing game interface");
            Frames(10);
            view.ShowFailure("IOException: disk full", () => { });
            // Close after a failure is ignored; the view stays up with its message and Retry
            // button.
            view.Close();
            Frames(30);

            Assert.True(view.gameObject.activeInHierarchy);
            Assert.True(Part<Text>("LOADING FAILED").gameObject.activeInHierarchy);
            Assert.Equal("IOException: disk full", Part<Text>("Initializing game").text);
            Assert.True(Part<Button>("Retry").gameObject.activeInHierarchy);

            // Leaving the failed state empties the bar and hides Retry again.
            view.Indeterminate("Retrying initialization");
            Frames(10);
            Assert.Equal(0f, Fill);
            Assert.False(Part<Button>("Retry").gameObject.activeInHierarchy);
        }

        [Fact]
        public void CloseHidesTheViewOneFrameAfterTheBarIsDrawnFull()
        {
            List<float> fills = new List<float>();
            view.Close();
            // Fills are recorded only while the view exists. The last recorded one is full, and
            // exactly one frame shows a full bar before the view is destroyed.
            RunFrames(() => view == null, () => { if (view) fills.Add(Fill); });

            Assert.Equal(1f, fills.Last());
            Assert.Single(fills, f => f >= 1f);
        }

        [Fact]
        public void DismissForRecoveryHidesTheView()
        {
            // The view is hidden immediately and destroyed on the next frame.
            view.DismissForRecovery();
            Assert.False(view.gameObject.activeInHierarchy);
            Frames(1);
            Assert.True(view == null);
        }

        [Fact]
        public void SafeAreaAnchorsFollowScreenSafeArea()
        {
            (int width, int height, Rect area) = (Screen.width, Screen.height, Screen.safeArea);
            (Screen.width, Screen.height, Screen.safeArea) = (1000, 2000, new Rect(0, 100, 1000, 1800));
            // One frame lets LoadingSafeArea read the changed screen. The statics are restored
            // before the assertions so a failure cannot leak them into later tests.
            Frames(1);
            (Screen.width, Screen.height, Screen.safeArea) = (width, height, area);

            RectTransform safeArea = (RectTransform)view.GetComponentsInChildren<LoadingSafeArea>(true).Single().transform;
            // Anchors are the safe rect divided by screen size: y 100/2000 = .05 and
            // (100+1800)/2000 = .95, with x spanning 0 to 1000/1000 = 1.
            Assert.Equal((0f, .05f, 1f, .95f), (safeArea.anchorMin.x, safeArea.anchorMin.y, safeArea.anchorMax.x, safeArea.anchorMax.y));
        }
    }
}
