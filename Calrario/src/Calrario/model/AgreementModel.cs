/*
 * Reads the success flag of an agreement response from JSON.
 */
using Velleza;

namespace Calrario.Model
{
	public class AgreementModel : JsonModel
	{
		public bool Success;
		public override void Deserialize(object json)
		{
			base.Deserialize(json);
			Success = json.ToBool("success");
		}
	}
}
