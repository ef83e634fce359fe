/*
 * Image whose source follows its Id. An Id of -1 shows the buy-gift button and any other Id a
 * large gift picture, and the image is rebuilt only when Id changes.
 */
using Velleza;
using Velleza.Mesh;

namespace Taltetro {
  public class Gift : Velleza.Image {
    private long _Id;
    public long Id {
      get { return _Id; }
      set {
        if( value != _Id ) {
          _Id = value;
          RebuildSrc();
        }
      }
    }

    private void RebuildSrc() {
      Src = Id == -1 ? "table/btn-buy-gift" : $"http://test.okeycdn.example/okeyextra/html/static/gift/g{Id}-large.png";
    }
  }
}
