// Stand-in for the Unity engine's player loop. The host steps it a frame at a time with a given
// delta time; it calls the script messages in the engine's order, runs coroutines and invokes,
// moves bodies by their velocity and reports 2D contacts. Nothing is drawn.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public static class EngineLoop
    {
        internal static readonly List<GameObject> objects = new List<GameObject>();
        internal static readonly List<Object> assets = new List<Object>();
        internal static readonly List<Coroutine> coroutines = new List<Coroutine>();
        internal static readonly List<(MonoBehaviour target, string method, float at)> invokes = new List<(MonoBehaviour, string, float)>();
        static readonly List<Object> pendingDestroy = new List<Object>();
        static readonly HashSet<(Collider2D, Collider2D)> touching = new HashSet<(Collider2D, Collider2D)>();
        static List<Component> loading;

        /// <summary>Builds a scene: components added inside wake once all of it is built, as when a scene file loads.</summary>
        public static void LoadScene(Action build)
        {
            loading = new List<Component>();
            try { build(); }
            finally
            {
                var added = loading;
                loading = null;
                foreach (var c in added)
                    if (c.gameObject.activeInHierarchy) Awaken(c);
            }
        }

        /// <summary>Removes every object not kept by DontDestroyOnLoad, as loading another scene does.</summary>
        public static void UnloadScene()
        {
            foreach (var g in objects.Where(g => g.transform.parent == null && !g.keepOnLoad && !g.isAsset).ToList())
                Destroy(g, true);
        }

        public static void Run(float seconds, float deltaTime = 1f / 60)
        {
            for (float t = 0; t < seconds - 1e-4f; t += deltaTime) Step(deltaTime);
        }

        public static void Step(float deltaTime)
        {
            Time.Advance(deltaTime);
            Input.BeginFrame();
            foreach (var b in Live<MonoBehaviour>().Where(b => !b.started))
            {
                b.started = true;
                Call(b, "Start");
            }
            foreach (var body in Live<Rigidbody2D>()) body.transform.position += (Vector3)(body.velocity * Time.deltaTime);
            foreach (var source in Live<AudioSource>()) source.Advance(Time.unscaledDeltaTime);
            Contacts();
            // No FixedUpdate is called: bodies move once per step before Update, so scripts that
            // rely on Unity's fixed physics step never get it.
            foreach (var b in Live<MonoBehaviour>()) Call(b, "Update");
            foreach (var due in invokes.Where(i => i.at <= Time.time).ToList())
            {
                invokes.Remove(due);
                if (due.target != null && due.target.gameObject.activeInHierarchy) Call(due.target, due.method);
            }
            ResumeCoroutines(false);
            foreach (var b in Live<MonoBehaviour>()) Call(b, "LateUpdate");
            ResumeCoroutines(true);
            foreach (var o in pendingDestroy.ToList()) Destroy(o, true);
            pendingDestroy.Clear();
        }

        static IEnumerable<T> Live<T>() where T : Component =>
            objects.ToList().Where(g => g.activeInHierarchy).SelectMany(g => g.components.ToList())
                .OfType<T>().Where(c => !c.destroyed && (!(c is Behaviour b) || b.isEnabled));

        internal static IEnumerable<Component> FindObjectsOfType(Type type) =>
            objects.Where(g => g.activeInHierarchy).SelectMany(g => g.components)
                .Where(c => !c.destroyed && type.IsInstanceOfType(c));

        internal static object Call(Component target, string method, object arg = null)
        {
            var m = Find(target.GetType(), method, arg);
            return m == null ? null : Invoke(target, m, arg);
        }

        static object Invoke(Component target, MethodInfo m, object arg)
        {
            try { return m.Invoke(target, m.GetParameters().Length == 0 ? null : new[] { arg }); }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException);
                return null;
            }
        }

        static MethodInfo Find(Type type, string method, object arg)
        {
            for (; type != null && type != typeof(MonoBehaviour); type = type.BaseType)
            {
                var m = type.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                    .FirstOrDefault(x => x.Name == method && (x.GetParameters().Length == 0 ||
                        (arg != null && x.GetParameters().Length == 1 && x.GetParameters()[0].ParameterType.IsInstanceOfType(arg))));
                if (m != null) return m;
            }
            return null;
        }

        internal static void Send(IEnumerable<GameObject> targets, string method, object arg, SendMessageOptions options)
        {
            bool received = false;
            foreach (var g in targets.ToList())
                foreach (var b in g.components.OfType<MonoBehaviour>().Where(b => !b.destroyed).ToList())
                {
                    var m = Find(b.GetType(), method, arg);
                    if (m == null) continue;
                    received = true;
                    Invoke(b, m, arg);
                }
            if (!received && options == SendMessageOptions.RequireReceiver)
                Debug.LogError("SendMessage " + method + " has no receiver!");
        }

        /// <summary>Public fields of event, list and array types are never null, as after the engine deserializes a component.</summary>
        internal static void FillSerializedFields(Component c)
        {
            // Only public fields are filled, and only arrays, lists and concrete events; Unity's
            // serializer also covers private fields marked SerializeField, sets string fields to
            // an empty string and creates serializable class fields.
            foreach (var f in c.GetType().GetFields(BindingFlags.Instance | BindingFlags.Public))
            {
                if (f.GetValue(c) != null) continue;
                var t = f.FieldType;
                if (t.IsArray) f.SetValue(c, Array.CreateInstance(t.GetElementType(), 0));
                else if (typeof(Events.UnityEventBase).IsAssignableFrom(t) && !t.IsAbstract ||
                         t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
                    f.SetValue(c, Activator.CreateInstance(t));
            }
        }

        internal static void Awaken(Component c)
        {
            if (loading != null) { loading.Add(c); return; }
            if (!(c is Behaviour b) || b.awoken) return;
            b.awoken = true;
            if (b is MonoBehaviour) Call(b, "Awake");
            if (b.isEnabled && !b.destroyed && b.gameObject.activeInHierarchy) Call(b, "OnEnable");
        }

        internal static void ActivationChanged(GameObject g, bool wasActive)
        {
            if (wasActive == g.activeInHierarchy) return;
            foreach (var t in g.transform.SelfAndDescendants().Where(t => t.gameObject.activeSelf || t.gameObject == g))
                foreach (var b in t.gameObject.components.OfType<Behaviour>().ToList())
                {
                    if (!wasActive)
                    {
                        if (!b.awoken) Awaken(b);
                        else if (b.isEnabled) Call(b, "OnEnable");
                    }
                    else
                    {
                        if (b.isEnabled && b.awoken) Call(b, "OnDisable");
                        StopCoroutines(b);
                    }
                }
        }

        internal static void Destroy(Object o, bool now)
        {
            if (o == null) return;
            if (!now) { pendingDestroy.Add(o); return; }
            if (o is GameObject g)
            {
                bool wasActive = g.activeInHierarchy;
                foreach (var t in g.transform.SelfAndDescendants().Reverse().ToList())
                {
                    foreach (var c in t.gameObject.components.ToList()) DestroyComponent(c, wasActive);
                    t.gameObject.destroyed = true;
                    objects.Remove(t.gameObject);
                }
                g.transform.parent = null;
            }
            else if (o is Component c) DestroyComponent(c, c.gameObject.activeInHierarchy);
            else o.destroyed = true;
        }

        static void DestroyComponent(Component c, bool active)
        {
            if (c is Behaviour b && b.awoken)
            {
                if (active && b.isEnabled) Call(b, "OnDisable");
                Call(b, "OnDestroy");
            }
            StopCoroutines(c);
            c.destroyed = true;
        }

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine, string methodName)
        {
            var co = new Coroutine { owner = owner, methodName = methodName, routine = routine };
            coroutines.Add(co);
            Advance(co);
            return co;
        }

        internal static void StopCoroutines(Component owner) => coroutines.ForEach(co => co.done |= co.owner == (object)owner);

        static void ResumeCoroutines(bool endOfFrame)
        {
            foreach (var co in coroutines.ToList())
                if (!co.done && co.endOfFrame == endOfFrame && co.resumeAt <= Time.time) Advance(co);
            coroutines.RemoveAll(co => co.done);
        }

        static void Advance(Coroutine co)
        {
            co.endOfFrame = false;
            co.resumeAt = float.NegativeInfinity;
            try { co.done = !co.routine.MoveNext(); }
            catch (Exception e) { Debug.LogException(e); co.done = true; }
            if (co.done) return;
            // Other yielded values, null or a nested coroutine, only wait for the next resume
            // pass, which for a coroutine started in Start, Update or an invoke comes later in the
            // same step; Unity resumes after null in the next frame and after a nested coroutine
            // once that one ends.
            if (co.routine.Current is WaitForSeconds w) co.resumeAt = Time.time + w.seconds;
            co.endOfFrame = co.routine.Current is WaitForEndOfFrame;
        }

        internal static Object Instantiate(Object original, Vector3 position, Quaternion rotation)
        {
            var source = original as GameObject ?? ((Component)original).gameObject;
            var map = new Dictionary<object, object>();
            var copy = Clone(source, map);
            copy.name = source.name + "(Clone)";
            copy.transform.position = position;
            copy.transform.rotation = rotation;
            foreach (var pair in map.Where(p => p.Key is Component && !(p.Key is Transform)))
                for (var t = pair.Key.GetType(); t != typeof(Behaviour) && t != typeof(Component) && t != typeof(MonoBehaviour); t = t.BaseType)
                    foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    {
                        var v = f.GetValue(pair.Key);
                        // Every field is copied, private ones too, and lists and arrays are shared
                        // with the original; Unity copies only serialized fields and gives the
                        // clone its own lists and arrays.
                        f.SetValue(pair.Value, v != null && map.TryGetValue(v, out var mapped) ? mapped : v);
                    }
            if (copy.activeInHierarchy)
                foreach (var c in map.Values.OfType<Component>().ToList()) Awaken(c);
            return (Object)map[original];
        }

        static GameObject Clone(GameObject source, Dictionary<object, object> map)
        {
            var g = new GameObject(source.name) { tag = source.tag, layer = source.layer };
            map[source] = g;
            map[source.transform] = g.transform;
            g.transform.localPosition = source.transform.localPosition;
            g.transform.localRotation = source.transform.localRotation;
            g.transform.localScale = source.transform.localScale;
            if (!source.activeSelf) g.SetActive(false);
            foreach (var c in source.components.Where(c => !(c is Transform) && !c.destroyed))
            {
                var copy = (Component)Activator.CreateInstance(c.GetType(), true);
                copy.Attach(g);
                if (c is Behaviour b) ((Behaviour)copy).isEnabled = b.isEnabled;
                g.components.Add(copy);
                map[c] = copy;
            }
            for (int i = 0; i < source.transform.childCount; i++)
                Clone(source.transform.GetChild(i).gameObject, map).transform.parent = g.transform;
            return g;
        }

        static void Contacts()
        {
            var colliders = Live<Collider2D>().ToList();
            var now = new HashSet<(Collider2D, Collider2D)>();
            for (int i = 0; i < colliders.Count; i++)
                for (int j = i + 1; j < colliders.Count; j++)
                {
                    Collider2D a = colliders[i], b = colliders[j];
                    if (a.gameObject == b.gameObject || a.GetComponent<Rigidbody2D>() == null && b.GetComponent<Rigidbody2D>() == null) continue;
                    if (!a.Overlaps(b)) continue;
                    now.Add((a, b));
                    // Only enter messages are sent: overlapping bodies are not pushed apart and no
                    // Stay or Exit message follows, unlike Unity.
                    if (touching.Contains((a, b))) continue;
                    if (a.isTrigger || b.isTrigger)
                    {
                        Send(new[] { a.gameObject }, "OnTriggerEnter2D", b, SendMessageOptions.DontRequireReceiver);
                        Send(new[] { b.gameObject }, "OnTriggerEnter2D", a, SendMessageOptions.DontRequireReceiver);
                    }
                    else
                    {
                        Send(new[] { a.gameObject }, "OnCollisionEnter2D", new Collision2D { collider = b, otherCollider = a }, SendMessageOptions.DontRequireReceiver);
                        Send(new[] { b.gameObject }, "OnCollisionEnter2D", new Collision2D { collider = a, otherCollider = b }, SendMessageOptions.DontRequireReceiver);
                    }
                }
            touching.Clear();
            touching.UnionWith(now);
        }

        internal static IEnumerable<Collider2D> Colliders() => Live<Collider2D>();
    }
}
