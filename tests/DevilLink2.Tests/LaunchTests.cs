/*
 * Drives the launcher scene end to end through the engine player. Each test publishes files on a
 * local patch server and writes a hotpatch.json into StreamingAssets that points at it. It then
 * builds a scene with a canvas image and a Launch component and runs frames until the scene
 * unloads. Run records every new status text from the loading view, so the tests can check stage
 * order, the failure message, retry, and which files the server had to serve again.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

namespace DevilLink2.Tests
{
    public sealed class LaunchTests : EngineTest
    {
        /// <summary>
        /// Each test gets its own server; Dispose releases it after the scenes are unloaded.
        /// </summary>
        private readonly PatchServer server = new PatchServer();
        private readonly List<string> statuses = new List<string>();
        private Image sceneImage;

        public LaunchTests()
        {
            Directory.CreateDirectory(Application.streamingAssetsPath);
            // The base constructor has already set streamingAssetsPath into the temp folder.
            // Launch reads baseUrl and "Game" as the scene to open from here.
            File.WriteAllText(Path.Combine(Application.streamingAssetsPath, "hotpatch.json"),
                "{ \"baseUrl\": \"" + server.BaseUrl + "\", \"gameScene\": \"Game\" }");
        }

        // Builds the launcher scene as the host does: UI of its own and the Launch component.
        private Scene StartLauncher()
        {
            Scene scene = NewLauncherScene();
            GameObject canvas = new GameObject("Canvas", typeof(RectTransform), typeof(Canvas));
            // Kept so a test can check that the launcher disables the host's own title image.
            sceneImage = new GameObject("Title", typeof(RectTransform), typeof(Image)).GetComponent<Image>();
            sceneImage.transform.SetParent(canvas.transform, false);
            new GameObject("Launcher", typeof(Launch));
            return scene;
        }

        /// <summary>
        /// SingleOrDefault yields null while no loading view exists, and Unity's bool conversion
        /// then makes View(launcher) false in a fail predicate.
        /// </summary>
        private static GameObject View(Scene scene) => scene.GetRootGameObjects().SingleOrDefault(g => g.name == "DevilLink2Loading");

        private static Text ViewText(Scene scene, string name) =>
            View(scene).GetComponentsInChildren<Text>(true).Single(t => t.gameObject.name == name);

        // Runs frames until the launcher scene is gone or fail holds, noting each new status.
        private void Run(Scene scene, Func<bool> fail = null) => RunFrames(() => !scene.isLoaded || (fail?.Invoke() ?? false), () =>
        {
            // After the final frame the scene may already be unloaded and its objects gone, so
            // nothing is read then.
            if (!scene.isLoaded) return;
            string status = ViewText(scene, "Initializing game").text;
            // Only a change is appended, so statuses holds each distinct text in the order it
            // appeared.
            if (statuses.LastOrDefault() != status) statuses.Add(status);
        });

        private string Local(string path) => File.ReadAllText(Path.Combine(Application.persistentDataPath, path));

        [Fact]
        public void PipelineDownloadsThePatchAndOpensTheGameScene()
        {
            server.Publish(("Data/items.csv", "sword,12\n"), ("strings.txt", "title=Devil Link\n"));
            Scene launcher = StartLauncher();
            Launch launch = launcher.GetRootGameObjects().Single(g => g.name == "Launcher").GetComponent<Launch>();

            Run(launcher);

            Assert.Equal("sword,12\n", Local("Data/items.csv"));
            Assert.Equal("title=Devil Link\n", Local("strings.txt"));
            // The launcher turns off the host UI it found in the scene.
            Assert.False(sceneImage.enabled);
            string[] stages = { "Checking resources", "Resources ready · preparing game scene", "Loading resources", "Preparing game interface" };
            // FindIndex gives the first status ending in each stage. If any stage is missing or
            // the indices are out of order, the assertion fails and prints the whole status list.
            int[] seen = stages.Select(stage => statuses.FindIndex(s => s.EndsWith(stage))).ToArray();
            Assert.True(seen.All(i => i >= 0) && seen.SequenceEqual(seen.OrderBy(i => i)), string.Join(" / ", statuses));
            Assert.Equal("Game", SceneManager.GetActiveScene().name);
            Assert.False(launcher.isLoaded);
            // Unity's overloaded == reports a destroyed component as null, so this shows Launch
            // went away with its scene.
            Assert.True(launch == null);
        }

        [Fact]
        public void FailedUpdateShowsTheExceptionAndRetrySucceeds()
        {
            server.Publish(("Data/items.csv", "sword,12\n"));
            // Overwriting after Publish makes the served content differ from what the index
            // promises.
            server.Write("Data/items.csv", "sword,99\n");
            Scene launcher = StartLauncher();

            // Stops as soon as the failure label is active instead of waiting for the scene to
            // unload.
            Run(launcher, () => View(launcher) && ViewText(launcher, "LOADING FAILED").gameObject.activeInHierarchy);

            Assert.StartsWith("InvalidDataException: Data/items.csv does not match the patch index", ViewText(launcher, "Initializing game").text);
            // The mismatched download leaves nothing behind in the Data folder.
            Assert.Empty(Directory.GetFiles(Path.Combine(Application.persistentDataPath, "Data")));
            server.Write("Data/items.csv", "sword,12\n");
            Button retry = View(launcher).GetComponentsInChildren<Button>(false).Single();
            // Posting to the main thread makes the click run inside a player frame, as a real
            // click would.
            Player.MainThread.Post(_ => retry.onClick.Invoke(), null);
            Run(launcher);

            Assert.Equal("sword,12\n", Local("Data/items.csv"));
            Assert.Equal("Game", SceneManager.GetActiveScene().name);
        }

        [Fact]
        public void ChangedLocalFileIsDownloadedAgain()
        {
            server.Publish(("a.txt", "alpha\n"), ("b.txt", "beta\n"));
            Run(StartLauncher());
            Unload(SceneManager.GetActiveScene());
            File.WriteAllText(Path.Combine(Application.persistentDataPath, "a.txt"), "tampered\n");

            Run(StartLauncher());

            Assert.Equal("alpha\n", Local("a.txt"));
            // Only the tampered a.txt is fetched a second time; unchanged b.txt is served once
            // over both launches.
            Assert.Equal(2, server.Requests["/a.txt"]);
            Assert.Equal(1, server.Requests["/b.txt"]);
        }

        public override void Dispose()
        {
            // Scenes unload first, while the server is still up, then the server is disposed.
            base.Dispose();
            server.Dispose();
        }
    }
}
