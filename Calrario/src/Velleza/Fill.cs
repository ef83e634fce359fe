/*
 * A UISprite that paints a filled rectangle into its own Canvas. It draws a plain or two-color
 * rectangle when Radius is 0 and a rounded one otherwise. Property setters mark the content
 * invalid, and RebuildContent redraws at the current Width and Height.
 */
using OpenTK;

namespace Velleza
{
    public class Fill : UISprite
    {
        float _Radius;
        public float Radius
        {
            get { return _Radius; }
            set 
            { 
                // Radius invalidates only on a real change, while the other setters invalidate on
                // every set.
                if(value != _Radius)
                {
                    _Radius = value;
                    MarkContentInvalid();
                }
            }
        }

        float _ShadowX = 1;
        public float ShadowX
        {
            get { return _ShadowX; }
            set 
            { 
                _ShadowX = value;
                MarkContentInvalid();
            }
        }

        float _ShadowY = 1;
        public float ShadowY
        {
            get { return _ShadowY; }
            set 
            { 
                _ShadowY = value;
                MarkContentInvalid();
            }
        }

        uint? _ShadowColor;
        public uint? ShadowColor
        {
            get { return _ShadowColor; }
            set 
            { 
                _ShadowColor = value;
                MarkContentInvalid();
            }
        }

        uint _Color2;
        public uint Color2
        {
            get { return _Color2; }
            set 
            { 
                _Color2 = value;
                MarkContentInvalid();
            }
        }

        bool _Gradient;
        public bool Gradient
        {
            get { return _Gradient; }
            set 
            { 
                _Gradient = value;
                MarkContentInvalid();
            }
        }

        public override void RebuildContent()
        {
            // The canvas is allocated once and reused, and Clear removes the previous drawing
            // before each redraw.
            if(Canvas == null)
                Canvas = Velleza.Canvas.Alloc();
            Canvas.Clear();
            if(_Radius == 0)
            {
                if(_Gradient)
                    Canvas.FillMultiColorRect(Color, Color2, Color2, Color, 0, 0, 0, Width, Height);
                else
                    Canvas.FillRect(Color, 0, 0, 0, Width, Height);
            }
            else
            {
                // A nonzero Radius takes this branch whatever Gradient is set to, filling with
                // Color only.
                Canvas.FillRoundRect(_Radius, Color, 0, 0, 0, Width, Height);
            }
        }
    }
}
