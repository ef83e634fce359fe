/*
 * Caches a 2D camera translation matrix and rebuilds it only when position, offset, requested
 * scale or the stage scale factor differ from the last build.
 */
using Velleza;

namespace Velleza
{
    class Camera2D
    {
        Matrix2D matrix;
        float _x;
        float _y;
        /// <summary>
        /// Set by the x and y setters on a real change and cleared after each rebuild.
        /// </summary>
        bool _dirty;
        // The offset and scales the matrix was last built with.
        float _offsetX, _offsetY, _scaleX, _scaleY, _stageScale;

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
            // The translation is negated and rounded: x 10, offset 0, stage scale 2 and scaleX 1.5
            // give 30 + 0.5, truncated to 30, so -30.
            if (_dirty || OffsetX != _offsetX || OffsetY != _offsetY || scaleX != _scaleX || scaleY != _scaleY || Stage2D.I.scaleFactor != _stageScale) {
				matrix.identity();
				matrix.compose (-(int)((x + OffsetX) * Stage2D.I.scaleFactor * scaleX + 0.5f), -(int)((y + OffsetY) * Stage2D.I.scaleFactor * scaleY + 0.5f), 1, 1, 0, 0);
                _dirty = false;
                _offsetX = OffsetX; _offsetY = OffsetY; _scaleX = scaleX; _scaleY = scaleY; _stageScale = Stage2D.I.scaleFactor;
            }

            return matrix;
        }
    }
}
