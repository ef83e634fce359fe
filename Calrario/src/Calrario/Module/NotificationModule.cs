/*
 * Holds a notification payload in a binding for bound UI to display.
 */
using Velleza;

namespace Calrario.Module
{
	public class NotificationModule : Group2D, IBindingContext
	{
		public Binding NotificationInfo = new Binding(null);

		public void SetInfo(Dynamic param)
		{
			NotificationInfo.Value = param;
		}
	}
}
