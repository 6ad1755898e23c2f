/*
 * Writes one Clover payment to the local database as a new Payments row. The fields the app looks
 * up are copied into their own columns, and the whole payment is also kept as JSON in PaymentRaw.
 */
using Newtonsoft.Json;
using SoldaNex.app.Data;
using SoldaNex.app.models.clover;

namespace SoldaNex.app.services
{
    class PaymentService
    {
        public static void Save(com.clover.remotepay.sdk.Payment payment, string paymentType)
        {
            using var db = new MyDatabaseContext();
            // Each call opens and disposes its own context, and EnsureCreated builds the database
            // and tables on first use, so saving works against an empty store.
            db.Database.EnsureCreated();
            db.Payments.Add(new Payment
            {
                PaymentId = payment.id,
                PaymentType = paymentType,
                PaymentCreatedAt = payment.createdTime,
                ExternalPaymentId = payment.externalPaymentId,
                OrderID = payment.orderId,
                TransactionID = payment.transactionNo,
                Tender = payment.tender,
                CardHolder = payment.cardholderName,
                CardBrand = payment.cardType,
                CardNum = payment.last4,
                CardEntryType = payment.entryType,
                Amount = payment.amount,
                TipAmount = payment.tipAmount,
                Result = payment.result,
                DeviceId = payment.deviceId,
                PaymentRaw = JsonConvert.SerializeObject(payment)
            });
            db.SaveChanges();
        }
    }
}
