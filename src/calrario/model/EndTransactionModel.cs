/*
 * Copies a JSON object into a chip amount and verified and completed flags after the base model
 * reads its own fields; a null input leaves every field unchanged.
 */
namespace calrario.model
{
    public class EndTransactionModel : velleza.JsonModel
    {
        public long ChipAmount;
        public bool Verified;
        public bool Completed;

        override public void Deserialize(object json)
        {
            if (json == null)
                return;
            base.Deserialize(json);
            ChipAmount = velleza.TypeExtensions.ToLong(json, "chip");
            Verified = velleza.TypeExtensions.ToBool(json, "verified");
            Completed = velleza.TypeExtensions.ToBool(json, "completed");
        }
    }
}
