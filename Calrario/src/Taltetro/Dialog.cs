/*
 * Keeps one stage-level instance per sprite type: Show loads a layout only when no child of type T
 * exists and otherwise brings the existing one to the top. Close removes it. A Dialog closes
 * itself when its own background is pressed but not when a child is pressed.
 */
using Velleza;

namespace Taltetro {
  public class Dialog : Velleza.Group2D {
    public Dialog() {
      OnPointerDown += ( Sprite2D sprite ) => {
        if( sprite == this ) {
          Close();
        }
      };
    }

    public static T Find<T> () where T : Sprite2D {
      return Stage2D.I.GetChild<T>();
    }

    public static T Show<T> ( string layout ) where T : Sprite2D {
      var c = Find<T>();
      if( c == null ) {
        c = XmlLoader.loadFromAsset<T>( layout );
        if( c != null ) {
          Stage2D.I.AddChild( c );
        }
      }
      else {
        c.Parent.BringToTop( c );
      }
      return c;
    }

    public static void Close<T> () where T : Sprite2D {
      var d = Find<T>();
      if( d != null ) {
        d.RemoveSelf();
      }
    }

    public void Close()
    {
      RemoveSelf();
    }
  }
}
