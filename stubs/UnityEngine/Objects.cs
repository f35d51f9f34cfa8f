// Stand-in for the Unity engine's object model: game objects, components, transforms and behaviours,
// only as far as the project calls them. The loop that drives them is in EngineLoop.cs.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum SendMessageOptions { RequireReceiver, DontRequireReceiver }

    public class UnityException : Exception
    {
        public UnityException(string message) : base(message) { }
    }

    [AttributeUsage(AttributeTargets.Method)]
    public sealed class ContextMenu : Attribute
    {
        public ContextMenu(string itemName) { }
    }

    public class Object
    {
        string objectName;
        internal bool destroyed;
        public virtual string name { get => objectName; set => objectName = value; }

        public static bool operator ==(Object a, Object b)
        {
            bool aNull = a is null || a.destroyed, bNull = b is null || b.destroyed;
            // Two distinct destroyed objects compare equal here, while Unity compares them by
            // reference and finds them different.
            return aNull || bNull ? aNull && bNull : ReferenceEquals(a, b);
        }
        public static bool operator !=(Object a, Object b) => !(a == b);
        public override bool Equals(object o) => o is Object other && this == other;
        public override int GetHashCode() => base.GetHashCode();
        /// <summary>
        /// Gives only the name; Unity's ToString adds the type in parentheses, as in "Player
        /// (UnityEngine.GameObject)".
        /// </summary>
        public override string ToString() => name;

        public static void Destroy(Object o) => EngineLoop.Destroy(o, false);
        public static void DestroyImmediate(Object o) => EngineLoop.Destroy(o, true);
        public static void DontDestroyOnLoad(Object o) => ((o as Component)?.gameObject ?? (GameObject)o).transform.Root().gameObject.keepOnLoad = true;
        public static Object FindObjectOfType(Type type) => EngineLoop.FindObjectsOfType(type).FirstOrDefault();
        public static T FindObjectOfType<T>() where T : Object => (T)FindObjectOfType(typeof(T));
        public static T[] FindObjectsOfType<T>() where T : Object => EngineLoop.FindObjectsOfType(typeof(T)).Cast<T>().ToArray();
        public static Object Instantiate(Object original, Vector3 position, Quaternion rotation) => EngineLoop.Instantiate(original, position, rotation);
    }

    public class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject
        {
            var o = (T)Activator.CreateInstance(typeof(T), true);
            // Unity leaves a new ScriptableObject's name empty; here it starts as the type name.
            o.name = typeof(T).Name;
            EngineLoop.assets.Add(o);
            return o;
        }
    }

    public static class Resources
    {
        public static Object[] FindObjectsOfTypeAll(Type type)
        {
            // Searches only EngineLoop.assets, so game objects, which register in
            // EngineLoop.objects, and their components are never found here, though Unity's
            // FindObjectsOfTypeAll returns loaded scene objects too, inactive ones included.
            var found = EngineLoop.assets.Where(o => o != null && type.IsInstanceOfType(o)).ToList();
            var result = Array.CreateInstance(type, found.Count);
            for (int i = 0; i < found.Count; i++) result.SetValue(found[i], i);
            return (Object[])result;
        }
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal bool keepOnLoad, isAsset;
        bool active = true;
        public string tag = "Untagged";
        public int layer;
        public Transform transform { get; }

        /// <summary>
        /// A new GameObject is named "GameObject" by default; Unity names it "New Game Object".
        /// </summary>
        public GameObject(string name = "GameObject") : this(name, false) { }

        GameObject(string name, bool asset)
        {
            this.name = name;
            isAsset = asset;
            transform = new Transform();
            transform.Attach(this);
            components.Add(transform);
            EngineLoop.objects.Add(this);
        }

        /// <summary>An object kept as an asset outside the scene, as a prefab is: its scripts don't run until it is instantiated.</summary>
        public static GameObject Prefab(string name) => new GameObject(name, true);

        public bool activeSelf => active;
        public bool activeInHierarchy => active && !destroyed && (transform.parent == null ? !isAsset : transform.parent.gameObject.activeInHierarchy);

        public void SetActive(bool value)
        {
            if (active == value) return;
            bool was = activeInHierarchy;
            active = value;
            EngineLoop.ActivationChanged(this, was);
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public Component AddComponent(Type type)
        {
            var c = (Component)Activator.CreateInstance(type, true);
            c.Attach(this);
            EngineLoop.FillSerializedFields(c);
            components.Add(c);
            if (activeInHierarchy) EngineLoop.Awaken(c);
            return c;
        }

        public T GetComponent<T>() => (T)(object)GetComponent(typeof(T));
        public Component GetComponent(Type type) => components.FirstOrDefault(c => !c.destroyed && type.IsInstanceOfType(c));
        public T[] GetComponents<T>() => components.Where(c => !c.destroyed).OfType<T>().ToArray();

        public void SendMessage(string method, SendMessageOptions options = SendMessageOptions.RequireReceiver) =>
            EngineLoop.Send(new[] { this }, method, null, options);

        public void BroadcastMessage(string method, SendMessageOptions options = SendMessageOptions.RequireReceiver) =>
            EngineLoop.Send(transform.SelfAndDescendants().Select(t => t.gameObject).Where(g => g.activeInHierarchy), method, null, options);
    }

    public class Component : Object
    {
        GameObject owner;
        internal virtual void Attach(GameObject g) { owner = g; }
        public override string name { get => owner.name; set => owner.name = value; }
        public GameObject gameObject => owner;
        public Transform transform => owner.transform;
        public string tag { get => owner.tag; set => owner.tag = value; }
        public T GetComponent<T>() => owner.GetComponent<T>();
        public void SendMessage(string method, SendMessageOptions options = SendMessageOptions.RequireReceiver) => owner.SendMessage(method, options);
        public void BroadcastMessage(string method, SendMessageOptions options = SendMessageOptions.RequireReceiver) => owner.BroadcastMessage(method, options);
    }

    public class Transform : Component
    {
        Vector3 localPos;
        Quaternion localRot = Quaternion.identity;
        Transform parentTransform;
        readonly List<Transform> children = new List<Transform>();
        public Vector3 localScale = Vector3.one;

        public Vector3 localPosition { get => localPos; set => localPos = value; }
        public Quaternion localRotation { get => localRot; set => localRot = value; }

        public Vector3 position
        {
            // Parent scale is left out: a child at local (1, 0, 0) under a parent with localScale
            // (2, 2, 2) is 1 unit from it here and 2 in Unity.
            get => parentTransform == null ? localPos : parentTransform.position + parentTransform.rotation * localPos;
            set => localPos = parentTransform == null ? value : parentTransform.rotation.inverse * (value - parentTransform.position);
        }

        public Quaternion rotation
        {
            get => parentTransform == null ? localRot : parentTransform.rotation * localRot;
            set => localRot = parentTransform == null ? value : parentTransform.rotation.inverse * value;
        }

        public Vector3 up => rotation * Vector3.up;
        public Vector3 forward => rotation * Vector3.forward;

        /// <summary>Setting the parent keeps the world position and rotation, as the engine does.</summary>
        public Transform parent
        {
            get => parentTransform;
            set
            {
                Vector3 p = position;
                Quaternion r = rotation;
                parentTransform?.children.Remove(this);
                parentTransform = value;
                value?.children.Add(this);
                position = p;
                rotation = r;
            }
        }

        public int childCount => children.Count;
        public Transform GetChild(int index) => children[index];
        internal Transform Root() => parentTransform == null ? this : parentTransform.Root();

        internal IEnumerable<Transform> SelfAndDescendants()
        {
            yield return this;
            foreach (var c in children.ToList())
                foreach (var d in c.SelfAndDescendants()) yield return d;
        }

        /// <summary>Moves in the object's own space.</summary>
        public void Translate(Vector3 translation) => position += rotation * translation;

        /// <summary>Rotates about an axis given in the object's own space.</summary>
        public void Rotate(Vector3 axis, float angle) => localRot = localRot * Quaternion.AngleAxis(angle, axis);
    }

    public class Behaviour : Component
    {
        internal bool isEnabled = true;
        internal bool awoken;

        public bool enabled
        {
            get => isEnabled;
            set
            {
                if (isEnabled == value) return;
                isEnabled = value;
                if (awoken && gameObject.activeInHierarchy) EngineLoop.Call(this, value ? "OnEnable" : "OnDisable");
            }
        }
    }

    public sealed class Coroutine
    {
        internal IEnumerator routine;
        internal MonoBehaviour owner;
        internal string methodName;
        internal float resumeAt;
        internal bool endOfFrame, done;
    }

    public class YieldInstruction { }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    public sealed class WaitForEndOfFrame : YieldInstruction { }

    public class MonoBehaviour : Behaviour
    {
        internal bool started;

        public Coroutine StartCoroutine(IEnumerator routine) => EngineLoop.StartCoroutine(this, routine, null);

        public Coroutine StartCoroutine(string methodName) =>
            EngineLoop.StartCoroutine(this, (IEnumerator)EngineLoop.Call(this, methodName), methodName);

        /// <summary>Stops only the coroutines that were started by this method name.</summary>
        public void StopCoroutine(string methodName) =>
            EngineLoop.coroutines.Where(c => c.owner == (object)this && c.methodName == methodName).ToList().ForEach(c => c.done = true);

        public void StopCoroutine(Coroutine routine) { if (routine != null) routine.done = true; }

        public void StopAllCoroutines() => EngineLoop.StopCoroutines(this);

        public void Invoke(string methodName, float time) => EngineLoop.invokes.Add((this, methodName, Time.time + time));
    }
}
