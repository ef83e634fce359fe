/*
 * Reads the id and success flag of a newly started purchase transaction from JSON; null input
 * leaves both at their defaults.
 */
using Velleza;

namespace Calrario.Model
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
            TransactionId = (long)json.ToLong("transactionid");
            Success = (bool)json.ToBool("success");
        }
    }
}
