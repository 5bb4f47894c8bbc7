// The inspector's part: sets a component's serialised fields as a scene file would, private [SerializeField] ones too.
using System;
using System.Reflection;

namespace RaceHub.Start.Scenes.Shell
{
    public static class Inspector
    {
        public static T Set<T>(this T target, string field, object value) where T : class
        {
            for (Type type = target.GetType(); type != null; type = type.BaseType)
            {
                FieldInfo info = type.GetField(field, BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                if (info == null) continue;
                info.SetValue(target, value);
                return target;
            }
            throw new MissingFieldException(target.GetType().Name, field);
        }
    }
}
