using System.Collections;
using System.Collections.Generic;

namespace Velleza
{
    /// <summary>
    /// A binding whose value, an IList, is shown as one copy of the layout at XmlPath per element,
    /// added to Container in order. In that layout {Item} is the element, e.g. {Item.Nick}.
    /// </summary>
    public class ListBinding : Binding
    {
        public Sprite2D Container;
        public string XmlPath;

        // Only the rows made here are replaced; other children of Container stay.
        List<Sprite2D> _rows = new List<Sprite2D>();

        public ListBinding(params string[] tags) : base(null, tags)
        {
        }

        public override object Value
        {
            get { return base.Value; }
            set
            {
                foreach (var row in _rows)
                    row.RemoveSelf();
                _rows.Clear();
                if (value != null)
                {
                    foreach (var item in (IList)value)
                    {
                        var row = XmlLoader.loadFromAsset(XmlPath, new Row { Item = new Binding(item) });
                        Container.AddChild(row);
                        _rows.Add(row);
                    }
                }
                base.Value = value;
            }
        }

        /// <summary>
        /// The binding context of one row.
        /// </summary>
        class Row
        {
            public Binding Item;
        }
    }
}
