// Stand-in for Unity's Resources.Load: one JSON file an asset under Resources/ beside the program.
// "$type" names the class (or "GameObject" for a prefab, with its components and children); other
// keys are fields by name. A string for an object field loads the asset of that path; inside a
// prefab it first names the prefab's own objects ("Child/Grandchild"). A sprite that has no file is
// a blank placeholder of that name.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.Json;

namespace UnityEngine
{
    public static class Resources
    {
        static readonly Dictionary<string, Object> loaded = new Dictionary<string, Object>();
        static readonly Dictionary<string, Type> types = new Dictionary<string, Type>();

        public static T Load<T>(string path) where T : Object => Load(path) as T;

        static Object Load(string path)
        {
            if (loaded.TryGetValue(path, out var asset)) return asset;
            string file = Path.Combine(AppContext.BaseDirectory, "Resources", path + ".json");
            if (!File.Exists(file)) return null;
            using var document = JsonDocument.Parse(File.ReadAllText(file));
            JsonElement json = document.RootElement;
            string typeName = json.GetProperty("$type").GetString();
            if (typeName == "GameObject")
            {
                var fills = new List<(object, JsonElement)>();
                GameObject prefab = Build(json, null, fills);
                loaded[path] = prefab;
                foreach (var (target, fields) in fills) Fill(target, fields, prefab);
                return prefab;
            }
            var scriptable = ScriptableObject.CreateInstance(FindType(typeName));
            scriptable.name = Path.GetFileName(path);
            loaded[path] = scriptable;
            Fill(scriptable, json, null);
            return scriptable;
        }

        internal static void UnloadAll()
        {
            foreach (var asset in loaded.Values) MarkDestroyed(asset);
            loaded.Clear();
        }

        static void MarkDestroyed(Object asset)
        {
            if (asset is GameObject go)
            {
                foreach (var child in go.transform.children) MarkDestroyed(child.gameObject);
                foreach (var component in go.components) component.MarkDestroyed();
            }
            asset.MarkDestroyed();
        }

        static GameObject Build(JsonElement json, Transform parent, List<(object, JsonElement)> fills)
        {
            var go = new GameObject(json.TryGetProperty("name", out var name) ? name.GetString() : "GameObject", false);
            if (json.TryGetProperty("tag", out var tag)) go.tag = tag.GetString();
            if (json.TryGetProperty("active", out var active)) go.SetActiveSilently(active.GetBoolean());
            if (json.TryGetProperty("position", out var position)) go.transform.position = (Vector3)Convert(typeof(Vector3), position, null);
            if (parent != null) go.transform.SetParent(parent, false);
            if (json.TryGetProperty("components", out var components))
                foreach (var component in components.EnumerateArray())
                    fills.Add((go.AddComponentSilently(FindType(component.GetProperty("$type").GetString())), component));
            if (json.TryGetProperty("children", out var children))
                foreach (var child in children.EnumerateArray()) Build(child, go.transform, fills);
            return go;
        }

        static void Fill(object target, JsonElement json, GameObject prefab)
        {
            foreach (var property in json.EnumerateObject())
            {
                if (property.Name.StartsWith("$")) continue;
                const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
                // A key can set any instance field, auto-property backing field or writable
                // property of that name, private or not and without [SerializeField], while Unity
                // only restores serialized fields into an asset.
                for (Type type = target.GetType(); type != null; type = type.BaseType)
                {
                    var field = type.GetField(property.Name, flags | BindingFlags.DeclaredOnly)
                                ?? type.GetField($"<{property.Name}>k__BackingField", flags | BindingFlags.DeclaredOnly);
                    if (field != null)
                    {
                        field.SetValue(target, Convert(field.FieldType, property.Value, prefab));
                        break;
                    }
                    var member = type.GetProperty(property.Name, flags | BindingFlags.DeclaredOnly);
                    if (member != null && member.CanWrite)
                    {
                        member.SetValue(target, Convert(member.PropertyType, property.Value, prefab));
                        break;
                    }
                }
            }
        }

        static object Convert(Type type, JsonElement json, GameObject prefab)
        {
            if (json.ValueKind == JsonValueKind.Null) return null;
            if (typeof(Object).IsAssignableFrom(type)) return Reference(type, json.GetString(), prefab);
            if (type.IsEnum) return Enum.Parse(type, json.GetString());
            if (type == typeof(string)) return json.GetString();
            if (type == typeof(bool)) return json.GetBoolean();
            if (type.IsPrimitive) return System.Convert.ChangeType(json.GetDouble(), type);
            object instance = Activator.CreateInstance(type);
            if (instance is IDictionary dictionary)
            {
                Type[] arguments = type.GetInterfaces().First(i => i.IsGenericType && i.GetGenericTypeDefinition() == typeof(IDictionary<,>)).GetGenericArguments();
                foreach (var entry in json.EnumerateObject())
                {
                    object key = arguments[0].IsEnum ? Enum.Parse(arguments[0], entry.Name) : System.Convert.ChangeType(entry.Name, arguments[0]);
                    dictionary[key] = Convert(arguments[1], entry.Value, prefab);
                }
            }
            else if (instance is IList list)
            {
                foreach (var item in json.EnumerateArray()) list.Add(Convert(type.GetGenericArguments()[0], item, prefab));
            }
            else
            {
                Fill(instance, json, prefab);
            }
            return instance;
        }

        static Object Reference(Type type, string path, GameObject prefab)
        {
            if (prefab != null && (type == typeof(GameObject) || typeof(Component).IsAssignableFrom(type)))
            {
                GameObject own = prefab;
                foreach (var part in path.Split('/', StringSplitOptions.RemoveEmptyEntries))
                    own = own?.transform.children.Select(c => c.gameObject).FirstOrDefault(c => c.name == part);
                if (own != null) return type == typeof(GameObject) ? own : (Object)own.components.FirstOrDefault(type.IsInstanceOfType);
            }
            Object asset = Load(path);
            if (asset is GameObject go && typeof(Component).IsAssignableFrom(type))
                return go.components.FirstOrDefault(type.IsInstanceOfType);
            if (asset == null && type == typeof(Sprite))
                loaded[path] = asset = new Sprite { name = Path.GetFileName(path) };
            return asset;
        }

        static Type FindType(string name)
        {
            if (types.TryGetValue(name, out var found)) return found;
            var all = AppDomain.CurrentDomain.GetAssemblies().SelectMany(a =>
            {
                try { return a.GetTypes(); }
                catch (ReflectionTypeLoadException e) { return e.Types.Where(t => t != null).ToArray(); }
            }).ToList();
            found = all.FirstOrDefault(t => t.FullName == name) ?? all.FirstOrDefault(t => t.Name == name)
                    ?? throw new InvalidOperationException($"Unknown type {name} in Resources");
            return types[name] = found;
        }
    }
}
