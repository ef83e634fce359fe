/*
 * Run takes the outgoing and incoming scene, and its base body does nothing.
 */
namespace Velleza
{
	public class SceneTransition
	{
		public virtual void Run(Scene2D from, Scene2D to)
		{
			
		}
	}
}
