// Stand-in for the Clover Remote Pay SDK and the payment device that it drives: no device is
// reachable here, so this device takes the payments itself and answers through the listener.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;

namespace com.clover.remotepay.sdk
{
    /// <summary>
    /// Only GET and POST exist in this stub, while EmbedIO's HttpVerbs also names other verbs such
    /// as Put and Delete.
    /// </summary>
    class CloverDeviceConfiguration { }

    class USBCloverDeviceConfiguration : CloverDeviceConfiguration { }

    class WebSocketCloverDeviceConfiguration(string endpoint, Action<string> onPairingCode, Action onPairingSuccess) : CloverDeviceConfiguration
    {
        public readonly string Endpoint = endpoint;
        public readonly Action<string> OnPairingCode = onPairingCode;
        public readonly Action OnPairingSuccess = onPairingSuccess;
    }

    static class CloverConnectorFactory
    {
        public static ICloverConnector createICloverConnector(CloverDeviceConfiguration config) => new CloverDevice(config);
    }

    interface ICloverConnector : IDisposable
    {
        void AddCloverConnectorListener(ICloverConnectorListener listener);
        void InitializeConnection();
        void Sale(SaleRequest request);
        void Auth(AuthRequest request);
        void TipAdjustAuth(TipAdjustAuthRequest request);
        void VoidPayment(VoidPaymentRequest request);
        void RefundPayment(RefundPaymentRequest request);
        void RetrievePayment(RetrievePaymentRequest request);
        void Closeout(CloseoutRequest request);
        void PrintText(List<string> lines);
        void OpenCashDrawer(OpenCashDrawerRequest request);
        void ResetDevice();
    }

    interface ICloverConnectorListener
    {
        void OnDeviceConnected();
        void OnDeviceReady();
        void OnDeviceDisconnected();
        void OnSaleResponse(SaleResponse response);
        void OnAuthResponse(AuthResponse response);
        void OnTipAdjustAuthResponse(TipAdjustAuthResponse response);
        void OnVoidPaymentResponse(VoidPaymentResponse response);
        void OnRefundPaymentResponse(RefundPaymentResponse response);
        void OnRetrievePaymentResponse(RetrievePaymentResponse response);
        void OnCloseoutResponse(CloseoutResponse response);
    }

    class TransactionRequest { public long Amount; public string ExternalId; }

    class SaleRequest : TransactionRequest { }

    class AuthRequest : TransactionRequest { }

    class PaymentRequest { public string OrderId, PaymentId; }

    class TipAdjustAuthRequest : PaymentRequest { public long TipAmount; }

    class VoidPaymentRequest : PaymentRequest { }

    class RefundPaymentRequest : PaymentRequest { public long Amount; }

    class RetrievePaymentRequest { public string ExternalPaymentId; }

    class CloseoutRequest { }

    class OpenCashDrawerRequest { }

    class Payment
    {
        public string id, externalPaymentId, orderId, transactionNo, tender, cardholderName, cardType, last4, entryType, result, deviceId;
        public long amount, tipAmount;
        public DateTime createdTime;
    }

    class BaseResponse
    {
        public bool Success;
        public string Reason, Message;
        public string Result => Success ? "SUCCESS" : "FAIL";
    }

    class PaymentResponse : BaseResponse { public Payment Payment; }

    class SaleResponse : PaymentResponse { }

    class AuthResponse : PaymentResponse { }

    class VoidPaymentResponse : PaymentResponse { }

    class RetrievePaymentResponse : PaymentResponse { }

    class TipAdjustAuthResponse : PaymentResponse { public long TipAmount; }

    class RefundPaymentResponse : PaymentResponse { public string RefundId; public long Amount; }

    class CloseoutResponse : BaseResponse { public string BatchId; }

    class CloverDevice(CloverDeviceConfiguration config) : ICloverConnector
    {
        private static readonly ConcurrentDictionary<string, Payment> payments = new();
        private static readonly string deviceId = NewId();
        private ICloverConnectorListener listener;

