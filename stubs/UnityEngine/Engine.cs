// Stand-in for Unity's player loop: script messages, frames of a fixed step, coroutines, the main
// thread's synchronization context and deferred destroys. The host program drives it. Not Unity's code.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;

namespace UnityEngine
{
    public static class Time
    {
        public static float deltaTime { get; internal set; }
        public static float time { get; internal set; }
        public static int frameCount { get; internal set; }
        public static int renderedFrameCount { get; internal set; }
    }

    public class YieldInstruction { }
    public sealed class Coroutine : YieldInstruction { }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;
        public WaitForSeconds(float seconds) => this.seconds = seconds;
    }

    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }
        public object Current => null;
        public bool MoveNext() => keepWaiting;
        public void Reset() { }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class DefaultExecutionOrder : Attribute
    {
        public DefaultExecutionOrder(int order) => this.order = order;
        public int order { get; }
    }

    /// <summary>The stand-in's engine: the host program calls RunFrame for each frame.</summary>
    public static class Engine
    {
        public const float FrameStep = 0.02f;

        internal static readonly List<GameObject> objects = new List<GameObject>();
        static readonly List<(Object target, float at)> pendingDestroys = new List<(Object, float)>();
        static readonly List<Routine> routines = new List<Routine>();
        static readonly Dictionary<(Type, string), MethodInfo> messages = new Dictionary<(Type, string), MethodInfo>();
        static readonly FrameContext context = new FrameContext();
        /// <summary>Above zero while an OnValidate runs, where Unity refuses DestroyImmediate.</summary>
        internal static int validating;

        /// <summary>Raised at the start of each frame, before scripts run (input, audio, transport).</summary>
        internal static event Action FrameStarted;

        class Routine
        {
            public MonoBehaviour owner;
            public IEnumerator body;
            public float resumeAt;
            public IEnumerator waitFor;
            public int steppedFrame;
        }

        class FrameContext : SynchronizationContext
        {
            public List<(SendOrPostCallback, object)> queue = new List<(SendOrPostCallback, object)>();
            public override void Post(SendOrPostCallback d, object state) { lock (this) queue.Add((d, state)); }
            /// <summary>
            /// This runs the callback at once on the calling thread, unlike Unity, whose
            /// main-thread context makes a call from another thread wait for the main thread.
            /// </summary>
            public override void Send(SendOrPostCallback d, object state) => d(state);
        }

        /// <summary>Empties the scene and restarts the clock; sets the main thread's context.</summary>
        public static void Reset()
        {
            foreach (var go in objects.Where(o => o.transform.parent is null).ToList()) DestroyNow(go);
            objects.Clear();
            pendingDestroys.Clear();
            routines.Clear();
            lock (context) context.queue.Clear();
            UnityEditor.EditorApplication.delayCall = null;
            Time.time = Time.deltaTime = 0;
            Time.frameCount = Time.renderedFrameCount = 0;
            SynchronizationContext.SetSynchronizationContext(context);
        }

        public static void Run(float seconds)
        {
            for (var frames = Mathf.RoundToInt(seconds / FrameStep); frames > 0; frames--) RunFrame();
        }

        public static void RunFrame()
        {
            SynchronizationContext.SetSynchronizationContext(context);
            // deltaTime is always FrameStep here, unlike Unity, where it follows the real time
            // each frame takes.
            Time.deltaTime = FrameStep;
            Time.time += FrameStep;
            Time.frameCount++;
            FrameStarted?.Invoke();
            UnityEditor.EditorApplication.RunDelayCalls();

            List<(SendOrPostCallback callback, object state)> posted;
            lock (context)
            {
                posted = context.queue;
                context.queue = new List<(SendOrPostCallback, object)>();
            }
            foreach (var (callback, state) in posted) callback(state);

            var behaviours = SceneObjects().Where(go => go.activeInHierarchy).SelectMany(go => go.components)
                .OfType<MonoBehaviour>().Where(b => b.awoken && b.enabled)
                .OrderBy(b => b.GetType().GetCustomAttribute<DefaultExecutionOrder>()?.order ?? 0).ToList();
            foreach (var b in behaviours.Where(b => !b.started))
            {
                b.started = true;
                Send(b, "Start");
            }
            // Only Start, Update and LateUpdate are sent each frame. This stub never sends
            // FixedUpdate, unlike Unity.
            foreach (var b in behaviours.Where(b => b && b.isActiveAndEnabled)) Send(b, "Update");
            StepRoutines();
            foreach (var b in behaviours.Where(b => b && b.isActiveAndEnabled)) Send(b, "LateUpdate");
            Physics.UpdateTriggers();

            Time.renderedFrameCount++;
            var due = pendingDestroys.Where(p => p.at <= Time.time).ToList();
            pendingDestroys.RemoveAll(p => p.at <= Time.time);
            foreach (var (target, _) in due) DestroyNow(target);
        }

        internal static IEnumerable<GameObject> SceneObjects() => objects.Where(go => go.InScene).ToList();

        internal static IEnumerable<GameObject> Hierarchy(GameObject root)
        {
            yield return root;
            foreach (var child in root.transform.children.ToList())
                foreach (var go in Hierarchy(child.gameObject)) yield return go;
        }

        /// <summary>Calls a script message by name, whatever its access, as Unity does.</summary>
        internal static void Send(Component target, string message, params object[] args)
        {
            var validate = message == "OnValidate";
            var key = (target.GetType(), message);
            if (!messages.TryGetValue(key, out var method))
            {
                for (var type = key.Item1; method == null && type != typeof(Component); type = type.BaseType)
                    method = type.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                        .FirstOrDefault(m => m.Name == message && m.GetParameters().Length == args.Length);
                messages[key] = method;
            }
            if (validate) validating++;
            try
            {
                method?.Invoke(target, args);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException);
            }
            finally
            {
                if (validate) validating--;
            }
        }

        /// <summary>Brings Awake, OnEnable and OnDisable up to date with the active and enabled state.</summary>
        internal static void Refresh(GameObject root)
        {
            foreach (var component in Hierarchy(root).SelectMany(go => go.components).ToList()) Refresh(component);
        }

        internal static void Refresh(Component c)
        {
            if (c.destroyed || !c.gameObject.InScene) return;
            var active = c.gameObject.activeInHierarchy;
            if (active && !c.awoken)
            {
                c.awoken = true;
                Send(c, "Awake");
            }
            var enabled = active && (!(c is Behaviour b) || b.enabled);
            if (enabled == c.enabledSent || c.destroyed) return;
            c.enabledSent = enabled;
            Send(c, enabled ? "OnEnable" : "OnDisable");
        }

        internal static void DestroyLater(Object target, float delay)
        {
            if (target) pendingDestroys.Add((target, Time.time + delay));
        }

        internal static void DestroyNow(Object target)
        {
            if (!target) return;
            var components = target is GameObject go ? Hierarchy(go).SelectMany(o => o.components).ToList()
                : target is Component single ? new List<Component> { single } : new List<Component>();
            foreach (var c in components) c.OnBeforeDestroy();
            foreach (var c in components.Where(c => c.enabledSent)) Send(c, "OnDisable");
            foreach (var c in components.Where(c => c.awoken)) Send(c, "OnDestroy");
            foreach (var c in components)
            {
                c.destroyed = true;
                c.owner.components.Remove(c);
            }
            target.destroyed = true;
            if (target is GameObject root)
            {
                foreach (var o in Hierarchy(root).ToList()) o.destroyed = true;
                root.transform.SetParent(null, true);
                objects.RemoveAll(o => o.destroyed);
            }
        }

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator body)
        {
            var routine = new Routine { owner = owner, body = body };
            if (Step(routine)) routines.Add(routine);
            return new Coroutine();
        }

        static bool Step(Routine routine)
        {
            routine.steppedFrame = Time.frameCount;
            if (!routine.body.MoveNext()) return false;
            // A yielded Coroutine, as from yield return StartCoroutine(...), is neither a
            // WaitForSeconds nor an IEnumerator here. So the outer routine resumes on the next
            // frame instead of waiting for the inner one as it would in Unity.
            routine.resumeAt = routine.body.Current is WaitForSeconds wait ? Time.time + wait.seconds : 0;
            routine.waitFor = routine.body.Current as IEnumerator;
            return true;
        }

        static void StepRoutines()
        {
            foreach (var routine in routines.ToList())
            {
                if (!routine.owner || !routine.owner.gameObject.activeInHierarchy)
                {
                    routines.Remove(routine);
                    continue;
                }
                if (routine.steppedFrame == Time.frameCount || Time.time < routine.resumeAt - 1e-4f) continue;
                if (routine.waitFor != null && routine.waitFor.MoveNext()) continue;
                if (!Step(routine)) routines.Remove(routine);
            }
        }
    }
}
