/*
 * Login scene exposing whether a previous login type was saved.
 */
using Velleza;

namespace Taltetro {
  public class LoginScene : Velleza.Scene2D ,Velleza.IBindingContext {
    public Binding HasLastLogin = new Binding( (int)Calrario.Model.UserPreferences.LastLoginType > 0 );
  }
}
