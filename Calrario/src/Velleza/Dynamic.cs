using System.Collections.Generic;

namespace Velleza
{
    /// <summary>
    /// String-keyed tree node for network messages, parsed JSON and stored data. Reading a missing
    /// key gives null; the typed readers are in TypeExtensions.
    /// </summary>
    public class Dynamic : Dictionary<string, object>
    {
        public new object this[string key]
        {
            get { return TryGetValue(key, out var value) ? value : null; }
            set { base[key] = value; }
        }

        /// <summary>
        /// Copies every key of other into this one, replacing the values already here, and returns
        /// this.
        /// </summary>
        public Dynamic AddAll(Dynamic other)
        {
            foreach (var pair in other)
                base[pair.Key] = pair.Value;
            return this;
        }

        /// <summary>
        /// Shallow copy: nested objects and lists are shared with the original.
        /// </summary>
        public Dynamic Clone()
        {
            return new Dynamic().AddAll(this);
        }
    }
}
