using Velleza;

namespace Velleza
{
    class Camera2D
    {
        Matrix2D matrix;
        float _x;
        float _y;
        bool _dirty;

        public float OffsetX;
        public float OffsetY;

        public float x{
            get{ return _x; }
            set{ if (value != _x) {_x = value; _dirty = true;} }
        }
        public float y{
            get{ return _y; }
            set{ if (value != _y) {_y = value; _dirty = true;} }
        }

        public Camera2D ()
        {
            matrix = new Matrix2D ();
            x = y = 0;
            _dirty = true;
        }

        public Matrix2D getMatrix(float scaleX, float scaleY)
        {
            if (_dirty) {
				matrix.identity();
				matrix.compose (-(int)((x + OffsetX) * Stage2D.I.scaleFactor * scaleX + 0.5f), -(int)((y + OffsetY) * Stage2D.I.scaleFactor * scaleY + 0.5f), 1, 1, 0, 0);
                _dirty = false;
            }

            return matrix;
        }
    }
}
