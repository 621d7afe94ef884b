// Stand-in for UnityEngine's object model (Object, GameObject, Component, Behaviour, MonoBehaviour,
// ScriptableObject), written from what the scripts call so that they run on .NET. Not Unity's code.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum FindObjectsInactive { Exclude, Include }
    public enum FindObjectsSortMode { None, InstanceID }

    public class Object
    {
        static int lastId;
        readonly int instanceId = ++lastId;
        internal bool destroyed;
        string objectName = "";

        public virtual string name { get => objectName; set => objectName = value; }
        public int GetInstanceID() => instanceId;
        /// <summary>
        /// Gives the bare name, where Unity adds the object's type in parentheses after it.
        /// </summary>
        public override string ToString() => name;

        static bool Alive(Object o) => o is not null && !o.destroyed;
        public static bool operator ==(Object a, Object b) => a is null ? !Alive(b) : b is null ? !Alive(a) : ReferenceEquals(a, b);
        public static bool operator !=(Object a, Object b) => !(a == b);
        public static implicit operator bool(Object o) => Alive(o);

        public static T Instantiate<T>(T original) where T : Object => (T)Serializer.Instantiate(original, null, null, default);
        public static T Instantiate<T>(T original, Transform parent) where T : Object => (T)Serializer.Instantiate(original, parent, null, default);
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object
            => (T)Serializer.Instantiate(original, null, position, rotation);

        public static void Destroy(Object obj, float t = 0f) => Engine.DestroyLater(obj, t);
        public static void DestroyImmediate(Object obj)
        {
            if (Engine.validating > 0) Debug.LogError($"DestroyImmediate of {obj} refused during OnValidate; it stays");
            else Engine.DestroyNow(obj);
        }
        // The stand-in has one scene that is never unloaded.
        public static void DontDestroyOnLoad(Object target) { }

        /// <summary>
        /// sortMode is ignored, so results always come in ascending instance id; Unity promises an
        /// order only for InstanceID sorting.
        /// </summary>
        public static T[] FindObjectsByType<T>(FindObjectsInactive findObjectsInactive, FindObjectsSortMode sortMode) where T : Object
            => Engine.SceneObjects().Where(go => findObjectsInactive == FindObjectsInactive.Include || go.activeInHierarchy)
                .SelectMany(go => go.components.OfType<T>()).OrderBy(o => o.instanceId).ToArray();
        public static T[] FindObjectsByType<T>(FindObjectsSortMode sortMode) where T : Object
            => FindObjectsByType<T>(FindObjectsInactive.Exclude, sortMode);
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal bool asset;
        bool active = true;

        public Transform transform { get; private set; }
        public int layer { get; set; }
        public GameObject gameObject => this;

        /// <summary>
        /// A GameObject made without a name is called GameObject here, where Unity names it New
        /// Game Object.
        /// </summary>
        public GameObject(string name = "GameObject", params Type[] components) : this(name, null, false, components) { }

        internal GameObject(string name, Transform parent, bool asset, Type[] components)
        {
            this.name = name;
            this.asset = asset;
            var transformType = components.FirstOrDefault(t => typeof(Transform).IsAssignableFrom(t)) ?? typeof(Transform);
            transform = (Transform)Attach(transformType);
            Engine.objects.Add(this);
            if (parent) transform.SetParent(parent, false);
            foreach (var type in components.Where(t => t != transformType)) AddComponent(type);
        }

        /// <summary>
        /// Stand-in for a prefab asset: an object kept out of the scene (no messages, not found, not
        /// spawned) until Instantiate copies it. Children are made by passing the parent.
        /// </summary>
        public static GameObject CreateAsset(string name, Transform parent = null) => new GameObject(name, parent, true, Type.EmptyTypes);

        internal bool InScene => !destroyed && !transform.root.gameObject.asset;
        public bool activeSelf => active;
        public bool activeInHierarchy => active && (transform.parent is null || transform.parent.gameObject.activeInHierarchy);

        public void SetActive(bool value)
        {
            active = value;
            Engine.Refresh(this);
        }

        internal Component Attach(Type type)
        {
            var component = (Component)Activator.CreateInstance(type, true);
            component.owner = this;
            components.Add(component);
            return component;
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public Component AddComponent(Type type)
        {
            foreach (RequireComponent require in type.GetCustomAttributes(typeof(RequireComponent), true))
                foreach (var needed in require.types)
                    if (GetComponent(needed) == null) AddComponent(needed);
            var component = Attach(type);
            Serializer.FillEmpty(component, 0);
            Engine.Send(component, "OnValidate");
            Engine.Refresh(component);
            return component;
        }

        public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();
        public Component GetComponent(Type type) => components.FirstOrDefault(type.IsInstanceOfType);
        public bool TryGetComponent<T>(out T component) => (component = GetComponent<T>()) != null;
        public T[] GetComponents<T>() => components.OfType<T>().ToArray();

        public T GetComponentInParent<T>()
        {
            for (var t = transform; t is not null; t = t.parent)
                if (t.gameObject.TryGetComponent(out T found)) return found;
            return default;
        }

        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
            => Engine.Hierarchy(this).Where(go => includeInactive || go.activeInHierarchy).SelectMany(go => go.components.OfType<T>()).ToArray();
        public T GetComponentInChildren<T>(bool includeInactive = false) => GetComponentsInChildren<T>(includeInactive).FirstOrDefault();
    }

    public class Component : Object
    {
        internal GameObject owner;
        internal bool awoken, enabledSent, started;

        public GameObject gameObject => owner;
        public Transform transform => owner.transform;
        public override string name { get => owner.name; set => owner.name = value; }

        public T GetComponent<T>() => owner.GetComponent<T>();
        public Component GetComponent(Type type) => owner.GetComponent(type);
        public bool TryGetComponent<T>(out T component) => owner.TryGetComponent(out component);
        public T[] GetComponents<T>() => owner.GetComponents<T>();
        public T GetComponentInParent<T>() => owner.GetComponentInParent<T>();
        public T GetComponentInChildren<T>(bool includeInactive = false) => owner.GetComponentInChildren<T>(includeInactive);
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) => owner.GetComponentsInChildren<T>(includeInactive);

        /// <summary>Called by the stand-in before the component's OnDisable and OnDestroy.</summary>
        internal virtual void OnBeforeDestroy() { }
    }

    public class Behaviour : Component
    {
        [SerializeField] bool m_Enabled = true;

        public bool enabled
        {
            get => m_Enabled;
            set
            {
                m_Enabled = value;
                Engine.Refresh(this);
            }
        }

        public bool isActiveAndEnabled => m_Enabled && gameObject.activeInHierarchy;
    }

    public class MonoBehaviour : Behaviour
    {
        public Coroutine StartCoroutine(IEnumerator routine) => Engine.StartCoroutine(this, routine);
    }

    public class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject
        {
            // No Awake or OnEnable is sent to the new instance, unlike Unity, which calls both.
            var instance = (T)Activator.CreateInstance(typeof(T), true);
            Serializer.FillEmpty(instance, 0);
            return instance;
        }
    }
}
