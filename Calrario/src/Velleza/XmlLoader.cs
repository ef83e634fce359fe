using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using Velleza.Util;

namespace Velleza
{
    // Layouts (assets/layout/*.xml) are this project's views. Each is written in its plainest
    // working form: the elements that the code looks up or binds, and the buttons that call its
    // public methods. An element names its class; attributes set public members; {Name} binds a
    // member to the Binding field of the nearest IBindingContext; an event attribute holds a
    // script: a public method of that context, or a command that CmdScript.Register registers
    // (open a layout with arguments that Script.Arg returns, close, go to a scene, play an
    // animation state).
    //
    // How this loader reads that:
    // - An element is any Sprite2D or Behaviour class, by its simple name. A sprite element is
    //   added to its parent with AddChild, a behaviour element with AddBehaviour.
    // - An attribute sets the public field or property of that name (static ones too), converted
    //   from text: numbers, bool, enum names, and a uint (Color) through Parser.parseColor.
    //   Attributes naming no member are ignored.
    // - Name="X" also assigns the element to a public field X (static or not) of its nearest
    //   ancestor that has one of a fitting type, so modules find their elements.
    // - "{X}" or "{X.Member.Member}" binds: X is the Binding field of the nearest of the element
    //   and its ancestors that has one (modules that declare Binding fields count as contexts
    //   whether or not they are marked IBindingContext), else of the loading context (a ListBinding
    //   row's {Item}); members are read through dictionaries (Dynamic), objects and static classes.
    //   The attribute is set at load and again whenever the binding's Value is set.
    // - An attribute whose member is an Action<Sprite2D> field, property or event holds a script
    //   (see Script.Run), e.g. OnClick="Claim", OnClick="open layout/chat.xml {Item.Id}; play Chat:Open".
    // - Once the tree is built, Init runs on every sprite in it, children before their parent,
    //   then InitCompleted on a Scene2D root.

    /// <summary>
    /// Builds sprites from layout XML.
    /// </summary>
    public static class XmlLoader
    {
        const BindingFlags Members = BindingFlags.Public | BindingFlags.Instance | BindingFlags.Static | BindingFlags.FlattenHierarchy;

        static Dictionary<string, Type> _classes;

        /// <summary>
        /// Returns null when the asset cannot be read.
        /// </summary>
        public static Sprite2D loadFromAsset(string path, object context = null)
        {
            var xml = Asset.Load<Xml>(path);
            return xml == null ? null : Load(xml, context);
        }

        public static T loadFromAsset<T>(string path) where T : Sprite2D
        {
            return loadFromAsset(path) as T;
        }

        public static Sprite2D loadFromString(string xml)
        {
            return Load(Xml.Parse(xml), null);
        }

        static Sprite2D Load(Xml xml, object context)
        {
            var root = (Sprite2D)Build(xml.Children.First(node => node.Name != null), null, context);
            // Listed before any Init runs, so that rows an Init adds elsewhere are not initialised twice.
            var sprites = new List<Sprite2D>();
            ChildrenFirst(root, sprites);
            // A scene is the current one while it initialises, as its sprites look it up there.
            var previous = Scene2D.currentScene;
            Scene2D.currentScene = root as Scene2D ?? previous;
            foreach (var sprite in sprites)
                sprite.Init();
            (root as Scene2D)?.InitCompleted();
            Scene2D.currentScene = previous;
            return root;
        }

        static void ChildrenFirst(Sprite2D sprite, List<Sprite2D> list)
        {
            for (var child = sprite.FirstChild; child != null; child = child.Next)
                ChildrenFirst(child, list);
            list.Add(sprite);
        }

        static object Build(Xml node, Sprite2D parent, object context)
        {
            var element = Activator.CreateInstance(Class(node.Name));
            var sprite = element as Sprite2D;
            if (sprite != null)
                parent?.AddChild(sprite);
            // A behaviour's scripts and bindings resolve from the sprite it belongs to.
            foreach (var attribute in node.Attributes)
                Set(element, sprite ?? parent, attribute.Key, attribute.Value, context);
            if (sprite == null)
                parent.AddBehaviour((Behaviour)element);
            foreach (var child in node.Children)
            {
                if (child.Name != null)
                    Build(child, sprite, context);
            }
            return element;
        }

        internal static Type Class(string name)
        {
            if (_classes == null)
            {
                _classes = new Dictionary<string, Type>();
                var engine = typeof(Sprite2D).Assembly;
                foreach (var assembly in AppDomain.CurrentDomain.GetAssemblies())
                {
                    if (assembly != engine && !assembly.GetReferencedAssemblies().Any(reference => reference.Name == engine.GetName().Name))
                        continue;
                    foreach (var type in assembly.GetTypes())
                    {
                        if (typeof(Sprite2D).IsAssignableFrom(type) || typeof(Behaviour).IsAssignableFrom(type))
                            _classes.TryAdd(type.Name, type);
                    }
                    // Other classes come after, for the Class.Method of scripts (GameNetwork.sendJoinLobby).
                    foreach (var type in assembly.GetExportedTypes())
                        _classes.TryAdd(type.Name, type);
                }
            }
            return _classes[name];
        }

