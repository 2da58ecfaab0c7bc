using System;
using System.IO;
using System.Net.Http;
using System.Security.Cryptography;
using System.Threading;
using Cysharp.Threading.Tasks;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace HotPatch
{
    /// <summary>
    /// Hot-patch resources: the files of the patch index kept up to date under
    /// Application.persistentDataPath, and the game scene. The patch base URL and the scene's name
    /// come from hotpatch.json in StreamingAssets.
    /// </summary>
    public sealed class HotPatchLaunchResources : ILaunchResources
    {
        [Serializable]
        public sealed class Settings
        {
            public string baseUrl;
            public string gameScene;
        }

        [Serializable]
        public sealed class PatchIndex
        {
            public string version;
            public PatchFile[] files;
        }

        [Serializable]
        public sealed class PatchFile
        {
            public string path;
            public long size;
            public string sha256;
        }

        private static readonly HttpClient http = new HttpClient();
        private Settings settings;
        private AsyncOperation sceneLoad;

        /// <summary>
        /// Reads index.json at the base URL and downloads each listed file whose local copy is
        /// missing or differs, through a temp file that must match the index before it replaces
        /// the copy.
        /// </summary>
        public async UniTask UpdateAsync(CancellationToken ct)
        {
            settings = JsonUtility.FromJson<Settings>(File.ReadAllText(Path.Combine(Application.streamingAssetsPath, "hotpatch.json")));
            Uri baseUri = new Uri(settings.baseUrl);
            PatchIndex index = JsonUtility.FromJson<PatchIndex>(await http.GetStringAsync(new Uri(baseUri, "index.json"), ct));
            int downloaded = 0;
            foreach (PatchFile file in index.files)
            {
                string local = Path.Combine(Application.persistentDataPath, file.path);
                if (Matches(local, file)) continue;
                Directory.CreateDirectory(Path.GetDirectoryName(local));
                string temp = local + ".tmp";
                using (HttpResponseMessage response = await http.GetAsync(new Uri(baseUri, file.path), HttpCompletionOption.ResponseHeadersRead, ct))
                {
                    response.EnsureSuccessStatusCode();
                    using (FileStream output = File.Create(temp))
                        await response.Content.CopyToAsync(output, ct);
                }
                if (!Matches(temp, file))
                {
                    File.Delete(temp);
                    throw new InvalidDataException(file.path + " does not match the patch index (size " + file.size + ", SHA-256 " + file.sha256 + ")");
                }
                File.Move(temp, local, true);
                downloaded++;
            }
            Debug.Log("Hot patch " + index.version + ": " + downloaded + " of " + index.files.Length + " files downloaded to " + Application.persistentDataPath);
        }

        /// <summary>
        /// Loads the game scene additively with activation held back, as progress 0 to 1.
        /// </summary>
        public async UniTask LoadAsync(Action<float> progress, CancellationToken ct)
        {
            // One frame first, so the view shows the finished update before the load starts.
            await UniTask.Yield();
            sceneLoad = SceneManager.LoadSceneAsync(settings.gameScene, LoadSceneMode.Additive);
            sceneLoad.allowSceneActivation = false;
            // A held load stops at 0.9.
            while (sceneLoad.progress < .9f)
            {
                progress(sceneLoad.progress / .9f);
                await UniTask.Yield();
                ct.ThrowIfCancellationRequested();
            }
            progress(1f);
        }

        public async UniTask ActivateSceneAsync()
        {
            sceneLoad.allowSceneActivation = true;
            while (!sceneLoad.isDone) await UniTask.Yield();
            SceneManager.SetActiveScene(SceneManager.GetSceneByName(settings.gameScene));
        }

        private static bool Matches(string path, PatchFile file)
        {
            if (!File.Exists(path) || new FileInfo(path).Length != file.size) return false;
            using (FileStream stream = File.OpenRead(path))
                return Convert.ToHexString(SHA256.HashData(stream)).Equals(file.sha256, StringComparison.OrdinalIgnoreCase);
        }
    }
}
