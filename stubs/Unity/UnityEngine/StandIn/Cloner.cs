// Part of the engine stand-in (stubs/Unity): Instantiate, which copies a hierarchy as Unity's serialiser would.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine.Events;
using UnityEngine.Localization;

namespace UnityEngine.StandIn
{
    internal static class Cloner
    {
        static readonly Assembly engine = typeof(Object).Assembly;

        internal static T Instantiate<T>(T original, Transform parent, bool worldPositionStays) where T : Object
        {
            if (original == null) throw new ArgumentException("The Object you want to instantiate is null.");
            // Only a GameObject or a Component can be copied here; for a Material or another
            // Object the cast gives null and the next line throws, where Unity would clone it.
            GameObject source = original as GameObject ?? (original as Component).gameObject;
            if (source.IsTemplate) Serializer.FillTree(source);

            var map = new Dictionary<object, object>();
            GameObject clone = Copy(source, map);
            clone.name = source.name + "(Clone)";
            clone.isTemplate = true; // held back from messages until every field is copied
            foreach (KeyValuePair<object, object> pair in map)
                if (pair.Key is Component from && !(from is Transform)) CopyFields(from, (Component)pair.Value, map);
            clone.isTemplate = false;
            clone.sceneRecord = parent != null ? parent.gameObject.Scene : Engine.activeScene;
            if (parent != null) clone.transform.SetParent(parent, worldPositionStays);
            else Engine.RefreshTree(clone);
            return (T)map[original];
        }

        static GameObject Copy(GameObject source, Dictionary<object, object> map)
        {
            var g = new GameObject(source.name) { isTemplate = true, activeSelfValue = source.activeSelfValue };
            map[source] = g;
            map[source.transform] = g.transform;
            var st = (RectTransform)source.transform;
            var gt = (RectTransform)g.transform;
            gt.localPosition = st.localPosition;
            gt.localScale = st.localScale;
            gt.sizeDelta = st.sizeDelta;
            foreach (Component c in source.components)
            {
                if (c is Transform) continue;
                var copy = (Component)Activator.CreateInstance(c.GetType(), true);
                g.Attach(copy);
                map[c] = copy;
            }
            foreach (Transform child in source.transform.children)
            {
                GameObject childCopy = Copy(child.gameObject, map);
                childCopy.transform.SetParent(gt, false);
                childCopy.isTemplate = false;
            }
            return g;
        }

        static void CopyFields(Component from, Component to, Dictionary<object, object> map)
        {
            if (from is Behaviour b) ((Behaviour)to).enabledValue = b.enabledValue;
            foreach (FieldInfo f in Fields(from.GetType())) f.SetValue(to, CopyValue(f.GetValue(from), map));
        }

        // The engine's own components copy all their state; scripts copy their serialised fields.
        static IEnumerable<FieldInfo> Fields(Type type)
        {
            if (type.Assembly != engine) return Serializer.SerializedFields(type);
            var list = new List<FieldInfo>();
            for (Type t = type; t != typeof(Behaviour) && t != typeof(Component); t = t.BaseType)
                list.AddRange(t.GetFields(BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic));
            return list;
        }

        internal static object CopyValue(object value, Dictionary<object, object> map)
        {
            if (value == null || value is string || value.GetType().IsPrimitive || value.GetType().IsEnum) return value;
            if (value is Object o) return map.TryGetValue(o, out object inside) ? inside : o;
            if (value is UnityEventBase e) return e.CloneFor(map);
            if (value is LocalizedString s) return s.Clone();
            Type type = value.GetType();
            if (value is Array array)
            {
                Array copy = Array.CreateInstance(type.GetElementType(), array.Length);
                for (int i = 0; i < array.Length; i++) copy.SetValue(CopyValue(array.GetValue(i), map), i);
                return copy;
            }
            if (Serializer.IsList(type))
            {
                var copy = (IList)Activator.CreateInstance(type);
                foreach (object item in (IList)value) copy.Add(CopyValue(item, map));
                return copy;
            }
            if (type.IsValueType || !Serializer.IsSerializable(type)) return value;
            object result = Activator.CreateInstance(type, true);
            foreach (FieldInfo f in Serializer.SerializedFields(type)) f.SetValue(result, CopyValue(f.GetValue(value), map));
            return result;
        }
    }
}
