/*
 * Lobby scene that publishes the width of the side margin next to the scaled design area and opens
 * a tutorial playlist picked by the current locale.
 */
using Velleza;
using Calrario.Net;


namespace Taltetro {
  public class LobbyScene : Velleza.Scene2D, Velleza.IBindingContext {
    public Binding AvailableWidth = new Binding();

    public override void Init() {
      base.Init();
    }

    public override void InitCompleted() {
      // Spare screen width is converted to design units and halved for one side, e.g. screen 1280,
      // design 960 and scale 1 give 160.
      AvailableWidth.Value = (int)( ( Device.screenWidth - Stage2D.I.designSize.x * Stage2D.I.scaleFactor ) / Stage2D.I.scaleFactor / 2 );
    }

    public static void OpenTutorial ()
    {
      Dynamic d = new Dynamic() {
        { "tr","https://www.youtube.com/playlist?list=PLG6VtVuH5RKo9E40UMYNbL7T2RGNmV-FK" },
        { "en","https://www.youtube.com/playlist?list=PLG6VtVuH5RKo2dq-wiK_8cjG5leQY0yeq" },
        { "de","https://www.youtube.com/playlist?list=PLG6VtVuH5RKpwooaBF0GeCA-swZ48mzsU" }
      };

      WebView.Navigate( d.ToString(Locale.Current) );
    }
  }
}
