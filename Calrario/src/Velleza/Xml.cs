using System.Collections.Generic;
using System.IO;
using System.Xml;

namespace Velleza
{
    /// <summary>
    /// A parsed XML node: an element (Name, Attributes in document order, Children) or a text node
    /// (Name null, Text). Parse returns a nameless root that holds the top-level nodes.
    /// </summary>
    public class Xml
    {
        public string Name;
        public string Text;
        public List<KeyValuePair<string, string>> Attributes = new List<KeyValuePair<string, string>>();
        public List<Xml> Children = new List<Xml>();

        /// <summary>
        /// Reads a document or a fragment with several top-level nodes, as HtmlLabel text is.
        /// Whitespace-only text is dropped unless ignoreWhitespace is false.
        /// </summary>
        public static Xml Parse(string text, bool ignoreWhitespace = true)
        {
            var settings = new XmlReaderSettings { ConformanceLevel = ConformanceLevel.Auto, IgnoreWhitespace = ignoreWhitespace, IgnoreComments = true };
            var open = new Stack<Xml>();
            open.Push(new Xml());
            using (var reader = XmlReader.Create(new StringReader(text), settings))
            {
                while (reader.Read())
                {
                    switch (reader.NodeType)
                    {
                        case XmlNodeType.Element:
                            var element = new Xml { Name = reader.Name };
                            open.Peek().Children.Add(element);
                            var empty = reader.IsEmptyElement;
                            while (reader.MoveToNextAttribute())
                                element.Attributes.Add(new KeyValuePair<string, string>(reader.Name, reader.Value));
                            if (!empty)
                                open.Push(element);
                            break;
                        case XmlNodeType.EndElement:
                            open.Pop();
                            break;
                        case XmlNodeType.Text:
                        case XmlNodeType.CDATA:
                        case XmlNodeType.Whitespace:
                        case XmlNodeType.SignificantWhitespace:
                            open.Peek().Children.Add(new Xml { Text = reader.Value });
                            break;
                    }
                }
            }
            return open.Pop();
        }
    }
}
