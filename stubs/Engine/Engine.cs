// Stand-in for the Unity engine's player loop, for the host and the tests: scenes built by registered
// builders, Awake, Start and Update, coroutines, Invoke, deferred Destroy, prefabs and Instantiate, and
// the player's input. Not Unity; it draws nothing.
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Threading;
using UnityEngine.Events;

namespace UnityEngine
{
    public static class Engine
    {
        const BindingFlags Members = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;

        internal static readonly List<GameObject> all = new List<GameObject>();
        internal static readonly List<(MonoBehaviour owner, MethodInfo method, float due)> invokes = new List<(MonoBehaviour, MethodInfo, float)>();
        static readonly List<Coroutine> coroutines = new List<Coroutine>();
        static readonly List<Object> doomed = new List<Object>();
        static readonly Dictionary<string, Action> builders = new Dictionary<string, Action>();
        static readonly Queue<Action> inputFrames = new Queue<Action>();
        static readonly Stopwatch clock = Stopwatch.StartNew();
        static readonly FrameContext context = new FrameContext();
        static string nextScene;
        static bool building;
        static int frameCount;
        static float lastFrame;

        internal static float time => (float)clock.Elapsed.TotalSeconds;

        public static string Scene { get; private set; }
        public static bool QuitRequested { get; set; }

        public static void Register(string scene, Action build) => builders[scene] = build;

        /// <summary>
        /// An object outside the scene, as a prefab asset is: never updated, found or shown.
        /// </summary>
        public static GameObject Prefab(string name) => new GameObject(name) { prefab = true };

        /// <summary>
        /// Destroys the current scene's objects and builds the named one, then wakes its objects in
        /// creation order. False when no builder has that name.
        /// </summary>
        public static bool Load(string scene)
        {
            if (!builders.ContainsKey(scene))
                return false;
            foreach (GameObject g in all)
            {
                g.destroyed = true;
                g.components.ForEach(c => c.destroyed = true);
            }
            all.Clear();
            coroutines.Clear();
            invokes.Clear();
            doomed.Clear();
            Scene = scene;
            building = true;
            try
            {
                builders[scene]();
            }
            finally
            {
                building = false;
            }
            foreach (GameObject g in all.ToList())
                Wake(g);
            return true;
        }

        internal static void LoadNext(string scene)
        {
            if (builders.ContainsKey(scene))
                nextScene = scene;
            else
                Debug.LogError($"Scene '{scene}' couldn't be loaded because it has not been added to the build settings");
        }

        /// <summary>
        /// Calls Awake on the active behaviours under the object that have not had it yet.
        /// </summary>
        internal static void Wake(GameObject root)
        {
            if (building || !root.InScene || !root.activeInHierarchy)
                return;
            foreach (MonoBehaviour b in root.components.OfType<MonoBehaviour>().Where(b => !b.awoken && !b.destroyed).ToList())
            {
                b.awoken = true;
                Call(b, "Awake");
            }
            foreach (Transform child in root.transform)
                Wake(child.gameObject);
        }

        /// <summary>
        /// Frame calls only Start and Update on live behaviours. Unity also calls LateUpdate after
        /// Update, which this loop never does.
        /// </summary>
        static void Call(MonoBehaviour behaviour, string method) =>
            Guard(() => behaviour.GetType().GetMethod(method, Members, Type.EmptyTypes)?.Invoke(behaviour, null));

        /// <summary>
        /// As in Unity, an exception in a script is logged and the frame goes on.
        /// </summary>
        static void Guard(Action action)
        {
            try
            {
                action();
            }
            catch (Exception e)
            {
                Exception inner = e is TargetInvocationException && e.InnerException != null ? e.InnerException : e;
                // Only the exception's type and message are logged, whereas Unity logs the full
                // exception with its stack trace.
                Debug.LogError(inner.GetType().Name + ": " + inner.Message);
            }
        }

