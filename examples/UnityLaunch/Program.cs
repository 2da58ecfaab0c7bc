/*
 * Does the host's part for the Unity launch scene, over the engine stand-in: builds the launcher
 * scene (a canvas of the scene's own and the Launch component), runs frames until the launcher
 * scene is gone, and prints the loading view's title, status and percent whenever they change.
 * When the view shows RETRY, it presses it once the patch server (hotpatch.json) answers again.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net.Http;
using System.Text.Json;
using System.Threading;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

Scene launcher = SceneManager.CreateScene("Launcher");
GameObject canvas = new GameObject("TitleCanvas", typeof(RectTransform), typeof(Canvas));
Image background = new GameObject("Background", typeof(RectTransform), typeof(Image)).GetComponent<Image>();
background.transform.SetParent(canvas.transform, false);
Text tapToStart = new GameObject("TapToStart", typeof(RectTransform), typeof(Text)).GetComponent<Text>();
tapToStart.transform.SetParent(canvas.transform, false);
tapToStart.text = "Tap to start";
new GameObject("Launcher", typeof(Launch));

string baseUrl = JsonDocument.Parse(File.ReadAllText(Path.Combine(Application.streamingAssetsPath, "hotpatch.json")))
    .RootElement.GetProperty("baseUrl").GetString();
Console.WriteLine("Patch server " + baseUrl + ", data in " + Application.persistentDataPath);
Application.logMessageReceived += (condition, stack, type) => Console.WriteLine("        log " + type + ": " + condition);

HttpClient http = new HttpClient();
Stopwatch clock = Stopwatch.StartNew();
string shown = null;
bool uiHidden = false;
double nextProbe = 0;
while (launcher.isLoaded)
{
    Thread.Sleep(16);
    Player.Frame(1f / 60f);
    if (!uiHidden && !background.enabled && !tapToStart.enabled)
    {
        uiHidden = true;
        Console.WriteLine("        scene UI hidden: Background, TapToStart");
    }
    GameObject view = launcher.isLoaded ? Array.Find(launcher.GetRootGameObjects(), g => g.name == "DevilLink2Loading") : null;
    if (!view) continue;
    // The view's texts are named after the text they are created with.
    Text[] texts = view.GetComponentsInChildren<Text>(true);
    Text heading = Array.Find(texts, t => t.gameObject.name == "LOADING FAILED");
    Text status = Array.Find(texts, t => t.gameObject.name == "Initializing game");
    Text percent = Array.Find(texts, t => t.gameObject.name == "");
    string state = "title: " + (heading.gameObject.activeInHierarchy ? heading.text : "(loading art)")
        + " | status: " + status.text + " | percent: " + percent.text;
    if (state != shown) Console.WriteLine($"{clock.Elapsed.TotalSeconds,6:F2}s {shown = state}");
    Button[] retry = view.GetComponentsInChildren<Button>(false);
    if (retry.Length == 0 || clock.Elapsed.TotalSeconds < nextProbe) continue;
    nextProbe = clock.Elapsed.TotalSeconds + .5;
    try { http.GetAsync(baseUrl).GetAwaiter().GetResult().Dispose(); }
    catch (HttpRequestException) { continue; }
    Console.WriteLine($"{clock.Elapsed.TotalSeconds,6:F2}s patch server answers: RETRY pressed");
    // A click is handled on the main thread, in the next frame.
    Player.MainThread.Post(_ => retry[0].onClick.Invoke(), null);
}
Console.WriteLine($"{clock.Elapsed.TotalSeconds,6:F2}s game scene active: {SceneManager.GetActiveScene().name}; launcher scene unloaded");
