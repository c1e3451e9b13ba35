/*
 * Reads a nick-change eligibility response: the remaining days, the limit, the eligibility flag,
 * the reason text and a nested product model. A null input leaves all fields unchanged.
 */
using velleza;

namespace calrario.model
{
	public class NickChangeModel :JsonModel
	{
        public long ReasonParams;
        public int Remaining; //remDays
        public bool Eligible;
        public string Reason;
        public ProductModel Product;

		public override void Deserialize (object json)
		{
            if (json == null)
                return;

            base.Deserialize (json);

            ReasonParams = json.ToLong("Limit");
            Remaining = json.ToInt("RemDays");
            Eligible = json.ToBool("Eligible");
            Reason = json.ToString("Reason");
            // The nested "Product" object goes through the generic Deserialize<ProductModel>, so
            // the product is built the same way as any other JsonModel.
            Product = Deserialize<ProductModel>(json.ToObject("Product"));
		}
	}
}
