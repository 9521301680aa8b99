// Stand-in for the engine's player loop, Time and coroutines (UnityEngine), written from the callers.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;

namespace UnityEngine
{
    // A stand-in member of its own (the engine has no such type): the start program runs the frames with it.
    public static class FrameLoop
    {
        static readonly List<Coroutine> running = new();
        static readonly List<(Object obj, float at)> doomed = new();
        static bool inEndOfFrame;
        static double lastFrame = -1;

        // Runs frames at a steady rate until Application.Quit, then sends OnApplicationQuit and tears the scene down.
        public static void Run(int framesPerSecond = 60)
        {
            double period = 1.0 / Math.Max(1, framesPerSecond);
            while (!Application.quitRequested)
            {
                double start = Time.clock.Elapsed.TotalSeconds;
                Step();
                double rest = period - (Time.clock.Elapsed.TotalSeconds - start);
                if (rest > 0 && !Application.quitRequested) Thread.Sleep(TimeSpan.FromSeconds(rest));
            }
            foreach (var mb in Behaviours()) mb.Send("OnApplicationQuit");
            PlayerPrefs.Save();
            foreach (var g in GameObject.all.ToList()) if (g.transform.parent == null) g.DoDestroy();
        }

        static List<MonoBehaviour> Behaviours() =>
            GameObject.all.ToList().Where(g => g.activeInHierarchy).SelectMany(g => g.comps.OfType<MonoBehaviour>()).ToList();

        // One frame: Time update, Start for new components, FixedUpdate and the physics step's trigger messages, Update,
        // coroutines, LateUpdate, the UI's layout, each enabled camera's render, OnGUI, end-of-frame coroutines, destroys.
        public static void Step()
        {
            double now = Time.clock.Elapsed.TotalSeconds;
            Time.deltaTime = lastFrame < 0 ? 1f / 60f : (float)Math.Min(now - lastFrame, 1.0 / 3);
            lastFrame = now;
            Time.time += Time.deltaTime;
            Time.frameCount++;
            var mbs = Behaviours();
            foreach (var mb in mbs) if (!mb.started && mb.awoken && !mb.destroyed && mb.isActiveAndEnabled) mb.CallStart();
            // FixedUpdate runs exactly once per frame here, whereas Unity runs it on a fixed
            // timestep, zero or several times per frame depending on the time elapsed.
            foreach (var mb in mbs) if (mb.started && !mb.destroyed && mb.isActiveAndEnabled) mb.Send("FixedUpdate");
            Physics.SendTriggers();
            foreach (var mb in mbs) if (mb.started && !mb.destroyed && mb.isActiveAndEnabled) mb.Send("Update");
            RunCoroutines(false);
            foreach (var mb in mbs) if (mb.started && !mb.destroyed && mb.isActiveAndEnabled) mb.Send("LateUpdate");
            UI.LayoutGroup.PlaceAll();
            foreach (var cam in Camera.allCameras.OrderBy(c => c.depth)) cam.Render();
            // OnGUI is sent once per frame with no GUI event, whereas Unity calls it several times
            // per frame, once for each event such as layout, repaint and input.
            foreach (var mb in mbs) if (mb.started && !mb.destroyed && mb.isActiveAndEnabled) mb.Send("OnGUI");
            RunCoroutines(true);
            List<Object> due;
            lock (doomed) { due = doomed.Where(d => d.at <= Time.time).Select(d => d.obj).ToList(); doomed.RemoveAll(d => d.at <= Time.time); }
            // Destroys happen here after rendering and OnGUI, so an object destroyed this frame is
            // still drawn. Unity carries them out after the Update loop but before rendering.
            foreach (var o in due) if (o) o.DoDestroy();
        }

        internal static void ScheduleDestroy(Object o, float delay) { lock (doomed) doomed.Add((o, Time.time + delay)); }

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            if (routine == null) return null;
            var c = new Coroutine { owner = owner, root = routine };
            c.stack.Push(routine);
            lock (running) running.Add(c);
            Advance(c);
            return c;
        }

        internal static void StopCoroutines(Func<Coroutine, bool> which)
        {
            lock (running) foreach (var c in running.Where(which).ToList()) { c.done = true; running.Remove(c); }
        }

        static void RunCoroutines(bool endOfFrame)
        {
            inEndOfFrame = endOfFrame;
            List<Coroutine> now;
            lock (running) now = running.ToList();
            foreach (var c in now)
            {
                if (c.done) continue;
                // Only a destroyed owner stops a coroutine here, whereas Unity also stops a
                // behaviour's coroutines when its GameObject is deactivated.
                if (!c.owner) { c.done = true; continue; }
                if (Ready(c, endOfFrame)) Advance(c);
            }
            lock (running) running.RemoveAll(c => c.done);
            inEndOfFrame = false;
        }

        static bool Ready(Coroutine c, bool endOfFrame)
        {
            if (c.wait is WaitForEndOfFrame) return endOfFrame && (c.frame < Time.frameCount || !c.yieldedAtEnd);
            if (endOfFrame || c.frame >= Time.frameCount) return false;
            return c.wait switch
            {
                WaitForSeconds w => Time.time >= c.until,
                Coroutine o => o.done,
                AsyncOperation a => a.isDone,
                _ => true,
            };
        }

        // Runs the coroutine up to its next yield; a yielded IEnumerator (also a CustomYieldInstruction) runs nested.
        static void Advance(Coroutine c)
        {
            while (!c.done)
            {
                var top = c.stack.Peek();
                bool more;
                try { more = top.MoveNext(); }
                catch (Exception e) { Debug.LogException(e); c.done = true; return; }
                if (c.done) return;
                if (!more)
                {
                    c.stack.Pop();
                    if (c.stack.Count == 0) { c.done = true; return; }
                    continue;
                }
                var y = top.Current;
                if (y is IEnumerator inner) { c.stack.Push(inner); continue; }
                c.wait = y; c.frame = Time.frameCount; c.yieldedAtEnd = inEndOfFrame;
                if (y is WaitForSeconds w) c.until = Time.time + w.seconds;
                return;
            }
        }
    }

    public static class Time
    {
        internal static readonly Stopwatch clock = Stopwatch.StartNew();
        public static float time { get; internal set; }
        public static float deltaTime { get; internal set; }
        public static int frameCount { get; internal set; }
        public static float realtimeSinceStartup => (float)clock.Elapsed.TotalSeconds;
    }

    public class YieldInstruction { }

    public sealed class Coroutine : YieldInstruction
    {
        internal MonoBehaviour owner;
        internal IEnumerator root;
        internal readonly Stack<IEnumerator> stack = new();
        internal object wait;
        internal int frame;
        internal float until;
        internal bool done, yieldedAtEnd;
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    public sealed class WaitForEndOfFrame : YieldInstruction { }

    public class AsyncOperation : YieldInstruction
    {
        public bool isDone { get; internal set; }
    }

    // Each frame the coroutine asks keepWaiting, as for a nested IEnumerator.
    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }
        public object Current => null;
        public bool MoveNext() => keepWaiting;
        public virtual void Reset() { }
    }

    public sealed class WaitForSecondsRealtime : CustomYieldInstruction
    {
        readonly float until;
        public WaitForSecondsRealtime(float time) { until = Time.realtimeSinceStartup + time; }
        public override bool keepWaiting => Time.realtimeSinceStartup < until;
    }
}
