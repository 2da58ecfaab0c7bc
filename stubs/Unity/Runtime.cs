/*
 * Stand-in for Unity's runtime services (UnityEngine: Time, Screen, Application, Debug, LogType,
 * Resources, Sprite, Font, JsonUtility; UnityEngine.Scripting.APIUpdating.MovedFromAttribute),
 * only the members the launch scene uses. Time is engine time, advanced by the host's frames.
 * The host sets the screen and the data paths. There is no art: Resources finds nothing, and
 * GetBuiltinResource gives a font by its name. JsonUtility hands on to System.Text.Json.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Text.Json;

namespace UnityEngine
{
    public static class Time
    {
        public static int frameCount { get; private set; }

        public static float unscaledDeltaTime { get; private set; }

        public static double realtimeSinceStartupAsDouble { get; private set; }

        internal static void Advance(float deltaTime)
        {
            frameCount++;
            unscaledDeltaTime = deltaTime;
            realtimeSinceStartupAsDouble += deltaTime;
        }
    }

    // The device's screen, set by the host.
    public static class Screen
    {
        public static int width { get; set; } = 1080;

        public static int height { get; set; } = 1920;

        public static Rect safeArea { get; set; } = new Rect(0, 0, 1080, 1920);
    }

    public enum LogType { Warning, Log, Exception }

    public static class Application
    {
        public delegate void LogCallback(string condition, string stackTrace, LogType type);

        public static event LogCallback logMessageReceived;

        public static string persistentDataPath { get; set; } = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "unity3d", Assembly.GetEntryAssembly()?.GetName().Name ?? "Player");

        public static string streamingAssetsPath { get; set; } = Path.Combine(AppContext.BaseDirectory, "StreamingAssets");

        internal static void Log(string condition, string stackTrace, LogType type) => logMessageReceived?.Invoke(condition, stackTrace, type);
    }

    public static class Debug
    {
        public static void Log(object message) => Application.Log(message?.ToString(), new StackTrace(1).ToString(), LogType.Log);

        public static void LogWarning(object message) => Application.Log(message?.ToString(), new StackTrace(1).ToString(), LogType.Warning);

        // The condition is the exception's type and message; the stack goes apart.
        public static void LogException(Exception exception) =>
            Application.Log(exception.GetType().Name + ": " + exception.Message, exception.StackTrace ?? "", LogType.Exception);
    }

    public sealed class Sprite : Object { }

    public sealed class Font : Object { }

    public static class Resources
    {
        public static T Load<T>(string path) where T : Object => null;

        public static T GetBuiltinResource<T>(string path) where T : Object, new() => new T { name = path };
    }

    public static class JsonUtility
    {
        // Public fields, as Unity's serializer reads them.
        public static T FromJson<T>(string json) => JsonSerializer.Deserialize<T>(json, new JsonSerializerOptions { IncludeFields = true });
    }
}

namespace UnityEngine.Scripting.APIUpdating
{
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct | AttributeTargets.Interface | AttributeTargets.Enum)]
    public sealed class MovedFromAttribute : Attribute
    {
        public MovedFromAttribute(bool autoUpdateAPI, string sourceNamespace, string sourceAssembly, string sourceClassName) { }
    }
}
