using System;
using System.Text;
using System.Text.RegularExpressions;
using Velleza;

namespace Taltetro
{
  /// <summary>
  /// The contact form typed on the device keyboard: step 0 the e-mail, step 1 the message, which
  /// ContactUsModule's Mail and Message hold for SendContactForm.
  /// </summary>
  public class ContactForm : Calrario.Module.ContactUsModule
  {
    public Action<Sprite2D> OnWrongEmail;
    public Action<Sprite2D> OnStepChange;
    public Binding Step = new Binding();
    /// <summary>
    /// Not anchored, so text only needs to contain an address to pass.
    /// </summary>
    private readonly Regex validEmailRegex = new Regex(@"[A-Z0-9._%+-]+@[A-Z0-9.-]+\.[A-Z]{2,}", RegexOptions.IgnoreCase);

    public override void Init()
    {
      base.Init();
      Process(0);
    }

    public void Process( int step )
    {
      Step.Value = step;
      Keyboard.Type = step == 0 ? KeyboardType.Email : KeyboardType.Normal;
      Keyboard.PlaceHolder = step == 0 ? "e-posta" : "mesaj";
      Keyboard.Show( () => {
        // Only the email step is checked.
        if( step == 0 ) {
          if( !validEmailRegex.IsMatch( Keyboard.Text ) ) {
            OnWrongEmail?.Invoke(this);
            return;
          }
          Mail.Value = Keyboard.Text;
          OnStepChange?.Invoke(this);
        }
        else {
          Message.Value = Keyboard.Text;
        }
      } );
    }
  }
}
