// Stand-in for Unity's player loop, object lifecycle, coroutine scheduler, scene loading and the
// trigger/collision pass of the physics engine. EngineHost itself is the host program's API (it has no
// engine counterpart): RegisterScene, LoadScene, Frame, Run, CreatePrefab, ApplicationPause, Reset.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public static class EngineHost
    {
        static readonly List<GameObject> objects = new List<GameObject>();
        static readonly List<Behaviour> behaviours = new List<Behaviour>();
        static readonly List<Renderer> renderers = new List<Renderer>();
        static readonly List<Collider> colliders = new List<Collider>();
        static readonly List<Rigidbody> bodies = new List<Rigidbody>();
        static readonly List<Behaviour> startQueue = new List<Behaviour>();
        static readonly List<Coroutine> coroutines = new List<Coroutine>();
        static readonly List<(Object obj, float time)> pendingDestroys = new List<(Object, float)>();
        static readonly Dictionary<string, Action> scenes = new Dictionary<string, Action>();
        static readonly Dictionary<long, (Collider a, Collider b, bool trigger)> contacts = new Dictionary<long, (Collider, Collider, bool)>();
        static readonly Dictionary<(Type, string), (MethodInfo method, int args)> methodCache = new Dictionary<(Type, string), (MethodInfo, int)>();
        static bool building, inFrame;
        static string pendingScene;
        static float fixedAccumulator;

        public static string ActiveSceneName { get; private set; } = "";
        /// True while a scene builder runs (no Awake/OnEnable until it returns).
        public static bool Building => building;

        // ------------------------------------------------------------------ host API

        public static void RegisterScene(string name, Action build) => scenes[name] = build;
        public static void LoadScene(string name) => SceneManager.LoadScene(name);

        /// An asset GameObject outside the scene: no lifecycle, not found by Find/FindObjectOfType.
        /// Give a parent to create an asset child under a prefab.
        public static GameObject CreatePrefab(string name, Transform parent = null)
        {
            var go = new GameObject(name) { m_AssetRoot = true };
            if (parent != null) go.transform.SetParent(parent, false);
            return go;
        }

        public static void Run(float seconds, float dt = 1f / 60f)
        {
            int n = (int)Math.Round(seconds / dt);
            for (int i = 0; i < n; i++) Frame(dt);
        }

        /// One player-loop frame of dt unscaled seconds.
        public static void Frame(float dt = 1f / 60f)
        {
            inFrame = true;
            try
            {
                Time.m_UnscaledDeltaTime = dt;
                Time.m_DeltaTime = dt * Time.timeScale;
                Time.m_UnscaledTime += dt;
                Time.m_Time += Time.m_DeltaTime;

                RunStarts();
                fixedAccumulator += Time.m_DeltaTime;
                float fdt = Time.fixedDeltaTime;
                // Steps repeat until the accumulator drains, with no limit per frame, unlike
                // Unity, which clamps a frame's delta to Time.maximumDeltaTime; e.g. Frame(1f)
                // with timeScale 1 and a 0.02 fixed step runs 50 FixedUpdate and physics steps
                // here.
                while (fdt > 0f && fixedAccumulator >= fdt - 1e-6f)
                {
                    fixedAccumulator -= fdt;
                    Time.m_InFixedStep = true;
                    RunPass("FixedUpdate", true);
                    PhysicsStep(fdt);
                    Time.m_InFixedStep = false;
                }
                RunStarts();
                RunPass("Update", true);
                ResumeCoroutines();
                RunPass("LateUpdate", true);
                UpdateVisibility();
                GUILayout.FrameLabels.Clear();
                // OnGUI is sent once per frame here, whereas Unity calls it several times a frame,
                // once for each GUI event such as layout and repaint.
                RunPass("OnGUI", false);
                ProcessDestroys();
                if (pendingScene != null)
                {
                    var s = pendingScene;
                    pendingScene = null;
                    LoadNow(s);
                }
                Compact();
                Input.EndFrame();
                Time.frameCount++;
            }
            finally
            {
                inFrame = false;
                Time.m_InFixedStep = false;
            }
        }

        /// Sends OnApplicationPause(paused) to every behaviour of active objects.
        public static void ApplicationPause(bool paused)
        {
            foreach (var b in behaviours.ToArray())
                if (!b.m_Destroyed && b is MonoBehaviour && IsLive(b.m_GameObject) && b.m_GameObject.activeInHierarchy)
                    Call(b, "OnApplicationPause", paused);
        }

        /// Drops every object, scene, coroutine and log callback; restores Time and Input. Game statics are untouched.
        public static void Reset()
        {
            // Assets (prefabs) stay, as files on disk would; every scene object goes.
            foreach (var go in objects)
            {
                if (go.IsAsset) continue;
                go.m_Destroyed = true;
                foreach (var c in go.m_Components) c.m_Destroyed = true;
            }
            objects.RemoveAll(go => !go.IsAsset);
            behaviours.Clear(); renderers.Clear(); colliders.Clear(); bodies.Clear();
            startQueue.Clear(); coroutines.Clear(); pendingDestroys.Clear(); scenes.Clear(); contacts.Clear();
            building = inFrame = false;
            pendingScene = null;
            fixedAccumulator = 0f;
            ActiveSceneName = "";
            Time.Reset();
            Input.ClearInput();
            Input.multiTouchEnabled = true;
            Application.ClearLogCallbacks();
            GUILayout.FrameLabels.Clear();
        }

        // ------------------------------------------------------------------ registry

        internal static void RegisterObject(GameObject go) => objects.Add(go);

        internal static void RegisterComponent(Component c)
        {
            if (c is Behaviour b) behaviours.Add(b);
            else if (c is Renderer r) renderers.Add(r);
            else if (c is Collider col) colliders.Add(col);
            else if (c is Rigidbody rb) bodies.Add(rb);
        }

        internal static bool IsLive(GameObject go) => !building && !go.m_Destroyed && !go.IsAsset;

        /// Every scene object of the type, inactive ones too (for the host's commands).
        public static IEnumerable<Object> FindObjectsOfTypeAll(Type type)
        {
            foreach (var go in objects.ToArray())
            {
                if (go.m_Destroyed || go.IsAsset) continue;
                if (type.IsInstanceOfType(go)) yield return go;
                foreach (var c in go.m_Components) if (type.IsInstanceOfType(c)) yield return c;
            }
        }

        internal static IEnumerable<Object> FindLive(Type type)
        {
            foreach (var go in objects.ToArray())
            {
                if (go.m_Destroyed || go.IsAsset || !go.activeInHierarchy) continue;
                if (type.IsInstanceOfType(go)) yield return go;
                foreach (var c in go.m_Components) if (type.IsInstanceOfType(c)) yield return c;
            }
        }

        internal static GameObject FindGameObject(string path)
        {
            bool rooted = path.StartsWith("/");
            var parts = path.Trim('/').Split('/');
            foreach (var go in objects)
            {
                if (go.m_Destroyed || go.IsAsset || !go.activeInHierarchy) continue;
                var t = go.transform;
                int i = parts.Length - 1;
                while (i >= 0 && t != null && t.m_GameObject.m_Name == parts[i]) { t = t.m_Parent; i--; }
                if (i < 0 && (!rooted || t == null)) return go;
            }
            return null;
        }

        internal static List<GameObject> CollectTree(GameObject root)
        {
            var list = new List<GameObject>();
            void Walk(Transform t) { list.Add(t.m_GameObject); foreach (var ch in t.m_Children) Walk(ch); }
            Walk(root.transform);
            return list;
        }

        static void Compact()
        {
            objects.RemoveAll(o => o.m_Destroyed);
            behaviours.RemoveAll(o => o.m_Destroyed);
            renderers.RemoveAll(o => o.m_Destroyed);
            colliders.RemoveAll(o => o.m_Destroyed);
            bodies.RemoveAll(o => o.m_Destroyed);
            coroutines.RemoveAll(c => c.m_Done);
        }

        // ------------------------------------------------------------------ lifecycle

        internal static void ActivateBehaviour(Behaviour b)
        {
            if (!b.m_Awoken)
            {
                b.m_Awoken = true;
                Call(b, "Awake");
            }
            if (b.m_Enabled && !b.m_EnableCalled && !b.m_Destroyed && b.m_GameObject.activeInHierarchy)
            {
                b.m_EnableCalled = true;
                if (!b.m_Started) startQueue.Add(b);
                Call(b, "OnEnable");
            }
        }

        static void DeactivateBehaviour(Behaviour b)
        {
            if (!b.m_EnableCalled) return;
            b.m_EnableCalled = false;
            Call(b, "OnDisable");
        }

        internal static void ActivateTree(GameObject root, List<GameObject> tree)
        {
            foreach (var g in tree)
            {
                if (g.m_Destroyed || !g.activeInHierarchy) continue;
                foreach (var c in g.m_Components.ToArray())
                    if (c is Behaviour b && !b.m_Destroyed && g.activeInHierarchy) ActivateBehaviour(b);
            }
        }

        static void DeactivateTree(GameObject root)
        {
            foreach (var g in CollectTree(root))
                foreach (var c in g.m_Components.ToArray())
                    if (c is Behaviour b)
                    {
                        DeactivateBehaviour(b);
                        if (b is MonoBehaviour mb) StopCoroutines(mb, _ => true);
                    }
        }

        internal static void HierarchyActiveChanged(GameObject go, bool wasActive)
        {
            bool now = go.activeInHierarchy;
            if (now == wasActive || !IsLive(go)) return;
            if (now) ActivateTree(go, CollectTree(go));
            else DeactivateTree(go);
        }

        internal static void BehaviourEnabledChanged(Behaviour b)
        {
            var go = b.m_GameObject;
            if (go == null || !IsLive(go) || !go.activeInHierarchy) return;
            if (b.m_Enabled) ActivateBehaviour(b);
            else DeactivateBehaviour(b);
        }

        static void RunStarts()
        {
            var queue = startQueue.ToArray();
            startQueue.Clear();
            foreach (var b in queue)
            {
                if (b.m_Destroyed || b.m_Started || !b.m_EnableCalled) continue;
                b.m_Started = true;
                Call(b, "Start");
            }
        }

        static void RunPass(string message, bool requireStarted)
        {
            foreach (var b in behaviours.ToArray())
            {
                if (b.m_Destroyed || !b.m_EnableCalled || (requireStarted && !b.m_Started)) continue;
                Call(b, message);
            }
        }

        // ------------------------------------------------------------------ messages

        static (MethodInfo method, int args) FindMethod(Type type, string name)
        {
            if (methodCache.TryGetValue((type, name), out var found)) return found;
            found = (null, 0);
            for (var t = type; t != null && t != typeof(Object) && found.method == null; t = t.BaseType)
                foreach (var m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (m.Name == name && m.GetParameters().Length <= 1 && !m.IsGenericMethodDefinition)
                    {
                        found = (m, m.GetParameters().Length);
                        break;
                    }
            methodCache[(type, name)] = found;
            return found;
        }

        /// Calls a message method by reflection; exceptions are logged as the engine does. False if there is no such method.
        internal static bool Call(Component target, string name, object arg = null)
        {
            var (m, args) = FindMethod(target.GetType(), name);
            if (m == null) return false;
            try
            {
                var r = m.Invoke(target, args == 1 ? new[] { arg } : null);
                if (r is IEnumerator e && target is MonoBehaviour mb) StartCoroutine(mb, e);
            }
            catch (TargetInvocationException e) { Debug.LogException(e.InnerException ?? e); }
            catch (ArgumentException e) { Debug.LogException(e); }
            return true;
        }

        internal static bool SendMessageTo(GameObject go, string name, object arg, bool requireActive = true)
        {
            if (go.m_Destroyed || (requireActive && !go.activeInHierarchy)) return false;
            bool any = false;
            foreach (var c in go.m_Components.ToArray())
                if (c is MonoBehaviour mb && !mb.m_Destroyed) any |= Call(mb, name, arg);
            return any;
        }

        // ------------------------------------------------------------------ coroutines

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            if (routine == null) { Debug.LogError("Coroutine routine is null"); return null; }
            if (owner.m_Destroyed || !owner.m_GameObject.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + owner.name + "' is inactive!");
                return null;
            }
            var co = new Coroutine { m_Owner = owner, m_Root = routine };
            co.m_Stack.Push(routine);
            coroutines.Add(co);
            Step(co);
            return co;
        }

        internal static void StopCoroutines(MonoBehaviour owner, Predicate<Coroutine> match)
        {
            foreach (var co in coroutines)
                if (co.m_Owner == (object)owner && !co.m_Done && match(co)) co.m_Done = true;
        }

        static void Step(Coroutine co)
        {
            while (!co.m_Done)
            {
                var top = co.m_Stack.Peek();
                bool moved;
                try { moved = top.MoveNext(); }
                catch (Exception e) { Debug.LogException(e); Finish(co); return; }
                if (co.m_Done) return;
                if (!moved)
                {
                    co.m_Stack.Pop();
                    if (co.m_Stack.Count == 0) { Finish(co); return; }
                    continue;
                }
                var y = top.Current;
                if (y is IEnumerator inner) { co.m_Stack.Push(inner); continue; }
                if (y is Coroutine other)
                {
                    if (other.m_Done) continue;
                    other.m_Waiters.Add(co);
                }
                // Any other yielded value, WaitForEndOfFrame and WaitForFixedUpdate included, is
                // treated like null here and resumes after the next frame's Update, unlike Unity,
                // which resumes those at the end of the current frame and after the next physics
                // step.
                co.m_Wait = y;
                co.m_WaitFrame = inFrame ? Time.frameCount : Time.frameCount - 1;
                if (y is WaitForSeconds w) co.m_WaitUntil = Time.time + w.m_Seconds;
                return;
            }
        }

        static void Finish(Coroutine co)
        {
            co.m_Done = true;
            foreach (var w in co.m_Waiters.ToArray())
                if (!w.m_Done && w.m_Wait == co) { w.m_Wait = null; Step(w); }
            co.m_Waiters.Clear();
        }

        static void ResumeCoroutines()
        {
            foreach (var co in coroutines.ToArray())
            {
                if (co.m_Done) continue;
                if (co.m_Owner.m_Destroyed) { co.m_Done = true; continue; }
                var w = co.m_Wait;
                if (w is Coroutine || Time.frameCount <= co.m_WaitFrame) continue;
                if (w is WaitForSeconds && Time.time < co.m_WaitUntil) continue;
                Step(co);
            }
        }

        // ------------------------------------------------------------------ destroy

        internal static void ScheduleDestroy(Object obj, float delay)
        {
            if (ReferenceEquals(obj, null) || obj.m_Destroyed) return;
            pendingDestroys.Add((obj, Time.time + delay));
        }

        static void ProcessDestroys()
        {
            while (true)
            {
                var due = new List<Object>();
                for (int i = 0; i < pendingDestroys.Count; i++)
                    if (pendingDestroys[i].time <= Time.time) { due.Add(pendingDestroys[i].obj); pendingDestroys.RemoveAt(i--); }
                if (due.Count == 0) return;
                foreach (var o in due) DestroyNow(o);
            }
        }

        internal static void DestroyNow(Object o)
        {
            if (ReferenceEquals(o, null) || o.m_Destroyed) return;
            if (o is GameObject go)
            {
                var tree = CollectTree(go);
                bool live = IsLive(go);
                if (live && go.activeInHierarchy) DeactivateTree(go);
                foreach (var g in tree)
                    foreach (var c in g.m_Components.ToArray())
                    {
                        if (c is MonoBehaviour mb) StopCoroutines(mb, _ => true);
                        if (live && c is Behaviour b && b.m_Awoken && !b.m_Destroyed) Call(b, "OnDestroy");
                    }
                foreach (var g in tree)
                {
                    g.m_Destroyed = true;
                    foreach (var c in g.m_Components) c.m_Destroyed = true;
                }
                var t = go.transform;
                t.m_Parent?.m_Children.Remove(t);
                t.m_Parent = null;
            }
            else if (o is Component c)
            {
                if (c is Transform) { Debug.LogError("Destroying the transform component is not permitted. Destroy the GameObject instead."); return; }
                var owner = c.m_GameObject;
                if (c is Behaviour b && IsLive(owner))
                {
                    DeactivateBehaviour(b);
                    if (b.m_Awoken) Call(b, "OnDestroy");
                }
                if (c is MonoBehaviour mb) StopCoroutines(mb, _ => true);
                owner.m_Components.Remove(c);
                c.m_Destroyed = true;
            }
            else o.m_Destroyed = true;
        }

        // ------------------------------------------------------------------ scenes

        internal static void RequestSceneLoad(string name)
        {
            // Outside a frame the scene is built at once, within this call, unlike Unity's
            // SceneManager.LoadScene, which never finishes loading in the same call.
            if (inFrame) pendingScene = name;
            else LoadNow(name);
        }

        static void LoadNow(string name)
        {
            if (!scenes.TryGetValue(name, out var build))
            {
                Debug.LogError("Scene '" + name + "' couldn't be loaded because it has not been added to the build settings.");
                return;
            }
            foreach (var go in objects.ToArray())
                if (!go.m_Destroyed && go.transform.m_Parent == null && !go.IsAsset && !go.m_DontDestroy) DestroyNow(go);
            Compact();
            ActiveSceneName = name;
            int start = objects.Count;
            building = true;
            try { build(); }
            finally { building = false; }
            foreach (var go in objects.GetRange(start, objects.Count - start))
            {
                if (go.m_Destroyed || go.IsAsset || !go.activeInHierarchy) continue;
                foreach (var c in go.m_Components.ToArray())
                    if (c is Behaviour b && !b.m_Destroyed && go.activeInHierarchy) ActivateBehaviour(b);
            }
        }

        // ------------------------------------------------------------------ physics and rendering

        static bool Usable(Collider c) => !c.m_Destroyed && c.enabled && IsLive(c.m_GameObject) && c.m_GameObject.activeInHierarchy;

        static void PhysicsStep(float dt)
        {
            foreach (var rb in bodies.ToArray())
                if (!rb.m_Destroyed && IsLive(rb.m_GameObject) && rb.m_GameObject.activeInHierarchy) rb.Integrate(dt);

            var cols = colliders.FindAll(Usable);
            var min = new Vector3[cols.Count];
            var max = new Vector3[cols.Count];
            var rbs = new Rigidbody[cols.Count];
            for (int i = 0; i < cols.Count; i++) { cols[i].WorldBounds(out min[i], out max[i]); rbs[i] = cols[i].attachedRigidbody; }

            // Pairs count as touching when their world bounding boxes overlap, and only Enter and
            // Exit messages are sent, unlike Unity, which tests the real collider shapes and also
            // sends OnTriggerStay and OnCollisionStay on every step while they touch.
            var now = new Dictionary<long, (Collider a, Collider b, bool trigger)>();
            for (int i = 0; i < cols.Count; i++)
            {
                if (rbs[i] == null) continue;
                for (int j = 0; j < cols.Count; j++)
                {
                    if (i == j || (rbs[j] != null && (j < i || rbs[j] == rbs[i]))) continue;
                    if (max[i].x < min[j].x || min[i].x > max[j].x || max[i].y < min[j].y || min[i].y > max[j].y
                        || max[i].z < min[j].z || min[i].z > max[j].z) continue;
                    Collider a = cols[i], b = cols[j];
                    if (a.m_Id > b.m_Id) (a, b) = (b, a);
                    bool trigger = a.isTrigger || b.isTrigger;
                    bool dynamic = (rbs[i] != null && !rbs[i].isKinematic) || (rbs[j] != null && !rbs[j].isKinematic);
                    if (!trigger && !dynamic) continue;
                    now[((long)a.m_Id << 32) | (uint)b.m_Id] = (a, b, trigger);
                }
            }
            foreach (var kv in now)
                if (!contacts.ContainsKey(kv.Key)) Contact(kv.Value.a, kv.Value.b, kv.Value.trigger, true);
            foreach (var kv in contacts)
                if (!now.ContainsKey(kv.Key)) Contact(kv.Value.a, kv.Value.b, kv.Value.trigger, false);
            contacts.Clear();
            foreach (var kv in now) contacts[kv.Key] = kv.Value;
        }

        static void Contact(Collider a, Collider b, bool trigger, bool enter)
        {
            string msg = trigger ? (enter ? "OnTriggerEnter" : "OnTriggerExit") : (enter ? "OnCollisionEnter" : "OnCollisionExit");
            Notify(a, b, msg, trigger);
            Notify(b, a, msg, trigger);
        }

        static void Notify(Collider self, Collider other, string msg, bool trigger)
        {
            if (self.m_Destroyed) return;
            object arg = trigger ? (object)other : new Collision { collider = other };
            SendMessageTo(self.m_GameObject, msg, arg);
            var rb = self.attachedRigidbody;
            if (rb != null && rb.m_GameObject != self.m_GameObject) SendMessageTo(rb.m_GameObject, msg, arg);
        }

        static void UpdateVisibility()
        {
            foreach (var r in renderers.ToArray())
            {
                if (r.m_Destroyed) continue;
                var go = r.m_GameObject;
                // A renderer counts as visible whenever it is enabled on a live, active object,
                // with no camera involved, unlike Unity, which sends OnBecameVisible only once
                // some camera renders it.
                bool visible = r.enabled && IsLive(go) && go.activeInHierarchy;
                if (visible == r.m_WasVisible) continue;
                r.m_WasVisible = visible;
                SendMessageTo(go, visible ? "OnBecameVisible" : "OnBecameInvisible", null, false);
            }
        }
    }
}
