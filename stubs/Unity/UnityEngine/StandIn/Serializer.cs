// Part of the engine stand-in (stubs/Unity): what Unity's deserialiser does to components (filling serialised fields).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine.Localization;

namespace UnityEngine.StandIn
{
    internal static class Serializer
    {
        static readonly Assembly engine = typeof(Object).Assembly;

        // Serialised fields: public or [SerializeField], instance, not [NonSerialized], not readonly or const.
        internal static IEnumerable<FieldInfo> SerializedFields(Type type)
        {
            var list = new List<FieldInfo>();
            for (Type t = type; t != null && t != typeof(object) && t.Assembly != engine; t = t.BaseType)
                foreach (FieldInfo f in t.GetFields(BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
                    if ((f.IsPublic || f.IsDefined(typeof(SerializeField), true)) && !f.IsNotSerialized && !f.IsInitOnly
                        && !typeof(Delegate).IsAssignableFrom(f.FieldType) && IsSerializable(f.FieldType))
                        list.Add(f);
            return list;
        }

        internal static bool IsSerializable(Type t)
        {
            if (t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t)) return true;
            if (t.IsArray) return t.GetArrayRank() == 1 && IsSerializable(t.GetElementType());
            if (IsList(t)) return IsSerializable(t.GetGenericArguments()[0]);
            if (t.IsInterface || t.IsAbstract || t.IsPointer || (t.Namespace ?? "").StartsWith("System")) return false;
            return t.IsDefined(typeof(SerializableAttribute), false) && !t.IsGenericTypeDefinition;
        }

        internal static bool IsList(Type t) => t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>);

        internal static void FillTree(GameObject g)
        {
            foreach (Component c in g.components.ToArray()) FillComponent(c, new List<Type> { c.GetType() });
            foreach (Transform child in g.transform.children.ToArray()) FillTree(child.gameObject);
        }

        static void FillComponent(Component c, List<Type> chain)
        {
            if (c is Transform || c.GetType().Assembly == engine) return;
            FillFields(c, c, chain, 0);
            (c as ISerializationCallbackReceiver)?.OnAfterDeserialize();
        }

        static void FillFields(object target, Component host, List<Type> chain, int depth)
        {
            if (depth > 10) return;
            foreach (FieldInfo f in SerializedFields(target.GetType()))
            {
                object value = f.GetValue(target);
                object filled = Fill(value, f.FieldType, f.Name, host, chain, depth);
                if (!ReferenceEquals(value, filled) || f.FieldType.IsValueType) f.SetValue(target, filled);
            }
        }

        static object Fill(object value, Type type, string fieldName, Component host, List<Type> chain, int depth)
        {
            if (type == typeof(string)) return value ?? "";
            if (type == typeof(LocalizedString))
            {
                var s = (LocalizedString)value ?? new LocalizedString();
                if (s.fallback == null) s.fallback = fieldName;
                return s;
            }
            // An empty GameObject field gets a new child named after the field in this stub; Unity
            // leaves an unassigned reference field null.
            if (type == typeof(GameObject))
            {
                if (value != null) return value;
                var child = new GameObject(fieldName);
                child.transform.SetParent(host.transform, false);
                return child;
            }
            // An empty component field likewise gets a child holding that component, where Unity
            // leaves the field null.
            if (typeof(Component).IsAssignableFrom(type))
            {
                if (value != null || type.IsAbstract || chain.Contains(type)) return value;
                var child = new GameObject(fieldName);
                child.transform.SetParent(host.transform, false);
                Component added = child.AddComponent(type);
                var longer = new List<Type>(chain) { type };
                FillComponent(added, longer);
                return added;
            }
            // Other engine objects with a parameterless constructor are created in this stub;
            // Unity leaves these null as well.
            if (typeof(Object).IsAssignableFrom(type))
            {
                if (value != null || type.IsAbstract || type.GetConstructor(Type.EmptyTypes) == null) return value;
                return Activator.CreateInstance(type);
            }
            if (type.IsArray)
            {
                var array = (Array)value ?? Array.CreateInstance(type.GetElementType(), 0);
                for (int i = 0; i < array.Length; i++)
                    array.SetValue(FillElement(array.GetValue(i), type.GetElementType(), host, chain, depth), i);
                return array;
            }
            if (IsList(type))
            {
                var list = (IList)value ?? (IList)Activator.CreateInstance(type);
                Type element = type.GetGenericArguments()[0];
                for (int i = 0; i < list.Count; i++)
                    list[i] = FillElement(list[i], element, host, chain, depth);
                return list;
            }
            if (type.IsPrimitive || type.IsEnum) return value;
            if (value == null)
            {
                if (type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) == null)
                    return null;
                value = Activator.CreateInstance(type, true);
            }
            FillFields(value, host, chain, depth + 1);
            (value as ISerializationCallbackReceiver)?.OnAfterDeserialize();
            return value;
        }

        // Elements: plain classes and strings are created as Unity does; references to objects stay as they are.
        static object FillElement(object value, Type element, Component host, List<Type> chain, int depth)
        {
            if (typeof(Object).IsAssignableFrom(element)) return value;
            if (element == typeof(string)) return value ?? "";
            if (element.IsPrimitive || element.IsEnum) return value;
            return Fill(value, element, "element", host, chain, depth + 1);
        }
    }
}
