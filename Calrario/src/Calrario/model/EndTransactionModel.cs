/*
 * Reads the result of a finished purchase transaction from JSON: the chip amount, the verified and
 * completed flags and the product group id. Null input leaves all fields at their defaults.
 */
using Velleza;

namespace Calrario.Model
{
	public class EndTransactionModel : JsonModel
	{
		public long ChipAmount;
		public bool Verified;
		public bool Completed;
		public int ProductGroupId;

		public override void Deserialize(object json)
		{
			if (json == null)
				return;
			base.Deserialize(json);
			ChipAmount = (long)json.ToLong("chip");
			Verified = (bool)json.ToBool("verified");
			Completed = (bool)json.ToBool("completed");
			ProductGroupId = (int)json.ToInt("productGroupId");
		}
	}
}
