/*
 * Clips its children to the shape of one named child. DrawChildren renders that child into the
 * stencil buffer with a shader that discards pixels whose alpha is at or below AlphaTreshold, then
 * draws the children with a stencil check. All of this happens inside a pushed and popped render
 * state. The mask child is looked up by name in Init and whenever Maskee is set.
 */
namespace Velleza
{
	public class MaskSprite : UISprite
	{
		private static Shader2D _AlphaMaskShader;
		
		static MaskSprite()
		{
			_AlphaMaskShader = Shader2D.Create(@"
                _Vec4 pixel = Texture_Pixel;
                if(pixel.w <= Param_UserVec.x) _Discard;
                return pixel;
            ");
		}
		
		public float AlphaTreshold;

		internal Sprite2D maskSprite;

		private string _Maskee;

		public string Maskee
		{
			get { return _Maskee; }
			set
			{
				_Maskee = value;
				if (value != null)
				{
					maskSprite = GetChildByName(value);
				}
				else
				{
					maskSprite = null;
				}
			}
		}

		public override void Init()
		{
			base.Init();
			
			if(Maskee != null)
			{
				maskSprite = GetChildByName(Maskee);
			}
			else
			{
				maskSprite = null;
			}
		}
		
		public override void DrawChildren()
		{
			if (maskSprite != null)
			{
				Graphics.PushRenderState();

				Graphics.SetRenderMode(Graphics.RenderMode.StencilWrite);
				Graphics.ClearStencil(0);
				Graphics.SetShader(_AlphaMaskShader);
				Graphics.SetUserVec(AlphaTreshold, 0, 0, 0);
				var saveFlags = maskSprite._flags;

				// The mask child is forced visible only for the stencil pass, and its flags are
				// put back right after, so it can stay hidden in ordinary drawing.
				maskSprite._flags |= Sprite2DFlags.VISIBLE;
				Stage2D.I.RenderSprite(maskSprite, true);
				maskSprite._flags = saveFlags;

				Graphics.SetShader(Shader2D.Default);
				Graphics.SetRenderMode(Graphics.RenderMode.StencilCheck);

				base.DrawChildren();

				Graphics.PopRenderState();
			}
			else
			{
				base.DrawChildren();
			}
		}
	}
}
