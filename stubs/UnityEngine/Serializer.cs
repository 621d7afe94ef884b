// Stand-in for Unity's serializer as Instantiate and AddComponent use it: which fields are
// serialized, copying an object hierarchy, and the host program's answer to a scene file. Not Unity's code.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    public static class Serializer
    {
        const BindingFlags InstanceFields = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

        static IEnumerable<FieldInfo> SerializedFields(Type type)
        {
            for (; type != null && type != typeof(Object) && type != typeof(object); type = type.BaseType)
                foreach (var field in type.GetFields(InstanceFields))
                    if ((field.IsPublic && !field.IsInitOnly || field.IsDefined(typeof(SerializeField)))
                        && !field.IsDefined(typeof(NonSerializedAttribute)) && IsSerializable(field.FieldType))
                        yield return field;
        }

        static bool IsSerializable(Type type)
        {
            if (type.IsArray) return IsSerializable(type.GetElementType());
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>)) return IsSerializable(type.GetGenericArguments()[0]);
            return type.IsPrimitive || type.IsEnum || type == typeof(string) || typeof(Object).IsAssignableFrom(type)
                   || type.IsDefined(typeof(SerializableAttribute), false) && !type.IsAbstract && !typeof(Delegate).IsAssignableFrom(type);
        }

        static object New(Type type) => type.IsValueType ? Activator.CreateInstance(type)
            : type.GetConstructor(InstanceFields & ~BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null)?.Invoke(null)
              ?? RuntimeHelpers.GetUninitializedObject(type);

        /// <summary>Gives empty lists, arrays and serializable class instances to null serialized fields.</summary>
        internal static void FillEmpty(object target, int depth)
        {
            // Filling stops past depth 7 here, where Unity's serializer allows 10 levels of
            // nesting.
            if (depth > 7) return;
            foreach (var field in SerializedFields(target.GetType()))
            {
                var type = field.FieldType;
                if (field.GetValue(target) != null || type == typeof(string) || typeof(Object).IsAssignableFrom(type)) continue;
                if (type.IsArray)
                {
                    field.SetValue(target, Array.CreateInstance(type.GetElementType(), 0));
                    continue;
                }
                var value = New(type);
                if (!(value is IList)) FillEmpty(value, depth + 1);
                field.SetValue(target, value);
            }
        }

        /// <summary>
        /// Sets a serialized field (or a [field: SerializeField] property's backing field) by name, as a
        /// scene file sets it; a component then gets OnValidate, as from the editor's inspector.
        /// Stand-in API for the host program.
        /// </summary>
        public static T Set<T>(this T target, string fieldName, object value)
        {
            var field = SerializedFields(target.GetType())
                .FirstOrDefault(f => f.Name == fieldName || f.Name == $"<{fieldName}>k__BackingField")
                ?? throw new ArgumentException($"{target.GetType().Name} has no serialized field {fieldName}");
            if (value is IConvertible && field.FieldType.IsPrimitive) value = Convert.ChangeType(value, field.FieldType);
            field.SetValue(target, value);
            if (target is Component component) Engine.Send(component, "OnValidate");
            return target;
        }

        internal static Object Instantiate(Object original, Transform parent, Vector3? position, Quaternion rotation)
        {
            var source = original is Component component ? component.gameObject : original as GameObject;
            var map = new Dictionary<Object, Object>();
            if (source is null)
            {
                var asset = (Object)New(original.GetType());
                map[original] = asset;
                CopyFields(original, asset, map);
                asset.name = original.name + "(Clone)";
                return asset;
            }
            var copy = CloneTree(source, map);
            foreach (var (from, to) in map.Where(p => p.Key is Component).ToList()) CopyFields(from, to, map);
            copy.name = source.name + "(Clone)";
            copy.SetActive(source.activeSelf);
            copy.asset = false;
            if (parent) copy.transform.SetParent(parent, false);
            if (position.HasValue)
            {
                copy.transform.position = position.Value;
                copy.transform.rotation = rotation;
            }
            Engine.Refresh(copy);
            return map[original];
        }

        static GameObject CloneTree(GameObject source, Dictionary<Object, Object> map)
        {
            var copy = new GameObject(source.name, null, true, new[] { source.transform.GetType() });
            map[source] = copy;
            map[source.transform] = copy.transform;
            foreach (var component in source.components.Where(c => !(c is Transform))) map[component] = copy.Attach(component.GetType());
            foreach (var child in source.transform.children)
            {
                var childCopy = CloneTree(child.gameObject, map);
                childCopy.SetActive(child.gameObject.activeSelf);
                childCopy.transform.SetParent(copy.transform, false);
                childCopy.asset = false;
            }
            return copy;
        }

        static void CopyFields(object from, object to, Dictionary<Object, Object> map)
        {
            foreach (var field in SerializedFields(from.GetType())) field.SetValue(to, CopyValue(field.GetValue(from), map));
        }

        static object CopyValue(object value, Dictionary<Object, Object> map)
        {
            if (value is null || value is string || value.GetType().IsPrimitive || value.GetType().IsEnum) return value;
            if (value is Object reference) return map.TryGetValue(reference, out var copy) ? copy : reference;
            if (value is Array array)
            {
                var result = Array.CreateInstance(array.GetType().GetElementType(), array.Length);
                for (var i = 0; i < array.Length; i++) result.SetValue(CopyValue(array.GetValue(i), map), i);
                return result;
            }
            if (value is IList list)
            {
                var result = (IList)Activator.CreateInstance(value.GetType());
                foreach (var item in list) result.Add(CopyValue(item, map));
                return result;
            }
            var instance = New(value.GetType());
            CopyFields(value, instance, map);
            return instance;
        }
    }
}
