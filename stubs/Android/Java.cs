// Stand-in for the Java side of Xamarin.Android: Java.Lang.Object, Java.Util.UUID, JavaCast, Org.Json.
using System.Text.Json.Nodes;

namespace Java.Lang
{
    public class Object { }
}

namespace Java.Util
{
    public class UUID
    {
        readonly System.Guid value;

        UUID(System.Guid value) { this.value = value; }

        public static UUID RandomUUID() => new UUID(System.Guid.NewGuid());

        public override string ToString() => value.ToString();
    }
}

namespace Android.Runtime
{
    public static class Extensions
    {
        public static T JavaCast<T>(this Java.Lang.Object instance) where T : class => (T)(object)instance;
    }
}

namespace Org.Json
{
    public class JSONObject
    {
        readonly JsonObject node;

        public JSONObject(string json) { node = JsonNode.Parse(json).AsObject(); }

        /// <summary>
        /// A missing name gives a NullReferenceException here, where the Android JSONObject throws
        /// JSONException.
        /// </summary>
        public JSONArray GetJSONArray(string name) => new JSONArray(node[name].AsArray());

        public override string ToString() => node.ToJsonString();
    }

    public class JSONArray
    {
        readonly JsonArray node;

        internal JSONArray(JsonArray node) { this.node = node; }

        public override string ToString() => node.ToJsonString();
    }
}
