/*
 * Static argument guards that return quietly when a value is acceptable and throw otherwise, so a
 * caller can run them first and rely on its arguments afterwards. The null and range checks throw
 * the Argument exception types. The two type checks let a null instance pass and throw a plain
 * Exception that names the expected type and the supplied one.
 */
using System;

namespace Dalrania
{
    public class CheckParameter
    {
        public static void NotNull(String name, Object value)
        { if (value == null) throw new ArgumentNullException(name); }

        /// <summary>
        /// Equal values pass, so Minimum(0, "n", 0) returns. NaN also passes, because every
        /// comparison with NaN is false.
        /// </summary>
        public static void Minimum(Double compare, String name, Double value)
        { if (value < compare) throw new ArgumentException("Parameter must be greater than or equal to " + compare + ".", name); }
        public static void MinimumLength(int length, String name, String value)
        {
            if (value == null)
                throw new ArgumentNullException(name);
            if (value.Length < length)
                throw new ArgumentException("Parameter must contain at least " + length + " chars.");
        }
        public static void IsType(String name, Object instance, Type type)
        {
            if (instance == null)
                return;
            NotNull("type", type);
            // Only an exact match passes, so an instance of a subclass fails here;
            // IsAssignableFrom accepts it.
            if (!type.Equals(instance.GetType()))
            {
                throw new Exception(
                "Parameter " + name + " must be an instance of " + type.FullName
                + " whereas an instance of " + instance.GetType().FullName
                + " was supplied.");
            }
        }
        public static void IsAssignableFrom(String name, Object instance, Type type)
        {
            if (instance == null)
                return;
            NotNull("type", type);
            if (!type.IsAssignableFrom(instance.GetType()))
            {

                throw new Exception(
                "Parameter " + name + " must be an instance of " + type.FullName
                + " or one of it's subclasses, whereas an instance of " + instance.GetType().FullName
                + " was supplied.");
            }
        }
    }
}
