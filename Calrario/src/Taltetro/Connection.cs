/*
 * Shows and dismisses a connection-error dialog. Open turns an error, or a number read from XML,
 * into a LoginError, shows the dialog from its layout and passes the error to SetError. SetError
 * stores the error and ban duration in bindings and plays an animation named after the error's
 * number. Close looks up the shown dialog's Type to decide whether to play the closing animation.
 */
using System;

using Velleza;

using Calrario.Model;
using Calrario.Net;

namespace Taltetro
{
  public class Connection : Velleza.Group2D ,Velleza.IBindingContext {
    public Binding Type = new Binding();
    public Binding BanDuration = new Binding();

    private readonly StateManager<string> _connectionStateManager = new StateManager<string>();

    public static void Open ( LoginError error, string xmlError = null, long banDuration = 0 )
    {
      // A numeric error from XML overrides the error argument.
      if( xmlError != null ) {
        error = (LoginError)xmlError.ToInt();
      }
      // A game-server disconnect reuses an open dialog; other errors replace it.
      if( error != LoginError.GameserverDc ) {
        Dialog.Close<Connection>();
      }

      var d = Dialog.Show<Connection>( "layout/connection.xml" );
      Stage2D.I.Animation = "Connection:Opened";
      // If Show returns null, no error or ban duration is stored.
      d?.SetError( error, banDuration );
    }

    public static void Close ()
    {
      var connection = Stage2D.I.GetChild<Connection>();
      // With no dialog shown the type is null, so the closing animation still plays.
      var connectionType = connection == null ? (int?)null : connection.Type.Value.ToInt();
      // Location and VPN error dialogs stay open.
      if( connectionType == (int)LoginError.ErrorLocation || connectionType == (int)LoginError.ErrorVpn ) {
        return;
      }
      Stage2D.I.Animation = "Connection:Close";
    }

    [Obsolete("AuthModule icerisinde reconnect kullanilir.")]
    public void Reconnect ()
    {
      // Close may leave a location or VPN dialog open, but the logout below still runs.
      Close();
      Auth.Reconnecting = true;
      Auth.Logout( "layout/login.scene.xml" );
    }

    private void SetError(LoginError error, long banDuration)
    {
      Type.Value = (int)error;
      BanDuration.Value = banDuration;
      if( Scene2D.currentScene is LoginScene ) {
        Stage2D.I.Animation = "Login:Error";
      }
      // The state is "Connection:" plus the error number, e.g. 3 gives "Connection:3"; End's
      // result becomes this dialog's animation.
      _connectionStateManager.Add("Connection:" + ((int)error).ToString());
      Animation = _connectionStateManager.End();
    }
    
    public static void RedirectToStore()
    {
      Device.OpenStoreUrl("com.example.quarelin2");
    }
  }
}