        /// <summary>
        /// This stub keeps a single listener and replaces it on each call, unlike the Clover SDK,
        /// which keeps a list of listeners.
        /// </summary>
        public void AddCloverConnectorListener(ICloverConnectorListener listener) => this.listener = listener;

        public void InitializeConnection()
        {
            if (config is WebSocketCloverDeviceConfiguration ws)
            {
                if (!(Uri.TryCreate(ws.Endpoint, UriKind.Absolute, out var uri) && uri.Scheme is "ws" or "wss" && uri.Host != ""))
                {
                    listener.OnDeviceDisconnected();
                    return;
                }
                // The code is random, and pairing succeeds at once with nothing entered, unlike
                // the SDK, where success follows only after the code is entered on the device.
                ws.OnPairingCode(Random.Shared.Next(1000000).ToString("D6"));
                ws.OnPairingSuccess();
            }
            listener.OnDeviceConnected();
            listener.OnDeviceReady();
        }

        /// <summary>
        /// The listener is called before Sale returns, unlike the SDK, whose responses arrive later
        /// once the device has finished the transaction.
        /// </summary>
        public void Sale(SaleRequest request) => listener.OnSaleResponse(Take(new SaleResponse(), request));

        public void Auth(AuthRequest request) => listener.OnAuthResponse(Take(new AuthResponse(), request));

        public void TipAdjustAuth(TipAdjustAuthRequest request) => listener.OnTipAdjustAuthResponse(
            Act(new TipAdjustAuthResponse(), p => p.id == request.PaymentId, (p, r) => r.TipAmount = p.tipAmount = request.TipAmount));

        public void VoidPayment(VoidPaymentRequest request) => listener.OnVoidPaymentResponse(
            Act(new VoidPaymentResponse(), p => p.id == request.PaymentId, (p, r) => p.result = "VOIDED"));

        public void RefundPayment(RefundPaymentRequest request) => listener.OnRefundPaymentResponse(
            Act(new RefundPaymentResponse(), p => p.id == request.PaymentId, (p, r) =>
            {
                r.RefundId = NewId();
                r.Amount = request.Amount;
            }));

        public void RetrievePayment(RetrievePaymentRequest request) => listener.OnRetrievePaymentResponse(
            Act(new RetrievePaymentResponse(), p => p.externalPaymentId == request.ExternalPaymentId));

        public void Closeout(CloseoutRequest request) => listener.OnCloseoutResponse(new CloseoutResponse { Success = true, BatchId = NewId() });

        /// <summary>
        /// Lines go to the console rather than to a device printer, and the drawer and reset calls
        /// likewise only write a console line, unlike the SDK, which sends them to the device.
        /// </summary>
        public void PrintText(List<string> lines) => lines.ForEach(line => Console.WriteLine("Printer: " + line));

        public void OpenCashDrawer(OpenCashDrawerRequest request) => Console.WriteLine("Cash drawer opened");

        public void ResetDevice() => Console.WriteLine("Device reset");

        public void Dispose() => listener.OnDeviceDisconnected();

        private static string NewId() => Guid.NewGuid().ToString("N").Substring(0, 13).ToUpperInvariant();

        private static T Take<T>(T response, TransactionRequest request) where T : PaymentResponse
        {
            var payment = new Payment
            {
                id = NewId(), externalPaymentId = request.ExternalId, orderId = NewId(), transactionNo = NewId(),
                tender = "Credit Card", cardholderName = "TEST CARD", cardType = "VISA", last4 = "1111", entryType = "EMV_CONTACT",
                result = "SUCCESS", deviceId = deviceId, amount = request.Amount, createdTime = DateTime.UtcNow
            };
            payments[payment.id] = payment;
            response.Payment = payment;
            response.Success = true;
            return response;
        }

        private static T Act<T>(T response, Func<Payment, bool> match, Action<Payment, T> act = null) where T : PaymentResponse
        {
            response.Payment = payments.Values.FirstOrDefault(match);
            response.Success = response.Payment != null;
            if (response.Success)
            {
                act?.Invoke(response.Payment, response);
            }
            else
            {
                response.Reason = "NOT_FOUND";
                response.Message = "No such payment";
            }
            return response;
        }
    }
}
