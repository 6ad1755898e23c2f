/*
 * Keeps a request type code and payment data in private fields.
 */
namespace SoldaNex.app.models.clover
{
    class CloverRequest
    {
        private const string TYPE_REQUEST_AUTH = "auth";

        private int type;
        private string paymentData;
    }
}
