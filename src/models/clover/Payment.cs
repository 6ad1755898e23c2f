/*
 * Payment row stored through the database context, holding identifiers, card details, amounts,
 * outcome and the raw payload of one payment.
 */
using Serilog;
using System;

namespace SoldaNex.app.models.clover
{
    class Payment
    {
        /// <summary>
        /// EF Core takes a property named Id, matched without regard to case, as the key before one
        /// named PaymentId, so this Guid is the table key.
        /// </summary>
        public Guid ID { get; set; }
        public string PaymentId { get; set; }
        public string PaymentType { get; set; }
        public DateTime PaymentCreatedAt { get; set; }
        public string ExternalPaymentId { get; set; }
        public string OrderID { get; set; }
        public string TransactionID { get; set; }
        public string Tender { get; set; }
        public string CardHolder { get; set; }
        public string CardBrand { get; set; }
        public string CardNum { get; set; }
        public string CardEntryType { get; set; }
        /// <summary>
        /// Int64 stores the amount as a whole number with no fractional part.
        /// </summary>
        public Int64 Amount { get; set; }
        public Int64 TipAmount { get; set; }
        public string Result { get; set; }
        public string DeviceId { get; set; }
        /// <summary>
        /// Keeps the unparsed payment text next to the extracted fields.
        /// </summary>
        public string PaymentRaw { get; set; }
    }
}
