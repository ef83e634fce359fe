using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace Velleza
{
    /// <summary>
    /// Typed readers for values of parsed JSON and network messages. The keyed forms read an entry
    /// of a dictionary; a missing key, or a receiver that is no dictionary, gives 0, false or null.
    /// Numbers are converted whatever type holds them, and numeric strings are parsed.
    /// </summary>
    public static class TypeExtensions
    {
        static object Get(object o, string key)
        {
            return (o as IDictionary)?[key];
        }

        static double Number(object o)
        {
            switch (o)
            {
                case string s:
                    return double.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out var d) ? d : 0;
                case IConvertible c:
                    return c.ToDouble(CultureInfo.InvariantCulture);
                default:
                    return 0;
            }
        }

        /// <summary>
        /// Fractions are truncated, so 2.7 and "2.7" read as 2.
        /// </summary>
        public static long ToLong(this object o)
        {
            switch (o)
            {
                case string s:
                    return long.TryParse(s, NumberStyles.Integer, CultureInfo.InvariantCulture, out var l) ? l : (long)Number(s);
                case double or float or decimal:
                    return (long)Number(o);
                case IConvertible c:
                    return c.ToInt64(CultureInfo.InvariantCulture);
                default:
                    return 0;
            }
        }

        public static int ToInt(this object o) { return (int)o.ToLong(); }

        public static float ToFloat(this object o) { return (float)Number(o); }

        /// <summary>
        /// A string reads as true when it is "true" in any case or a non-zero number.
        /// </summary>
        public static bool ToBool(this object o)
        {
            if (o is bool b) return b;
            if (o is string s && bool.TryParse(s, out b)) return b;
            return Number(o) != 0;
        }

        public static long ToLong(this object o, string key) { return Get(o, key).ToLong(); }

        public static int ToInt(this object o, string key) { return Get(o, key).ToInt(); }

        public static float ToFloat(this object o, string key) { return Get(o, key).ToFloat(); }

        public static double ToDouble(this object o, string key) { return Number(Get(o, key)); }

        public static bool ToBool(this object o, string key) { return Get(o, key).ToBool(); }

        public static string ToString(this object o, string key)
        {
            var value = Get(o, key);
            return value == null ? null : Convert.ToString(value, CultureInfo.InvariantCulture);
        }

        public static Dynamic ToDynamic(this object o, string key) { return Get(o, key) as Dynamic; }

        public static object ToObject(this object o, string key) { return Get(o, key); }

        public static bool ContainsKey(this object o, string key)
        {
            return o is IDictionary dict && dict.Contains(key);
        }

        /// <summary>
        /// A value that already is a List&lt;T&gt; is returned itself, so changes to it change the
        /// entry; any other list is copied into a new one.
        /// </summary>
        public static List<T> ToList<T>(this object o, string key)
        {
            var value = Get(o, key);
            if (value == null || value is List<T>) return (List<T>)value;
            return ((IEnumerable)value).Cast<T>().ToList();
        }

        public static List<object> ToList(this object o, string key) { return o.ToList<object>(key); }

        public static List<int> ToIntList(this object o, string key)
        {
            return (Get(o, key) as IEnumerable)?.Cast<object>().Select(v => v.ToInt()).ToList();
        }
    }
}
