/*
 * Carries a pairing state together with a message, both as text.
 */
namespace SoldaNex.app.models
{
    class DevicePairingStateModel
    {
        public string State { get; set; }
        public string Message { get; set; }

    }
}
