/*
 * Reads an offer's id, price and optional display amounts from JSON; Chip and FakeChip stay null
 * unless their keys are present.
 */
using System;
using Velleza;
namespace Calrario.Model
{
	public class OfferModel : JsonModel
	{
		public int OfferId;
		public Single Price;
		public long? Chip = null;
		public float? FakeChip = null;
		public string? OfferBackgroundImage;

		public override void Deserialize(object json)
		{
			if (json == null)
				return;

			base.Deserialize(json);
			OfferId = json.ToInt("id");
			Price = json.ToFloat("price");
			// The cast requires json to be a Dynamic; any other type throws InvalidCastException.
			if((((Dynamic)json).ContainsKey("fakechipamount")))
			{
				Chip = json.ToLong("fakechipamount");
			}
			if(((Dynamic)json).ContainsKey("fakeprice"))
			{
				FakeChip = json.ToFloat("fakeprice");
			}
			OfferBackgroundImage= json.ToString("fakechipamount");
		}
	}
}
