/*
 * A UI sprite that pushes its Id into the AvatarId binding whenever the Id changes, and setting
 * FaceId also sets Id. Both start at -2, so any other first value counts as a change.
 */
using Velleza;


namespace Taltetro {
  public class Avatar : Velleza.UISprite ,Velleza.IBindingContext
  {
    public Binding AvatarId = new Binding();

    private long _id = -2;
    public long Id {
      get { return _id; }
      set {
        if (value != _id) {
          _id = value;
          AvatarId.Value = value;
        }
      }
    }

    private long _faceId = -2;
    public long FaceId
    {
      get { return _faceId; }
      set {
        if (value != _faceId)
        {
          _faceId = Id = value;
        }
      }
    }

    public Avatar()
    {
    }
  }
}
