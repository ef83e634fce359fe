/*
 * Base class for named actions that Context runs. Handle receives the sender and args, and the two
 * helpers look up singletons through Context.
 */
namespace Velleza
{
    public class Command
    {
        public T instanceOf<T>() { return Context.singleton<T>(); }
        public T instanceByName<T>(string name) { return Context.singletonByName<T>(name); }
        public Context ctx;
        public string CommandName;
        public virtual void Handle(object sender, object args) { }
    }
}
