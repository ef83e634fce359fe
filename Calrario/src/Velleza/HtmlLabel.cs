/*
 * A FlowLayout that builds its children from markup text. Setting Face, Size or Text to a new
 * value raises a rebuild flag and marks the content invalid. RebuildContent then removes every
 * child except Background, picks a font, parses the text as XML and hands it to
 * XmlLoader.parseHtml with Color. Without the flag only the base rebuild runs.
 */
using System;

namespace Velleza
{
    public class HtmlLabel : FlowLayout
    {
        public Font Font;
        bool _RebuildContent;

        string _Face;
        public string Face
        {
            get { return _Face; }
            set
            {
                if (value != _Face)
                {
                    _Face = value;
                    _RebuildContent = true;
                    MarkContentInvalid();
                }
            }
        }

        float _Size;
        public float Size
        {
            get { return _Size; }
            set 
            { 
                if(value != _Size)
                {
                    _Size = value;
                    _RebuildContent = true;
                    MarkContentInvalid();
                }
            }
        }

        string _Text;
        public string Text
        {
            get { return _Text; }
            set 
            { 
                if(value != _Text)
                {
                    _Text = value;
                    _RebuildContent = true;
                    MarkContentInvalid();
                }
            }
        }

        public override void RebuildContent()
        {
            if(_RebuildContent)
            {
                // The flag is cleared first, so a failed parse is not retried until a property
                // changes again.
                _RebuildContent = false;

                for (var child = FirstChild; child != null;)
                {
                    // next is read before RemoveChild so the walk survives unlinking the current
                    // child.
                    var next = child.Next;
                    if (child != Background)
                        RemoveChild(child, false);
                    child = next;
                }

                // Empty or whitespace-only text leaves only the background.
                if(!string.IsNullOrWhiteSpace(_Text))
                {
                    try
                    {
                        Font font = null;
                        if(_Face != null)
                            font = Font.getBest(_Face, _Size);
                        // The default font is used when Face is unset or getBest finds nothing for
                        // it.
                        if(font == null)
                            font = Font.DefaultFont;
                        var xml = Xml.Parse(_Text, false);
                        XmlLoader.parseHtml(xml, this, font, Color, false, false, 0, 0, 0, 0, null, null, -1);
                    }
                    catch(Exception)
                    {

                    }
                }
            }
            base.RebuildContent();
        }
    }
}
