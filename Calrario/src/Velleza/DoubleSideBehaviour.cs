/*
 * Swaps the parent Image's Src between Front and Back as it turns. Back shows while the absolute X
 * or Y rotation, taken mod 360, lies from Angle to Angle + 180 (with the default Angle, 90 to
 * 270).
 */
namespace Velleza
{
    public class DoubleSideBehaviour : Behaviour
    {
        public float Angle = 90;
        public string Front;
        public string Back;

        Image _Image;

        public override void Init()
        {
            _Image = Parent as Image;
        }

        public override bool Update(float time)
        {
            if(_Image != null)
            {
                var ry = Velleza.Mathf.Abs(_Image.RotationY) % 360f;
                var rx = Velleza.Mathf.Abs(_Image.RotationX) % 360f;
                _Image.Src = ry >= Angle && ry <= Angle + 180 || rx >= Angle && rx <= Angle + 180 ? Back : Front;
            }
            return true;
        }

    }
}
