using System;
using System.Text;
using System.Text.RegularExpressions;
using Velleza;

namespace Taltetro
{
  public class ContactForm : Velleza.Group2D ,Velleza.IBindingContext
  {
    public Action<Sprite2D> OnWrongEmail;
    public Action<Sprite2D> OnStepChange;
    public Binding Email = new Binding();
    public Binding Message = new Binding();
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
        // Only the email step is checked; the message step callback does nothing.
        if( step == 0 ) {
          if( !validEmailRegex.IsMatch( Keyboard.Text ) ) {
            OnWrongEmail?.Invoke((Sprite2D)this);
            return;
          }
          Email.Value = Keyboard.Text;
          OnStepChange?.Invoke((Sprite2D)this);
        }
      } );
    }
  }
}
