/*
 * Each update, turns off the stage's background clear once the parent image has a built texture
 * and is drawn fully opaque.
 */
namespace Velleza
{
    public class BackgroundImageBehaviour : Behaviour {
        
		Image img;
		public override void Init()
		{
			base.Init();
			this.img = Parent as Image;
		}

		public override bool Update(float time)
		{
			if( this.img.calculatedTexture != null && this.img._worldAlpha >= 1f )
				Stage2D.I.ClearBackground = false;
			return true;
		}
			


	}
}
