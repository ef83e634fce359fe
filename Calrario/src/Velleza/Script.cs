using System;
using System.Linq;

namespace Velleza
{
    /// <summary>
    /// Runs the scripts that layout event attributes hold, and gives a layout opened by a script
    /// its arguments.
    /// </summary>
    public static class Script
    {
        static object[] _args = new object[0];

        /// <summary>
        /// The index-th argument of the script command that is opening the current layout, or null
        /// when there is none. Set only while that layout loads, so modules read it in Init.
        /// </summary>
        public static object Arg(int index)
        {
            return index < _args.Length ? _args[index] : null;
        }

        internal static Sprite2D Open(string path, object[] args)
        {
            var previous = _args;
            _args = args;
            try
            {
                return XmlLoader.loadFromAsset(path);
            }
            finally
            {
                _args = previous;
            }
        }

        /// <summary>
        /// Runs statements separated by ';', each a name and arguments separated by spaces. An
        /// argument {Name} or {Name.Member} is read from the binding now. The name is a public
        /// method of the element or its nearest ancestor that has one, or Class.Method, a public
        /// static method of a layout class (the arguments are converted to its parameters, missing
        /// ones take their defaults, or null if they have none); otherwise a command registered
        /// with Context, which gets the element as sender and the arguments as an object[].
        /// </summary>
        internal static void Run(string script, Sprite2D element, object context)
        {
            foreach (var statement in script.Split(';'))
            {
                var words = statement.Split(' ', StringSplitOptions.RemoveEmptyEntries);
                var args = words.Skip(1).Select(word => word.StartsWith("{") ? XmlLoader.ReadBinding(word, element, context) : word).ToArray();
                if (!Call(element, words[0], args))
                    Context.execute(words[0], element, args);
            }
        }

        static bool Call(Sprite2D element, string name, object[] args)
        {
            var dot = name.IndexOf('.');
            if (dot > 0)
                return Invoke(XmlLoader.Class(name.Substring(0, dot)).GetMethod(name.Substring(dot + 1)), null, args);
            for (var sprite = element; sprite != null; sprite = sprite.Parent)
            {
                if (Invoke(sprite.GetType().GetMethods().FirstOrDefault(m => m.Name == name), sprite, args))
                    return true;
            }
            return false;
        }

        static bool Invoke(System.Reflection.MethodInfo method, object target, object[] args)
        {
            if (method == null)
                return false;
            var parameters = method.GetParameters();
            method.Invoke(target, parameters.Select((p, i) => i < args.Length ? XmlLoader.Convert(args[i], p.ParameterType) : p.HasDefaultValue ? p.DefaultValue : XmlLoader.Convert(null, p.ParameterType)).ToArray());
            return true;
        }
    }
}
