/*
 * Reads a purchase offer from JSON: id, price and the optional chip fields.
 */
using calrario.model;
using velleza;
using velleza.tween;
using velleza.util;

namespace Calrario.model {
	public class OfferModel : velleza.JsonModel {
		public int OfferId;
		public float Price;
		public long? Chip;
		public float? FakeChip;
		public string OfferBackgroundImage;
		override public void Deserialize(object json) {
			if (json == null)
		 		return;
		 	base.Deserialize(json);
			OfferId = json.ToInt("id");
			Price = json.ToFloat("price");
			// Chip and FakeChip are nullable. They are assigned only when their key is present, so
			// a missing key leaves null and does not become zero.
			if (((Dynamic)json).ContainsKey("fakechipamount"))
				Chip = json.ToLong("fakechipamount");
			if (((Dynamic)json).ContainsKey("fakeprice"))
				FakeChip = json.ToLong("fakeprice");
			OfferBackgroundImage = json.ToString("fakechipamount");							
		}
	}
}
