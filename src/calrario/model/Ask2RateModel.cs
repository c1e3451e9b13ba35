/*
 * Reads the isRated key of a JSON object into RatedBefore; null input leaves the model unchanged.
 */
using velleza;

namespace calrario.model
{
    public class Ask2RateModel : JsonModel
    {
        public bool RatedBefore { get; set; }

        public override void Deserialize(object json)
        {
            if (json == null)
                return;
            base.Deserialize(json);
            RatedBefore = json.ToBool("isRated");
        }

    }
}
