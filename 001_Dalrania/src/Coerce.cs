using System;
using System.Reflection;
using System.ComponentModel;
namespace Dalrania
{
    public static class Coerce
    {
        /// <summary>
        /// The steps run in this order. Null, DBNull and Coercible.Undefined give the default. A
        /// value already assignable is returned unchanged. Nullable&lt;T&gt; is reduced to T. Enums
        /// are parsed. Then the target type's TypeConverter is tried, and then the source type's;
        /// then convertible values go to convertible types through Convert.ChangeType, as Int32 to
        /// Decimal. Anything else throws.
        /// </summary>
        public static Object To(Object value, Type type, object defaultValue)
        {
            if (value == null || value == DBNull.Value || value == Coercible.Undefined)
                return defaultValue;
            if (type.IsAssignableFrom(value.GetType()))
                return value;
            if (type.IsGenericType && type.GetGenericTypeDefinition().Equals(typeof(Nullable<>)))
            {
                type = new NullableConverter(type).UnderlyingType;
            }
            if (type.IsEnum)
            {
                // Case-insensitive, so "red" matches a member named Red. Enum.Parse also accepts
                // numeric strings.
                return Enum.Parse(type, value.ToString(), true);
            }
            var converter = TypeDescriptor.GetConverter(type);
            if (converter.CanConvertFrom(value.GetType()))
            {
                return converter.ConvertFrom(value);
            }
            else
            {
                converter = TypeDescriptor.GetConverter(value.GetType());
                if (converter.CanConvertTo(type))
                { return converter.ConvertTo(value, type); }
            }
            if (value is IConvertible && typeof(IConvertible).IsAssignableFrom(type))
            {
                return Convert.ChangeType(value, type);
            }
            throw new Exception(String.Format("Value cannot be coerced into an {0}: {1} ({2})", type.Name, value.ToString(), value.GetType().Name));
        }
        public static T To<T>(Object value, T defaultValue)
        {
            // The default is returned without conversion, so it must already be a T.
            return (T)To(value, typeof(T), defaultValue);
        }
        public static T To<T>(Object value)
        {
            return To<T>(value, default(T));
        }
    }
}