        internal static void Destroy(Object obj)
        {
            if (obj == null)
                return;
            obj.destroyed = true;
            if (obj is GameObject g)
            {
                g.components.ForEach(c => c.destroyed = true);
                foreach (Transform child in g.transform)
                    Destroy(child.gameObject);
            }
            doomed.Add(obj);
        }

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            Coroutine c = new Coroutine { owner = owner, routine = routine };
            coroutines.Add(c);
            Advance(c);
            return c;
        }

        /// <summary>
        /// Runs the coroutine to its next yield, and sets what it waits for.
        /// </summary>
        static void Advance(Coroutine c)
        {
            bool more = false;
            Guard(() => more = !c.stopped && c.owner != null && c.routine.MoveNext());
            if (!more)
            {
                c.done = true;
                return;
            }
            int frame = frameCount;
            float due = time;
            switch (c.routine.Current)
            {
                case WaitForSeconds w:
                    // This counts real seconds from the stopwatch, whereas Unity's WaitForSeconds
                    // counts scaled game time.
                    due += w.seconds;
                    c.ready = () => time >= due;
                    break;
                case IEnumerator nested:
                    Coroutine inner = StartCoroutine(c.owner, nested);
                    c.ready = () => inner.done;
                    break;
                case Coroutine other:
                    c.ready = () => other.done;
                    break;
                case AsyncOperation op:
                    c.ready = () => op.isDone;
                    break;
                default:
                    c.ready = () => frameCount > frame;
                    break;
            }
        }

        internal static T Instantiate<T>(T original, Transform parent, Vector3? position, Quaternion rotation) where T : Object
        {
            GameObject source = original as GameObject ?? ((Component)(Object)original).gameObject;
            Dictionary<Object, Object> map = new Dictionary<Object, Object>(ReferenceEqualityComparer.Instance);
            GameObject copy = CopyTree(source, map);
            foreach (Object o in map.Values.Where(o => o is Component && !(o is Transform)))
                Retarget(o, map);
            copy.transform.SetParent(parent, false);
            if (position.HasValue)
            {
                copy.transform.position = position.Value;
                copy.transform.rotation = rotation;
            }
            Wake(copy);
            return (T)map[original];
        }

        static GameObject CopyTree(GameObject source, Dictionary<Object, Object> map)
        {
            GameObject copy = new GameObject(source.name);
            copy.SetActive(source.activeSelf);
            map[source] = copy;
            foreach (Component c in source.components.Where(c => !c.destroyed))
            {
                Component cc = (Component)c.Copy();
                cc.gameObject = copy;
                map[c] = cc;
                if (cc is MonoBehaviour b)
                    b.awoken = b.started = false;
                if (cc is Transform t)
                {
                    t.parentTransform = null;
                    t.children = new List<Transform>();
                    copy.components[0] = t;
                    copy.transform = t;
                }
                else
                    copy.components.Add(cc);
            }
            foreach (Transform child in source.transform)
            {
                Transform ct = CopyTree(child.gameObject, map).transform;
                ct.parentTransform = copy.transform;
                copy.transform.children.Add(ct);
            }
            return copy;
        }

        /// <summary>
        /// Points the copy's references into the copied hierarchy at the copies: fields, arrays and
        /// event listeners.
        /// </summary>
        static void Retarget(Object component, Dictionary<Object, Object> map)
        {
            for (Type type = component.GetType(); type != typeof(Object); type = type.BaseType)
            {
                foreach (FieldInfo f in type.GetFields(Members | BindingFlags.DeclaredOnly))
                {
                    object value = f.GetValue(component);
                    if (value is Object o && map.TryGetValue(o, out Object copy))
                        f.SetValue(component, copy);
                    else if (value is Object[] array)
                    {
                        Object[] copies = (Object[])array.Clone();
                        for (int i = 0; i < copies.Length; i++)
                            if (copies[i] != null && map.TryGetValue(copies[i], out Object c))
                                copies[i] = c;
                        f.SetValue(component, copies);
                    }
                    else if (value is UnityEventBase e)
                        f.SetValue(component, e.Copy(map));
                }
            }
        }

