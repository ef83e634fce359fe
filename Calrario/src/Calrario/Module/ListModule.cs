using Velleza;
using Calrario.Model;
using Calrario.Net;
using OpenTK;

namespace Calrario.Module
{
    /// <summary>
    /// Base for list screens; ListBinding stays null unless both Container and Xml are set, so
    /// subclasses must check it.
    /// </summary>
    public class ListModule : Group2D
    {
        public ListBinding ListBinding;
        public Sprite2D Container = null;
        public string Xml { get; set; }

        /// <summary>
        /// A plain ListModule in a layout lists what is dispatched to its Tag.
        /// </summary>
        public override void Init()
        {
            SetupListBinding(Tag);
        }

        internal void SetupListBinding(string tags = null)
        {
            if(Container != null && Xml != null)
                ListBinding = new ListBinding(tags)
                {
                    Container = Container,
                    XmlPath = Xml
                };
        }
    }
}
