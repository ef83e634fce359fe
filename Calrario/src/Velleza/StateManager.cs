using System.Collections.Generic;

namespace Velleza
{
    /// <summary>
    /// Collects animation state names for one refresh and hands them out as one comma-separated
    /// set.
    /// </summary>
    public class StateManager<T>
    {
        readonly List<T> _states = new List<T>();

        public void Begin()
        {
            _states.Clear();
        }

        public void Add(T state)
        {
            _states.Add(state);
        }

        /// <summary>
        /// Returns the states added since Begin, in order, and starts a new set.
        /// </summary>
        public string End()
        {
            var set = string.Join(",", _states);
            _states.Clear();
            return set;
        }
    }
}
