using System;
using System.Collections.Generic;

namespace Velleza
{
    /// <summary>
    /// A value that layouts bind to with {Name}. Setting Value updates every element bound to it
    /// and then calls OnChange; a binding made with tags also takes what DispatchByTag sends them.
    /// A Type as the value exposes that static class's members, e.g. {Preferences.Language}.
    /// </summary>
    public class Binding
    {
        // Held weakly, so "every live binding" is every binding still referenced somewhere.
        static Dictionary<string, List<WeakReference<Binding>>> _tagged = new Dictionary<string, List<WeakReference<Binding>>>();

        // The bound elements, held weakly so that a removed layout can be collected.
        List<KeyValuePair<WeakReference<object>, Action<object>>> _views = new List<KeyValuePair<WeakReference<object>, Action<object>>>();

        object _value;
        string[] _tags;

        /// <summary>
        /// Called after each set as (sender, new value, old value); sender is null. The return
        /// value is not used.
        /// </summary>
        public Func<Sprite2D, object, object, bool> OnChange;

        public Binding(object value = null, params string[] tags)
        {
            _value = value;
            _tags = tags;
            foreach (var tag in tags)
            {
                // ListModule passes a null tag when it has none.
                if (tag == null)
                    continue;
                if (!_tagged.ContainsKey(tag))
                    _tagged[tag] = new List<WeakReference<Binding>>();
                _tagged[tag].Add(new WeakReference<Binding>(this));
            }
        }

        /// <summary>
        /// Every set notifies, even when the value is the same object, so a list that changed in
        /// place can be shown again by setting it again.
        /// </summary>
        public virtual object Value
        {
            get { return _value; }
            set
            {
                var old = _value;
                _value = value;
                _views.RemoveAll(view => !view.Key.TryGetTarget(out _));
                for (int i = 0; i < _views.Count; i++)
                {
                    if (_views[i].Key.TryGetTarget(out var target))
                        _views[i].Value(target);
                }
                OnChange?.Invoke(null, value, old);
            }
        }

        /// <summary>
        /// Binds target: apply runs on it now and after every set, for as long as target lives.
        /// </summary>
        internal void AddView(object target, Action<object> apply)
        {
            _views.Add(new KeyValuePair<WeakReference<object>, Action<object>>(new WeakReference<object>(target), apply));
            apply(target);
        }

        /// <summary>
        /// Stops taking what is dispatched to this binding's tags.
        /// </summary>
        internal void Release()
        {
            foreach (var tag in _tags)
            {
                if (tag != null)
                    _tagged[tag].RemoveAll(reference => !reference.TryGetTarget(out var binding) || binding == this);
            }
        }

        /// <summary>
        /// Sets value on every live binding made with this tag, and on no other.
        /// </summary>
        public static void DispatchByTag(string tag, object value)
        {
            if (!_tagged.TryGetValue(tag, out var list))
                return;
            list.RemoveAll(reference => !reference.TryGetTarget(out _));
            foreach (var reference in list.ToArray())
            {
                if (reference.TryGetTarget(out var binding))
                    binding.Value = value;
            }
        }
    }
}
