// Stand-in for Unity's engine (the in-memory core: scenes, messages, frame loop); not the real thing.
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    /// <summary>A loaded (or loading) scene: its roots, in order.</summary>
    internal sealed class SceneData
    {
        private static int s_NextHandle = 1;

        internal readonly int handle = s_NextHandle++;
        internal readonly string name;
        internal readonly List<GameObject> roots = new List<GameObject>();
        internal bool isLoaded;

        internal SceneData(string name)
        {
            this.name = name;
        }
    }

    /// <summary>The main thread's SynchronizationContext: posted callbacks run during the frames.</summary>
    internal sealed class EngineSynchronizationContext : SynchronizationContext
    {
        private readonly ConcurrentQueue<KeyValuePair<SendOrPostCallback, object>> m_Queue =
            new ConcurrentQueue<KeyValuePair<SendOrPostCallback, object>>();

        internal int mainThreadId;

        public override void Post(SendOrPostCallback d, object state)
        {
            m_Queue.Enqueue(new KeyValuePair<SendOrPostCallback, object>(d, state));
        }

        public override void Send(SendOrPostCallback d, object state)
        {
            if (Thread.CurrentThread.ManagedThreadId == mainThreadId)
            {
                d(state);
                return;
            }
            using (var done = new ManualResetEventSlim())
            {
                Exception error = null;
                Post(s =>
                {
                    try
                    {
                        d(s);
                    }
                    catch (Exception e)
                    {
                        error = e;
                    }
                    finally
                    {
                        done.Set();
                    }
                }, state);
                done.Wait();
                if (error != null) throw new TargetInvocationException(error);
            }
        }

        public override SynchronizationContext CreateCopy()
        {
            return this;
        }

        // Runs the callbacks queued before this call; those they post wait for the next frame.
        internal void RunPending()
        {
            var count = m_Queue.Count;
            for (var i = 0; i < count && m_Queue.TryDequeue(out var item); i++)
            {
                try
                {
                    item.Key(item.Value);
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }
            }
        }
    }

    internal static class ListExtensions
    {
        // Removes by reference: a destroyed Object equals every other destroyed one, as in Unity.
        internal static void RemoveReference<T>(this List<T> list, T item) where T : class
        {
            var index = list.FindIndex(x => ReferenceEquals(x, item));
            if (index >= 0) list.RemoveAt(index);
        }
    }

    /// <summary>The engine's state and the work of each frame.</summary>
    internal static class Engine
    {
        internal const float FrameTime = 1f / 60f;

        // Marks objects created while a prefab is being built: they belong to no scene.
        internal static readonly SceneData AssetSpace = new SceneData("(assets)");

        internal static EngineSynchronizationContext context = new EngineSynchronizationContext();
        internal static bool inFrame;

        internal static readonly List<SceneData> scenes = new List<SceneData>();
        internal static SceneData activeScene;
        internal static SceneData dontDestroyOnLoad;
        internal static readonly Stack<SceneData> creationTargets = new Stack<SceneData>();

        private static readonly List<MonoBehaviour> s_Behaviours = new List<MonoBehaviour>();
        private static readonly List<Animator> s_Animators = new List<Animator>();
        private static readonly List<Object> s_DestroyQueue = new List<Object>();
        private static readonly List<KeyValuePair<int, Action>> s_Scheduled = new List<KeyValuePair<int, Action>>();
        private static readonly Dictionary<KeyValuePair<Type, string>, MethodInfo> s_Messages =
            new Dictionary<KeyValuePair<Type, string>, MethodInfo>();

        // ---- main thread ----

        internal static void InstallContext(bool force)
        {
            if (force || SynchronizationContext.Current == null)
            {
                context.mainThreadId = Thread.CurrentThread.ManagedThreadId;
                SynchronizationContext.SetSynchronizationContext(context);
            }
        }

        internal static void Reset()
        {
            foreach (var scene in scenes.Concat(new[] { dontDestroyOnLoad }).Where(s => s != null))
            {
                foreach (var root in scene.roots)
                {
                    foreach (var go in root.SelfAndDescendants())
                    {
                        go.m_Destroyed = true;
                        foreach (var c in go.m_Components) c.m_Destroyed = true;
                    }
                }
            }
            scenes.Clear();
            activeScene = null;
            dontDestroyOnLoad = null;
            creationTargets.Clear();
            s_Behaviours.Clear();
            s_Animators.Clear();
            s_DestroyQueue.Clear();
            s_Scheduled.Clear();
            Coroutines.Clear();
            Time.Reset();
            Input.Reset();
            context = new EngineSynchronizationContext();
            InstallContext(true);
        }

        // ---- frame loop ----

        internal static void RunFrame()
        {
            if (inFrame) throw new InvalidOperationException("RunFrame can't be called from inside a frame.");
            InstallContext(false);
            inFrame = true;
            try
            {
                // This frame loop sends only Start and Update to scripts, whereas Unity also calls
                // FixedUpdate and LateUpdate each frame; this loop sends neither.
                Time.Advance();
                Input.BeginFrame();
                ProcessDestroyQueue();
                RunScheduled();
                RunStarts();
                RunUpdates();
                Coroutines.StepAll();
                context.RunPending();
                RunAnimators();
                ProcessDestroyQueue();
            }
            finally
            {
                Input.EndFrame();
                inFrame = false;
            }
        }

        /// <summary>Runs the action at the start of the next frame (asynchronous operations complete there).</summary>
        internal static void Schedule(Action action)
        {
            s_Scheduled.Add(new KeyValuePair<int, Action>(Time.frameCount + 1, action));
        }

        private static void RunScheduled()
        {
            var due = s_Scheduled.Where(x => x.Key <= Time.frameCount).ToList();
            foreach (var item in due)
            {
                s_Scheduled.Remove(item);
                try
                {
                    item.Value();
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }
            }
        }

        private static void RunStarts()
        {
            foreach (var mb in s_Behaviours.ToArray())
            {
                if (mb.m_Started || !mb.m_Awoken || mb.m_Destroyed || !mb.isActiveAndEnabled) continue;
                mb.m_Started = true;
                var result = SendMessage(mb, "Start");
                if (result is IEnumerator routine && mb.isActiveAndEnabled) mb.StartCoroutine(routine);
            }
        }

        private static void RunUpdates()
        {
            foreach (var mb in s_Behaviours.ToArray())
            {
                if (!mb.m_Started || mb.m_Destroyed || !mb.isActiveAndEnabled) continue;
                SendMessage(mb, "Update");
            }
        }

        private static void RunAnimators()
        {
            foreach (var animator in s_Animators.ToArray())
            {
                if (!animator.m_Destroyed && animator.isActiveAndEnabled) animator.Step();
            }
        }

        // ---- messages ----

        /// <summary>Calls a parameterless message method declared on the script's class or a base class, as Unity does.</summary>
        internal static object SendMessage(MonoBehaviour mb, string message)
        {
            var method = FindMessage(mb.GetType(), message);
            if (method == null) return null;
            try
            {
                return method.Invoke(mb, null);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException ?? e);
                return null;
            }
        }

        private static MethodInfo FindMessage(Type type, string message)
        {
            var key = new KeyValuePair<Type, string>(type, message);
            if (s_Messages.TryGetValue(key, out var method)) return method;
            for (var t = type; t != null && t != typeof(MonoBehaviour); t = t.BaseType)
            {
                method = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                    .FirstOrDefault(m => m.Name == message && m.GetParameters().Length == 0 && !m.IsGenericMethodDefinition);
                if (method != null) break;
            }
            s_Messages[key] = method;
            return method;
        }

        internal static void Register(Component component)
        {
            if (component is MonoBehaviour mb) s_Behaviours.Add(mb);
            else if (component is Animator animator) s_Animators.Add(animator);
        }

        private static void Unregister(Component component)
        {
            if (component is MonoBehaviour mb) s_Behaviours.RemoveReference(mb);
            else if (component is Animator animator) s_Animators.RemoveReference(animator);
        }

        /// <summary>Brings a script's messages up to date with its state: Awake, OnEnable, OnDisable; stops its coroutines when its object stops being live.</summary>
        internal static void Refresh(Component component)
        {
            var mb = component as MonoBehaviour;
            if (mb == null) return;
            var go = mb.m_GameObject;
            bool Live() => !mb.m_Destroyed && !mb.m_Dying && go != null && go.IsLive;

            if (Live() && !mb.m_Awoken)
            {
                mb.m_Awoken = true;
                SendMessage(mb, "Awake");
            }
            var shouldBeEnabled = Live() && mb.enabled;
            if (shouldBeEnabled && !mb.m_OnEnableCalled)
            {
                mb.m_OnEnableCalled = true;
                SendMessage(mb, "OnEnable");
            }
            else if (!shouldBeEnabled && mb.m_OnEnableCalled)
            {
                mb.m_OnEnableCalled = false;
                SendMessage(mb, "OnDisable");
            }
            if (!Live()) mb.StopAllCoroutines();
        }

        internal static void RefreshHierarchy(GameObject root)
        {
            foreach (var go in root.SelfAndDescendants().ToList())
            {
                foreach (var c in go.m_Components.ToArray())
                {
                    Refresh(c);
                }
            }
        }

        internal static void SendDimensionsChanged(GameObject go)
        {
            if (go == null || !go.IsLive) return;
            foreach (var c in go.m_Components.ToArray())
            {
                if (c is MonoBehaviour mb && mb.isActiveAndEnabled) SendMessage(mb, "OnRectTransformDimensionsChange");
            }
        }

        // ---- hierarchy and scenes ----

        /// <summary>Where new objects go: the scene (or prefab) being built, else the active scene.</summary>
        internal static SceneData CreationTarget()
        {
            InstallContext(false);
            if (creationTargets.Count > 0) return creationTargets.Peek();
            if (activeScene == null)
            {
                var implicitScene = new SceneData("Untitled") { isLoaded = true };
                scenes.Add(implicitScene);
                activeScene = implicitScene;
            }
            return activeScene;
        }

        internal static void PlaceNewObject(GameObject go)
        {
            PlaceRoot(go, CreationTarget());
        }

        internal static void PlaceRoot(GameObject go, SceneData target)
        {
            if (target == AssetSpace)
            {
                go.m_Scene = null;
                return;
            }
            go.m_Scene = target;
            target.roots.Add(go);
        }

        internal static void Reparent(GameObject go, Transform parent)
        {
            var t = go.transform;
            if (!ReferenceEquals(t.m_Parent, null)) t.m_Parent.m_Children.RemoveReference(t);
            else go.m_Scene?.roots.RemoveReference(go);

            var target = ReferenceEquals(parent, null) ? go.m_Scene : parent.gameObject.m_Scene;
            t.m_Parent = parent;
            if (!ReferenceEquals(parent, null)) parent.m_Children.Add(t);
            else target?.roots.Add(go);

            foreach (var d in go.SelfAndDescendants()) d.m_Scene = target;
            RefreshHierarchy(go);
        }

        internal static void MoveToDontDestroyOnLoad(GameObject root)
        {
            if (root.m_Scene == null) return;
            if (dontDestroyOnLoad == null) dontDestroyOnLoad = new SceneData("DontDestroyOnLoad") { isLoaded = true };
            if (root.m_Scene == dontDestroyOnLoad) return;
            root.m_Scene.roots.RemoveReference(root);
            dontDestroyOnLoad.roots.Add(root);
            foreach (var d in root.SelfAndDescendants()) d.m_Scene = dontDestroyOnLoad;
        }

        internal static IEnumerable<SceneData> LoadedScenesWithPersistent()
        {
            foreach (var s in scenes.ToArray()) yield return s;
            if (dontDestroyOnLoad != null) yield return dontDestroyOnLoad;
        }

        internal static IEnumerable<Object> FindObjectsOfType(Type type)
        {
            foreach (var scene in LoadedScenesWithPersistent())
            {
                if (!scene.isLoaded) continue;
                foreach (var root in scene.roots.ToArray())
                {
                    foreach (var go in root.SelfAndDescendants())
                    {
                        if (go.m_Destroyed || !go.activeInHierarchy) continue;
                        if (type.IsInstanceOfType(go)) yield return go;
                        foreach (var c in go.m_Components.ToArray())
                        {
                            if (!c.m_Destroyed && type.IsInstanceOfType(c)) yield return c;
                        }
                    }
                }
            }
        }

        /// <summary>Builds a scene with the host's build action and wakes its objects.</summary>
        internal static SceneData LoadScene(string name, Action build, LoadSceneMode mode)
        {
            if (mode == LoadSceneMode.Single)
            {
                foreach (var other in scenes.ToArray()) UnloadScene(other, true);
            }
            var scene = new SceneData(name);
            creationTargets.Push(scene);
            try
            {
                build?.Invoke();
            }
            finally
            {
                creationTargets.Pop();
            }
            scene.isLoaded = true;
            scenes.Add(scene);
            if (mode == LoadSceneMode.Single || activeScene == null) activeScene = scene;
            foreach (var root in scene.roots.ToArray())
            {
                if (!root.m_Destroyed) RefreshHierarchy(root);
            }
            return scene;
        }

        internal static bool UnloadScene(SceneData scene, bool allowLast)
        {
            if (scene == null || !scenes.Contains(scene)) return false;
            if (!allowLast && scenes.Count == 1)
            {
                Debug.LogWarning("Unloading the last loaded scene is not supported.");
                return false;
            }
            foreach (var root in scene.roots.ToArray()) DestroyNow(root);
            scene.isLoaded = false;
            scenes.Remove(scene);
            if (activeScene == scene) activeScene = scenes.FirstOrDefault();
            return true;
        }

        // ---- destruction ----

        internal static void QueueDestroy(Object obj)
        {
            if (!s_DestroyQueue.Any(x => ReferenceEquals(x, obj))) s_DestroyQueue.Add(obj);
        }

        private static void ProcessDestroyQueue()
        {
            while (s_DestroyQueue.Count > 0)
            {
                var obj = s_DestroyQueue[0];
                s_DestroyQueue.RemoveAt(0);
                DestroyNow(obj);
            }
        }

        /// <summary>Destroys at once: OnDisable, then OnDestroy on scripts that were awake, then detaches.</summary>
        internal static void DestroyNow(Object obj)
        {
            if (obj.m_Destroyed || obj.m_Dying) return;
            switch (obj)
            {
                case GameObject go:
                    DestroyGameObject(go);
                    break;
                case Transform t:
                    Debug.LogError("Destroying the transform component is not allowed; destroy the GameObject instead.");
                    break;
                case Component c:
                    DestroyComponent(c);
                    break;
                default:
                    obj.m_Destroyed = true;
                    break;
            }
        }

        private static void DestroyGameObject(GameObject go)
        {
            var all = go.SelfAndDescendants().ToList();
            foreach (var d in all)
            {
                d.m_Dying = true;
                foreach (var c in d.m_Components) c.m_Dying = true;
            }
            foreach (var d in all)
            {
                foreach (var c in d.m_Components.ToArray()) Refresh(c);
            }
            foreach (var d in all)
            {
                foreach (var c in d.m_Components.ToArray())
                {
                    if (c is MonoBehaviour mb && mb.m_Awoken) SendMessage(mb, "OnDestroy");
                }
            }

            var t = go.transform;
            if (!ReferenceEquals(t.m_Parent, null)) t.m_Parent.m_Children.RemoveReference(t);
            else go.m_Scene?.roots.RemoveReference(go);

            foreach (var d in all)
            {
                foreach (var c in d.m_Components)
                {
                    c.m_Destroyed = true;
                    Unregister(c);
                }
                d.m_Destroyed = true;
            }
        }

        private static void DestroyComponent(Component c)
        {
            c.m_Dying = true;
            Refresh(c);
            if (c is MonoBehaviour mb && mb.m_Awoken) SendMessage(mb, "OnDestroy");
            c.m_Destroyed = true;
            c.m_GameObject?.m_Components.RemoveReference(c);
            Unregister(c);
        }
    }
}
