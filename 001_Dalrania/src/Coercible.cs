/*
 * Wraps any value so it can be passed as one type and read back as another. Implicit operators put
 * each listed primitive, String, DateTime, TimeSpan and DBNull into a new wrapper. The reverse
 * operators hand the wrapped value to Coerce.To, which converts it, or gives the target's default
 * when the value is null or DBNull. Undefined is one shared instance around null, so reading it as
 * any type gives that type's default.
 */
using System;

namespace Dalrania
{
    public class Coercible
    {
        private object _value;

        public Coercible(Object value)
        { this._value = value; }
        /// <summary>
        /// True for the Undefined instance itself, or for a wrapper whose value is that instance,
        /// compared by reference. A wrapper around null is not undefined.
        /// </summary>
        public Boolean IsUndefined
        { get { return ReferenceEquals(this, Undefined) || this._value == Undefined; } }
        public object Value
        { get { return this._value; } set { this._value = value; } }
        /// <summary>
        /// Reports the runtime type of the wrapped value, and Object when the value is null, so the
        /// result is not null.
        /// </summary>
        public Type Type
        { get { return _value == null ? typeof(object) : _value.GetType(); } }
        /// <summary>
        /// A null value gives an empty string rather than null.
        /// </summary>
        public override string ToString()
        {
            return _value == null ? "" : _value.ToString();
        }
        public static readonly Coercible Undefined = new Coercible(null);

        public static implicit operator Coercible(Boolean source)
        { return new Coercible(source); }
        public static implicit operator Coercible(Byte source)
        { return new Coercible(source); }
        public static implicit operator Coercible(Char source)
        { return new Coercible(source); }
        public static implicit operator Coercible(DateTime source)
        { return new Coercible(source); }
        public static implicit operator Coercible(DBNull source)
        { return new Coercible(source); }
        public static implicit operator Coercible(Decimal source)
        { return new Coercible(source); }
        public static implicit operator Coercible(Double source)
        { return new Coercible(source); }
        public static implicit operator Coercible(Int16 source)
        { return new Coercible(source); }
        public static implicit operator Coercible(Int32 source)
        { return new Coercible(source); }
        public static implicit operator Coercible(Int64 source)
        { return new Coercible(source); }
        public static implicit operator Coercible(SByte source)
        { return new Coercible(source); }
        public static implicit operator Coercible(Single source)
        { return new Coercible(source); }
        public static implicit operator Coercible(String source)
        { return new Coercible(source); }
        public static implicit operator Coercible(TimeSpan source)
        { return new Coercible(source); }
        public static implicit operator Coercible(UInt16 source)
        { return new Coercible(source); }
        public static implicit operator Coercible(UInt32 source)
        { return new Coercible(source); }
        public static implicit operator Coercible(UInt64 source)
        { return new Coercible(source); }

        /// <summary>
        /// Each outbound operator reads source.Value, so a null Coercible reference throws
        /// NullReferenceException. A wrapped null, DBNull or Undefined gives the type's default,
        /// false here, and a value with no conversion throws from Coerce.To.
        /// </summary>
        public static implicit operator Boolean(Coercible source)
        { return Coerce.To<Boolean>(source.Value); }
        public static implicit operator Byte(Coercible source)
        { return Coerce.To<Byte>(source.Value); }
        public static implicit operator Char(Coercible source)
        { return Coerce.To<Char>(source.Value); }
        public static implicit operator DateTime(Coercible source)
        { return Coerce.To<DateTime>(source.Value); }
        /// <summary>
        /// Ignores the wrapped value: every Coercible, and even a null reference, becomes
        /// DBNull.Value.
        /// </summary>
        public static implicit operator DBNull(Coercible source)
        { return DBNull.Value; }
        public static implicit operator Decimal(Coercible source)
        { return Coerce.To<Decimal>(source.Value); }
        public static implicit operator Double(Coercible source)
        { return Coerce.To<Double>(source.Value); }
        public static implicit operator Int16(Coercible source)
        { return Coerce.To<Int16>(source.Value); }
        /// <summary>
        /// The string "42" becomes 42 through Int32's TypeConverter, which Coerce.To tries after
        /// the assignability and enum steps.
        /// </summary>
        public static implicit operator Int32(Coercible source)
        { return Coerce.To<Int32>(source.Value); }
        public static implicit operator Int64(Coercible source)
        { return Coerce.To<Int64>(source.Value); }
        public static implicit operator SByte(Coercible source)
        { return Coerce.To<SByte>(source.Value); }
        public static implicit operator Single(Coercible source)
        { return Coerce.To<Single>(source.Value); }
        /// <summary>
        /// A value that is not a string is turned into text by a TypeConverter. Null gives
        /// default(String), which is null, unlike ToString's empty string.
        /// </summary>
        public static implicit operator String(Coercible source)
        { return Coerce.To<String>(source.Value); }
        public static implicit operator TimeSpan(Coercible source)
        { return Coerce.To<TimeSpan>(source.Value); }
        public static implicit operator UInt16(Coercible source)
        { return Coerce.To<UInt16>(source.Value); }
        public static implicit operator UInt32(Coercible source)
        { return Coerce.To<UInt32>(source.Value); }
        public static implicit operator UInt64(Coercible source)
        { return Coerce.To<UInt64>(source.Value); }
    }
}
