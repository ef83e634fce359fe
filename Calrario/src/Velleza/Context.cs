/*
 * Static registry of commands and singletons. execute looks a command up by name, calls Handle on
 * it, and silently ignores unknown names. A name that is not registered but matches a type under
 * defaultPackage is created by reflection and cached. executeLater runs the same call after a
 * Timer delay of ms. Singletons are stored under their runtime type's full name or under a chosen
 * name, and read back with a cast.
 */
using System;

namespace Velleza
{
    public class Context
    {
        public static string defaultPackage;
        static Map<string, Command> _commandMap = new Map<string, Command>();
        static Map<string, object> _singletonMap = new Map<string, object>();

        static Command getCommand(string name)
        {
            Command com = _commandMap[name];
            if (com == null && defaultPackage != null)
            {
                // The type name is defaultPackage followed directly by name, so defaultPackage
                // must end with its own separator, as in "Game.Commands." plus "Start".
                var handle = Type.GetType(defaultPackage + name) != null ? Activator.CreateInstance(null, defaultPackage + name) : null;
                if (handle != null)
                {
                    com = handle.Unwrap() as Command;
                    if (com != null)
                    {
                        // Only commands found this way get CommandName set; registerCommand leaves
                        // it unset.
                        com.CommandName = name;
                        _commandMap[name] = com;
                    }
                }
            }
            return com;
        }

        public static void execute(string name, object sender = null, object args = null)
        {
            Command com = getCommand(name);
            if (com != null)
                com.Handle(sender, args);
        }

        public static void executeLater(string name, int ms, object sender = null, object args = null)
        {
            Timer.delay(() => execute(name, sender, args), ms);
        }

        public static void registerCommand<T>(string name)
        {
            // Built through the parameterless constructor. A T that is not a Command is dropped
            // without an error.
            T com = (T)Activator.CreateInstance(typeof(T));
            Command instance;
            if (com != null && (instance = com as Command) != null)
            {
                _commandMap[name] = instance;
            }
        }

        public static void setSingletonInstance(object instance, bool clear = false)
        {
            var type = instance.GetType();
            // clear removes the entry keyed by the instance's runtime type, whatever instance is
            // stored there.
            if (clear)
                _singletonMap.Remove(type.FullName);
            else
                _singletonMap[type.FullName] = instance;
        }

        public static T singleton<T>()
        {
            return singletonByName<T>(typeof(T).FullName);
        }

        public static void setSingletonInstanceByName(object instance, string name, bool clear = false)
        {
            if (clear)
                _singletonMap.Remove(name);
            else
                _singletonMap[name] = instance;
        }

        public static T singletonByName<T>(string name)
        {
            // A missing name yields default(T). A stored object of another type throws on the
            // cast.
            if (!_singletonMap.ContainsKey(name)) return default(T);
            return (T)_singletonMap[name];
        }
    }
}
