/*
 * Stand-in for the Unity player's main loop: the part the host runs. Player.Frame runs one frame
 * as Unity does (continuations posted to the main thread, scene loads, pending Starts, Update,
 * LateUpdate, the canvases' render event, end-of-frame destroys) with Player.MainThread as the
 * SynchronizationContext, so an await started in a frame continues in a later frame, on the loop.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public static class Player
    {
        private static readonly MainThreadContext mainThread = new MainThreadContext();

        /// <summary>
        /// The main thread's context: a callback posted to it runs at the start of the next frame.
        /// </summary>
        public static SynchronizationContext MainThread => mainThread;

        /// <summary>
        /// Runs one frame that lasts deltaTime seconds of engine time.
        /// </summary>
        public static void Frame(float deltaTime)
        {
            SynchronizationContext previous = SynchronizationContext.Current;
            SynchronizationContext.SetSynchronizationContext(mainThread);
            try
            {
                Time.Advance(deltaTime);
                mainThread.Run();
                SceneManager.Step();
                foreach (MonoBehaviour b in Behaviours())
                    if (!b.started && b.isActiveAndEnabled)
                    {
                        b.started = true;
                        b.Send("Start");
                    }
                foreach (MonoBehaviour b in Behaviours())
                    if (b.started && b.isActiveAndEnabled) b.Send("Update");
                foreach (MonoBehaviour b in Behaviours())
                    if (b.started && b.isActiveAndEnabled) b.Send("LateUpdate");
                Canvas.Render();
                Object.DestroyPending();
            }
            finally
            {
                SynchronizationContext.SetSynchronizationContext(previous);
            }
        }

        private static List<MonoBehaviour> Behaviours() => SceneManager.Loaded
            .SelectMany(s => s.roots.ToArray()).SelectMany(g => g.GetComponentsInChildren<MonoBehaviour>(false)).ToList();

        private sealed class MainThreadContext : SynchronizationContext
        {
            private readonly ConcurrentQueue<(SendOrPostCallback, object)> posted = new ConcurrentQueue<(SendOrPostCallback, object)>();

            public override void Post(SendOrPostCallback d, object state) => posted.Enqueue((d, state));

            public override SynchronizationContext CreateCopy() => this;

            // Runs what was posted before this frame; what these callbacks post waits for the next.
            internal void Run()
            {
                for (int n = posted.Count; n > 0 && posted.TryDequeue(out (SendOrPostCallback callback, object state) item); n--)
                    try { item.callback(item.state); }
                    catch (Exception e) { Debug.LogException(e); }
            }
        }
    }
}
