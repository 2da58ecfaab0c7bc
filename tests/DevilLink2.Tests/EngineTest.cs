using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

// The engine stand-in is one process-wide player, so the tests take turns.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace DevilLink2.Tests
{
    /// <summary>
    /// Plays the host: makes launcher scenes, runs frames, and unloads every scene at the end.
    /// </summary>
    public abstract class EngineTest : IDisposable
    {
        private readonly List<Scene> scenes = new List<Scene>();
        protected readonly string dataFolder = Directory.CreateTempSubdirectory("devillink2-").FullName;

        protected EngineTest()
        {
            Application.persistentDataPath = Path.Combine(dataFolder, "persistent");
            Application.streamingAssetsPath = Path.Combine(dataFolder, "StreamingAssets");
        }

        protected Scene NewLauncherScene()
        {
            Scene scene = SceneManager.CreateScene("Launcher");
            SceneManager.SetActiveScene(scene);
            scenes.Add(scene);
            return scene;
        }

        /// <summary>
        /// Runs frames of 0.1 s, calling afterFrame after each, until done holds; each frame waits a
        /// little so that downloads can finish in real time.
        /// </summary>
        protected static void RunFrames(Func<bool> done, Action afterFrame = null)
        {
            for (int i = 0; i < 2000 && !done(); i++)
            {
                Player.Frame(.1f);
                afterFrame?.Invoke();
                Thread.Sleep(2);
            }
            Assert.True(done());
        }

        protected static void Unload(Scene scene)
        {
            SceneManager.UnloadSceneAsync(scene);
            RunFrames(() => !scene.isLoaded);
        }

        public virtual void Dispose()
        {
            scenes.Add(SceneManager.GetActiveScene());
            foreach (Scene scene in scenes)
                if (scene.isLoaded) Unload(scene);
            Directory.Delete(dataFolder, true);
        }
    }
}
