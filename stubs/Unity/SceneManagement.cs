/*
 * Stand-in for Unity's scenes (UnityEngine.SceneManagement: Scene, SceneManager, LoadSceneMode;
 * UnityEngine.AsyncOperation). A scene holds its root objects. There are no scene assets: a scene
 * loaded by name starts empty. Loads and unloads advance once a frame; a load waits at 0.9 until
 * allowSceneActivation is set, as Unity's does.
 */
using System;
using System.Collections.Generic;

namespace UnityEngine.SceneManagement
{
    internal sealed class SceneData
    {
        public string name;
        public bool loaded = true;
        public readonly List<GameObject> roots = new List<GameObject>();
    }

    public readonly struct Scene : IEquatable<Scene>
    {
        internal readonly SceneData data;

        internal Scene(SceneData data) { this.data = data; }

        public string name => data?.name;

        public bool isLoaded => data != null && data.loaded;

        public bool IsValid() => data != null;

        public GameObject[] GetRootGameObjects() => data.roots.ToArray();

        public bool Equals(Scene other) => data == other.data;
        public override bool Equals(object obj) => obj is Scene other && Equals(other);
        public override int GetHashCode() => data?.GetHashCode() ?? 0;
        public static bool operator ==(Scene a, Scene b) => a.data == b.data;
        public static bool operator !=(Scene a, Scene b) => a.data != b.data;
    }

    public enum LoadSceneMode { Additive }

    public static class SceneManager
    {
        private static readonly List<SceneData> loaded = new List<SceneData>();
        private static readonly List<AsyncOperation> operations = new List<AsyncOperation>();
        private static SceneData active;

        internal static IEnumerable<SceneData> Loaded => loaded.ToArray();

        /// <summary>
        /// Creates an empty loaded scene; the first scene becomes the active one.
        /// </summary>
        public static Scene CreateScene(string sceneName)
        {
            SceneData scene = new SceneData { name = sceneName };
            loaded.Add(scene);
            active ??= scene;
            return new Scene(scene);
        }

        public static Scene GetActiveScene() => new Scene(active);

        public static bool SetActiveScene(Scene scene)
        {
            if (!scene.isLoaded) return false;
            active = scene.data;
            return true;
        }

        public static Scene GetSceneByName(string name) => new Scene(loaded.Find(s => s.name == name));

        public static void MoveGameObjectToScene(GameObject go, Scene scene)
        {
            go.sceneData.roots.Remove(go);
            go.sceneData = scene.data;
            scene.data.roots.Add(go);
        }

        public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode)
        {
            AsyncOperation load = new AsyncOperation(.25f, () => CreateScene(sceneName));
            operations.Add(load);
            return load;
        }

        /// <summary>
        /// Destroys the scene's objects and removes it; another loaded scene becomes active if it
        /// was the active one.
        /// </summary>
        public static AsyncOperation UnloadSceneAsync(Scene scene)
        {
            AsyncOperation unload = new AsyncOperation(1f, () =>
            {
                if (!scene.isLoaded) return;
                scene.data.loaded = false;
                foreach (GameObject root in scene.GetRootGameObjects()) root.Teardown();
                loaded.Remove(scene.data);
                if (active == scene.data) active = loaded.Count > 0 ? loaded[0] : null;
            });
            operations.Add(unload);
            return unload;
        }

        internal static void Step()
        {
            foreach (AsyncOperation operation in operations.ToArray())
            {
                operation.Step();
                if (operation.isDone) operations.Remove(operation);
            }
        }
    }
}

namespace UnityEngine
{
    public class AsyncOperation
    {
        private readonly float step;
        private readonly Action finish;

        internal AsyncOperation(float step, Action finish)
        {
            this.step = step;
            this.finish = finish;
        }

        public float progress { get; private set; }

        public bool isDone { get; private set; }

        public bool allowSceneActivation { get; set; } = true;

        // One frame of work: progress rises to 0.9, where the operation waits for
        // allowSceneActivation; then it finishes.
        internal void Step()
        {
            if (progress < .9f) progress = Math.Min(.9f, progress + step);
            else if (allowSceneActivation)
            {
                finish();
                progress = 1f;
                isDone = true;
            }
        }
    }
}
