// The stand-in's one class of its own, for the program that plays Unity's part (the example and the tests):
// registers scene builders, loads scenes, runs frames with Unity's life cycle, sets the input, names the
// PlayerPrefs file and the device's data folder.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public static class Host
    {
        /// <summary>The file PlayerPrefs.Save() writes and a start reads; null keeps them in memory only.</summary>
        public static string PrefsFile;
        /// <summary>The Android device's application data folder.</summary>
        public static string DataFolder;
        /// <summary>The device's UI mode is television.</summary>
        public static bool Television;

        public static bool QuitRequested { get; internal set; }
        public static string ActiveScene { get; private set; }
        public static int FrameCount { get; private set; }

        /// <summary>What the stand-ins printed (also on standard output) and what Debug logged (also on standard error).</summary>
        public static readonly List<string> Printed = new List<string>(), Logs = new List<string>();

        /// <summary>Raised by Reset, so stand-ins with static state start afresh.</summary>
        public static event Action Resetting;

        internal static readonly List<GameObject> objects = new List<GameObject>();
        internal static readonly List<Object> destroyQueue = new List<Object>();
        internal static string pendingScene;
        private static readonly Dictionary<string, Action> scenes = new Dictionary<string, Action>();
        private static readonly Dictionary<(Type, string), MethodInfo> methods = new Dictionary<(Type, string), MethodInfo>();
        private static bool building;
        private static float fixedTime;

        public static void Print(string line)
        {
            Printed.Add(line);
            Console.Out.WriteLine(line);
        }

        public static void RegisterScene(string name, Action build) { scenes[name] = build; }

        /// <summary>A fresh start of the app: no objects, time and input at rest, PlayerPrefs read from PrefsFile.</summary>
        public static void Reset()
        {
            foreach (GameObject go in objects.ToArray()) MarkDestroyed(go);
            objects.Clear();
            destroyQueue.Clear();
            pendingScene = null;
            ActiveScene = null;
            QuitRequested = false;
            Printed.Clear();
            Logs.Clear();
            Time.time = Time.deltaTime = Time.unscaledDeltaTime = fixedTime = 0;
            Time.timeScale = 1;
            Input.held.Clear();
            Input.axes.Clear();
            Array.Clear(Input.mouse, 0, Input.mouse.Length);
            Input.EndFrame();
            PlayerPrefs.Load();
            Resetting?.Invoke();
        }

        /// <summary>Every object not kept by DontDestroyOnLoad is destroyed and the scene registered as name is built.</summary>
        public static void LoadScene(string name)
        {
            if (!scenes.TryGetValue(name, out Action build)) throw new ArgumentException("No scene registered as " + name);
            foreach (GameObject go in objects.ToArray())
                if (go.transform.parent == null && !go.persistent) DestroyNow(go);
            ActiveScene = name;
            building = true;
            try { build(); }
            finally { building = false; }
            foreach (GameObject go in objects.ToArray())
                if (go.transform.parent == null) Activate(go);
        }

        /// <summary>Marks a built object as an asset (a prefab): it takes no part in the life cycle and is not found.</summary>
        public static void MakePrefab(GameObject go)
        {
            go.isAsset = true;
            foreach (Transform child in go.transform.children) MakePrefab(child.gameObject);
        }

        public static void SetMouseButton(int button, bool down) { Input.mouse[button] = down; }
        public static void SetKey(KeyCode key, bool down) { if (down) Input.held.Add(key); else Input.held.Remove(key); }
        public static void SetAxis(string name, float value) { Input.axes[name] = value; }

        public static void SetFocus(bool hasFocus)
        {
            foreach (MonoBehaviour mb in Behaviours())
                if (mb.onEnableCalled) Invoke(mb, "OnApplicationFocus", hasFocus);
        }

        public static void Run(float seconds, float dt = 1f / 60f)
        {
            for (float t = 0; t < seconds - dt / 2 && !QuitRequested; t += dt) Frame(dt);
        }

        /// <summary>One frame: Start, FixedUpdate and physics on 0.02 s steps, Update, coroutines, LateUpdate, then destruction and scene loading.</summary>
        public static void Frame(float dt = 1f / 60f)
        {
            FrameCount++;
            Time.unscaledDeltaTime = dt;
            Time.deltaTime = dt * Time.timeScale;
            Time.time += Time.deltaTime;

            foreach (MonoBehaviour mb in Behaviours())
            {
                if (mb.onEnableCalled && !mb.started)
                {
                    mb.started = true;
                    Invoke(mb, "Start", null);
                }
            }

            float frameDelta = Time.deltaTime;
            for (fixedTime += frameDelta; fixedTime >= Time.fixedDeltaTime; fixedTime -= Time.fixedDeltaTime)
            {
                Time.deltaTime = Time.fixedDeltaTime;
                Call("FixedUpdate");
                Physics2D.Step(Time.fixedDeltaTime);
            }
            Time.deltaTime = frameDelta;

            Call("Update");
            foreach (MonoBehaviour mb in Behaviours())
                foreach (Coroutine co in mb.coroutines.ToArray())
                    if (!co.done && co.lastFrame != FrameCount && co.Ready && !mb.destroyed && mb.gameObject.activeInHierarchy) co.Step();
            Call("LateUpdate");

            while (destroyQueue.Count > 0)
            {
                Object[] queue = destroyQueue.ToArray();
                destroyQueue.Clear();
                foreach (Object o in queue) DestroyNow(o);
            }
            Input.EndFrame();
            if (pendingScene != null)
            {
                string scene = pendingScene;
                pendingScene = null;
                LoadScene(scene);
            }
        }

        private static void Call(string method)
        {
            foreach (MonoBehaviour mb in Behaviours())
                if (mb.started && mb.onEnableCalled && !mb.destroyed) Invoke(mb, method, null);
        }

        private static List<MonoBehaviour> Behaviours()
        {
            List<MonoBehaviour> list = new List<MonoBehaviour>();
            foreach (GameObject go in objects.ToArray())
                if (!go.isAsset && !go.destroyed)
                    foreach (Component c in go.components)
                        if (c is MonoBehaviour mb) list.Add(mb);
            return list;
        }

        /// <summary>Calls a life-cycle or message method by name, if the behaviour has one; an exception is logged.</summary>
        internal static void Invoke(MonoBehaviour mb, string name, object arg)
        {
            Type type = mb.GetType();
            if (!methods.TryGetValue((type, name), out MethodInfo method))
            {
                for (Type t = type; t != null && method == null; t = t.BaseType)
                    foreach (MethodInfo m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                        if (m.Name == name && m.GetParameters().Length <= 1 && !m.IsGenericMethod) { method = m; break; }
                methods[(type, name)] = method;
            }
            if (method == null) return;
            try
            {
                object result = method.Invoke(mb, method.GetParameters().Length == 0 ? null : new[] { arg });
                if (result is System.Collections.IEnumerator routine) mb.StartCoroutine(routine);
            }
            catch (TargetInvocationException e) { Debug.LogException(e.InnerException); }
        }

        /// <summary>Awake and OnEnable for each behaviour of an object now active, and its active children.</summary>
        internal static void Activate(GameObject go)
        {
            if (building || go.isAsset || go.destroyed || !go.activeInHierarchy) return;
            foreach (Component c in go.components.ToArray())
            {
                if (!(c is MonoBehaviour mb) || c.destroyed) continue;
                if (!mb.awoken)
                {
                    mb.awoken = true;
                    Invoke(mb, "Awake", null);
                }
                if (mb.enabledValue && !mb.onEnableCalled && go.activeInHierarchy && !mb.destroyed)
                {
                    mb.onEnableCalled = true;
                    Invoke(mb, "OnEnable", null);
                }
            }
            foreach (Transform child in go.transform.children.ToArray()) Activate(child.gameObject);
        }

        private static void Deactivate(GameObject go)
        {
            foreach (Component c in go.components.ToArray())
                if (c is MonoBehaviour mb && mb.onEnableCalled) Disable(mb);
            foreach (Transform child in go.transform.children.ToArray()) Deactivate(child.gameObject);
        }

        private static void Disable(MonoBehaviour mb)
        {
            mb.onEnableCalled = false;
            mb.StopAllCoroutines();
            Invoke(mb, "OnDisable", null);
        }

        internal static void ActivationChanged(GameObject go, bool wasActive)
        {
            if (building || go.isAsset || wasActive == go.activeInHierarchy) return;
            if (wasActive) Deactivate(go);
            else Activate(go);
        }

        internal static void EnabledChanged(MonoBehaviour mb)
        {
            if (building || !mb.awoken || !mb.gameObject.activeInHierarchy) return;
            if (mb.enabledValue && !mb.onEnableCalled)
            {
                mb.onEnableCalled = true;
                Invoke(mb, "OnEnable", null);
            }
            else if (!mb.enabledValue && mb.onEnableCalled)
            {
                mb.onEnableCalled = false;
                Invoke(mb, "OnDisable", null);
            }
        }

        private static void DestroyNow(Object obj)
        {
            if (obj.destroyed) return;
            if (obj is GameObject go)
            {
                if (go.activeInHierarchy && !go.isAsset) Deactivate(go);
                CallOnDestroy(go);
                if (go.transform.parent != null) go.transform.parent.children.Remove(go.transform);
                MarkDestroyed(go);
            }
            else if (obj is Component c)
            {
                if (c is MonoBehaviour mb)
                {
                    if (mb.onEnableCalled) Disable(mb);
                    if (mb.awoken) Invoke(mb, "OnDestroy", null);
                }
                c.gameObject.components.Remove(c);
                c.destroyed = true;
            }
            else obj.destroyed = true;
        }

        private static void CallOnDestroy(GameObject go)
        {
            foreach (Component c in go.components.ToArray())
                if (c is MonoBehaviour mb && mb.awoken) Invoke(mb, "OnDestroy", null);
            foreach (Transform child in go.transform.children.ToArray()) CallOnDestroy(child.gameObject);
        }

        private static void MarkDestroyed(GameObject go)
        {
            go.destroyed = true;
            objects.Remove(go);
            foreach (Component c in go.components) c.destroyed = true;
            foreach (Transform child in go.transform.children) MarkDestroyed(child.gameObject);
        }
    }
}
