/*
 * Draws its children in 3D render mode, first switching to a camera if the first child is one,
 * then restores transparent mode and the stage camera. Its world matrix leaves out any parent
 * transform.
 */
namespace Velleza
{
	public class Layer3D : Sprite2D
	{
		public override Mat4x4 GetWorldMatrix4()
		{
			if (_frameVersion == _globalFrameVersion) return _LocalMatrix;
			_frameVersion = _globalFrameVersion;
			// Else we do not apply parent transform
			return GetLocalMatrix4();
		}

		public override void DrawChildren()
		{
			if (FirstChild != null)
			{
				var cam = FirstChild as Camera;
				if (cam != null)
				{
					Graphics.SetCamera(cam);
					cam.Dirty = true;
				}
			}

			Graphics.SetRenderMode(Graphics.RenderMode.ThreeD);
			base.DrawChildren();

			// Just for safety
			Graphics.SetRenderMode(Graphics.RenderMode.Transparent);
			Graphics.SetCamera(Stage2D.I.Camera);
		}
	}
}
