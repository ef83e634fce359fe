using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;

namespace Velleza
{
    /// <summary>
    /// Base of the server models. Each model reads its own keys in its Deserialize override; the
    /// static Deserialize&lt;T&gt; builds models, lists of them, enums and plain values from parsed
    /// JSON.
    /// </summary>
    public class JsonModel
    {
        public virtual void Deserialize(object json) { }

        /// <summary>
        /// The value that stands for the model in JSON and in Storage. Models that are stored or
        /// sent override it with the keys their Deserialize reads.
        /// </summary>
        public virtual object Serialize() { return null; }

        public static object Serialize(JsonModel model)
        {
            return model?.Serialize();
        }

        /// <summary>
        /// A model is always created, and its Deserialize gets the value even when it is null. A
        /// list is built item by item and is null for a value that is no list. JSON text is parsed
        /// first for a model or a list. Other types are converted: enums from their number, null to
        /// the type's default.
        /// </summary>
        public static T Deserialize<T>(object json)
        {
            return (T)Convert(json, typeof(T));
        }

        static object Convert(object json, Type type)
        {
            if (json != null && type.IsInstanceOfType(json)) return json;

            bool isModel = typeof(JsonModel).IsAssignableFrom(type);
            bool isList = type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>);
            if (json is string text && (isModel || isList)) json = Json.parse(text);

            if (isModel)
            {
                var model = (JsonModel)Activator.CreateInstance(type);
                model.Deserialize(json);
                return model;
            }
            if (isList)
            {
                if (!(json is IList items)) return null;
                var list = (IList)Activator.CreateInstance(type);
                var itemType = type.GetGenericArguments()[0];
                foreach (var item in items)
                    list.Add(Convert(item, itemType));
                return list;
            }
            if (json == null) return type.IsValueType ? Activator.CreateInstance(type) : null;
            if (type.IsEnum) return Enum.ToObject(type, json.ToLong());
            return System.Convert.ChangeType(json, type, CultureInfo.InvariantCulture);
        }
    }

    /// <summary>
    /// Reported when data from outside cannot be laid out or read.
    /// </summary>
    public class JsonModelParseException : Exception
    {
        public JsonModelParseException(string message) : base(message) { }
    }
}
