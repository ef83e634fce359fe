/*
 * Extends the purchase module: Init does nothing, and MakePurchase hands the product id to the
 * base implementation and returns its task unchanged.
 */
using System;
using Calrario;
using Velleza;
using Velleza.Plugin.Billing;

namespace Taltetro
{
    public class Buy : Calrario.Module.BuyModule
    {
        public Action<Sprite2D> Loaded;

        public Binding Price = new Binding();

        public override void Init()
        {
             
        }
        
        public override System.Threading.Tasks.Task<bool> MakePurchase(string productId)
        {
            return base.MakePurchase(productId);
        }
    }
}
