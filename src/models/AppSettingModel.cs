/*
 * Holds how the app reaches a payment device: connection type, IP, port and an auto-connect flag.
 */
namespace SoldaNex.app.models
{
    class AppSettingModel
    {
        public string ConnectionType { get; set; }
        public string CloverIP { get; set; }
        public int CloverPort { get; set; }
        /// <summary>
        /// Stays false unless set.
        /// </summary>
        public bool AutoConnect { get; set; } = false;
    }
}
