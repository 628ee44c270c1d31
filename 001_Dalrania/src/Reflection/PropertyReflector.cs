/*
 * Reads a public or non-public instance property by name through reflection and coerces it to T,
 * with null giving default(T).
 */
using System;
using System.Reflection;

namespace Dalrania.Reflection
{
    public static class PropertyReflector
    {
        public static T GetValue<T>(Object instance, String name)
        {
            var property = instance.GetType().GetProperty(name, BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Public);
            return Coerce.To<T>(property.GetValue(instance, null));
        }
    }
}
