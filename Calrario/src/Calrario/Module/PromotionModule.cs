/*
 * Consumes pending promotions on Init and forwards the promotion manager's ready signal to this
 * element's OnReady.
 */
using Calrario.Model;
using Calrario.Net;
using Velleza;
using System;

namespace Calrario.Module
{
	public class PromotionModule : UISprite, IBindingContext
	{
		public System.Action<Sprite2D> OnReady;
		public override void Init()
		{
			base.Init();
			Consume();
			PromotionManager.OnReady = () => OnReady?.Invoke(this);
		}

		public void Consume()
		{
			PromotionManager.Consume();
		}
	}
}
