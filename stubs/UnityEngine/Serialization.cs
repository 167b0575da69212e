// Stand-in for Unity's serialization rules and JsonUtility: which fields Unity serializes, the empty values
// that a loaded scene gives them, the field copy that Instantiate makes, and JSON through System.Text.Json.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace UnityEngine {
    static class SerializedFields {
        /// <summary>
        /// Nested plain classes are filled only down to depth 7 here, which is fewer levels than
        /// Unity's serialization depth limit of 10.
        /// </summary>
        const int maxDepth = 7;
        static readonly Dictionary<Type, FieldInfo[]> fieldCache = new Dictionary<Type, FieldInfo[]>();

        internal static FieldInfo[] Fields (Type type) {
            if(fieldCache.TryGetValue(type, out FieldInfo[] cached)) {
                return cached;
            }
            List<FieldInfo> fields = new List<FieldInfo>();
            for(Type t = type; t != null && t != typeof(object); t = t.BaseType) {
                fields.InsertRange(0, t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                    .Where(f => !f.IsInitOnly && !f.IsDefined(typeof(NonSerializedAttribute), false) && (f.IsPublic || f.IsDefined(typeof(SerializeField), false)) && IsSerializable(f.FieldType)));
            }
            return fieldCache[type] = fields.ToArray();
        }

        // Unity makes objects of classes without a parameterless constructor without calling one.
        internal static object New (Type t) {
            return t.IsValueType || t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, Type.EmptyTypes) != null
                ? Activator.CreateInstance(t, true)
                : System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject(t);
        }

        static bool IsList (Type t) { return t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>); }

        static Type ElementType (Type t) { return t.IsArray ? t.GetElementType() : t.GetGenericArguments()[0]; }

        internal static bool IsSerializable (Type t) {
            if(t.IsArray || IsList(t)) {
                Type element = ElementType(t);
                return (!t.IsArray || t.GetArrayRank() == 1) && !element.IsArray && !IsList(element) && IsSerializable(element);
            }
            if(t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t)) {
                return true;
            }
            if(t.Namespace != null && t.Namespace.StartsWith("System") || t.IsAbstract || t.IsInterface || t.IsPointer) {
                return false;
            }
            return t.IsDefined(typeof(SerializableAttribute), false);
        }

        static bool IsPlainClass (Type t) {
            return !t.IsValueType && t != typeof(string) && !t.IsArray && !IsList(t) && !typeof(Object).IsAssignableFrom(t);
        }

        // Gives every serialized field that is null the empty value that Unity's serializer would give it.
        internal static void FillSerializedFields (object target, int depth = 0) {
            if(depth > maxDepth) {
                return;
            }
            foreach(FieldInfo f in Fields(target.GetType())) {
                Type t = f.FieldType;
                object value = f.GetValue(target);
                if(value == null) {
                    if(t == typeof(string)) {
                        value = "";
                    }
                    else if(t.IsArray) {
                        value = Array.CreateInstance(t.GetElementType(), 0);
                    }
                    else if(IsList(t) || IsPlainClass(t)) {
                        value = New(t);
                    }
                    f.SetValue(target, value);
                }
                if(value != null && IsPlainClass(t)) {
                    FillSerializedFields(value, depth + 1);
                }
            }
        }

        internal static void CopyFields (object from, object to, Dictionary<object, object> map) {
            foreach(FieldInfo f in Fields(from.GetType())) {
                f.SetValue(to, CloneValue(f.GetValue(from), map));
            }
        }

        internal static object CloneObject (object from, Dictionary<object, object> map) {
            object to = New(from.GetType());
            CopyFields(from, to, map);
            return to;
        }

        static object CloneValue (object value, Dictionary<object, object> map) {
            if(value == null || value is string || value.GetType().IsValueType) {
                return value;
            }
            if(value is Object o) {
                return map.TryGetValue(o, out object mapped) ? mapped : o;
            }
            if(value is Array array) {
                Array copy = Array.CreateInstance(array.GetType().GetElementType(), array.Length);
                for(int i = 0; i < array.Length; i++) {
                    copy.SetValue(CloneValue(array.GetValue(i), map), i);
                }
                return copy;
            }
            if(value is IList list && IsList(value.GetType())) {
                IList copy = (IList) Activator.CreateInstance(value.GetType());
                foreach(object item in list) {
                    copy.Add(CloneValue(item, map));
                }
                return copy;
            }
            return CloneObject(value, map);
        }

        internal static JsonNode Write (object value, Type type) {
            if(type == typeof(string)) {
                return JsonValue.Create((string) value ?? "");
            }
            if(type.IsEnum) {
                return JsonValue.Create(Convert.ToInt64(value));
            }
            if(type == typeof(bool)) {
                return JsonValue.Create((bool) value);
            }
            if(type == typeof(float) || type == typeof(double)) {
                return JsonValue.Create(Convert.ToDouble(value, CultureInfo.InvariantCulture));
            }
            if(type.IsPrimitive) {
                return JsonValue.Create(Convert.ToInt64(value));
            }
            if(typeof(Object).IsAssignableFrom(type)) {
                return new JsonObject { ["instanceID"] = value == null ? 0 : value.GetHashCode() };
            }
            if(type.IsArray || IsList(type)) {
                JsonArray array = new JsonArray();
                foreach(object item in (IEnumerable) value ?? Array.Empty<object>()) {
                    array.Add(Write(item, ElementType(type)));
                }
                return array;
            }
            value = value ?? New(type);
            if(value is ISerializationCallbackReceiver receiver) {
                receiver.OnBeforeSerialize();
            }
            JsonObject json = new JsonObject();
            foreach(FieldInfo f in Fields(value.GetType())) {
                json[f.Name] = Write(f.GetValue(value), f.FieldType);
            }
            return json;
        }

        internal static object Read (JsonNode node, Type type, object existing, Func<Type, JsonNode, Object> resolve) {
            if(node == null) {
                return existing;
            }
            if(type == typeof(string)) {
                return node.GetValue<string>();
            }
            if(type == typeof(bool)) {
                return node.GetValue<bool>();
            }
            if(type.IsEnum) {
                return node.GetValueKind() == JsonValueKind.String ? Enum.Parse(type, node.GetValue<string>()) : Enum.ToObject(type, ReadInteger(node));
            }
            if(type == typeof(float) || type == typeof(double)) {
                return Convert.ChangeType(node.GetValue<double>(), type, CultureInfo.InvariantCulture);
            }
            if(type.IsPrimitive) {
                return Convert.ChangeType(ReadInteger(node), type, CultureInfo.InvariantCulture);
            }
            if(typeof(Object).IsAssignableFrom(type)) {
                return resolve == null ? existing : resolve(type, node);
            }
            if(type.IsArray || IsList(type)) {
                Type element = ElementType(type);
                IList items = (IList) Activator.CreateInstance(typeof(List<>).MakeGenericType(element));
                foreach(JsonNode item in node.AsArray()) {
                    items.Add(Read(item, element, null, resolve));
                }
                if(!type.IsArray) {
                    return items;
                }
                Array array = Array.CreateInstance(element, items.Count);
                items.CopyTo(array, 0);
                return array;
            }
            return ReadInto(node, existing ?? New(type), resolve);
        }

        internal static object ReadInto (JsonNode node, object target, Func<Type, JsonNode, Object> resolve) {
            JsonObject json = node.AsObject();
            foreach(FieldInfo f in Fields(target.GetType())) {
                if(json.TryGetPropertyValue(f.Name, out JsonNode fieldNode)) {
                    f.SetValue(target, Read(fieldNode, f.FieldType, f.GetValue(target), resolve));
                }
            }
            if(target is ISerializationCallbackReceiver receiver) {
                receiver.OnAfterDeserialize();
            }
            return target;
        }

        static long ReadInteger (JsonNode node) {
            JsonElement element = node.GetValue<JsonElement>();
            return element.TryGetInt64(out long whole) ? whole : (long) Math.Round(element.GetDouble());
        }
    }

    public static class JsonUtility {
        public static string ToJson (object obj, bool prettyPrint = false) {
            if(obj == null) {
                return "";
            }
            return SerializedFields.Write(obj, obj.GetType()).ToJsonString(new JsonSerializerOptions { WriteIndented = prettyPrint });
        }

        /// <summary>
        /// For a type derived from Object, this gives null here because no resolver is passed,
        /// while Unity's FromJson throws and points to FromJsonOverwrite.
        /// </summary>
        public static T FromJson<T> (string json) { return (T) SerializedFields.Read(JsonNode.Parse(json), typeof(T), null, null); }

        // Fills an existing object, as the engine does when it loads an asset; references to other objects
        // are handed to the resolver.
        public static void FromJsonOverwrite (string json, object objectToOverwrite, Func<Type, JsonNode, Object> resolve = null) {
            SerializedFields.ReadInto(JsonNode.Parse(json), objectToOverwrite, resolve);
        }
    }
}
