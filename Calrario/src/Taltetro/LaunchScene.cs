/*
 * Waits sixty update ticks after the base behaviours run, then shows the language picker if no
 * language is saved, or otherwise switches to the login scene.
 */
using Velleza;
using Calrario.Model;

namespace Taltetro
{
    public class LaunchScene : Scene2D
    {
        int _step;
        public override void UpdateBehaviours(float time, bool isParentVisible)
        {
            base.UpdateBehaviours(time, isParentVisible);
            // The equality check fires only once, since later ticks count past sixty.
            if(++_step == 60)
            {
                if(UserPreferences.Language == null)
                {
                    Stage2D.I.AddChild(XmlLoader.loadFromAsset("layout/language.xml"));
                    return;
                }
                Scene2D.GotoByLayout("layout/login.scene.xml");
            }
        }
    }
}