        static void Set(object target, Sprite2D element, string name, string value, object context)
        {
            var member = target.GetType().GetMember(name, MemberTypes.Field | MemberTypes.Property | MemberTypes.Event, Members).FirstOrDefault();
            if (member == null)
                return;
            if (value.StartsWith("{"))
            {
                var path = value.Trim('{', '}').Split('.');
                var binding = FindBinding(path[0], element, context) ?? throw new ArgumentException("No Binding field " + path[0] + " for " + element.GetType().Name);
                binding.AddView(target, bound => SetMember(bound, member, Read(binding.Value, path)));
            }
            else if (member is EventInfo || typeof(Delegate).IsAssignableFrom(MemberType(member)))
            {
                Action<Sprite2D> run = sender => Script.Run(value, element, context);
                if (member is EventInfo e)
                    e.AddEventHandler(target, run);
                else
                    SetMember(target, member, run);
            }
            else
            {
                SetMember(target, member, value);
                if (name == "Name" && target == element)
                    AssignName(element, value);
            }
        }

        static void AssignName(Sprite2D element, string name)
        {
            for (var holder = element.Parent; holder != null; holder = holder.Parent)
            {
                var field = holder.GetType().GetField(name, Members);
                if (field != null && field.FieldType.IsInstanceOfType(element))
                {
                    field.SetValue(holder, element);
                    return;
                }
            }
        }

        static Binding FindBinding(string name, Sprite2D element, object context)
        {
            for (var sprite = element; sprite != null; sprite = sprite.Parent)
            {
                if (sprite.GetType().GetField(name, Members)?.GetValue(sprite) is Binding binding)
                    return binding;
            }
            return context?.GetType().GetField(name, Members)?.GetValue(context) as Binding;
        }

        /// <summary>
        /// The current value of "{X.Member...}" as seen from element: the binding X, else the plain
        /// member X of the element or its nearest ancestor that has one (a module's ErrorCode).
        /// </summary>
        internal static object ReadBinding(string expression, Sprite2D element, object context)
        {
            var path = expression.Trim('{', '}').Split('.');
            var binding = FindBinding(path[0], element, context);
            if (binding != null)
                return Read(binding.Value, path);
            var owner = element;
            while (owner.GetType().GetMember(path[0], MemberTypes.Field | MemberTypes.Property, Members).Length == 0)
                owner = owner.Parent ?? throw new ArgumentException("No member " + path[0] + " for " + element.GetType().Name);
            return Read(owner, path.Prepend("").ToArray());
        }

        static object Read(object value, string[] path)
        {
            for (int i = 1; i < path.Length && value != null; i++)
            {
                if (value is IDictionary dictionary)
                {
                    value = dictionary[path[i]];
                    continue;
                }
                // A Type stands for its static class.
                var owner = value is Type ? null : value;
                var member = (value as Type ?? value.GetType()).GetMember(path[i], MemberTypes.Field | MemberTypes.Property, Members).First();
                value = member is FieldInfo field ? field.GetValue(owner) : ((PropertyInfo)member).GetValue(owner);
            }
            return value;
        }

        static Type MemberType(MemberInfo member)
        {
            return member is FieldInfo field ? field.FieldType : ((PropertyInfo)member).PropertyType;
        }

        static void SetMember(object target, MemberInfo member, object value)
        {
            if (member is FieldInfo field)
                field.SetValue(target, Convert(value, field.FieldType));
            else
                ((PropertyInfo)member).SetValue(target, Convert(value, ((PropertyInfo)member).PropertyType));
        }

        internal static object Convert(object value, Type type)
        {
            if (value == null)
                return type.IsValueType ? Activator.CreateInstance(type) : null;
            if (type.IsInstanceOfType(value))
                return value;
            if (type == typeof(string))
                return value.ToString();
            if (type.IsEnum)
                return value is string name ? Enum.Parse(type, name) : Enum.ToObject(type, value);
            if (type == typeof(uint) && value is string color)
                return Parser.parseColor(color);
            return System.Convert.ChangeType(value, type, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Adds the html fragment to target as one Label per text run, in the given font and color.
        /// An element around a run hands its attributes to that run's Label, e.g.
        /// &lt;Font Color="#f00" Face="bold" Size="24" ScaleX=".84"&gt;. HtmlLabel's other
        /// arguments (style flags, box and link values) have no counterpart on Label and are unused.
        /// </summary>
        public static void parseHtml(Xml xml, FlowLayout target, Font font, uint color, params object[] unused)
        {
            AddRuns(xml, target, font, color, new List<Xml>());
        }

        static void AddRuns(Xml xml, FlowLayout target, Font font, uint color, List<Xml> around)
        {
            foreach (var node in xml.Children)
            {
                if (node.Name == null)
                {
                    var label = new Label { Face = font?.id, Size = font?.size ?? 0, Color = color, TrimSpaces = false, Text = node.Text };
                    foreach (var element in around)
                    {
                        foreach (var attribute in element.Attributes)
                            Set(label, label, attribute.Key, attribute.Value, null);
                    }
                    target.AddChild(label);
                }
                else
                {
                    around.Add(node);
                    AddRuns(node, target, font, color, around);
                    around.RemoveAt(around.Count - 1);
                }
            }
        }
    }
}
