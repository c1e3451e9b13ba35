/*
 * Reads a transaction id and a success flag from a server reply; null input leaves both unchanged.
 */
using velleza;

namespace calrario.model
{
    public class StartTransactionModel : JsonModel
    {
        public long TransactionId;
        public bool Success;

        public override void Deserialize(object json)
        {
            if (json == null)
                return;
            base.Deserialize(json);
            TransactionId = json.ToLong("transactionid");
            Success = json.ToBool("success");
        }
    }
}
