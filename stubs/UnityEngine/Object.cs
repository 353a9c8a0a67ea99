// Stand-in for Unity's UnityEngine.Object and ScriptableObject: names, Instantiate (clones a
// hierarchy with its serialized fields), Destroy at the end of the frame, and null for destroyed
// objects.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public enum FindObjectsSortMode { None, InstanceID }

    public class Object
    {
        static int nextId;
        // Non-zero while the object lives, zero once destroyed (read by DebugHelpers.LogPtr).
        private IntPtr m_CachedPtr;
        private string objectName;
        internal readonly int instanceId;

        public Object()
        {
            instanceId = ++nextId;
            m_CachedPtr = new IntPtr(instanceId);
        }

        public virtual string name { get => objectName; set => objectName = value; }

        internal bool IsDestroyed => m_CachedPtr == IntPtr.Zero;
        internal void MarkDestroyed() => m_CachedPtr = IntPtr.Zero;

        static bool IsNull(Object o) => ReferenceEquals(o, null) || o.IsDestroyed;

        public static bool operator ==(Object a, Object b)
        {
            bool aNull = IsNull(a), bNull = IsNull(b);
            if (aNull || bNull) return aNull && bNull;
            return ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b) => !(a == b);
        public static implicit operator bool(Object o) => !IsNull(o);
        public override bool Equals(object other) => ReferenceEquals(this, other);
        public override int GetHashCode() => instanceId;

        public static void Destroy(Object obj, float t = 0f) => EngineLoop.ScheduleDestroy(obj, t);

        /// <summary>
        /// The sort mode is ignored here, so results come in the order objects were registered with
        /// the scene rather than sorted by instance ID as Unity does for InstanceID.
        /// </summary>
        public static T[] FindObjectsByType<T>(FindObjectsSortMode sortMode) where T : Object
        {
            return EngineLoop.SceneObjects().Where(go => go.activeInHierarchy)
                .SelectMany(go => go.components.OfType<T>()).ToArray();
        }

        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object
        {
            GameObject source = original as GameObject ?? (original as Component)?.gameObject;
            // This stub throws for other Objects, such as ScriptableObjects, which Unity can also
            // instantiate.
            if (source == null)
                throw new NotSupportedException("Only GameObjects and Components can be instantiated.");

            var map = new Dictionary<Object, Object>();
            GameObject clone = CloneTree(source, map);
            foreach (var pair in map.ToList())
            {
                if (pair.Key is Component from && !(from is Transform))
                    CopySerializedFields(from, (Component)pair.Value, map);
            }

            clone.name = source.name + "(Clone)";
            if (parent != null) clone.transform.SetParent(parent, true);
            clone.transform.position = position;
            clone.transform.rotation = rotation;
            foreach (var go in map.Values.OfType<GameObject>()) EngineLoop.Register(go);
            clone.OnBecameActive();
            return (T)map[original];
        }

        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object
            => Instantiate(original, position, rotation, null);

        static GameObject CloneTree(GameObject source, Dictionary<Object, Object> map)
        {
            var clone = new GameObject(source.name, false) { tag = source.tag, layer = source.layer };
            clone.SetActiveSilently(source.activeSelf);
            map[source] = clone;
            map[source.transform] = clone.transform;
            clone.transform.position = source.transform.position;
            clone.transform.rotation = source.transform.rotation;
            foreach (var component in source.components.Where(c => !(c is Transform)))
                map[component] = clone.AddComponentSilently(component.GetType());
            foreach (var child in source.transform.children)
                CloneTree(child.gameObject, map).transform.SetParent(clone.transform, true);
            return clone;
        }

        // Unity copies serialized fields only: public ones and those marked [SerializeField].
        static void CopySerializedFields(Component from, Component to, Dictionary<Object, Object> map)
        {
            if (from is Behaviour behaviour) ((Behaviour)to).enabledSilently = behaviour.enabled;
            for (Type type = from.GetType(); type != typeof(MonoBehaviour) && type != typeof(Behaviour) && type != typeof(Component); type = type.BaseType)
            {
                foreach (var field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (!IsSerialized(field)) continue;
                    // Only Object references inside the hierarchy are remapped, so lists and other
                    // serialized values are shared with the original, while Unity gives the clone
                    // its own copies.
                    field.SetValue(to, Remap(field.GetValue(from), map));
                }
            }
        }

        internal static bool IsSerialized(FieldInfo field)
        {
            if (field.IsInitOnly || field.GetCustomAttribute<NonSerializedAttribute>() != null) return false;
            return field.IsPublic || field.GetCustomAttribute<SerializeField>() != null;
        }

        // References inside the hierarchy point at the clone's own objects.
        static object Remap(object value, Dictionary<Object, Object> map) =>
            value is Object obj && map.TryGetValue(obj, out var mapped) ? mapped : value;
    }

    public class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject => (T)CreateInstance(typeof(T));

        public static ScriptableObject CreateInstance(Type type)
        {
            var so = (ScriptableObject)Activator.CreateInstance(type);
            so.name = "";
            return so;
        }
    }
}
