/*
 * Exposes the GameInfo type as a binding for a layout to display.
 */
using Calrario.Model;
using Calrario.Net;
using Velleza;
using Velleza.Plugin.AppleSignIn;
using Velleza.Plugin.FireBase;
using Velleza.Plugin.Facebook;
using Velleza.Plugin.Ad;

namespace Calrario.Module
{
    public class GameInfoModule : UISprite
    {
        public Binding GameInfo = new Binding(typeof(GameInfo));
    }
}
