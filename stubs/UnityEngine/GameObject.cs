// Stand-in for Unity's GameObject, Component, Behaviour, MonoBehaviour and Transform: components,
// activation with Awake/OnEnable/OnDisable, lookups in the hierarchy, and coroutines.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        private bool active = true;
        internal bool inScene;

        public Transform transform { get; }
        /// <summary>
        /// Any string is accepted as a tag here, while Unity throws when the tag is not defined in
        /// the project's tag list.
        /// </summary>
        public string tag { get; set; } = "Untagged";
        public int layer { get; set; }

        public GameObject() : this("New Game Object") { }

        public GameObject(string name) : this(name, false)
        {
            EngineLoop.Register(this);
        }

        // Not registered in the scene: prefab assets and clones being built.
        internal GameObject(string name, bool unused)
        {
            this.name = name;
            transform = new Transform { owner = this };
            components.Add(transform);
        }

        public bool activeSelf => active;
        public bool activeInHierarchy => inScene && !IsDestroyed && active && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

        public bool CompareTag(string inTag) => tag == inTag;

        public T AddComponent<T>() where T : Component
        {
            var component = AddComponentSilently(typeof(T));
            if (activeInHierarchy) EngineLoop.Wake(component);
            return (T)component;
        }

        internal Component AddComponentSilently(Type type)
        {
            var component = (Component)Activator.CreateInstance(type);
            component.owner = this;
            components.Add(component);
            return component;
        }

        public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();

        public T GetComponentInChildren<T>() => GetComponentsInChildren<T>(false).FirstOrDefault();

        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
        {
            var found = new List<T>();
            Collect(this, found, includeInactive);
            return found.ToArray();
        }

        static void Collect<T>(GameObject go, List<T> found, bool includeInactive)
        {
            if (!includeInactive && !go.activeInHierarchy) return;
            found.AddRange(go.components.OfType<T>());
            foreach (var child in go.transform.children.ToList()) Collect(child.gameObject, found, includeInactive);
        }

        /// <summary>
        /// Only a whole name matches here, while Unity's Find also takes a path such as
        /// "Parent/Child" and searches down it.
        /// </summary>
        public static GameObject Find(string name) =>
            EngineLoop.SceneObjects().FirstOrDefault(go => go.name == name && go.activeInHierarchy);

        public void SetActive(bool value)
        {
            if (active == value) return;
            bool wasActive = activeInHierarchy;
            if (!value && wasActive) OnBecameInactive();
            active = value;
            if (value && activeInHierarchy) OnBecameActive();
        }

        internal void SetActiveSilently(bool value) => active = value;

        // Awake and OnEnable on everything in this hierarchy that is now active.
        internal void OnBecameActive()
        {
            if (!activeInHierarchy) return;
            foreach (var component in components.ToList()) EngineLoop.Wake(component);
            foreach (var child in transform.children.ToList()) child.gameObject.OnBecameActive();
        }

        internal void OnBecameInactive()
        {
            if (!activeInHierarchy) return;
            foreach (var child in transform.children.ToList()) child.gameObject.OnBecameInactive();
            foreach (var behaviour in components.OfType<MonoBehaviour>().ToList())
            {
                behaviour.StopAllCoroutines();
                if (behaviour.enabled && behaviour.awoken) EngineLoop.Send(behaviour, "OnDisable");
            }
        }

        internal void SendToAll(string message, object argument)
        {
            foreach (var behaviour in components.OfType<MonoBehaviour>().ToList())
                if (behaviour.awoken) EngineLoop.Send(behaviour, message, argument);
        }
    }

    public class Component : Object
    {
        internal GameObject owner;

        public GameObject gameObject => owner;
        public Transform transform => owner.transform;
        public override string name { get => owner.name; set => owner.name = value; }

        public bool CompareTag(string inTag) => owner.CompareTag(inTag);
        public T GetComponent<T>() => owner.GetComponent<T>();
        public T GetComponentInChildren<T>() => owner.GetComponentInChildren<T>();
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) => owner.GetComponentsInChildren<T>(includeInactive);
    }

    public class Behaviour : Component
    {
        internal bool enabledSilently = true;
        internal bool awoken;

        public bool enabled
        {
            get => enabledSilently;
            set
            {
                if (enabledSilently == value) return;
                enabledSilently = value;
                if (awoken && gameObject.activeInHierarchy && this is MonoBehaviour)
                    EngineLoop.Send(this, value ? "OnEnable" : "OnDisable");
            }
        }
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool started;
        internal readonly List<Coroutine> coroutines = new List<Coroutine>();

        public Coroutine StartCoroutine(IEnumerator routine)
        {
            // The coroutine starts even when this behaviour's object is inactive, while Unity
            // refuses to start it and logs an error.
            var coroutine = new Coroutine(this, routine);
            coroutines.Add(coroutine);
            coroutine.Step();
            return coroutine;
        }

        public void StopCoroutine(Coroutine coroutine)
        {
            if (coroutine == null) return;
            coroutine.done = true;
            coroutines.Remove(coroutine);
        }

        public void StopAllCoroutines()
        {
            foreach (var coroutine in coroutines.ToList()) StopCoroutine(coroutine);
        }
    }

    public class Transform : Component
    {
        private Vector3 worldPosition;
        internal readonly List<Transform> children = new List<Transform>();

        public Transform parent { get; private set; }
        /// <summary>
        /// Setting rotation here moves neither the children nor their positions, and localScale
        /// scales nothing, while in Unity both carry down the hierarchy.
        /// </summary>
        public Quaternion rotation { get; set; } = Quaternion.identity;
        public Vector3 localScale { get; set; } = Vector3.one;

        // Children keep their offset: moving a transform moves its whole hierarchy.
        public Vector3 position
        {
            get => worldPosition;
            set
            {
                Vector3 delta = value - worldPosition;
                worldPosition = value;
                foreach (var child in children) child.position += delta;
            }
        }

        public void SetParent(Transform newParent, bool worldPositionStays = true)
        {
            parent?.children.Remove(this);
            parent = newParent;
            if (newParent == null) return;
            newParent.children.Add(this);
            // Without worldPositionStays the old position becomes the offset from the new parent.
            if (!worldPositionStays) position = newParent.position + worldPosition;
        }
    }
}