        /// <summary>
        /// One frame: Start for new behaviours, Update, coroutines, due Invokes, async continuations,
        /// then the frame's Destroy calls and a requested scene change.
        /// </summary>
        public static void Frame()
        {
            SynchronizationContext.SetSynchronizationContext(context);
            float now = time;
            // deltaTime is the raw time since the last Frame and is not capped, whereas Unity
            // limits deltaTime to Time.maximumDeltaTime.
            Time.deltaTime = now - lastFrame;
            lastFrame = now;
            frameCount++;
            Input.keysDown.Clear();
            Input.scroll = 0;
            Input.middleDown = false;
            if (inputFrames.Count > 0)
                inputFrames.Dequeue()();

            List<MonoBehaviour> live = all.Where(g => g.InScene && g.activeInHierarchy)
                .SelectMany(g => g.components.OfType<MonoBehaviour>()).Where(b => b.enabled && !b.destroyed).ToList();
            foreach (MonoBehaviour b in live.Where(b => !b.started))
            {
                if (!b.awoken)
                {
                    b.awoken = true;
                    Call(b, "Awake");
                }
                b.started = true;
                Call(b, "Start");
            }
            foreach (MonoBehaviour b in live.Where(b => b && b.gameObject.activeInHierarchy))
                Call(b, "Update");

            // Coroutines keep running while their owner's object is inactive, whereas Unity stops
            // them when the object is deactivated.
            foreach (Coroutine c in coroutines.ToList())
                if (c.done || c.stopped || c.owner == null)
                    coroutines.Remove(c);
                else if (c.ready())
                    Advance(c);

            foreach (var call in invokes.Where(i => i.due <= now).ToList())
            {
                invokes.Remove(call);
                if (call.owner != null)
                    Guard(() => call.method.Invoke(call.owner, null));
            }

            context.Drain();

            foreach (Object o in doomed)
            {
                if (o is GameObject g)
                {
                    g.transform.parent?.children.Remove(g.transform);
                    all.Remove(g);
                }
                else if (o is Component c)
                    c.gameObject.components.Remove(c);
            }
            doomed.Clear();

            if (nextScene != null)
            {
                string scene = nextScene;
                nextScene = null;
                Load(scene);
            }
        }

        /// <summary>
        /// Runs frames in real time for the given seconds, or until the condition holds.
        /// </summary>
        public static void Run(float seconds, Func<bool> until = null)
        {
            float end = time + seconds;
            while (time < end && !QuitRequested && !(until?.Invoke() ?? false))
            {
                Frame();
                Thread.Sleep(10);
            }
        }

        /// <summary>
        /// The scene's root objects, in creation order.
        /// </summary>
        public static IEnumerable<GameObject> Roots() => all.Where(g => g.InScene && g.transform.parent == null);

        public static void Press(KeyCode key) => inputFrames.Enqueue(() => Input.keysDown.Add(key));

        public static void Scroll(float delta) => inputFrames.Enqueue(() => Input.scroll = delta);

        /// <summary>
        /// The middle mouse button goes down, the mouse moves by (dx, dy) with it held, and it is let go.
        /// </summary>
        public static void Drag(float dx, float dy)
        {
            inputFrames.Enqueue(() => Input.middleDown = Input.middleHeld = true);
            inputFrames.Enqueue(() => Input.mousePosition += new Vector3(dx, dy));
            inputFrames.Enqueue(() => Input.middleHeld = false);
        }

        /// <summary>
        /// The main thread's context: async continuations come back on the frame loop, as in Unity.
        /// </summary>
        sealed class FrameContext : SynchronizationContext
        {
            readonly ConcurrentQueue<(SendOrPostCallback, object)> queue = new ConcurrentQueue<(SendOrPostCallback, object)>();

            public override void Post(SendOrPostCallback d, object state) => queue.Enqueue((d, state));

            public void Drain()
            {
                int count = queue.Count;
                while (count-- > 0 && queue.TryDequeue(out var item))
                    Guard(() => item.Item1(item.Item2));
            }
        }
    }
}
